/*
 * Lets the user pick a heartbeat item from a browse list in a modal dialog, then writes the chosen
 * item's ID into the view model's HeartbeatItemName.
 */
using System.Windows;
using Telerik.Windows.Controls;
using TELTATRA.PresentationCore.Controls;
using TELTATRA.PresentationCore.Layouts.Elements;
using TELTATRA.Source.Opc.UI.WPF.Resources;
using TELTATRA.Source.Opc.UI.WPF.Source.Controls.Items;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Sections
{
    /// <summary>
    /// Interaction logic for HeartbeatEditSection.xaml
    /// </summary>
    public partial class HeartbeatEditSection : NavigationControlBase
    {
        public HeartbeatEditSection()
        {
            InitializeComponent();
        }

        private void OpenBrowseItemPopup(object sender, RoutedEventArgs e)
        {
            // vm is null when DataContext is not a SourceEditVm, and the Closed handler checks for
            // this before writing.
            var vm = DataContext as SourceEditVm;
            var browseList = new BrowseListView(vm);
            var childDialog = new ChildDialog(browseList);
            var popup = new EditorDialog();

            popup.CanClose = true;
            popup.IsRestricted = true;
            popup.Header = OpcStringResources.Label_AvailableItems;
            popup.Content = childDialog;
            popup.Height = 700;
            popup.Width = 800;

            // The selection is read only after the dialog closes, and only when DialogResult is
            // true.
            popup.Closed += (o, args) =>
            {
                if (args.DialogResult == true && vm?.Model != null)
                {
                    var selectedItem = browseList.ItemList.SelectedItem as Business.OpcItemBrowse.BrowseItemView;
                    // Blank or whitespace IDs are ignored, so the existing heartbeat name is kept.
                    if (selectedItem != null && !string.IsNullOrWhiteSpace(selectedItem.ItemId))
                    {
                        vm.Model.HeartbeatItemName = selectedItem.ItemId;
                    }
                }
            };

            popup.ShowDialog();
        }
    }
}
