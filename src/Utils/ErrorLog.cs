/*
 * Writes timestamped lines to one file per log name and day, creating the folder when it is
 * missing. GetInstance returns the same object for a name each time. The shared dictionary is also
 * the lock around every write, so writes from all instances run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GarraRex.Utils
{
    public enum ErrorLogModules
    {
        GetAttFromMail = 1
    }

    /// <summary>
    /// One log per name, written to ErrorLogFolder as name_yyyyMMdd.log.
    /// </summary>
    public class ErrorLog
    {
        static Dictionary<string, ErrorLog> s_logs = new Dictionary<string, ErrorLog>();
        string m_name;

        private ErrorLog(string name)
        {
            m_name = name;
        }

        public static ErrorLog GetInstance(string name)
        {
            lock (s_logs)
            {
                if (!s_logs.ContainsKey(name))
                {
                    s_logs[name] = new ErrorLog(name);
                }
                return s_logs[name];
            }
        }

        public void Write(string text, int module)
        {
            string folder = AppConfig.ErrorLogFolder;
            DateTime now = DateTime.Now;
            lock (s_logs)
            {
                Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, m_name + "_" + now.ToString("yyyyMMdd") + ".log");
                // The module prints as its enum name, or as the bare number when it is undefined.
                File.AppendAllText(file, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", now, (ErrorLogModules)module, text, Environment.NewLine));
            }
        }
    }
}
