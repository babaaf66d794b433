/*
 * Adds no members to TextBox; every behaviour is the base control's.
 */
using System.Windows.Forms;

namespace GarraRex.Core.Common
{
    public class AlphaBlendTextBox : TextBox
    {
    }
}
