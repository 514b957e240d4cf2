using System.Windows;
using TELTATRA.PresentationCore.Controls;

namespace TELTATRA.PresentationCore
{
    /// <summary>
    /// Shows a screen's content in a modal dialog.
    /// </summary>
    public static class Navigation
    {
        /// <summary>
        /// Shows the content under the title until it is closed; true when the content closed it
        /// with the result true (a ChildDialog's OK).
        /// </summary>
        public static bool ShowDialog(string title, FrameworkElement content) => ShowDialog(title, content, true, true, true);

        /// <summary>
        /// As above; isRestricted keeps the dialog in front of the main window, canClose lets the
        /// user close it with its close button, canResize lets the user resize it.
        /// </summary>
        public static bool ShowDialog(string title, FrameworkElement content, bool isRestricted, bool canClose, bool canResize)
        {
            var dialog = new EditorDialog
            {
                Header = title,
                Content = content,
                IsRestricted = isRestricted,
                CanClose = canClose,
                ResizeMode = canResize ? ResizeMode.CanResize : ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight
            };
            return dialog.ShowDialog() == true;
        }
    }
}
