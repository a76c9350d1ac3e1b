using System;
using System.IO;

namespace RenveBex
{
    /// <summary>
    /// Appends time-stamped lines to a daily log file in the Log folder beside the program.
    /// </summary>
    public class Logger
    {
        public enum LogType { Info }

        public static Logger Instance { get; } = new Logger();

        private readonly object fileLock = new object();

        private Logger() { }

        public void WriteLog(string message, LogType type)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            lock (fileLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {message}{Environment.NewLine}");
            }
        }
    }
}
