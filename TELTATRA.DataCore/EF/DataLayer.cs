using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using TELTATRA.BusinessCore.Helpers;

namespace TELTATRA.DataCore.EF
{
    /// <summary>
    /// The module's data as a whole, in the database of the context: record counts and clearing.
    /// Clearing is done in two steps: the data is marked for purging, which checks that it can be
    /// reached, and then either purged or the mark is undone.
    /// </summary>
    public static class DataLayer<TContext> where TContext : DbContext, new()
    {
        /// <summary>
        /// True between <see cref="MarkForPurge"/> and <see cref="Purge"/> or <see cref="UndoMarkForPurge"/>.
        /// </summary>
        public static bool IsMarkedForPurge { get; private set; }

        /// <summary>
        /// The number of stored records of this type.
        /// </summary>
        public static int RecordCount<TEntity>() where TEntity : class
        {
            using (var context = new TContext())
            {
                return context.Set<TEntity>().Count();
            }
        }

        /// <summary>
        /// Marks the module's data for purging once every record set of the context can be read.
        /// </summary>
        /// <returns>False, logged, when the data cannot be reached.</returns>
        public static bool MarkForPurge()
        {
            try
            {
                using (var context = new TContext())
                {
                    foreach (var set in Sets(context))
                    {
                        Enumerable.Cast<object>(set.AsNoTracking()).Any();
                    }
                }

                IsMarkedForPurge = true;
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, message: $"The data of {typeof(TContext).Name} cannot be marked for purging.");
                return false;
            }
        }

        /// <summary>
        /// Takes back the purge mark; the data stays as it is.
        /// </summary>
        public static void UndoMarkForPurge() => IsMarkedForPurge = false;

        /// <summary>
        /// Deletes every record of every record set of the context in one transaction, marked or not,
        /// and takes back the purge mark. The schema stays.
        /// </summary>
        /// <returns>False, logged, when the records could not be deleted; then none is.</returns>
        public static bool Purge()
        {
            try
            {
                using (var context = new TContext())
                {
                    context.Configuration.AutoDetectChangesEnabled = false;
                    foreach (var set in Sets(context))
                    {
                        set.RemoveRange(Enumerable.Cast<object>(set).ToList());
                    }

                    context.SaveChanges();
                }

                IsMarkedForPurge = false;
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, message: $"The data of {typeof(TContext).Name} could not be purged.");
                return false;
            }
        }

        /// <summary>
        /// The records of this type that meet the predicate, read without tracking.
        /// </summary>
        internal static List<TEntity> Query<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : class
        {
            using (var context = new TContext())
            {
                return context.Set<TEntity>().AsNoTracking().Where(predicate).ToList();
            }
        }

        /// <summary>
        /// The record sets of the context: one per DbSet property.
        /// </summary>
        private static IEnumerable<DbSet> Sets(TContext context) =>
            typeof(TContext).GetProperties()
                            .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                            .Select(p => context.Set(p.PropertyType.GetGenericArguments()[0]));
    }
}
