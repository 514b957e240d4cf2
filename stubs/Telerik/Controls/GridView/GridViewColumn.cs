// Stands in for Telerik's GridViewColumn (Telerik.Windows.Controls.GridView): a DataGrid column whose cells are
// GridViewCells holding the element CreateCellElement makes.
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public class GridViewColumn : DataGridColumn
    {
        /// <summary>
        /// Whether the column is shown.
        /// </summary>
        public bool IsVisible
        {
            get => Visibility == Visibility.Visible;
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The element shown in the column's cell for the data item.
        /// </summary>
        public virtual FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            return null;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var gridViewCell = new GridViewCell { Column = this };
            gridViewCell.Content = CreateCellElement(gridViewCell, dataItem);
            return gridViewCell;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }
    }
}
