/*
 * Checks how BllMailReceive.ReceiveAttachments turns a mail into files. Each test builds a raw
 * message from the helpers below and appends it to a new folder through Receive. It then checks
 * the returned map of file names to bytes, and the parsed MailHeaderAndBody. The cases are a MIME
 * attachment beside an inline image, a TNEF winmail.dat whose inner files replace it, a uuencoded
 * block in a plain body, and a calendar invitation that gives no file but fills the meeting
 * fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GarraRex.Entity;
using Xunit;

namespace GarraRex.Tests
{
    /// <summary>BllMailReceive.ReceiveAttachments on mails appended to a fresh folder.</summary>
    public class AttachmentTests
    {
        /// <summary>
        /// A PDF header followed by every byte value from 0 to 255, 265 bytes in all, so any lossy
        /// step on the way changes the result.
        /// </summary>
        static readonly byte[] Pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n").Concat(Enumerable.Range(0, 256).Select(i => (byte)i)).ToArray();
        /// <summary>
        /// Five copies of a 39-byte CRLF text, 195 bytes, which UUEncode splits into lines of 45,
        /// 45, 45, 45 and 15 bytes.
        /// </summary>
        static readonly byte[] Txt = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("line one of the packed file\r\nline two\r\n", 5)));

        static string Head(string type) =>
            "From: Alice <alice@example.com>\nTo: macuser@example.com\nSubject: Attachments\nDate: " + DateTime.UtcNow.ToString("r") +
            "\nMIME-Version: 1.0\nContent-Type: " + type + "\n\n";

        /// <summary>
        /// One part under the fixed boundary B. more holds extra header lines, each ending in a
        /// newline, and the data is base64 broken into 76-character lines.
        /// </summary>
        static string Part(string type, string more, byte[] data) =>
            "--B\nContent-Type: " + type + "\n" + more + "Content-Transfer-Encoding: base64\n\n" + Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks) + "\n";

        static string Mixed(params string[] parts) => Head("multipart/mixed; boundary=\"B\"") + "--B\nContent-Type: text/plain\n\nsee the files\n" + string.Concat(parts) + "--B--\n";

        static Dictionary<string, byte[]> Receive(string raw, out MailHeaderAndBody mail)
        {
            string folder = TestServer.NewFolder();
            string uid = TestServer.Append(folder, raw);
            var bll = TestServer.Login();
            Assert.True(bll.SelectFolder(folder));
            bll.ReceiveHead();
            // The heads are read before the attachments are fetched. The parsed mail is then taken
            // from MHABMap by uid, so tests can check its body and meeting fields.
            var files = bll.ReceiveAttachments(uid);
            mail = bll.MHABMap[uid];
            return files;
        }

        /// <summary>
        /// Keys end in an underscore and the file name, so only that suffix is matched; Single also
        /// fails when the name is missing or appears twice.
        /// </summary>
        static byte[] File(Dictionary<string, byte[]> files, string name) => files.Single(f => f.Key.EndsWith("_" + name)).Value;

        [Fact]
        public void PlainMailGivesItsAttachmentButNotItsInlineImage()
        {
            var files = Receive(Mixed(
                Part("application/pdf; name=\"report.pdf\"", "Content-Disposition: attachment; filename=\"report.pdf\"\n", Pdf),
                Part("image/png; name=\"logo.png\"", "Content-Disposition: inline\nContent-ID: <logo@x>\n", Txt)), out _);
            // Only the real attachment counts; the inline part with a Content-ID must not appear.
            Assert.Single(files);
            Assert.Equal(Pdf, File(files, "report.pdf"));
        }

        // MS-OXTNEF: signature, key, then attributes (level, id, length, data, checksum). A .png is an inline
        // picture: its attAttachment properties hold PidTagAttachFlags = afRenderedInBody.
        static byte[] Tnef(params string[] names)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(0x223E9F78);
            w.Write((ushort)1);
            void Attr(byte level, uint id, byte[] d)
            {
                // Written little-endian: a level byte, a 32-bit id, a 32-bit length, the data, and
                // a 16-bit checksum, which is the sum of the data bytes cut to its low 16 bits.
                w.Write(level); w.Write(id); w.Write(d.Length); w.Write(d); w.Write((ushort)d.Sum(b => b));
            }
            Attr(1, 0x00089006, BitConverter.GetBytes(0x00010000));
            Attr(1, 0x00069007, new byte[] { 0xE4, 4, 0, 0, 0, 0, 0, 0 });
            // Each name adds one group of level-2 attributes. Names ending in .pdf carry the Pdf
            // bytes and all others Txt, which is what the winmail test compares.
            foreach (string n in names)
            {
                Attr(2, 0x00069002, new byte[] { 1, 0, 255, 255, 255, 255, 255, 255, 255, 255, 0, 0, 0, 0 });
                Attr(2, 0x00018010, Encoding.ASCII.GetBytes(n + "\0"));
                Attr(2, 0x0006800F, n.EndsWith(".pdf") ? Pdf : Txt);
                if (n.EndsWith(".png")) Attr(2, 0x00069005, new byte[] { 1, 0, 0, 0, 3, 0, 0x14, 0x37, 4, 0, 0, 0 });
            }
            return ms.ToArray();
        }

        [Fact]
        public void WinmailDatIsReplacedByTheFilesInside()
        {
            var files = Receive(Mixed(Part("application/ms-tnef; name=\"winmail.dat\"",
                "Content-Disposition: attachment; filename=\"winmail.dat\"\n", Tnef("notes.txt", "plan.pdf", "logo.png"))), out _);
            // The container itself is dropped, and logo.png is still returned even though its
            // properties mark it as rendered in the body.
            Assert.Equal(3, files.Count);
            Assert.Equal(Txt, File(files, "notes.txt"));
            Assert.Equal(Txt, File(files, "logo.png"));
            Assert.Equal(Pdf, File(files, "plan.pdf"));
        }

        static string UUEncode(byte[] data)
        {
            var sb = new StringBuilder();
            // Each line holds up to 45 input bytes and starts with a length character of 32 plus
            // the count: M for 45, and / for the final 15 bytes of Txt. Every 3 bytes become four
            // 6-bit characters.
            for (int i = 0; i < data.Length; i += 45)
            {
                int n = Math.Min(45, data.Length - i);
                sb.Append((char)(32 + n));
                for (int j = i; j < i + n; j += 3)
                {
                    // Bytes past the end are read as zero. Only the last group of the last line
                    // can need this, since every earlier line has 45 bytes, a multiple of 3.
                    int v = data[j] << 16 | (j + 1 < data.Length ? data[j + 1] << 8 : 0) | (j + 2 < data.Length ? data[j + 2] : 0);
                    // A zero 6-bit value is written as a backquote, not a space.
                    for (int s = 18; s >= 0; s -= 6) sb.Append((v >> s & 63) == 0 ? '`' : (char)(32 + (v >> s & 63)));
                }
                sb.Append('\n');
            }
            return sb.ToString();
        }

        [Fact]
        public void UuencodedBodyGivesTheFileAndTheBodyWithoutIt()
        {
            var files = Receive(Head("text/plain; charset=us-ascii") + "Hello,\nthe file follows.\n\nbegin 644 packed.txt\n" +
                UUEncode(Txt) + "`\nend\n\nRegards\n", out MailHeaderAndBody mail);
            Assert.Equal(Txt, File(files, "packed.txt"));
            Assert.Contains("the file follows.", mail.BodyText);
            Assert.Contains("Regards", mail.BodyText);
            // The begin and end lines must leave the body while the text around them stays.
            Assert.DoesNotContain("begin 644", mail.BodyText);
            Assert.DoesNotContain("\nend", mail.BodyText);
        }

        [Theory]
        [InlineData("CLASS:PUBLIC\n")]
        [InlineData("")]
        public void InvitationFillsTheMeetingFields(string classLine)
        {
            string ics = "BEGIN:VCALENDAR\nVERSION:2.0\nMETHOD:REQUEST\nBEGIN:VEVENT\n" +
                "ATTENDEE;ROLE=REQ-PARTICIPANT;PARTSTAT=NEEDS-ACTION;RSVP=TRUE;CN=Bob:mailto:bob@example.com\n" +
                // a folded line (75 characters and more) is joined with the next before it is read
                "ATTENDEE;ROLE=OPT-PARTICIPANT;PARTSTAT=NEEDS-ACTION;RSVP=TRUE;CN=Carol Lo:ma\n ilto:carol@example.com\n" +
                classLine + "DTSTART:20261215T020000Z\nDTEND:20261215T030000Z\nLOCATION:Room 301\nSTATUS:CONFIRMED\n" +
                "ORGANIZER;CN=Alice:mailto:alice@example.com\nUID:j12-meeting-0001\nSEQUENCE:2\n" +
                "DESCRIPTION:Quarterly review\n of the plan\nSUMMARY:Review meeting\nEND:VEVENT\nEND:VCALENDAR\n";
            var files = Receive(Head("multipart/alternative; boundary=\"B\"") + "--B\nContent-Type: text/plain\n\nReview meeting\n" +
                "--B\nContent-Type: text/calendar; charset=utf-8; method=REQUEST\n\n" + ics + "--B--\n", out MailHeaderAndBody m);
            Assert.Empty(files);
            Assert.Equal(new[] { "REQUEST", "j12-meeting-0001", "20261215T020000Z", "20261215T030000Z", "Room 301", "CONFIRMED", "Review meeting", "2", "alice@example.com" },
                new[] { m.MeetingType, m.MeetingUID, m.MeetingStartTime, m.MeetingEndTime, m.MeetingLocation, m.MeetingStatus, m.MeetingSummary, m.MeetingSequence, m.MeetingOrgnizer });
            // The folded description is checked loosely, so either way of joining its continuation
            // line passes.
            Assert.StartsWith("Quarterly review", m.MeetingDescription);
            Assert.Contains("of the plan", m.MeetingDescription);
            // MeetingAttendee is not public, so it is read through reflection. Its keys are sorted
            // so the check does not depend on the dictionary's order, and Carol's address shows
            // the folded ATTENDEE line was joined.
            var attendees = (IDictionary)typeof(MailHeaderAndBody).GetProperty("MeetingAttendee", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m);
            Assert.Equal(new[] { "bob@example.com", "carol@example.com" }, attendees.Keys.Cast<string>().OrderBy(k => k));
        }
    }
}
