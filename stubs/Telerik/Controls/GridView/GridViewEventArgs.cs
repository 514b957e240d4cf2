// Stands in for the event arguments of Telerik's RadGridView (Telerik.Windows.Controls.GridView).
using System;
using System.Windows;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The grid's selection changed.
    /// </summary>
    public class SelectionChangeEventArgs : EventArgs
    {
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// A row was made for an item.
    /// </summary>
    public class RowLoadedEventArgs : EventArgs
    {
        public RowLoadedEventArgs(GridViewRow row)
        {
            Row = row;
        }

        public GridViewRow Row { get; }
    }

    /// <summary>
    /// A row's details are shown or hidden.
    /// </summary>
    public class RowDetailsVisibilityChangingEventArgs : EventArgs
    {
        public RowDetailsVisibilityChangingEventArgs(GridViewRow row, Visibility? newVisibility)
        {
            Row = row;
            NewVisibility = newVisibility;
        }

        public GridViewRow Row { get; }

        public Visibility? NewVisibility { get; }
    }

    /// <summary>
    /// The grid was searched for a text.
    /// </summary>
    public class GridViewSearchedEventArgs : EventArgs
    {
        public GridViewSearchedEventArgs(string searchText)
        {
            SearchText = searchText;
        }

        public string SearchText { get; }
    }
}
