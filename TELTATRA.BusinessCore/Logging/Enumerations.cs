namespace TELTATRA.BusinessCore.Logging.Enumerations
{
    /// <summary>
    /// The logging enumerations' namespace, which the screens import; the kinds of entries
    /// (LogType) live beside the Logger in TELTATRA.BusinessCore.Helpers.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
