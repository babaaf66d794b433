/*
 * Tests text decoding. Put appends raw mail bytes through an IMAP client and reads the heads, so
 * ReceiveCacheBody can decode the bodies in the CP936 test. The other tests call DecodingSupply
 * directly, on encoding names, raw bytes, or messages parsed by LumiSoft's Mail_Message.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using GarraRex.Core.LumiSupply;
using GarraRex.Entity;
using LumiSoft.Net.Mail;
using MimeKit;
using Xunit;

namespace GarraRex.Tests
{
    /// <summary>DecodingSupply and the CP936 adjustment CmdReceiveBody runs on every body.</summary>
    public class DecodingTests
    {
        const string Zh = "中文邮件正文", Tw = "中文郵件正文";
        /// <summary>
        /// Code pages 936 and 950 produce the raw GBK and Big5 bytes that the test bodies carry.
        /// </summary>
        static readonly Encoding Gbk = Encoding.GetEncoding(936), Big5 = Encoding.GetEncoding(950);

        static string B64(Encoding e, string s) => Convert.ToBase64String(e.GetBytes(s));

        // Appends raw bytes to a new folder, reads the heads and gives the account with the new mails' UIDs.
        static string[] Put(out Business.MailReceive.BllMailReceive bll, params byte[][] mails)
        {
            string folder = TestServer.NewFolder();
            var uids = new string[mails.Length];
            TestServer.Imap(c =>
            {
                // Each mail is parsed by MimeKit and appended without flags. Its uid is kept as
                // text, the form ReceiveCacheBody takes.
                for (int i = 0; i < mails.Length; i++)
                    uids[i] = c.GetFolder(folder).Append(new MailKit.AppendRequest(MimeMessage.Load(new MemoryStream(mails[i])), MailKit.MessageFlags.None)).Value.Id.ToString();
            });
            bll = TestServer.Login();
            Assert.True(bll.SelectFolder(folder));
            bll.ReceiveHead();
            return uids;
        }

        /// <summary>
        /// Builds the message as one string, turns every LF into CRLF, then encodes it with e.
        /// ASCII is the default, so a body with raw Chinese text must pass Gbk, or its characters
        /// would become question marks.
        /// </summary>
        static byte[] Mail(string subject, string type, string cte, string body, Encoding e = null) =>
            (e ?? Encoding.ASCII).GetBytes(("From: a@example.com\nTo: macuser@example.com\nSubject: " + subject +
                "\nMIME-Version: 1.0\nContent-Type: " + type + (cte == null ? "" : "\nContent-Transfer-Encoding: " + cte) + "\n\n" + body + "\n").Replace("\n", "\r\n"));

        [Fact]
        public void Cp936MailIsReadAsGb2312()
        {
            // The subject is an encoded word in CP936, and the body is base64 GBK bytes labelled
            // cp936.
            var uids = Put(out var bll, Mail("=?CP936?B?" + B64(Gbk, "主题") + "?=", "text/plain; charset=cp936", "base64", B64(Gbk, Zh)),
                // an 8bit part must keep its bytes through the CP936 relabelling
                Mail("html", "multipart/alternative; boundary=\"B\"", null,
                    "--B\nContent-Type: text/html; charset=cp936\nContent-Transfer-Encoding: 8bit\n\n<p>" + Zh + "</p>\n--B--", Gbk));
            MailHeaderAndBody plain = bll.ReceiveCacheBody(uids[0]), html = bll.ReceiveCacheBody(uids[1]);
            // Trim allows for the line break the builder adds after the body.
            Assert.Equal(Zh, plain.BodyText.Trim());
            Assert.Contains("<p>" + Zh + "</p>", html.BodyText);
        }

        [Theory]
        [InlineData("iso_8859-1", 28591)]
        [InlineData("GBK", 936)]
        [InlineData("ms950", 950)]
        [InlineData("x-unknown", 65001)]
        [InlineData(null, 65001)]
        public void GetEncodingNameRules(string name, int codepage)
        {
            // Known aliases resolve to their code page, while an unknown name or null falls back
            // to UTF-8, code page 65001.
            Assert.Equal(codepage, DecodingSupply.GetEncoding(name).CodePage);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GetMimeCheckErrorReadsBase64WithoutPaddingAndPlainText(bool base64)
        {
            string raw = "Content-Type: text/html; charset=utf-8\r\n\r\n<b>" + Zh + "</b>";
            // The base64 case encodes the MIME text plus one extra character and strips any
            // padding, so the decoder must accept unpadded input. StartsWith ignores the extra
            // character.
            byte[] bys = Encoding.UTF8.GetBytes(base64 ? B64(Encoding.UTF8, raw + "x").TrimEnd('=') : raw);
            Assert.StartsWith("<b>" + Zh + "</b>", DecodingSupply.GetInstance().GetMimeCheckError(Encoding.UTF8, bys).BodyHtml);
        }

        [Fact]
        public void DecodingMimeAgainPrefersHtmlAndDecodesEachTransferEncoding()
        {
            var supply = DecodingSupply.GetInstance();
            var mail = new MailHeaderAndBody();
            supply.DecodingMimeAgain(mail, Mail_Message.ParseFromByte(Mail("x", "multipart/alternative; boundary=\"B\"", null,
                "--B\nContent-Type: text/plain; charset=big5\nContent-Transfer-Encoding: base64\n\n" + B64(Big5, Tw) +
                "\n--B\nContent-Type: text/html; charset=big5\nContent-Transfer-Encoding: base64\n\n" + B64(Big5, "<p>" + Tw + "</p>") + "\n--B--")));
            // Both alternatives are Big5 base64; the HTML one wins and sets IsHtml.
            Assert.True(mail.IsHtml);
            Assert.Equal("<p>" + Tw + "</p>", mail.BodyText);

            mail = new MailHeaderAndBody();
            // Base64 with its padding removed must still decode to the full GBK text.
            supply.DecodingMimeAgain(mail, Mail_Message.ParseFromByte(Mail("x", "text/plain; charset=gbk", "base64", B64(Gbk, Zh + "!").TrimEnd('='))));
            Assert.False(mail.IsHtml);
            Assert.Equal(Zh + "!", mail.BodyText);

            mail = new MailHeaderAndBody();
            supply.DecodingMimeAgain(mail, Mail_Message.ParseFromByte(Mail("x", "text/html; charset=utf-8", "quoted-printable", "<p>caf=C3=A9 =3D ok</p>")));
            // Quoted-printable escapes are undone before UTF-8 decoding: =C3=A9 gives é and =3D
            // gives an equals sign.
            Assert.Equal("<p>café = ok</p>", mail.BodyText.Trim());

            // plain text that happens to be valid base64 stays as it is
            mail = new MailHeaderAndBody();
            supply.DecodingMimeAgain(mail, Mail_Message.ParseFromByte(Mail("x", "text/plain; charset=utf-8", "7bit", "test")));
            Assert.Equal("test", mail.BodyText.Trim());
        }
    }
}
