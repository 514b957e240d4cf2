using System.Windows;
using System.Windows.Controls;
using Csla.Xaml;
using TELTATRA.PresentationCore.Controls;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.UI.WPF.Helpers;

namespace TELTATRA.Source.Opc.UI.WPF.Source
{
    /// <summary>
    /// Interaction logic for SourceEditForm.xaml.
    /// </summary>
    public partial class SourceEditForm : NavigationControlBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SourceEditForm"/> class.
        /// </summary>
        public SourceEditForm()
        {
            InitializeComponent();

            DataContextChanged += HandleDataContextChanged;
        }

        /// <summary>
        /// Switches a newly assigned view model to the items view when requested and loads its items.
        /// </summary>
        /// <param name="sender">Object that raised the event.</param>
        /// <param name="e">Events arguments.</param>
        private async void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is SourceEditVm vm)
            {
                // gIsItemsView is a static, one-shot request. It applies to the next SourceEditVm
                // assigned here and is then cleared, so later ones open on source details.
                if (SourceEditVm.gIsItemsView)
                {
                    vm.IsItemsView = SourceEditVm.gIsItemsView;
                    vm.IsSourceDetailsView = !SourceEditVm.gIsItemsView;
                    SourceEditVm.gIsItemsView = false;
                    await vm.LoadItems();
                }
            }
        }
 
        public override async void OnNavigatedTo()
        {
            // Every section handles navigation before the shared items are refreshed.
            SourceForm.OnNavigatedTo();
            HealthAlarmEditSection.OnNavigatedTo();
            WatchdogEditSection.OnNavigatedTo();
            ItemEditSection.OnNavigatedTo();

            await SharedItemsProvider.Refresh();
        }

        private async void OpcItemsButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as SourceEditVm;
            // Items load only once per model. Later clicks just switch the view through the
            // IsItemsView binding.
            if (vm == null ||vm.Model.AreItemsLoaded)
            {
                return;
            }
            await vm.LoadItems();
        }
    }
}
