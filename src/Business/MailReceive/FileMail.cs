/*
 * Keeps downloaded mail bodies in memory in two levels, folder name to a per-folder dictionary
 * keyed by message UID, and turns each fetched MIME message into display text. CacheBody and
 * GetUidListCacheBody both go through FillSubMimeBodytextToContainer. It returns a cached entry
 * that already has its Mime; otherwise it selects the folder on the shared receiver in
 * StaticVariable, downloads the body, stores or patches the cache entry and calls
 * GetRightBodyText. GetRightBodyText picks a decoding path from the sender address, and most paths
 * use ProcessApple, which builds HTML body text, appends extra text parts and calls AddInlineImg
 * to reference images by cid. The receiver's folder is selected before every download because the
 * folder left selected by an earlier call may differ.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using LumiSoft.Net.Mail;
using GarraRex.Core.Common;
using GarraRex.Core.L2BProj;
using GarraRex.Core.LumiSupply;
using GarraRex.Entity;
using LumiSoft.Net.MIME;

namespace GarraRex.Business.MailReceive
{
    /// <summary>
    /// 采用文件的方式来缓存邮件,方便重启程序
    /// </summary>
    public class FileMail : ICacheMail
    {
        /// <summary>
        /// Extension added after a mail UID to form the cache file name; DeleteSpecifyMailCacheFile
        /// builds its file name this way.
        /// </summary>
        public const string Ext = ".snf";
        private PublicMethod pm = new PublicMethod();
        //邮件夹名字=邮件夹各邮件
        private IDictionary<string, FileMailDictory> m_cacheMail = new Dictionary<string, FileMailDictory>();

        /// <summary>
        /// 邮件夹对象
        /// </summary>
        public override IMailDictory this[string folder]
        {
            // Returns the folder's dictionary, or null when the folder was never added. A null
            // folder name makes Dictionary.ContainsKey throw ArgumentNullException, which is
            // logged and also yields null.
            get
            {
                try
                {
                    if (m_cacheMail.ContainsKey(folder))
                    {
                        return m_cacheMail[folder];
                    }
                }
                catch (Exception ex)
                {
                    Log4Net.Log.Error(ex.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// 是否已经包含邮件夹
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public override bool ContainsKey(string folder)
        {
            // A null folder name throws inside the dictionary; that is logged and reported as
            // false, the same as an absent folder.
            try
            {
                if (m_cacheMail.ContainsKey(folder))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log4Net.Log.Error(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 添加一个邮件夹对象
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public override IMailDictory Add(string folder)
        {
            // Returns the new dictionary only when the folder was absent; for a folder already
            // present it returns null. Callers that want the dictionary either way use
            // this[folder] ?? Add(folder), as FillSubMimeBodytextToContainer does.
            try
            {
                if (!m_cacheMail.ContainsKey(folder))
                {
                    FileMailDictory fmd = new FileMailDictory();
                    // The new dictionary records its own folder name in Folder.
                    fmd.Folder = folder;
                    m_cacheMail.Add(folder, fmd);
                    return fmd;
                }
            }
            catch (Exception ex)
            {
                Log4Net.Log.Error(ex.Message);
            }
            return null;
        }

        //缓存邮件体，从服务器下载正文及附件到本地
        public override MailHeaderAndBody CacheBody(string folder, string sMID)
        {
            // Any exception from download or body building is logged with its stack trace and
            // becomes null, so callers must check the result.
            try
            {
                return FillSubMimeBodytextToContainer(folder, sMID);
            }
            catch (Exception ex)
            {
                Log4Net.Log.Error(ex.Message + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// 缓存邮件体
        /// </summary>
        /// <param name="folder">必需已经存在</param>
        /// <param name="lssMID"></param>
        /// <returns></returns>
        public override void GetUidListCacheBody(string folder, List<string> lssMID)
        {
            // Each UID is fetched in list order and the results are dropped; the entries stay in
            // the cache. A null list does nothing, and because CacheBody catches its own errors,
            // one failing UID does not stop the rest.
            try
            {
                if (lssMID != null)
                {
                    foreach (string s in lssMID)
                    {
                        CacheBody(folder, s);
                    }
                }
            }
            catch (Exception ex)
            {
                Log4Net.Log.Error(ex.Message + ex.StackTrace);
            }
        }

        //给返回的BODY补全其Mime区域
        private MailHeaderAndBody FillSubMimeBodytextToContainer(string folder, string sMID)
        {
            try
            {
                IMailDictory imd = null;
                //内存存在
                if (m_cacheMail.ContainsKey(folder)) imd = m_cacheMail[folder];
                // mib is null when either the folder or the UID is not cached yet.
                MailHeaderAndBody mib = imd == null ? null : imd[sMID];
                // Returns early only when the entry already holds a parsed Mime. An entry without
                // Mime is downloaded again, and its body text is rebuilt below.
                if (mib != null && mib.Mime != null) return mib;

                // The receiver is shared, so its current folder must be set before each download
                // or the UID could be looked up in another folder.
                StaticVariable.s_bllmrCurr.SelectFolder(folder);//文件夹可能不同
                MailHeaderAndBody homb = StaticVariable.s_bllmrCurr.ReceiveCacheBody(sMID, null);
                // When the receiver hands back the very object already cached, there is nothing to
                // copy. If the download returns null and nothing was cached, both are null, so
                // this test is false and mib stays null. The failure then surfaces below and null
                // is returned.
                if (!object.ReferenceEquals(mib, homb))
                {
                    //内存中没有则添加
                    if (mib == null)
                    {
                        // Add returns null for an existing folder, so the indexer is tried first
                        // and Add only creates a missing folder.
                        imd = this[folder] ?? Add(folder);
                        imd.Add(sMID, homb);
                        mib = homb;
                    }
                    else
                    {
                        // The cached instance is kept and only its Mime is replaced, so its other
                        // fields stay as they were.
                        mib.Mime = homb.Mime;
                    }
                }

                // Errors while rebuilding the body, including a null mib or Mime, are swallowed
                // here, so whatever BodyText already holds is still used.
                try
                {
                    GetRightBodyText(sMID, imd, mib.Mime);
                }
                catch { }
                // Adds a space after every "<span", for example "<span style" becomes "<span
                // style". A null BodyText throws here, and the outer catch then logs and returns
                // null.
                mib.BodyText = mib.BodyText.Replace("<span", "<span ");

                return mib;
            }
            catch (Exception ex)
            {
                Log4Net.Log.Error(ex.Message+ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// 看看邮件来源，然后获得邮件内容
        /// </summary>
        /// <param name="uID"></param>
        /// <param name="mm"></param>
        private void GetRightBodyText(string uID, IMailDictory imd, Mail_Message mm)
        {
            // encoding2 is shared by the branches that decode raw part bytes as big5; BodyEncode
            // records the encoding's BodyName.
            Encoding encoding2 = null;
            // The branch is chosen from the sender of the cached entry's Mime, and the first match
            // wins. A missing From goes straight to ProcessApple. In calls from
            // FillSubMimeBodytextToContainer, mm is that same entry's Mime.
            if (imd[uID].Mime.From == null)
            {
                ProcessApple(uID, imd, mm);
            }
            else if (imd[uID].Mime.From.ToString().Contains("@foxconn.com"))
            {
                // First domain branch, matched by case-sensitive substring on the sender text.
                // HTML bodies are preferred, plain-text bodies are the fallback, and any exception
                // falls to the part scan in the catch below.
                try
                {
                    if (imd[uID].Mime != null && imd[uID].Mime.BodyHtmlText != null)
                    {
                        // Any HTML part makes the entry HTML before the transfer encoding is
                        // examined.
                        imd[uID].IsHtml = true;
                        // With no top-level transfer encoding, as for a multipart root, the HTML
                        // is taken part by part below; otherwise the library's decoded HTML is
                        // used directly.
                        if (mm.ContentTransferEncoding == null)
                        {
                            // When AcceptLanguage is not "BGIT", the HTML is copied and one <br>
                            // is inserted before the closing body tag. The lowercase tag is tried
                            // first, then uppercase, and a tag found at position 0 is left alone
                            // because i must be positive.
                            if (imd[uID].Mime.AcceptLanguage != "BGIT")
                            {
                                imd[uID].BodyText = mm.BodyHtmlText;
                                int i = imd[uID].BodyText.IndexOf("</body>");
                                if (i < 0)
                                {
                                    i = imd[uID].BodyText.IndexOf("</BODY>");
                                }
                                if (i > 0)
                                {
                                    imd[uID].BodyText = imd[uID].BodyText.Insert(i, "<br>");
                                }
                            }


                            // Only the first quoted-printable text/html part is used, and the loop
                            // stops after it. If that part declares no charset, its raw bytes are
                            // decoded as big5; otherwise the library's decoded HTML is kept.
                            foreach (MIME_Entity mme in mm.AllEntities)
                            {

                                if (mme.ContentTransferEncoding == "quoted-printable" && mme.ContentType != null && mme.ContentType.TypeWithSubtype == "text/html")
                                {
                                    MIME_b_Text rtxt = mme.Body as MIME_b_Text;

                                    if (mme.ContentTransferEncoding == "quoted-printable")
                                    {
                                        if (mme.ContentType != null && string.IsNullOrEmpty(mme.ContentType.Param_Charset))
                                        {
                                            encoding2 = DecodingSupply.GetEncoding("big5");
                                            imd[uID].BodyEncode = encoding2.BodyName;
                                            string strMd = encoding2.GetString(rtxt.Data);
                                            imd[uID].BodyText = strMd;
                                        }
                                        else
                                        {
                                            imd[uID].BodyText = mm.BodyHtmlText;
                                        }
                                    }
                                    break;
                                }
                            }

                        }
                        else
                        {
                            imd[uID].BodyText = mm.BodyHtmlText;
                        }
                    }
                    else if (imd[uID].Mime != null && imd[uID].Mime.BodyText != null)
                    {
                        // Plain-text bodies are marked HTML only when they contain one of the
                        // markers IsBodytextContainHtmlFlag looks for, and NUL characters become
                        // CRLF.
                        imd[uID].IsHtml = IsBodytextContainHtmlFlag(imd[uID].Mime.BodyText);
                        imd[uID].BodyText = mm.BodyText;

                        imd[uID].BodyText = imd[uID].BodyText.Replace("\0", "\r\n");
                    }
                }
                catch
                {
                    // Fallback for this branch: every text/plain part that is inline or has no
                    // disposition is decoded with its own charset, and later parts overwrite
                    // earlier ones, so the last match wins. If no part matched and BodyText is
                    // null, the Replace below throws out of this method.
                    foreach (MIME_Entity mimeEnity in imd[uID].Mime.AllEntities)
                    {
                        #region 找出正文部分)
                        if (mimeEnity.ContentType != null && mimeEnity.ContentType.TypeWithSubtype != null && mimeEnity.ContentType.TypeWithSubtype.ToLower() == "text/plain")
                        {
                            if (mimeEnity.ContentDisposition == null || mimeEnity.ContentDisposition.DispositionType != null && mimeEnity.ContentDisposition.DispositionType.ToLower() == "inline")
                            {
                                MIME_b_Text rtxt = mimeEnity.Body as MIME_b_Text;
                                imd[uID].BodyText = PublicMethod.GetCanUseEncoding(mimeEnity.ContentType.Param_Charset).GetString(rtxt.Data);
                            }
                        }
                        #endregion
                    }
                    imd[uID].BodyText = imd[uID].BodyText.Replace("\0", "\r\n");
                }
            }
            else if (imd[uID].Mime.From.ToString().Contains("@apple.com") || imd[uID].Mime.From.ToString().Contains("@asia.apple.com"))
            {
                // Second domain pair, matched by case-sensitive substring, is handled entirely by
                // ProcessApple.
                ProcessApple(uID, imd, mm);
            }
            else if (imd[uID].Mime.From.ToString().ToUpper(CultureInfo.InvariantCulture).Contains("@HP.COM"))
            {
                // Third domain, matched case-insensitively, is also handled entirely by
                // ProcessApple.
                ProcessApple(uID, imd, mm);
            }
            else if (mm.From.ToString().ToUpper(CultureInfo.InvariantCulture).EndsWith("@EBMAIL.CHINATRUST.COM.TW", StringComparison.Ordinal))
            {
                // This branch tests mm.From and needs the upper-cased address to end with the
                // fixed domain, compared ordinally. The first text/html part's raw bytes are
                // decoded as big5 whatever charset the part declares, and the result is marked
                // HTML.
                foreach (MIME_Entity mimeEnity in mm.AllEntities)
                {
                    if (mimeEnity.Body is MIME_b_Text)
                    {
                        MIME_b_Text rtxt = mimeEnity.Body as MIME_b_Text;
                        if (mimeEnity.ContentType != null && mimeEnity.ContentType.TypeWithSubtype == "text/html")
                        {
                            encoding2 = DecodingSupply.GetEncoding("big5");//CHINESE TRADITIONAL
                            string strMd = encoding2.GetString(rtxt.Data);
                            imd[uID].BodyEncode = encoding2.BodyName;
                            imd[uID].IsHtml = true;
                            imd[uID].BodyText = strMd;
                            break;
                        }
                    }
                }
            }
                    else
                    {
                        try
                        {
                            // Senders whose lower-cased address starts with the fixed prefix keep
                            // the BodyText the entry already holds. Its CRLF pairs become <br> and
                            // it is treated as HTML.
                            if (imd[uID].Mime.From.ToString().ToLower().StartsWith("tiptop@"))
                            {
                                imd[uID].BodyText = imd[uID].BodyText.Replace("\r\n", "<br>");
                                imd[uID].IsHtml = true;
                            }
                            else
                            {
                                // All other senders go through ProcessApple. A result that is not
                                // yet HTML is promoted when its text contains one of the HTML
                                // markers.
                                ProcessApple(uID, imd, mm);

                                if (imd[uID].IsHtml)
                                {
                                }
                                else
                                {
                                    if (IsBodytextContainHtmlFlag(imd[uID].BodyText))
                                    {
                                        imd[uID].IsHtml = true;
                                    }
                                }
                                // Uses the entry's From field, not the Mime header. For senders
                                // starting with SYSTEM@, text without HTML markers is wrapped in
                                // <xmp> so it renders literally, line breaks included, and the
                                // entry always ends up HTML.
                                if (imd[uID].From.ToUpper(CultureInfo.InvariantCulture).StartsWith("SYSTEM@", StringComparison.Ordinal))
                                {
                                    if (imd[uID].Mime != null && imd[uID].Mime.BodyText != null)
                                    {
                                        imd[uID].IsHtml = IsBodytextContainHtmlFlag(imd[uID].BodyText);
                                        if (!imd[uID].IsHtml)
                                        {
                                            imd[uID].BodyText = "<xmp>" + imd[uID].BodyText + "</xmp>";
                                        }
                                        imd[uID].IsHtml = true;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // When anything above throws, the first text part that is text/plain
                            // or text/html is decoded as big5 from its raw bytes. CRLF becomes
                            // <br> and the entry is marked HTML.
                            foreach (MIME_Entity mimeEnity in mm.AllEntities)
                            {
                                if (mimeEnity.Body is MIME_b_Text)
                                {
                                    MIME_b_Text rtxt = mimeEnity.Body as MIME_b_Text;
                                    if (mimeEnity.ContentType != null && mimeEnity.ContentType.TypeWithSubtype == "text/plain")
                                    {
                                        encoding2 = DecodingSupply.GetEncoding("big5");//CHINESE TRADITIONAL
                                        string strMd = encoding2.GetString(rtxt.Data);
                                        strMd = strMd.Replace("\r\n", "<br>");
                                        imd[uID].IsHtml = true;
                                        imd[uID].BodyText = strMd;
                                        imd[uID].BodyEncode = encoding2.BodyName;
                                        break;
                                    }
                                    else if (mimeEnity.ContentType != null && mimeEnity.ContentType.TypeWithSubtype == "text/html")
                                    {
                                        encoding2 = DecodingSupply.GetEncoding("big5");//CHINESE TRADITIONAL
                                        string strMd = encoding2.GetString(rtxt.Data);
                                        strMd = strMd.Replace("\r\n", "<br>");
                                        imd[uID].IsHtml = true;
                                        imd[uID].BodyText = strMd;
                                        imd[uID].BodyEncode = encoding2.BodyName;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                        // Runs after every branch: one <br> goes before a lowercase "</body>"
                        // only, and only for HTML. A body already given a <br> in the first domain
                        // branch therefore gets a second one. A null BodyText throws, and the
                        // caller swallows it.
                        int j = imd[uID].BodyText.IndexOf("</body>");
                        if (j > 0)
                        {
                            if (imd[uID].IsHtml)
                            {
                                imd[uID].BodyText = imd[uID].BodyText.Insert(j, "<br>");
                            }
                        }
                          
        }

        /// <summary>
        /// 恢复苹果邮件 正文和附图信息,苹果公司发送的外部邮件body用body text接收不到
        /// 或邮件包含附图
        /// </summary>
        /// <param name="uID">邮件唯一标识</param>
        private void ProcessApple(string uID, IMailDictory imd, Mail_Message mime)
        {
            try
            {
                // There are three cases: the message has HTML text, it has only plain text, or it
                // has neither. Any exception in them drops to the catch at the end, which takes
                // the first text part decoded as UTF-8.
                if (imd[uID].Mime != null && imd[uID].Mime.BodyHtmlText != null)
                {
                    // BodyText is reset to "" first, so the length test passes whenever the HTML
                    // text is non-empty. For example, 120 characters of HTML against length 0
                    // takes the HTML and sets IsHtml. An empty HTML text leaves "" and a false
                    // marker check.
                    imd[uID].BodyText = "";

                    if (imd[uID].BodyText != null && mime.BodyHtmlText.Length > imd[uID].BodyText.Length)
                    {
                        imd[uID].BodyText = mime.BodyHtmlText;
                        imd[uID].IsHtml = true;
                    }
                    else
                    {
                        imd[uID].IsHtml = IsBodytextContainHtmlFlag(imd[uID].BodyText);
                    }

                    // isForwardOrReply is true when any multipart/mixed entity is nested under a
                    // parent, meaning it is not the message root.
                    bool isForwardOrReply = false;

                    foreach (MIME_Entity mimeEnity in mime.AllEntities)
                    {
                        if (mimeEnity.ContentType != null && mimeEnity.ContentType.TypeWithSubtype != null &&
                            mimeEnity.ContentType.TypeWithSubtype.ToLower() == "multipart/mixed" && mimeEnity.Parent != null)
                        {
                            isForwardOrReply = true;
                        }
                    }

                    // Each text/html part whose text differs from the message's main HTML is
                    // inserted before the closing body tag (uppercase searched first) after a
                    // <br><hr><br> separator. Then every line break in the whole body becomes
                    // <br>.
                    foreach (MIME_Entity mimeEnity in mime.AllEntities)
                    {
                        if (mimeEnity.Body is MIME_b_Text && mimeEnity.ContentType != null
                            && mimeEnity.ContentType.SubType == "html" && mimeEnity.ContentType.Type == "text")
                        {
                            if (!isForwardOrReply)
                            {//事实上，只有原邮件回复或转发附图，即就是isForwardOrReply为true时，才需要，不然，邮件单独打开时，图片是不需要添加上去的
                                continue;
                            }
                            MIME_b_Text rtxt = mimeEnity.Body as MIME_b_Text;
                            try
                            {
                                if (rtxt.Text != mime.BodyHtmlText && mime.BodyHtmlText != null)
                                {
                                    int i = imd[uID].BodyText.IndexOf("</BODY>");
                                    if (i < 0)
                                    {
                                        i = imd[uID].BodyText.IndexOf("</body>");
                                    }
                                    if (i > 0)
                                    {
                                        if (rtxt.Text != null)
                                        {
                                            imd[uID].BodyText = imd[uID].BodyText.Insert(i, "<br><hr><br> " + rtxt.Text);//将换行标记，分隔符都写在前面，而没有写在后面，因为后面有引号，而有 分隔符为：<br>-----<br><br>
                                            imd[uID].BodyText = imd[uID].BodyText.Replace("\r\n", "<br>");
                                            imd[uID].BodyText = imd[uID].BodyText.Replace("\n", "<br>");
                                        }
                                    }
                                    else
                                    {
                                        // With no closing body tag, the part goes before the last
                                        // character. For example, a body "abc>" gets it at index
                                        // 3, just before ">". An empty body gives index -1, which
                                        // throws and falls to the UTF-8 retry below.
                                        imd[uID].BodyText = imd[uID].BodyText.Insert(imd[uID].BodyText.Length - 1, "<br><hr><br> " + rtxt.Text);//将换行标记，分隔符都写在前面，而没有写在后面，因为后面有引号，而有 分隔符为：<br>-----<br><br>
                                        imd[uID].BodyText = imd[uID].BodyText.Replace("\r\n", "<br>");
                                        imd[uID].BodyText = imd[uID].BodyText.Replace("\n", "<br>");
                                    }
                                }
                            }


                            catch (Exception)
                            {
                                try
                                {
                                    // The retry decodes the part's raw bytes as UTF-8 and inserts
                                    // only when a closing body tag exists; any further failure is
                                    // ignored.
                                    string tmp = System.Text.Encoding.UTF8.GetString(rtxt.Data);
                                    if (tmp != mime.BodyHtmlText && mime.BodyHtmlText != null)
                                    {
                                        int i = imd[uID].BodyText.IndexOf("</BODY>");
                                        if (i < 0)
                                        {
                                            i = imd[uID].BodyText.IndexOf("</body>");
                                        }
                                        if (i > 0)
                                        {
                                            if (rtxt.Text != null)
                                            {
                                                imd[uID].BodyText = imd[uID].BodyText.Insert(i, "<br><hr><br> " + tmp);//将换行标记，分隔符都写在前面，而没有写在后面，因为后面有引号，而有 分隔符为：<br>-----<br><br>
                                                imd[uID].BodyText = imd[uID].BodyText.Replace("\r\n", "<br>");
                                                imd[uID].BodyText = imd[uID].BodyText.Replace("\n", "<br>");
                                            }
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }

                    // For nested multipart/mixed messages, the message's plain body text is also
                    // appended. Only "<" is escaped to &lt;, so the text shows literally, and line
                    // breaks become <br>.
                    if (isForwardOrReply)
                    {
                        int i = imd[uID].BodyText.IndexOf("</BODY>");
                        if (i < 0)
                        {
                            i = imd[uID].BodyText.IndexOf("</body>");
                        }
                        if (i > 0)
                        {
                            if (imd[uID].Mime.BodyText != null)
                            {
                                string tmp = imd[uID].Mime.BodyText.Replace("<", "&lt;");
                                tmp = tmp.Replace("\r\n", "<br>");
                                tmp = tmp.Replace("\n", "<br>");
                                imd[uID].BodyText = imd[uID].BodyText.Insert(i, "<br><hr><br> " + tmp);

                            }

                        }
                    }
                    // Inline image tags are added after all text parts have been inserted.
                    AddInlineImg(imd, uID);
                }
                else if (imd[uID].Mime != null && imd[uID].Mime.BodyText != null)
                {
                    // A plain-text message that IsMailFromAppleOnlyTxt accepts stays non-HTML with
                    // its text unchanged, and no images are added.
                    if (IsMailFromAppleOnlyTxt(imd[uID].Mime))
                    {
                        imd[uID].IsHtml = false;
                        return;
                    }
                    imd[uID].IsHtml = true;
                    // Wrapping in html/body gives the lowercase closing tag that the later inserts
                    // search for.
                    imd[uID].BodyText = "<html><body>" + imd[uID].BodyText + "</body></html>";
                    if (imd[uID].Mime.ContentTransferEncoding == null)//如果不是qp编码。则替换回车\r\n
                    {
                        imd[uID].BodyText = imd[uID].BodyText.Replace("\r\n", "<br>");
                        imd[uID].BodyText = imd[uID].BodyText.Replace("\n", "<br>");
                    }
                    else
                    {
                        if (imd[uID].Mime.BodyHtmlText != null)
                        {
                            imd[uID].BodyText = imd[uID].Mime.BodyHtmlText.Replace("\r\n", "<br>");
                            imd[uID].BodyText = imd[uID].BodyText.Replace("\n", "<br>");
                        }
                        else
                        {
                            imd[uID].BodyText = imd[uID].BodyText.Replace("\r\n", "<br>");
                            imd[uID].BodyText = imd[uID].BodyText.Replace("\n", "<br>");
                        }


                    }

                    // Images are inserted before the closing tag first, and the extra plain parts
                    // below are inserted at the same tag afterwards, so the plain parts appear
                    // after the images.
                    AddInlineImg(imd, uID);

                    // Each text/plain part whose text differs from the message's main plain text
                    // is appended with the same separator and line-break conversion. A failure on
                    // one part is ignored and the loop goes on.
                    foreach (MIME_Entity mimeEnity in mime.AllEntities)
                    {
                        if (mimeEnity.Body is MIME_b_Text && mimeEnity.ContentType != null
                            && mimeEnity.ContentType.SubType == "plain" && mimeEnity.ContentType.Type == "text")
                        {
                            MIME_b_Text rtxt = mimeEnity.Body as MIME_b_Text;
                            try
                            {
                                if (rtxt.Text != mime.BodyText && mime.BodyText != null)
                                {
                                    int i = imd[uID].BodyText.IndexOf("</BODY>");
                                    if (i < 0)
                                    {
                                        i = imd[uID].BodyText.IndexOf("</body>");
                                    }
                                    if (i > 0)
                                    {
                                        if (rtxt.Text != null)
                                        {
                                            imd[uID].BodyText = imd[uID].BodyText.Insert(i, "<br><hr><br> " + rtxt.Text);//将换行标记，分隔符都写在前面，而没有写在后面，因为后面有引号，而有 分隔符为：<br>-----<br><br>
                                            imd[uID].BodyText = imd[uID].BodyText.Replace("\r\n", "<br>");
                                            imd[uID].BodyText = imd[uID].BodyText.Replace("\n", "<br>");
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                else
                {
                    // With neither HTML nor plain text, the default HTML constant is used so
                    // inline images still have a body to go into.
                    imd[uID].BodyText = ConstData.htmlDefault;
                    imd[uID].IsHtml = true;
                    AddInlineImg(imd, uID);
                }
            }
            catch
            {
                try
                {
                    // The first text/plain or text/html part in entity order wins, decoded as
                    // UTF-8. A plain part sets IsHtml false, while an HTML part uses the marker
                    // check. A part with a null ContentType throws, and that is logged.
                    foreach (MIME_Entity mimeEnity in imd[uID].Mime.AllEntities)
                    {
                        if (mimeEnity.Body is MIME_b_Text &&
                            mimeEnity.ContentType.SubType == "plain" && mimeEnity.ContentType.Type == "text")
                        {
                            MIME_b_Text rtxt = mimeEnity.Body as MIME_b_Text;
                            imd[uID].BodyText = Encoding.UTF8.GetString(rtxt.Data);
                            imd[uID].IsHtml = false;
                            break;
                        }
                        if (mimeEnity.Body is MIME_b_Text &&
                             mimeEnity.ContentType.SubType == "html" && mimeEnity.ContentType.Type == "text")
                        {
                            MIME_b_Text rtxt = mimeEnity.Body as MIME_b_Text;
                            imd[uID].BodyText = Encoding.UTF8.GetString(rtxt.Data);
                            imd[uID].IsHtml = IsBodytextContainHtmlFlag(imd[uID].BodyText);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log4Net.Log.Error(GetType() + ex.Message);
                }
            }
        }

        /// <summary>
        /// 是否为苹果只有纯文本
        /// </summary>
        /// <param name="mailMessage"></param>
        /// <returns></returns>
        private bool IsMailFromAppleOnlyTxt(Mail_Message mailMessage)
        {
            // Returns true for a null message. Returns false when the plain text has HTML markers,
            // or when any image part is inline. It also returns false when an image has a
            // Content-ID but no disposition and no name, and that id is missing from the HTML
            // text. Angle brackets are stripped first, so "<img1>" is searched as "img1".
            if (mailMessage != null)
            {
                if (IsBodytextContainHtmlFlag(mailMessage.BodyText))
                {
                    return false;
                }
                foreach (MIME_Entity tmpEntity in mailMessage.AllEntities)
                {
                    if (tmpEntity.Body is MIME_b_Image)
                    {
                        if (tmpEntity.ContentDisposition != null && tmpEntity.ContentDisposition.DispositionType == "inline")
                        {
                            return false;
                        }

                        if (tmpEntity.ContentID != null && tmpEntity.ContentDisposition == null && tmpEntity.ContentType != null && tmpEntity.ContentType.Param_Name == null)
                        {
                            string newcontentId = tmpEntity.ContentID;
                            if (tmpEntity.ContentID.StartsWith("<") && tmpEntity.ContentID.EndsWith(">"))
                            {
                                newcontentId = tmpEntity.ContentID.Remove(0, 1);
                                newcontentId = newcontentId.Remove(newcontentId.Length - 1);
                            }

                            if (mailMessage.BodyHtmlText != null && !mailMessage.BodyHtmlText.Contains(newcontentId))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 为富文本加入内嵌图片
        /// </summary>
        /// <param name="imd"></param>
        /// <param name="uID">邮件唯一标识</param>
        private void AddInlineImg(IMailDictory imd, string uID)
        {
            try
            {
                // Each image part is handled by one of three cases. The new ids are written back
                // into the MIME entities, so a second call skips images the first call handled in
                // the first two cases. Any exception ends the walk silently, and changes made so
                // far are kept.
                Random rd = new Random();
                foreach (MIME_Entity mimeEnity in imd[uID].Mime.AllEntities)
                {
                        if (mimeEnity.Body is MIME_b_Image)
                        {
                            MIME_b_Image rImage = mimeEnity.Body as MIME_b_Image;

                            if (mimeEnity.ContentDisposition != null
                                && mimeEnity.ContentDisposition.DispositionType == "inline")
                            {
                                // Inline images that already carry a Content-ID are skipped. The
                                // others get a fixed prefix plus a new GUID as id, and an <IMG
                                // src='cid:...'> is put before the closing body tag.
                                if (mimeEnity.ContentID != null)
                                    continue;
                                mimeEnity.ContentID = "mys_super_" + Guid.NewGuid();

                                int i = imd[uID].BodyText.IndexOf("</BODY>");
                                if (i < 0)
                                {
                                    i = imd[uID].BodyText.IndexOf("</body>");
                                }
                                if (i > 0)
                                {
                                    string tmp = "<br><hr><br><IMG border=0 hspace=0 "
                                        + " align=baseline "
                                        + "src='cid:" + mimeEnity.ContentID + "'" + ">";

                                    imd[uID].BodyText = imd[uID].BodyText.Insert(i, tmp);
                                }
                            }
                            else
                                if (mimeEnity.ContentID != null && mimeEnity.ContentDisposition == null && mimeEnity.ContentType != null
                                     &&  mimeEnity.ContentType.Param_Name == null)
                                {
                                    // An image with a Content-ID but no disposition and no name is
                                    // only changed when its bracket-stripped id does not appear in
                                    // the HTML text. A null HTML text leaves it untouched.
                                    string newcontentId = mimeEnity.ContentID;
                                    if (mimeEnity.ContentID.StartsWith("<") && mimeEnity.ContentID.EndsWith(">"))
                                    {
                                        newcontentId = mimeEnity.ContentID.Remove(0, 1);
                                        newcontentId = newcontentId.Remove(newcontentId.Length - 1);
                                    }
                                    if (imd[uID].Mime.BodyHtmlText != null && !imd[uID].Mime.BodyHtmlText.Contains(newcontentId))
                                    {
                                        mimeEnity.ContentID = "mys_super_" + Guid.NewGuid();

                                        mimeEnity.ContentDisposition = new MIME_h_ContentDisposition("inline");

                                        if (mimeEnity.ContentType != null && mimeEnity.ContentType.Param_Name == null)
                                        {
                                            // Random.Next excludes its upper bound, so names run
                                            // from ATT1 to ATT9998 plus the subtype, for example
                                            // "ATT4821.jpeg". The same name goes into the
                                            // Content-Type name parameter.
                                            mimeEnity.ContentDisposition.Param_FileName = "ATT" + rd.Next(1, 9999) +
                                                                                          "." +
                                                                                          mimeEnity.ContentType.
                                                                                              SubType;

                                            mimeEnity.ContentType.Param_Name = mimeEnity.ContentDisposition.Param_FileName;
                                        }
                                        else
                                            if (mimeEnity.ContentType != null && mimeEnity.ContentType.Param_Name != null)
                                            {
                                                mimeEnity.ContentDisposition.Param_FileName = mimeEnity.ContentType.Param_Name;
                                            }

                                        int i = imd[uID].BodyText.IndexOf("</BODY>");

                                        if (i < 0)
                                        {
                                            i = imd[uID].BodyText.IndexOf("</body>");
                                        }
                                        if (i < 0)
                                        {
                                            i = imd[uID].BodyText.Length - 1;//不能写为0，万一插入的标现带结束标签
                                        }
                                        if (i > 0)
                                        {
                                            string tmp = "<br><hr><br><IMG border=0 hspace=0 "
                                                         + " align=baseline "
                                                         + "src='cid:" + mimeEnity.ContentID + "'" + ">";

                                            imd[uID].BodyText = imd[uID].BodyText.Insert(i, tmp);
                                        }
                                    }
                                }
                                else if (mimeEnity.ContentLocation != null && imd[uID].BodyText.Contains(mimeEnity.ContentLocation))
                                {
                                    // A part whose Content-Location appears in the body gets a
                                    // bare GUID id, and every occurrence of the location text in
                                    // the body is replaced by cid: plus that id.
                                    mimeEnity.ContentID = Guid.NewGuid().ToString();
                                    string replstr = mimeEnity.ContentLocation;
                                    string tmpstr = "cid:" + mimeEnity.ContentID;
                                    imd[uID].BodyText = imd[uID].BodyText.Replace(replstr, tmpstr);
                                }
                        }
                }
            }
            catch (Exception)
            {
            }   
        }

        /// <summary>
        /// 判断Body是否是富文本
        /// </summary>
        /// <param name="bodyHtmlContent"></param>
        private bool IsBodytextContainHtmlFlag(string bodyHtmlContent)
        {
            // Upper-cases with the invariant culture and looks for a fixed set of bare tags.
            // "<p>hi</p>" matches through "</P>", but "<div class=x>hi" does not, because only
            // "<DIV>" without attributes is listed. Null or empty input gives false.
            bool isContainHtml = false;
            if (!string.IsNullOrEmpty(bodyHtmlContent))
            {
                bodyHtmlContent = bodyHtmlContent.ToUpper(CultureInfo.InvariantCulture);
                if (bodyHtmlContent.Contains("<BR>") || bodyHtmlContent.Contains("<DIV>") || bodyHtmlContent.Contains("</DIV>") || bodyHtmlContent.Contains("<BODY>")
                    || bodyHtmlContent.Contains("</BODY>") || bodyHtmlContent.Contains("</P>") || bodyHtmlContent.Contains("<SPAN>")
                    || bodyHtmlContent.Contains("<LABEL>") || bodyHtmlContent.Contains("</SPAN>") || bodyHtmlContent.Contains("</LABEL>")
                    || bodyHtmlContent.Contains("<TABLE>") || bodyHtmlContent.Contains("</TABLE>")
                    )
                    isContainHtml = true;
            }
            return isContainHtml;
        }

        private static string GetCacheFilePath(string folderName)
        {
            // Appends temp, the folder name and a trailing backslash by plain concatenation, so a
            // file name can be added directly, as DeleteSpecifyMailCacheFile does.
            string filePath = new PublicMethod().GetAppDataPath("address");
            filePath = filePath + "temp\\" + folderName + "\\";
            return filePath;
        }

        private byte[] GetAllBytesFromFile(string fileFullPath)
        {
            // The length read once when the file is opened sets how many bytes are read. Each pass
            // reads one byte into a fresh buffer and appends it, and an empty file gives an empty
            // array.
            byte[] returnData = null;
            using (FileStream FS = File.OpenRead(fileFullPath))
            {
                long fileLong = FS.Length;
                List<byte> lsb = new List<byte>();
                long tmplong = fileLong;
                while (tmplong > 0)
                {
                    //Buffer定义是为了每次读到
                    byte[] Buffer = new byte[1];
                    int hasread = FS.Read(Buffer, 0, 1);
                    tmplong = tmplong - hasread;
                    //将byte从Buffer添加到lsb中存起来
                    lsb.Add(Buffer[0]);
                }
                returnData = lsb.ToArray();
            }
            return returnData;
        }

        /// <summary>
        /// 删除缓存文件，只删除邮件体部分的，而不删除附件的。
        /// </summary>
        /// <returns>成功返回true,失败false</returns>
        private static bool DeleteSpecifyMailCacheFile(string folderName, string mailUid)
        {
            try
            {
                // The file is the cache path plus the UID plus Ext. A missing file is not an
                // error, and any exception is logged rather than thrown, so true is returned on
                // every path.
                string filePath = GetCacheFilePath(folderName);
                string fileFullName = filePath + mailUid + FileMail.Ext;
                if (File.Exists(fileFullName))
                {
                    File.Delete(fileFullName);
                }
            }
            catch (Exception ex)
            {
                Log4Net.Log.Error("删除缓存文件时失败了，具体原因为：" + ex.Message);
            }
            return true;
        }
    }

    /// <summary>
    /// 文件夹下的邮件组
    /// </summary>
    public class FileMailDictory : IMailDictory
    {
        //<邮件UID，与邮件信息>
        private IDictionary<string, MailHeaderAndBody> m_cacheMail = new Dictionary<string, MailHeaderAndBody>();
        /// <summary>
        /// Folder name set by FileMail.Add.
        /// </summary>
        private string folder = "";

        /// <summary>
        /// The setter replaces the whole dictionary, and every later lookup uses the supplied
        /// instance.
        /// </summary>
        public override System.Collections.Generic.IDictionary<string, MailHeaderAndBody> CacheMail
        {
            get
            {
                return m_cacheMail;
            }
            set
            {
                m_cacheMail = value;
            }
        }

        public string Folder
        {
            get
            {
                return folder;
            }
            set
            {
                folder = value;
            }
        }

        public void ClearAttachement()
        {
            foreach (KeyValuePair<string, MailHeaderAndBody> one in m_cacheMail)
            {
            }
        }
        #region IMailDictory 成员

        /// <summary>
        /// 邮件唯一标识
        /// </summary>
        /// <param name="uId">邮件唯一标识</param>
        /// <returns></returns>
        public override MailHeaderAndBody this[string uId]
        {
            get
            {
                try
                {
                    // A null UID throws inside the dictionary; that is logged and gives null, the
                    // same as an unknown UID.
                    if (m_cacheMail.ContainsKey(uId))
                    {
                        return m_cacheMail[uId];
                    }
                }
                catch (Exception ex)
                {
                    Log4Net.Log.Error(ex.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// 当前文件夹中是否有相应的邮件体
        /// </summary>
        /// <param name="uId">邮件唯一标识</param>
        /// <returns></returns>
        public override bool ContainsKey(string uId)
        {
            try
            {
                if (m_cacheMail.ContainsKey(uId))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log4Net.Log.Error(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 删除一封缓存邮件体
        /// </summary>
        /// <param name="uId">邮件唯一标识</param>
        /// <returns></returns>
        public override bool Remove(string uId)
        {
            // Unlike the lookups, this has no catch, so a null UID throws to the caller.
            if (m_cacheMail.ContainsKey(uId))
            {
                m_cacheMail.Remove(uId);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 添加邮件体
        /// </summary>
        /// <param name="uId">邮件唯一标识</param>
        /// <param name="mailBody">此邮件体的名块是空的</param>
        /// <returns></returns>
        public override void Add(string uId, MailHeaderAndBody mailBody)
        {
            // The first entry for a UID is kept and later adds are ignored, so replacing an entry
            // needs Remove first.
            if (!m_cacheMail.ContainsKey(uId))
            {
                m_cacheMail.Add(uId, mailBody);
            }
        }

        /// <summary>
        /// Same first-entry-wins rule as Add(uId, mailBody).
        /// </summary>
        public override void Add(KeyValuePair<string, MailHeaderAndBody> one)
        {
            if (!m_cacheMail.ContainsKey(one.Key))
            {
                m_cacheMail.Add(one.Key, one.Value);
            }
        }
        #endregion
    }
}
