// Stands in for Telerik's GridViewRow (Telerik.Windows.Controls.GridView): a DataGrid row and its cells.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewRow : DataGridRow
    {
        /// <summary>
        /// The row's realized cells, left to right.
        /// </summary>
        public IList<GridViewCell> Cells => this.ChildrenOfType<GridViewCell>().ToList();
    }
}
