/*
 * Moves import items between an available grid and a selected-alarms grid, working through the
 * ImportViewModel found in the DataContext. Each move button gathers either every item or only the
 * highlighted rows of one grid and passes them to a shared helper. The helper updates both
 * view-model collections, re-evaluates whether import is allowed and rebinds both grids. Grid
 * events keep the move-right state and the move-all-left button in step with the lists.
 */
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TELTATRA.Dispatcher.Business.Label;
using TELTATRA.Dispatcher.Business.NotificationPolicy;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.UI.WPF.Helpers;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Import
{
    public partial class SelectAlarmsCsv : UserControl
    {
        public SelectAlarmsCsv()
        {
            InitializeComponent();
            // Handlers are attached after InitializeComponent because the named grids exist only
            // once it has run.
            UnselectedItemsGridView.Items.CollectionChanged += UnselectedItemsOnCollectionChanged;
            UnselectedItemsGridView.SelectionChanged += UnselectedItemsGridView_SelectionChanged;
            SelectedAlarmsGridView.Items.CollectionChanged += SelectedAlarmsOnCollectionChanged;
        }

        private void MoveAllRight(object sender, RoutedEventArgs e)
        {
            // Copied into a list first, so the removal below does not change the sequence being
            // enumerated.
            var moveItems = UnselectedItemsGridView.Items.Cast<IImportItemView>().ToList();
            MoveItemsRight(moveItems);
        }

        private void MoveSelectedRight(object sender, RoutedEventArgs e)
        {
            var moveItems = UnselectedItemsGridView.SelectedItems.Cast<IImportItemView>().ToList();
            MoveItemsRight(moveItems);
        }

        private void MoveItemsRight(List<IImportItemView> moveItems)
        {
            // With any other DataContext, nothing moves and the grids are left as they are.
            if (DataContext is ImportViewModel vm)
            {
                vm.AvailableItems.RemoveRange(moveItems);
                // The right side receives new alarm objects built from each item, not the items
                // themselves.
                vm.SelectedAlarms.AddRange(moveItems.Select(a => vm.CreateAlarmForServerImport(a)));
                vm.EvaluateCanImport();
                vm.ResetAlarmConfigurationUi();
                // Rebinding makes both grids show the changed collections.
                UnselectedItemsGridView.Rebind();
                SelectedAlarmsGridView.Rebind();
            }
        }

        private void MoveAllLeft(object sender, RoutedEventArgs e)
        {
            var moveItems = SelectedAlarmsGridView.Items.Cast<IImportItemView>().ToList();
            MoveItemsLeft(moveItems);
        }

        private void MoveSelectedLeft(object sender, RoutedEventArgs e)
        {
            var moveItems = SelectedAlarmsGridView.SelectedItems.Cast<IImportItemView>().ToList();
            MoveItemsLeft(moveItems);
        }

        private void MoveItemsLeft(List<IImportItemView> moveItems)
        {
            if (DataContext is ImportViewModel vm)
            {
                // Every item on the right must be an AlarmImport, or the cast fails when the
                // removal enumerates it.
                vm.SelectedAlarms.RemoveRange(moveItems.Cast<AlarmImport>());
                // The alarm objects themselves return to the available list, and unlike moving
                // right, the alarm configuration UI is not reset.
                vm.AvailableItems.AddRange(moveItems);
                vm.EvaluateCanImport();
                UnselectedItemsGridView.Rebind();
                SelectedAlarmsGridView.Rebind();
            }
        }

        private void UnselectedItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (DataContext is ImportViewModel vm)
            {
                // Both a change in item count and a change in selection can change whether a move
                // right is possible.
                vm.NotifyCanMoveRightChanged();
            }
        }

        private void UnselectedItemsGridView_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (DataContext is ImportViewModel vm)
            {
                vm.NotifyCanMoveRightChanged();
            }
        }

        private void SelectedAlarmsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The button is enabled only while the grid holds at least one item, for example
            // disabled again after a move-all-left empties it.
            if (sender is DataItemCollection coll && coll.Count > 0)
            {
                MoveAllLeftButton.IsEnabled = true;
            }
            else
            {
                MoveAllLeftButton.IsEnabled = false;
            }
        }
    }
}
