using System;
using System.IO;

namespace KneeboardBuilder.Helpers
{
    /// <summary>
    /// Appends time-stamped lines to log.txt beside the program.
    /// </summary>
    public class LogWriter
    {
        private readonly string _logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");

        /// <summary>
        /// Constructing already writes the message; each write opens and closes the file.
        /// </summary>
        public LogWriter(string message)
        {
            LogWrite(message);
        }

        public void LogWrite(string message)
        {
            // Local time to the second.
            File.AppendAllText(_logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + message + Environment.NewLine);
        }
    }
}
