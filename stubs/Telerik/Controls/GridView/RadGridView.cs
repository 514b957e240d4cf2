// Stands in for Telerik's RadGridView (Telerik.Windows.Controls.GridView): a plain DataGrid with Telerik's columns,
// sort descriptors, row events and text search.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    [ContentProperty(nameof(Columns))]
    public class RadGridView : DataGrid
    {
        public static readonly DependencyProperty ShowSearchPanelProperty =
            DependencyProperty.Register(nameof(ShowSearchPanel), typeof(bool), typeof(RadGridView));

        public RadGridView()
        {
            Items = new DataItemCollection(base.Items);
            // A row's details are shown by its toggle (or the code), not by selecting the row.
            RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
            // Rows are added by the screens' commands; the grid shows no row of its own for a new item.
            CanUserAddRows = false;
            // The Telerik columns are the DataGrid's columns, in the same order.
            Columns.CollectionChanged += (sender, args) =>
            {
                base.Columns.Clear();
                foreach (GridViewColumn column in Columns)
                {
                    base.Columns.Add(column);
                }
            };
            SortDescriptors.CollectionChanged += (sender, args) =>
            {
                base.Items.SortDescriptions.Clear();
                foreach (ColumnSortDescriptor descriptor in SortDescriptors)
                {
                    descriptor.Column.SortDirection = descriptor.SortDirection;
                    base.Items.SortDescriptions.Add(new SortDescription(descriptor.Column.SortMemberPath, descriptor.SortDirection));
                }
            };
            CommandBindings.Add(new CommandBinding(RadGridViewCommands.SearchByText, (sender, args) => Search(args.Parameter as string)));
            RowDetailsVisibilityChanged += (sender, args) =>
                RowDetailsVisibilityChanging?.Invoke(this, new RowDetailsVisibilityChangingEventArgs(args.Row as GridViewRow, args.Row.DetailsVisibility));
        }

        public new GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

        /// <summary>
        /// The items shown, after sorting and searching.
        /// </summary>
        public new DataItemCollection Items { get; }

        public ObservableCollection<ColumnSortDescriptor> SortDescriptors { get; } = new ObservableCollection<ColumnSortDescriptor>();

        public bool ShowSearchPanel
        {
            get => (bool)GetValue(ShowSearchPanelProperty);
            set => SetValue(ShowSearchPanelProperty, value);
        }

        public bool IsFilteringAllowed { get; set; }

        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public event EventHandler<RowLoadedEventArgs> RowLoaded;

        public event EventHandler<RowDetailsVisibilityChangingEventArgs> RowDetailsVisibilityChanging;

        public event EventHandler<GridViewSearchedEventArgs> Searched;

        /// <summary>
        /// The row that shows the item, or null when it has none (not realized).
        /// </summary>
        public GridViewRow GetRowForItem(object item)
        {
            return ItemContainerGenerator.ContainerFromItem(item) as GridViewRow;
        }

        /// <summary>
        /// Reads the items source again.
        /// </summary>
        public void Rebind()
        {
            base.Items.Refresh();
        }

        /// <summary>
        /// With ShowSearchPanel, puts a search box above the grid: typing searches the grid for the text.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (ShowSearchPanel && VisualChildrenCount > 0 && GetVisualChild(0) is Border border && border.Child is UIElement grid)
            {
                var searchBox = new TextBox();
                searchBox.TextChanged += (sender, args) => Search(searchBox.Text);
                DockPanel.SetDock(searchBox, Dock.Top);
                border.Child = null;
                border.Child = new DockPanel { Children = { searchBox, grid } };
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewRow();
        }

        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            base.OnLoadingRow(e);
            RowLoaded?.Invoke(this, new RowLoadedEventArgs(e.Row as GridViewRow));
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, new SelectionChangeEventArgs());
        }

        /// <summary>
        /// Shows only the items one of whose data columns holds the text (ignoring case); an empty text shows all.
        /// </summary>
        private void Search(string text)
        {
            base.Items.Filter = string.IsNullOrEmpty(text)
                ? null
                : new Predicate<object>(item => Columns.OfType<GridViewDataColumn>().Any(column =>
                    ValueOf(item, column.DataMemberBinding?.Path?.Path)?.ToString().IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
            Searched?.Invoke(this, new GridViewSearchedEventArgs(text));
        }

        /// <summary>
        /// The value at the dotted property path of the item, or null.
        /// </summary>
        private static object ValueOf(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            foreach (string name in path.Split('.'))
            {
                item = item?.GetType().GetProperty(name)?.GetValue(item);
            }

            return item;
        }
    }
}
