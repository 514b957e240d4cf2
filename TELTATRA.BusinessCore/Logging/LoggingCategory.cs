namespace TELTATRA.BusinessCore.Logging
{
    /// <summary>
    /// The categories a log entry is filed under; they are the codes of the loggers.
    /// </summary>
    public static class LoggingCategory
    {
        public const int GENERAL = 0;
    }
}
