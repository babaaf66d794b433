/*
 * Holds constants only; being const, their values are compiled into each caller.
 */
namespace GarraRex.Core.L2BProj
{
    public static class ConstData
    {
        /// <summary>
        /// 没有正文时的空白HTML正文
        /// </summary>
        public const string htmlDefault = "<html><head></head><body></body></html>";
    }
}
