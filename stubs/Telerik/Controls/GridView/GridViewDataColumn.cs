// Stands in for Telerik's GridViewDataColumn (Telerik.Windows.Controls.GridView): a column showing the value its
// DataMemberBinding reads from the row's item, or its CellTemplate's content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    public class GridViewDataColumn : GridViewColumn
    {
        private Binding _dataMemberBinding;

        /// <summary>
        /// The binding of the cell's value to the row's item; the grid sorts and searches the column by its path.
        /// </summary>
        public Binding DataMemberBinding
        {
            get => _dataMemberBinding;
            set
            {
                _dataMemberBinding = value;
                SortMemberPath = value?.Path?.Path;
            }
        }

        public DataTemplate CellTemplate { get; set; }

        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            if (CellTemplate != null)
            {
                return CellTemplate.LoadContent() as FrameworkElement;
            }

            var text = new TextBlock();
            if (DataMemberBinding != null)
            {
                text.SetBinding(TextBlock.TextProperty, DataMemberBinding);
            }

            return text;
        }
    }
}
