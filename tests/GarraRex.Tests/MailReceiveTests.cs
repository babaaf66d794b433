/*
 * Tests BllMailReceive and ImapCommand against the local IMAP server, and holds the helpers
 * MailReceiveRuleTests imports statically. Mail, Part and the attachment constants build raw
 * message text. On, AddFlags, Summary, Flags and Uids open a folder read-write through MailKit in
 * a TestServer session and report what the server itself holds. Each test compares that with what
 * the library under test returns or caches. Most tests log in, create a fresh folder, append
 * mails, select the folder and then call the method under test; ImapCommand sessions made by Cmd
 * are closed with CmdDisconnect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GarraRex.Business.MailReceive;
using GarraRex.Business.UIControl;
using GarraRex.Core.Common.ConstData;
using GarraRex.Core.ControlRelated;
using GarraRex.Core.NetWork;
using LumiSoft.Net.IMAP;
using LumiSoft.Net.Mail;
using MailKit;
using Xunit;

namespace GarraRex.Tests
{
    /// <summary>BllMailReceive against the local mail server, each test in a fresh folder.</summary>
    public class MailReceiveTests
    {
        /// <summary>
        /// Lines end in \n; callers that hand the text to Mail_Message.ParseFromByte or a stream
        /// switch to \r\n first. Extra headers go in before the blank line. The fixed Date header
        /// carries a +0800 offset that the header test expects converted to local time.
        /// </summary>
        internal static string Mail(string subject, string headers = "", string body = "hello", string from = "alice@example.com")
        {
            return "From: " + from + "\nTo: bob@example.com\nSubject: " + subject + "\nDate: Tue, 07 May 2024 10:00:00 +0800\nMIME-Version: 1.0\n" + headers + "\n" + body + "\n";
        }

        /// <summary>
        /// Encodes text with the given code page, e.g. 936 for cp936, and base64s the bytes. The
        /// result is passed as Mail's headers argument, so its Content-Type joins the message
        /// headers and the base64 text begins the body.
        /// </summary>
        internal static string Part(string type, string charset, int codepage, string text)
        {
            return "Content-Type: " + type + "; charset=" + charset + "\nContent-Transfer-Encoding: base64\n\n" + Convert.ToBase64String(Encoding.GetEncoding(codepage).GetBytes(text));
        }

        /// <summary>
        /// Goes in Mail's headers slot, with AttachmentBody as the body: a text part, then a base64
        /// attachment named a.bin, both under boundary b1.
        /// </summary>
        internal const string WithAttachment = "Content-Type: multipart/mixed; boundary=\"b1\"\n";
        internal const string AttachmentBody = "--b1\nContent-Type: text/plain\n\nsee file\n--b1\nContent-Type: application/octet-stream; name=\"a.bin\"\nContent-Disposition: attachment; filename=\"a.bin\"\nContent-Transfer-Encoding: base64\n\nAAEC\n--b1--";

        /// <summary>A logged-in account whose cache is the given kind; the setting is put back at once.</summary>
        internal static BllMailReceive Login(string cacheType)
        {
            // The setting is swapped only around the login and put back in finally even if login
            // throws, so the tests rely on the cache kind being taken when the account logs in.
            string old = Properties.Settings.Default.cacheType;
            Properties.Settings.Default.cacheType = cacheType;
            try { return TestServer.Login(); }
            finally { Properties.Settings.Default.cacheType = old; }
        }

        internal static void On(string folder, Action<IMailFolder> act)
        {
            // Runs act on the named folder opened read-write in a TestServer.Imap call, outside
            // the BllMailReceive connection under test.
            TestServer.Imap(c => { var f = c.GetFolder(folder); f.Open(FolderAccess.ReadWrite); act(f); });
        }

        internal static void AddFlags(string folder, string uid, MessageFlags flags)
        {
            // Silent asks the server not to return the updated flags.
            On(folder, f => f.Store(new UniqueId(uint.Parse(uid)), new StoreFlagsRequest(StoreAction.Add, flags) { Silent = true }));
        }

        internal static IMessageSummary Summary(string folder, string uid)
        {
            IMessageSummary s = null;
            // Single throws when the UID is not in the folder.
            On(folder, f => s = f.Fetch(new[] { new UniqueId(uint.Parse(uid)) }, new FetchRequest(MessageSummaryItems.Flags | MessageSummaryItems.Size | MessageSummaryItems.InternalDate | MessageSummaryItems.Envelope)).Single());
            return s;
        }

        /// <summary>The server's flags ("\Seen") and keywords of one mail.</summary>
        internal static HashSet<string> Flags(string folder, string uid)
        {
            var s = Summary(folder, uid);
            var set = new HashSet<string>(s.Keywords);
            // System flags are named by a backslash plus the enum name, e.g. MessageFlags.Seen
            // gives \Seen; flags outside these five are left out.
            foreach (MessageFlags m in new[] { MessageFlags.Seen, MessageFlags.Answered, MessageFlags.Flagged, MessageFlags.Deleted, MessageFlags.Draft })
                if (s.Flags.Value.HasFlag(m)) set.Add("\\" + m);
            return set;
        }

        internal static List<string> Uids(string folder)
        {
            List<string> l = null;
            On(folder, f => l = f.Search(MailKit.Search.SearchQuery.All).Select(u => u.Id.ToString()).ToList());
            return l;
        }

        /// <summary>
        /// Returns a logged-in ImapCommand; the caller closes it with CmdDisconnect.
        /// </summary>
        internal static ImapCommand Cmd()
        {
            var cmd = new ImapCommand();
            cmd.CmdConnect(TestServer.Host, TestServer.Port);
            Assert.True(cmd.CmdLogOn(TestServer.User, TestServer.Pass));
            return cmd;
        }

        [Fact]
        public void ConnectLoginDisconnectCopy()
        {
            var bll = TestServer.Login();
            Assert.True(bll.IsConnected);
            // copy yields a second connected account; disconnecting it leaves bll still able to
            // select.
            var two = BllMailReceive.copy(bll);
            Assert.True(two.IsConnected);
            Assert.True(two.SelectFolder("INBOX"));
            Assert.True(two.Disconnect());
            Assert.False(two.IsConnected);
            Assert.True(bll.SelectFolder("INBOX"));

            // With a bad password the connection still succeeds and only Login fails; port 1 fails
            // at Connect.
            var wrong = new BllMailReceive { ServerIP = TestServer.Host, ServerPort = TestServer.Port, UserName = TestServer.User, PassWord = "wrong" };
            Assert.True(wrong.Connect());
            Assert.False(wrong.Login());
            Assert.False(new BllMailReceive { ServerIP = TestServer.Host, ServerPort = 1 }.Connect());
        }

        [Fact]
        public void Folders()
        {
            var bll = TestServer.Login();
            Assert.Contains("Drafts", bll.GetFolder());
            // Selecting by these Chinese names is expected to succeed, although only Drafts is
            // checked in GetFolder's list.
            Assert.True(bll.SelectFolder("草稿箱"));
            string name = "T" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Assert.True(bll.CreateFolder(name));
            Assert.Contains(name, bll.GetFolder());
            bll.RenameFolder(name, name + "R");
            var list = bll.GetFolder();
            Assert.Contains(name + "R", list);
            Assert.DoesNotContain(name, list);
            // Another folder is selected before the delete; afterwards, selecting the old name
            // fails while the connection stays up.
            Assert.True(bll.SelectFolder("收件箱"));
            bll.DeleteFolder(name + "R");
            Assert.DoesNotContain(name + "R", bll.GetFolder());
            Assert.False(bll.SelectFolder(name));
            Assert.True(bll.IsConnected);
        }

        [Fact]
        public void FolderFigures()
        {
            var bll = TestServer.Login();
            string f = TestServer.NewFolder();
            string seen = TestServer.Append(f, Mail("seen"));
            TestServer.Append(f, Mail("unseen"));
            string draft = TestServer.Append(f, Mail("draft"));
            AddFlags(f, seen, MessageFlags.Seen);
            AddFlags(f, draft, MessageFlags.Draft);
            Assert.True(bll.SelectFolder(f));
            // Of the three mails only seen has \Seen, yet the unseen count is 1: the draft mail is
            // left out of it.
            Assert.Equal(3, bll.GetCurrentFolderMailTotalCount());
            Assert.Equal(1, bll.GetCurrentFolderUnSeenMailCount());
            // draft was appended last, so the next UID is its UID plus one.
            Assert.Equal(long.Parse(draft) + 1, bll.GetCurrentFolderNextMailId());
            long used = bll.GetQuotaUser(out long all, "INBOX");
            // The server's INBOX limit is 100 * 1024 in the units GetQuotaUser returns; usage must
            // lie between 1 and that limit.
            Assert.Equal(100 * 1024, all);
            Assert.InRange(used, 1, all);
        }

        [Theory]
        [InlineData("Memory")]
        [InlineData("File")]
        public void HeadersIntoTheCache(string cacheType)
        {
            var bll = Login(cacheType);
            string f = TestServer.NewFolder();
            string q = TestServer.Append(f, Mail("=?gb2312?Q?=D6=D0=CE=C4_ok?=", "Importance: high\nSensitivity: Private\nStartTime: 20240507T020000Z\ntodolistItemName: =?utf-8?B?5b6F5Yqe?=\n", from: "\"Alice\" <alice@example.com>"), "FolwUp_st_Tody");
            string b = TestServer.Append(f, Mail("=?utf-8?B?5Lit5paH?=\n =?utf-8?B?5rWL6K+V?=", "Content-Type: text/calendar; charset=utf-8\nCalendarItemAddress: =?utf-8?B?5Lya6K6u5a6k?=\n"));
            string p = TestServer.Append(f, Mail("plain"));
            AddFlags(f, q, MessageFlags.Seen);
            Assert.True(bll.SelectFolder(f));

            // Takes comma-joined UIDs and returns headers in that order without storing them, so
            // MHABMap stays empty until ReceiveHead.
            var raw = bll.ReceiveHeadFromServerWithoutCache(q + "," + b + "," + p);
            Assert.Equal(new[] { "中文 ok", "中文测试", "plain" }, raw.Select(m => m.Sub));
            Assert.Empty(bll.MHABMap);

            bll.ReceiveHead();
            var mq = bll.MHABMap[q];
            var mb = bll.MHABMap[b];
            Assert.Equal("中文 ok", mq.Sub);
            Assert.Equal("alice@example.com", mq.From);
            Assert.Equal("Alice", mq.FromDisplayName);
            Assert.Equal("bob@example.com", mq.Received);
            // LetterMailCreatedTime comes from the Date header converted to local time, while
            // MyDate follows the server's internal date and is compared by day only.
            Assert.Equal(new DateTimeOffset(2024, 5, 7, 10, 0, 0, TimeSpan.FromHours(8)).LocalDateTime, DateTime.Parse(mq.LetterMailCreatedTime));
            var s = Summary(f, q);
            // Size is the server's message size as text.
            Assert.Equal(s.Size.ToString(), mq.Size);
            Assert.Equal(s.InternalDate.Value.LocalDateTime.Date, DateTime.Parse(mq.MyDate).Date);
            Assert.Contains("\\Seen", mq.State);
            Assert.Contains("FolwUp_st_Tody", mq.State);
            Assert.Contains("Important", mq.State);
            Assert.Contains("NoForward", mq.State);
            Assert.Contains("TodolistSet", mq.State);
            Assert.Equal("待办", mq.TodolistItemName);
            Assert.Equal("Calendar", mq.MailType);
            Assert.Equal("20240507T020000Z", mq.MeetingStartTime);
            Assert.Equal("Mail", bll.MHABMap[p].MailType);

            Assert.Equal("中文测试", mb.Sub);
            Assert.DoesNotContain("\\Seen", mb.State);
            Assert.Equal("Calendar", mb.MailType);
            Assert.Equal("会议室", mb.CalendarItemAddress);
        }

        [Theory]
        [InlineData("Memory")]
        [InlineData("File")]
        public void Body(string cacheType)
        {
            var bll = Login(cacheType);
            string f = TestServer.NewFolder();
            string html = TestServer.Append(f, Mail("html", Part("text/html", "utf-8", 65001, "<html><body><FONT size=5>中文正文</FONT></body></html>")));
            string gb = TestServer.Append(f, Mail("gb", Part("text/plain", "cp936", 936, "简体中文正文")));
            string big5 = TestServer.Append(f, Mail("big5", Part("text/html", "big5", 950, "<html><body>繁體中文正文</body></html>")));
            string plain = TestServer.Append(f, Mail("plain", "Content-Type: text/plain; charset=utf-8\n", "plain text"));
            // this sender's mails are parsed a second time from the same stream
            string cz = TestServer.Append(f, Mail("cz", "Message-ID: <j6@example.com>\n", "rebuilt body", from: "x@dalbero.cz"));
            Assert.True(bll.SelectFolder(f));

            // With true, GetBody rewrites FONT size 5 to 3; with false the HTML is returned as
            // sent.
            Assert.Contains("<FONT size=3>中文正文", bll.GetBody(html, true));
            Assert.Contains("<FONT size=5>中文正文", bll.GetBody(html, false));
            Assert.Contains("简体中文正文", bll.ReceiveBody(gb).BodyText);
            // ReceiveSomeMailBody stores the body in the cache entry rather than returning it.
            bll.ReceiveSomeMailBody(new List<string> { big5 });
            Assert.Contains("繁體中文正文", bll.MHABMap[big5].BodyText);
            var mp = bll.ReceiveCacheBody(plain);
            Assert.Equal("plain text", mp.BodyText.Trim());
            Assert.NotNull(mp.Mime);
            // A new BllMaillBase returns the very object cached by bll, so the cache is reachable
            // beyond the account instance.
            Assert.Same(bll.MHABMap[plain], new BllMaillBase().GetMailHeaderAndBody(plain));
            Assert.Equal("rebuilt body", bll.ReceiveCacheBody(cz).BodyText.Trim());

            // an account that is not the current one gets the folder into its own cache with the body
            var other = Login(cacheType);
            // Set after other's login, so during the select and body calls the current account is
            // bll, not other.
            Core.Common.StaticVariable.s_bllmrCurr = bll;
            Assert.True(other.SelectFolder(f));
            Assert.Contains("简体中文正文", other.ReceiveBody(gb).BodyText);
        }

        [Fact]
        public void Search()
        {
            var bll = TestServer.Login();
            string f = TestServer.NewFolder();
            string a = TestServer.Append(f, Mail("apple pie"));
            string b = TestServer.Append(f, Mail("=?utf-8?B?6aaZ6JWJ?= split", from: "bob@example.org"));
            Assert.True(bll.SelectFolder(f));
            // Returns comma-joined UIDs of mails whose subject holds any of the words. b's subject
            // is an encoded word that must match the decoded search word.
            Assert.Equal(a + "," + b, bll.ReceiveHeadBySearchSubjects(new[] { "apple", "香蕉" }));
            Assert.Equal(b, bll.ReceiveHeadBySearchSubjects(new[] { "香蕉" }));
            // Search with only a folder returns every UID as int.
            Assert.Equal(new[] { int.Parse(a), int.Parse(b) }, bll.Search(f));

            bll.ReceiveHead();
            // GetCachedMailToTable filters the loaded cache: the sender address finds b and a
            // subject word finds a.
            Assert.Equal(new[] { b }, bll.GetCachedMailToTable("bob@example.org").Keys);
            Assert.Equal(new[] { a }, bll.GetCachedMailToTable("apple").Keys);
        }

        [Fact]
        public void SeenStatusAndFlags()
        {
            var bll = TestServer.Login();
            string f = TestServer.NewFolder();
            string m = TestServer.Append(f, Mail("m"));
            string n = TestServer.Append(f, Mail("n"));
            Assert.True(bll.SelectFolder(f));
            bll.ReceiveHead();

            // The flag argument means unread: false adds \Seen and true removes it, checked both
            // on the server and through HasTheMailFlag.
            Assert.True(bll.SetMailSeenStatus(m, false));
            Assert.Contains("\\Seen", Flags(f, m));
            Assert.True(bll.HasTheMailFlag(m, "\\Seen"));
            Assert.True(bll.SetMailSeenStatus(m, true));
            Assert.DoesNotContain("\\Seen", Flags(f, m));
            Assert.False(bll.HasTheMailFlag(m, "\\Seen"));

            // The UIDs are given as an IMAP range m:n.
            Assert.True(bll.SetAllMailSeenStatus(m + ":" + n, false));
            Assert.Contains("\\Seen", Flags(f, n));

            // Keywords are passed as separate arguments, and each one is stored on the server.
            bll.SetMailFlags(m, "FolwUp_st_Tody", "Important");
            Assert.Superset(new HashSet<string> { "FolwUp_st_Tody", "Important" }, Flags(f, m));
            Assert.True(bll.HasTheMailFlag(m, "Important"));
            Assert.True(bll.DeleteMailFlags(m, "FolwUp_st_Tody"));
            Assert.DoesNotContain("FolwUp_st_Tody", Flags(f, m));
            Assert.False(bll.HasTheMailFlag(m, "FolwUp_st_Tody"));

            var cmd = Cmd();
            // The raw flag commands act on the selected folder, so the select comes first.
            Assert.True(cmd.CmdSelectFolder(f));
            cmd.CmdSetMailFlagged(n);
            cmd.CmdSetMailAnswered(n);
            Assert.Superset(new HashSet<string> { "\\Flagged", "\\Answered" }, Flags(f, n));
            cmd.CmdDisconnect();
        }

        [Fact]
        public void MoveCopyDelete()
        {
            var bll = TestServer.Login();
            string f = TestServer.NewFolder(), g = TestServer.NewFolder();
            string a = TestServer.Append(f, Mail("a")), b = TestServer.Append(f, Mail("b")), c = TestServer.Append(f, Mail("c"));
            Assert.True(bll.SelectFolder(f));
            Assert.True(bll.MoveMailToFolder(a, g));
            Assert.True(bll.CopyMail(b, g));
            Assert.True(bll.DeleteMail(c));
            // c must be gone, not only flagged, since Uids' ALL search would still list a message
            // marked \Deleted. a moved out, and b stayed after its copy.
            Assert.Equal(new[] { b }, Uids(f));
            var moved = Uids(g);
            Assert.Equal(2, moved.Count);
            // g's UIDs come back in order, a then b.
            Assert.Equal(new[] { "a", "b" }, moved.Select(u => Summary(g, u).Envelope.Subject));
        }

        [Theory]
        [InlineData(MailSaveType.Draft, "\\Draft")]
        [InlineData(MailSaveType.Sended, "\\Seen")]
        [InlineData(MailSaveType.InBox, null)]
        public void SaveDraftAndMail(MailSaveType type, string flag)
        {
            var bll = TestServer.Login();
            string f = TestServer.NewFolder();
            // Converted to CRLF before parsing; the Chinese subject must survive saving and appear
            // decoded in the envelope.
            var msg = Mail_Message.ParseFromByte(Encoding.UTF8.GetBytes(Mail("草稿 draft").Replace("\n", "\r\n")));
            Assert.True(bll.SaveDraftAndMail(f, msg, type));
            string uid = Assert.Single(Uids(f));
            Assert.Equal("草稿 draft", Summary(f, uid).Envelope.Subject);
            // Draft saves add only \Draft, Sended only \Seen, and InBox no flags at all.
            Assert.Equal(flag == null ? new string[0] : new[] { flag }, Flags(f, uid));
        }

        [Fact]
        public void CmdModifyMail()
        {
            string f = TestServer.NewFolder();
            var cmd = Cmd();
            var ms = new MemoryStream(Encoding.UTF8.GetBytes(Mail("edited").Replace("\n", "\r\n")));
            var date = new DateTime(2020, 1, 2, 3, 4, 5);
            // Appends the stream with the given flags and internal date; the length is passed
            // separately from the stream.
            Assert.True(cmd.CmdModifyMail(f, new IMAP_t_MsgFlags("\\Seen", "NoAttached"), date, ms, (int)ms.Length));
            cmd.CmdDisconnect();
            string uid = Assert.Single(Uids(f));
            var s = Summary(f, uid);
            Assert.Equal("edited", s.Envelope.Subject);
            // The internal date is compared in local time, so the date passed in is taken as
            // local.
            Assert.Equal(date, s.InternalDate.Value.LocalDateTime);
            Assert.Equal(new HashSet<string> { "\\Seen", "NoAttached" }, Flags(f, uid));
        }

        [Fact]
        public void LocalMeetings()
        {
            var bll = TestServer.Login();
            string f = TestServer.NewFolder();
            var msg = Mail_Message.ParseFromByte(Encoding.UTF8.GetBytes(Mail("meet").Replace("\n", "\r\n")));
            var rm = new RemindMeetings { StartTime = "20240507T020000Z", EndTime = "20240507T030000Z", Location = "会议室A", MeetingUid = "mu-1", MeetingRecurId = "r1", MeetingSequence = "0" };
            Assert.True(bll.SaveLocalMeetingsToServer(f, 1, msg, rm, "Import"));
            string uid = Assert.Single(Uids(f));

            // The month key is the yyyyMM of the start time; the next month's key finds nothing.
            var m = Assert.Single(bll.GetMeetingsMailHeadInfor(f, "202405"));
            Assert.Equal(uid, m.Uid);
            Assert.Equal("会议室A", m.MeetingLocation);
            Assert.Equal("mu-1", m.MeetingUID);
            Assert.Equal("Calendar", m.MailType);
            Assert.Equal("20240507T020000Z", m.MeetingStartTime);
            Assert.False(string.IsNullOrEmpty(m.LocalMeetingSentDate));
            Assert.Empty(bll.GetMeetingsMailHeadInfor(f, "202406"));
            Assert.Equal(uid, Assert.Single(bll.GetRescheduledMeetingsByMeetingUid(f, "mu-1")).Uid);
            // The saved meeting carries \Draft.
            Assert.Contains("\\Draft", Flags(f, uid));
        }

        [Fact]
        public void CalendarTodoFollowUp()
        {
            var bll = TestServer.Login();
            string f = TestServer.NewFolder();
            string cal = TestServer.Append(f, Mail("cal", "MonthKeyOfCalendarItem: 2024-05\nCalendarItemAddress: =?utf-8?B?5Lya6K6u5a6k?=\n"));
            string todo = TestServer.Append(f, Mail("todo", "todolistItemRemindTime: 2024/05/07 10:00:00\n"));
            string remd = TestServer.Append(f, Mail("remd"), "FolwUp_nedRemd");
            string fu = TestServer.Append(f, Mail("fu", "FollowUpSetWithinHeader: FollowUpSetWithinHeader\n"));
            string wk = TestServer.Append(f, Mail("wk"), "FolwUp_st_NextWk");
            TestServer.Append(f, Mail("other"));

            // Calendar items are matched by the MonthKeyOfCalendarItem header in yyyy-MM form, and
            // the address comes back decoded.
            var c = Assert.Single(bll.GetCalendarArrangementsMailHeadInfor(f, "2024-05"));
            Assert.Equal(cal, c.Uid);
            Assert.Equal("会议室", c.CalendarItemAddress);
            Assert.Equal(new[] { todo, remd }, bll.GetTodolistRemindItems(f).Select(m => m.Uid));
            Assert.Equal(new[] { fu, wk }, bll.GetSetFollowUpMails(f).Select(m => m.Uid));
        }
    }
}
