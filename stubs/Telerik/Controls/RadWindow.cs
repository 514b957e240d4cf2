// Stands in for Telerik's RadWindow (Telerik.Windows.Controls.Navigation): a plain WPF window with the predefined alert.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadWindow : Window
    {
        /// <summary>
        /// Shows a modal message window: the parameters' header as its title (empty without one), their content above an OK button.
        /// </summary>
        public static void Alert(DialogParameters dialogParameters)
        {
            var window = new RadWindow
            {
                Title = dialogParameters.Header?.ToString() ?? string.Empty,
                Owner = dialogParameters.Owner != null ? GetWindow(dialogParameters.Owner) : null,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize
            };
            var ok = new Button { Content = dialogParameters.OkButtonContent ?? "OK", IsDefault = true, IsCancel = true, MinWidth = 75, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (sender, args) => window.Close();
            var content = new ContentControl { Content = dialogParameters.Content, Style = dialogParameters.ContentStyle, Margin = new Thickness(12) };
            var panel = new DockPanel();
            DockPanel.SetDock(ok, Dock.Bottom);
            panel.Children.Add(ok);
            panel.Children.Add(content);
            window.Content = panel;
            window.ShowDialog();
        }

        /// <summary>
        /// The window that holds the element, or null when it is not in a RadWindow.
        /// </summary>
        public static RadWindow GetParentRadWindow(DependencyObject element)
        {
            return GetWindow(element) as RadWindow;
        }
    }
}
