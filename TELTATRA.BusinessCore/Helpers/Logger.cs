using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.IO;
using System.Linq;

namespace TELTATRA.BusinessCore.Helpers
{
    /// <summary>
    /// The kind of a log entry. The upper-case and the long names are the same kinds.
    /// </summary>
    public enum LogType
    {
        Error,
        Warning,
        Info,
        Verbose,
        Development,
        Report,
        Debug,
        DebugTracking,
        Event,
        General,
        Milestone,
        ProcessParameter,
        Security,
        UserError,
        Communication,
        DiagnosticAscending,
        ERROR = Error,
        WARNING = Warning,
        Information = Info
    }

    public enum MessageType
    {
        Debug
    }

    /// <summary>
    /// The codes a log entry is filed under.
    /// </summary>
    public static class LogCodes
    {
        public const int System = 1;
    }

    /// <summary>
    /// Writes log entries to the console and to the program's log file (Logs\&lt;program&gt;.log
    /// beside the program). Values added to the redacted list never reach the log.
    /// </summary>
    public static class Logger
    {
        private static readonly object Sync = new object();
        private static readonly ConcurrentDictionary<string, byte> Redacted = new ConcurrentDictionary<string, byte>();

        public static string LogFile { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs",
            (Assembly.GetEntryAssembly()?.GetName().Name ?? "module") + ".log");

        public static void Log(LogType logType, int code, string message) => Write(logType.ToString(), code, message);

        public static void Log(LogType logType, string message) => Write(logType.ToString(), 0, message);

        public static void Log(MessageType messageType, int code, string message) => Write(messageType.ToString(), code, message);

        public static void Log(MessageType messageType, string message) => Write(messageType.ToString(), 0, message);

        /// <summary>
        /// Logs an exception with its stack; the first message given leads the entry.
        /// </summary>
        public static void LogException(Exception exception, LogType logType = LogType.Error, int code = 0,
            string message = null, string exceptionMessage = null, string errorMessage = null)
        {
            var text = message ?? exceptionMessage ?? errorMessage;
            Write(logType.ToString(), code, (text == null ? "" : text + Environment.NewLine) + exception);
        }

        public static void LogException(Exception exception, string message) => LogException(exception, LogType.Error, 0, message);

        public static void AddToRedactedList(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                Redacted.TryAdd(value, 0);
            }
        }

        private static void Write(string kind, int code, string message)
        {
            message = Redacted.Keys.Aggregate(message ?? string.Empty, (text, secret) => text.Replace(secret, "********"));
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{kind}] {(code == 0 ? "" : code + " ")}{message}";
            lock (Sync)
            {
                Console.WriteLine(line);
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // The console keeps the entry when the file cannot be written.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
