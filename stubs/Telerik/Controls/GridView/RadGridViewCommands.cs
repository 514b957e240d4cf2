// Stands in for Telerik's RadGridViewCommands (Telerik.Windows.Controls): the grid's commands.
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    public static class RadGridViewCommands
    {
        /// <summary>
        /// Searches the grid for the text given as the command's parameter (RadGridView.Search).
        /// </summary>
        public static ICommand SearchByText { get; } = new RoutedUICommand("Search", nameof(SearchByText), typeof(RadGridViewCommands));
    }
}
