/*
 * Code-behind for the grid of OPC items being edited. It sorts the grid by name, lazily loads
 * alarm details when a row's details panel opens, and expands and focuses a newly added item's row
 * once the grid creates it. A browse dialog fills the clicked row's item id and, if empty, its
 * name. Search results drive the view model's filtered count. _lastSearchText links the Searched
 * handler to the alarm-details checkbox, which replays the last search after loading.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using TELTATRA.Source.Opc.Business.OpcItemBrowse;
using TELTATRA.Source.Opc.UI.WPF.Resources;
using System;
using System.Collections.Specialized;
using System.Windows.Input;
using TELTATRA.PresentationCore.Controls;
using TELTATRA.PresentationCore.Layouts.Elements;
using TELTATRA.Source.Opc.UI.WPF.Source.Controls.Items;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Sections
{
    public partial class ItemEditSection
    {
        public ItemEditSection()
        {
            InitializeComponent();
            ItemGridView.DataContextChanged += ItemGridView_DataContextChanged;
        }

        //------------------------------------------------------------------------------------

        void ItemGridView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Adds an ascending sort on the "Model.Name" column each time the grid's DataContext
            // changes.
            ColumnSortDescriptor sd = new ColumnSortDescriptor
            {
                Column = ItemGridView.Columns["Model.Name"],
                SortDirection = System.ComponentModel.ListSortDirection.Ascending
            };
            ItemGridView.SortDescriptors.Add(sd);
        }

        //------------------------------------------------------------------------------------

        void HandleAutoExpandNewItems(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Moves the CollectionChanged subscription from the old view model to the new one, so
            // only the current items collection can trigger auto-expansion.
            if (e.OldValue is SourceEditVm oldVm)
            {
                oldVm.Items.CollectionChanged -= AutoExpandForNewItems;
            }

            if (e.NewValue is SourceEditVm newVM)
            {
                newVM.Items.CollectionChanged += AutoExpandForNewItems;
            }
        }
        //------------------------------------------------------------------------------------

        void AutoExpandForNewItems(object sender, NotifyCollectionChangedEventArgs e)
        {
            ExpandNewRow(e);
        }

        //------------------------------------------------------------------------------------

        private void ExpandNewRow(NotifyCollectionChangedEventArgs e)
        {
            // Resets and removals carry no new items and are ignored.
            if (e.NewItems == null || e.NewItems.Count == 0)
                return;

            // Only the first added item whose model is marked new is expanded.
            var newItem = e.NewItems.OfType<ItemEditViewModel>().FirstOrDefault(item => item.Model.IsNew);

            if (newItem == null)
                return;

            CollapseRows();

            // Declared as null first so the lambda can refer to itself and unsubscribe.
            EventHandler<RowLoadedEventArgs> handleNewRowLoaded = null;
            // The row may not exist yet when the collection raises the change, so expansion waits
            // until the grid loads a row bound to the new item. The handler then removes itself,
            // so it runs once.
            handleNewRowLoaded = (o, args) =>
            {
                if (newItem != args.Row.DataContext)
                    return;

                ItemGridView.RowLoaded -= handleNewRowLoaded;
                ExpandRow(newItem);
            };

            ItemGridView.RowLoaded += handleNewRowLoaded;
        }

        //--------------------------------------------------------------------------------------------------

        void CollapseRows()
        {
            // The query result is copied to a list before the loop, so visibilities are not
            // changed while the visual tree is still being enumerated.
            foreach (GridViewRow rowItem in ItemGridView.ChildrenOfType<GridViewRow>().Where(item => item.DetailsVisibility == Visibility.Visible).ToList())
            {
                rowItem.DetailsVisibility = Visibility.Collapsed;
            }
        }

        //--------------------------------------------------------------------------------------------------

        void ExpandRow(object dataItem)
        {
            // Returns quietly when the grid has no row for the item.
            GridViewRow row = ItemGridView.GetRowForItem(dataItem);
            if (row == null)
                return;

            row.DetailsVisibility = Visibility.Visible;

            if (row.Cells == null || row.Cells.Count == 0)
                return;

            // Focuses the cell in the column whose header equals the shared Name label, if that
            // cell holds a watermark text box. The static Equals copes with a null header.
            if(row.Cells.FirstOrDefault(x => Equals(PresentationCore.Resources.StringResources.Label_Name, x.Column?.Header))?.Content is RadWatermarkTextBox cell)
                cell.Focus();
        }

        //------------------------------------------------------------------------------------

        private async void ItemGridView_RowDetailsVisibilityChanging(object sender, RowDetailsVisibilityChangingEventArgs e)
        {
            if (e.Row == null)
                return;

            // Alarm details load only when a row opens, and only once per model, as tracked by
            // AreAlarmDetailsLoaded.
            if (e.NewVisibility != null && e.NewVisibility.Value == Visibility.Visible)
            {
                ItemEditViewModel vm = e.Row?.DataContext as ItemEditViewModel;
                if (vm != null)
                {
                    SourceEditVm sourceVm = DataContext as SourceEditVm;

                    if (sourceVm != null && !vm.Model.AreAlarmDetailsLoaded)
                    {
                        // Because the handler is async void, the details panel opens before this
                        // load finishes.
                        await sourceVm.LoadAlarmDetails(vm);
                    }
                }
            }
        }

        //------------------------------------------------------------------------------------

        private void BrowseItemsButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as SourceEditVm;

            if (viewModel?.Model == null)
                return;

            // The clicked button's DataContext is the row's item view model. It can be null, and
            // then the dialog still opens but nothing is written back.
            var itemVM = (e.Source as RadPathButton)?.DataContext as ItemEditViewModel;
            var browseListView = new BrowseListView(viewModel);

            EditorDialog window = new EditorDialog { CanClose = true, IsRestricted = true, Header = OpcStringResources.Label_AvailableItems, Content = new ChildDialog(browseListView), Height = 700, Width = 800 };

            // The handler is attached before the modal dialog is shown, so it is in place when the
            // dialog closes. Only an OK result with a non-blank selected id changes the model.
            window.Closed += (o, args) =>
            {
                if (args.DialogResult == true)
                {
                    if (itemVM?.Model != null)
                    {
                        string itemId = (browseListView.ItemList.SelectedItem as BrowseItemView)?.ItemId;

                        if (!string.IsNullOrWhiteSpace(itemId))
                        {
                            itemVM.Model.ItemId = itemId;

                            // The name is filled only when blank: selecting id "A.B" for an
                            // unnamed item sets both ItemId and Name to "A.B". An existing name is
                            // kept.
                            if (string.IsNullOrWhiteSpace(itemVM.Model.Name))
                            {
                                itemVM.Model.Name = itemId;
                            }
                        } 
                    }
                }
            };

            window.ShowDialog();
        }

        //--------------------------------------------------------------------------------------------------

        private async void SearchAlarmDetailsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is SourceEditVm vm && sender is CheckBox cb)
            {
                // Nothing happens when the box is unchecked. Already loaded details stay in place.
                if (cb.IsChecked.HasValue && cb.IsChecked.Value)
                {
                    await vm.LoadAlarmDetailsForSearch();

                    // this is a work around to get the grid to actually refresh the search after new column additions
                    // the refresh is based on searching for something that has a name in the newly added column
                    // to get it visible we search for empty, then re-run the search
                    if (!string.IsNullOrEmpty(_lastSearchText))
                    {
                        var oldCommand = RadGridViewCommands.SearchByText as RoutedUICommand;
                        // Running the empty search can raise Searched, which overwrites
                        // _lastSearchText, so the text is copied first.
                        var oldText = _lastSearchText;
                        oldCommand.Execute(string.Empty, ItemGridView);
                        oldCommand.Execute(oldText, ItemGridView);
                    }

                    // Recounted after loading, since the replayed search may have changed which
                    // rows are visible.
                    vm.UpdateItemsSelectionCount();
                }
            }
        }

        //--------------------------------------------------------------------------------------------------
        string _lastSearchText;

        private void ItemGridView_Searched(object sender, GridViewSearchedEventArgs e)
        {
            // Stored for the alarm-details checkbox, which replays it. It stays null until the
            // first search.
            _lastSearchText = e.SearchText;

            if (DataContext is SourceEditVm vm)
            {
                if (!string.IsNullOrEmpty(e.SearchText))        // search value was updated
                {
                    vm.IsFiltered = true;
                    // Items.Count is read after the search, so it is the number of matching rows.
                    // For example, 3 matches give IsFiltered true and FilteredCount 3. An empty
                    // search clears both values.
                    vm.FilteredCount = ItemGridView.Items.Count;
                    vm.UpdateItemsSelectionCount();
                }
                else
                {
                    vm.IsFiltered = false;
                    vm.FilteredCount = 0;
                    vm.UpdateItemsSelectionCount();
                }
            }
        }

    }
}
