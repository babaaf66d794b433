// Callers write Log4Net.Log from namespaces that do not import this one as a name.
global using Log4Net = GarraRex.Core.Common.Log4Net;
using log4net;
using log4net.Config;

namespace GarraRex.Core.Common.Log4Net
{
    /// <summary>
    /// 日志：log4net, configured from the log4net section of the program's App.config
    /// </summary>
    public static class Log
    {
        static readonly ILog s_log;

        static Log()
        {
            XmlConfigurator.Configure();
            s_log = LogManager.GetLogger(typeof(Log));
        }

        public static void Debug(string message)
        {
            s_log.Debug(message);
        }

        public static void Info(string message)
        {
            s_log.Info(message);
        }

        public static void Error(string message)
        {
            s_log.Error(message);
        }
    }
}
