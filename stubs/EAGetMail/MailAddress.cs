// Replacement for EAGetMail's MailAddress (EAGetMail is not served by NuGet): one address of a mail.
using MimeKit;

namespace EAGetMail
{
    public class MailAddress
    {
        readonly MailboxAddress box;

        internal MailAddress(MailboxAddress box)
        {
            this.box = box;
        }

        public override string ToString()
        {
            return box.ToString();
        }
    }
}
