using System;
using System.Runtime.CompilerServices;
using TELTATRA.BusinessCore.Helpers;

namespace TELTATRA.BusinessCore.Interfaces
{
    public interface ILogger
    {
        /// <summary>
        /// Logs a message under a code; the arguments fill its format places.
        /// </summary>
        void Log(LogType logType, int code, string message, params object[] args);

        void Log(LogType logType, string message);

        void LogException(Exception exception, int code, string message);

        void LogException(Exception exception, LogType logType, string message);

        /// <summary>
        /// Logs that the calling member was entered.
        /// </summary>
        void LogTrace([CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "");

        /// <summary>
        /// Keeps a secret such as a password out of every later entry.
        /// </summary>
        void AddToRedactedList(string value);
    }

    /// <summary>
    /// A business object that can tell whether it holds valid data.
    /// </summary>
    public interface IWin911BusinessObject
    {
        bool IsValid { get; }

        bool IsEmpty { get; }
    }

    public interface IConnectionStringProvider
    {
        System.Configuration.ConnectionStringSettings ConnectionString(System.Configuration.ConnectionStringSettings settings = null);

        string ModifyConnectionString(System.Configuration.ConnectionStringSettings settings = null);
    }
}
