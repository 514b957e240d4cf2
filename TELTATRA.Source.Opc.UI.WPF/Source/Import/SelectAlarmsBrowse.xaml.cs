/*
 * Moves entries between two Telerik grids, an unselected list and a list of selected alarms, by
 * editing the collections of the ImportViewModel held in DataContext and then rebinding both
 * grids. Moving right passes each item through CreateAlarmForServerImport, and the results go into
 * SelectedAlarms. Moving left returns the selected entries to AvailableItems. Changes to the
 * unselected grid's items or selection ask the view model to refresh its move-right state. The
 * move-all-left button is switched directly from the selected grid's item count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using TELTATRA.Source.Opc.Business.Items;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Import
{
    public partial class SelectAlarmsBrowse : UserControl
    {
        #region Constructor

        public SelectAlarmsBrowse()
        {
            InitializeComponent();

            // Both the item changes and the selection changes of the unselected grid are hooked,
            // so the view model hears of either.
            UnselectedItemsGridView.Items.CollectionChanged += UnselectedItemsOnCollectionChanged;
            UnselectedItemsGridView.SelectionChanged += UnselectedItemsGridView_SelectionChanged;
            SelectedAlarmsGridView.Items.CollectionChanged += SelectedAlarmsOnCollectionChanged;
        }

        #endregion

        #region Methods - Private - Event Handler

        private void MoveAllRight(object sender, RoutedEventArgs e)
        {
            // Copying to a list fixes the set being moved before AvailableItems and the grids
            // change during the move.
            MoveItemsRight(UnselectedItemsGridView.Items.Cast<IImportItemView>().ToList());
        }

        private void MoveSelectedRight(object sender, RoutedEventArgs e)
        {
            MoveItemsRight(UnselectedItemsGridView.SelectedItems.Cast<IImportItemView>().ToList());
        }

        

        /// <summary>
        /// Does nothing unless DataContext is an ImportViewModel. SelectedAlarms receives what
        /// CreateAlarmForServerImport returns for each item, not the items themselves.
        /// </summary>
        private void MoveItemsRight(List<IImportItemView> moveItems)
        {
            if (this.DataContext is ImportViewModel vm)
            {
                vm.AvailableItems.RemoveRange(moveItems);
                vm.SelectedAlarms.AddRange(moveItems.Select(a => vm.CreateAlarmForServerImport(a)));
                vm.EvaluateCanImport();
                // Only the move right resets the alarm configuration UI; the move left does not.
                vm.ResetAlarmConfigurationUi();
                UnselectedItemsGridView.Rebind();
                SelectedAlarmsGridView.Rebind();
            }
        }

        private void MoveAllLeft(object sender, RoutedEventArgs e)
        {
            // A snapshot is taken here as well, so the removals do not alter the list being moved.
            MoveItemsLeft(SelectedAlarmsGridView.Items.Cast<IImportItemView>().ToList());
        }

        private void MoveSelectedLeft(object sender, RoutedEventArgs e)
        {
            MoveItemsLeft(SelectedAlarmsGridView.SelectedItems.Cast<IImportItemView>().ToList());
        }

        private void MoveItemsLeft(List<IImportItemView> moveItems)
        {
            if (this.DataContext is ImportViewModel vm)
            {
                // The entries are cast to AlarmImport for the removal. The same objects are then
                // added back to AvailableItems.
                vm.SelectedAlarms.RemoveRange(moveItems.Cast<AlarmImport>());
                vm.AvailableItems.AddRange(moveItems);
                vm.EvaluateCanImport();
                UnselectedItemsGridView.Rebind();
                SelectedAlarmsGridView.Rebind();
            }
        }

        private void UnselectedItemsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (this.DataContext is ImportViewModel vm)
            {
                vm.NotifyCanMoveRightChanged();
            }
        }

        private void UnselectedItemsGridView_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (this.DataContext is ImportViewModel vm)
            {
                vm.NotifyCanMoveRightChanged();
            }
        }

        /// <summary>
        /// Enables MoveAllLeftButton only while the selected grid holds at least one item. When the
        /// last alarm moves left, Count drops to 0 and the button is disabled. A sender that is not
        /// a DataItemCollection also disables it.
        /// </summary>
        private void SelectedAlarmsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (sender is DataItemCollection items)
            {
                if (items.Count > 0)
                {
                    MoveAllLeftButton.IsEnabled = true;
                }
                else
                {
                    MoveAllLeftButton.IsEnabled = false;
                }
            }
            else
            {
                MoveAllLeftButton.IsEnabled = false;
            }
        }
        #endregion

    }

}
