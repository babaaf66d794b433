// Replacement for EAGetMail's Certificate (EAGetMail is not served by NuGet): WinmailParse only passes it on.
namespace EAGetMail
{
    public class Certificate
    {
    }
}
