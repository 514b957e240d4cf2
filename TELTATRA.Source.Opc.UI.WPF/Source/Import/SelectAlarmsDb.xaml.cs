/*
 * Moves AlarmImport entries between an unselected grid and a selected-alarms grid by editing
 * AvailableItems and SelectedAlarms on the ImportViewModel in DataContext. Each move rebinds both
 * grids, then re-evaluates whether import is allowed. Entries move unchanged in both directions.
 * Two collection-changed handlers keep each move-all button enabled only while its source grid
 * holds items.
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
    public partial class SelectAlarmsDb : UserControl
    {
        #region Constructor

        public SelectAlarmsDb()
        {
            InitializeComponent();

            UnselectedItemsGridView.Items.CollectionChanged += UnselectedItemsOnCollectionChanged;
            SelectedAlarmsGridView.Items.CollectionChanged += SelectedAlarmsOnCollectionChanged;
        }

        #endregion

        #region Methods - Private - Event Handler

        private void MoveAllRight(object sender, RoutedEventArgs e)
        {
            // The grid contents are copied to a list, so the set being moved stays fixed while the
            // collections are edited.
            MoveItemsRight(UnselectedItemsGridView.Items.Cast<AlarmImport>().ToList());
        }

        private void MoveSelectedRight(object sender, RoutedEventArgs e)
        {
            MoveItemsRight(UnselectedItemsGridView.SelectedItems.Cast<AlarmImport>().ToList());
        }

        /// <summary>
        /// Does nothing when DataContext is not an ImportViewModel. The same AlarmImport objects
        /// are removed from one collection and added to the other.
        /// </summary>
        private void MoveItemsRight(List<AlarmImport> moveItems)
        {
            if (this.DataContext is ImportViewModel viewModel)
            {
                viewModel.AvailableItems.RemoveRange(moveItems);
                viewModel.SelectedAlarms.AddRange(moveItems);

                // The grids are rebound to show the edited collections before the import check
                // runs.
                UnselectedItemsGridView.Rebind();
                SelectedAlarmsGridView.Rebind();
                viewModel.EvaluateCanImport();
            }
        }

        private void MoveAllLeft(object sender, RoutedEventArgs e)
        {
            MoveItemsLeft(SelectedAlarmsGridView.Items.Cast<AlarmImport>().ToList());
        }

        private void MoveSelectedLeft(object sender, RoutedEventArgs e)
        {
            MoveItemsLeft(SelectedAlarmsGridView.SelectedItems.Cast<AlarmImport>().ToList());
        }

        /// <summary>
        /// Mirrors MoveItemsRight with the two collections swapped.
        /// </summary>
        private void MoveItemsLeft(List<AlarmImport> moveItems)
        {
            if (this.DataContext is ImportViewModel viewModel)
            {
                viewModel.SelectedAlarms.RemoveRange(moveItems);
                viewModel.AvailableItems.AddRange(moveItems);

                UnselectedItemsGridView.Rebind();
                SelectedAlarmsGridView.Rebind();
                viewModel.EvaluateCanImport();
            }
        }

        /// <summary>
        /// MoveAllRightButton is enabled only while the unselected grid has one or more items.
        /// Moving every entry right leaves Count at 0, which disables the button. A sender of any
        /// other type disables it too.
        /// </summary>
        private void UnselectedItemsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (sender is DataItemCollection items)
            {
                if (items.Count > 0)
                {
                    MoveAllRightButton.IsEnabled = true;
                }
                else
                {
                    MoveAllRightButton.IsEnabled = false;
                }
            }
            else
            {
                MoveAllRightButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Applies the same count rule to MoveAllLeftButton and the selected grid.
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
