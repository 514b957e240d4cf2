using System.Windows;
using TELTATRA.PresentationCore.Controls;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Sections
{
    /// <summary>
    /// The watchdogs of the source (SourceEditVm.Watchdogs): add, edit, label and delete them.
    /// </summary>
    public partial class WatchdogEditSection : NavigationControlBase
    {
        public WatchdogEditSection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Removes the watchdog's view model; the source view model then removes it from the source.
        /// </summary>
        private void DeleteWatchdog(object sender, RoutedEventArgs e)
        {
            if (DataContext is SourceEditVm viewModel && (sender as FrameworkElement)?.DataContext is WatchdogEditVM watchdog)
            {
                viewModel.Watchdogs.Remove(watchdog);
            }
        }
    }
}
