/*
 * Six settable text properties with no logic; times and sequence stay strings, so nothing here
 * parses or checks them.
 */
namespace GarraRex.Core.ControlRelated
{
    /// <summary>
    /// 本地会议：保存到服务器时写入邮件头
    /// </summary>
    public class RemindMeetings
    {
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Location { get; set; }
        public string MeetingUid { get; set; }
        public string MeetingRecurId { get; set; }
        public string MeetingSequence { get; set; }
    }
}
