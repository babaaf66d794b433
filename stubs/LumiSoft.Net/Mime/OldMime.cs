// Replacement for LumiSoft.Net's older Mime class (LumiSoft.Net is not served by NuGet), written from this project's
// callers only; it reads the message through Mail_Message (MimeKit).
using System.IO;
using LumiSoft.Net.Mail;

namespace LumiSoft.Net.Mime
{
    public class Mime
    {
        public string BodyHtml { get; private set; }

        public static Mime Parse(Stream stream) => new Mime { BodyHtml = Mail_Message.ParseFromStream(stream).BodyHtmlText };
    }
}
