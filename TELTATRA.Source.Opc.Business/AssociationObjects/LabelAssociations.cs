/*
 * Defines the association records that link a label to an owner, along with the lists that hold
 * them. Each record keeps LabelId plus an owner id, and the subclass names the property for that
 * owner id through OwnerIdProperty. SetParent copies the parent's Id into that property. A list is
 * fetched by a search criterion on the owner column, using the data access layer registered for
 * the list's own type, and each returned record becomes one child. Three concrete record and list
 * pairs cover items, watchdogs and health alarms.
 */
using System;
using Csla;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.SearchCriteria;

namespace TELTATRA.Source.Opc.Business.AssociationObjects
{
    /// <summary>
    /// A label given to an object (a Dispatcher label by its id). The owner's id is stored under
    /// the owner's own column (ItemId, WatchdogId, HealthAlarmId) and is set when the owner saves it.
    /// </summary>
    [Serializable]
    public abstract class LabelAssociationEdit<T> : Win911BusinessBase<T> where T : LabelAssociationEdit<T>
    {
        /// <summary>
        /// Holds the id of the label itself; the owner's id lives in the subclass's own property.
        /// </summary>
        public static readonly PropertyInfo<Guid> LabelIdProperty = RegisterProperty<Guid>(c => c.LabelId);

        public Guid LabelId { get => GetProperty(LabelIdProperty); set => SetProperty(LabelIdProperty, value); }

        /// <summary>
        /// Each subclass returns its registered owner property, such as ItemIdProperty, so
        /// SetParent writes the parent id into the right column.
        /// </summary>
        protected abstract PropertyInfo<Guid> OwnerIdProperty { get; }

        /// <summary>
        /// The owner id is loaded rather than set, so it bypasses the property's setter. A null
        /// parent leaves whatever owner id is already stored.
        /// </summary>
        protected override void SetParent(IWin911BusinessBase parent)
        {
            if (parent != null)
            {
                LoadProperty(OwnerIdProperty, parent.Id);
            }
        }
    }

    /// <summary>
    /// The labels of one owner, fetched by the owner's id column.
    /// </summary>
    [Serializable]
    public abstract class LabelAssociationEditCollection<TL, T> : Win911BusinessListBase<TL, T>
        where TL : LabelAssociationEditCollection<TL, T>
        where T : LabelAssociationEdit<T>
    {
        /// <summary>
        /// The data access layer is looked up by the concrete list type TL, so every concrete list
        /// needs its own registration. The caller passes a criterion on the owner column, such as
        /// ItemId equal to the owner's Id.
        /// </summary>
        protected void Child_Fetch(SearchCriterion owner)
        {
            foreach (var record in ((IListDal)DalFactoryBase.GetDal(typeof(TL))).Search(new SearchCriteria(owner)))
            {
                // Each search record is handed to FetchChild, which builds one T from it.
                Add(DataPortal.FetchChild<T>(record));
            }
        }
    }

    [Serializable]
    public class ItemToLabelEdit : LabelAssociationEdit<ItemToLabelEdit>
    {
        public static readonly PropertyInfo<Guid> ItemIdProperty = RegisterProperty<Guid>(c => c.ItemId);

        /// <summary>
        /// The property has no public setter, unlike WatchdogId and HealthAlarmId, so only
        /// SetParent's LoadProperty assigns it.
        /// </summary>
        public Guid ItemId => GetProperty(ItemIdProperty);

        protected override PropertyInfo<Guid> OwnerIdProperty => ItemIdProperty;
    }

    [Serializable]
    public class ItemToLabelEditCollection : LabelAssociationEditCollection<ItemToLabelEditCollection, ItemToLabelEdit>
    {
    }

    [Serializable]
    public class WatchdogToLabelEdit : LabelAssociationEdit<WatchdogToLabelEdit>
    {
        public static readonly PropertyInfo<Guid> WatchdogIdProperty = RegisterProperty<Guid>(c => c.WatchdogId);

        public Guid WatchdogId { get => GetProperty(WatchdogIdProperty); set => SetProperty(WatchdogIdProperty, value); }

        protected override PropertyInfo<Guid> OwnerIdProperty => WatchdogIdProperty;
    }

    [Serializable]
    public class WatchdogToLabelEditCollection : LabelAssociationEditCollection<WatchdogToLabelEditCollection, WatchdogToLabelEdit>
    {
    }

    [Serializable]
    public class HealthAlarmToLabelEdit : LabelAssociationEdit<HealthAlarmToLabelEdit>
    {
        public static readonly PropertyInfo<Guid> HealthAlarmIdProperty = RegisterProperty<Guid>(c => c.HealthAlarmId);

        public Guid HealthAlarmId { get => GetProperty(HealthAlarmIdProperty); set => SetProperty(HealthAlarmIdProperty, value); }

        protected override PropertyInfo<Guid> OwnerIdProperty => HealthAlarmIdProperty;
    }

    [Serializable]
    public class HealthAlarmToLabelEditCollection : LabelAssociationEditCollection<HealthAlarmToLabelEditCollection, HealthAlarmToLabelEdit>
    {
    }
}
