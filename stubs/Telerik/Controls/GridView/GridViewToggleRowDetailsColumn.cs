// Stands in for Telerik's GridViewToggleRowDetailsColumn (Telerik.Windows.Controls.GridView): a toggle button per row
// that shows or hides the row's details.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public class GridViewToggleRowDetailsColumn : GridViewColumn
    {
        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            var toggle = new ToggleButton { Content = "+" };
            // Looks for a WPF DataGridRow ancestor, so outside a DataGrid the toggle does nothing,
            // whereas Telerik's column drives RadGridView row details.
            toggle.Loaded += (sender, args) => toggle.IsChecked = DataGridRow.GetRowContainingElement(toggle)?.DetailsVisibility == Visibility.Visible;
            toggle.Click += (sender, args) =>
            {
                DataGridRow row = DataGridRow.GetRowContainingElement(toggle);
                if (row != null)
                {
                    row.DetailsVisibility = toggle.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                }
            };
            return toggle;
        }
    }
}
