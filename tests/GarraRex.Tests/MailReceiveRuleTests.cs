/*
 * Each test makes its own folder, appends raw mails with MailReceiveTests' builders and sets flags
 * through MailKit where needed. It then calls a BllMailReceive or ImapCommand method and compares
 * the answer with the flags and UIDs the server holds. The cache tests run once with each cache
 * kind, and the attachment test also checks sequence numbers after an expunge.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GarraRex.Core.Common.ConstData;
using LumiSoft.Net.IMAP.Client;
using LumiSoft.Net.Mail;
using MailKit;
using Xunit;
using static GarraRex.Tests.MailReceiveTests;

namespace GarraRex.Tests
{
    /// <summary>The rules the header, body, search, flag and store calls rest on: search criteria shapes, subject words, GetBody's audit split, the caches,
    /// the Attached/NoAttached marking and drafts' "Unseen" keyword.</summary>
    public class MailReceiveRuleTests
    {
        // slots: from|to|subject|body|since|before|larger|smaller|unseen; "0" leaves the last three unset
        [Theory]
        [InlineData("kiwi", "B")]
        [InlineData("", "AB")]
        [InlineData("alice|||hello|||0|0|0", "A")]
        [InlineData("|carol|banana||||0|0|0", "B")]
        [InlineData("|||||2000-01-01|0|0|0", "")]
        [InlineData("||||||1000|0|0", "B")]
        [InlineData("||||||0|1000|0", "A")]
        [InlineData("||||||0|0|1", "B")]
        public void CmdMailSearch_CriteriaShapes(string criteria, string expected)
        {
            string f = TestServer.NewFolder();
            // B is the banana mail to carol from a different sender, with a body of kiwi fruit
            // plus 1200 x's, so it is the larger of the two. A keeps the default sender, recipient
            // and hello body.
            var uids = new Dictionary<char, string>
            {
                ['A'] = TestServer.Append(f, Mail("apple")),
                ['B'] = TestServer.Append(f, Mail("banana", "", "kiwi fruit " + new string('x', 1200), "bob@example.org").Replace("To: bob@example.com", "To: carol@example.com")),
            };
            // Only A is seen, so the unseen slot picks out B.
            AddFlags(f, uids['A'], MessageFlags.Seen);
            var cmd = Cmd();
            // Slots go by index after the split. "|||||2000-01-01|0|0|0" puts the date in slot 5,
            // before, matching nothing. "||||||1000|0|0" sets larger to 1000, matching only B. A
            // lone "kiwi" matches B's body, and a lone empty string matches both.
            int[] found = cmd.CmdMailSearch(f, criteria.Split('|'));
            cmd.CmdDisconnect();
            // UIDs are compared as numbers in ascending order.
            Assert.Equal(expected.Select(c => int.Parse(uids[c])), found);
        }

        [Theory]
        [InlineData("=?gb2312?Q?=D6=D0?=\n =?gb2312?Q?=CE=C4?=")]
        [InlineData("=?MS950?B?pKSk5Q==?=")]
        public void ReceiveHead_DecodesSubjectWords(string subject)
        {
            var bll = TestServer.Login();
            string f = TestServer.NewFolder();
            // One case folds a subject into two Q-encoded words in one charset; the other uses a
            // single B-encoded word in another charset. Both must decode to the same text.
            string uid = TestServer.Append(f, Mail(subject));
            Assert.True(bll.SelectFolder(f));
            Assert.Equal("中文", bll.ReceiveHead(uid).Sub);
        }

        [Fact]
        public void GetBody_SplitsApprovalInfoOfMailToAudit()
        {
            var bll = TestServer.Login();
            string f = TestServer.NewFolder();
            // The csnewbg header names the logged-in user, and the body puts the reply text before
            // the {~#approve#~} marker and savSubject=value after it.
            string uid = TestServer.Append(f, Mail("audit", "csnewbg: " + TestServer.User + "\nsavEnterSendTo: \"x@example.com\"\n", "agree{~#approve#~}savSubject=orig"));
            Assert.True(bll.SelectFolder(f));
            // GetBody returns only the text before the marker; the rest fills the cached entry,
            // and savEnterSendTo loses its quotes.
            Assert.Equal("agree", bll.GetBody(uid, false));
            var m = bll.MHABMap[uid];
            Assert.True(m.IsAuditEmail);
            Assert.Equal("orig", m.SavSubjectVal);
            Assert.Equal("x@example.com", m.SavEnterSendToVal);
        }

        [Theory]
        [InlineData("Memory")]
        [InlineData("File")]
        public void CachedHeadIsKeptUnlessRefreshForced(string cacheType)
        {
            var bll = Login(cacheType);
            string f = TestServer.NewFolder();
            string a = TestServer.Append(f, Mail("a"));
            Assert.True(bll.SelectFolder(f));
            var first = bll.ReceiveHead(a);
            AddFlags(f, a, MessageFlags.Flagged);
            // Without the refresh flag the cached object comes back as is, so it lacks the flag
            // set on the server since.
            Assert.Same(first, bll.ReceiveHead(a));
            Assert.DoesNotContain("\\Flagged", first.State);
            var fresh = bll.ReceiveHead(a, true);
            Assert.Contains("\\Flagged", fresh.State);
            Assert.Same(fresh, bll.MHABMap[a]);

            AddFlags(f, a, MessageFlags.Answered);
            // ReceiveHeadFromIdStart follows the same rule: the entry is replaced only when its
            // second argument is true.
            bll.ReceiveHeadFromIdStart(long.Parse(a));
            Assert.Same(fresh, bll.MHABMap[a]);
            bll.ReceiveHeadFromIdStart(long.Parse(a), true);
            Assert.Contains("\\Answered", bll.MHABMap[a].State);
        }

        [Fact]
        public void CachedHeadBelongsToItsFolder()
        {
            var bll = TestServer.Login();
            string f = TestServer.NewFolder(), g = TestServer.NewFolder();
            string a = TestServer.Append(f, Mail("in f")), b = TestServer.Append(g, Mail("in g"));
            // Separate new folders may give the two mails the same UID; the subject check shows
            // that selecting g does not return f's entry.
            Assert.True(bll.SelectFolder(f));
            Assert.Equal("in f", bll.ReceiveHead(a).Sub);
            Assert.True(bll.SelectFolder(g));
            Assert.Equal("in g", bll.ReceiveHead(b).Sub);
        }

        [Fact]
        public void AttachmentScanMarksMailsAndKeepsThemUnread()
        {
            var bll = TestServer.Login();
            string f = TestServer.NewFolder();
            string gone = TestServer.Append(f, Mail("gone"));
            string att = TestServer.Append(f, Mail("att", WithAttachment, AttachmentBody));
            string plain = TestServer.Append(f, Mail("plain"));
            string marked = TestServer.Append(f, Mail("marked", WithAttachment, AttachmentBody), "NoAttached");
            string flagged = TestServer.Append(f, Mail("flagged", "AttachmentFlag: Attached\n"));
            AddFlags(f, plain, MessageFlags.Seen);
            // Expunging gone shifts sequence numbers: att becomes 1, plain 2, marked 3 and flagged
            // 4.
            On(f, m => { m.Store(new UniqueId(uint.Parse(gone)), new StoreFlagsRequest(StoreAction.Add, MessageFlags.Deleted) { Silent = true }); m.Expunge(); });
            Assert.True(bll.SelectFolder(f));

            // The range 2 to 2 fetches only plain, which gets NoAttached added next to its
            // existing \Seen.
            bll.ReceiveHead(2, 2);
            Assert.Equal(new[] { plain }, bll.MHABMap.Keys);
            Assert.Contains("NoAttached", bll.MHABMap[plain].State);
            Assert.Equal(new HashSet<string> { "\\Seen", "NoAttached" }, Flags(f, plain));

            // Scanning from att's UID covers att, marked and flagged. Att gains Attached without
            // \Seen, and marked keeps its NoAttached although it has an attachment.
            bll.ReceiveHeadFromIdStart(long.Parse(att));
            Assert.Contains("Attached", bll.MHABMap[att].State);
            Assert.Equal(new HashSet<string> { "Attached" }, Flags(f, att));
            Assert.Contains("see file", bll.GetBody(att, false));
            Assert.Equal(new HashSet<string> { "NoAttached" }, Flags(f, marked));
            // The AttachmentFlag header marks the cached state only; no keyword is stored for
            // flagged.
            Assert.Contains("Attached", bll.MHABMap[flagged].State);
            Assert.Empty(Flags(f, flagged));
            // a sequence number past the folder's count is refused, as the server refuses it
            Assert.Throws<IMAP_ClientException>(() => bll.ReceiveHead(4, 5));
        }

        [Fact]
        public void DraftUnreadStateIsTheUnseenKeyword()
        {
            var bll = TestServer.Login();
            string f = TestServer.NewFolder();
            var msg = Mail_Message.ParseFromByte(Encoding.UTF8.GetBytes(Mail("draft").Replace("\n", "\r\n")));
            Assert.True(bll.SaveDraftAndMail(f, msg, MailSaveType.Draft));
            string d = Assert.Single(Uids(f));
            Assert.True(bll.SelectFolder(f));
            bll.ReceiveHead();

            // For a draft, marking unread adds the Unseen keyword instead of clearing \Seen, and
            // marking read removes it.
            Assert.True(bll.SetMailSeenStatus(d, true));
            Assert.Equal(new HashSet<string> { "\\Draft", "Unseen" }, Flags(f, d));
            Assert.True(bll.HasTheMailFlag(d, "Unseen"));
            Assert.True(bll.SetMailSeenStatus(d, false));
            Assert.Equal(new HashSet<string> { "\\Draft" }, Flags(f, d));
            Assert.False(bll.HasTheMailFlag(d, "Unseen"));
        }
    }
}
