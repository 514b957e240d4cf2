using System.Windows;
using System.Windows.Controls;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Import
{
    /// <summary>
    /// The last step before the import: the items to import, chosen in the view of the import's
    /// kind. Items from the server or a CSV file take the notification policy and labels picked
    /// here; Excel and database rows bring their own.
    /// </summary>
    public partial class Step03SelectAlarms : UserControl
    {
        public Step03SelectAlarms()
        {
            InitializeComponent();
            Loaded += HandleLoaded;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is not ImportViewModel viewModel)
            {
                return;
            }

            AlarmOptions.Visibility = viewModel.ImportType is ImportType.Server or ImportType.Csv ? Visibility.Visible : Visibility.Collapsed;
            RefreshButton.Visibility = viewModel.ImportType == ImportType.Server ? Visibility.Visible : Visibility.Collapsed;
            SelectAlarmsHost.Content = viewModel.ImportType switch
            {
                ImportType.Csv => new SelectAlarmsCsv(),
                ImportType.Excel => new SelectAlarmsExcel(),
                ImportType.Db => new SelectAlarmsDb(),
                _ => new SelectAlarmsBrowse()
            };
        }
    }
}
