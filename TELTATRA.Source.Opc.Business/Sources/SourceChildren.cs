/*
 * Holds the editable CSLA child objects of a source: its watchdogs, its health alarm and the
 * certificate acceptance policy for OPC UA, along with read-only interfaces over them. Each Edit
 * class saves through the base DataPortal_Insert, DataPortal_Update and DataPortal_DeleteSelf.
 * Only after that base call returns does it tell the runtime through RuntimeNotifier, so an
 * exception in the save sends no notice. Watchdogs and health alarms own label association
 * collections. FetchChildren loads these by matching the owner's Id, and CreateChildren starts
 * them empty. Deleting an owner first deletes its stored associations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Csla;
using Csla.Rules.CommonRules;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.SearchCriteria;
using TELTATRA.Source.Opc.Business.AssociationObjects;
using TELTATRA.Source.Opc.Business.ConfigurationClient;

namespace TELTATRA.Source.Opc.Business.Sources
{
    /// <summary>
    /// A watchdog as the runtime reads it: the item whose updates it expects within Timeout seconds.
    /// </summary>
    public interface IWatchdogEdit : IWin911BusinessObject
    {
        Guid Id { get; }

        string Name { get; }

        string ItemId { get; }

        /// <summary>
        /// Seconds without an update of ItemId that the watchdog allows. WatchdogEdit's rules hold
        /// it between 5 and 900.
        /// </summary>
        int Timeout { get; }

        Guid NotificationPolicyId { get; }

        string ActiveDescription { get; }

        string InactiveDescription { get; }

        string Description { get; }

        /// <summary>
        /// WatchdogEdit's rules hold it between 0 and 1000.
        /// </summary>
        int Severity { get; }

        /// <summary>
        /// The ids of its labels.
        /// </summary>
        IEnumerable<Guid> Labels { get; }
    }

    /// <summary>
    /// A health alarm as the runtime reads it.
    /// </summary>
    public interface IHealthAlarmEdit : IWin911BusinessObject
    {
        Guid Id { get; }

        string Description { get; }

        Guid NotificationPolicyId { get; }

        int Severity { get; }

        bool IsEnabled { get; }

        /// <summary>
        /// WatchdogEdit returns null here while its association collection is not loaded.
        /// </summary>
        IEnumerable<Guid> LabelIds { get; }
    }

    /// <summary>
    /// How the runtime accepts OPC UA server certificates.
    /// </summary>
    public interface ICommonCertificateEdit
    {
        bool AcceptAnyCertificate { get; }

        bool AllowSha1SignedCertificates { get; }

        bool AllowUserAcceptCertificate { get; }

        int MinimumCertificateKeySize { get; }
    }

    /// <summary>
    /// A watchdog of a source (WatchdogEntity), with its labels.
    /// </summary>
    [Serializable]
    public class WatchdogEdit : Win911BusinessBase<WatchdogEdit>, IWatchdogEdit
    {
        /// <summary>
        /// The notice goes out only after the base insert returns, so a failed insert reports
        /// nothing to the runtime.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            base.DataPortal_Insert();
            RuntimeNotifier.Inform(c => c.InformWatchdogCreated(Id, ParentId));
        }

        protected override void DataPortal_Update()
        {
            base.DataPortal_Update();
            RuntimeNotifier.Inform(c => c.InformWatchdogUpdated(Id, ParentId));
        }

        // Its labels are deleted with it.
        protected override void DataPortal_DeleteSelf()
        {
            // Associations whose WatchdogId equals Id are deleted before the watchdog itself, so
            // none is left referring to a removed watchdog.
            StoredChildren.Delete<WatchdogToLabelEditCollection>(new SearchCriterion(WatchdogToLabelEdit.WatchdogIdProperty, Id, "="));
            base.DataPortal_DeleteSelf();
            // Sent after both deletes, using the Id and ParentId the object still holds in memory.
            RuntimeNotifier.Inform(c => c.InformWatchdogDeleted(Id, ParentId));
        }

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        public static readonly PropertyInfo<Guid> ParentIdProperty = RegisterProperty<Guid>(c => c.ParentId);
        public static readonly PropertyInfo<string> ItemIdProperty = RegisterProperty<string>(c => c.ItemId);
        public static readonly PropertyInfo<int> TimeoutProperty = RegisterProperty<int>(c => c.Timeout);
        public static readonly PropertyInfo<Guid> NotificationPolicyIdProperty = RegisterProperty<Guid>(c => c.NotificationPolicyId);
        public static readonly PropertyInfo<string> ActiveDescriptionProperty = RegisterProperty<string>(c => c.ActiveDescription);
        public static readonly PropertyInfo<string> InactiveDescriptionProperty = RegisterProperty<string>(c => c.InactiveDescription);
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        public static readonly PropertyInfo<int> SeverityProperty = RegisterProperty<int>(c => c.Severity);
        /// <summary>
        /// The stored label associations of this watchdog. Labels projects them to label ids.
        /// </summary>
        public static readonly PropertyInfo<WatchdogToLabelEditCollection> LabelsAssociationProperty = RegisterProperty<WatchdogToLabelEditCollection>(c => c.LabelsAssociation);

        public string Name { get => GetProperty(NameProperty); set => SetProperty(NameProperty, value); }
        public Guid ParentId { get => GetProperty(ParentIdProperty); set => SetProperty(ParentIdProperty, value); }
        public string ItemId { get => GetProperty(ItemIdProperty); set => SetProperty(ItemIdProperty, value); }
        public int Timeout { get => GetProperty(TimeoutProperty); set => SetProperty(TimeoutProperty, value); }
        public Guid NotificationPolicyId { get => GetProperty(NotificationPolicyIdProperty); set => SetProperty(NotificationPolicyIdProperty, value); }
        public string ActiveDescription { get => GetProperty(ActiveDescriptionProperty); set => SetProperty(ActiveDescriptionProperty, value); }
        public string InactiveDescription { get => GetProperty(InactiveDescriptionProperty); set => SetProperty(InactiveDescriptionProperty, value); }
        public string Description { get => GetProperty(DescriptionProperty); set => SetProperty(DescriptionProperty, value); }
        public int Severity { get => GetProperty(SeverityProperty); set => SetProperty(SeverityProperty, value); }
        public WatchdogToLabelEditCollection LabelsAssociation => GetProperty(LabelsAssociationProperty);

        /// <summary>
        /// Null when the association collection was never loaded, that is, when neither
        /// FetchChildren nor CreateChildren ran. Otherwise it yields one LabelId per association,
        /// duplicates included, and is evaluated afresh each time it is enumerated.
        /// </summary>
        public IEnumerable<Guid> Labels => LabelsAssociation?.Select(l => l.LabelId);

        protected override void AddBusinessRules()
        {
            // Name must be set, and the five string properties get the length checks of
            // AddMaxLength.
            BusinessRules.AddRule(new Required(NameProperty));
            BusinessRules.AddMaxLength(NameProperty, ItemIdProperty, ActiveDescriptionProperty, InactiveDescriptionProperty, DescriptionProperty);
            // A Timeout of 3 or 1000 falls outside 5..900 and breaks its rule. The same applies to
            // a Severity such as -1 against 0..1000.
            BusinessRules.AddRange(TimeoutProperty, 5, 900);
            BusinessRules.AddRange(SeverityProperty, 0, 1000);
        }

        /// <summary>
        /// Fetches only associations whose WatchdogId equals this Id, so it must run after Id is
        /// loaded.
        /// </summary>
        protected override void FetchChildren() =>
            LoadProperty(LabelsAssociationProperty, DataPortal.FetchChild<WatchdogToLabelEditCollection>(new SearchCriterion(WatchdogToLabelEdit.WatchdogIdProperty, Id, "=")));

        /// <summary>
        /// A new watchdog starts with an empty association collection, so Labels yields an empty
        /// sequence rather than null.
        /// </summary>
        protected override void CreateChildren() => LoadProperty(LabelsAssociationProperty, DataPortal.CreateChild<WatchdogToLabelEditCollection>());
    }

    [Serializable]
    public class WatchdogEditCollection : Win911BusinessListBase<WatchdogEditCollection, WatchdogEdit>
    {
    }

    /// <summary>
    /// The health alarm of a source (HealthAlarmEntity), with its labels.
    /// </summary>
    [Serializable]
    public class HealthAlarmEdit : Win911BusinessBase<HealthAlarmEdit>, IHealthAlarmEdit
    {
        /// <summary>
        /// Insert, update and delete all send the same InformHealthAlarmUpdated notice with Id and
        /// ParentId.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            base.DataPortal_Insert();
            RuntimeNotifier.Inform(c => c.InformHealthAlarmUpdated(Id, ParentId));
        }

        protected override void DataPortal_Update()
        {
            base.DataPortal_Update();
            RuntimeNotifier.Inform(c => c.InformHealthAlarmUpdated(Id, ParentId));
        }

        // Its labels are deleted with it.
        protected override void DataPortal_DeleteSelf()
        {
            // Associations whose HealthAlarmId equals Id are removed first, so none outlives the
            // alarm.
            StoredChildren.Delete<HealthAlarmToLabelEditCollection>(new SearchCriterion(HealthAlarmToLabelEdit.HealthAlarmIdProperty, Id, "="));
            base.DataPortal_DeleteSelf();
            RuntimeNotifier.Inform(c => c.InformHealthAlarmUpdated(Id, ParentId));
        }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        public static readonly PropertyInfo<Guid> NotificationPolicyIdProperty = RegisterProperty<Guid>(c => c.NotificationPolicyId);
        public static readonly PropertyInfo<Guid> ParentIdProperty = RegisterProperty<Guid>(c => c.ParentId);
        public static readonly PropertyInfo<int> SeverityProperty = RegisterProperty<int>(c => c.Severity);
        public static readonly PropertyInfo<bool> IsEnabledProperty = RegisterProperty<bool>(c => c.IsEnabled);
        public static readonly PropertyInfo<HealthAlarmToLabelEditCollection> LabelsProperty = RegisterProperty<HealthAlarmToLabelEditCollection>(c => c.Labels);

        public string Description { get => GetProperty(DescriptionProperty); set => SetProperty(DescriptionProperty, value); }
        public Guid NotificationPolicyId { get => GetProperty(NotificationPolicyIdProperty); set => SetProperty(NotificationPolicyIdProperty, value); }
        /// <summary>
        /// This class never sets ParentId itself; the property offers only a getter.
        /// </summary>
        public Guid ParentId => GetProperty(ParentIdProperty);
        public int Severity { get => GetProperty(SeverityProperty); set => SetProperty(SeverityProperty, value); }
        public bool IsEnabled { get => GetProperty(IsEnabledProperty); set => SetProperty(IsEnabledProperty, value); }
        public HealthAlarmToLabelEditCollection Labels => GetProperty(LabelsProperty);

        /// <summary>
        /// Null while Labels is not loaded, and otherwise one LabelId per association.
        /// </summary>
        public IEnumerable<Guid> LabelIds => Labels?.Select(l => l.LabelId);

        protected override void AddBusinessRules()
        {
            // Only the Description length and a Severity from 0 to 1000 are checked. IsEnabled and
            // NotificationPolicyId take any value.
            BusinessRules.AddMaxLength(DescriptionProperty);
            BusinessRules.AddRange(SeverityProperty, 0, 1000);
        }

        /// <summary>
        /// Matches associations on HealthAlarmId equal to this Id, so Id must already be loaded.
        /// </summary>
        protected override void FetchChildren() =>
            LoadProperty(LabelsProperty, DataPortal.FetchChild<HealthAlarmToLabelEditCollection>(new SearchCriterion(HealthAlarmToLabelEdit.HealthAlarmIdProperty, Id, "=")));

        /// <summary>
        /// A new alarm gets an empty collection, so LabelIds is an empty sequence rather than null.
        /// </summary>
        protected override void CreateChildren() => LoadProperty(LabelsProperty, DataPortal.CreateChild<HealthAlarmToLabelEditCollection>());
    }

    [Serializable]
    public class HealthAlarmEditCollection : Win911BusinessListBase<HealthAlarmEditCollection, HealthAlarmEdit>
    {
    }

    /// <summary>
    /// The certificate acceptance policy of the OPC UA connections (CommonCertificateEntity).
    /// </summary>
    [Serializable]
    public class CommonCertificateEdit : Win911BusinessBase<CommonCertificateEdit>, ICommonCertificateEdit
    {
        /// <summary>
        /// The notice carries no ids: inserting, updating or deleting the policy all send the same
        /// parameterless call.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            base.DataPortal_Insert();
            RuntimeNotifier.Inform(c => c.InformCertificateAcceptancePolicyUpdated());
        }

        protected override void DataPortal_Update()
        {
            base.DataPortal_Update();
            RuntimeNotifier.Inform(c => c.InformCertificateAcceptancePolicyUpdated());
        }

        /// <summary>
        /// Unlike the watchdog and the health alarm, there are no child rows to remove before the
        /// base delete.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            base.DataPortal_DeleteSelf();
            RuntimeNotifier.Inform(c => c.InformCertificateAcceptancePolicyUpdated());
        }

        public static readonly PropertyInfo<bool> AcceptAnyCertificateProperty = RegisterProperty<bool>(c => c.AcceptAnyCertificate);
        public static readonly PropertyInfo<bool> AllowSha1SignedCertificatesProperty = RegisterProperty<bool>(c => c.AllowSha1SignedCertificates);
        public static readonly PropertyInfo<bool> AllowUserAcceptCertificateProperty = RegisterProperty<bool>(c => c.AllowUserAcceptCertificate);
        public static readonly PropertyInfo<int> MinimumCertificateKeySizeProperty = RegisterProperty<int>(c => c.MinimumCertificateKeySize);

        public bool AcceptAnyCertificate { get => GetProperty(AcceptAnyCertificateProperty); set => SetProperty(AcceptAnyCertificateProperty, value); }
        public bool AllowSha1SignedCertificates { get => GetProperty(AllowSha1SignedCertificatesProperty); set => SetProperty(AllowSha1SignedCertificatesProperty, value); }
        public bool AllowUserAcceptCertificate { get => GetProperty(AllowUserAcceptCertificateProperty); set => SetProperty(AllowUserAcceptCertificateProperty, value); }
        public int MinimumCertificateKeySize { get => GetProperty(MinimumCertificateKeySizeProperty); set => SetProperty(MinimumCertificateKeySizeProperty, value); }
    }

    [Serializable]
    public class CommonCertificateEditCollection : Win911BusinessListBase<CommonCertificateEditCollection, CommonCertificateEdit>
    {
    }
}
