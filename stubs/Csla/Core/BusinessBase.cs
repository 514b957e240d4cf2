// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Linq;
using Csla.Rules;

namespace Csla.Core
{
    /// <summary>
    /// The editable object without its own type: state flags, business rules and property setting.
    /// A new object is new and dirty; the data portal marks it old after a fetch or save.
    /// </summary>
    [Serializable]
    public abstract class BusinessBase : ManagedObjectBase, ITrackStatus
    {
        private bool _isNew = true;
        private bool _isSelfDirty = true;
        private bool _isDeleted;
        private bool _isChild;
        private bool _isBusy;
        private BusinessRules _businessRules;

        #region State

        public bool IsNew => _isNew;

        public bool IsDeleted => _isDeleted;

        public bool IsChild => _isChild;

        /// <summary>Changed itself, not counting its children.</summary>
        public bool IsSelfDirty => _isSelfDirty;

        public virtual bool IsDirty => _isSelfDirty || FieldManager.Children.Any(c => c.IsDirty);

        /// <summary>No broken rule of severity Error on the object itself.</summary>
        public bool IsSelfValid => BusinessRules.BrokenRules.ErrorCount == 0;

        public virtual bool IsValid => IsSelfValid && FieldManager.Children.All(c => c.IsValid);

        public virtual bool IsBusy => _isBusy || FieldManager.Children.Any(c => c.IsBusy);

        public virtual bool IsSavable => IsDirty && IsValid && !IsBusy && !IsChild;

        protected internal void MarkNew()
        {
            _isNew = true;
            _isDeleted = false;
            MarkDirty();
        }

        protected internal void MarkOld()
        {
            _isNew = false;
            _isSelfDirty = false;
        }

        protected void MarkDirty() => _isSelfDirty = true;

        protected internal void MarkDeleted()
        {
            _isDeleted = true;
            MarkDirty();
        }

        protected internal void MarkAsChild() => _isChild = true;

        /// <summary>A child object or list in a managed property changed, and the object's state with it.</summary>
        internal void OnChildChanged()
        {
            OnPropertyChanged(nameof(IsDirty));
            OnPropertyChanged(nameof(IsValid));
            OnPropertyChanged(nameof(IsSavable));
        }

        protected void MarkBusy() => _isBusy = true;

        protected void MarkIdle() => _isBusy = false;

        /// <summary>Marks the object for deletion; the next save deletes it.</summary>
        public virtual void Delete() => MarkDeleted();

        #endregion State

        #region Rules

        protected internal BusinessRules BusinessRules => (_businessRules ??= new BusinessRules()).For(this);

        public BrokenRulesCollection BrokenRulesCollection => BusinessRules.BrokenRules;

        /// <summary>Adds the type's rules through <see cref="Rules.BusinessRules.AddRule"/>; called once per type.</summary>
        protected virtual void AddBusinessRules() { }

        internal void AddBusinessRulesOnce() => AddBusinessRules();

        #endregion Rules

        /// <summary>
        /// Sets a property value; when it changes the object becomes dirty, the property's rules run and
        /// PropertyChanged is raised.
        /// </summary>
        protected void SetProperty<P>(PropertyInfo<P> property, P value)
        {
            if (EqualityComparer<P>.Default.Equals(ReadProperty(property), value)) return;
            LoadProperty(property, value);
            MarkDirty();
            BusinessRules.CheckRules(property);
            OnPropertyChanged(property.Name);
        }

        /// <summary>A root that is valid (or deleted) is saved when dirty; a child is saved by its parent.</summary>
        private protected bool CheckSavable()
        {
            if (IsChild) throw new InvalidOperationException("A child object is saved through its parent.");
            if (!IsDeleted && !IsValid) throw new InvalidOperationException("The object is not valid and can not be saved.");
            return IsDirty;
        }
    }
}
