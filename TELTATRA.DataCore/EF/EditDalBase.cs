using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using TELTATRA.BusinessCore.DataAccess;

namespace TELTATRA.DataCore.EF
{
    /// <summary>
    /// Stores one business object as one record: every record property whose name is a managed
    /// property of the object takes its value. The record's id, dates and version are set here and
    /// loaded back into the object.
    /// </summary>
    public abstract class EditDalBase<TBusiness, TEntity, TContext> : IEditDal<TBusiness>
        where TBusiness : class, IManagedValues
        where TEntity : Win911EntityBase, new()
        where TContext : DbContext, new()
    {
        private static readonly PropertyInfo[] Columns =
            typeof(TEntity).GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();

        /// <summary>
        /// The stored record, or null.
        /// </summary>
        public virtual object Fetch(Guid id) => DataLayer<TContext>.Query<TEntity>(e => e.Id == id).SingleOrDefault();

        /// <summary>
        /// Adds the record: a new id when the object has none, both dates now and version 1.
        /// </summary>
        public virtual void Insert(TBusiness obj)
        {
            var entity = ToEntity(obj);
            if (entity.Id == Guid.Empty)
            {
                entity.Id = Guid.NewGuid();
            }

            entity.CreatedDate = entity.LastModifiedDate = DateTime.Now;
            entity.Version = 1;
            Save(entity, EntityState.Added);
            obj.LoadValue(nameof(Win911EntityBase.Id), entity.Id);
            obj.LoadValue(nameof(Win911EntityBase.CreatedDate), entity.CreatedDate);
            LoadChange(obj, entity);
        }

        /// <summary>
        /// Overwrites the stored record: modified now, the object's version plus one. A record that is
        /// not stored (any more) fails with DbUpdateConcurrencyException.
        /// </summary>
        public virtual void Update(TBusiness obj)
        {
            var entity = ToEntity(obj);
            entity.LastModifiedDate = DateTime.Now;
            entity.Version++;
            Save(entity, EntityState.Modified);
            LoadChange(obj, entity);
        }

        /// <summary>
        /// Deletes the record, if it is stored.
        /// </summary>
        public virtual void Delete(Guid id)
        {
            using (var context = new TContext())
            {
                var set = context.Set<TEntity>();
                set.RemoveRange(set.Where(e => e.Id == id));
                context.SaveChanges();
            }
        }

        /// <summary>
        /// The exception thrown when the licence does not cover the number of objects stored.
        /// </summary>
        /// <param name="objectNamePlural">What the licence counts, e.g. "nodes".</param>
        protected Exception ObjectCountLicenseException(string objectNamePlural) =>
            new LicenseException(typeof(TBusiness), null, $"The licence does not cover this number of {objectNamePlural}.");

        private static TEntity ToEntity(TBusiness obj)
        {
            var names = new HashSet<string>(obj.PropertyNames);
            var entity = new TEntity();
            foreach (var column in Columns.Where(c => names.Contains(c.Name)))
            {
                column.SetValue(entity, obj.GetValue(column.Name));
            }

            return entity;
        }

        private static void Save(TEntity entity, EntityState state)
        {
            using (var context = new TContext())
            {
                context.Entry(entity).State = state;
                context.SaveChanges();
            }
        }

        private static void LoadChange(TBusiness obj, TEntity entity)
        {
            obj.LoadValue(nameof(Win911EntityBase.LastModifiedDate), entity.LastModifiedDate);
            obj.LoadValue(nameof(Win911EntityBase.Version), entity.Version);
        }
    }

    /// <summary>
    /// Reads the record of a read-only business object; it is never written through this DAL.
    /// </summary>
    public abstract class ViewDalBase<TView, TEntity, TContext> : IEditDal<TView>
        where TView : class
        where TEntity : Win911EntityBase, new()
        where TContext : DbContext, new()
    {
        public virtual object Fetch(Guid id) => DataLayer<TContext>.Query<TEntity>(e => e.Id == id).SingleOrDefault();

        public void Insert(TView obj) => throw ReadOnly();

        public void Update(TView obj) => throw ReadOnly();

        public void Delete(Guid id) => throw ReadOnly();

        private static Exception ReadOnly() => new NotSupportedException($"{typeof(TView).Name} is read only.");
    }
}
