/*
 * Holds the OPC item business objects and read-only interfaces that describe them. ItemEdit owns
 * its label associations and an alarm detail list. Fetching an item loads only its labels; the
 * alarm details stay null until CreateWithChildrenAsync, LoadAlarmDetails or a copy-create fills
 * them, and the per-type accessors return null until then. Every save tells the runtime through
 * RuntimeNotifier: an item saved alone reports itself, while ItemEditCollection reports each
 * stored deletion and each source of its remaining items once. ItemAlarmLightViewCollection
 * searches a source's changed items on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using Csla.Rules.CommonRules;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.SearchCriteria;
using TELTATRA.Source.Opc.Business.AssociationObjects;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Interfaces;
using TELTATRA.Source.Opc.Business.ConfigurationClient;

namespace TELTATRA.Source.Opc.Business.Items
{
    /// <summary>
    /// An item offered for import: its OPC item id and name.
    /// </summary>
    public interface IImportItemView
    {
        string ItemId { get; }

        string Name { get; }
    }

    /// <summary>
    /// An alarm condition of an item as the runtime reads it; BusinessObjectId is its id.
    /// </summary>
    public interface IAlarmDetailEdit
    {
        /// <summary>
        /// AlarmDetailsEdit returns its own Id here.
        /// </summary>
        Guid BusinessObjectId { get; }

        AlarmDetailsType Type { get; }

        bool EnableAlarm { get; }

        string AlarmConditionValue { get; }

        ComparisionOperator Operator { get; }

        string ActiveDescription { get; }

        string InactiveDescription { get; }

        int Severity { get; }

        bool EnableAckSync { get; }

        string AckSyncReadItemId { get; }

        string AckSyncWriteItemId { get; }

        string AckSyncWriteAckedValue { get; }

        string AckSyncReadAckedValue { get; }

        bool EnableValueSubstitution { get; }

        string ValueSubstitutionItemId { get; }
    }

    /// <summary>
    /// An item as the runtime reads it: the OPC item of a source and its alarm conditions, which
    /// LoadAlarmDetails loads; each accessor answers the condition of its type, or null.
    /// </summary>
    public interface IItemEdit : IWin911BusinessObject
    {
        Guid Id { get; }

        Guid SourceId { get; }

        string ItemId { get; }

        string Name { get; }

        AlarmType Type { get; }

        string Description { get; }

        string Units { get; }

        BitPickOption BitPick { get; }

        int BitIndex { get; }

        TimeSpan AlarmDelay { get; }

        Guid NotificationPolicyId { get; }

        double DeadbandValue { get; }

        DeadbandOption DeadbandOption { get; }

        IEnumerable<Guid> LabelIds { get; }

        /// <summary>
        /// These return null until the alarm details are loaded, and also when the item has no
        /// condition of that type.
        /// </summary>
        IAlarmDetailEdit BooleanAlarmEdit { get; }

        IAlarmDetailEdit ValueMatchAlarmEdit { get; }

        IAlarmDetailEdit HiHiAlarmEdit { get; }

        IAlarmDetailEdit HiAlarmEdit { get; }

        IAlarmDetailEdit LoAlarmEdit { get; }

        IAlarmDetailEdit LoLoAlarmEdit { get; }

        /// <summary>
        /// Failure leaves the earlier state unchanged, so the accessors above may still return null
        /// afterwards.
        /// </summary>
        Task<GenericResult> LoadAlarmDetails();
    }

    /// <summary>
    /// An item of a source (ItemEntity; its ParentId is the source), with its labels; its alarm
    /// details are loaded on demand.
    /// </summary>
    [Serializable]
    public class ItemEdit : Win911BusinessBase<ItemEdit>, IItemEdit
    {
        // An item saved on its own tells the runtime; items saved in their list are told of by
        // the list.
        protected override void DataPortal_Insert()
        {
            // The base insert stores the record first, so the runtime is told only after the item
            // exists.
            base.DataPortal_Insert();
            if (!IsChild)
            {
                // ParentId is the source id, and the notice covers all of that source's items, not
                // just this one.
                RuntimeNotifier.Inform(c => c.InformItemsUpdated(ParentId));
            }
        }

        protected override void DataPortal_Update()
        {
            base.DataPortal_Update();
            if (!IsChild)
            {
                RuntimeNotifier.Inform(c => c.InformItemsUpdated(ParentId));
            }
        }

        // Its alarm details and labels are deleted with it.
        protected override void DataPortal_DeleteSelf()
        {
            // The children are removed before the item's own record: alarm details by the item's
            // Id, and label associations whose ItemId equals that Id.
            StoredChildren.Delete<AlarmDetailsEditCollection>(Id);
            StoredChildren.Delete<ItemToLabelEditCollection>(new SearchCriterion(ItemToLabelEdit.ItemIdProperty, Id, "="));
            base.DataPortal_DeleteSelf();
            if (!IsChild)
            {
                // Both ids are sent, so the runtime can drop the item from the right source.
                RuntimeNotifier.Inform(c => c.InformItemDeleted(Id, ParentId));
            }
        }

        public static readonly PropertyInfo<Guid> ParentIdProperty = RegisterProperty<Guid>(c => c.ParentId);
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        public static readonly PropertyInfo<string> ItemIdProperty = RegisterProperty<string>(c => c.ItemId);
        public static readonly PropertyInfo<AlarmType> TypeProperty = RegisterProperty<AlarmType>(c => c.Type);
        public static readonly PropertyInfo<BitPickOption> BitPickProperty = RegisterProperty<BitPickOption>(c => c.BitPick);
        public static readonly PropertyInfo<int> BitIndexProperty = RegisterProperty<int>(c => c.BitIndex);
        public static readonly PropertyInfo<Guid> NotificationPolicyIdProperty = RegisterProperty<Guid>(c => c.NotificationPolicyId);
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        public static readonly PropertyInfo<string> UnitsProperty = RegisterProperty<string>(c => c.Units);
        public static readonly PropertyInfo<TimeSpan> AlarmDelayProperty = RegisterProperty<TimeSpan>(c => c.AlarmDelay);
        public static readonly PropertyInfo<double> DeadbandValueProperty = RegisterProperty<double>(c => c.DeadbandValue);
        public static readonly PropertyInfo<DeadbandOption> DeadbandOptionProperty = RegisterProperty<DeadbandOption>(c => c.DeadbandOption);
        /// <summary>
        /// The labels are loaded whenever an item is created or fetched. The alarm details are not,
        /// which is why AlarmDetails can be null.
        /// </summary>
        public static readonly PropertyInfo<ItemToLabelEditCollection> LabelsAssociationProperty = RegisterProperty<ItemToLabelEditCollection>(c => c.LabelsAssociation);
        public static readonly PropertyInfo<AlarmDetailsEditCollection> AlarmDetailsProperty = RegisterProperty<AlarmDetailsEditCollection>(c => c.AlarmDetails);

        public Guid ParentId { get => GetProperty(ParentIdProperty); set => SetProperty(ParentIdProperty, value); }
        public string Name { get => GetProperty(NameProperty); set => SetProperty(NameProperty, value); }
        public string ItemId { get => GetProperty(ItemIdProperty); set => SetProperty(ItemIdProperty, value); }
        public AlarmType Type { get => GetProperty(TypeProperty); set => SetProperty(TypeProperty, value); }
        public BitPickOption BitPick { get => GetProperty(BitPickProperty); set => SetProperty(BitPickProperty, value); }
        public int BitIndex { get => GetProperty(BitIndexProperty); set => SetProperty(BitIndexProperty, value); }
        public Guid NotificationPolicyId { get => GetProperty(NotificationPolicyIdProperty); set => SetProperty(NotificationPolicyIdProperty, value); }
        public string Description { get => GetProperty(DescriptionProperty); set => SetProperty(DescriptionProperty, value); }
        public string Units { get => GetProperty(UnitsProperty); set => SetProperty(UnitsProperty, value); }
        public TimeSpan AlarmDelay { get => GetProperty(AlarmDelayProperty); set => SetProperty(AlarmDelayProperty, value); }
        public double DeadbandValue { get => GetProperty(DeadbandValueProperty); set => SetProperty(DeadbandValueProperty, value); }
        public DeadbandOption DeadbandOption { get => GetProperty(DeadbandOptionProperty); set => SetProperty(DeadbandOptionProperty, value); }
        /// <summary>
        /// There is no setter; only CreateChildren, FetchChildren and DataPortal_Create assign the
        /// list, through LoadProperty.
        /// </summary>
        public ItemToLabelEditCollection LabelsAssociation => GetProperty(LabelsAssociationProperty);

        public ItemToLabelEditCollection Labels => LabelsAssociation;

        /// <summary>
        /// The alarm conditions, once loaded (null before).
        /// </summary>
        public AlarmDetailsEditCollection AlarmDetails => GetProperty(AlarmDetailsProperty);

        /// <summary>
        /// Tells whether any alarm detail list has been loaded, even an empty one.
        /// </summary>
        public bool AreAlarmDetailsLoaded => AlarmDetails != null;

        /// <summary>
        /// These typed accessors share Detail with the interface accessors further down, so both
        /// views see the same objects.
        /// </summary>
        public AlarmDetailsEdit BooleanAlarm => Detail(AlarmDetailsType.Boolean);

        public AlarmDetailsEdit ValueMatchAlarm => Detail(AlarmDetailsType.ValueMatch);

        public AlarmDetailsEdit HiHiAlarm => Detail(AlarmDetailsType.HiHiLevel);

        public AlarmDetailsEdit HiAlarm => Detail(AlarmDetailsType.HiLevel);

        public AlarmDetailsEdit LoAlarm => Detail(AlarmDetailsType.LoLevel);

        public AlarmDetailsEdit LoLoAlarm => Detail(AlarmDetailsType.LoLoLevel);

        /// <summary>
        /// A new item with the given id, its labels and its six alarm conditions, one of each type.
        /// </summary>
        public static async Task<GenericResult<ItemEdit>> CreateWithChildrenAsync(Guid id)
        {
            // A failed create is returned unchanged, without alarm details.
            var result = await CreateAsync(id);
            if (result.Succeeded)
            {
                // Builds one condition for each entry of DetailTypes, in that order, giving six in
                // all.
                var details = DataPortal.CreateChild<AlarmDetailsEditCollection>();
                foreach (var type in DetailTypes)
                {
                    var detail = details.AddNew();
                    detail.Type = type;
                    // A high level alarms above its limit, a low level below it; the others on equality.
                    detail.Operator = type == AlarmDetailsType.HiHiLevel || type == AlarmDetailsType.HiLevel ? ComparisionOperator.Greater
                        : type == AlarmDetailsType.LoLevel || type == AlarmDetailsType.LoLoLevel ? ComparisionOperator.Less : ComparisionOperator.Equals;
                }

                // Loaded straight into the new item, so AreAlarmDetailsLoaded is true and each
                // accessor returns its condition.
                result.Result.LoadProperty(AlarmDetailsProperty, details);
            }

            return result;
        }

        /// <summary>
        /// Runs every rule on demand, for example to show the Required errors on Name and ItemId
        /// before the user edits anything.
        /// </summary>
        public void ExecuteBusinessRules() => BusinessRules.CheckRules();

        /// <summary>
        /// The explicit interface member exposes ParentId as SourceId to runtime readers.
        /// </summary>
        Guid IItemEdit.SourceId => ParentId;

        /// <summary>
        /// Empty when there is no association list, so callers never receive null.
        /// </summary>
        public IEnumerable<Guid> LabelIds => LabelsAssociation?.Select(l => l.LabelId) ?? Enumerable.Empty<Guid>();

        public IAlarmDetailEdit BooleanAlarmEdit => Detail(AlarmDetailsType.Boolean);

        public IAlarmDetailEdit ValueMatchAlarmEdit => Detail(AlarmDetailsType.ValueMatch);

        public IAlarmDetailEdit HiHiAlarmEdit => Detail(AlarmDetailsType.HiHiLevel);

        public IAlarmDetailEdit HiAlarmEdit => Detail(AlarmDetailsType.HiLevel);

        public IAlarmDetailEdit LoAlarmEdit => Detail(AlarmDetailsType.LoLevel);

        public IAlarmDetailEdit LoLoAlarmEdit => Detail(AlarmDetailsType.LoLoLevel);

        /// <summary>
        /// Loads the item's alarm conditions as stored now.
        /// </summary>
        public async Task<GenericResult> LoadAlarmDetails()
        {
            // Fetches the stored conditions by the item's Id. On success the result replaces any
            // list loaded earlier, along with any unsaved edits in it.
            var details = await AlarmDetailsEditCollection.FetchChildrenAsync(Id);
            if (details.Succeeded)
            {
                LoadProperty(AlarmDetailsProperty, details.Result);
            }
            else
            {
                // On failure only a warning is logged, and the returned result carries the error
                // to the caller.
                Logger.Log(LogType.Warning, $"Unable to load the alarm details of item {Name} ({Id}): {details.Error}");
            }

            return details;
        }

        /// <summary>
        /// Returns the first condition of the type. Null comes back both before loading and when no
        /// condition of that type exists, and if a type appears twice only the first is seen.
        /// </summary>
        private AlarmDetailsEdit Detail(AlarmDetailsType type) => AlarmDetails?.FirstOrDefault(d => d.Type == type);

        /// <summary>
        /// Sets the types and the creation order used by CreateWithChildrenAsync.
        /// </summary>
        private static readonly AlarmDetailsType[] DetailTypes =
            { AlarmDetailsType.Boolean, AlarmDetailsType.ValueMatch, AlarmDetailsType.HiHiLevel, AlarmDetailsType.HiLevel, AlarmDetailsType.LoLevel, AlarmDetailsType.LoLoLevel };

        /// <summary>
        /// A new item gets an empty label list; its alarm details are left null here.
        /// </summary>
        protected override void CreateChildren() => LoadProperty(LabelsAssociationProperty, DataPortal.CreateChild<ItemToLabelEditCollection>());

        /// <summary>
        /// A new item (of the same source) with the values, labels and alarm conditions of another.
        /// </summary>
        protected void DataPortal_Create(ItemEdit copyFrom)
        {
            // The plain create runs first, so the copy has its own fresh id and label list before
            // any values are copied; Copy skips Id, so that fresh id survives.
            DataPortal_Create();
            // ParentId is among the copied values, so the copy belongs to the same source.
            Copy(copyFrom, this);
            foreach (var label in copyFrom.LabelsAssociation)
            {
                // Each label becomes a new association carrying the same LabelId, and SetParent
                // fills in the owner id for this item.
                LabelsAssociation.AddNew().LabelId = label.LabelId;
            }

            // The conditions are copied only if the original had them loaded; otherwise the copy's
            // AlarmDetails also stays null.
            if (copyFrom.AlarmDetails != null)
            {
                LoadProperty(AlarmDetailsProperty, DataPortal.CreateChild<AlarmDetailsEditCollection>());
                foreach (var detail in copyFrom.AlarmDetails)
                {
                    // Each condition's values go into a new child, which keeps its own fresh Id
                    // because Copy skips it.
                    Copy(detail, AlarmDetails.AddNew());
                }
            }
        }

        /// <summary>
        /// Copies the stored values, but for the id and the record's dates and version.
        /// </summary>
        private static void Copy(IManagedValues from, IManagedValues to)
        {
            // Excludes properties by name. The two child lists are skipped because they are
            // rebuilt as new children, and the record fields because they belong to the stored
            // row. For example, Name is copied and Version is not. Renaming a property changes
            // what this copies.
            foreach (var name in from.PropertyNames.Where(n => !new[] { "Id", "CreatedDate", "LastModifiedDate", "Version", "LabelsAssociation", "AlarmDetails" }.Contains(n)))
            {
                to.LoadValue(name, from.GetValue(name));
            }
        }

        protected override void AddBusinessRules()
        {
            // Name and ItemId must be filled in before the item is valid; the four string
            // properties get length limits.
            BusinessRules.AddRule(new Required(NameProperty));
            BusinessRules.AddRule(new Required(ItemIdProperty));
            BusinessRules.AddMaxLength(NameProperty, ItemIdProperty, DescriptionProperty, UnitsProperty);
        }

        /// <summary>
        /// Fetches only the label associations whose ItemId equals this Id; the alarm details wait
        /// for LoadAlarmDetails.
        /// </summary>
        protected override void FetchChildren() =>
            LoadProperty(LabelsAssociationProperty, DataPortal.FetchChild<ItemToLabelEditCollection>(new SearchCriterion(ItemToLabelEdit.ItemIdProperty, Id, "=")));
    }

    /// <summary>
    /// The items of a source, or the items with given ids.
    /// </summary>
    [Serializable]
    public class ItemEditCollection : Win911BusinessListBase<ItemEditCollection, ItemEdit>
    {
        /// <summary>
        /// While true, OnCollectionChanged swallows every change event; only AddRange sets it.
        /// </summary>
        private bool _quiet;

        /// <summary>
        /// Adds the items; when notifyOnce, the list tells of them in one change at the end.
        /// </summary>
        public void AddRange(ItemEdit[] items, bool notifyOnce)
        {
            // For example, adding 500 items with notifyOnce raises a single Reset instead of 500
            // Add events.
            _quiet = notifyOnce;
            try
            {
                foreach (var item in items)
                {
                    Add(item);
                }
            }
            finally
            {
                // Cleared even if an Add throws, so later changes are reported again; in that case
                // no Reset is raised.
                _quiet = false;
            }

            if (notifyOnce)
            {
                NotifyListChanged();
            }
        }

        /// <summary>
        /// Tells the list's watchers that the whole list changed.
        /// </summary>
        public void NotifyListChanged() => OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        /// <summary>
        /// Every collection change passes through here, which is how AddRange silences the
        /// individual Add events.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_quiet)
            {
                base.OnCollectionChanged(e);
            }
        }

        protected override void DataPortal_Update()
        {
            // The deleted items are captured before the base update because that update processes
            // DeletedList. New items are left out, since they were never stored and the runtime
            // has nothing to drop.
            var deleted = DeletedList.Where(i => !i.IsNew).Select(i => new { i.Id, i.ParentId }).ToList();
            base.DataPortal_Update();
            // Each deletion that was actually stored sends its own notice.
            foreach (var item in deleted)
            {
                RuntimeNotifier.Inform(c => c.InformItemDeleted(item.Id, item.ParentId));
            }

            // The items saved here are children, so their own insert and update notices are
            // skipped; this sends one notice per distinct source instead. For example, five items
            // across two sources send two notices.
            foreach (var sourceId in this.Select(i => i.ParentId).Distinct())
            {
                RuntimeNotifier.Inform(c => c.InformItemsUpdated(sourceId));
            }
        }
    }

    /// <summary>
    /// An alarm condition of an item (AlarmDetailsEntity; its ParentId is the item).
    /// </summary>
    [Serializable]
    public class AlarmDetailsEdit : Win911BusinessBase<AlarmDetailsEdit>, IAlarmDetailEdit
    {
        public static readonly PropertyInfo<Guid> ParentIdProperty = RegisterProperty<Guid>(c => c.ParentId);
        public static readonly PropertyInfo<AlarmDetailsType> TypeProperty = RegisterProperty<AlarmDetailsType>(c => c.Type);
        public static readonly PropertyInfo<bool> EnableAlarmProperty = RegisterProperty<bool>(c => c.EnableAlarm);
        public static readonly PropertyInfo<string> AlarmConditionValueProperty = RegisterProperty<string>(c => c.AlarmConditionValue);
        public static readonly PropertyInfo<ComparisionOperator> OperatorProperty = RegisterProperty<ComparisionOperator>(c => c.Operator);
        public static readonly PropertyInfo<string> ActiveDescriptionProperty = RegisterProperty<string>(c => c.ActiveDescription);
        public static readonly PropertyInfo<string> InactiveDescriptionProperty = RegisterProperty<string>(c => c.InactiveDescription);
        /// <summary>
        /// A new condition starts with severity 500 unless a value is set or loaded.
        /// </summary>
        public static readonly PropertyInfo<int> SeverityProperty = RegisterProperty<int>(c => c.Severity, defaultValue: 500);
        public static readonly PropertyInfo<bool> EnableAckSyncProperty = RegisterProperty<bool>(c => c.EnableAckSync);
        public static readonly PropertyInfo<string> AckSyncReadItemIdProperty = RegisterProperty<string>(c => c.AckSyncReadItemId);
        public static readonly PropertyInfo<string> AckSyncWriteItemIdProperty = RegisterProperty<string>(c => c.AckSyncWriteItemId);
        public static readonly PropertyInfo<string> AckSyncWriteAckedValueProperty = RegisterProperty<string>(c => c.AckSyncWriteAckedValue);
        public static readonly PropertyInfo<string> AckSyncReadAckedValueProperty = RegisterProperty<string>(c => c.AckSyncReadAckedValue);
        public static readonly PropertyInfo<bool> EnableValueSubstitutionProperty = RegisterProperty<bool>(c => c.EnableValueSubstitution);
        public static readonly PropertyInfo<string> ValueSubstitutionItemIdProperty = RegisterProperty<string>(c => c.ValueSubstitutionItemId);

        /// <summary>
        /// There is no setter; the value arrives only when the condition is loaded or copied.
        /// </summary>
        public Guid ParentId => GetProperty(ParentIdProperty);
        public AlarmDetailsType Type { get => GetProperty(TypeProperty); set => SetProperty(TypeProperty, value); }
        public bool EnableAlarm { get => GetProperty(EnableAlarmProperty); set => SetProperty(EnableAlarmProperty, value); }
        public string AlarmConditionValue { get => GetProperty(AlarmConditionValueProperty); set => SetProperty(AlarmConditionValueProperty, value); }
        public ComparisionOperator Operator { get => GetProperty(OperatorProperty); set => SetProperty(OperatorProperty, value); }
        public string ActiveDescription { get => GetProperty(ActiveDescriptionProperty); set => SetProperty(ActiveDescriptionProperty, value); }
        public string InactiveDescription { get => GetProperty(InactiveDescriptionProperty); set => SetProperty(InactiveDescriptionProperty, value); }
        public int Severity { get => GetProperty(SeverityProperty); set => SetProperty(SeverityProperty, value); }
        public bool EnableAckSync { get => GetProperty(EnableAckSyncProperty); set => SetProperty(EnableAckSyncProperty, value); }
        public string AckSyncReadItemId { get => GetProperty(AckSyncReadItemIdProperty); set => SetProperty(AckSyncReadItemIdProperty, value); }
        public string AckSyncWriteItemId { get => GetProperty(AckSyncWriteItemIdProperty); set => SetProperty(AckSyncWriteItemIdProperty, value); }
        public string AckSyncWriteAckedValue { get => GetProperty(AckSyncWriteAckedValueProperty); set => SetProperty(AckSyncWriteAckedValueProperty, value); }
        public string AckSyncReadAckedValue { get => GetProperty(AckSyncReadAckedValueProperty); set => SetProperty(AckSyncReadAckedValueProperty, value); }
        public bool EnableValueSubstitution { get => GetProperty(EnableValueSubstitutionProperty); set => SetProperty(EnableValueSubstitutionProperty, value); }
        public string ValueSubstitutionItemId { get => GetProperty(ValueSubstitutionItemIdProperty); set => SetProperty(ValueSubstitutionItemIdProperty, value); }

        public Guid BusinessObjectId => Id;

        /// <summary>
        /// Only length limits apply to the string properties; no value is required, and Severity
        /// has no rule here.
        /// </summary>
        protected override void AddBusinessRules() =>
            BusinessRules.AddMaxLength(AlarmConditionValueProperty, ActiveDescriptionProperty, InactiveDescriptionProperty, AckSyncReadItemIdProperty,
                AckSyncWriteItemIdProperty, AckSyncWriteAckedValueProperty, AckSyncReadAckedValueProperty, ValueSubstitutionItemIdProperty);
    }

    /// <summary>
    /// The list has no members of its own; ItemEdit fills it through FetchChildrenAsync,
    /// CreateChild and AddNew.
    /// </summary>
    [Serializable]
    public class AlarmDetailsEditCollection : Win911BusinessListBase<AlarmDetailsEditCollection, AlarmDetailsEdit>
    {
    }

    /// <summary>
    /// The light views of a source's items, found by the DAL of this name.
    /// </summary>
    public static class ItemAlarmLightViewCollection
    {
        /// <summary>
        /// The source's items changed after the time, with the alarms to subscribe.
        /// </summary>
        public static Task<GenericResult<List<IItemLightView>>> SearchAsync(Guid sourceId, DateTime newerThan) => Task.Run(() =>
        {
            // The work runs on a thread-pool thread. The data access layer is looked up by this
            // class's type, and ToList runs inside the try, so errors raised while the results are
            // enumerated are caught as well.
            try
            {
                var dal = (IItemAlarmViewCollectionDal)DalFactoryBase.GetDal(typeof(ItemAlarmLightViewCollection));
                return new GenericResult<List<IItemLightView>>(dal.Search(sourceId, newerThan).ToList());
            }
            catch (Exception ex)
            {
                // Logged as a warning and returned as a failed result, so callers never see the
                // exception thrown.
                Logger.LogException(ex, LogType.Warning, message: $"Unable to search the items of source {sourceId}.");
                return new GenericResult<List<IItemLightView>>(ex);
            }
        });
    }
}
