namespace TELTATRA.PresentationCore.Controls
{
    /// <summary>
    /// Whether a collection editor asks before it deletes an item, and what it asks.
    /// </summary>
    public class DeletePrompt
    {
        public DeletePrompt(bool isPromptShown, string message)
        {
            IsPromptShown = isPromptShown;
            Message = message;
        }

        public bool IsPromptShown { get; }

        public string Message { get; }
    }
}
