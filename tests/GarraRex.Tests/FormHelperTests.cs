/*
 * Tests the BllMaillBase helpers that move mail data to and from WinForms controls. They fill the
 * address boxes from a received mail and check priority, confidentiality and classification
 * controls from stored strings. They also build the outgoing HTML and plain-text body views.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Windows.Forms;
using GarraRex.Business.UIControl;
using GarraRex.Core.Common;
using GarraRex.Entity;
using Xunit;

namespace GarraRex.Tests
{
    /// <summary>BllMaillBase's form helpers.</summary>
    public class FormHelperTests
    {
        [Fact]
        public void ViewedMailFillsTheAddressBoxesWithBareAddresses()
        {
            string folder = TestServer.NewFolder();
            string uid = TestServer.Append(folder, "From: \"Lee, Amy\" <amy@example.com>\nTo: \"Bob; B\" <bob@example.com>, carol@example.com\n" +
                "Cc: Dan <dan@example.com>\nBcc: eve@example.com\nSubject: view\n\nbody\n");
            var bll = TestServer.Login();
            Assert.True(bll.SelectFolder(folder));
            bll.ReceiveHead();
            var form = new BllMaillBase();
            // The from box is an AlphaBlendTextBox held as a TextBox, so it is cast back for each
            // call.
            TextBox from = new AlphaBlendTextBox(), to = new TextBox(), cc = new TextBox(), bcc = new TextBox();
            // Display names are dropped, including quoted ones with a comma or semicolon inside.
            // Several To addresses are joined with a semicolon.
            form.FillToCcBccTxtbxCtrlValueAsViewMail(form.GetMailHeaderAndBody(uid), (AlphaBlendTextBox)from, to, cc, bcc);
            Assert.Equal(new[] { "amy@example.com", "bob@example.com;carol@example.com", "dan@example.com", "eve@example.com" },
                new[] { from.Text, to.Text, cc.Text, bcc.Text });

            // no mail (and no Bcc box): every box is emptied
            form.FillToCcBccTxtbxCtrlValueAsViewMail(null, (AlphaBlendTextBox)from, to, cc, null);
            Assert.Equal("", from.Text + to.Text + cc.Text);
        }

        /// <summary>
        /// ?? binds tighter than ?:, so a radio button's state, or else the check box's state,
        /// picks 1 or 0. One call can mix both kinds.
        /// </summary>
        static string Checked(params ButtonBase[] boxes) =>
            string.Concat(boxes.Select(b => (b as RadioButton)?.Checked ?? ((CheckBox)b).Checked ? "1" : "0"));

        [Theory]
        [InlineData("Normal", "100")]
        [InlineData("Urgent", "010")]
        [InlineData("VeryUrgent", "001")]
        [InlineData("urgent", "100")]
        public void BindPriorityControlChecksOneButton(string priority, string want)
        {
            var r = Enumerable.Range(0, 3).Select(i => new RadioButton()).ToArray();
            // Only the exact names Urgent and VeryUrgent check the second or third button;
            // anything else, including a lower-case urgent, checks the first.
            new BllMaillBase().BindPriorityControl(priority, r[0], r[1], r[2]);
            Assert.Equal(want, Checked(r));
        }

        [Theory]
        [InlineData("Normal", "1000")]
        [InlineData("Confidential", "0100")]
        [InlineData("MoreConfidential", "0010")]
        [InlineData("MostConfidential", "0001")]
        [InlineData("Secret", "1000")]
        public void BindConfidentialityControlChecksOneButton(string level, string want)
        {
            var r = Enumerable.Range(0, 4).Select(i => new RadioButton()).ToArray();
            // An unknown level such as Secret checks the first button, as Normal does.
            new BllMaillBase().BindConfidentialityControl(level, r[0], r[1], r[2], r[3]);
            Assert.Equal(want, Checked(r));
        }

        // boxes: Customer, Manufacturer, Other, Span Group, Competent, Subordinate, Parallel Unit
        [Theory]
        [InlineData("Customer,Span Group,Parallel Unit", "1001001")]
        [InlineData("Manufacturer,Other,Competent,Subordinate", "0110110")]
        [InlineData(" Customer,other,Span  Group,Competent ,", "0000000")]
        [InlineData(null, "0000000")]
        public void BindMailclassificationMatchesExactNamesOnly(string value, string want)
        {
            // Every box starts checked, so a 0 means the method cleared it. Names with extra
            // spaces or other casing, and null, match nothing.
            var c = Enumerable.Range(0, 7).Select(i => new CheckBox { Checked = true }).ToArray();
            new BllMaillBase().BindMailclassification(value, c[0], c[1], c[2], c[3], c[4], c[5], c[6]);
            Assert.Equal(want, Checked(c));
        }

        [Fact]
        public void BodyGoesOutAsAlternativeHtmlOrPlainView()
        {
            var info = new MailInfo { MailBody = "<p>中文正文</p>" };
            BllMaillBase.SetMailBodyMultipartAlternative(ref info);
            Assert.NotNull(info.mail_mess_needInfor.MultipartMixed);
            Assert.Equal("<p>中文正文</p>", info.mail_mess_needInfor.DocumentText);

            var m = new MailMessage();
            BllMaillBase.GetNewMailMessageObj(info.MailBody, ref m);
            BllMaillBase.GetNewMailMessageObjAsTextFormatSend("中文正文", ref m);
            // The null bodies add no view, so the message ends with exactly the HTML view and then
            // the plain view.
            BllMaillBase.GetNewMailMessageObj(null, ref m);
            BllMaillBase.GetNewMailMessageObjAsTextFormatSend(null, ref m);
            // Each view's stream is read with the charset from its own content type, so the
            // Chinese text only matches if the text was written in that charset.
            Assert.Equal(new[] { "text/html:<p>中文正文</p>", "text/plain:中文正文" }, m.AlternateViews.Select(v =>
                v.ContentType.MediaType + ":" + new StreamReader(v.ContentStream, Encoding.GetEncoding(v.ContentType.CharSet)).ReadToEnd()));
        }
    }
}
