/*
 * A view model for editing one source's settings, backed by the source model in `Model`. It
 * exposes that model's connection settings to the view, with OPC DA machine and server browse
 * dialogs and certificate dialogs. It keeps three view-side lists or wrappers built from the
 * model: watchdogs, the health alarm, and items. These are rebuilt whenever the base class
 * refreshes or replaces the model. Edits to those lists flow back into the model, and import,
 * export, duplicate and delete all work on the model and the view list together. Busy flags and
 * busy texts are set around each slow step so the view can show progress.
 */
using Csla.Rules;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Data;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.PresentationCore;
using TELTATRA.PresentationCore.Controls.CollectionSelector;
using TELTATRA.PresentationCore.Enumerations;
using TELTATRA.PresentationCore.Helpers;
using TELTATRA.PresentationCore.Layouts.Elements;
using TELTATRA.PresentationCore.Resources;
using TELTATRA.PresentationCore.ViewModels;
using TELTATRA.PresentationCore.Workspaces;
using TELTATRA.Source.Opc.Business.Commands;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Business.Licensing;
using TELTATRA.Source.Opc.Business.OpcDaBrowse;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.UI.WPF.Resources;
using TELTATRA.Source.Opc.UI.WPF.Source.Controls;
using TELTATRA.Source.Opc.UI.WPF.Source.Controls.Items;
using TELTATRA.Source.Opc.UI.WPF.Source.Controls.NetworkComputers;
using TELTATRA.Source.Opc.UI.WPF.Source.Controls.ServerView;
using TELTATRA.Source.Opc.UI.WPF.Source.Controls.SourceTemplate;
using TELTATRA.Source.Opc.UI.WPF.Source.Export;
using TELTATRA.Source.Opc.UI.WPF.Source.Import;
using TELTATRA.Source.Opc.UI.WPF.Source.Import.Common;
using Colors = System.Windows.Media.Colors;

namespace TELTATRA.Source.Opc.UI.WPF.Source
{
    public class SourceEditVm : Win911ObjectViewModelBase<SourceEditVm, SourceEdit, LicenseView>
    {
        #region Licensing

        public override PresentationCore.Licensing.LicenseInfoBase<LicenseView> ModuleLicenseInfo => LicenseInfo.Singleton;

        #endregion

        #region Overrides

        /// <summary>
        /// Runs on every model property change. It rebuilds the wrapper that matches the changed
        /// property, then re-raises the derived flags and counts, since any edit can change broken
        /// rules and validity. A null argument returns before the base handler is called.
        /// </summary>
        protected override void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null)
                return;

            if (e.PropertyName == "Watchdogs")
            {
                // The handler is detached first because rebuilding clears the view list. With the
                // handler attached, that clear would remove every model watchdog.
                Watchdogs.CollectionChanged -= HandleWatchdogsCollectionChanged;
                RebuildWatchdogs();
                Watchdogs.CollectionChanged += HandleWatchdogsCollectionChanged;
            }

            if (e.PropertyName == "HealthAlarm")
            {
                RebuildHealthAlarm();
            }

            // The credential fields shown in the view depend on the authentication type, so all
            // four visibility flags are re-raised together.
            if (e.PropertyName == "Authentication")
            {
                OnPropertyChanged(nameof(UserNameVisible));
                OnPropertyChanged(nameof(FileNameVisible));
                OnPropertyChanged(nameof(PasswordVisible));
                OnPropertyChanged(nameof(BrowseFileVisible));
            }

            if (e.PropertyName == "IsUAServer")
            {
                OnPropertyChanged(nameof(IsUaServer));
                OnPropertyChanged(nameof(IsDaServer));
            }

            // These derived values are raised for every property name, not just the ones handled
            // above.
            OnPropertyChanged(nameof(CanTestConnection));
            OnPropertyChanged(nameof(IsValid));
            OnPropertyChanged(nameof(IsImportValid));
            OnPropertyChanged(nameof(IsFiltered));
            OnPropertyChanged(nameof(FilteredCount));
            OnPropertyChanged(nameof(CountsOfItems));

