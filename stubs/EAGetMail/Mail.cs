// Replacement for EAGetMail's Mail (EAGetMail is not served by NuGet): the members WinmailParse calls,
// handing the work on to MimeKit. The licence code is taken and not checked.
using System;
using System.IO;
using System.Linq;
using MimeKit;
using MimeKit.Cryptography;
using MimeKit.Tnef;

namespace EAGetMail
{
    public class Mail
    {
        MimeMessage msg;

        public Mail(string licenseCode)
        {
        }

        // Every file inside, attachments and inline ones alike, not the message body. The flag changes nothing here.
        public static Attachment[] ParseTNEF(byte[] data, bool flag)
        {
            TnefPart tnef = new TnefPart { Content = new MimeContent(new MemoryStream(data)) };
            return tnef.ExtractAttachments().OfType<MimePart>().Where(p => p.FileName != null).Select(p => new Attachment(p)).ToArray();
        }

        // The flag changes nothing here.
        public void Load(string fileName, bool flag)
        {
            msg = MimeMessage.Load(fileName);
        }

        public MailAddress[] To => msg.To.Mailboxes.Select(m => new MailAddress(m)).ToArray();

        public MailAddress[] Cc => msg.Cc.Mailboxes.Select(m => new MailAddress(m)).ToArray();

        public string Subject => msg.Subject;

        public string TextBody => msg.TextBody;

        public string HtmlBody => msg.HtmlBody;

        public Attachment[] Attachments => msg.Attachments.OfType<MimePart>().Select(p => new Attachment(p)).ToArray();

        public bool IsSigned => msg.Body is MultipartSigned;

        public bool IsEncrypted => msg.Body is ApplicationPkcs7Mime p && p.SecureMimeType == SecureMimeType.EnvelopedData;

        // Checks the signature only, not the signer's chain.
        public Certificate VerifySignature()
        {
            using (TemporarySecureMimeContext ctx = new TemporarySecureMimeContext())
            {
                foreach (IDigitalSignature s in ((MultipartSigned)msg.Body).Verify(ctx))
                {
                    if (!s.Verify(true))
                    {
                        throw new Exception("The signature does not match the mail.");
                    }
                }
            }
            return new Certificate();
        }

        // No key store here: without a key MimeKit throws and the mail stays as it is.
        public Mail Decrypt(Certificate cert)
        {
            using (TemporarySecureMimeContext ctx = new TemporarySecureMimeContext())
            {
                msg.Body = ((ApplicationPkcs7Mime)msg.Body).Decrypt(ctx);
            }
            return this;
        }
    }
}
