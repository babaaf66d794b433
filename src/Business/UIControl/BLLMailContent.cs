/*
 * Repairs mail content before display or parsing. MailContentAdjust applies text fixes to an HTML
 * body, some only for certain sender domains, and rejoins tags split by a line break.
 * MailMessageAdjust reparses raw message bytes after relabelling CP936 charsets as GB2312, and
 * returns null when there was nothing to relabel or the sender belongs to either of two excluded
 * domains.
 */
using System.Text;
using GarraRex.Core.Common;
using GarraRex.Core.LumiSupply;

namespace GarraRex.Business.UIControl
{
    using System;
    using System.Text.RegularExpressions;
    using LumiSoft.Net.Mail;

    internal class BLLMailContent
    {
        #region 郵件內容適配器

        public static string MailContentAdjust(string bodyValue, string From)
        {
            // Mail from this domain has its inline display:none rules removed, so hidden parts
            // show.
            if (From.EndsWith("@zhaopinmail.com"))
                bodyValue = bodyValue.Replace("display:none;", "");

            // VML image markup from this domain is turned into plain img tags with shapes
            // attributes.
            if (From.EndsWith("@partner.example"))
                bodyValue = bodyValue.Replace("v:shapes=\"", "shapes=\"").Replace("<v:imagedata", "<img");

            // NUL characters are dropped from every body.
            bodyValue = bodyValue.Replace("\0", "");

            string[] star = { "CENTER", "COL", "DIV", "DL", "DT", "FRAMESET", "LI", "MAIN", "MARK", "NAV", "NOFRAMES", "OL", "P", "PRE", "Q", "RP", "RT", "RUBY", "S", "SECTION", "SELECT", "SMALL", "SPAN", "STRIKE", "STRONG", "SUB", "SUMMARY", "SUP", "TBODY", "TD", "TFOOT", "TH", "THEAD", "TIME", "TITLE", "TT", "TR", "U", "UL" };

            // Rejoins tags folded as "<", CRLF, space, name: "<\r\n div>" becomes "<DIV>", because
            // matching ignores case but the replacement uses the list's capitals.
            foreach (string str in star)
            {
                bodyValue = Regex.Replace(bodyValue, "<\r\n " + str + ">", "<" + str + ">", RegexOptions.IgnoreCase);
                bodyValue = Regex.Replace(bodyValue, "<\r\n /" + str + ">", "</" + str + ">", RegexOptions.IgnoreCase);
            }

            bodyValue = Regex.Replace(bodyValue, "<t\r\n d>", "<td>", RegexOptions.IgnoreCase);
            bodyValue = Regex.Replace(bodyValue, "</t\r\n d>", "</td>", RegexOptions.IgnoreCase);
            bodyValue = Regex.Replace(bodyValue, "<\r\n td", "<td", RegexOptions.IgnoreCase);

            return bodyValue;
        }

        public static Mail_Message MailMessageAdjust(byte[] src, string from)
        {
            // Null is returned for these senders without reading the bytes, as it is later when no
            // CP936 label is found.
            if (!string.IsNullOrEmpty(from) && (from.EndsWith("@mail.factory.example") || from.EndsWith("@branch.factory.example")))
            {
                return null;
            }
            Mail_Message message = null;
            Encoding latin1 = DecodingSupply.GetEncoding("iso88591");
            // The bytes are decoded one char per byte (ISO-8859-1), so the raw text can be searched
            // for charset labels and 8-bit bodies come back unchanged.
            string tdst = latin1.GetString(src);
            if (tdst.IndexOf("charset=cp936", StringComparison.OrdinalIgnoreCase) != -1)
            {
                tdst = Regex.Replace(tdst, "charset=cp936", "charset=gb2312", RegexOptions.IgnoreCase);
                // The +9 below skips "?CP936?B?", the nine-character charset label of a base64
                // encoded word, which is replaced by "?GB2312?B?".
                int start = tdst.IndexOf("?CP936?B?", StringComparison.OrdinalIgnoreCase);
                while (start != -1)
                {
                    tdst = tdst.Substring(0, start) + "?GB2312?B?" +
                           tdst.Substring(start + 9);
                    start = tdst.IndexOf("?CP936?B?", StringComparison.OrdinalIgnoreCase);
                }
                // Encoding back with ISO-8859-1 restores the original bytes apart from the
                // relabelled charsets.
                byte[] tsrc = latin1.GetBytes(tdst);
                System.IO.MemoryStream ms = new System.IO.MemoryStream(tsrc);
                message = Mail_Message.ParseFromStream(ms);
                ms.Close();
            }
            // Encoded words are left here only when the charset= label was absent, since the loop
            // above replaces all of them.
            if (tdst.IndexOf("?CP936?B?", StringComparison.OrdinalIgnoreCase) != -1)
            {
                int start = tdst.IndexOf("?CP936?B?", StringComparison.OrdinalIgnoreCase);
                while (start != -1)
                {
                    tdst = tdst.Substring(0, start) + "?GB2312?B?" +
                           tdst.Substring(start + 9);
                    start = tdst.IndexOf("?CP936?B?", StringComparison.OrdinalIgnoreCase);
                }
                byte[] tsrc = latin1.GetBytes(tdst);
                System.IO.MemoryStream ms = new System.IO.MemoryStream(tsrc);
                message = Mail_Message.ParseFromStream(ms);
                ms.Close();
            }
            return message;
        }

        #endregion
    }
}
