using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using Csla.Rules;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.BusinessCore.Business
{
    /// <summary>
    /// The base of the editable business objects: an id, the stored dates and version, and the data
    /// portal methods that store the object through its DAL, children with it.
    /// </summary>
    [Serializable]
    public abstract class Win911BusinessBase<T> : BusinessBase<T>, IWin911BusinessBase, IWin911BusinessObject, IGetAllBrokenRules, IManagedValues
        where T : Win911BusinessBase<T>
    {
        public static readonly PropertyInfo<Guid> IdProperty = RegisterProperty<Guid>(c => c.Id);
        public static readonly PropertyInfo<DateTime> CreatedDateProperty = RegisterProperty<DateTime>(c => c.CreatedDate);
        public static readonly PropertyInfo<DateTime> LastModifiedDateProperty = RegisterProperty<DateTime>(c => c.LastModifiedDate);
        public static readonly PropertyInfo<int> VersionProperty = RegisterProperty<int>(c => c.Version);

        public Guid Id
        {
            get => GetProperty(IdProperty);
            set => SetProperty(IdProperty, value);
        }

        public DateTime CreatedDate => GetProperty(CreatedDateProperty);

        public DateTime LastModifiedDate => GetProperty(LastModifiedDateProperty);

        public int Version => GetProperty(VersionProperty);

        /// <summary>
        /// True while the object has no id.
        /// </summary>
        public bool IsEmpty => Id == Guid.Empty;

        #region Factory methods

        public static Task<GenericResult<T>> CreateAsync() => Portal.TryAsync(() => DataPortal.CreateAsync<T>());

        public static Task<GenericResult<T>> CreateAsync(object criteria) => Portal.TryAsync(() => DataPortal.CreateAsync<T>(criteria));

        public static Task<GenericResult<T>> FetchAsync(Guid id) => Portal.TryAsync(() => DataPortal.FetchAsync<T>(id));

        /// <summary>
        /// Stores the object; the result is the stored object, or why it could not be stored. A stored
        /// child, such as one taken from a fetched list, is stored on its own, as its parent stores it.
        /// </summary>
        public new Task<GenericResult<T>> SaveAsync() => Portal.TryAsync(() => IsChild && !IsNew ? SaveStoredChildAsync() : base.SaveAsync());

        private async Task<T> SaveStoredChildAsync()
        {
            if (!IsDeleted && !IsValid) throw new InvalidOperationException("The object is not valid and can not be saved.");
            return IsDirty ? await DataPortal.UpdateAsync((T)this) : (T)this;
        }

        public async Task<GenericResult<object>> FetchNewInstance()
        {
            var result = await FetchAsync(Id);
            return new GenericResult<object>(result) { Result = result.Result };
        }

        #endregion

        #region Rules

        public async Task WaitUntilNotBusy()
        {
            while (IsBusy)
            {
                await Task.Delay(10);
            }
        }

        public BrokenRulesCollection RebuildAllBrokenRules()
        {
            BusinessRules.CheckRules();
            return BrokenRulesCollection;
        }

        #endregion

        #region Data access

        protected IEditDal<T> Dal => Portal.Dal<IEditDal<T>>(typeof(T));

        /// <summary>
        /// Loads the children after the object itself was loaded.
        /// </summary>
        protected virtual void FetchChildren()
        {
        }

        /// <summary>
        /// Creates the children of a new object.
        /// </summary>
        protected virtual void CreateChildren()
        {
        }

        /// <summary>
        /// Links a new child to its parent: its ParentId, where it has one, is the parent's id.
        /// </summary>
        protected virtual void SetParent(IWin911BusinessBase parent)
        {
            if (parent != null && Portal.Names(GetType()).Contains("ParentId"))
            {
                ((IManagedValues)this).LoadValue("ParentId", parent.Id);
            }
        }

        protected void DataPortal_Create() => DataPortal_Create(Guid.NewGuid());

        /// <summary>
        /// A new object with the given id.
        /// </summary>
        protected void DataPortal_Create(Guid id)
        {
            LoadProperty(IdProperty, id);
            CreateChildren();
        }

        protected void DataPortal_Fetch(Guid id)
        {
            Portal.Load(this, Dal.Fetch(id) ?? throw new KeyNotFoundException($"{typeof(T).Name} {id} does not exist."));
            FetchChildren();
        }

        protected virtual void DataPortal_Insert()
        {
            Dal.Insert((T)this);
            FieldManager.UpdateChildren(this);
        }

        protected virtual void DataPortal_Update()
        {
            Dal.Update((T)this);
            FieldManager.UpdateChildren(this);
        }

        protected virtual void DataPortal_DeleteSelf()
        {
            Dal.Delete(Id);
        }

        protected void Child_Create() => DataPortal_Create(Guid.NewGuid());

        protected void Child_Fetch(object record)
        {
            Portal.Load(this, record);
            FetchChildren();
        }

        protected void Child_Insert() => Child_Insert(null);

        protected void Child_Insert(IWin911BusinessBase parent)
        {
            SetParent(parent);
            DataPortal_Insert();
        }

        protected void Child_Update() => DataPortal_Update();

        protected void Child_Update(IWin911BusinessBase parent) => DataPortal_Update();

        protected void Child_DeleteSelf() => DataPortal_DeleteSelf();

        protected void Child_DeleteSelf(IWin911BusinessBase parent) => DataPortal_DeleteSelf();

        #endregion

        #region IManagedValues

        IEnumerable<string> IManagedValues.PropertyNames => new List<string>(Portal.Names(GetType()));

        object IManagedValues.GetValue(string name) => ReadProperty(Portal.Find(GetType(), name));

        void IManagedValues.LoadValue(string name, object value) => LoadProperty(Portal.Find(GetType(), name), value);

        #endregion
    }
}
