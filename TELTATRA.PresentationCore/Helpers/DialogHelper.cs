using System;
using System.Threading.Tasks;
using System.Windows;
using TELTATRA.PresentationCore.Enumerations;
using TELTATRA.PresentationCore.Resources;

namespace TELTATRA.PresentationCore.Helpers
{
    /// <summary>
    /// Shows messages and questions to the user in modal dialogs.
    /// </summary>
    public static class DialogHelper
    {
        public static void DisplayDialog(string title, string message) => DisplayDialog(title, message, DialogStyle.Ok);

        /// <summary>
        /// Shows the message until the user closes it; then the closed handler, when given, runs.
        /// </summary>
        public static void DisplayDialog(string title, string message, DialogStyle style, EventHandler closed = null)
        {
            MessageBox.Show(message ?? string.Empty, title ?? StringResources.Label_TELTATRA, MessageBoxButton.OK, GetImage(style));
            closed?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Asks a Yes/No question; true when the user answers Yes.
        /// </summary>
        public static Task<bool> PromptUserAsync(string message)
        {
            var answer = MessageBox.Show(message ?? string.Empty, StringResources.Label_TELTATRA, MessageBoxButton.YesNo, MessageBoxImage.Question);
            return Task.FromResult(answer == MessageBoxResult.Yes);
        }

        private static MessageBoxImage GetImage(DialogStyle style)
        {
            switch (style)
            {
                case DialogStyle.Error:
                case DialogStyle.CLOSE:
                    return MessageBoxImage.Error;
                case DialogStyle.Yes:
                    return MessageBoxImage.Warning;
                default:
                    return MessageBoxImage.Information;
            }
        }
    }
}
