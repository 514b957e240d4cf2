/*
 * Drives a multi-step wizard that fills an OPC source with items, alarms and watchdogs from one of
 * four places: a live server browse, a CSV file, an Excel workbook or a SQL database. The first
 * page's handler, ProcessImportSelection, loads data for the current ImportType and may return an
 * extra error or database-options page as its Result. Excel and database loads fill SelectedAlarms
 * directly. Server and CSV loads fill AvailableItems, which CreateAlarmForServerImport turns into
 * AlarmImport entries. Import converts every SelectedAlarms entry into ItemEdit or WatchdogEdit
 * objects on a worker thread and adds them to the edited source on the UI thread. Bound flags and
 * paths re-run the CanGoNext checks as they change, and parse problems collect in OpcImportIssues.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Interop;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.TreeView;
using Telerik.Windows.Data;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.Extensions;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Dispatcher.Business.Label;
using TELTATRA.Dispatcher.Business.NotificationPolicy;
using TELTATRA.PresentationCore.Controls.Labels;
using TELTATRA.PresentationCore.Enumerations;
using TELTATRA.PresentationCore.Helpers;
using TELTATRA.Source.Opc.Business.AssociationObjects;
using TELTATRA.Source.Opc.Business.Commands;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Business.Label;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.UI.WPF.Source.Controls.Labels;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Import
{
    /// <summary>
    /// This view model is the DataContext of every wizard page it creates, so all pages share one
    /// state. It also acts as the ILabelEditControl for the label picker.
    /// </summary>
    public class ImportViewModel : PropertySetter, Common.IImport, ILabelEditControl
    {
        #region Members

        /// <summary>
        /// Source being edited. Its Items and Watchdogs are checked for duplicate ids while
        /// loading, and they receive the imported objects in AddObjectsToParent.
        /// </summary>
        private readonly SourceEdit _opcSource;
        /// <summary>
        /// Connection used to browse the server. It also decides DA versus UA through IsDaServer.
        /// </summary>
        private readonly ConnectionDto _connectionDto;

        /// <summary>
        /// First page. EvaluateSelectedImportStepCanGoNext recomputes its CanGoNext for whichever
        /// ImportType is active.
        /// </summary>
        private readonly Common.ImportStep _step01SelectImport;
        /// <summary>
        /// Page that lists OpcImportIssues. It is never placed in Steps and appears only as a step
        /// handler's Result when issues exist.
        /// </summary>
        private readonly Common.ImportStep _dynamicStep02ImportErrors;
        /// <summary>
        /// Database alarm-type page. VerifyDbSettings returns it when the chosen database is still
        /// listed, and EvaluateDatabaseAlarmTypeCanGoNext sets its CanGoNext.
        /// </summary>
        private readonly Common.ImportStep _dynamicStep02DbAlarmOptions;
        /// <summary>
        /// Final selection page. CanGoNext follows EvaluateCanImport, so it is enabled only after a
        /// load leaves SelectedAlarms non-empty.
        /// </summary>
        private readonly Common.ImportStep _step03SelectAlarms;

        private ImportType _importType;
        private string _sqlServerName;
        private string _username;
        private string _password;
        private string _errorLoadingItems;
        private string _busyMessage;
        private bool _isBusy;
        private bool _isServerImport;
        private bool _isCsvImport;
        private bool _isExcelImport;
        private bool _isDbImport;
        private bool _isDbBooleanAlarms;
        private bool _isDbNoAlarms;
        /// <summary>
        /// These three flags decide what CreateAlarmForServerImport builds, and they feed
        /// EvaluateCanMoveRight.
        /// </summary>
        private bool _isAlarmOnZeroSelected;
        private bool _isAlarmOnNotZeroSelected;
        private bool _isAlarmOnNoneSelected;
        private string _importProgress;
        /// <summary>
        /// Whole percent from 0 to 100. AddObjectsToParent writes it from the worker thread after
        /// each entry.
        /// </summary>
        private int _importPercent;
        private string _csvFilePath;
        private string _excelFilePath;
        private bool _isImporting;
        private NotificationPolicyView _selectedNotificationPolicy;

        private bool _isSpecifyUser;

        private string _databaseName;
        private string _testConnectionNotes;
        private bool _isDbConnected;

        #endregion

        #region General Properties

        /// <summary>
        /// Holds only the first and last page. InitCommon replaces it with a new two-element list
        /// each time it runs.
        /// </summary>
        public List<Common.IImportStep> Steps { get; set; }
        public System.Windows.Controls.UserControl ImportingView { get; }
        public System.Windows.Controls.UserControl ImportFinishedView { get; }

        /// <summary>
        /// Set by the four IsXxxImport setters when one is switched on.
        /// EvaluateSelectedImportStepCanGoNext and ProcessImportSelection both switch on it.
        /// </summary>
        public ImportType ImportType
        {
            get { return _importType; }
            set
            {
                SetProperty(ref _importType, value);
            }
        }

        /// <summary>
        /// Collects parse and validation problems from CSV and Excel loads. The loaders never clear
        /// it; only InitCommon does, so it is emptied when the wizard returns to the first page.
        /// </summary>
        public RadObservableCollection<ImportIssues> OpcImportIssues { get; } = new RadObservableCollection<ImportIssues>();

        public bool DisplayInitialWizardMessage => false;
        public Action NavigateToViewAction { get; }

        public string SubscriptionsMessage => string.Empty;

        /// <summary>
        /// Filled asynchronously by GetSqlConnectionString for DA servers. Every SqlHelper call in
        /// the database path reads it.
        /// </summary>
        public string SqlServerName
        {
            get { return _sqlServerName; }
            set { SetProperty(ref _sqlServerName, value); }
        }

        /// <summary>
        /// Credentials matter only when IsSpecifyUser is true. A change re-checks the first page,
        /// because in that mode the Db rule needs both values to be non-blank.
        /// </summary>
        public string Username
        {
            get { return _username; }
            set
            {
                if (SetProperty(ref _username, value))
                {
                    EvaluateSelectedImportStepCanGoNext();
                }
            }
        }

        /// <summary>
        /// Same rule as Username: with IsSpecifyUser on, a blank password keeps the first page
        /// disabled for Db imports.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                if (SetProperty(ref _password, value))
                {
                    EvaluateSelectedImportStepCanGoNext();
                }
            }
        }

        /// <summary>
        /// True for any connection that is not UA. The constructor uses it to decide whether to
        /// look up the SQL server name.
        /// </summary>
        public bool IsDaServer => !_connectionDto.IsUAServer;

        /// <summary>
        /// Warning text for server and CSV loads. A successful server browse resets it to empty
        /// before filtering.
        /// </summary>
        public string ErrorLoadingItems
        {
            get { return _errorLoadingItems; }
            set { SetProperty(ref _errorLoadingItems, value); }
        }

        public string BusyMessage
        {
            get { return _busyMessage; }
            set { SetProperty(ref _busyMessage, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        /// <summary>
        /// Acts only when switched on. A false value stores the flag but leaves ImportType alone,
        /// so ImportType follows the most recently enabled option.
        /// </summary>
        public bool IsServerImport
        {
            get { return _isServerImport; }
            set
            {
                if (SetProperty(ref _isServerImport, value) && value)
                {
                    ImportType = ImportType.Server;
                    EvaluateSelectedImportStepCanGoNext();
                }
            }
        }

        /// <summary>
        /// On true, switches ImportType to Csv. CanGoNext then depends only on CsvFilePath ending
        /// in .csv.
        /// </summary>
        public bool IsCsvImport
        {
            get { return _isCsvImport; }
            set
            {
                if (SetProperty(ref _isCsvImport, value) && value)
                {
                    ImportType = ImportType.Csv;
                    EvaluateSelectedImportStepCanGoNext();
                }
            }
        }

        /// <summary>
        /// On true, switches ImportType to Excel. CanGoNext then depends only on ExcelFilePath
        /// ending in .xlsx.
        /// </summary>
        public bool IsExcelImport
        {
            get { return _isExcelImport; }
            set
            {
                if (SetProperty(ref _isExcelImport, value) && value)
                {
                    ImportType = ImportType.Excel;
                    EvaluateSelectedImportStepCanGoNext();
                }
            }
        }

        /// <summary>
        /// Besides switching ImportType, this starts FetchDatabaseNames without awaiting it.
        /// isInitialize is true, so a failed connection is logged but shows no dialog, and the
        /// first page stays disabled until the lookup finds a matching database.
        /// </summary>
        public bool IsDbImport
        {
            get { return _isDbImport; }
            set
            {
                if (SetProperty(ref _isDbImport, value) && value)
                {
                    ImportType = ImportType.Db;
                    FetchDatabaseNames(true);
                    EvaluateSelectedImportStepCanGoNext();
                }
            }
        }

        /// <summary>
        /// Either database alarm flag being true enables the alarm-options page.
        /// GetItemsFromDatabase reads this flag to choose which query runs.
        /// </summary>
        public bool IsDbBooleanAlarms
        {
            get { return _isDbBooleanAlarms; }
            set
            {
                if (SetProperty(ref _isDbBooleanAlarms, value))
                {
                    EvaluateDatabaseAlarmTypeCanGoNext();
                }
            }
        }

        public bool IsDbNoAlarms
        {
            get { return _isDbNoAlarms; }
            set
            {
                if (SetProperty(ref _isDbNoAlarms, value))
                {
                    EvaluateDatabaseAlarmTypeCanGoNext();
                }
            }
        }

        /// <summary>
        /// Unlike most setters here, this one raises the move notifications on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        public bool IsAlarmOnZeroSelected
        {
            get { return _isAlarmOnZeroSelected; }
            set
            {
                SetProperty(ref _isAlarmOnZeroSelected, value);
                NotifyCanMoveRightChanged();
            }
        }

        public bool IsAlarmOnNotZeroSelected
        {
            get { return _isAlarmOnNotZeroSelected; }
            set
            {
                SetProperty(ref _isAlarmOnNotZeroSelected, value);
                NotifyCanMoveRightChanged();
            }
        }

        public bool IsAlarmOnNoneSelected
        {
            get { return _isAlarmOnNoneSelected; }
            set
            {
                SetProperty(ref _isAlarmOnNoneSelected, value);
                NotifyCanMoveRightChanged();
            }
        }

        /// <summary>
        /// Built by Import from the item and alarm counts. The completion text is appended on a new
        /// line when the import ends.
        /// </summary>
        public string ImportProgress
        {
            get { return _importProgress; }
            set { SetProperty(ref _importProgress, value); }
        }

        /// <summary>
        /// ImportPercentMessage is computed from this field, so its change event is raised here
        /// whenever the percent actually changes.
        /// </summary>
        public int ImportPercent
        {
            get { return _importPercent; }
            set
            {
                if (SetProperty(ref _importPercent, value))
                {
                    OnPropertyChanged(nameof(ImportPercentMessage));
                }
            }
        }

        /// <summary>
        /// A change re-checks the first page. Only the extension is tested there, not whether the
        /// file exists.
        /// </summary>
        public string CsvFilePath
        {
            get { return _csvFilePath; }
            set
            {
                if (SetProperty(ref _csvFilePath, value))
                {
                    EvaluateSelectedImportStepCanGoNext();
                }
            }
        }

        public string ExcelFilePath
        {
            get { return _excelFilePath; }
            set
            {
                if (SetProperty(ref _excelFilePath, value))
                {
                    EvaluateSelectedImportStepCanGoNext();
                }
            }
        }

        /// <summary>
        /// True only while Import is running, from before the counts are shown until after the
        /// percent reaches 100.
        /// </summary>
        public bool IsImporting
        {
            get { return _isImporting; }
            set { SetProperty(ref _isImporting, value); }
        }

        /// <summary>
        /// The number followed by the resource suffix; for example, 42 yields "42" plus the text of
        /// Message_PercentComplete.
        /// </summary>
        public string ImportPercentMessage => _importPercent + Resources.OpcStringResources.Message_PercentComplete;

        #endregion

        #region Server Import

        /// <summary>
        /// Browse results for server and CSV imports, left after ids already on the source are
        /// filtered out.
        /// </summary>
        public RadObservableCollection<IImportItemView> AvailableItems { get; } = new RadObservableCollection<IImportItemView>();
        /// <summary>
        /// Entries that Import will create, processed in list order. Excel and database loads fill
        /// it directly.
        /// </summary>
        public RadObservableCollection<AlarmImport> SelectedAlarms { get; } = new RadObservableCollection<AlarmImport>();

        /// <summary>
        /// SelectedItem is a plain auto-property that raises no change event. Bindings to
        /// CanMoveRight therefore update only when NotifyCanMoveRightChanged runs.
        /// </summary>
        public bool CanMoveRight => EvaluateCanMoveRight() && SelectedItem != null;

        /// <summary>
        /// Uses the same alarm-mode rule as CanMoveRight, and also needs at least one entry left in
        /// AvailableItems.
        /// </summary>
        public bool CanMoveAllRight => EvaluateCanMoveRight() && AvailableItems.Any();

        public object SelectedItem { get; set; }

        /// <summary>
        /// Changing the policy can flip EvaluateCanMoveRight, so both move properties are re-raised
        /// when the value actually changes.
        /// </summary>
        public NotificationPolicyView SelectedNotificationPolicy
        {
            get { return _selectedNotificationPolicy; }
            set
            {
                if (SetProperty(ref _selectedNotificationPolicy, value))
                {
                    NotifyCanMoveRightChanged();
                }
            }
        }
        #endregion

        #region Database Import

        /// <summary>
        /// Toggles two things: whether Username and Password go to SqlHelper, and whether the Db
        /// rule requires them.
        /// </summary>
        public bool IsSpecifyUser
        {
            get => _isSpecifyUser;
            set
            {
                if (SetProperty(ref _isSpecifyUser, value))
                {
                    EvaluateSelectedImportStepCanGoNext();
                }
            }
        }

        /// <summary>
        /// FetchDatabaseNames sets this to the first matching name. A null or blank value keeps the
        /// first page disabled for Db imports.
        /// </summary>
        public string DatabaseName
        {
            get => _databaseName;
            set
            {
                if (SetProperty(ref _databaseName, value))
                {
                    EvaluateSelectedImportStepCanGoNext();
                }
            }
        }

        public string TestConnectionNotes
        {
            get => _testConnectionNotes;
            set => SetProperty(ref _testConnectionNotes, value);
        }

        /// <summary>
        /// FetchDatabaseNames sets this from whether any matching database was found, not from a
        /// separate connection test.
        /// </summary>
        public bool IsDbConnected
        {
            get => _isDbConnected;
            set
            {
                if (SetProperty(ref _isDbConnected, value))
                {
                    EvaluateSelectedImportStepCanGoNext();
                }
            }
        }

        /// <summary>
        /// Holds only names ending in OPCDA, compared case-insensitively, as filtered by
        /// FetchDatabaseNames.
        /// </summary>
        public RadObservableCollection<string> DatabaseNames { get; } = new RadObservableCollection<string>();

        #endregion

        #region Add Labels Properties

        /// <summary>
        /// Helper that opens the label picker for this view model.
        /// </summary>
        private LabelControl<LabelView, LabelCollectionViewModel, LabelViewCollection> LabelControl { get; } =
            new LabelControl<LabelView, LabelCollectionViewModel, LabelViewCollection>();

        /// <summary>
        /// Labels chosen for server-import alarms. CreateAlarmForServerImport copies the list into
        /// each new AlarmImport.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ILabel> Labels { get; } = new System.Collections.ObjectModel.ObservableCollection<ILabel>();

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the four pages with this instance as DataContext. The first page gets
        /// ProcessImportSelection and NavigateToImportSelection as its handlers, the database page
        /// gets ProcessDatabaseImportTypeSelection, and the other two pages get null for both. It
        /// then resets the collections and Steps through InitCommon.
        /// </summary>
        public ImportViewModel(SourceEdit opcSource, ConnectionDto connectionDto)
        {
            _opcSource = opcSource;
            _connectionDto = connectionDto;

            // Initialize steps and create view models
            _step01SelectImport = new Common.ImportStep(new Step01SelectImport { DataContext = this },
                                                                                    ProcessImportSelection,
                                                                                    NavigateToImportSelection);

            _dynamicStep02ImportErrors = new Common.ImportStep(new Step02ImportErrors { DataContext = this }, null, null)
            { CanGoBack = true };

            _dynamicStep02DbAlarmOptions = new Common.ImportStep(new DatabaseAlarmOptions { DataContext = this },
                                                                 ProcessDatabaseImportTypeSelection, null)
            { CanGoBack = true };

            _step03SelectAlarms = new Common.ImportStep(new Step03SelectAlarms { DataContext = this }, null, null)
            { CanGoBack = true };

            // Must run after the step fields are assigned, because it places _step01SelectImport
            // and _step03SelectAlarms into Steps.
            InitCommon();

            ImportingView = new PerformImport { DataContext = this };

            // The SQL lookup is not awaited, so SqlServerName fills in later, once the command
            // completes.
            if (IsDaServer)
            {
                GetSqlConnectionString();
            }
        }

        /// <summary>
        /// An async void method, so the constructor does not wait for it. If the command returns no
        /// result or no inner result, the null-conditional chain sets SqlServerName to null.
        /// </summary>
        private async void GetSqlConnectionString()
        {
            var result = await DatabaseConnectionCommand.Execute();
            SqlServerName = result?.Result?.ServerConnection;
        }

        /// <summary>
        /// Empties AvailableItems, SelectedAlarms and OpcImportIssues and resets Steps to the first
        /// and last page, returning the wizard to its starting state.
        /// </summary>
        private void InitCommon()
        {
            AvailableItems.Clear();
            SelectedAlarms.Clear();
            OpcImportIssues.Clear();
            Steps = new List<Common.IImportStep> { _step01SelectImport, _step03SelectAlarms }; 
        }

        #endregion

        #region Server Import Selection Events

        /// <summary>
        /// Recomputes the first page's CanGoNext for the current ImportType. Server needs only
        /// IsServerImport. Csv needs a path ending in .csv and Excel one ending in .xlsx, ignoring
        /// case, with a null path giving false: "Data.CSV" passes and "data.xls" fails. Any
        /// ImportType not listed leaves CanGoNext unchanged.
        /// </summary>
        public void EvaluateSelectedImportStepCanGoNext()
        {
            switch (ImportType)
            {
                case ImportType.Server:
                    _step01SelectImport.CanGoNext = IsServerImport;
                    break;

                case ImportType.Csv:
                    _step01SelectImport.CanGoNext = CsvFilePath?.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) ?? false;
                    break;

                case ImportType.Excel:
                    _step01SelectImport.CanGoNext = ExcelFilePath?.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ?? false;
                    break;

                case ImportType.Db:
                    // Example: connected, DatabaseName set and IsSpecifyUser off gives true even
                    // with empty credentials. Turning IsSpecifyUser on while Password is blank
                    // gives false.
                    _step01SelectImport.CanGoNext = IsDbConnected && !string.IsNullOrWhiteSpace(DatabaseName)
                                                 && (!IsSpecifyUser || (!string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password)));
                    break;
            }
        }

        /// <summary>
        /// Only ever sets CanGoNext to true. Turning both flags off leaves the page's current value
        /// as it is.
        /// </summary>
        public void EvaluateDatabaseAlarmTypeCanGoNext()
        {
            if (IsDbBooleanAlarms || IsDbNoAlarms)
            {
                _dynamicStep02DbAlarmOptions.CanGoNext = true;
            }
        }

        #endregion

        #region Server Import Alarm Configuration Events

        /// <summary>
        /// Called after the Excel and database loads fill SelectedAlarms. The last page stays
        /// disabled while the list is empty.
        /// </summary>
        public void EvaluateCanImport()
        {
            _step03SelectAlarms.CanGoNext = SelectedAlarms.Count > 0;
        }

        /// <summary>
        /// Clears the server-import alarm settings. Each flag setter already raises the move
        /// notifications, and the last call raises them once more after everything is reset.
        /// </summary>
        public void ResetAlarmConfigurationUi()
        {
            SelectedNotificationPolicy = null;
            Labels.Clear();
            IsAlarmOnNoneSelected = false;
            IsAlarmOnNotZeroSelected = false;
            IsAlarmOnZeroSelected = false;
            NotifyCanMoveRightChanged();
        }

        /// <summary>
        /// Both move properties are computed, so they get change events only through explicit calls
        /// like these.
        /// </summary>
        public void NotifyCanMoveRightChanged()
        {
            OnPropertyChanged(nameof(CanMoveAllRight));
            OnPropertyChanged(nameof(CanMoveRight));
        }

        /// <summary>
        /// Excel imports skip every check. Otherwise: with None selected the result is true
        /// whatever the policy; with Zero or NotZero selected a policy is required; with no option
        /// selected the result is false. Example: Zero on with a null policy fails the first test
        /// and returns false; Zero on with a policy reaches the end and returns true.
        /// </summary>
        public bool EvaluateCanMoveRight()
        {
            if (IsExcelImport)
            {
                return true;
            }
            if (!IsAlarmOnNoneSelected && SelectedNotificationPolicy == null)
            {
                return false;
            }
            if (!IsAlarmOnNoneSelected && !IsAlarmOnNotZeroSelected && !IsAlarmOnZeroSelected)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Labels

        /// <summary>
        /// A new DelegateCommand is created each time this property is read.
        /// </summary>
        public ICommand AddLabelCommand => new DelegateCommand(_ => ShowLabelWindow());

        public void ShowLabelWindow()
        {
            // Passes this instance as the ILabelEditControl. AddLabel and RemoveLabel below are
            // its members that change Labels.
            LabelControl.ShowLabelWindow(this);
        }

        /// <summary>
        /// Null labels are ignored. A label already in the list is added again.
        /// </summary>
        public void AddLabel(ILabel alarmLabel)
        {
            if (alarmLabel != null)
            {
                Labels.Add(alarmLabel);
            }
        }

        /// <summary>
        /// Null labels are ignored. Remove drops only the first matching entry.
        /// </summary>
        public void RemoveLabel(ILabel alarmLabel)
        {
            if (alarmLabel != null)
            {
                Labels.Remove(alarmLabel);
            }
        }

        #endregion

        #region Server Import

        /// <summary>
        /// Reloads browse results on demand, using the same filtering as the Server path on the
        /// first page.
        /// </summary>
        public ICommand RefreshItemsCommand => new DelegateCommand(async _ => await GetItemsFromOpc());

        /// <summary>
        /// Clears AvailableItems first, so a failed or empty refresh leaves the list empty with a
        /// warning in ErrorLoadingItems. Items whose id matches the source's heartbeat item or any
        /// existing item are dropped, ignoring case; if the source already has "Tank.Level", a
        /// browsed "tank.level" is skipped. If filtering removes everything, the "no items left"
        /// warning is shown. IsBusy is reset in finally, even on the early return.
        /// </summary>
        private async Task GetItemsFromOpc()
        {
            try
            {
                IsBusy = true;
                AvailableItems.Clear();

                // Success comes from the returned result, but the items themselves are read from
                // the shared provider's BrowseItems.
                var result = await Helpers.SharedItemsProvider.RefreshBrowseItems(_connectionDto);
                if (!result.Succeeded || Helpers.SharedItemsProvider.BrowseItems.Count == 0)
                {
                    ErrorLoadingItems = Resources.OpcStringResources.Warning_NoItems;
                    return;
                }

                // Cleared before filtering so an earlier warning does not stay visible after a
                // good load.
                ErrorLoadingItems = string.Empty;
                AvailableItems.AddRange(
                    Helpers.SharedItemsProvider.BrowseItems.Where(x =>
                                                                      // Do not add any items already used
                                                                      !x.ItemId.Equals(_opcSource.HeartbeatItemName, StringComparison.OrdinalIgnoreCase) &&
                                                                      !_opcSource.Items.Any(i =>
                                                                          i.ItemId.Equals(x.ItemId, StringComparison.OrdinalIgnoreCase))));

                if (!AvailableItems.Any())
                {
                    ErrorLoadingItems = Resources.OpcStringResources.Warning_NoItemsLeft;
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region Csv Import

        /// <summary>
        /// Parses CsvFilePath on a worker thread. A failed parse adds one issue per error line,
        /// keyed by its line number; a successful parse fills AvailableItems. Returns the error
        /// page whenever OpcImportIssues is non-empty, including issues left from earlier calls,
        /// and null otherwise. An exception is logged and shown in a dialog, and the method then
        /// also returns null unless issues already exist.
        /// </summary>
        private async Task<Common.ImportStep> GetItemsFromCsv()
        {
            try
            {
                IsBusy = true;

                // Get Csv items
                var result = await Task.Run(() => Source.Import.CSV.CsvParser.ParseFile(new System.IO.FileInfo(CsvFilePath), true));
                
                if (!result.IsParseSuccessful)
                {
                    foreach (var error in result.Items)
                    {
                        if (error.IsError)
                        {
                            OpcImportIssues.Add(new ImportIssues(error.LineNumber.ToString(), error.Error));
                        }
                    }

                    // Without this, a failure that produced no line items would add no issue, and
                    // the method would return null.
                    if (result.Items.Count == 0)
                    {
                        OpcImportIssues.Add(new ImportIssues(string.Empty, result.ParseError));
                    }
                }
                else
                {
                    GetItemsFromCsvFile(result.Items);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, errorMessage: "Unable to import OPC items from CSV file.");
                DialogHelper.DisplayDialog(Resources.OpcStringResources.Label_ImportError, ex.Message, DialogStyle.CLOSE);
            }
            finally
            {
                IsBusy = false;
            }

            return OpcImportIssues.Count > 0 ? _dynamicStep02ImportErrors : null;
        }

        /// <summary>
        /// Rebuilds AvailableItems from the parsed rows, keeping only ids the source does not
        /// already have, ignoring case. Each row becomes a BrowseItemView built from its
        /// ItemIdNodeId and FriendlyTagName, with the other two arguments empty.
        /// </summary>
        private void GetItemsFromCsvFile(System.Collections.ObjectModel.ObservableCollection<Source.Import.CSV.CsvParseItem> csvResultItems)
        {
            AvailableItems.Clear();

            // Only add new tags
            AvailableItems.AddRange(csvResultItems
                                    .Where(x => !_opcSource.Items.Any(s => s.ItemId.Equals(x.ItemIdNodeId, StringComparison.OrdinalIgnoreCase)))
                                    .Select(i => new Business.OpcItemBrowse.BrowseItemView(i.ItemIdNodeId, i.FriendlyTagName, string.Empty, string.Empty)));

            if (!AvailableItems.Any())
            {
                ErrorLoadingItems = Resources.OpcStringResources.Warning_NoItemsLeft;
            }

        }

        #endregion

        #region Excel Import

        /// <summary>
        /// Returns an ImportStep if there are any import issues, and the user can fix them and try again.
        /// </summary>
        private async Task<GenericResult<Common.ImportStep>> GetItemsFromExcelFile()
        {
            // Starts as success, and only an exception turns it to false. Result stays null unless
            // issues were recorded, in which case it holds the error page.
            var retValue= new GenericResult<Common.ImportStep>{ Succeeded = true};
            try
            {
                IsBusy = true;
                // The file is read inside the try, so an unreadable or malformed workbook ends in
                // the catch, which shows its message in a dialog.
                var workbook = await LoadExcelFile();

                // Each sheet parser starts its Task.Run as soon as it is called, so valid sheets
                // are parsed concurrently and then awaited together below.
                var alarmImports = new List<Task<List<AlarmImport>>>();

                // Sheets are matched by exact, case-sensitive name taken from resources. A
                // workbook without a given sheet contributes nothing for it.
                var worksheet = workbook.Worksheets.FirstOrDefault(w => w.Name == Resources.OpcStringResources.Label_Boolean);
                if (worksheet != null)
                {
                    // The required width is the highest column index the row parser reads, plus
                    // one; the Boolean parser reads columns 0 to 18, so 19. A sheet with the wrong
                    // width is skipped entirely and reported against row index 1, which displays
                    // as row 2.
                    if (worksheet.UsedCellRange.ColumnCount != 19)
                    {
                        AddImportIssue(1, Resources.OpcStringResources.Error_InvalidExcelColumnCount, worksheet.Name);
                    }
                    else
                    {
                        alarmImports.Add(GetExcelBoolAlarms(worksheet));
                    }
                } 

                worksheet = workbook.Worksheets.FirstOrDefault(w => w.Name == Resources.OpcStringResources.Label_ValueMatch);
                if (worksheet != null)
                {
                    // The ValueMatch parser reads columns 0 to 17, so 18 columns are required.
                    if (worksheet.UsedCellRange.ColumnCount != 18)
                    {
                        AddImportIssue(1, Resources.OpcStringResources.Error_InvalidExcelColumnCount, worksheet.Name);
                    }
                    else
                    {
                        alarmImports.Add(GetExcelValueMatchAlarms(worksheet));
                    }
                }

                worksheet = workbook.Worksheets.FirstOrDefault(w => w.Name == Resources.OpcStringResources.Label_Level);
                if (worksheet != null)
                {
                    // The Level parser reads four five-column sub-alarm blocks ending at column
                    // 28, so 29 columns are required.
                    if (worksheet.UsedCellRange.ColumnCount != 29)
                    {
                        AddImportIssue(1, Resources.OpcStringResources.Error_InvalidExcelColumnCount, worksheet.Name);
                    }
                    else
                    {
                        alarmImports.Add(GetExcelLevelAlarms(worksheet));
                    }
                }

                worksheet = workbook.Worksheets.FirstOrDefault(w => w.Name == Resources.OpcStringResources.Label_NoAlarm);
                if (worksheet != null)
                {
                    // The no-alarm parser reads up to column 6, so 7 columns are required.
                    if (worksheet.UsedCellRange.ColumnCount != 7)
                    {
                        AddImportIssue(1, Resources.OpcStringResources.Error_InvalidExcelColumnCount, worksheet.Name);
                    }
                    else
                    {
                        alarmImports.Add(GetNoAlarms(worksheet));
                    }
                }

                // This sheet name comes from the Business resources, while the other four come
                // from the UI resources.
                worksheet = workbook.Worksheets.FirstOrDefault(w => w.Name == Business.Resources.OpcStringResources.Label_Watchdog);
                if (worksheet != null)
                {
                    // The Watchdog parser reads columns 0 to 8, so 9 columns are required.
                    if (worksheet.UsedCellRange.ColumnCount != 9) 
                    {
                        AddImportIssue(1, Resources.OpcStringResources.Error_InvalidExcelColumnCount, worksheet.Name);
                    }
                    else
                    {
                        alarmImports.Add(GetWatchdogs(worksheet));
                    }
                }

                // WhenAll returns results in the order the tasks were added, so SelectedAlarms
                // receives Boolean, ValueMatch, Level, no-alarm and watchdog rows in that order.
                // Rows that produced issues are added too.
                var completedResults = await Task.WhenAll(alarmImports);
                foreach (var items in completedResults)
                {
                    SelectedAlarms.AddRange(items);
                }
                
                // Enables the last page if any row loaded, even when issues were recorded.
                EvaluateCanImport();

                // Any recorded issue sends the wizard to the error page through Result, while
                // Succeeded stays true.
                if (OpcImportIssues.Count > 0)
                {
                    retValue.Result = _dynamicStep02ImportErrors;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, errorMessage: "Unable to import OPC items from Excel (.xlsx) file.");
                DialogHelper.DisplayDialog(Resources.OpcStringResources.Label_ImportError,
                    string.Format(Resources.OpcStringResources.Message_ExcelImportException, ExcelFilePath, ex.Message), DialogStyle.CLOSE);
                
                retValue.Succeeded = false;
            }
            finally
            {
                IsBusy = false;
            }

            return retValue;
        }

        /// <summary>
        /// Index 0 is skipped as the header, and rows 1 through the last used row index are parsed;
        /// with a last index of 3, rows 1, 2 and 3 are read. The work runs on the thread pool,
        /// which is why issues go through AddImportIssue's UI-thread dispatch.
        /// </summary>
        private async Task<List<AlarmImport>> GetExcelBoolAlarms(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet)
        {
            return await Task.Run(() =>
            {
                var alarms = new List<AlarmImport>();

                var rows = worksheet.UsedCellRange.GetLastRow().ToIndex.RowIndex;
                for (int i = 1; i <= rows; i++)
                {
                    // 1 is the row header
                    alarms.Add(GetExcelBoolAlarm(worksheet, i));
                }

                return alarms;
            });
        }

        /// <summary>
        /// Same row walk as the Boolean sheet, building ValueMatch entries.
        /// </summary>
        private async Task<List<AlarmImport>> GetExcelValueMatchAlarms(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet)
        {
            return await Task.Run(() =>
            {
                var alarms = new List<AlarmImport>();

                var rows = worksheet.UsedCellRange.GetLastRow().ToIndex.RowIndex;
                for (int i = 1; i <= rows; i++)
                {
                    // 1 is the row header
                    alarms.Add(GetExcelValueMatchAlarm(worksheet, i));
                }

                return alarms;
            });
        }

        /// <summary>
        /// Same row walk, building Level entries with four threshold sub-alarms each.
        /// </summary>
        private async Task<List<AlarmImport>> GetExcelLevelAlarms(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet)
        {
            return await Task.Run(() =>
            {
                var alarms = new List<AlarmImport>();

                var rows = worksheet.UsedCellRange.GetLastRow().ToIndex.RowIndex;
                for (int i = 1; i <= rows; i++)
                {
                    // 1 is the row header
                    alarms.Add(GetExcelLevelAlarm(worksheet, i));
                }

                return alarms;
            });
        }

        /// <summary>
        /// Same row walk, building Reporting entries that have no alarm detail.
        /// </summary>
        private async Task<List<AlarmImport>> GetNoAlarms(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet)
        {
            return await Task.Run(() =>
            {
                var alarms = new List<AlarmImport>();

                var rows = worksheet.UsedCellRange.GetLastRow().ToIndex.RowIndex;
                for (int i = 1; i <= rows; i++)
                {
                    // 1 is the row header
                    alarms.Add(GetExcelNoAlarm(worksheet, i));
                }

                return alarms;
            });
        }

        /// <summary>
        /// Same row walk, building Watchdog entries, which AddObjectsToParent later routes to the
        /// source's Watchdogs.
        /// </summary>
        private async Task<List<AlarmImport>> GetWatchdogs(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet)
        {
            return await Task.Run(() =>
            {
                var alarms = new List<AlarmImport>();

                var rows = worksheet.UsedCellRange.GetLastRow().ToIndex.RowIndex;
                for (int i = 1; i <= rows; i++)
                {
                    // 1 is the row header
                    alarms.Add(GetExcelWatchdog(worksheet, i));
                }

                return alarms;
            });
        }

        /// <summary>
        /// Builds one Boolean alarm from a row. Columns: 0 item id, 1 name, 2 BitPick, 3 BitIndex,
        /// 4 policy name, 5 units, 6 description, 7 labels, 8 operator, 9 severity, 10 delay in
        /// seconds, 11 and 12 active and inactive text, 13 substitution item, 14 ack-sync flag, 15
        /// to 18 ack-sync items and values. A bad cell records an issue and leaves its field at the
        /// default, while the rest of the row still loads.
        /// </summary>
        private AlarmImport GetExcelBoolAlarm(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet, int row)
        {
            var alarmImport = new AlarmImport
            {
                AlarmType = ImportAlarmType.Boolean,

                ItemName = worksheet.Cells[row, 1].GetValue().Value.RawValue,
                ItemId = worksheet.Cells[row, 0].GetValue().Value.RawValue
            };

            try
            {
                // Enum.Parse needs the member name in its exact case, and also accepts a numeric
                // string, even one that matches no defined member.
                alarmImport.BitPick = (Business.Enumerations.BitPickOption)Enum.Parse(typeof(Business.Enumerations.BitPickOption), worksheet.Cells[row, 2].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "BitPick"), worksheet.Name);
            }

            try
            {
                // Convert.ToInt32 throws on non-numeric text and on values outside the int range;
                // both cases are reported as BitIndex issues.
                alarmImport.BitIndex = Convert.ToInt32(worksheet.Cells[row, 3].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "BitIndex"), worksheet.Name);
            }

            var notificationPolicyName = worksheet.Cells[row, 4].GetValue().Value.RawValue;
            // The name lookup ignores case and culture. An unknown name leaves the policy null,
            // and ValidateExcelItem reports it later.
            alarmImport.NotificationPolicy = Helpers.SharedItemsProvider.NotificationPolicies.FirstOrDefault(n => n.Name.Equals(notificationPolicyName, StringComparison.InvariantCultureIgnoreCase));

            alarmImport.Units = worksheet.Cells[row, 5].GetValue().Value.RawValue;
            alarmImport.Description = worksheet.Cells[row, 6].GetValue().Value.RawValue;

            // Labels 7
            alarmImport.Labels = GetExcelLabels(worksheet, row, 7);

            // The delay is in whole seconds, so "30" becomes a 30-second TimeSpan. Blank or
            // non-integer text is reported and leaves AlarmDelay at its default.
            if (int.TryParse(worksheet.Cells[row, 10].GetValue().Value.RawValue, out var alarmDelay))
            {
                alarmImport.AlarmDelay = new TimeSpan(0, 0, alarmDelay);
            }
            else
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "AlarmDelay"), worksheet.Name);
            }

            // The condition value is fixed at "0" here rather than read from the sheet. Operator,
            // severity and the ack-sync flag are parsed separately below because their conversions
            // can fail.
            alarmImport.BooleanAlarm = new AlarmDetailImport
            {
                EnableAlarm = true, // We need to set this manually since we don't know which is the editing severity
                AlarmConditionValue = "0",
                ActiveDescription = worksheet.Cells[row, 11].GetValue().Value.RawValue,
                InactiveDescription = worksheet.Cells[row, 12].GetValue().Value.RawValue,
                ValueSubstitutionItemId = worksheet.Cells[row, 13].GetValue().Value.RawValue,
                // 14
                AckSyncReadItemId = worksheet.Cells[row, 15].GetValue().Value.RawValue,
                AckSyncReadAckedValue = worksheet.Cells[row, 16].GetValue().Value.RawValue,
                AckSyncWriteItemId = worksheet.Cells[row, 17].GetValue().Value.RawValue,
                AckSyncWriteAckedValue = worksheet.Cells[row, 18].GetValue().Value.RawValue,
            };

            try
            {
                alarmImport.BooleanAlarm.Operator = (Business.Enumerations.ComparisionOperator)Enum.Parse(typeof(Business.Enumerations.ComparisionOperator), worksheet.Cells[row, 8].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "Operator"), worksheet.Name);
            }

            try
            {
                alarmImport.BooleanAlarm.Severity = Convert.ToInt32(worksheet.Cells[row, 9].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "Severity"), worksheet.Name);
            }

            try
            {
                // Convert.ToBoolean accepts only "true" or "false" text, in any case. Text such as
                // "yes" or "1" throws and is reported.
                alarmImport.BooleanAlarm.EnableAckSync = Convert.ToBoolean(worksheet.Cells[row, 14].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "EnableAckSync"), worksheet.Name);
            }

            // Substitution is switched on solely by a non-empty item id in column 13.
            if (!string.IsNullOrEmpty(alarmImport.BooleanAlarm.ValueSubstitutionItemId))
            {
                alarmImport.BooleanAlarm.EnableValueSubstitution = true;
            }

            // The shared checks for policy, id and name run before the Boolean-specific ones. Both
            // sets only add issues; neither rejects the row.
            ValidateExcelItem(alarmImport, row, worksheet, notificationPolicyName);
            ValidateExcelBooleanAlarm(alarmImport, row, worksheet);

            return alarmImport;
        }

        /// <summary>
        /// The ValueMatch layout differs from Boolean. Columns: 0 id, 1 name, 2 condition value, 3
        /// policy, 4 units, 5 description, 6 labels, 7 operator, 8 severity, 9 delay, 10 and 11
        /// active and inactive text, 12 substitution item, 13 ack-sync flag, 14 to 17 ack-sync
        /// items and values. There is no BitPick or BitIndex.
        /// </summary>
        private AlarmImport GetExcelValueMatchAlarm(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet, int row)
        {
            var alarmImport = new AlarmImport
            {
                AlarmType = ImportAlarmType.ValueMatch,

                ItemName = worksheet.Cells[row, 1].GetValue().Value.RawValue,
                ItemId = worksheet.Cells[row, 0].GetValue().Value.RawValue
            };
            var notificationPolicyName = worksheet.Cells[row, 3].GetValue().Value.RawValue;
            alarmImport.NotificationPolicy = Helpers.SharedItemsProvider.NotificationPolicies.FirstOrDefault(n => n.Name.Equals(notificationPolicyName, StringComparison.InvariantCultureIgnoreCase));

            // 2 Condition value
            alarmImport.Units = worksheet.Cells[row, 4].GetValue().Value.RawValue;
            alarmImport.Description = worksheet.Cells[row, 5].GetValue().Value.RawValue;

            // Labels 6
            alarmImport.Labels = GetExcelLabels(worksheet, row, 6);

            // Same whole-second delay rule as the Boolean sheet, read from column 9.
            if (int.TryParse(worksheet.Cells[row, 9].GetValue().Value.RawValue, out var alarmDelay))
            {
                alarmImport.AlarmDelay = new TimeSpan(0, 0, alarmDelay);
            }
            else
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "AlarmDelay"), worksheet.Name);
            }

            // Unlike Boolean rows, the condition value comes from column 2 of the sheet, and
            // EnableAlarm is still forced on.
            alarmImport.ValueMatchAlarm = new AlarmDetailImport
            {
                EnableAlarm = true, // We need to set this manually since we don't know which is the editing severity
                AlarmConditionValue = worksheet.Cells[row, 2].GetValue().Value.RawValue,
                ActiveDescription = worksheet.Cells[row, 10].GetValue().Value.RawValue,
                InactiveDescription = worksheet.Cells[row, 11].GetValue().Value.RawValue,
                ValueSubstitutionItemId = worksheet.Cells[row, 12].GetValue().Value.RawValue,
                // 13
                AckSyncReadItemId = worksheet.Cells[row, 14].GetValue().Value.RawValue,
                AckSyncReadAckedValue = worksheet.Cells[row, 15].GetValue().Value.RawValue,
                AckSyncWriteItemId = worksheet.Cells[row, 16].GetValue().Value.RawValue,
                AckSyncWriteAckedValue = worksheet.Cells[row, 17].GetValue().Value.RawValue,
            };

            try
            {
                alarmImport.ValueMatchAlarm.Operator = (Business.Enumerations.ComparisionOperator)Enum.Parse(typeof(Business.Enumerations.ComparisionOperator), worksheet.Cells[row, 7].GetValue().Value.RawValue);
            }
            catch 
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "Operator"), worksheet.Name);
            }

            try
            {
                alarmImport.ValueMatchAlarm.Severity = Convert.ToInt32(worksheet.Cells[row, 8].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "Severity"), worksheet.Name);
            }

            try
            {
                alarmImport.ValueMatchAlarm.EnableAckSync = Convert.ToBoolean(worksheet.Cells[row, 13].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "EnableAckSync"), worksheet.Name);
            }

            // As on the Boolean sheet, a non-empty substitution id is enough to enable
            // substitution.
            if (!string.IsNullOrEmpty(alarmImport.ValueMatchAlarm.ValueSubstitutionItemId))
            {
                alarmImport.ValueMatchAlarm.EnableValueSubstitution = true;
            }

            ValidateExcelItem(alarmImport, row, worksheet, notificationPolicyName);
            ValidateExcelValueMatchAlarm(alarmImport, row, worksheet);

            return alarmImport;
        }

        /// <summary>
        /// Level rows have a deadband and four threshold sub-alarms instead of one detail. Columns:
        /// 0 id, 1 name, 2 policy, 3 description, 4 units, 5 labels, 6 deadband value, 7 deadband
        /// option, 8 delay. Then HiHi uses 9 to 13, Hi 14 to 18, Lo 19 to 23 and LoLo 24 to 28;
        /// each block is ordered enable flag, condition, active text, inactive text, severity.
        /// Description comes before units here, the reverse of the Boolean and ValueMatch sheets.
        /// </summary>
        private AlarmImport GetExcelLevelAlarm(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet, int row)
        {
            var alarmImport = new AlarmImport
            {
                AlarmType = ImportAlarmType.Level,

                ItemName = worksheet.Cells[row, 1].GetValue().Value.RawValue,
                ItemId = worksheet.Cells[row, 0].GetValue().Value.RawValue
            };
            var notificationPolicyName = worksheet.Cells[row, 2].GetValue().Value.RawValue;
            alarmImport.NotificationPolicy = Helpers.SharedItemsProvider.NotificationPolicies.FirstOrDefault(n => n.Name.Equals(notificationPolicyName, StringComparison.InvariantCultureIgnoreCase));

            alarmImport.Description = worksheet.Cells[row, 3].GetValue().Value.RawValue;
            alarmImport.Units = worksheet.Cells[row, 4].GetValue().Value.RawValue;
            // Lables 5
            alarmImport.Labels = GetExcelLabels(worksheet, row, 5);

            try
            {
                alarmImport.DeadbandValue = Convert.ToDouble(worksheet.Cells[row, 6].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "DeadbandValue"), worksheet.Name);
            }

            try
            {
                alarmImport.DeadbandOption = (Business.Enumerations.DeadbandOption)Enum.Parse(typeof(Business.Enumerations.DeadbandOption), worksheet.Cells[row, 7].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "DeadbandOption"), worksheet.Name);
            }

            if (int.TryParse(worksheet.Cells[row, 8].GetValue().Value.RawValue, out var alarmDelay))
            {
                alarmImport.AlarmDelay = new TimeSpan(0, 0, alarmDelay);
            }
            else
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "AlarmDelay"), worksheet.Name);
            }

            // HiHi
            alarmImport.HiHiAlarm = new AlarmDetailImport
            {
                AlarmConditionValue = worksheet.Cells[row, 10].GetValue().Value.RawValue,
                ActiveDescription = worksheet.Cells[row, 11].GetValue().Value.RawValue,
                InactiveDescription = worksheet.Cells[row, 12].GetValue().Value.RawValue,
                Operator = Business.Enumerations.ComparisionOperator.Greater,
            };
            // Operators are fixed in code: Greater for HiHi and Hi, Less for Lo and LoLo. Unlike
            // Boolean and ValueMatch rows, each sub-alarm's EnableAlarm is read from the sheet, so
            // a row can enable any subset of the four.
            try
            {
                alarmImport.HiHiAlarm.EnableAlarm = Convert.ToBoolean(worksheet.Cells[row, 9].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "EnableAlarm"), worksheet.Name);
            }

            try
            {
                alarmImport.HiHiAlarm.Severity = Convert.ToInt32(worksheet.Cells[row, 13].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "Severity"), worksheet.Name);
            }

            // Hi block: enable flag at 14, condition at 15, texts at 16 and 17, severity at 18.
            alarmImport.HiAlarm = new AlarmDetailImport
            {
                AlarmConditionValue = worksheet.Cells[row, 15].GetValue().Value.RawValue,
                ActiveDescription = worksheet.Cells[row, 16].GetValue().Value.RawValue,
                InactiveDescription = worksheet.Cells[row, 17].GetValue().Value.RawValue,
                Operator = Business.Enumerations.ComparisionOperator.Greater,
            };
            try
            {
                alarmImport.HiAlarm.EnableAlarm = Convert.ToBoolean(worksheet.Cells[row, 14].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "EnableAlarm"), worksheet.Name);
            }

            try
            {
                alarmImport.HiAlarm.Severity = Convert.ToInt32(worksheet.Cells[row, 18].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "Severity"), worksheet.Name);
            }

            // Lo block, columns 19 to 23, compared with Less.
            alarmImport.LoAlarm = new AlarmDetailImport
            {
                AlarmConditionValue = worksheet.Cells[row, 20].GetValue().Value.RawValue,
                ActiveDescription = worksheet.Cells[row, 21].GetValue().Value.RawValue,
                InactiveDescription = worksheet.Cells[row, 22].GetValue().Value.RawValue,
                Operator = Business.Enumerations.ComparisionOperator.Less,
            };
            try
            {
                alarmImport.LoAlarm.EnableAlarm = Convert.ToBoolean(worksheet.Cells[row, 19].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "EnableAlarm"), worksheet.Name);
            }

            try
            {
                alarmImport.LoAlarm.Severity = Convert.ToInt32(worksheet.Cells[row, 23].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "Severity"), worksheet.Name);
            }

            // LoLo block, columns 24 to 28, also compared with Less.
            alarmImport.LoLoAlarm = new AlarmDetailImport
            {
                AlarmConditionValue = worksheet.Cells[row, 25].GetValue().Value.RawValue,
                ActiveDescription = worksheet.Cells[row, 26].GetValue().Value.RawValue,
                InactiveDescription = worksheet.Cells[row, 27].GetValue().Value.RawValue,
                Operator = Business.Enumerations.ComparisionOperator.Less,
            };
            try
            {
                alarmImport.LoLoAlarm.EnableAlarm = Convert.ToBoolean(worksheet.Cells[row, 24].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "EnableAlarm"), worksheet.Name);
            }

            try
            {
                alarmImport.LoLoAlarm.Severity = Convert.ToInt32(worksheet.Cells[row, 28].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "Severity"), worksheet.Name);
            }

            // ValidateExcelLevelAlarm then reports any enabled sub-alarm that has no condition
            // value.
            ValidateExcelItem(alarmImport, row, worksheet, notificationPolicyName);
            ValidateExcelLevelAlarm(alarmImport, row, worksheet);

            return alarmImport;
        }

        /// <summary>
        /// Rows from the no-alarm sheet become Reporting entries with no policy, operator or delay.
        /// This parser reads only columns 0, 1, 4, 5 and 6. Validation is limited to a non-empty id
        /// and name, so no policy is required.
        /// </summary>
        private AlarmImport GetExcelNoAlarm(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet, int row)
        {
            var alarmImport = new AlarmImport
            {
                AlarmType = ImportAlarmType.Reporting,

                ItemName = worksheet.Cells[row, 1].GetValue().Value.RawValue,
                ItemId = worksheet.Cells[row, 0].GetValue().Value.RawValue,

                Description = worksheet.Cells[row, 4].GetValue().Value.RawValue,
                Units = worksheet.Cells[row, 5].GetValue().Value.RawValue
            };
            // Lables 6
            alarmImport.Labels = GetExcelLabels(worksheet, row, 6);

            if (string.IsNullOrEmpty(alarmImport.ItemId))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "ItemId"), worksheet.Name);
            }

            if (string.IsNullOrEmpty(alarmImport.ItemName))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "ItemName"), worksheet.Name);
            }

            return alarmImport;
        }

        /// <summary>
        /// Watchdog rows put the name in column 0 and the item id in column 1, the reverse of every
        /// other sheet. Other columns: 2 description, 3 and 4 active and inactive text, 5 severity,
        /// 6 timeout, 7 policy, 8 labels. The policy is checked here instead of through
        /// ValidateExcelItem, and a missing name is reported as "Name".
        /// </summary>
        private AlarmImport GetExcelWatchdog(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet, int row)
        {
            var alarmImport = new AlarmImport
            {
                AlarmType = ImportAlarmType.Watchdog,

                ItemName = worksheet.Cells[row, 0].GetValue().Value.RawValue,
                ItemId = worksheet.Cells[row, 1].GetValue().Value.RawValue,

                Description = worksheet.Cells[row, 2].GetValue().Value.RawValue,
                ActiveDescription = worksheet.Cells[row, 3].GetValue().Value.RawValue,
                InactiveDescription = worksheet.Cells[row, 4].GetValue().Value.RawValue,

                // Labels 8
                Labels = GetExcelLabels(worksheet, row, 8)
            };

            try
            {
                alarmImport.Severity = Convert.ToInt32(worksheet.Cells[row, 5].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "Severity"), worksheet.Name);
            }

            try
            {
                // Timeout must convert to an int. AddObjectsToParent copies it unchanged to the
                // new watchdog.
                alarmImport.Timeout = Convert.ToInt32(worksheet.Cells[row, 6].GetValue().Value.RawValue);
            }
            catch
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "Timeout"), worksheet.Name);
            }

            // Same case-insensitive policy lookup as the other sheets. Column 7 is read again
            // below for the text of the issue.
            alarmImport.NotificationPolicy =
                Helpers.SharedItemsProvider.NotificationPolicies.FirstOrDefault(n =>
                                                                                    n.Name.Equals(
                                                                                                  worksheet.Cells[row, 7]
                                                                                                           .GetValue()
                                                                                                           .Value.RawValue,
                                                                                                  StringComparison.InvariantCultureIgnoreCase));

            if (alarmImport.NotificationPolicy == null)
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportNotificationPolicyNotFound, worksheet.Cells[row, 7].GetValue().Value.RawValue), worksheet.Name);
            }

            if (string.IsNullOrEmpty(alarmImport.ItemId))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "ItemId"), worksheet.Name);
            }

            if (string.IsNullOrEmpty(alarmImport.ItemName))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "Name"), worksheet.Name);
            }

            return alarmImport;

        }

        /// <summary>
        /// Shared by the Boolean, ValueMatch and Level parsers. Each failed check adds its own
        /// issue, so one row can produce up to three entries here.
        /// </summary>
        private void ValidateExcelItem(AlarmImport alarmImport, int row, Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet, string notificationPolicyName)
        {
            if (alarmImport.NotificationPolicy == null)
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportNotificationPolicyNotFound, notificationPolicyName), worksheet.Name);
            }

            if (string.IsNullOrEmpty(alarmImport.ItemId))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "ItemId"), worksheet.Name);
            }

            if (string.IsNullOrEmpty(alarmImport.ItemName))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "ItemName"), worksheet.Name);
            }
        }

        /// <summary>
        /// BitIndex must be non-negative unless BitPick is All; for example, a non-All BitPick with
        /// BitIndex -1 is reported. Each ack-sync field is required only when EnableAckSync is
        /// true.
        /// </summary>
        private void ValidateExcelBooleanAlarm(AlarmImport alarmImport, int row, Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet)
        {
            if (alarmImport.BitPick != Business.Enumerations.BitPickOption.All && alarmImport.BitIndex < 0)
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "BitIndex"), worksheet.Name);
            }

            if (alarmImport.BooleanAlarm.EnableAckSync && string.IsNullOrEmpty(alarmImport.BooleanAlarm.AckSyncReadItemId))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "AckSyncReadItemId"), worksheet.Name);
            }
            // Reads column 16 again, the same cell the parser's initializer used, before checking
            // it.
            alarmImport.BooleanAlarm.AckSyncReadAckedValue = worksheet.Cells[row, 16].GetValue().Value.RawValue;
            if (alarmImport.BooleanAlarm.EnableAckSync && string.IsNullOrEmpty(alarmImport.BooleanAlarm.AckSyncReadAckedValue))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "AckSyncReadAckedValue"), worksheet.Name);
            }

            alarmImport.BooleanAlarm.AckSyncWriteItemId = worksheet.Cells[row, 17].GetValue().Value.RawValue;
            if (alarmImport.BooleanAlarm.EnableAckSync && string.IsNullOrEmpty(alarmImport.BooleanAlarm.AckSyncWriteItemId))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "AckSyncWriteItemId"), worksheet.Name);
            }
            alarmImport.BooleanAlarm.AckSyncWriteAckedValue = worksheet.Cells[row, 18].GetValue().Value.RawValue;
            if (alarmImport.BooleanAlarm.EnableAckSync && string.IsNullOrEmpty(alarmImport.BooleanAlarm.AckSyncWriteAckedValue))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "AckSyncWriteAckedValue"), worksheet.Name);
            }
        }

        /// <summary>
        /// Same ack-sync checks as the Boolean version, using the ValueMatch columns, which sit one
        /// lower (15 to 17).
        /// </summary>
        private void ValidateExcelValueMatchAlarm(AlarmImport alarmImport, int row, Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet)
        {
            if (alarmImport.ValueMatchAlarm.EnableAckSync && string.IsNullOrEmpty(alarmImport.ValueMatchAlarm.AckSyncReadItemId))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "AckSyncReadItemId"), worksheet.Name);
            }
            alarmImport.ValueMatchAlarm.AckSyncReadAckedValue = worksheet.Cells[row, 15].GetValue().Value.RawValue;
            if (alarmImport.ValueMatchAlarm.EnableAckSync && string.IsNullOrEmpty(alarmImport.ValueMatchAlarm.AckSyncReadAckedValue))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "AckSyncReadAckedValue"), worksheet.Name);
            }

            alarmImport.ValueMatchAlarm.AckSyncWriteItemId = worksheet.Cells[row, 16].GetValue().Value.RawValue;
            if (alarmImport.ValueMatchAlarm.EnableAckSync && string.IsNullOrEmpty(alarmImport.ValueMatchAlarm.AckSyncWriteItemId))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "AckSyncWriteItemId"), worksheet.Name);
            }
            alarmImport.ValueMatchAlarm.AckSyncWriteAckedValue = worksheet.Cells[row, 17].GetValue().Value.RawValue;
            if (alarmImport.ValueMatchAlarm.EnableAckSync && string.IsNullOrEmpty(alarmImport.ValueMatchAlarm.AckSyncWriteAckedValue))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "AckSyncWriteAckedValue"), worksheet.Name);
            }
        }

        /// <summary>
        /// Only enabled sub-alarms need a condition value; disabled ones may leave it blank. All
        /// four checks report the same field name, so the issue text does not say which threshold
        /// failed.
        /// </summary>
        private void ValidateExcelLevelAlarm(AlarmImport alarmImport, int row, Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet)
        {
            if ((alarmImport.HiHiAlarm?.EnableAlarm ?? false) && string.IsNullOrEmpty(alarmImport.HiHiAlarm.AlarmConditionValue))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "AlarmConditionValue"), worksheet.Name);
            }

            if ((alarmImport.HiAlarm?.EnableAlarm ?? false) && string.IsNullOrEmpty(alarmImport.HiAlarm.AlarmConditionValue))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "AlarmConditionValue"), worksheet.Name);
            }

            if ((alarmImport.LoAlarm?.EnableAlarm ?? false) && string.IsNullOrEmpty(alarmImport.LoAlarm.AlarmConditionValue))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "AlarmConditionValue"), worksheet.Name);
            }

            if ((alarmImport.LoLoAlarm?.EnableAlarm ?? false) && string.IsNullOrEmpty(alarmImport.LoLoAlarm.AlarmConditionValue))
            {
                AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportInvalidValue, "AlarmConditionValue"), worksheet.Name);
            }
        }

        /// <summary>
        /// Splits the cell on semicolons, trims each part, skips empty parts and looks up each name
        /// ignoring case. "Pump; Tank ;" gives Pump and Tank, and the trailing empty part is
        /// ignored. An unknown name is reported and left out. A name listed twice appears twice in
        /// the result; AddObjectsToParent skips the repeat by id.
        /// </summary>
        private List<ILabel> GetExcelLabels(Telerik.Windows.Documents.Spreadsheet.Model.Worksheet worksheet, int row, int col)
        {
            var labels = new List<ILabel>();
            foreach (var labelName in worksheet.Cells[row, col].GetValue().Value.RawValue.Split(';'))
            {
                var label = labelName.Trim();
                if (string.IsNullOrEmpty(label))
                {
                    continue;
                }

                var alarmLabel = Helpers.SharedItemsProvider
                                        .Labels.FirstOrDefault(l => l.Name.Equals(label, StringComparison.InvariantCultureIgnoreCase));
                if (alarmLabel != null)
                {
                    labels.Add(alarmLabel);
                }
                else
                {
                    AddImportIssue(row, string.Format(Resources.OpcStringResources.Message_ImportLabelNotFound, label), worksheet.Name);
                }
            }

            return labels;
        }

        /// <summary>
        /// Runs the add on the UI thread, because the sheet parsers call this from the thread pool.
        /// The location is the sheet name followed by the one-based row, so row index 4 shows as
        /// the sheet name followed by ": 5".
        /// </summary>
        private async void AddImportIssue(int rowIndex, string description, string worksheetName)
        {
            await TELTATRA.BusinessCore.Extensions.Run.OnUI(() =>
                                                 {
                                                     OpcImportIssues.Add(new ImportIssues($"{worksheetName}: {rowIndex + 1}", description));
                                                 });
        }

        /// <summary>
        /// Opens the file read-only with FileShare.ReadWrite, so a workbook still open for writing
        /// in another program can be read. The await is inside the using block, so the stream stays
        /// open until Import finishes on the worker thread.
        /// </summary>
        private async Task<Telerik.Windows.Documents.Spreadsheet.Model.Workbook> LoadExcelFile()
        {
            var formatProvider = new XlsxFormatProvider();
            using (var inputStream = new System.IO.FileStream(ExcelFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                return await Task.Run(() => formatProvider.Import(inputStream));
            }
        }

        #endregion

        #region Database Import

        /// <summary>
        /// Lists the databases on SqlServerName, keeps names ending in OPCDA (ignoring case) and
        /// selects the first. IsDbConnected is true exactly when at least one such name exists, so
        /// a reachable server with no matching database counts as not connected. With isInitialize
        /// true, as from the IsDbImport setter, a failure is logged without a dialog. Returns the
        /// resulting IsDbConnected.
        /// </summary>
        public async Task<bool> FetchDatabaseNames(bool isInitialize = false)
        {
            try
            {
                IsBusy = true;
                // Cleared at the start of every attempt.
                TestConnectionNotes = "";
                
                DatabaseNames.Clear();
                // Credentials are sent only when IsSpecifyUser is on; otherwise both are empty
                // strings.
                var names = await SqlHelper.GetDatabaseNames(SqlServerName, IsSpecifyUser ? Username : "", IsSpecifyUser ? Password : "");
                DatabaseNames.AddRange(names.Where(d => d.EndsWith("OPCDA", StringComparison.InvariantCultureIgnoreCase)));
                // FirstOrDefault gives null when nothing matched, which keeps the first page
                // disabled.
                DatabaseName = DatabaseNames.FirstOrDefault();

                IsDbConnected = DatabaseNames.Count > 0;
                EvaluateSelectedImportStepCanGoNext();
            }
            catch (Exception ex)
            {
                if (!isInitialize)
                {
                    DialogHelper.DisplayDialog(Resources.OpcStringResources.Label_ImportError, ex.Message, DialogStyle.CLOSE);
                }

                Logger.LogException(ex);
                IsDbConnected = false;
            }
            finally
            {
                IsBusy = false;
            }
            return IsDbConnected;
        }

        /// <summary>
        /// Queries the server again with the current credentials. It returns the database
        /// alarm-options page as the next step only if the selected name is still listed. A missing
        /// name or an exception returns a default GenericResult, and an exception also shows a
        /// dialog.
        /// </summary>
        public async Task<GenericResult<Common.ImportStep>> VerifyDbSettings()
        {
            try
            {
                // First verify the selected database can connect, if not don't 
                var names = await SqlHelper.GetDatabaseNames(SqlServerName, IsSpecifyUser ? Username : "", IsSpecifyUser ? Password : "");
                // Membership is checked against the names returned now, not the cached
                // DatabaseNames list.
                return names.Contains(DatabaseName) 
                    ? new GenericResult<Common.ImportStep>(_dynamicStep02DbAlarmOptions) 
                    : new GenericResult<Common.ImportStep>();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                DialogHelper.DisplayDialog(Resources.OpcStringResources.Label_ImportError, ex.Message, DialogStyle.CLOSE);
                return new GenericResult<Common.ImportStep>();
            }
        }

        /// <summary>
        /// Replaces the contents of AvailableItems and SelectedAlarms with the rows SqlHelper
        /// returns. IsDbBooleanAlarms picks Boolean-alarm rows; otherwise no-alarm rows are loaded.
        /// On failure both lists are left empty, and EvaluateCanImport is skipped, so the last
        /// page's CanGoNext keeps its earlier value.
        /// </summary>
        private async Task GetItemsFromDatabase()
        {
            try
            {
                IsBusy = true;
                AvailableItems.Clear();
                SelectedAlarms.Clear();

                List<AlarmImport> alarmImports;
                if (IsDbBooleanAlarms)
                {
                    alarmImports = await SqlHelper.GetItemsForBooleanAlarms(SqlServerName, DatabaseName, IsSpecifyUser ? Username : "", IsSpecifyUser ? Password : "");
                }
                else
                {
                    alarmImports = await SqlHelper.GetItemsForNoAlarms(SqlServerName, DatabaseName, IsSpecifyUser ? Username : "", IsSpecifyUser ? Password : "");
                }

                SelectedAlarms.AddRange(alarmImports);
                EvaluateCanImport();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                DialogHelper.DisplayDialog(Resources.OpcStringResources.Label_ImportError, ex.Message, DialogStyle.CLOSE);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region AlarmImport to Alarm Methods

        /// <summary>
        /// Builds the AlarmImport for one browsed item from the page's current settings. With None
        /// selected it is a Reporting entry. Otherwise it is a Boolean alarm with condition "0",
        /// using NotEqual when NotZero is selected and Equal in every other case. Policy and labels
        /// apply to both kinds. Labels.ToList makes a new list, so a later
        /// ResetAlarmConfigurationUi does not empty alarms already built.
        /// </summary>
        public AlarmImport CreateAlarmForServerImport(IImportItemView importItem)
        {
            var alarmImport = new AlarmImport
            {
                ItemId = importItem.ItemId,
                ItemName = importItem.Name 
            };

            if (IsAlarmOnNoneSelected)
            {
                alarmImport.AlarmType = ImportAlarmType.Reporting;
            }
            else
            {
                alarmImport.AlarmType = ImportAlarmType.Boolean;
                alarmImport.BooleanAlarm = new AlarmDetailImport
                {
                    AlarmDetailsType = Business.Enumerations.AlarmDetailsType.Boolean,
                    Operator = IsAlarmOnNotZeroSelected ? Business.Enumerations.ComparisionOperator.NotEqual : Business.Enumerations.ComparisionOperator.Equal,
                    AlarmConditionValue = "0",
                    EnableAlarm = true, // We need to set this manually since we don't know which is the editing severity
                };
            }
            alarmImport.NotificationPolicy = SelectedNotificationPolicy;
            alarmImport.Labels = Labels.ToList();

            return alarmImport;
        }

        #endregion

        #region Misc.

        /// <summary>
        /// Returns the user's yes or no answer. For Excel imports, Import clears the source's items
        /// and watchdogs, which is why this prompt comes first.
        /// </summary>
        private static async Task<bool> PromptUserToDeleteExistingItems()
        {
            return await DialogHelper.PromptUserAsync(Resources.OpcStringResources.Message_ImportPromptDeleteItems);
        }

        /// <summary>
        /// Back-navigation handler for the first page. Resetting through InitCommon discards loaded
        /// items, alarms and issues.
        /// </summary>
        private void NavigateToImportSelection()
        {
            InitCommon();
        }

        /// <summary>
        /// Handler for leaving the first page. Server and CSV loads keep Succeeded true, and CSV
        /// may put the error page in Result. Excel asks first: if the user declines, Succeeded
        /// becomes false; if the user agrees, the method takes GetItemsFromExcelFile's result as a
        /// whole. Db returns VerifyDbSettings directly.
        /// </summary>
        private async Task<GenericResult<Common.ImportStep>> ProcessImportSelection()
        {
            var retValue = new GenericResult<Common.ImportStep>{ Succeeded = true};

            switch (ImportType)
            {
                case ImportType.Server:
                    // Result stays null, so server browsing adds no extra page.
                    await GetItemsFromOpc();
                    break;

                case ImportType.Csv:
                    retValue.Result = await GetItemsFromCsv();
                    break;

                case ImportType.Excel:
                    // If the user declines, SelectedAlarms is left untouched and the method
                    // reports Succeeded false.
                    var result = await PromptUserToDeleteExistingItems();
                    if (result)
                    {
                        retValue = await GetItemsFromExcelFile();
                    }
                    else
                    {
                        retValue.Succeeded = result;
                    }
                    break;

                case ImportType.Db:
                    return await VerifyDbSettings();
            }

            return retValue;
        }

        /// <summary>
        /// Reports success even when GetItemsFromDatabase caught an error. In that case the error
        /// appears only in the dialog that GetItemsFromDatabase shows.
        /// </summary>
        private async Task<GenericResult<Common.ImportStep>> ProcessDatabaseImportTypeSelection()
        {
            try
            {
                IsBusy = true;
                await GetItemsFromDatabase();
                return new GenericResult<Common.ImportStep> { Succeeded = true };
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs the import. For Excel it first clears the source's existing items and watchdogs. It
        /// then reports counts, converts SelectedAlarms on a worker thread, sets the percent to 100
        /// and appends the completion text. Example for Excel with two enabled Boolean rows, one
        /// Level row with HiHi and Lo enabled, and one watchdog: three items, four alarms, one
        /// watchdog.
        /// </summary>
        public async Task Import()
        {
            IsImporting = true;
            ImportPercent = 0;

            if (IsExcelImport)
            {
                DeleteExistingItemsAndAlarms();
                ImportProgress = string.Format(Resources.OpcStringResources.Message_ImportingXItemsXAlarmsXWatchdogs,
                    SelectedAlarms.Count(a => a.AlarmType != ImportAlarmType.Watchdog), GetSelectedAlarmCount(), SelectedAlarms.Count(a => a.AlarmType == ImportAlarmType.Watchdog));
            }
            else
            {
                // Here SelectedAlarms.Count is used whole as the item count.
                ImportProgress = string.Format(Resources.OpcStringResources.Message_ImportingXItemsXAlarms, SelectedAlarms.Count, GetSelectedAlarmCount());
            }

            // Task.Run keeps the UI responsive. AddObjectsToParent returns to the UI thread only
            // for the collection changes.
            await Task.Run(async () => await AddObjectsToParent());

            // Set explicitly so the bar ends at 100, even when SelectedAlarms was empty and the
            // loop never updated it.
            ImportPercent = 100;
            ImportProgress += Environment.NewLine + Resources.OpcStringResources.Message_ImportComplete;

            IsImporting = false;
        }

        /// <summary>
        /// Counts how many alarms are selected and will be imported.
        /// </summary>
        private int GetSelectedAlarmCount()
        {
            // Boolean and ValueMatch rows count once when their detail is enabled. A Level row
            // counts once per enabled sub-alarm, up to four. Reporting and watchdog rows add
            // nothing. Example: a Level row with HiHi, Hi and LoLo enabled adds 3.
            int alarmCount = 0;
            alarmCount += SelectedAlarms.Count(a => a.AlarmType == ImportAlarmType.Boolean
                                                    && (a.BooleanAlarm?.EnableAlarm ?? false));

            alarmCount += SelectedAlarms.Count(a => a.AlarmType == ImportAlarmType.ValueMatch
                                                    && (a.ValueMatchAlarm?.EnableAlarm ?? false));

            alarmCount += SelectedAlarms.Count(a => a.AlarmType == ImportAlarmType.Level
                                                    && (a.HiHiAlarm?.EnableAlarm ?? false));

            alarmCount += SelectedAlarms.Count(a => a.AlarmType == ImportAlarmType.Level
                                                    && (a.HiAlarm?.EnableAlarm ?? false));

            alarmCount += SelectedAlarms.Count(a => a.AlarmType == ImportAlarmType.Level
                                                    && (a.LoLoAlarm?.EnableAlarm ?? false));

            alarmCount += SelectedAlarms.Count(a => a.AlarmType == ImportAlarmType.Level
                                                    && (a.LoAlarm?.EnableAlarm ?? false));

            return alarmCount;
        }

        /// <summary>
        /// Called only from Import for Excel imports, after the user has agreed in
        /// PromptUserToDeleteExistingItems.
        /// </summary>
        private void DeleteExistingItemsAndAlarms()
        {
            _opcSource.Items.Clear();
            _opcSource.Watchdogs.Clear();
        }

        /// <summary>
        /// Converts each SelectedAlarms entry in order. Watchdogs become WatchdogEdit objects and
        /// are added to the source one at a time on the UI thread. Every other entry becomes an
        /// ItemEdit, collected in a local list and added in one batch at the end. Progress is
        /// updated after each entry, whatever its kind.
        /// </summary>
        private async Task AddObjectsToParent()
        {
            var processedCount = 0;
            var totalCount = SelectedAlarms.Count;
            var items = new List<ItemEdit>(totalCount);
            foreach (var thisAlarmImport in SelectedAlarms)
            {
                ItemEdit item;
                if (thisAlarmImport.AlarmType == ImportAlarmType.Watchdog)
                {
                    // A new WatchdogEdit with a fresh id. ParentId ties it to the edited source.
                    var newWatchdog = (await WatchdogEdit.CreateAsync(Guid.NewGuid())).ValidResult;
                    newWatchdog.ParentId = _opcSource.Id;
                    newWatchdog.Name = thisAlarmImport.Name;
                    newWatchdog.ItemId = thisAlarmImport.ItemId;
                    newWatchdog.Description = thisAlarmImport.Description;
                    newWatchdog.ActiveDescription = thisAlarmImport.ActiveDescription;
                    newWatchdog.InactiveDescription = thisAlarmImport.InactiveDescription;
                    newWatchdog.NotificationPolicyId = thisAlarmImport.NotificationPolicy.Id;
                    newWatchdog.Severity = thisAlarmImport.Severity;
                    newWatchdog.Timeout = thisAlarmImport.Timeout;
                    // Labels already linked by id are skipped, so a label listed twice in the
                    // sheet is linked once.
                    foreach (var label in thisAlarmImport.Labels)
                    {
                        if (!newWatchdog.LabelsAssociation.Any(l => l.LabelId == label.Id))
                        {
                            newWatchdog.LabelsAssociation.AddNew().LabelId = label.Id;
                        }
                    }

                    // Watchdogs reach the source immediately, not batched like items.
                    await Run.OnUI(() => _opcSource.Watchdogs.Add(newWatchdog));
                }
                else
                {
                    // A new item with a fresh id. Every scalar field is copied from the import
                    // entry, including ones its type may not use, such as BitPick on a Level row.
                    item = (await ItemEdit.CreateWithChildrenAsync(Guid.NewGuid())).ValidResult;
                    item.ParentId = _opcSource.Id;
                    item.ItemId = thisAlarmImport.ItemId;
                    item.Name = thisAlarmImport.Name;
                    item.AlarmDelay = thisAlarmImport.AlarmDelay;
                    item.BitIndex = thisAlarmImport.BitIndex;
                    item.BitPick = thisAlarmImport.BitPick;
                    item.DeadbandOption = thisAlarmImport.DeadbandOption;
                    item.DeadbandValue = thisAlarmImport.DeadbandValue;
                    item.Description = thisAlarmImport.Description;
                    item.Units = thisAlarmImport.Units;
                    foreach (var label in thisAlarmImport.Labels)
                    {
                        if (!item.LabelsAssociation.Any(l => l.LabelId == label.Id))
                        {
                            item.LabelsAssociation.AddNew().LabelId = label.Id;
                        }
                    }

                    // The cast converts by underlying numeric value, so ImportAlarmType and
                    // AlarmType must keep matching values for this mapping to hold.
                    item.Type = (Business.Enumerations.AlarmType)thisAlarmImport.AlarmType;

                    // Only set these if the user wanted alarms on those items
                    if (item.Type != Business.Enumerations.AlarmType.ReportingOnly)
                    {
                        // A missing policy gets a fresh random id, so every non-reporting item
                        // carries some policy id.
                        if (thisAlarmImport.NotificationPolicy != null)
                        {
                            item.NotificationPolicyId = thisAlarmImport.NotificationPolicy.Id;
                        }
                        else
                        {
                            item.NotificationPolicyId = Guid.NewGuid();
                        }
                    }

                    // Only the detail block that matches the item type is copied; the other blocks
                    // keep the values the new item was created with.
                    if (item.Type == Business.Enumerations.AlarmType.Boolean)
                    {
                        item.BooleanAlarm.Type = Business.Enumerations.AlarmDetailsType.Boolean;
                        item.BooleanAlarm.Operator = thisAlarmImport.BooleanAlarm.Operator;
                        item.BooleanAlarm.AlarmConditionValue = thisAlarmImport.BooleanAlarm.AlarmConditionValue;
                        item.BooleanAlarm.EnableAckSync = thisAlarmImport.BooleanAlarm.EnableAckSync;
                        item.BooleanAlarm.AckSyncReadItemId = thisAlarmImport.BooleanAlarm.AckSyncReadItemId;
                        item.BooleanAlarm.AckSyncReadAckedValue = thisAlarmImport.BooleanAlarm.AckSyncReadAckedValue;
                        item.BooleanAlarm.AckSyncWriteAckedValue = thisAlarmImport.BooleanAlarm.AckSyncWriteAckedValue;
                        item.BooleanAlarm.AckSyncWriteItemId = thisAlarmImport.BooleanAlarm.AckSyncWriteItemId;
                        item.BooleanAlarm.ActiveDescription = thisAlarmImport.BooleanAlarm.ActiveDescription;
                        item.BooleanAlarm.InactiveDescription = thisAlarmImport.BooleanAlarm.InactiveDescription;
                        item.BooleanAlarm.Severity = thisAlarmImport.BooleanAlarm.Severity;
                        item.BooleanAlarm.EnableValueSubstitution = thisAlarmImport.BooleanAlarm.EnableValueSubstitution;
                        item.BooleanAlarm.ValueSubstitutionItemId = thisAlarmImport.BooleanAlarm.ValueSubstitutionItemId;
                    }

                    if (item.Type == Business.Enumerations.AlarmType.ValueMatch)
                    {
                        item.ValueMatchAlarm.Type = Business.Enumerations.AlarmDetailsType.ValueMatch;
                        item.ValueMatchAlarm.Operator = thisAlarmImport.ValueMatchAlarm.Operator;
                        item.ValueMatchAlarm.AlarmConditionValue = thisAlarmImport.ValueMatchAlarm.AlarmConditionValue;
                        item.ValueMatchAlarm.EnableAckSync = thisAlarmImport.ValueMatchAlarm.EnableAckSync;
                        item.ValueMatchAlarm.AckSyncReadItemId = thisAlarmImport.ValueMatchAlarm.AckSyncReadItemId;
                        item.ValueMatchAlarm.AckSyncReadAckedValue = thisAlarmImport.ValueMatchAlarm.AckSyncReadAckedValue;
                        item.ValueMatchAlarm.AckSyncWriteAckedValue = thisAlarmImport.ValueMatchAlarm.AckSyncWriteAckedValue;
                        item.ValueMatchAlarm.AckSyncWriteItemId = thisAlarmImport.ValueMatchAlarm.AckSyncWriteItemId;
                        item.ValueMatchAlarm.ActiveDescription = thisAlarmImport.ValueMatchAlarm.ActiveDescription;
                        item.ValueMatchAlarm.InactiveDescription = thisAlarmImport.ValueMatchAlarm.InactiveDescription;
                        item.ValueMatchAlarm.Severity = thisAlarmImport.ValueMatchAlarm.Severity;
                        item.ValueMatchAlarm.EnableValueSubstitution = thisAlarmImport.ValueMatchAlarm.EnableValueSubstitution;
                        item.ValueMatchAlarm.ValueSubstitutionItemId = thisAlarmImport.ValueMatchAlarm.ValueSubstitutionItemId;
                    }

                    if (item.Type == Business.Enumerations.AlarmType.Level)
                    {
                        // Disabled sub-alarms are left untouched and keep the new item's defaults.
                        if (thisAlarmImport.HiHiAlarm?.EnableAlarm ?? false)
                        {
                            item.HiHiAlarm.EnableAlarm = thisAlarmImport.HiHiAlarm.EnableAlarm;
                            item.HiHiAlarm.AlarmConditionValue = thisAlarmImport.HiHiAlarm.AlarmConditionValue;
                            item.HiHiAlarm.ActiveDescription = thisAlarmImport.HiHiAlarm.ActiveDescription;
                            item.HiHiAlarm.InactiveDescription = thisAlarmImport.HiHiAlarm.InactiveDescription;
                            item.HiHiAlarm.Severity = thisAlarmImport.HiHiAlarm.Severity;
                        }

                        if (thisAlarmImport.HiAlarm?.EnableAlarm ?? false)
                        {
                            item.HiAlarm.EnableAlarm = thisAlarmImport.HiAlarm.EnableAlarm;
                            item.HiAlarm.AlarmConditionValue = thisAlarmImport.HiAlarm.AlarmConditionValue;
                            item.HiAlarm.ActiveDescription = thisAlarmImport.HiAlarm.ActiveDescription;
                            item.HiAlarm.InactiveDescription = thisAlarmImport.HiAlarm.InactiveDescription;
                            item.HiAlarm.Severity = thisAlarmImport.HiAlarm.Severity;
                        }

                        if (thisAlarmImport.LoAlarm?.EnableAlarm ?? false)
                        {
                            item.LoAlarm.EnableAlarm = thisAlarmImport.LoAlarm.EnableAlarm;
                            item.LoAlarm.AlarmConditionValue = thisAlarmImport.LoAlarm.AlarmConditionValue;
                            item.LoAlarm.ActiveDescription = thisAlarmImport.LoAlarm.ActiveDescription;
                            item.LoAlarm.InactiveDescription = thisAlarmImport.LoAlarm.InactiveDescription;
                            item.LoAlarm.Severity = thisAlarmImport.LoAlarm.Severity;
                        }

                        if (thisAlarmImport.LoLoAlarm?.EnableAlarm ?? false)
                        {
                            item.LoLoAlarm.EnableAlarm = thisAlarmImport.LoLoAlarm.EnableAlarm;
                            item.LoLoAlarm.AlarmConditionValue = thisAlarmImport.LoLoAlarm.AlarmConditionValue;
                            item.LoLoAlarm.ActiveDescription = thisAlarmImport.LoLoAlarm.ActiveDescription;
                            item.LoLoAlarm.InactiveDescription = thisAlarmImport.LoLoAlarm.InactiveDescription;
                            item.LoLoAlarm.Severity = thisAlarmImport.LoLoAlarm.Severity;
                        }
                    }

                    items.Add(item);
                }

                processedCount++;
                // Integer percentage of entries done; with 3 entries it goes 33, 66, 100.
                // totalCount cannot be zero here, because the loop body runs only when there is at
                // least one entry.
                ImportPercent = (int)(100 * ((double)processedCount / totalCount));
            }

            // This is a hack to bust loose the list and let it continue adding the other items
            // Otherwise icons like the green checkmark don't work (the item is selected but not "saved")
            var tempItem = (await ItemEdit.CreateAsync()).Result;
            // All source changes happen in one UI-thread call: first the batch add, then the
            // temporary item added and removed at once.
            await Run.OnUI(() =>
            {
                _opcSource.Items.AddRange(items.ToArray(), true);
                _opcSource.Items.Add(tempItem);
                _opcSource.Items.Remove(tempItem);
            });
        }

        #endregion Misc.
    }
}
