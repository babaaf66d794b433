// Replacement for LumiSoft.Net's Mail_* classes (LumiSoft.Net is not served by NuGet), written from this project's
// callers only; MimeKit parses and writes (see MIME/MIME.cs).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LumiSoft.Net.MIME;
using MimeKit;
using MimeKit.Utils;

namespace LumiSoft.Net.Mail
{
    public class Mail_Message : MIME_Message
    {
        Mail_Message(MimeEntity e, Encoding enc) : base(e, enc) { }

        public static Mail_Message ParseFromStream(Stream stream) => ParseFromStream(stream, Encoding.UTF8);

        public static Mail_Message ParseFromStream(Stream stream, Encoding headerEncoding)
        {
            var parser = new MimeParser(new ParserOptions { CharsetEncoding = headerEncoding }, stream, MimeFormat.Entity, false);
            return new Mail_Message(parser.ParseEntity(), headerEncoding);
        }

        public static Mail_Message ParseFromByte(byte[] data) => ParseFromByte(data, Encoding.UTF8);
        public static Mail_Message ParseFromByte(byte[] data, Encoding headerEncoding) => ParseFromStream(new MemoryStream(data), headerEncoding);

        List<Mail_t_Mailbox> Boxes(string name)
        {
            Header h = Find(name);
            if (h == null || !InternetAddressList.TryParse(new ParserOptions { CharsetEncoding = Enc }, h.RawValue, out InternetAddressList l)) return null;
            // InternetAddressList.Mailboxes flattens groups into their members, so these lists
            // never hold group entries, unlike LumiSoft's address lists, which keep Mail_t_Group
            // items.
            return l.Mailboxes.Select(m => new Mail_t_Mailbox(m.Name, m.Address)).ToList();
        }

        public string Subject { get => Get("Subject"); set => Set("Subject", value); }
        public string AcceptLanguage { get => Get("Accept-Language"); set => Set("Accept-Language", value); }
        public Mail_t_Mailbox Sender => Boxes("Sender")?.FirstOrDefault();

        public Mail_t_MailboxList From { get { var b = Boxes("From"); return b == null ? null : new Mail_t_MailboxList(b); } }

        public Mail_t_AddressList To { get { var b = Boxes("To"); return b == null ? null : new Mail_t_AddressList(b); } }

        public Mail_t_AddressList Cc { get { var b = Boxes("Cc"); return b == null ? null : new Mail_t_AddressList(b); } }
        public Mail_t_AddressList Bcc { get { var b = Boxes("Bcc"); return b == null ? null : new Mail_t_AddressList(b); } }

        public System.DateTime Date => DateUtils.TryParse(Get("Date") ?? "", out System.DateTimeOffset d) ? d.LocalDateTime : System.DateTime.MinValue;

        string TextOf(string subtype) => AllEntities.Where(e => e.Body is MIME_b_Text && e.E.ContentType.IsMimeType("text", subtype)
            && e.ContentDisposition?.DispositionType != "attachment").Select(e => ((MIME_b_Text)e.Body).Text).FirstOrDefault();

        public string BodyText => TextOf("plain");
        public string BodyHtmlText => TextOf("html");
        public MIME_Entity[] Attachments => GetAttachments(false, true);

        public MIME_Entity[] GetAttachments(bool includeInline, bool includeEmbbedMessage) => AllEntities.Where(e =>
            e.Body is MIME_b_MessageRfc822 ? includeEmbbedMessage : !(e.Body is MIME_b_Multipart)
            && (e.ContentDisposition?.DispositionType == "attachment" || includeInline && e.ContentDisposition?.DispositionType == "inline" && !(e.Body is MIME_b_Text))).ToArray();
    }

    public abstract class Mail_t_Address { }

    public class Mail_t_Mailbox : Mail_t_Address
    {
        public Mail_t_Mailbox(string displayName, string address) { DisplayName = displayName; Address = address; }
        public string DisplayName { get; }
        public string Address { get; }
        public override string ToString() => string.IsNullOrEmpty(DisplayName) ? Address : MimeUtils.Quote(DisplayName) + " <" + Address + ">";
    }

    public class Mail_t_AddressList : List<Mail_t_Address>
    {
        internal Mail_t_AddressList(IEnumerable<Mail_t_Address> items) : base(items) { }
        public override string ToString() => string.Join(", ", this);
    }

    public class Mail_t_MailboxList : List<Mail_t_Mailbox>
    {
        internal Mail_t_MailboxList(IEnumerable<Mail_t_Mailbox> items) : base(items) { }
        public override string ToString() => string.Join(", ", this);
    }
}
