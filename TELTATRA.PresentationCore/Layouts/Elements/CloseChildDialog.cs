using System.Windows;
using System.Windows.Controls;
using TELTATRA.PresentationCore.Resources;

namespace TELTATRA.PresentationCore.Layouts.Elements
{
    /// <summary>
    /// Content of a modal dialog above a Close button, which closes the dialog.
    /// </summary>
    public class CloseChildDialog : UserControl
    {
        public CloseChildDialog(FrameworkElement content)
        {
            var close = new Button { Content = StringResources.Command_Close, MinWidth = 75, Margin = new Thickness(0, 8, 0, 0), IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right };
            Content = ChildDialog.Layout(content, close);
        }
    }
}
