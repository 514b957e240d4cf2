/*
 * Implements ILogger by forwarding every call to the static Logger, formatting messages that come
 * with arguments and turning caller information into trace text.
 */
using System;
using System.Runtime.CompilerServices;
using TELTATRA.BusinessCore.Interfaces;

namespace TELTATRA.BusinessCore.Helpers
{
    /// <summary>
    /// The runtime's ILogger over the static Logger.
    /// </summary>
    public class RuntimeLogger : ILogger
    {
        public void Log(LogType logType, int code, string message, params object[] args)
        {
            // Without arguments the message is passed as it is, so braces in it are never read as
            // placeholders.
            Logger.Log(logType, code, args == null || args.Length == 0 ? message : Format(message, args));
        }

        public void Log(LogType logType, string message) => Logger.Log(logType, message);

        public void LogException(Exception exception, int code, string message) => Logger.LogException(exception, LogType.Error, code, message);

        public void LogException(Exception exception, LogType logType, string message) => Logger.LogException(exception, logType, message: message);

        public void LogTrace([CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "")
        {
            Logger.Log(LogType.DebugTracking, $"Entered {System.IO.Path.GetFileNameWithoutExtension(filePath)}.{memberName}");
        }

        public void AddToRedactedList(string value) => Logger.AddToRedactedList(value);

        /// <summary>
        /// Formats the message with its arguments; arguments the message has no place for, such
        /// as an exception, are appended.
        /// </summary>
        private static string Format(string message, object[] args)
        {
            try
            {
                var text = string.Format(message, args);
                // Unchanged text means the message had no placeholders, so "Failed" with an
                // exception argument becomes "Failed " followed by the exception's text.
                return text == message ? message + " " + string.Join(" ", args) : text;
            }
            catch (FormatException)
            {
                // A placeholder beyond the arguments, or a stray brace, falls back to the same
                // appending.
                return message + " " + string.Join(" ", args);
            }
        }
    }
}