            base.ModelPropertyChanged(sender, e);
        }

        /// <summary>
        /// Called after the base class loads or replaces the model. It rebuilds both the health
        /// alarm wrapper and the watchdog wrappers from the new model. It then raises every derived
        /// property, because the view may still show values from the previous model.
        /// </summary>
        protected override void OnRefreshed()
        {
            if (Model == null)
            {
                return;
            }

            // Same detach, rebuild, reattach order as in ModelPropertyChanged, so clearing the
            // list does not delete the model's watchdogs.
            Watchdogs.CollectionChanged -= HandleWatchdogsCollectionChanged;

            RebuildHealthAlarm();

            RebuildWatchdogs();

            Watchdogs.CollectionChanged += HandleWatchdogsCollectionChanged;

            OnPropertyChanged(nameof(Watchdogs));
            OnPropertyChanged(nameof(HealthAlarm));
            OnPropertyChanged(nameof(UserNameVisible));
            OnPropertyChanged(nameof(FileNameVisible));
            OnPropertyChanged(nameof(BrowseFileVisible));
            OnPropertyChanged(nameof(PasswordVisible));
            OnPropertyChanged(nameof(IsValid));
            OnPropertyChanged(nameof(IsImportValid));
            OnPropertyChanged(nameof(IsUaServer));
            OnPropertyChanged(nameof(IsDaServer));
            OnPropertyChanged(nameof(IsFiltered));
            OnPropertyChanged(nameof(FilteredCount));
            OnPropertyChanged(nameof(CountsOfItems));

            base.OnRefreshed();
        }
        /// <summary>
        /// Before saving, the current items/details tab choice is copied into the static
        /// gIsItemsView. That lets the choice outlive this instance. A deleted model skips the
        /// copy.
        /// </summary>
        protected override async Task ExecuteSaveAsync(bool replaceModel = true)
        {
            if (Model != null && !Model.IsDeleted)
            {
                gIsItemsView = IsItemsView;
            }

            await base.ExecuteSaveAsync(replaceModel);
        }

        /// <summary>
        /// Holds the workspace busy indicator on until WaitUntilNotBusyCommand completes, and only
        /// then lets the base class run the refresh factory. Exceptions from the wait are
        /// swallowed, and the indicator is always cleared, so the refresh still runs.
        /// </summary>
        protected override async Task<SourceEdit> RefreshAsync<TF>(Func<Task<SourceEdit>> factory)
        {
            try
            {
                SourceManagementWorkspace.Instance.BusyIndicator.IsBusy = true;

                var isBusyTask = WaitUntilNotBusyCommand.ExecuteAsync();

                // The task is polled rather than awaited so the indicator can be forced back on
                // every 100 ms. Other code may switch it off meanwhile. For example, a wait
                // lasting 1 s checks about ten times.
                while (!isBusyTask.IsCompleted)
                {
                    if (!SourceManagementWorkspace.Instance.BusyIndicator.IsBusy)
                    {
                        SourceManagementWorkspace.Instance.BusyIndicator.IsBusy = true;
                    }

                    await Task.Delay(100);
                }
            }
            catch (Exception) { }
            finally
            {
                SourceManagementWorkspace.Instance.BusyIndicator.IsBusy = false;
            }


            return await base.RefreshAsync<TF>(factory);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The text shown on the item grid's busy overlay. DeleteItems and LoadItems switch it
        /// between the deleting and loading labels.
        /// </summary>
        public string OpcItemEditBusyContent
        {
            get => _opcItemEditBusyContent;
            set
            {
                SetProperty(ref _opcItemEditBusyContent, value);
                OnPropertyChanged(nameof(OpcItemEditBusyContent));
            }
        }
        private bool _isSourceDetailsView = true;
        private string _opcItemEditBusyContent;

        public bool IsFiltered
        {
            get => _isFiltered;
            set
            {
                _isFiltered = value;
                OnPropertyChanged(nameof(IsFiltered));
            }
        }

        public int FilteredCount
        {
            get => _filteredCount;
            set
            {
                _filteredCount = value;
                OnPropertyChanged(nameof(FilteredCount));
            }
        }

        private bool _isFiltered;
        private int _filteredCount;

        /// <summary>
        /// Builds the item count label from Items.Count. For example, with IsFiltered true,
        /// FilteredCount 5 and 20 items, it yields "5 {Label_Of} 20 {Label_Items}". When unfiltered
        /// it yields "20 {Label_Items}".
        /// </summary>
        public string CountsOfItems
        {
            get
            {
                if (IsFiltered)
                {
                    return $"{FilteredCount} {OpcStringResources.Label_Of} {Items.Count} {OpcStringResources.Label_Items}";
                }
                else
                {
                    return $"{Items.Count} {OpcStringResources.Label_Items}";
                }
            }
        }

        public bool IsSourceDetailsView
        {
            get => _isSourceDetailsView;
            set
            {
                _isSourceDetailsView = value;
                OnPropertyChanged(nameof(IsSourceDetailsView));
            }
        }

        public bool IsItemsView
        {
            get => _isItemsView;
            set
            {
                _isItemsView = value;
                OnPropertyChanged(nameof(IsItemsView));
            }
        }
        private bool _isItemsView = false;

        /// <summary>
        /// Re-raises the filter flag and the count label so the view re-reads CountsOfItems after
        /// its selection or filter changes.
        /// </summary>
        public void UpdateItemsSelectionCount()
        {
            OnPropertyChanged(nameof(IsFiltered));
            OnPropertyChanged(nameof(CountsOfItems));
        }

        #endregion

        #region Data Access Server

        /// <summary>
        /// Each command property creates a new DelegateCommand on every read, so bindings receive a
        /// fresh instance each time.
        /// </summary>
        public ICommand ShowCertificatesCommand =>
            new Telerik.Windows.Controls.DelegateCommand(_ => ShowCertificates());

        public ICommand CommonCertificateAcceptancePolicyCommand =>
            new Telerik.Windows.Controls.DelegateCommand(_ => ShowCommonCertificateAcceptancePolicy());

        public ICommand BrowseMachineCommand =>
            new Telerik.Windows.Controls.DelegateCommand(_ => BrowseMachine());

        public ICommand BrowseServerCommand =>
            new Telerik.Windows.Controls.DelegateCommand(_ => BrowseServer());

        /// <summary>
        /// True when there is no model, when the server is local, or when a machine name has been
        /// entered. Only a remote server with an empty machine counts as invalid.
        /// </summary>
        public bool IsMachineValid => Model == null || Model.IsLocalServer || !string.IsNullOrEmpty(Model.Machine);

        /// <summary>
        /// Every validity change is copied into the static IsImportValid, so the latest instance to
        /// report validity decides the shared import flag.
        /// </summary>
        public override bool IsValid
        {
            get => base.IsValid;
            protected set
            {
                base.IsValid = value;
                IsImportValid = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        /// <summary>
        /// WPF binds to static properties through an event with this name and signature. Static
        /// property bindings are refreshed when it is raised.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        /// <summary>
        /// Raises StaticPropertyChanged only when the value actually changes. CallerMemberName
        /// supplies "IsImportValid" as the property name.
        /// </summary>
        public static bool IsImportValid
        {
            get => _isImportValid;
            set
            {
                if (value != _isImportValid)
                {
                    _isImportValid = value;
                    NotifyStaticPropertyChanged();
                }
            }
        }

        private static void NotifyStaticPropertyChanged([CallerMemberName] string propertyName = "")
        {
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// IsDaServer and IsUaServer are inverse views of Model.IsUAServer. With no model,
        /// IsDaServer reads true and IsUaServer reads false. The setters return early when the
        /// model already holds the requested value.
        /// </summary>
        public bool IsDaServer
        {
            get => Model?.IsUAServer != true;
            set
            {
                if (Model.IsUAServer == !value)
                    return;

                Model.IsUAServer = !value;
            }
        }

        public bool IsUaServer
        {
            get => Model?.IsUAServer == true;
            set
            {
                if (Model.IsUAServer == value)
                    return;

                Model.IsUAServer = value;
            }
        }

        /// <summary>
        /// Reads and writes the flag through the model's Load/Save methods rather than a plain
        /// property, and raises the change itself after saving.
        /// </summary>
        public bool EnableHealthAlarm
        {
            get => Model?.LoadEnableHealthAlarmProperty() == true;
            set
            {
                Model?.SaveEnableHealthAlarmProperty(value);
                OnPropertyChanged(nameof(EnableHealthAlarm));
            }
        }

        /// <summary>
        /// Maps each authentication type to its localized label, building a new dictionary on every
        /// read. Both option lists feed selectors by key and display text.
        /// </summary>
        public static Dictionary<AuthenticationTypes, string> AuthenticationOptions =>
            new()
            {
                { AuthenticationTypes.AnonymousIdentity, OpcStringResources.Label_AuthenticationTypes_AnonymousIdentity },
                { AuthenticationTypes.KerberosIdentity, OpcStringResources.Label_AuthenticationTypes_KerberosIdentity },
                { AuthenticationTypes.UserNameIdentity, OpcStringResources.Label_AuthenticationTypes_UserNameIdentity },
                { AuthenticationTypes.X509CertificateIdentityIdentity, OpcStringResources.Label_AuthenticationTypes_X509CertificateIdentityIdentity }
            };

        public static Dictionary<EndpointSelectionPolicyTypes, string> EndpointSelectionPolicyOptions =>
            new()
            {
                { EndpointSelectionPolicyTypes.Secure, OpcStringResources.Label_EndpointSelectionPolicyTypes_Secure },
                { EndpointSelectionPolicyTypes.SecurityNone, OpcStringResources.Label_EndpointSelectionPolicyTypes_SecurityNone },
                { EndpointSelectionPolicyTypes.SecuritySign, OpcStringResources.Label_EndpointSelectionPolicyTypes_SecuritySign },
                { EndpointSelectionPolicyTypes.SecuritySignAndEncrypt, OpcStringResources.Label_EndpointSelectionPolicyTypes_SecuritySignAndEncrypt },
                { EndpointSelectionPolicyTypes.All, OpcStringResources.Label_EndpointSelectionPolicyTypes_All }
            };

        public string IsBusyTestingContent
        {
            get => _isBusyTestingContent;
            set
            {
                _isBusyTestingContent = value;
                OnPropertyChanged(nameof(IsBusyTestingContent));
            }
        }

        public bool IsBusyTesting
        {
            get => _isBusyTesting;
            set
            {
                _isBusyTesting = value;
                OnPropertyChanged(nameof(IsBusyTesting));
            }
        }

        /// <summary>
        /// True only when a model exists and none of its broken rules has Error severity. Warnings
        /// and information rules do not block a connection test.
        /// </summary>
        public bool CanTestConnection => Model?.BrokenRulesCollection.All(r => r.Severity != RuleSeverity.Error) ?? false;
        public bool UserNameVisible => Model != null && Model.Authentication == AuthenticationTypes.UserNameIdentity;
        public bool FileNameVisible => Model != null && Model.Authentication == AuthenticationTypes.X509CertificateIdentityIdentity;
        /// <summary>
        /// A password is shown for both user name and certificate authentication.
        /// </summary>
        public bool PasswordVisible => FileNameVisible || UserNameVisible;
        /// <summary>
        /// The &amp;&amp; order means the local install and service checks, and any dialogs they
        /// show, run only when certificate authentication is selected.
        /// </summary>
        public bool BrowseFileVisible => Model != null && Model.Authentication == AuthenticationTypes.X509CertificateIdentityIdentity && ShowBrowseFileButton();
        private static bool _isImportValid;
        private string _isBusyTestingContent;
        private bool _isBusyTesting;

        /// <summary>
        /// The service check runs only after the install check passes. Each failing check shows its
        /// own not-supported dialog before returning false.
        /// </summary>
        public static bool ShowBrowseFileButton()
        {
            return IsOPCUAInstalledLocally() && IsOPCUAServiceRunningLocally();
        }

        /// <summary>
        /// Scans all local Windows services for one with this exact name in the Running state. A
        /// missing or stopped service shows a dialog and returns false. Any exception from listing
        /// the services returns false with no dialog.
        /// </summary>
        public static bool IsOPCUAServiceRunningLocally()
        {
            try
            {
                var services = ServiceController.GetServices();
                foreach (var service in services)
                {
                    if (service.ServiceName == "TELTATRA OPC-DA Runtime" && service.Status == ServiceControllerStatus.Running)
                    {
                        return true;
                    }
                }

                DialogHelper.DisplayDialog(OpcStringResources.Message_FileBrowseNotSupported, OpcStringResources.Message_FileBrowseIsOnlyAvailableOnLocal, DialogStyle.Yes);

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsOPCUAInstalledLocally()
        {
            try
            {
                // A non-empty registry value counts as installed. Any exception raised here, for
                // example by a missing value, returns false with no dialog.
                if (RegistryHelper.GetValueFromRegistry("EEUA", string.Empty).ToString() != "") { return true; }

                DialogHelper.DisplayDialog(OpcStringResources.Message_FileBrowseNotSupported, OpcStringResources.Message_FileBrowseIsOnlyAvailableOnLocal, DialogStyle.Yes);

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Shows a network computer picker modally. Cancelling, or a selection that is not a
        /// NetworkComputerView, leaves Model.Machine unchanged.
        /// </summary>
        public void BrowseMachine()
        {
            var collectionSelector = new NetworkComputerCollectionSelector();
            if (!Navigation.ShowDialog(StringResources.Label_TELTATRA, new ChildDialog(collectionSelector) { MinWidth = 400, MinHeight = 600 }))
            {
                return;
            }

            if (collectionSelector.GetSelectedItem() is not NetworkComputerView computer)
            {
                return;
            }

            Model.Machine = computer.Name;
        }

        public void BrowseServer()
        {
            // A local server is browsed with an empty machine name; otherwise the model's machine
            // is passed to the selector.
            var collectionSelector = new OpcDaServerCollectionSelector(Model.IsLocalServer ? string.Empty : Model.Machine);
            if (!Navigation.ShowDialog(StringResources.Label_TELTATRA, new ChildDialog(collectionSelector) { MinWidth = 400, MinHeight = 600 }))
            {
                return;
            }

            if (collectionSelector.GetSelectedItem() is not OpcDaServerView server)
            {
                return;
            }

            // The chosen server's ServerClass becomes the server address. Cancel or a selection of
            // another type leaves the address unchanged.
            Model.ServerAddress = server.ServerClass;
        }

        public void ShowCertificates()
        {
            var childDialog = new CloseChildDialog(new CertificateControl()) { MinWidth = 800 };
            Navigation.ShowDialog(OpcStringResources.Label_AllCertificates, childDialog);
        }

        public void ShowCommonCertificateAcceptancePolicy()
        {
            var childDialog = new CommonCertificateAcceptancePolicyControl();
            Navigation.ShowDialog(OpcStringResources.Label_CommonCertificateAcceptancePolicy, childDialog);
        }

        /// <summary>
        /// Copies the connection and security settings from the model at the moment of the call.
        /// Later edits to the model do not reach a DTO already built. ImportItems passes the DTO to
        /// the import wizard.
        /// </summary>
        public ConnectionDto GetConnectionDto()
        {
            return new ConnectionDto
            {
                IsUAServer = Model.IsUAServer,
                IsLocalServer = Model.IsLocalServer,
                Machine = Model.Machine,
                SourceId = Model.Id,
                SourceName = Model.Name,

                ServerAddress = Model.ServerAddress,
                AuthenticationType = Model.Authentication,
                EndpointSelectionPolicyType = Model.EndpointSelectionPolicy,
                Username = Model.Username,
                Password = Model.Password,
                FileName = Model.FileName,

                MessageSecurityPreference = Model.MessageSecurityPreference,
                RejectObsoleteSecurityPolicies = Model.RejectObsoleteSecurityPolicies,
                RequireAuthentication = Model.RequireAuthentication,
                RequireConfidentiality = Model.RequireConfidentiality,
                RequireIntegrity = Model.RequireIntegrity,
            };
        }
        #endregion

        #region Watchdogs

        /// <summary>
        /// View wrappers for Model.Watchdogs. Removals here are mirrored into the model by
        /// HandleWatchdogsCollectionChanged; additions go through AddNewWatchdog.
        /// </summary>
        public RadObservableCollection<WatchdogEditVM> Watchdogs { get; } = new();

        public ICommand AddWatchdogCommand =>
            new Telerik.Windows.Controls.DelegateCommand(_ => AddNewWatchdog());

        public string LabelWatchdogHeader => GetWatchdogHeader();

        /// <summary>
        /// Picks the header text by count. For example, with 3 watchdogs it formats
        /// Message_WatchdogsConfigured with 3, with 1 it uses the single-watchdog message, and with
        /// 0 it uses the none message.
        /// </summary>
        private string GetWatchdogHeader()
        {
            if (Watchdogs?.Count > 1)
            {
                return string.Format(StringResources.Message_WatchdogsConfigured, Watchdogs.Count);
            }
            else if (Watchdogs?.Count == 1)
            {
                return StringResources.Message_OneWatchdogConfigured;
            }
            else
            {
                return StringResources.Message_NoWatchdogsConfigured;
            }
        }

        /// <summary>
        /// Creates a watchdog, adds it to the model first, then wraps and adds it to the view list.
        /// By the time the change handler runs, the new watchdog is already in the model and is
        /// kept.
        /// </summary>
        public async void AddNewWatchdog()
        {
            var watchdog = (await WatchdogEdit.CreateAsync()).ValidResult;
            Model.Watchdogs.Add(watchdog);
            Watchdogs.Add(WatchdogEditVM.CreateFromModel(watchdog));
        }

        /// <summary>
        /// Replaces all wrappers with new ones made from the model. When the model has no watchdog
        /// list, the view list stays empty. Callers detach the change handler around this call.
        /// </summary>
        public void RebuildWatchdogs()
        {
            Watchdogs.Clear();

            if (Model.Watchdogs == null)
                return;

            var newRange = Model.Watchdogs.Select(WatchdogEditVM.CreateFromModel).ToList();

            Watchdogs.AddRange(newRange);
        }

        private void HandleWatchdogsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Deletes model watchdogs whose wrapper is no longer in the view list. Walking
            // backwards keeps RemoveAt from shifting indexes not yet checked. For example, with 3
            // model entries and the wrapper for index 1 gone, only index 1 is removed.
            for (int i = Model.Watchdogs.Count - 1; i >= 0; i--)
            {
                if (!Watchdogs.Select(x => x.Model).Contains(Model.Watchdogs[i]))
                {
                    Model.Watchdogs.RemoveAt(i);
                }
            }
            OnPropertyChanged(nameof(Watchdogs));
            OnPropertyChanged(nameof(LabelWatchdogHeader));
        }

        #endregion

        #region HealthAlarms

        public HealthAlarmEditVM HealthAlarm
        {
            get => _healthAlarm;
            set => SetProperty(ref _healthAlarm, value);
        }
        private HealthAlarmEditVM _healthAlarm;

        /// <summary>
        /// Wraps the model's first health alarm. With no health alarms, the wrapper is built from
        /// null.
        /// </summary>
        public void RebuildHealthAlarm()
        {
            HealthAlarm = HealthAlarmEditVM.CreateFromModel(Model.HealthAlarms.FirstOrDefault());
        }

        #endregion

        #region Item Methods

        /// <summary>
        /// View wrappers for Model.Items, filled by RebuildItems and kept in step by the add,
        /// duplicate and delete paths.
        /// </summary>
        public RadObservableCollection<ItemEditViewModel> Items { get; } = new();

        public bool IsLoadingItems
        {
            get => _isLoadingItems;
            set => SetProperty(ref _isLoadingItems, value);
        }
        private bool _isLoadingItems = false;

        /// <summary>
        /// Static store for the items tab choice, written on save so it is shared across instances.
        /// </summary>
        public static bool gIsItemsView;

        public ICommand AddItemCommand =>
            new Telerik.Windows.Controls.DelegateCommand(_ => AddItem());

        public ICommand DuplicateItemCommand =>
            new Telerik.Windows.Controls.DelegateCommand(DuplicateItem);

        public ICommand DeleteItemCommand =>
            new Telerik.Windows.Controls.DelegateCommand(DeleteItems);

        public ICommand ImportItemsCommand =>
            new Telerik.Windows.Controls.DelegateCommand(_ => ImportItems());

        /// <summary>
        /// Creates a new item with a fresh Guid and its children, then hands it to CreateItemModel.
        /// </summary>
        public async void AddItem()
        {
            var item = await ItemEdit.CreateWithChildrenAsync(Guid.NewGuid());
            CreateItemModel(item);
        }

        /// <summary>
        /// Copies the item passed by the command. Alarm details are loaded first when missing so
        /// the copy includes them. A load failure shows an error and creates nothing.
        /// </summary>
        private async void DuplicateItem(object o)
        {
            ItemEditViewModel toCopyItemVm = o as ItemEditViewModel;
            if (toCopyItemVm != null && !toCopyItemVm.Model.AreAlarmDetailsLoaded)
            {
                var loadAlarmResult = await toCopyItemVm.Model.LoadAlarmDetails();
                if (!loadAlarmResult.Succeeded)
                {
                    DialogHelper.DisplayDialog(StringResources.Label_TELTATRA, $"{OpcStringResources.Message_UnableToLoadItems}\n\n{loadAlarmResult.Error}", DialogStyle.Error);
                    return;
                }
            }

            GenericResult<ItemEdit> item = await ItemEdit.CreateAsync(toCopyItemVm?.Model);
            CreateItemModel(item);
        }

        /// <summary>
        /// On failure, shows the error and adds nothing. On success, links the item to this source
        /// by ParentId and adds it to both the view list and the model, so the two stay in step.
        /// </summary>
        private void CreateItemModel(GenericResult<ItemEdit> item)
        {
            if (!item.Succeeded)
            {
                DisplayDialog(StringResources.Error_LoadingRecord, item.Error, DialogStyle.Yes);
                return;
            }

            var itemModel = item.Result;
            itemModel.ParentId = Model.Id;
            Items.Add(ItemEditViewModel.CreateFromModel(itemModel));
            Model.Items.Add(itemModel);
        }

        /// <summary>
        /// Only an ObservableCollection&lt;object&gt; of selected grid rows is accepted; any other
        /// parameter returns at once. The 300 ms delay yields so the busy state is shown before the
        /// work starts.
        /// </summary>
        private async void DeleteItems(object o)
        {
            if (o is not ObservableCollection<object> selectedRows) { return; }

            IsLoadingItems = true;
            OpcItemEditBusyContent = OpcStringResources.Label_DeletingItems;
            await Task.Delay(TimeSpan.FromMilliseconds(300));

            var selectedItems = selectedRows.Cast<ItemEditViewModel>().ToList();
            // The model is captured in a local so the background task works on the instance that
            // was current when deletion started.
            var model = Model;
            var itemsToRemove = selectedItems.Select(i => i.CleanModel()).ToList();

            // Removes the rows' models off the UI thread, with the model's loading flag set for
            // the duration of the removal.
            await Task.Run(() =>
            {
                model.IsLoadingItems = true;
                foreach (var item in itemsToRemove)
                {
                    model.Items.Remove(item);
                }
                model.IsLoadingItems = false;
            });

            // Items that are still invalid get their business rules run again after the removal.
            foreach (var item in model.Items)
            {
                if (!item.IsValid)
                {
                    item.ExecuteBusinessRules();
                }
            }

            // Notifications are suspended so the range removal and reset reach the grid as one
            // refresh rather than one per row.
            Items.SuspendNotifications();
            Items.RemoveRange(selectedItems);
            Items.Reset();
            Items.ResumeNotifications();

            Model.Items.NotifyListChanged();

            IsLoadingItems = false;
            // Restores the loading label that LoadItems and the grid normally show.
            OpcItemEditBusyContent = OpcStringResources.Label_LoadingItems;
        }

        /// <summary>
        /// Returns without change when the model's items are not loaded. Otherwise it rebuilds
        /// every wrapper from Model.Items and updates the count label. Because it is async void,
        /// callers continue before the 300 ms delay and the rebuild finish.
        /// </summary>
        public async void RebuildItems()
        {
            if (!Model.AreItemsLoaded)
            {
                return;
            }

            IsLoadingItems = true;
            await Task.Delay(TimeSpan.FromMilliseconds(300));

            Items.Clear();
            var newRange = Model.Items.Select(ItemEditViewModel.CreateFromModel).ToList();
            Items.AddRange(newRange);

            OnPropertyChanged(nameof(CountsOfItems));

            IsLoadingItems = false;
        }

        /// <summary>
        /// With no model, returns a failed result without calling the model. Otherwise the load
        /// runs through ExecuteBusyAsync with the unable-to-load message. Wrappers are rebuilt only
        /// on success, and the result is returned either way.
        /// </summary>
        public async Task<GenericResult> LoadItems()
        {
            if (Model == null)
            {
                return new GenericResult { Succeeded = false };
            }

            Model.IsLoadingItems = true;
            OpcItemEditBusyContent = OpcStringResources.Label_LoadingItems;

            var result = await ExecuteBusyAsync(Model.LoadItems, true, OpcStringResources.Message_UnableToLoadItems);

            Model.IsLoadingItems = false;

            if (result.Succeeded)
            {
                RebuildItems();
            }

            return result;
        }

        public async Task<GenericResult> LoadAlarmDetails(ItemEditViewModel itemVm)
        {
            return await itemVm.LoadAlarmDetails();
        }

        /// <summary>
        /// Loads alarm details for every item so search can match on them, with the model's loading
        /// flag set around the whole run.
        /// </summary>
        public async Task<GenericResult> LoadAlarmDetailsForSearch()
        {
            Model.IsLoadingItems = true;
            GenericResult result = await ExecuteBusyAsync(LoadAllAlarmDetailsForSearch, true, OpcStringResources.Message_UnableToLoadItems);
            Model.IsLoadingItems = false;
            return result;
        }

        /// <summary>
        /// Per-item load results are not checked: searchable properties are rebuilt for each item
        /// that was missing details, and the method reports success.
        /// </summary>
        private async Task<GenericResult> LoadAllAlarmDetailsForSearch()
        {
            foreach (ItemEditViewModel item in Items)
            {
                if (!item.Model.AreAlarmDetailsLoaded)
                {
                    await item.Model.LoadAlarmDetails();
                    item.RebuildSearchableProperties();
                }
            }

            return new GenericResult { Succeeded = true };
        }

        /// <summary>
        /// Same loading without the search rebuild, but a failed load is returned at once. Export
        /// calls it so exported items include their alarm details.
        /// </summary>
        private async Task<GenericResult> LoadAllAlarmDetails()
        {
            foreach (ItemEditViewModel item in Items)
            {
                if (!item.Model.AreAlarmDetailsLoaded)
                {
                    var loadResult = await item.Model.LoadAlarmDetails();
                    if (!loadResult.Succeeded)
                    {
                        // Details already loaded for earlier items stay loaded when a later item
                        // fails.
                        return loadResult;
                    }
                }
            }

            return new GenericResult { Succeeded = true };
        }

        #endregion

        #region Import / Export

        /// <summary>
        /// Opens the import wizard for this model, using a connection snapshot from
        /// GetConnectionDto. If the wizard is not confirmed, nothing changes. After it is
        /// confirmed, items and watchdogs are rebuilt, since the wizard works on the model.
        /// </summary>
        private void ImportItems()
        {
            var connection = GetConnectionDto();
            var importVm = new ImportViewModel(Model, connection);
            if (!Navigation.ShowDialog(null, new ImportWizard(importVm), true, false, false)) { return; }

            RebuildItems();

            // The handler is detached while rebuilding for the same reason as in OnRefreshed.
            Watchdogs.CollectionChanged -= HandleWatchdogsCollectionChanged;
            RebuildWatchdogs();
            OnPropertyChanged(nameof(Watchdogs));
            OnPropertyChanged(nameof(LabelWatchdogHeader));
            Watchdogs.CollectionChanged += HandleWatchdogsCollectionChanged;
        }

        public ICommand ExportItemsCommand =>
            new Telerik.Windows.Controls.DelegateCommand(_ => ExportItems());

        /// <summary>
        /// Asks for a target .xlsx file; cancelling ends the export. It then loads all alarm
        /// details, and only if that succeeds writes items and watchdogs on a background thread.
        /// One success or failure dialog is shown at the end.
        /// </summary>
        public async void ExportItems()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog()
            {
                Filter = "Excel Worksheets (.xlsx)|*.xlsx",
                FileName = "TELTATRA OPC DA Items and Watchdogs",
                InitialDirectory = GetDownloadsPath()
            };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            UiBusyText = OpcStringResources.Label_ExportingItemsDotDotDot;

            var fileName = dialog.FileName;
            // The item and watchdog lists are taken before the details load, and those lists are
            // what the background export receives.
            var items = Model.Items.ToList();
            var watchdogs = Model.Watchdogs.ToList();

            GenericResult result = await ExecuteBusyAsync(LoadAllAlarmDetails, true, OpcStringResources.Message_UnableToLoadItems);
            if (result.Succeeded)
            {
                result = await ExecuteBusyOnBackgroundAsync(() => ItemsExport.PerformExportItemsAsync(fileName, items, watchdogs));
            }

            UiBusyText = string.Empty;

            if (result.Succeeded)
            {
                DialogHelper.DisplayDialog(StringResources.Label_TELTATRA, OpcStringResources.Message_ExcelExportCompleted);
            }
            else
            {
                DialogHelper.DisplayDialog(StringResources.Label_TELTATRA, $"{OpcStringResources.Message_ExcelExportFailed}\n\n{result.Error}", DialogStyle.Error);
            }
        }

        /// <summary>
        /// Asks the shell for the known folder with the fixed GUID. A negative result gives null,
        /// which leaves the save dialog's starting folder unset.
        /// </summary>
        private static string GetDownloadsPath()
        {
            if (SHGetKnownFolderPath(new Guid("{374DE290-123F-4565-9164-39C4925E467B}"), 0, IntPtr.Zero, out IntPtr output) < 0)
            {
                return null;
            }

            string path = Marshal.PtrToStringUni(output);
            // The shell allocates the returned string with the COM task allocator, so it is freed
            // here after being copied into a managed string.
            Marshal.FreeCoTaskMem(output);
            return path;
        }

        [DllImport("Shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);
        #endregion
    }
}
