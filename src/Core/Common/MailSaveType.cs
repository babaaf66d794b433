/*
 * Values follow declaration order: Draft is 0, Sended 1, InBox 2.
 */
namespace GarraRex.Core.Common.ConstData
{
    /// <summary>
    /// 保存邮件的方式：草稿、已发送、收件箱
    /// </summary>
    public enum MailSaveType
    {
        Draft,
        Sended,
        InBox
    }
}
