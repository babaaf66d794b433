/*
 * Helpers for the mail window: looking up a cached mail by id, filling address boxes from it,
 * setting priority, confidentiality and classification controls from stored strings, and building
 * body parts for outgoing mail. The control binders reset or fall back to a default first, so an
 * unknown or empty stored value still leaves a defined selection. The two AlternateView helpers
 * add an HTML or plain-text view to a System.Net.Mail message, and SetMailBodyMultipartAlternative
 * prepares a LumiSoft multipart/alternative body on a MailInfo.
 */
using System.Net.Mail;
using GarraRex.Core.Common;
using String = System.String;

namespace GarraRex.Business.UIControl
{
    using Core.LumiSupply;
    using Entity;
    using LumiSoft.Net.IMAP;
    using LumiSoft.Net.MIME;
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    /// <summary>
    /// 根据连接生成mailcontent模板
    /// 根据加密claims生成mailcontent模板
    /// 解析mailcontent
    /// </summary>
    public class BllMaillBase
    {
        public MailHeaderAndBody GetMailHeaderAndBody(string mailId)
        {
            // Reads from the map held by the shared current object in StaticVariable, so that
            // object must already hold this mail id.
            return StaticVariable.s_bllmrCurr.MHABMap[mailId];
        }

        /// <summary>
        /// Clears every box first so values from a previously shown mail never remain, then fills
        /// each from the mail with quoted parts removed and bare addresses extracted. The To box
        /// shows the Received field, CC falls back to MailCc, bccTextbx may be null and is then
        /// left alone, and a null mailTemp leaves all boxes empty.
        /// </summary>
        public void FillToCcBccTxtbxCtrlValueAsViewMail(MailHeaderAndBody mailTemp, AlphaBlendTextBox fromLable, TextBox toTextbx, TextBox ccTextbx, TextBox bccTextbx)
        {
            fromLable.Text = "";
            toTextbx.Text = "";
            ccTextbx.Text = "";
            string to = string.Empty;
            string cc = string.Empty;
            if (bccTextbx != null)
            {
                bccTextbx.Text = "";
            }
            if (mailTemp != null && !string.IsNullOrEmpty(mailTemp.Received))
            {
                to = mailTemp.Received;
                to = new PublicMethod().ReplaceAllDoublQuotationMarksContent(to);
                to = PublicMethod.ExtractMailAddressFromOuter(to);

                toTextbx.Text = to;
            }
            if (mailTemp != null && !string.IsNullOrEmpty(mailTemp.From))
            {
                string from = mailTemp.From;
                from = new PublicMethod().ReplaceAllDoublQuotationMarksContent(from);
                from = PublicMethod.ExtractMailAddressFromOuter(from);

                fromLable.Text = from;
            }
            // CC is shown, or MailCc when CC is empty.
            if (mailTemp != null && (!string.IsNullOrEmpty(mailTemp.CC) || !string.IsNullOrEmpty(mailTemp.MailCc)))
            {
                cc = string.IsNullOrEmpty(mailTemp.CC) ? mailTemp.MailCc : mailTemp.CC;
                cc = new PublicMethod().ReplaceAllDoublQuotationMarksContent(cc);
                cc = PublicMethod.ExtractMailAddressFromOuter(cc);

                ccTextbx.Text = cc;
            }
            if (mailTemp != null && !string.IsNullOrEmpty(mailTemp.Bcc) && bccTextbx != null)
            {
                string bcc = mailTemp.Bcc;
                bcc = new PublicMethod().ReplaceAllDoublQuotationMarksContent(bcc);
                bcc = PublicMethod.ExtractMailAddressFromOuter(bcc);

                bccTextbx.Text = bcc;
            }
        }

        /// <summary>
        /// Returns the value of the next src="..." attribute at or after len and moves len to its
        /// closing quote, so repeated calls walk through the attributes in order; when none is
        /// found it returns an empty string. Example: for &lt;img src="a.png"&gt; and len 0, the
        /// attribute starts at 5, the value is "a.png", and len becomes 15.
        /// </summary>
        private string ChangeSubstring(string src, ref int len)
        {
            int startRoot = src.IndexOf("src=\"", len, StringComparison.Ordinal);
            int lastRoot = src.IndexOf("\"", startRoot + 5, StringComparison.Ordinal);
            if (startRoot < 0 || lastRoot < 0)
            {
                return "";
            }
            len = lastRoot;
            string rootName = src.Substring(startRoot + 5,
                                            lastRoot - startRoot - 5);
            return rootName;
        }

