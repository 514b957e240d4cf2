using System;
using System.ComponentModel;
using System.Windows;
using Telerik.Windows.Controls;

namespace TELTATRA.PresentationCore.Controls
{
    /// <summary>
    /// The framework's modal dialog window: a header, its content, and on closing the dialog
    /// result that the content set.
    /// </summary>
    public class EditorDialog : RadWindow
    {
        public EditorDialog()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Within the screen's work area, so that a large content scrolls and its buttons stay in reach.
            var area = SystemParameters.WorkArea;
            (MaxWidth, MaxHeight) = (area.Width, area.Height);
            Loaded += (sender, args) =>
            {
                Left = Math.Max(area.Left, Math.Min(Left, area.Right - ActualWidth));
                Top = Math.Max(area.Top, Math.Min(Top, area.Bottom - ActualHeight));
            };
        }

        public new event EventHandler<EditorDialogClosedEventArgs> Closed;

        public object Header
        {
            get => Title;
            set => Title = value?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Whether the user may close the window with its close button; when not, only the content
        /// closes it by setting the dialog result.
        /// </summary>
        public bool CanClose { get; set; } = true;

        /// <summary>
        /// Whether the window belongs to the application's main window, centred on it and kept in
        /// front of it.
        /// </summary>
        public bool IsRestricted { get; set; }

        public new bool? ShowDialog()
        {
            var mainWindow = Application.Current?.MainWindow;
            if (IsRestricted && mainWindow != null && mainWindow != this && mainWindow.IsVisible)
            {
                Owner = mainWindow;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            return base.ShowDialog();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = !CanClose && DialogResult == null;
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Closed?.Invoke(this, new EditorDialogClosedEventArgs(DialogResult));
        }
    }

    /// <summary>
    /// How an <see cref="EditorDialog"/> was closed.
    /// </summary>
    public class EditorDialogClosedEventArgs : EventArgs
    {
        public EditorDialogClosedEventArgs(bool? dialogResult)
        {
            DialogResult = dialogResult;
        }

        public bool? DialogResult { get; }
    }
}
