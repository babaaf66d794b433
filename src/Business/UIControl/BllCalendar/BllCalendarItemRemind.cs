/*
 * Holds one string constant, the "delay_" prefix used as a flag value.
 */
namespace GarraRex.Business.UIControl.BllCalendar
{
    internal class BllCalendarItemRemind
    {
        public const string RemindAgainFlagPartValue = "delay_";
    }
}
