// Replacement for EAGetMail's Attachment (EAGetMail is not served by NuGet): a file of a mail or of a
// TNEF part, read from a MimeKit part.
using System.IO;
using MimeKit;

namespace EAGetMail
{
    public class Attachment
    {
        internal Attachment(MimePart part)
        {
            Name = part.FileName;
            MemoryStream ms = new MemoryStream();
            part.Content.DecodeTo(ms);
            Content = ms.ToArray();
            ms = new MemoryStream();
            part.Content.WriteTo(ms);
            EncodedContent = ms.ToArray();
        }

        public string Name { get; }

        public byte[] Content { get; }

        // The content before its transfer decoding.
        public byte[] EncodedContent { get; }
    }
}
