/*
 * Appends time-stamped lines to WIN_911_Patcher.log in the application's base directory. A lock
 * keeps threads of this process from interleaving their writes.
 */
using System;
using System.IO;

namespace TELTATRA.Patcher.Helpers
{
    public static class Logger
    {
        private static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WIN_911_Patcher.log");
        private static readonly object Sync = new object();

        /// <summary>
        /// Appends a time-stamped line to the patcher's log file.
        /// </summary>
        public static void WriteLogEntry(string message)
        {
            lock (Sync)
            {
                // Writes local time to the millisecond, a space and the message. AppendAllText
                // creates the file if it is missing.
                File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
        }
    }
}
