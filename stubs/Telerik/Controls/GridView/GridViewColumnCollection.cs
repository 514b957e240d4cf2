// Stands in for Telerik's GridViewColumnCollection (Telerik.Windows.Controls): a grid's columns, found by the path
// of their DataMemberBinding.
using System.Collections.ObjectModel;
using System.Linq;

namespace Telerik.Windows.Controls
{
    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        /// <summary>
        /// The column whose DataMemberBinding path is the name, or null.
        /// </summary>
        public GridViewColumn this[string name] => this.FirstOrDefault(column => (column as GridViewDataColumn)?.DataMemberBinding?.Path?.Path == name);
    }
}
