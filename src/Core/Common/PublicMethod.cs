using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using LumiSoft.Net.MIME;
using GarraRex.Core.LumiSupply;

namespace GarraRex.Core.Common
{
    /// <summary>
    /// 公用方法
    /// </summary>
    public class PublicMethod
    {
        const string AuditSubjectSign = "[audit]";

        // 文件夹的显示名 = 服务器上的名字
        static readonly Dictionary<string, string> s_folderNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Inbox", "INBOX" }, { "收件箱", "INBOX" }, { "收件匣", "INBOX" },
            { "Draft", "Drafts" }, { "草稿箱", "Drafts" }, { "草稿匣", "Drafts" },
            { "已发送", "Sent" }, { "已發送", "Sent" }, { "寄件備份", "Sent" },
            { "已删除", "Trash" }, { "已刪除", "Trash" }, { "垃圾箱", "Trash" },
            { "垃圾邮件", "Junk" }, { "垃圾郵件", "Junk" }
        };

        /// <summary>
        /// Drops every "..." part (the display names), quotes included.
        /// </summary>
        public string ReplaceAllDoublQuotationMarksContent(string s)
        {
            return s == null ? s : Regex.Replace(s, "\"[^\"]*\"", "");
        }

        /// <summary>
        /// "Name &lt;a@x&gt;, b@y" gives "a@x;b@y".
        /// </summary>
        public static string ExtractMailAddressFromOuter(string s)
        {
            if (s == null) return s;
            List<string> ls = new List<string>();
            foreach (string one in s.Split(';', ','))
            {
                Match m = Regex.Match(one, "<([^>]*)>");
                string address = (m.Success ? m.Groups[1].Value : one).Trim();
                if (address.Length > 0) ls.Add(address);
            }
            return string.Join(";", ls.ToArray());
        }

        /// <summary>
        /// The extension with its dot (".xlsx"), or empty.
        /// </summary>
        public static string GetExtName(string fileName)
        {
            return Path.GetExtension(fileName) ?? "";
        }

        /// <summary>
        /// Tells of a network fault: it is logged, nothing waits for the user.
        /// </summary>
        public static void NetWorkMessage()
        {
            Log4Net.Log.Error("网络连接异常，请检查网络");
        }

        /// <summary>
        /// An audit mail's subject starts with "[audit]": the sign is taken off and true returned.
        /// </summary>
        public static bool ModifyAuditMailSubject(ref string sub)
        {
            if (sub == null || !sub.StartsWith(AuditSubjectSign, StringComparison.OrdinalIgnoreCase)) return false;
            sub = sub.Substring(AuditSubjectSign.Length).TrimStart();
            return true;
        }

        public static string RemoveAtEnd(string s, string end)
        {
            if (s == null) return "";
            while (end.Length > 0 && s.EndsWith(end, StringComparison.Ordinal))
            {
                s = s.Substring(0, s.Length - end.Length);
            }
            return s;
        }

        /// <summary>
        /// Whether the coded BanDownReadTag header is there with the coded value "1".
        /// </summary>
        public static bool HasBanDownReadTag(MIME_h[] headers)
        {
            FileEncrypt fe = FileEncrypt.GetInstance();
            string name = fe.EncryptCode("BanDownReadTag"), on = fe.EncryptCode("1");
            return headers.Any(h => h.Name == name && h.ValueToString().Trim() == on);
        }

