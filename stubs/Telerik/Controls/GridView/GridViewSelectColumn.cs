// Stands in for Telerik's GridViewSelectColumn (Telerik.Windows.Controls.GridView): a check box per row that selects
// the row.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public class GridViewSelectColumn : GridViewColumn
    {
        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            var checkBox = new CheckBox { HorizontalAlignment = HorizontalAlignment.Center };
            // Selection works only through a WPF DataGridRow ancestor, not through a RadGridView
            // row as in Telerik.
            checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(DataGridRow.IsSelected))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1),
                Mode = BindingMode.TwoWay
            });
            return checkBox;
        }
    }
}