        public static void SetMailBodyMultipartAlternative(ref MailInfo mailInforForSave)
        {
            MIME_h_ContentType contentType = new MIME_h_ContentType(MIME_MediaTypes.Multipart.alternative);
            // A GUID with its dashes turned into dots gives a unique part boundary.
            contentType.Param_Boundary = Guid.NewGuid().ToString().Replace('-', '.');
            //root
            var multipartWithBodyParts = new MIME_b_MultipartAlternative(contentType);
            // The new multipart/alternative body has no parts yet and is stored in MultipartMixed,
            // with the mail body text copied to DocumentText.
            mailInforForSave.mail_mess_needInfor.MultipartMixed = multipartWithBodyParts;
            mailInforForSave.mail_mess_needInfor.DocumentText = mailInforForSave.MailBody;
        }

        public static void GetNewMailMessageObj(string mailbodyContent, ref System.Net.Mail.MailMessage mailMessage)
        {
            if (mailbodyContent != null)
            {
                // No encoding is passed, so the framework chooses it; a null body adds no view.
                AlternateView htmlView = AlternateView.CreateAlternateViewFromString(mailbodyContent, null, "text/html");
                mailMessage.AlternateViews.Add(htmlView);
            }
        }

        public static void GetNewMailMessageObjAsTextFormatSend(string mailbodyContent, ref System.Net.Mail.MailMessage mailMessage)
        {
            if (mailbodyContent != null)
            {
                AlternateView textView = AlternateView.CreateAlternateViewFromString(mailbodyContent, null, "text/plain");
                mailMessage.AlternateViews.Add(textView);
            }
        }

        /// <summary>
        /// Any value other than the three known names, null included, selects Normal.
        /// </summary>
        public void BindPriorityControl(string priority, System.Windows.Forms.RadioButton radioPriorNormal, System.Windows.Forms.RadioButton radioPriorurgent, System.Windows.Forms.RadioButton radioPriorveryUrgent)
        {
            switch (priority)
            {
                case "Normal":
                    radioPriorNormal.Checked = true;
                    break;
                case "Urgent":
                    radioPriorurgent.Checked = true;
                    break;
                case "VeryUrgent":
                    radioPriorveryUrgent.Checked = true;
                    break;
                default:
                    radioPriorNormal.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Unknown or null values select the normal level.
        /// </summary>
        public void BindConfidentialityControl(string confidential, System.Windows.Forms.RadioButton radioSecretnormal, System.Windows.Forms.RadioButton radioSecretsecret, System.Windows.Forms.RadioButton radioSecretmoreSecret, System.Windows.Forms.RadioButton radioSecretmostSecret)
        {
            switch (confidential)
            {
                case "Normal":
                    radioSecretnormal.Checked = true;
                    break;
                case "Confidential":
                    radioSecretsecret.Checked = true;
                    break;
                case "MoreConfidential":
                    radioSecretmoreSecret.Checked = true;
                    break;
                case "MostConfidential":
                    radioSecretmostSecret.Checked = true;
                    break;
                default:
                    radioSecretnormal.Checked = true;
                    break;
            }
        }

        public void BindMailclassification(string mail, System.Windows.Forms.CheckBox cbCustomer, System.Windows.Forms.CheckBox cbManufacturer, System.Windows.Forms.CheckBox cbOther, System.Windows.Forms.CheckBox cbSpanGroup, System.Windows.Forms.CheckBox cbCompetent, System.Windows.Forms.CheckBox cbSubordinate, System.Windows.Forms.CheckBox cbParallelUnit)
        {
            // All boxes are cleared first so only the stored labels end up checked.
            cbCustomer.Checked = false;
            cbManufacturer.Checked = false;
            cbOther.Checked = false;
            cbSpanGroup.Checked = false;
            cbCompetent.Checked = false;
            cbParallelUnit.Checked = false;
            cbSubordinate.Checked = false;
            if (!string.IsNullOrEmpty(mail))
            {
                // Labels are matched exactly and case-sensitively with no trimming, so "Customer,
                // Other" checks Customer but not Other because of the space; unknown labels are
                // ignored.
                string[] mailClass = mail.Split(new char[] { ',' });
                for (int i = 0; i < mailClass.Length; i++)
                {
                    if (mailClass[i] == "Customer") cbCustomer.Checked = true;
                    if (mailClass[i] == "Manufacturer") cbManufacturer.Checked = true;
                    if (mailClass[i] == "Other") cbOther.Checked = true;
                    if (mailClass[i] == "Span Group") cbSpanGroup.Checked = true;
                    if (mailClass[i] == "Parallel Unit") cbParallelUnit.Checked = true;
                    if (mailClass[i] == "Competent") cbCompetent.Checked = true;
                    if (mailClass[i] == "Subordinate") cbSubordinate.Checked = true;
                }
            }
        }
    }
}
