/*
 * Holds one OPC source's connection, security, heartbeat and quality settings as CSLA business
 * objects, with watchdogs, health alarms and items as child collections keyed by the source Id.
 * SourceBase<T> registers the stored properties and their rules once for each of its two
 * subclasses. SourceEdit is the editable form. A fetch loads its watchdogs and health alarms, but
 * its items wait for LoadItems. Each insert, update or delete first runs the base data portal
 * method and then tells the runtime through RuntimeNotifier. SourceView fetches the same two
 * collections under its own properties and exposes them through ISourceEdit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using Csla.Rules.CommonRules;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Business.ConfigurationClient;

namespace TELTATRA.Source.Opc.Business.Sources
{
    /// <summary>
    /// A source as the runtime reads it: how to connect to its OPC server, its heartbeat, its
    /// watchdogs and its health alarms.
    /// </summary>
    public interface ISourceEdit : IWin911BusinessObject
    {
        Guid Id { get; }

        string Name { get; }

        string ServerAddress { get; }

        AuthenticationTypes Authentication { get; }

        string Username { get; }

        string Password { get; }

        string FileName { get; }

        EndpointSelectionPolicyTypes EndpointSelectionPolicy { get; }

        string Machine { get; }

        bool IsUAServer { get; }

        bool EnableHeartbeat { get; }

        string HeartbeatItemName { get; }

        int WriteInterval { get; }

        bool MessageSecurityPreference { get; }

        bool RejectObsoleteSecurityPolicies { get; }

        bool RequireAuthentication { get; }

        bool RequireConfidentiality { get; }

        bool RequireIntegrity { get; }

        bool OnlyGoodQuality { get; }

        /// <summary>
        /// In SourceView both enumerables are the fetched WatchdogEditCollection and
        /// HealthAlarmEditCollection, so they stay null until FetchChildren has run.
        /// </summary>
        IEnumerable<IWatchdogEdit> WatchdogCollection { get; }

        IEnumerable<IHealthAlarmEdit> HealthAlarmCollection { get; }
    }

    /// <summary>
    /// The stored properties of a source (SourceEntity) with their rules; the heartbeat is written
    /// every second unless set otherwise.
    /// </summary>
    [Serializable]
    public abstract class SourceBase<T> : Win911BusinessBase<T> where T : SourceBase<T>
    {
        /// <summary>
        /// Static fields of a generic class exist once per closed type, so SourceEdit and
        /// SourceView each register their own copy. The accessors below read and write only through
        /// these fields, which lets CSLA track changes and rerun rules on every set.
        /// </summary>
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        /// <summary>
        /// Description and IsLocalServer are stored and editable but are not part of ISourceEdit,
        /// so the runtime view carries them without exposing them.
        /// </summary>
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        public static readonly PropertyInfo<string> ServerAddressProperty = RegisterProperty<string>(c => c.ServerAddress);
        public static readonly PropertyInfo<AuthenticationTypes> AuthenticationProperty = RegisterProperty<AuthenticationTypes>(c => c.Authentication);
        public static readonly PropertyInfo<string> UsernameProperty = RegisterProperty<string>(c => c.Username);
        public static readonly PropertyInfo<string> PasswordProperty = RegisterProperty<string>(c => c.Password);
        public static readonly PropertyInfo<string> FileNameProperty = RegisterProperty<string>(c => c.FileName);
        public static readonly PropertyInfo<EndpointSelectionPolicyTypes> EndpointSelectionPolicyProperty = RegisterProperty<EndpointSelectionPolicyTypes>(c => c.EndpointSelectionPolicy);
        public static readonly PropertyInfo<string> MachineProperty = RegisterProperty<string>(c => c.Machine);
        public static readonly PropertyInfo<bool> IsUAServerProperty = RegisterProperty<bool>(c => c.IsUAServer);
        public static readonly PropertyInfo<bool> IsLocalServerProperty = RegisterProperty<bool>(c => c.IsLocalServer);
        public static readonly PropertyInfo<bool> EnableHeartbeatProperty = RegisterProperty<bool>(c => c.EnableHeartbeat);
        public static readonly PropertyInfo<string> HeartbeatItemNameProperty = RegisterProperty<string>(c => c.HeartbeatItemName);
        /// <summary>
        /// A newly created source starts with WriteInterval 1 instead of 0, while a fetched one
        /// keeps its stored value; AddBusinessRules sets no range on it.
        /// </summary>
        public static readonly PropertyInfo<int> WriteIntervalProperty = RegisterProperty<int>(c => c.WriteInterval, defaultValue: 1);
        public static readonly PropertyInfo<bool> MessageSecurityPreferenceProperty = RegisterProperty<bool>(c => c.MessageSecurityPreference);
        public static readonly PropertyInfo<bool> RejectObsoleteSecurityPoliciesProperty = RegisterProperty<bool>(c => c.RejectObsoleteSecurityPolicies);
        public static readonly PropertyInfo<bool> RequireAuthenticationProperty = RegisterProperty<bool>(c => c.RequireAuthentication);
        public static readonly PropertyInfo<bool> RequireConfidentialityProperty = RegisterProperty<bool>(c => c.RequireConfidentiality);
        public static readonly PropertyInfo<bool> RequireIntegrityProperty = RegisterProperty<bool>(c => c.RequireIntegrity);
        public static readonly PropertyInfo<bool> OnlyGoodQualityProperty = RegisterProperty<bool>(c => c.OnlyGoodQuality);

        public string Name { get => GetProperty(NameProperty); set => SetProperty(NameProperty, value); }
        public string Description { get => GetProperty(DescriptionProperty); set => SetProperty(DescriptionProperty, value); }
        public string ServerAddress { get => GetProperty(ServerAddressProperty); set => SetProperty(ServerAddressProperty, value); }
        public AuthenticationTypes Authentication { get => GetProperty(AuthenticationProperty); set => SetProperty(AuthenticationProperty, value); }
        public string Username { get => GetProperty(UsernameProperty); set => SetProperty(UsernameProperty, value); }
        public string Password { get => GetProperty(PasswordProperty); set => SetProperty(PasswordProperty, value); }
        public string FileName { get => GetProperty(FileNameProperty); set => SetProperty(FileNameProperty, value); }
        public EndpointSelectionPolicyTypes EndpointSelectionPolicy { get => GetProperty(EndpointSelectionPolicyProperty); set => SetProperty(EndpointSelectionPolicyProperty, value); }
        public string Machine { get => GetProperty(MachineProperty); set => SetProperty(MachineProperty, value); }
        public bool IsUAServer { get => GetProperty(IsUAServerProperty); set => SetProperty(IsUAServerProperty, value); }
        public bool IsLocalServer { get => GetProperty(IsLocalServerProperty); set => SetProperty(IsLocalServerProperty, value); }
        public bool EnableHeartbeat { get => GetProperty(EnableHeartbeatProperty); set => SetProperty(EnableHeartbeatProperty, value); }
        public string HeartbeatItemName { get => GetProperty(HeartbeatItemNameProperty); set => SetProperty(HeartbeatItemNameProperty, value); }
        public int WriteInterval { get => GetProperty(WriteIntervalProperty); set => SetProperty(WriteIntervalProperty, value); }
        public bool MessageSecurityPreference { get => GetProperty(MessageSecurityPreferenceProperty); set => SetProperty(MessageSecurityPreferenceProperty, value); }
        public bool RejectObsoleteSecurityPolicies { get => GetProperty(RejectObsoleteSecurityPoliciesProperty); set => SetProperty(RejectObsoleteSecurityPoliciesProperty, value); }
        public bool RequireAuthentication { get => GetProperty(RequireAuthenticationProperty); set => SetProperty(RequireAuthenticationProperty, value); }
        public bool RequireConfidentiality { get => GetProperty(RequireConfidentialityProperty); set => SetProperty(RequireConfidentialityProperty, value); }
        public bool RequireIntegrity { get => GetProperty(RequireIntegrityProperty); set => SetProperty(RequireIntegrityProperty, value); }
        public bool OnlyGoodQuality { get => GetProperty(OnlyGoodQualityProperty); set => SetProperty(OnlyGoodQualityProperty, value); }

        /// <summary>
        /// CSLA reruns these rules whenever a listed property is set, and the object reports itself
        /// invalid while any of them fails.
        /// </summary>
        protected override void AddBusinessRules()
        {
            // Only ServerAddress is required, so a source with an empty Name or no credentials
            // still passes, whatever Authentication is set to.
            BusinessRules.AddRule(new Required(ServerAddressProperty));
            // Each string property named here is bounded in length, and the AddMaxLength helper
            // decides the limit for each one.
            BusinessRules.AddMaxLength(NameProperty, DescriptionProperty, ServerAddressProperty, UsernameProperty, PasswordProperty, FileNameProperty, MachineProperty, HeartbeatItemNameProperty);
        }
    }

    /// <summary>
    /// A source as it is edited and stored (SourceEditDal checks the licence), with its watchdogs and
    /// health alarms; its items are loaded on demand.
    /// </summary>
    [Serializable]
    public class SourceEdit : SourceBase<SourceEdit>
    {
        /// <summary>
        /// Items is set in only two ways: CreateChildren gives it an empty collection, or LoadItems
        /// gives it the fetched list.
        /// </summary>
        public static readonly PropertyInfo<ItemEditCollection> ItemsProperty = RegisterProperty<ItemEditCollection>(c => c.Items);
        public static readonly PropertyInfo<WatchdogEditCollection> WatchdogsProperty = RegisterProperty<WatchdogEditCollection>(c => c.Watchdogs);
        public static readonly PropertyInfo<HealthAlarmEditCollection> HealthAlarmsProperty = RegisterProperty<HealthAlarmEditCollection>(c => c.HealthAlarms);

        /// <summary>
        /// The items, once loaded (null before).
        /// </summary>
        public ItemEditCollection Items => GetProperty(ItemsProperty);

        /// <summary>
        /// In this class Watchdogs and HealthAlarms are set only by CreateChildren and
        /// FetchChildren.
        /// </summary>
        public WatchdogEditCollection Watchdogs => GetProperty(WatchdogsProperty);

        public HealthAlarmEditCollection HealthAlarms => GetProperty(HealthAlarmsProperty);

        /// <summary>
        /// This is true at once for a new source, because CreateChildren gives it an empty
        /// collection; for a fetched source it stays false until LoadItems succeeds.
        /// </summary>
        public bool AreItemsLoaded => Items != null;

        /// <summary>
        /// Set by the screens while they change the items.
        /// </summary>
        public bool IsLoadingItems { get; set; }

        /// <summary>
        /// Loads the source's items as stored now.
        /// </summary>
        public async Task<GenericResult> LoadItems()
        {
            // The items are read by this source's Id, straight from the store rather than through
            // FetchChildren.
            var items = await ItemEditCollection.FetchChildrenAsync(Id);
            if (items.Succeeded)
            {
                // LoadProperty replaces any earlier list without marking the source changed or
                // running rules. After a failed load, Items keeps whatever it held before, which
                // is null if it was never loaded.
                LoadProperty(ItemsProperty, items.Result);
            }
            else
            {
                // The failure is only logged as a warning; no exception is thrown.
                Logger.Log(LogType.Warning, $"Unable to load the items of source {Name} ({Id}): {items.Error}");
            }

            // The same result is returned either way, so callers must check Succeeded rather than
            // AreItemsLoaded, which can already be true from an earlier load.
            return items;
        }

        /// <summary>
        /// Whether the source's health alarm is enabled.
        /// </summary>
        public bool LoadEnableHealthAlarmProperty() => HealthAlarms?.FirstOrDefault()?.IsEnabled == true;

        /// <summary>
        /// Enables or disables the source's health alarm, adding one if it has none.
        /// </summary>
        public void SaveEnableHealthAlarmProperty(bool enabled)
        {
            // Only the first health alarm counts, as in LoadEnableHealthAlarmProperty, and
            // HealthAlarms must already have been set by CreateChildren or FetchChildren.
            var healthAlarm = HealthAlarms.FirstOrDefault();
            if (healthAlarm == null)
            {
                // An alarm is created only when none exists, so repeated calls toggle the same
                // alarm and never add a second.
                healthAlarm = HealthAlarms.AddNew();
                // PropertyChanged for "HealthAlarm" is raised only when an alarm is added, not
                // when an existing one is just switched.
                OnPropertyChanged("HealthAlarm");
            }

            healthAlarm.IsEnabled = enabled;
        }

        /// <summary>
        /// A new source gets empty item, watchdog and health alarm collections, so AreItemsLoaded
        /// is true and SaveEnableHealthAlarmProperty can add an alarm before the first save.
        /// </summary>
        protected override void CreateChildren()
        {
            LoadProperty(ItemsProperty, DataPortal.CreateChild<ItemEditCollection>());
            LoadProperty(WatchdogsProperty, DataPortal.CreateChild<WatchdogEditCollection>());
            LoadProperty(HealthAlarmsProperty, DataPortal.CreateChild<HealthAlarmEditCollection>());
        }

        /// <summary>
        /// Items are not fetched here, so a fetched source has Items null until LoadItems is
        /// called.
        /// </summary>
        protected override void FetchChildren()
        {
            // Both collections are fetched with this source's Id as their parent.
            LoadProperty(WatchdogsProperty, DataPortal.FetchChild<WatchdogEditCollection>(Id));
            LoadProperty(HealthAlarmsProperty, DataPortal.FetchChild<HealthAlarmEditCollection>(Id));
        }

        protected override void DataPortal_Insert()
        {
            // The base insert runs first, so the source is stored before the runtime is told about
            // its Id.
            base.DataPortal_Insert();
            RuntimeNotifier.Inform(c => c.InformSourceCreated(Id));
        }

        protected override void DataPortal_Update()
        {
            // As with insert, the runtime is informed only after the base update has returned.
            base.DataPortal_Update();
            RuntimeNotifier.Inform(c => c.InformSourceUpdated(Id));
        }

        // Its items, watchdogs and health alarms are deleted with it, each with its own children.
        protected override void DataPortal_DeleteSelf()
        {
            // The children are deleted before the source row, and the runtime hears of the
            // deletion last, only after the base delete has returned.
            StoredChildren.Delete<ItemEditCollection>(Id);
            StoredChildren.Delete<WatchdogEditCollection>(Id);
            StoredChildren.Delete<HealthAlarmEditCollection>(Id);
            base.DataPortal_DeleteSelf();
            RuntimeNotifier.Inform(c => c.InformSourceDeleted(Id));
        }
    }

    /// <summary>
    /// An editable list of SourceEdit objects with no behaviour of its own.
    /// </summary>
    [Serializable]
    public class SourceEditCollection : Win911BusinessListBase<SourceEditCollection, SourceEdit>
    {
    }

    /// <summary>
    /// A source as the runtime loads it, with its watchdogs and health alarms; never stored.
    /// </summary>
    [Serializable]
    public class SourceView : SourceBase<SourceView>, ISourceEdit
    {
        /// <summary>
        /// These use separate property names from SourceEdit's Watchdogs and HealthAlarms, though
        /// they hold the same collection types.
        /// </summary>
        public static readonly PropertyInfo<WatchdogEditCollection> WatchdogCollectionProperty = RegisterProperty<WatchdogEditCollection>(c => c.WatchdogCollection);
        public static readonly PropertyInfo<HealthAlarmEditCollection> HealthAlarmCollectionProperty = RegisterProperty<HealthAlarmEditCollection>(c => c.HealthAlarmCollection);

        /// <summary>
        /// They are typed as interface enumerables so that ISourceEdit is met without exposing the
        /// collection's own type.
        /// </summary>
        public IEnumerable<IWatchdogEdit> WatchdogCollection => GetProperty(WatchdogCollectionProperty);

        public IEnumerable<IHealthAlarmEdit> HealthAlarmCollection => GetProperty(HealthAlarmCollectionProperty);

        /// <summary>
        /// Unlike SourceEdit, a view never loads items.
        /// </summary>
        protected override void FetchChildren()
        {
            LoadProperty(WatchdogCollectionProperty, DataPortal.FetchChild<WatchdogEditCollection>(Id));
            LoadProperty(HealthAlarmCollectionProperty, DataPortal.FetchChild<HealthAlarmEditCollection>(Id));
        }
    }

    /// <summary>
    /// A read-only list of SourceView objects with no behaviour of its own.
    /// </summary>
    [Serializable]
    public class SourceViewCollection : Win911ReadOnlyListBase<SourceViewCollection, SourceView>
    {
    }
}
