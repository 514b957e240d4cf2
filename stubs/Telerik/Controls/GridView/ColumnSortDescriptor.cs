// Stands in for Telerik's ColumnSortDescriptor (Telerik.Windows.Controls.GridView): sorts a grid by a column.
using System.ComponentModel;

namespace Telerik.Windows.Controls
{
    public class ColumnSortDescriptor
    {
        public GridViewColumn Column { get; set; }

        public ListSortDirection SortDirection { get; set; }
    }
}
