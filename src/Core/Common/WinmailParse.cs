/*
 * Unpacks TNEF (winmail.dat) content with EAGetMail into WinAttatchemnt objects and reads address,
 * subject and body fields from a loaded message. The static ParseEmail takes raw TNEF bytes and
 * fills only the attachment list; the instance ParseEmail loads a message, tries decryption, then
 * signature verification, copies its fields through ProcessContent, and finally adds the files
 * found inside each winmail.dat attachment. Every unpacked file gets a new GUID and an underscore
 * before its name, so equal names stay distinct. Errors are logged rather than thrown, so callers
 * must check for null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EAGetMail;

namespace GarraRex.Core.Common
{
    class WinmailParse
    {
        private IList<WinAttatchemnt> lstAttatchemnt;
        /// <summary>
        /// 收件人
        /// </summary>
        private string to;
        /// <summary>
        /// 抄送人
        /// </summary>
        private string cc;
        /// <summary>
        /// 邮件主题
        /// </summary>
        private string subject;
        /// <summary>
        /// 邮件文本正文
        /// </summary>
        private string bodyText;
        /// <summary>
        /// 邮件Html正文
        /// </summary>
        private string bodyHtml;

        /// <summary>
        /// 开始解析邮件
        /// </summary>
        /// <param name="emlFile"></param>
        public static WinmailParse ParseEmail(byte[] emlFile)
        {
            WinmailParse winMail = null;
            try
            {
                Attachment[] attatchemnts = Mail.ParseTNEF(emlFile, false);
                for (int filesIndex = 0; filesIndex < attatchemnts.Length; filesIndex++)
                {
                    Attachment attachment = attatchemnts[filesIndex];

                    WinAttatchemnt winAttatchemnt = new WinAttatchemnt();
                    winAttatchemnt.Data = attachment.EncodedContent;
                    // For example "report.xlsx" is stored as "<guid>_report.xlsx".
                    winAttatchemnt.Name = Guid.NewGuid().ToString() + "_" + attachment.Name;

                    // The result object is created on the first attachment, so data with no
                    // attachments returns null just as a parse failure does.
                    if (winMail == null)
                    {
                        winMail = new WinmailParse();
                    }
                    winMail.LstAttatchemnt.Add(winAttatchemnt);
                }
            }
            catch (Exception ex)
            {
                // A failed parse gives null, so the caller keeps the winmail.dat as it came.
                Log4Net.Log.Error(ex.Message + ex.StackTrace);
                winMail = null;
            }
            return winMail;
        }

        public WinmailParse ParseEmail(string emlFile)
        {
            WinmailParse winMail = null;
            try
            {
                // use EAGetMail.Mail to load EML file
                Mail oMail = new Mail("TryIt");
                oMail.Load(emlFile, false);

                // check if email ContentType is encrypted, 
                // e.g. Content-Type: application/pkcs7-mime; smime-type=enveloped-data; name=smime.p7m
                oMail = ProcessEncrypted(oMail);

                // check if email ContentType is signed, 
                // e.g. Content-Type: multipart/signed; protocol="application/x-pkcs7-signature"; micalg=SHA1; boundary="-----=_NextPart_000_0052_01CAF6D3.F4EBAC50"
                ProcessSigned(oMail);

                // read addresses, subject and bodies
                winMail = ProcessContent(oMail);

                // collect the files inside winmail.dat attachments
                ProcessAttachment(oMail, winMail);
            }
            catch (Exception ex)
            {
                // winMail keeps whatever was assigned before the failure: null if loading, the
                // encryption step or ProcessContent threw, or a filled object with partial
                // attachments if the winmail.dat step threw.
                Log4Net.Log.Error(ex.Message + ex.StackTrace);
            }

            return winMail;
        }

        /// <summary>
        /// 保存附件到对象中
        /// </summary>
        /// <param name="oMail"></param>
        /// <param name="winMail"></param>
        private static void ProcessAttachment(Mail oMail, WinmailParse winMail)
        {
            // Only files found inside winmail.dat attachments are added; other attachments of the
            // mail are not copied into the list.
            Attachment[] atts = oMail.Attachments;
            for (int i = 0; i < atts.Length; i++)
            {
                // The name test below is an exact, case-sensitive match on "winmail.dat", so a
                // differently cased name is passed over.
                Attachment att = atts[i];

                // find MS TNEF format attachment (winmail.dat)?
                if (string.Compare(att.Name, "winmail.dat") == 0)
                {
                    Attachment[] tnefAtts = null;
                    int j;

                    // read decoded TNEF data
                    try
                    {
                        tnefAtts = Mail.ParseTNEF(att.Content, true);
                    }
                    catch (Exception ep)
                    {
                        Console.WriteLine(ep.Message);
                        // An unreadable winmail.dat is skipped and the loop moves on to the next
                        // attachment.
                        continue;
                    }

                    for (j = 0; j < tnefAtts.Length; j++)
                    {
                        Attachment att2 = tnefAtts[j];
                        WinAttatchemnt winAtt = new WinAttatchemnt();
                        winAtt.Data = att2.EncodedContent;
                        winAtt.Name = Guid.NewGuid().ToString() + "_" + att2.Name;
                        // winMail must not be null here; ParseEmail passes the object that
                        // ProcessContent always creates.
                        winMail.LstAttatchemnt.Add(winAtt);
                    }
                }
            }
        }

        /// <summary>
        /// 附件
        /// </summary>
        internal IList<WinAttatchemnt> LstAttatchemnt
        {
            get
            {
                // Created on first read, so this never returns null, even after the setter or
                // ReleaseMemory set it to null.
                if (lstAttatchemnt == null)
                {
                    lstAttatchemnt = new List<WinAttatchemnt>();
                }
                return lstAttatchemnt;
            }
            set
            {
                lstAttatchemnt = value;
            }
        }
        /// <summary>
        /// 释放内存
        /// </summary>
        public void ReleaseMemory()
        {
            // Drops each byte array and then the list; a later read of LstAttatchemnt gets a fresh
            // empty list.
            foreach (WinAttatchemnt att in LstAttatchemnt)
            {
                att.Data = null;
            }
            LstAttatchemnt.Clear();
            LstAttatchemnt = null;
        }

        /// <summary>
        /// 收件人
        /// </summary>
        public string To
        {
            get
            {
                return to;
            }
            set
            {
                to = value;
            }
        }
        /// <summary>
        /// 抄送人
        /// </summary>
        public string Cc
        {
            get
            {
                return cc;
            }
            set
            {
                cc = value;
            }
        }

        /// <summary>
        /// 邮件主题
        /// </summary>
        public string Subject
        {
            get
            {
                return subject;
            }
            set
            {
                subject = value;
            }
        }

        /// <summary>
        /// 邮件文本正文
        /// </summary>
        public string BodyText
        {
            get
            {
                return bodyText;
            }
            set
            {
                bodyText = value;
            }
        }

        /// <summary>
        /// 邮件Html正文
        /// </summary>
        public string BodyHtml
        {
            get
            {
                return bodyHtml;
            }
            set
            {
                bodyHtml = value;
            }
        }

        /// <summary>
        /// 设置邮件正文
        /// </summary>
        /// <param name="oMail"></param>
        private static WinmailParse ProcessContent(Mail oMail)
        {
            WinmailParse winMailParse = new WinmailParse();

            // "To"
            MailAddress[] oAddrs = oMail.To;
            // Addresses are joined by writing a comma before each and removing the first
            // character: a and b give ",a,b", then "a,b". With no addresses, To and Cc stay null.
            StringBuilder oRet = new StringBuilder();
            for (int i = 0; i < oAddrs.Length; i++)
            {
                oRet.Append(",");
                oRet.Append(oAddrs[i].ToString());
            }

            if (oRet.Length > 0)
            {
                oRet = oRet.Remove(0, 1);
                winMailParse.To = oRet.ToString();
            }
            // The builder is emptied so the Cc list does not start with the To addresses.
            oRet.Remove(0, oRet.Length);

            // "Cc"
            oAddrs = oMail.Cc;
            for (int i = 0; i < oAddrs.Length; i++)
            {
                oRet.Append(",");
                oRet.Append(oAddrs[i].ToString());
            }
            if (oRet.Length > 0)
            {
                oRet = oRet.Remove(0, 1);
                winMailParse.Cc = oRet.ToString();
            }
            oRet.Remove(0, oRet.Length);


            // subject
            winMailParse.Subject = oMail.Subject;

            // text body
            winMailParse.BodyText = oMail.TextBody;

            // html body
            winMailParse.BodyHtml = oMail.HtmlBody;

            return winMailParse;
        }

        /// <summary>
        /// 解析签名
        /// </summary>
        /// <param name="oMail"></param>
        private static void ProcessSigned(Mail oMail)
        {
            // A failed verification is only written to the console and does not stop parsing.
            if (oMail.IsSigned)
            {
                // verify signature, since we don't know who signs the email,
                // so the root certificate verification is ignored here.
                Certificate oSignerCert = null;
                try
                {
                    oSignerCert = oMail.VerifySignature();
                }
                catch (Exception ep)
                {
                    Console.WriteLine(ep.Message);
                }
            }
        }

        /// <summary>
        /// 解析加密
        /// </summary>
        /// <param name="oMail"></param>
        /// <returns></returns>
        private static Mail ProcessEncrypted(Mail oMail)
        {
            // When decryption throws, the message is written to the console and the mail comes
            // back as loaded.
            if (oMail.IsEncrypted)
            {

                try
                {
                    Certificate decryptCert = null;
                    oMail = oMail.Decrypt(decryptCert);
                }
                catch (Exception ep)
                {
                    Console.WriteLine(ep.Message);
                }
            }
            return oMail;
        }
    }
}
