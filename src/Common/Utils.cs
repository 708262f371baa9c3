using System;
using System.IO;

namespace Fenriro.Infrastructure.Common
{
    public enum LogType
    {
        Debug,
        Info,
        Error
    }

    public static class Utils
    {
        private static readonly object LogLock = new object();

        /// <summary>
        /// Appends a dated line with the level, the message and the stack trace to Fenriro.log in the
        /// application's folder.
        /// </summary>
        public static void WriteLog(Exception ex, LogType logType)
        {
            lock (LogLock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fenriro.log"),
                    string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}{4}{3}", DateTime.Now, logType, ex.Message,
                        Environment.NewLine, ex.StackTrace));
            }
        }
    }
}
