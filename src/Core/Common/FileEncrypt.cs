using System.Security.Cryptography;
using System.Text;

namespace GarraRex.Core.Common
{
    /// <summary>
    /// 加密邮件头：标记名和值以编码后的形式写在邮件头里（只有编码方向）
    /// </summary>
    public class FileEncrypt
    {
        static readonly FileEncrypt s_instance = new FileEncrypt();

        private FileEncrypt() { }

        public static FileEncrypt GetInstance()
        {
            return s_instance;
        }

        /// <summary>
        /// 加密邮件的标记名
        /// </summary>
        public string EncryptTag
        {
            get { return "EncryptHelperTag"; }
        }

        /// <summary>
        /// The 32-character code of a tag: the MD5 digest of its UTF-8 bytes in upper-case hex.
        /// </summary>
        public string EncryptCode(string tag)
        {
            StringBuilder sb = new StringBuilder();
            using (MD5 md5 = MD5.Create())
            {
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(tag)))
                {
                    sb.Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }
    }
}
