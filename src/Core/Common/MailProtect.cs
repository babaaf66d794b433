/*
 * Wraps the password's 32-character upper-case MD5 hex code in "{SN}" and "{/SN}", giving 41
 * characters.
 */
namespace GarraRex.Core.Common
{
    public static class MailProtect
    {
        /// <summary>
        /// 加密登录的密码：编码后的密码加上前缀和后缀
        /// </summary>
        public static string PrefixAndSuffix(string passWord)
        {
            return "{SN}" + FileEncrypt.GetInstance().EncryptCode(passWord) + "{/SN}";
        }
    }
}
