namespace TELTATRA.PresentationCore.Enumerations
{
    /// <summary>
    /// The kind of a message dialog, which sets its icon.
    /// </summary>
    public enum DialogStyle
    {
        /// <summary>An information.</summary>
        Ok,

        /// <summary>An error.</summary>
        Error,

        /// <summary>A warning the user acknowledges.</summary>
        Yes,

        /// <summary>A failure after which the work is left.</summary>
        CLOSE
    }
}