        /// <summary>
        /// RFC 2822 dates Convert.ToDateTime does not take, e.g. "Tue, 10 Dec 2024 10:00:00 +0800 (CST)"
        /// or "... UTC", as local time text.
        /// </summary>
        public static string UTCCST2LocalDatetime(string sDate, out bool bSuccess)
        {
            string s = Regex.Replace(sDate ?? "", @"\(.*?\)", "").Trim();
            s = Regex.Replace(s, @"^[A-Za-z]+,\s*", "");
            s = Regex.Replace(s, @"\s(UTC|UT|GMT)$", " +0000");
            s = Regex.Replace(s, @"\sCST$", " +0800");
            s = Regex.Replace(s, @"([+-]\d\d)(\d\d)$", "$1:$2");
            DateTimeOffset dto;
            bSuccess = DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dto);
            return bSuccess ? dto.LocalDateTime.ToString() : sDate;
        }

        /// <summary>
        /// Whether the charset of an encoded-word subject is one this machine can decode.
        /// </summary>
        public static bool CheckSubEncoding(string charset)
        {
            try
            {
                Encoding.GetEncoding(CheckMailEncode(charset));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Quoted-printable text ("=E4=B8=AD") to a string in the given encoding.
        /// </summary>
        public static string QDecode(Encoding encoding, string s)
        {
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < s.Length; i++)
            {
                int b;
                if (s[i] == '=' && i + 2 < s.Length && int.TryParse(s.Substring(i + 1, 2), NumberStyles.HexNumber, null, out b))
                {
                    bytes.Add((byte)b);
                    i += 2;
                }
                else
                {
                    bytes.Add((byte)s[i]);
                }
            }
            return encoding.GetString(bytes.ToArray());
        }

        /// <summary>
        /// The usual name for a declared charset: GBK/CP936 as gb2312, MS950/CP950/Big5-HKSCS as big5.
        /// </summary>
        public static string CheckMailEncode(string charset)
        {
            string s = (charset ?? "").Trim().Trim('"').ToLowerInvariant();
            if (s == "gbk" || s == "cp936" || s == "x-gbk") return "gb2312";
            if (s == "ms950" || s == "cp950" || s == "big5-hkscs" || s == "x-x-big5") return "big5";
            return s;
        }

        /// <summary>
        /// The encoding for a declared charset; UTF-8 when it is missing or unknown.
        /// </summary>
        public static Encoding GetCanUseEncoding(string charset)
        {
            return DecodingSupply.GetEncoding(CheckMailEncode(charset));
        }

        /// <summary>
        /// Every text between start and end; one empty text when there is none.
        /// </summary>
        public static string[] GetSubjectMessage(string start, string end, string content)
        {
            string[] found = Regex.Matches(content, Regex.Escape(start) + "(.*?)" + Regex.Escape(end), RegexOptions.Singleline)
                .Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            return found.Length > 0 ? found : new string[] { string.Empty };
        }

        public static string GetReplaceContent(string content, string oldValue, string newValue)
        {
            return content.Replace(oldValue, newValue);
        }

        /// <summary>
        /// A header value without its folding (line breaks and tabs) and outer quotes.
        /// </summary>
        public static string FilterExtraStrInHeaderVal(string value)
        {
            return value == null ? value : Regex.Replace(value, @"[\r\n\t]", "").Trim().Trim('"');
        }

        /// <summary>
        /// A received attachment name that can be used as a file name.
        /// </summary>
        public static string GetRecivedFileName(string name)
        {
            return name == null ? name : Regex.Replace(name, @"[\\/:*?""<>|\r\n\t]", "_").Trim();
        }

        /// <summary>
        /// A file name cut to maxLength characters, keeping its extension.
        /// </summary>
        public static string GetOverlengthFileName(string name, int maxLength)
        {
            if (name == null || name.Length <= maxLength) return name;
            string ext = Path.GetExtension(name);
            if (ext.Length >= maxLength) ext = "";
            return name.Substring(0, maxLength - ext.Length) + ext;
        }

        /// <summary>
        /// A folder's display name as the server's name ("收件箱" gives "INBOX"); other names unchanged.
        /// </summary>
        public static string ConvertFolderChineseNameToCanonicalName2(string folderName)
        {
            string s;
            return folderName != null && s_folderNames.TryGetValue(folderName, out s) ? s : folderName;
        }

        /// <summary>
        /// A meeting's Address header value: base64 of the UTF-8 text.
        /// </summary>
        public static string ChangeHeader(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? ""));
        }

        /// <summary>
        /// The program's folder for name under the user's application data, ending with a separator.
        /// </summary>
        public string GetAppDataPath(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GarraRex", name) + Path.DirectorySeparatorChar;
        }
    }
}
