using System.Windows;
using System.Windows.Controls;
using TELTATRA.Source.Opc.UI.WPF.Helpers;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Controls.Items
{
    /// <summary>
    /// The items of the source's server, browsed once per server: the user picks one in ItemList.
    /// </summary>
    public partial class BrowseListView : UserControl
    {
        private readonly SourceEditVm _viewModel;

        public BrowseListView(SourceEditVm viewModel)
        {
            _viewModel = viewModel;
            InitializeComponent();
            ItemList.ItemsSource = SharedItemsProvider.BrowseItems;
            Loaded += HandleLoaded;
        }

        /// <summary>
        /// Browses the server when the list is empty or holds another server's items.
        /// </summary>
        private async void HandleLoaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel?.Model == null)
            {
                return;
            }

            BrowseBusyIndicator.IsBusy = true;
            var result = await SharedItemsProvider.RefreshBrowseItemsIfEmptyOrDifferentSource(_viewModel.GetConnectionDto());
            BrowseBusyIndicator.IsBusy = false;
            BrowseError.Text = result.Succeeded ? string.Empty : result.Error;
        }
    }
}
