// Stands in for Telerik's GridViewCell (Telerik.Windows.Controls.GridView): a cell of a grid column, holding the
// element its column made.
using System.Windows.Controls;

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewCell : ContentControl
    {
        public GridViewColumn Column { get; set; }
    }
}
