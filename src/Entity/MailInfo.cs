/*
 * Holds everything the program keeps about one outgoing mail in a single serializable object:
 * addresses, subject, body, attachments, SMTP server and port, audit and approval flags,
 * white-list and keyword-check results, meeting details and signature data. Two System.Net.Mail
 * messages and a WinForms browser sit alongside these values but are excluded from serialization.
 * Nearly every member is a plain get/set pair over a private field, so callers fill the object
 * step by step and read it back later; the only logic lives in a few members. Clone deep-copies
 * the object through BinaryFormatter and then restores the excluded members, while
 * CopyMailInfoForCCBccMailSend builds a fresh MailInfo from a chosen subset of another instance's
 * values. The file also defines the MIME-body struct, a meeting attendee holder, the
 * replied/forwarded flag records for mails in an IMAP folder, and to-do settings; the last two are
 * reachable from MailInfo and are serialized with it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LumiSoft.Net.MIME;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace GarraRex.Entity
{
    /// <summary>
    /// 这个类数统一存储邮件的信息，包括发送给SMPT服务器的信息，和收到SMPT服务器反馈的信息
    /// </summary>
    [Serializable()]//指示可以序列化
    public class MailInfo:ICloneable
    {
        /// <summary>
        /// Backing field of IsSendTwoMails; it is false until a caller sets it, and because it is
        /// serialized, Clone carries it over to the copy.
        /// </summary>
        private bool isSendTwoMails = false;
        /// <summary>
        /// Backing field of IsAllOuterAddress; it defaults to false and is copied by Clone but not
        /// by CopyMailInfoForCCBccMailSend.
        /// </summary>
        private bool isAllOuterAddress = false;
        /// <summary>
        /// MailMessage的实例化对象.
        /// </summary>
        [NonSerialized] private System.Net.Mail.MailMessage mmInfo = new System.Net.Mail.MailMessage();
        /// <summary>
        /// Second message exposed by MailMessage2. Like mmInfo it is marked NonSerialized, so a
        /// BinaryFormatter round trip leaves it null, which is why Clone creates a new one for the
        /// copy.
        /// </summary>
        [NonSerialized] private System.Net.Mail.MailMessage mmInfo2 = new System.Net.Mail.MailMessage();
        /// <summary>
        /// WebBrower的实例化对象
        /// </summary>
        [NonSerialized] private WebBrowser webBrower;
        /// <summary>
        /// WebBrower的实例化对象
        /// </summary>
        [NonSerialized] private HtmlDocument htmlDocInWebbrs;
        /// <summary>
        /// SMPT服务器地址
        /// </summary>
        private string smptIp;
        /// <summary>
        /// 端口号
        /// </summary>
        private int port;
        /// <summary>
        /// SMTP限制邮件大小
        /// </summary>
        private string smtpLimitWord;
        /// <summary>
        /// Backing field of OriginFrom, kept apart from mailSender; CopyMailInfoForCCBccMailSend
        /// does not copy it, so the new instance has it null.
        /// </summary>
        private string originFrom;
        /// <summary>
        /// 是否需要审核
        /// </summary>
        private bool isEmailAuditApprove;
        /// <summary>
        /// 审核通过是否需要返回通知
        /// </summary>
        private bool isEmailAuditApproveNoticeback;
        /// <summary>
        /// 审核未通过是否需要返回通知
        /// </summary>
        private bool isEmailAuditRefuseNoticeback;
        /// <summary>
        /// 邮件审批通过邮箱发件类型以抄送方式（true）发送，如果以secbox将免审批的邮件再次发吉（false）
        /// 或者maillis方式（true）发送，如果maillis方式（false）发送审批结果通知
        /// </summary>
        private bool isEmailAuditApproveCCType = false;
        /// <summary>
        /// 邮件分类，从MailUtil的静态方法中得来
        /// </summary>
        private string mailClassification = string.Empty;
        /// <summary>
        /// The fields from here to mailBCC each hold addresses as one string; this class does not
        /// split or validate them, so any separator format is left to the code that fills and reads
        /// them.
        /// </summary>
        private string mailSender;
        private string mailGeter;
        private string mailCC;
        private string mailBCC;
        private string mailSubject;
        /// <summary>
        /// Body text held as a plain string. Unlike the NonSerialized MIME body in
        /// mail_mess_needInfor, this string is serialized and so survives Clone.
        /// </summary>
        private string mailBody;
        /// <summary>
        /// Ics header text exposed through MeetingIcs; it has no initializer, so it is null until
        /// set.
        /// </summary>
        private string meetingIcs;
        /// <summary>
        /// Each entry is a string array. The AttachMent setter turns null into an empty list, but
        /// this field has no initializer, so a new MailInfo returns null from AttachMent until the
        /// setter has run once.
        /// </summary>
        private List<String[]> attachMent;
        /// <summary>
        /// Priority, importance and MIME are kept as free strings rather than enums, so no value is
        /// checked here.
        /// </summary>
        private string priority;
        private string importance;
        private string mime;
        private bool boolreturnreceipt;
        /// <summary>
        /// Backing field exposed under the property name BodySign.
        /// </summary>
        private string bodyFlag;
        /// <summary>
        /// 心情标记
        /// </summary>
        private string moodMark = "0";
        /// <summary>
        /// This flag and the next two are strings rather than bools, so any true/false reading is
        /// up to the code that compares them; all three are null until assigned.
        /// </summary>
        private string allowTransfer;
        private string isEncrypt;
        private string isBanDownRead;
        /// <summary>
        /// Defaults to false, and it stays false on an object made by CopyMailInfoForCCBccMailSend,
        /// since that method leaves it unset.
        /// </summary>
        private bool isNeedAudit = false;
        /// <summary>
        /// 如果已经确定了一个审核人到auditorEmail字段，但是如果是某些特殊情况，
        /// AuditorServerInfo对象中不存放已经确定的审核人，则MailInfo对象中的
        /// auditorListForWebSvs字段中相应的特殊的审核人列表放置在此
        /// </summary>
        private string auditorEmail;
        private string confidentiality;
        /// <summary>
        /// Backing field of Replypodn, separate from boolreturnreceipt; the two are independent
        /// flags with no link inside this class.
        /// </summary>
        private bool replypodn;
        /// <summary>
        /// The fields from here to approvalIntSecondApp hold approver data. Their names differ from
        /// the public properties BGApprover, ApprovalBG, ApprovalBU and ApprovalIntSecondApp that
        /// expose them.
        /// </summary>
        private string BG_Approver;
        /// <summary>
        /// String flags for internet mail and the internet sender white list, both null until set.
        /// </summary>
        private string isInternetMail;
        private string isInternetSenderWhiteList;
        private string Approval_BG;
        private string Approval_BU;
        private string approvalIntSecondApp;
        /// <summary>
        /// Both of these start false and are exposed as IsAAuditResltCCMailSend and
        /// IsAAuditResltBccMailSend.
        /// </summary>
        private bool isAAuditResltCcMailSend = false;
        private bool isAAuditResltBccMailSend = false;
        /// <summary>
        /// webServices监测邮件的KEYWORD并返回给自己的摸个应该被抄送的email地址列表
        /// </summary>
        private string websvsCheckNeedCcMails = string.Empty;
        /// <summary>
        /// webServices监测邮件的KEYWORD并返回给自己的摸个应该被暗送的email地址列表
        /// </summary>
        private string websvsCheckNeedBccMails = string.Empty;
        /// <summary>
        /// Backing field of IsAReceiptMailSend; false by default.
        /// </summary>
        private bool isAReceiptMailSend = false;
        /// <summary>
        /// webServices监测邮件的KEYWORD并返回给自己的摸个应该被抄送的email地址列表
        /// </summary>
        private string websvsCheckCctypeVal = string.Empty;
        /// <summary>
        /// Exposed as WebsvsCheckCCListVal. Like the other web-service check fields, it starts as
        /// an empty string rather than null.
        /// </summary>
        private string websvsCheckCCListVal = string.Empty;
        /// <summary>
        /// 是否是正文里面只包含文本文件（常见的平常和人们联系的那种，没有任何的富文本、表格、图形化之类），除了正常的附件外
        /// </summary>
        private bool bodyContentIsOnlyText = false;
        /// <summary>
        /// Meeting location and times. The DateTime fields default to DateTime.MinValue, so an
        /// unset meeting time reads as that value rather than as null.
        /// </summary>
        private string address;
        private DateTime startTime;
        private DateTime endTime;
        /// <summary>
        /// Backing field of IsNewMeeting; false by default.
        /// </summary>
        private bool isNewMeeting = false;
        /// <summary>
        /// 加密邮件内容是否有对应的Keyword
        /// </summary>
        private bool isHasNeedAuditKeyword = false;
        /// <summary>
        /// 是否含有白名单Keyword
        /// </summary>
        private bool hasWhiteKeyWord = false;
        /// <summary>
        /// 带信封纸的信件
        /// </summary>
        private string letterPaperLetterName = string.Empty;
        /// <summary>
        /// 白名单的审批人
        /// </summary>
        private string whiteKeyApprover = string.Empty;
        /// <summary>
        /// 白名单的邮箱
        /// </summary>
        private string whiteKeySecurityBcc= string.Empty;
        /// <summary>
        /// 是否需要附加数字签名
        /// </summary>
        private bool isAttachDigitalSignature = false;
        /// <summary>
        /// 数字签名的密钥
        /// </summary>
        private string digitalSignPubKey = string.Empty;
        /// <summary>
        /// 签名后密文邮件内容
        /// </summary>
        private string digitalSignContent = string.Empty;
        /// <summary>
        /// Xmailer字段是否需要附加
        /// </summary>
        private string xMailer = string.Empty;
        /// <summary>
        /// Backing fields of RemingTime and RemingDescription; both are strings with no
        /// initializer.
        /// </summary>
        private string remindTime;
        private string remingDescription;

        /// <summary>
        /// Auto-property whose type is serializable, so Clone deep-copies it together with its
        /// AllRepliedMails list; it is null until a caller assigns one.
        /// </summary>
        public RecordRepliedOrForwardedInfor RepliedOrForwardedInfor { get; set; }

        /// <summary>
        /// Visible only inside this assembly; its type is serializable as well, so Clone duplicates
        /// it rather than sharing it.
        /// </summary>
        internal TodolistInfor TodolistInformation { get; set; }

        /// <summary>
        /// 会议类别
        /// </summary>
        private string meetingCategory = string.Empty;

        /// <summary>
        /// 是否需要发送给两个邮件地址(区分普通邮件和会议邮件二者审批状态)
        /// </summary>
        public bool IsSendTwoMails
        {
            get { return isSendTwoMails; }
            set { isSendTwoMails = value; }
        }

        /// <summary>
        /// 是否需要走iNPI主控的next shift审批逻辑（只有GetEmailCHN1 & GetEmailCHN2都返回External邮件时生效）
        /// </summary>
        public bool IsAllOuterAddress
        {
            get { return isAllOuterAddress; }
            set { isAllOuterAddress = value; }
        }

        /// <summary>
        /// MailMessage的属性.
        /// </summary>
        public System.Net.Mail.MailMessage MailMessage
        {
            // Returns the message object itself, so changes made through it change this instance's
            // message directly.
            get { return this.mmInfo; }
            // A null value is stored as given; nothing here replaces it with a new message.
            set { this.mmInfo = value; }
        }
        /// <summary>
        /// MailMessage的属性.
        /// </summary>
        public System.Net.Mail.MailMessage MailMessage2
        {
            // Same reference behaviour as MailMessage: callers get and set the stored object
            // itself.
            get { return this.mmInfo2; }
            set { this.mmInfo2 = value; }
        }

        /// <summary>
        /// Public NonSerialized field of struct type. Setting a member through
        /// info.mail_mess_needInfor changes it in place, while a copy taken into a local variable
        /// must be assigned back to take effect.
        /// </summary>
        [NonSerialized] public MailMessageNeedInfo mail_mess_needInfor;

        /// <summary>
        /// WebBrower的属性.
        /// </summary>
        public WebBrowser WebBrowser
        {
            // NonSerialized, so an object produced by Clone has null here.
            get { return this.webBrower; }
            set { this.webBrower = value; }
        }
        /// <summary>
        /// WebBrower的属性.
        /// </summary>
        public HtmlDocument HtmlDocInWebbrs
        {
            // Also NonSerialized; Clone leaves it null on the copy.
            get { return this.htmlDocInWebbrs; }
            set { this.htmlDocInWebbrs = value; }
        }
        /// <summary>
        /// SmptIP的属性.
        /// </summary>
        public string SmptIP
        {
            // Holds the server address only; the port is kept separately in Port, which is 0 until
            // set.
            get { return this.smptIp; }
            set { this.smptIp = value; }
        }
        /// <summary>
        /// 端口号的属性.
        /// </summary>
        public int Port
        {
            get { return this.port; }
            set { this.port = value; }
        }
        /// <summary>
        /// SMTP限制邮件大小
        /// </summary>
        public string SmtpLimitWord
        {
            // Held as a string; no parsing or range check happens here.
            get { return this.smtpLimitWord; }
            set { this.smtpLimitWord = value; }
        }
        /// <summary>
        /// 发件人的属性.
        /// </summary>
        public string OriginFrom
        {
            get { return this.originFrom; }
            set { this.originFrom = value; }
        }
        /// <summary>
        /// 是否需要审核.
        /// </summary>
        public bool IsEmailAuditApprove
        {
            get { return this.isEmailAuditApprove; }
            set { this.isEmailAuditApprove = value; }
        }
        /// <summary>
        /// 审核通过是否需要返回通知.
        /// </summary>
        public bool IsEmailAuditApproveNoticeback
        {
            get { return this.isEmailAuditApproveNoticeback; }
            set { this.isEmailAuditApproveNoticeback = value; }
        }
        /// <summary>
        /// 审核未通过是否需要返回通知.
        /// </summary>
        public bool IsEmailAuditRefuseNoticeback
        {
            get { return this.isEmailAuditRefuseNoticeback; }
            set { this.isEmailAuditRefuseNoticeback = value; }
        }

        /// <summary>
        /// 邮件审批通过邮箱发件类型以抄送方式（true）发送，如果以secbox将免审批的邮件再次发吉（false）
        /// 或者maillis方式（true）发送，如果maillis方式（false）发送审批结果通知
        /// </summary>
        public bool IsEmailAuditApproveCCType
        {
            get { return this.isEmailAuditApproveCCType; }
            set { this.isEmailAuditApproveCCType = value; }
        }
        /// <summary>
        /// 发快件的属性.
        /// </summary>
        public string MailSender
        {
            get { return this.mailSender; }
            set { this.mailSender = value; }
        }
        /// <summary>
        /// 收件人的属性.
        /// </summary>
        public string MailGeter
        {
            get { return this.mailGeter; }
            set { this.mailGeter = value; }
        }
        /// <summary>
        /// 抄送人的属性.
        /// </summary>
        public string MailCC
        {
            get { return this.mailCC; }
            set { this.mailCC = value; }
        }
        /// <summary>
        /// 密送人的属性.
        /// </summary>
        public string MailBcc
        {
            get { return this.mailBCC; }
            set { this.mailBCC = value; }
        }
        /// <summary>
        /// 邮件主题的属性.
        /// </summary>
        public string MailSubject
        {
            get { return this.mailSubject; }
            set { this.mailSubject = value; }
        }
        /// <summary>
        /// 邮件正文的属性.
        /// </summary>
        public string MailBody
        {
            get { return this.mailBody; }
            set { this.mailBody = value; }
        }

        /// <summary>
        /// 会议txt文字部分文件头部分（即包括header的ics文件前面的文字部分，其他部分正常传输在inputmailinfo中attchments字段）
        /// </summary>
        public string MeetingIcs
        {
            get { return meetingIcs; }
            set { meetingIcs = value; }
        }

        /// <summary>
        /// 附件集合属性. (存储格式是附件路径+附件原始完整地址+附件在服务器上路径)
        /// </summary>
        public List<String[]> AttachMent
        {
            // May return null on a new instance, since only the setter supplies an empty list.
            get { return this.attachMent; }
            set
            {
                // A null assignment is replaced with a new empty list, so after any set the getter
                // does not return null.
                if (value == null)
                {
                    this.attachMent = new List<String[]>();
                }
                else
                {
                    // The caller's list is stored as is, not copied, so later changes to it are
                    // seen both by the caller and by this object.
                    this.attachMent = value;
                }
            }
        }
        /// <summary>
        /// 优先级的属性.
        /// </summary>
        public string Priority
        {
            get { return this.priority; }
            set { this.priority = value; }
        }
        /// <summary>
        /// 重要性.
        /// </summary>
        public string Importance
        {
            get { return this.importance; }
            set { this.importance = value; }
        }
        /// <summary>
        /// MIME.
        /// </summary>
        public string Mime
        {
            get { return this.mime; }
            set { this.mime = value; }
        }
        /// <summary>
        /// 已读回执
        /// </summary>
        public bool Boolreturnreceipt
        {
            get { return this.boolreturnreceipt; }
            set { this.boolreturnreceipt = value; }
        }
        /// <summary>
        /// 自动写入摘要
        /// </summary>
        public string BodySign
        {
            get { return this.bodyFlag; }
            set { this.bodyFlag = value; }
        }
        /// <summary>
        /// 是否允许外发
        /// </summary>
        public string AllowTransfer
        {
            get { return this.allowTransfer; }
            set { this.allowTransfer = value; }
        }

        /// <summary>
        /// 邮件是否加密
        /// </summary>
        public string IsEncrypt
        {
            get { return this.isEncrypt; }
            set { this.isEncrypt = value; }
        }

        /// <summary>
        /// 是否禁止下载无痕阅读
        /// </summary>
        public string IsBanDownRead
        {
            get { return this.isBanDownRead; }
            set { this.isBanDownRead = value; }
        }

        /// <summary>
        /// 心情标记
        /// </summary>
        public string MoodMark
        {
            // Starts as the string "0" rather than null.
            get { return this.moodMark; }
            set { this.moodMark = value; }
        }       

        /// <summary>
        /// 是否需要审核
        /// </summary>
        public bool IsNeedAudit
        {
            get { return this.isNeedAudit; }
            set { this.isNeedAudit = value; }
        }

        /// <summary>
        /// 审核人
        /// </summary>
        public string AuditorEmail
        {
            get { return this.auditorEmail; }
            set { this.auditorEmail = value; }
        }
        /// <summary>
        /// 密级属性
        /// </summary>
        public string Confidentiality
        {
            get { return this.confidentiality; }
            set { this.confidentiality = value; }
        }
        /// <summary>
        /// 回执属性
        /// </summary>
        public bool Replypodn
        {
            get { return this.replypodn; }
            set { this.replypodn = value; }
        }

        /// <summary>
        /// 深度复制该对象，返回一个已经复制好的对象
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Deep copy by round-tripping the object through BinaryFormatter, so lists such as
            // AttachMent and the nested reply/forward and to-do objects come back as new instances
            // rather than shared references. The mail messages, the browser and the MIME body are
            // not serializable: the copy gets new empty messages, no browser and the same body.
            MemoryStream ms = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(ms, this);
            // Rewinds the stream so that Deserialize reads what Serialize just wrote; without
            // this, reading would start at the end of the stream.
            ms.Position = 0;
            // Deserialization runs no constructors or field initializers, so the NonSerialized
            // fields mmInfo, mmInfo2, webBrower, htmlDocInWebbrs and mail_mess_needInfor come back
            // null or default.
            MailInfo copy = (MailInfo)bf.Deserialize(ms);
            // Without these two lines, the copy's MailMessage and MailMessage2 would be null.
            copy.mmInfo = new System.Net.Mail.MailMessage();
            copy.mmInfo2 = new System.Net.Mail.MailMessage();
            // The struct is copied by value, but its MultipartMixed reference still points to the
            // same MIME object as the original.
            copy.mail_mess_needInfor = mail_mess_needInfor;
            return copy;
        }

        /// <summary>
        /// String flag, null until set; CopyMailInfoForCCBccMailSend does not copy it.
        /// </summary>
        public string IsInternetSenderWhiteList
        {
            get { return this.isInternetSenderWhiteList; }
            set { this.isInternetSenderWhiteList = value; }
        }

        public string IsInternetMail
        {
            get { return this.isInternetMail; }
            set { this.isInternetMail = value; }
        }

        /// <summary>
        /// Starts as an empty string, not null.
        /// </summary>
        public string MailClassification
        {
            get { return this.mailClassification; }
            set { this.mailClassification = value; }
        }

        /// <summary>
        /// 是否是创建会议(如果要创建则IS_ReCreateAppoint的值为"N")
        /// </summary>
        public bool IsNewMeeting
        {
            get { return this.isNewMeeting; }
            set { this.isNewMeeting = value; }
        }

        /// <summary>
        /// 是否是监测出邮件的内容包含审核Keyword(加密的时候获取的内容)
        /// </summary>
        public bool IsHasNeedAuditKeyword
        {
            get { return this.isHasNeedAuditKeyword; }
            set { this.isHasNeedAuditKeyword = value; }
        }

        /// <summary>
        /// 是否走了白名单
        /// </summary>
        public bool HasWhiteKeyWord
        {
            get { return this.hasWhiteKeyWord; }
            set { this.hasWhiteKeyWord = value; }
        }

        /// <summary>
        /// 真正需要的信封纸的名字
        /// </summary>
        public string LetterPaperLetterName
        {
            // Starts as an empty string, as do WhiteKeyApprover and WhiteKeySecurityBcc.
            get { return this.letterPaperLetterName; }
            set { this.letterPaperLetterName = value; }
        }

        /// <summary>
        /// 白名单的审批人
        /// </summary>
        public string WhiteKeyApprover
        {
            get { return this.whiteKeyApprover; }
            set { this.whiteKeyApprover = value; }
        }

        /// <summary>
        /// 白名单的Security发送邮箱
        /// </summary>
        public string WhiteKeySecurityBcc
        {
            get { return this.whiteKeySecurityBcc; }
            set { this.whiteKeySecurityBcc = value; }
        }


        #region[配置会议时间和地点信息的属性，当设置了会议信息时起作用]
        /// <summary>
        /// 会议的地点
        /// </summary>
        public string Address
        {
            get { return this.address; }
            set { this.address = value; }
        }
        /// <summary>
        /// 会议开始的时间
        /// </summary>
        public DateTime StartTime
        {
            get { return this.startTime; }
            set { this.startTime = value; }
        }
        /// <summary>
        /// 会议结束时间
        /// </summary>
        public DateTime EndTime
        {
            get { return this.endTime; }
            set { this.endTime = value; }
        }
        /// <summary>
        /// 会议提示时间
        /// </summary>
        public string RemingTime
        {
            get { return this.remindTime; }
            set { this.remindTime = value; }
        }
        /// <summary>
        /// 会议主题是否存在摘要
        /// </summary>
        public string RemingDescription
        {
            get { return this.remingDescription; }
            set { this.remingDescription = value; }
        }

        /// <summary>
        /// 会议类别
        /// </summary>
        public string MeetingCategory
        {
            get { return this.meetingCategory; }
            set { this.meetingCategory = value; }
        }
        #endregion

        /// <summary>
        /// 是否需要附加数字签名
        /// </summary>
        public bool IsAttachDigitalSignature
        {
            // False by default; DigitalSignPubKey and DigitalSignContent start as empty strings.
            get { return this.isAttachDigitalSignature; }
            set { this.isAttachDigitalSignature = value; }
        }

        /// <summary>
        /// 数字签名的密钥
        /// </summary>
        public string DigitalSignPubKey
        {
            get { return this.digitalSignPubKey; }
            set { this.digitalSignPubKey = value; }
        }

        /// <summary>
        /// 签名后的邮件密文内容
        /// </summary>
        public string DigitalSignContent
        {
            get { return this.digitalSignContent; }
            set { this.digitalSignContent = value; }
        }


        /// <summary>
        /// Xmailer字段是否需要附加
        /// </summary>
        public string XMailer
        {
            // Holds a string value, empty by default, not a bool.
            get { return this.xMailer; }
            set { this.xMailer = value; }
        }

        /// <summary>
        /// NpiAuditNotice from WebService
        /// </summary>
        public string NpiAuditNotice { get; set; }

        public string AttachType { get; set; }

        /// <summary>
        /// 是否为低级别telesales 团队发出样品rule的外部邮件
        /// </summary>
        public bool IsSendOuterFromNpi { get; set; }

        #region[审批人相关字段]
        /// <summary>
        /// BG审批人
        /// </summary>
        public string BGApprover
        {
            get { return this.BG_Approver; }
            set { this.BG_Approver = value; }
        }
        /// <summary>
        /// 审批结果返回的包括BU、BG、PIC三个群组的审批结果的日志文本
        /// </summary>
        public string ApprovalIntSecondApp
        {
            get { return this.approvalIntSecondApp; }
            set { this.approvalIntSecondApp = value; }
        }
        /// <summary>
        /// Get_BU_APPROVER字段返回对应的审批人
        /// </summary>
        public string ApprovalBU
        {
            get { return this.Approval_BU; }
            set { this.Approval_BU = value; }
        }
        /// <summary>
        /// Get_BG_APPROVER字段返回对应的审批人
        /// </summary>
        public string ApprovalBG
        {
            get { return this.Approval_BG; }
            set { this.Approval_BG = value; }
        }
        #endregion

        #region[当几个超级用户审批通过发送自己的邮件后，服务器会再次发送邮件通知跟踪记录（以抄送方式发送）]
        /// <summary>
        /// 审核通过之后是否还需要再次检验
        /// </summary>
        public bool IsAAuditResltCCMailSend
        {
            // This flag and IsAAuditResltBccMailSend both default to false, and
            // CopyMailInfoForCCBccMailSend copies neither of them.
            get { return this.isAAuditResltCcMailSend; }
            set { this.isAAuditResltCcMailSend = value; }
        }
        /// <summary>
        /// 审核通过之后是否还需要再次检验
        /// </summary>
        public bool IsAAuditResltBccMailSend
        {
            get { return this.isAAuditResltBccMailSend; }
            set { this.isAAuditResltBccMailSend = value; }
        }

        /// <summary>
        /// webServices监测邮件的KEYWORD并返回给自己的摸个应该被抄送的email地址列表
        /// </summary>
        public string WebsvsCheckNeedCCMails
        {
            get { return this.websvsCheckNeedCcMails; }
            set { this.websvsCheckNeedCcMails = value; }
        }
        /// <summary>
        /// webServices监测邮件的KEYWORD并返回给自己的摸个应该被暗送的email地址列表
        /// </summary>
        public string WebsvsCheckNeedBccMails
        {
            get { return this.websvsCheckNeedBccMails; }
            set { this.websvsCheckNeedBccMails = value; }
        }

        /// <summary>
        /// 拷贝主要的个影响SMTP服务器选用地址的属性
        /// </summary>
        /// <param name="inputMailInfo"></param>
        /// <returns></returns>
        public MailInfo CopyMailInfoForCCBccMailSend(MailInfo inputMailInfo)
        {
            // Builds a fresh instance, so every field not copied below keeps its default: new
            // empty messages, a null browser, false flags, and empty strings where fields have
            // initializers. The method reads only inputMailInfo and never this, and a null
            // argument throws NullReferenceException at the first read.
            MailInfo cloneMailInfo = new MailInfo();

            cloneMailInfo.AllowTransfer = inputMailInfo.AllowTransfer;
            cloneMailInfo.IsBanDownRead = inputMailInfo.IsBanDownRead;
            cloneMailInfo.MoodMark = inputMailInfo.MoodMark;
            // The clone shares the same list object with inputMailInfo, because the setter stores
            // the reference; a null list on the input becomes a new empty list on the clone.
            cloneMailInfo.AttachMent = inputMailInfo.AttachMent;
            cloneMailInfo.Confidentiality = inputMailInfo.Confidentiality;
            cloneMailInfo.Importance = inputMailInfo.Importance;
            // The sender and all three recipient strings are carried over unchanged.
            cloneMailInfo.MailSender = inputMailInfo.MailSender;
            cloneMailInfo.MailGeter = inputMailInfo.MailGeter;
            cloneMailInfo.MailCC = inputMailInfo.MailCC;
            cloneMailInfo.MailBcc = inputMailInfo.MailBcc;
            cloneMailInfo.MailBody = inputMailInfo.MailBody;
            cloneMailInfo.MailSubject = inputMailInfo.MailSubject;
            // Port and SmptIP are both copied, so the new object points at the same SMTP server as
            // the input.
            cloneMailInfo.Port = inputMailInfo.Port;
            cloneMailInfo.Priority = inputMailInfo.Priority;
            cloneMailInfo.SmptIP = inputMailInfo.SmptIP;
            // The web-service CC and BCC address lists carry over, but WebsvsCheckCctypeVal and
            // WebsvsCheckCCListVal do not, so they stay empty strings.
            cloneMailInfo.WebsvsCheckNeedCCMails = inputMailInfo.WebsvsCheckNeedCCMails;
            cloneMailInfo.WebsvsCheckNeedBccMails = inputMailInfo.WebsvsCheckNeedBccMails;
            // BodyContentIsOnlyText is copied, whereas IsNeedAudit, AuditorEmail and the approver
            // fields are not.
            cloneMailInfo.BodyContentIsOnlyText = inputMailInfo.BodyContentIsOnlyText;

            return cloneMailInfo;
        }
        /// <summary>
        /// 以回执方式发送的邮件
        /// </summary>
        public bool IsAReceiptMailSend
        {
            get { return this.isAReceiptMailSend; }
            set { this.isAReceiptMailSend = value; }
        }

        /// <summary>
        /// webServices监测邮件的KEYWORD并返回给自己的摸个应该被抄送的email地址列表
        /// </summary>
        public string WebsvsCheckCctypeVal
        {
            // Starts empty; Clone copies it, but CopyMailInfoForCCBccMailSend leaves it empty.
            get { return this.websvsCheckCctypeVal; }
            set { this.websvsCheckCctypeVal = value; }
        }
        /// <summary>
        /// webServices监测邮件的KEYWORD并返回给自己的摸个应该被抄送的email地址列地址
        /// </summary>
        public string WebsvsCheckCCListVal
        {
            get { return this.websvsCheckCCListVal; }
            set { this.websvsCheckCCListVal = value; }
        }
        /// <summary>
        /// 是否是正文里面只包含文本文件（常见的平常和人们联系的那种，没有任何的富文本、表格、图形化之类），除了正常的附件外
        /// </summary>
        public bool BodyContentIsOnlyText
        {
            get { return this.bodyContentIsOnlyText; }
            set { this.bodyContentIsOnlyText = value; }
        }
        #endregion
    }

    /// <summary>
    /// 需要的MIME对象，正文MIME对组(带sheet)
    /// </summary>
    public struct MailMessageNeedInfo
    {
        /// <summary>
        /// 正文MIME对组
        /// </summary>
        MIME_b_MultipartAlternative multipartMixed;
        /// <summary>
        /// 正文文本
        /// </summary>
        string documentText;

        /// <summary>
        /// Property over the private field. Because MailMessageNeedInfo is a struct, the setter
        /// changes only the instance it is called on, not any other copy.
        /// </summary>
        public MIME_b_MultipartAlternative MultipartMixed
        {
            get { return this.multipartMixed; }
            set { this.multipartMixed = value; }
        }
        /// <summary>
        /// Plain string held beside the MIME body; a default struct has both members null.
        /// </summary>
        public string DocumentText
        {
            get { return this.documentText; }
            set { this.documentText = value; }
        }


    }
    /// <summary>
    /// 开启的会议列表（里面包含了与会者列表）
    /// </summary>
    class MeetingAttendee
    {
        /// <summary>
        /// 参会者的地址邮箱地址(相当于email From后面的地址)
        /// </summary>
        private string attendeeAddress;
        /// <summary>
        /// 默认情况为ATTENDEE
        /// </summary>
        private string attendeeStatus;
        /// <summary>
        /// 与会者角色
        /// </summary>
        private string attendeeRole;
        /// <summary>
        /// 与会者的声明(相当于邮件的From后面的名字)
        /// </summary>
        private string attendeeCN;
        /// <summary>
        /// 被授予来的人
        /// </summary>
        private string attendeeDelegatedTo;
        /// <summary>
        /// 授予者(其总是操作者的邮箱)
        /// </summary>
        private string attendeeDelegatedFrom;
        /// <summary>
        /// 默认为TRUE
        /// </summary>
        private string attendeeRSVP;

        /// <summary>
        /// 与会者角色
        /// </summary>
        public string AttendeeRole
        {
            // MeetingAttendee is not marked Serializable and is not referenced by MailInfo, so
            // Clone never has to handle it.
            get { return this.attendeeRole; }
            set { this.attendeeRole = value; }
        }
        /// <summary>
        /// 与会者的声明(相当于邮件的From后面的名字)
        /// </summary>
        public string AttendeeCN
        {
            get { return this.attendeeCN; }
            set { this.attendeeCN = value; }
        }
        /// <summary>
        /// 参会者的地址邮箱地址(相当于email From后面的地址)
        /// </summary>
        public string AttendeeAddress
        {
            get { return this.attendeeAddress; }
            set { this.attendeeAddress = value; }
        }
        /// <summary>
        /// 默认情况为ATTENDEE
        /// </summary>
        public string AttendeeStatus
        {
            get { return this.attendeeStatus; }
            set { this.attendeeStatus = value; }
        }
        /// <summary>
        /// 被授予来的人
        /// </summary>
        public string AttendeeDelegatedTo
        {
            get { return this.attendeeDelegatedTo; }
            set { this.attendeeDelegatedTo = value; }
        }
        /// <summary>
        /// 授予者(其总是操作者的邮箱)
        /// </summary>
        public string AttendeeDelegatedFrom
        {
            get { return this.attendeeDelegatedFrom; }
            set { this.attendeeDelegatedFrom = value; }
        }
        /// <summary>
        /// 默认为TRUE
        /// </summary>
        public string AttendeeRSVP
        {
            // Null until set; the class assigns no value to any attendee field.
            get { return this.attendeeRSVP; }
            set { this.attendeeRSVP = value; }
        }
    }

    /// <summary>
    /// （REPLIED和FORWARDED两者二者只会有一个返回，不会两个同时返回）记录要设置邮件列表里面某个邮件的（会议邮件或者普通邮件）标识的类，
    /// 该标识可能是REPLIED、也有可能是FORWARDED,以邮件为单位，一个邮件里面可能会有一个标识值
    /// </summary>
    [Serializable]
    public  class RecordRepliedOrForwardedInfor
    {
        /// <summary>
        /// 所有被回复的或者被转发的邮件的列表
        /// </summary>
        private List<RepliedOrForwardedInforOfAMail> allRepliedMails;

        /// <summary>
        /// 邮件所在的文件的名字(inbox、send folder等)
        /// </summary>
        public string ImapFolderName { get; set; }

        /// <summary>
        /// 所有被回复的或者被转发的邮件的列表
        /// </summary>
        public List<RepliedOrForwardedInforOfAMail> AllRepliedMails 
        {
            // Creates the list lazily on first read, so the property does not return null, even
            // for an object whose field came back null after deserialization.
            get
            {
                if (this.allRepliedMails == null) this.allRepliedMails = new List<RepliedOrForwardedInforOfAMail>();
                // There is no setter; callers add to the returned list, which is the stored
                // instance.
                return this.allRepliedMails;
            }
        }
    }

    /// <summary>
    /// 记录一个文件夹下要设置标识值的某个邮件中的标识值理由的类。
    /// </summary>
    [Serializable]
    public class RepliedOrForwardedInforOfAMail{
        /// <summary>
        /// Uid of mail
        /// </summary>
        public string MailUid { get; set; }

        /// <summary>
        /// 设置的回复的标记（REPLIED或者FORWARDED）
        /// </summary>
        public string FlagValue { get; set; }

        /// <summary>
        /// 指示命令(回复或者答复)对邮件的标识设置是否成功，（REPLIED和FORWARDED）
        /// </summary>
        public bool IsSetFlagSucess { get; set; }
    }

    /// <summary>
    /// 待办信息
    /// </summary>
    [Serializable]
    public class TodolistInfor
    {
        /// <summary>
        /// 是否附加自己的待办信息
        /// </summary>
        private bool isAttachMyselfFollowUp = false;
        /// <summary>
        /// 是否附加接受者的待办信息
        /// </summary>
        private bool isAttachReceiverFollowUp = false;

        /// <summary>
        /// 是否附加自己的待办信息
        /// </summary>
        public bool IsAttachMyselfFollowUp 
        {
            // The backing field starts false; the class only holds the flag and does not use it to
            // decide which follow-up values apply.
            get { return this.isAttachMyselfFollowUp; }
            set { this.isAttachMyselfFollowUp = value; }
        }
        /// <summary>
        /// 是否附加接受者的待办信息
        /// </summary>
        public bool IsAttachReceiverFollowUp
        {
            // Starts false as well, independently of IsAttachMyselfFollowUp.
            get { return this.isAttachReceiverFollowUp; }
            set { this.isAttachReceiverFollowUp = value; }
        }

        /// <summary>
        /// 自己的待办名称
        /// </summary>
        public string MyFollowUpName { get; set; }
        /// <summary>
        /// 开始时间，必须采用格式"dd/MM/yyyy HH:mm:ss"
        /// </summary>
        public string MyFollowUpBeginDate { get; set; }
        /// <summary>
        /// 结束时间，必须采用格式"dd/MM/yyyy HH:mm:ss"
        /// </summary>
        public string MyFollowUpEndDate { get; set; }
        /// <summary>
        /// 提醒时间，必须采用格式"dd/MM/yyyy HH:mm:ss"
        /// </summary>
        public string MyFollowUpRemindDateTime { get; set; }

        /// <summary>
        /// 接受者的待办名称
        /// </summary>
        public string ReceiverFollowUpName { get; set; }
        /// <summary>
        /// 提醒时间，必须采用格式"dd/MM/yyyy HH:mm:ss"
        /// </summary>
        public string ReceiverFollowUpRemindDateTime { get; set; }
    }
}
