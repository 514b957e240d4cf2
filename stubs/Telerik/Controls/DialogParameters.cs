// Stands in for Telerik's DialogParameters (Telerik.Windows.Controls.Navigation): what RadWindow.Alert shows.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class DialogParameters
    {
        public object Content { get; set; }

        public object Header { get; set; }

        public object OkButtonContent { get; set; }

        public ContentControl Owner { get; set; }

        public Style ContentStyle { get; set; }
    }
}
