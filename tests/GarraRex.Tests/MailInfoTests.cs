using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GarraRex.Entity;
using Xunit;

namespace GarraRex.Tests
{
    /// <summary>MailInfo's two copies.</summary>
    public class MailInfoTests
    {
        static readonly PropertyInfo Todo = typeof(MailInfo).GetProperty("TodolistInformation", BindingFlags.Instance | BindingFlags.NonPublic);

        static MailInfo Filled()
        {
            var info = new MailInfo
            {
                MailSender = "a@example.com", MailGeter = "b@example.com", MailCC = "c@example.com", MailBcc = "d@example.com",
                MailSubject = "subject", MailBody = "<p>body</p>", SmptIP = "127.0.0.1", Port = 25, Priority = "Urgent",
                Importance = "High", Confidentiality = "Confidential", AllowTransfer = "N", IsBanDownRead = "Y", MoodMark = "2",
                WebsvsCheckNeedCCMails = "cc@example.com", WebsvsCheckNeedBccMails = "bcc@example.com", BodyContentIsOnlyText = true,
                AttachMent = new List<string[]> { new[] { "a.txt", "/tmp/a.txt", "srv/a.txt" } },
                IsNeedAudit = true, MailClassification = "Customer", StartTime = new DateTime(2026, 12, 15, 10, 0, 0), Address = "Room 301",
                RepliedOrForwardedInfor = new RecordRepliedOrForwardedInfor { ImapFolderName = "INBOX" },
            };
            // AllRepliedMails, MailMessage and mail_mess_needInfor are used without being
            // assigned, so the test relies on a new MailInfo or record already holding them.
            info.RepliedOrForwardedInfor.AllRepliedMails.Add(new RepliedOrForwardedInforOfAMail { MailUid = "7", FlagValue = "REPLIED" });
            info.MailMessage.Subject = "subject";
            info.mail_mess_needInfor.DocumentText = "<p>body</p>";
            info.WebBrowser = new System.Windows.Forms.WebBrowser();
            Todo.SetValue(info, new TodolistInfor { MyFollowUpName = "call" });
            return info;
        }

        [Fact]
        public void CloneIsADeepCopy()
        {
            MailInfo info = Filled();
            var copy = (MailInfo)info.Clone();
            Assert.Equal(new object[] { "a@example.com", "b@example.com", "subject", "<p>body</p>", 25, true, "Customer", new DateTime(2026, 12, 15, 10, 0, 0), "Room 301" },
                new object[] { copy.MailSender, copy.MailGeter, copy.MailSubject, copy.MailBody, copy.Port, copy.IsNeedAudit, copy.MailClassification, copy.StartTime, copy.Address });
            Assert.Equal("<p>body</p>", copy.mail_mess_needInfor.DocumentText);
            Assert.Equal("srv/a.txt", copy.AttachMent.Single()[2]);
            Assert.Equal("7", copy.RepliedOrForwardedInfor.AllRepliedMails.Single().MailUid);
            Assert.Equal("call", ((TodolistInfor)Todo.GetValue(copy)).MyFollowUpName);

            // nothing is shared: changing the copy leaves the original as it was
            copy.AttachMent[0][2] = "x";
            // Single() on the original throws if the two lists are shared, since the copy now
            // holds two entries.
            copy.AttachMent.Add(new[] { "b.txt" });
            copy.RepliedOrForwardedInfor.AllRepliedMails[0].FlagValue = "FORWARDED";
            copy.MailMessage.Subject = "x";
            Assert.Equal("srv/a.txt", info.AttachMent.Single()[2]);
            Assert.Equal("REPLIED", info.RepliedOrForwardedInfor.AllRepliedMails[0].FlagValue);
            Assert.Equal("subject", info.MailMessage.Subject);
        }

        [Fact]
        public void CopyForCcBccSendKeepsOnlyTheSendingFields()
        {
            MailInfo info = Filled();
            // Called on a fresh instance with the source passed in; only the returned object is
            // checked.
            MailInfo copy = new MailInfo().CopyMailInfoForCCBccMailSend(info);
            // The attachment is compared through one element because arrays compare by reference,
            // which would differ even in a deep copy.
            Func<MailInfo, object[]> sent = m => new object[] { m.AllowTransfer, m.IsBanDownRead, m.MoodMark, m.Confidentiality, m.Importance,
                m.MailSender, m.MailGeter, m.MailCC, m.MailBcc, m.MailBody, m.MailSubject, m.Port, m.Priority, m.SmptIP,
                m.WebsvsCheckNeedCCMails, m.WebsvsCheckNeedBccMails, m.BodyContentIsOnlyText, m.AttachMent.Single()[2] };
            Assert.Equal(sent(info), sent(copy));
            // Fields outside the sending set come back unset: MailClassification is an empty
            // string rather than null, and the MailMessage subject stays null.
            Assert.Equal(new object[] { false, "", default(DateTime), null, null, null },
                new object[] { copy.IsNeedAudit, copy.MailClassification, copy.StartTime, copy.Address, copy.RepliedOrForwardedInfor, copy.MailMessage.Subject });
        }
    }
}
