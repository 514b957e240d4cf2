/*
 * Code-behind for the first import step, which passes user input to the ImportViewModel in
 * DataContext. The browse buttons open a file dialog filtered to CSV or Excel and store the chosen
 * path in the matching view-model property. The password is copied on each change because
 * PasswordBox.Password is not a dependency property and cannot be bound. The connect button asks
 * the view model to fetch the database names. Every handler does nothing while DataContext is not
 * an ImportViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Import
{
    /// <summary>
    /// The first step: where the items come from (the server, a CSV or Excel file, or a classic
    /// OPC DA database) and the file or database to read.
    /// </summary>
    public partial class Step01SelectImport : UserControl
    {
        public Step01SelectImport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Is evaluated on each access and is null whenever DataContext is missing or of another
        /// type.
        /// </summary>
        private ImportViewModel ViewModel => DataContext as ImportViewModel;

        private void BrowseCsvFile(object sender, RoutedEventArgs e)
        {
            var path = BrowseFile("CSV files (.csv)|*.csv");
            if (path != null && ViewModel != null)
            {
                ViewModel.CsvFilePath = path;
            }
        }

        private void BrowseExcelFile(object sender, RoutedEventArgs e)
        {
            var path = BrowseFile("Excel Worksheets (.xlsx)|*.xlsx");
            if (path != null && ViewModel != null)
            {
                ViewModel.ExcelFilePath = path;
            }
        }

        private static string BrowseFile(string filter)
        {
            var dialog = new OpenFileDialog { Filter = filter };
            // ShowDialog returns a nullable bool. Cancelling or closing the dialog gives false or
            // null, so null is returned and the caller keeps the previous path.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.Password = DbPassword.Password;
            }
        }

        /// <summary>
        /// Because this handler is async void, an exception from FetchDatabaseNames is not caught
        /// here and is rethrown on the UI dispatcher.
        /// </summary>
        private async void ConnectDatabase(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                await ViewModel.FetchDatabaseNames();
            }
        }
    }
}
