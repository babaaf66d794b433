/*
 * Two process-wide fields that any code may read or write; they start null and false until
 * assigned.
 */
using GarraRex.Business.MailReceive;

namespace GarraRex.Core.Common
{
    public static class StaticVariable
    {
        /// <summary>
        /// 当前使用的收信对象，由调用者设置
        /// </summary>
        public static BllMailReceive s_bllmrCurr;

        /// <summary>
        /// 是否先用加密的密码登录
        /// </summary>
        public static bool s_IsEncryptedLogin;
    }
}
