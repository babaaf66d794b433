/*
 * Runs the mail-attachment import and checks its effects in three places: attachment bytes saved
 * under the temp folder, the Seen flag on the IMAP server, and lines added to the MacList TSV and
 * to today's error log. The first test appends two mails to the inbox and calls MacManager's
 * Process; the other import tests save a generated workbook straight into the temp folder and pass
 * its name to GetFileAndReadMacInsertIntoDB. The constructor records the TSV's line count and the
 * log's byte length, so NewRows and NewLog see only what the current test added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GarraRex.Business;
using GarraRex.Utils;
using MailKit;
using MailKit.Search;
using Xunit;

namespace GarraRex.Tests
{
    /// <summary>GetAttFromMail against the local mail server and the SQL Server stand-in.</summary>
    public class GetAttFromMailTests
    {
        static readonly string[] Head = { "No", "SerialNumber", "MAC", "WirelessMAC" };
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own tag ("T" plus
        /// eight hex digits of a GUID). The tag prefixes the serials and the saved file name, so
        /// assertions on the shared table and log pick out only this test's output.
        /// </summary>
        readonly string tag = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly string tsv = Path.Combine(TestServer.Root, "run/sqldata/MacList.tsv");
        readonly string log = Path.Combine(AppConfig.ErrorLogFolder, "GetAttFromMail_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
        /// <summary>
        /// NewRows skips Math.Max(rowsBefore, 1) lines, so the table's first line is never
        /// returned, even when the file did not exist when the test began.
        /// </summary>
        readonly int rowsBefore;
        readonly long logBefore;

        public GetAttFromMailTests()
        {
            rowsBefore = File.Exists(tsv) ? File.ReadAllLines(tsv).Length : 0;
            logBefore = File.Exists(log) ? new FileInfo(log).Length : 0;
        }

        /// <summary>
        /// Builds a data row in Head's column order: Row(2, "", w) gives number "2", serial tag-2,
        /// an empty MAC and w.
        /// </summary>
        string[] Row(int n, string mac, string wmac) => new[] { n.ToString(), tag + "-" + n, mac, wmac };

        /// <summary>The table's rows added since the test began, as "serial mac wmac tvsize".</summary>
        string[] NewRows() => (File.Exists(tsv) ? File.ReadAllLines(tsv) : new string[0]).Skip(Math.Max(rowsBefore, 1))
            .Select(l => l.Split('\t')).Select(c => string.Join(" ", c[0], c[1], c[2], c[3])).ToArray();

        /// <summary>
        /// Decodes only the bytes past logBefore: with 500 bytes at the start and 620 now, it
        /// returns the last 120. File.ReadAllBytes throws if the log does not exist.
        /// </summary>
        string NewLog()
        {
            byte[] b = File.ReadAllBytes(log);
            return Encoding.UTF8.GetString(b, (int)logBefore, b.Length - (int)logBefore);
        }

        /// <summary>
        /// Returns just the file name, which is what GetFileAndReadMacInsertIntoDB takes. The path
        /// is plain concatenation, so TempAttachmentsFolder must end with a separator.
        /// </summary>
        string Save(byte[] xlsx)
        {
            Directory.CreateDirectory(AppConfig.TempAttachmentsFolder);
            string name = tag + ".xlsx";
            File.WriteAllBytes(AppConfig.TempAttachmentsFolder + name, xlsx);
            return name;
        }

        /// <summary>
        /// Sender and subject come from AppConfig; the workbook rides as a base64 attachment whose
        /// name and filename are both file.
        /// </summary>
        static string Mail(string file, byte[] xlsx) =>
            "From: " + AppConfig.MailFrom + "\nTo: macuser@example.com\nSubject: " + AppConfig.MailSubject
            + "\nMIME-Version: 1.0\nContent-Type: multipart/mixed; boundary=\"b\"\n\n--b\nContent-Type: text/plain\n\nlist\n--b\n"
            + "Content-Type: application/vnd.openxmlformats-officedocument.spreadsheetml.sheet; name=\"" + file + "\"\n"
            + "Content-Disposition: attachment; filename=\"" + file + "\"\nContent-Transfer-Encoding: base64\n\n"
            + Convert.ToBase64String(xlsx, Base64FormattingOptions.InsertLineBreaks) + "\n--b--\n";

        [Fact]
        public void Process_SavesAttachmentsMarksSeenAndLoadsOnlyValidFiles()
        {
            TestServer.Imap(c =>
            {
                c.Inbox.Open(FolderAccess.ReadWrite);
                // Marks every mail already unseen in the inbox as seen before the two test mails
                // are appended.
                c.Inbox.AddFlags(c.Inbox.Search(SearchQuery.NotSeen), MessageFlags.Seen, true);
            });
            // Data row 2 has an empty MAC and row 3 a lowercase one. The expected table keeps rows
            // 1, 3 and 4, lowercases every MAC and puts the sheet name last.
            byte[] good = Xlsx.Make(
                ("32", new[] { Head, Row(1, "00E04C000001", "00E04C100001"), Row(2, "", "00E04C100002"), Row(3, "00e04c000003", "00E04C100003") }),
                ("43", new[] { Head, Row(4, "00E04C000004", "00E04C100004") }));
            byte[] bad = Xlsx.Make(("55", new[] { Head, Row(5, "00E04C000005", "00E04C100005"), Row(6, "00E04C0000061", "00E04C100006") }));
            string uidGood = TestServer.Append("INBOX", Mail("good.xlsx", good));
            string uidBad = TestServer.Append("INBOX", Mail("bad.xlsx", bad));

            MacManager.GetInstance().Process();

            // Saved names follow GenFilePath's uid_name_index pattern plus .xlsx; each mail's only
            // attachment has index 1.
            Assert.Equal(good, File.ReadAllBytes(AppConfig.TempAttachmentsFolder + uidGood + "_good_1.xlsx"));
            Assert.Equal(bad, File.ReadAllBytes(AppConfig.TempAttachmentsFolder + uidBad + "_bad_1.xlsx"));
            TestServer.Imap(c =>
            {
                c.Inbox.Open(FolderAccess.ReadOnly);
                var flags = c.Inbox.Fetch(new[] { new UniqueId(uint.Parse(uidGood)), new UniqueId(uint.Parse(uidBad)) }, MessageSummaryItems.Flags);
                Assert.Equal(2, flags.Count(s => s.Flags.Value.HasFlag(MessageFlags.Seen)));
            });
            Assert.Equal(new[] { tag + "-1 00e04c000001 00e04c100001 32", tag + "-3 00e04c000003 00e04c100003 32", tag + "-4 00e04c000004 00e04c100004 43" }, NewRows());
            // Row(2) counts data rows inside sheet 55, while the serial shows tag-6; the MAC is
            // reported lowercased.
            Assert.Contains("Sheet(55)-Row(2)，序號(" + tag + "-6)的MAC(00e04c0000061)驗證錯誤，長度大於12", NewLog());
        }

        [Theory]
        [InlineData("00E04C000001", "00E04C1000011", "的WirelessMAC(00e04c1000011)驗證錯誤")]
        [InlineData("00E04C0000011", "00E04C1000011", "的MAC(00e04c0000011)與WirelessMAC(00e04c1000011)驗證錯誤")]
        public void MacLongerThan12_KeepsWholeFileOut(string mac, string wmac, string error)
        {
            // Row 1 is valid, yet no row may be added. The expected message names WirelessMAC
            // alone, or MAC and WirelessMAC together, depending on which value has 13 characters.
            string name = Save(Xlsx.Make(("43", new[] { Head, Row(1, "00E04C000009", "00E04C100009"), Row(2, mac, wmac) })));

            MacManager.GetInstance().GetFileAndReadMacInsertIntoDB(new List<string> { name });

            Assert.Empty(NewRows());
            Assert.Contains("Sheet(43)-Row(2)，序號(" + tag + "-2)" + error + "，長度大於12", NewLog());
        }

        [Fact]
        public void SheetThatCannotBeRead_KeepsWholeFileOut()
        {
            // sheet 43 has no WirelessMAC column, so its rows cannot be read; sheet 32's valid rows stay out too
            string name = Save(Xlsx.Make(("32", new[] { Head, Row(1, "00E04C000001", "00E04C100001") }), ("43", new[] { Head.Take(3).ToArray(), Row(2, "00E04C000002", "x").Take(3).ToArray() })));

            MacManager.GetInstance().GetFileAndReadMacInsertIntoDB(new List<string> { name });

            Assert.Empty(NewRows());
            Assert.Contains("Sheet(43)整理數據失敗", NewLog());
        }

        [Fact]
        public void FileWithNoListedSheet_IsNotLoaded()
        {
            // Neither Notes nor 65 is expected to count as a sheet name, unlike 32, 43 and 55 in
            // the other tests, so the file loads nothing.
            string name = Save(Xlsx.Make(("Notes", new[] { Head, Row(1, "00E04C000001", "00E04C100001") }), ("65", new[] { Head, Row(2, "00E04C000002", "00E04C100002") })));

            MacManager.GetInstance().GetFileAndReadMacInsertIntoDB(new List<string> { name });

            Assert.Empty(NewRows());
            Assert.Contains("檔案無有效的頁簽名稱", NewLog());
        }

        [Fact]
        public void FailedLoad_LeavesNothing()
        {
            // the client sends the first rows before it finds the long serial of row 151 and stops the load
            var rows = new[] { Head }.Concat(Enumerable.Range(1, 200).Select(i => Row(i, "00E04C" + i.ToString("X6"), "00E04D" + i.ToString("X6")))).ToArray();
            // Index 151 is data row 151 because index 0 is the header. The other MACs use i as six
            // hex digits, e.g. i = 200 gives 00E04C0000C8.
            rows[151][1] = tag + new string('S', 50);
            string name = Save(Xlsx.Make(("32", rows)));

            MacManager.GetInstance().GetFileAndReadMacInsertIntoDB(new List<string> { name });

            // Nothing from rows 1 to 150 remains either.
            Assert.Empty(NewRows());
            Assert.Contains("DB插入數據失敗", NewLog());
        }

        [Fact]
        public void GenFilePath_BuildsUidNameIndex()
        {
            // GenFilePath returns no extension; the saved files checked in the first test add
            // .xlsx.
            Assert.Equal("42_list_2", MacManager.GenFilePath(42, 2, "list"));
        }
    }
}
