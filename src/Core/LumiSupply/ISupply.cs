/*
 * Declares re-decoding a parsed Mail_Message into a MailHeaderAndBody, and parsing raw bytes as
 * Mime under a chosen Encoding.
 */
using System.Text;
using LumiSoft.Net.Mail;
using LumiSoft.Net.Mime;
using GarraRex;
using GarraRex.Entity;
using GarraRex.Core.Common.Log4Net;
using System.Windows.Forms;

namespace GarraRex.Core.LumiSupply
{
    public interface ISupply
    {
        bool DecodingMimeAgain(MailHeaderAndBody mail,Mail_Message mime);

        Mime GetMimeCheckError(Encoding code,byte[] bys);
    }
}
