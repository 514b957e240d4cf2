using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.DataCore.Criteria;
using SearchCriteria = TELTATRA.BusinessCore.SearchCriteria.SearchCriteria;

namespace TELTATRA.DataCore.EF
{
    /// <summary>
    /// Reads the records of a list of business objects (editable or read-only): all, by ids, by
    /// search criteria on the records' properties of the same names, or the children of a parent.
    /// </summary>
    public abstract class ListDalBase<TList, TItem, TEntity, TContext> : IListDal
        where TList : class
        where TItem : class
        where TEntity : Win911EntityBase, new()
        where TContext : DbContext, new()
    {
        public virtual IEnumerable<object> FetchAll() => Query(e => true);

        public virtual IEnumerable<object> Search(IEnumerable<Guid> ids)
        {
            var list = ids.ToList();
            return Query(e => list.Contains(e.Id));
        }

        public virtual IEnumerable<object> Search(SearchCriteria criteria) => Query(SearchCriteriaExpression.ToExpression<TEntity>(criteria));

        /// <summary>
        /// The records whose ParentId is the parent's id.
        /// </summary>
        /// <exception cref="NotSupportedException">The records have no ParentId.</exception>
        public virtual IEnumerable<object> FetchChildren(Guid parentId)
        {
            const string parentIdName = nameof(Win911ChildEntityBase.ParentId);
            if (typeof(TEntity).GetProperty(parentIdName) == null)
            {
                throw new NotSupportedException($"{typeof(TEntity).Name} has no {parentIdName}: its records have no parent.");
            }

            return Query(SearchCriteriaExpression.PropertyEquals<TEntity>(parentIdName, parentId));
        }

        /// <summary>
        /// The number of stored records, listed or not.
        /// </summary>
        public virtual int RecordCount() => DataLayer<TContext>.RecordCount<TEntity>();

        private static IEnumerable<object> Query(Expression<Func<TEntity, bool>> predicate) => DataLayer<TContext>.Query(predicate);
    }

    /// <summary>
    /// The list DAL of records that always belong to a parent record.
    /// </summary>
    public abstract class ChildListDalBase<TList, TItem, TEntity, TContext> : ListDalBase<TList, TItem, TEntity, TContext>
        where TList : class
        where TItem : class
        where TEntity : Win911ChildEntityBase, new()
        where TContext : DbContext, new()
    {
    }
}
