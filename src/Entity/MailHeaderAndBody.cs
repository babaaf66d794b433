/*
 * Carries one mail's headers, body, meeting, calendar and approval values as plain settable
 * properties; nothing here parses, fills or checks them, so callers decide which are set. Identity
 * follows Uid: Equals and GetHashCode both use it, so objects with the same Uid become one entry
 * in a HashSet or as a Dictionary key, while objects without a Uid match only themselves.
 */
using System.Collections.Generic;
using LumiSoft.Net.Mail;

namespace GarraRex.Entity
{
    /// <summary>
    /// 一封邮件的头和体：缓存里的一项，以Uid为键
    /// </summary>
    public class MailHeaderAndBody
    {
        /// <summary>
        /// Changing Uid while the object is in a hash set or is a dictionary key changes its hash,
        /// and lookups no longer find it.
        /// </summary>
        public string Uid { get; set; }
        /// <summary>
        /// Sub, From and Received start as empty text while the other strings start null, so only
        /// these three take string method calls without a null check before being set.
        /// </summary>
        public string Sub { get; set; } = "";
        public string From { get; set; } = "";
        public string FromDisplayName { get; set; }
        public string OriginSender { get; set; }
        public string Received { get; set; } = "";
        public string CC { get; set; }
        public string Bcc { get; set; }
        public string ReplyTo { get; set; }
        public string MailTo { get; set; }
        public string MailCc { get; set; }
        public string MyDate { get; set; }
        public string LetterMailCreatedTime { get; set; }
        public string Size { get; set; }
        /// <summary>
        /// Server flags and keywords, plus markers and header values added while reading headers.
        /// </summary>
        public List<string> State { get; set; } = new List<string>();
        public string MailType { get; set; }

        /// <summary>
        /// Mime and BsBody are independent: setting one leaves the other as it was.
        /// </summary>
        public Mail_Message Mime { get; set; }
        public byte[] BsBody { get; set; }
        public string BodyText { get; set; }
        public string SrcBodyText { get; set; }
        public string BodyEncode { get; set; }
        /// <summary>
        /// IsHtml, IsAttachedDigitalSignature, NeedNotice and IsAuditEmail start false until a
        /// caller sets them.
        /// </summary>
        public bool IsHtml { get; set; }
        public bool IsAttachedDigitalSignature { get; set; }

        public string Encrypt { get; set; }
        public string BanDownRead { get; set; }
        public string MoodMark { get; set; }
        public bool NeedNotice { get; set; }
        public string Priority { get; set; }
        public string Confidentiality { get; set; }
        public string MailClassification { get; set; }
        public string LetterMailLetterName { get; set; }
        public string SNVersionIdentifyFlag { get; set; }

        public bool IsAuditEmail { get; set; }
        public string SavEnterSendToVal { get; set; }
        public string SavEnterCopyToVal { get; set; }
        public string SavEnterBlindTo { get; set; }
        public string SavSubjectVal { get; set; }
        public string CCType { get; set; }
        public string CCList { get; set; }
        public string BGApprover { get; set; }
        public string ApprovalIntSecondApp { get; set; }
        public string ApprovalBG { get; set; }
        public string ApprovalBU { get; set; }
        public string IsInternetMail { get; set; }
        public string IsInternetSenderWhiteList { get; set; }
        public string InternetApprover { get; set; }
        public string HasWhiteKey { get; set; }
        public string WhiteKeyApprover { get; set; }
        public string WhiteKeySecurityBcc { get; set; }
        public string NpiAuditNotice { get; set; }
        public string NpiSendOuterFlag { get; set; }

        public string MeetingType { get; set; }
        public string MeetingMethod { get; set; }
        public string MeetingUID { get; set; }
        public string MeetingStartTime { get; set; }
        public string MeetingEndTime { get; set; }
        public string MeetingOrigStartTime { get; set; }
        public string MeetingOrigEndTime { get; set; }
        public string MeetingRule { get; set; }
        public string MeetingLocation { get; set; }
        public string MeetingStatus { get; set; }
        public string MeetingSummary { get; set; }
        public string MeetingDescription { get; set; }
        public string MeetingSequence { get; set; }
        public string MeetingRecurrenceId { get; set; }
        public string MeetingOrangeTime { get; set; }
        public string MeetingCategory { get; set; }
        public string MeetingIsRecur { get; set; }
        public string MeetingOrgnizer { get; set; }
        public string ContinueContent { get; set; }
        public string LocalMeetingSentDate { get; set; }
        /// <summary>
        /// Internal, so it is visible only inside this assembly; unlike State, it starts null and
        /// must be created before entries are added.
        /// </summary>
        internal Dictionary<string, MeetingAttendee> MeetingAttendee { get; set; }

        public string CalendarItemType { get; set; }
        public string CalendarItemAddress { get; set; }
        public string CalendarItemStartTime { get; set; }
        public string CalendarItemEndTime { get; set; }
        public string CalendarItemRemindTime { get; set; }
        public string CalendarItemRemindDesc { get; set; }
        public string TodolistItemName { get; set; }
        public string TodolistItemRemindTime { get; set; }
        public string SelfFollowUpBeginDT { get; set; }
        public string SelfFollowUpEndDT { get; set; }

        /// <summary>
        /// Same mail when the Uids match (the header cache is keyed by Uid); without a Uid, the same object.
        /// </summary>
        public override bool Equals(object obj)
        {
            MailHeaderAndBody m = obj as MailHeaderAndBody;
            // E.g. two objects with Uid "15" are equal whatever else differs; Uid "15" against a
            // null Uid is unequal, and a null or non-mail argument gives false.
            return m != null && (Uid == null ? ReferenceEquals(this, m) : Uid == m.Uid);
        }

        public override int GetHashCode()
        {
            // Objects equal under Equals get the same hash: the Uid's string hash, or the object's
            // identity hash when there is no Uid.
            return Uid == null ? base.GetHashCode() : Uid.GetHashCode();
        }
    }
}
