/*
 * Every property reads appSettings again on each access and has no defaults. A missing key gives
 * null for the text properties. The numeric ones go through Convert.ToInt32, which turns null into
 * 0 and throws FormatException on non-numeric text.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace GarraRex.Utils
{
    /// <summary>
    /// GetAttFromMail's settings, read from the appSettings of App.config.
    /// </summary>
    public static class AppConfig
    {
        static string Get(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        public static string ServerIP { get { return Get("ServerIP"); } }
        public static int ServerPort { get { return Convert.ToInt32(Get("ServerPort")); } }
        public static string UserName { get { return Get("UserName"); } }
        public static string PassWord { get { return Get("PassWord"); } }
        public static string MailFrom { get { return Get("MailFrom"); } }
        public static string MailSubject { get { return Get("MailSubject"); } }
        public static string Folder { get { return Get("Folder"); } }
        /// <summary>
        /// Ends with a path separator in App.config: file names are appended to it as they are.
        /// </summary>
        public static string TempAttachmentsFolder { get { return Get("TempAttachmentsFolder"); } }
        public static string CreateBy { get { return Get("CreateBy"); } }
        public static int Vaild { get { return Convert.ToInt32(Get("Vaild")); } }
        public static int ReasonCode { get { return Convert.ToInt32(Get("ReasonCode")); } }
        public static string TableName { get { return Get("TableName"); } }
        public static string ErrorLogFolder { get { return Get("ErrorLogFolder"); } }

        /// <summary>
        /// "32,43,55": the sheet names to read.
        /// </summary>
        public static string[] SheetNames
        {
            // Empty entries are dropped but spaces are kept: "32,,43" gives "32","43", while "32,
            // 43" gives "32"," 43". A missing key throws NullReferenceException.
            get { return Get("SheetNames").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        /// <summary>
        /// "32:32;43:43": sheet name to TV size.
        /// </summary>
        public static Dictionary<string, string> TVSizeKeys
        {
            get
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // E.g. "32:32;43:43" gives 32→32 and 43→43. A repeated sheet name keeps its last
                // size, and a missing key throws NullReferenceException.
                foreach (string pair in Get("TVSizeKeys").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = pair.Split(':');
                    // Keys and values are trimmed. A pair without a colon throws
                    // IndexOutOfRangeException, and text after a second colon is dropped.
                    dic[kv[0].Trim()] = kv[1].Trim();
                }
                return dic;
            }
        }
    }
}
