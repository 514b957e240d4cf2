/*
 * Reads one source's changed items and their enabled alarm details in a single left-joined query
 * without change tracking, and builds the rows into a list before the context closes.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.DataAccess.EF.Entities;

namespace TELTATRA.Source.Opc.DataAccess.EF.ItemAlarmLight
{
    public partial class ItemAlarmLightViewCollectionDal
    {
        /// <summary>
        /// The source's items changed after the given time, one row per item and enabled alarm;
        /// an item without an enabled alarm gives one row without alarm columns.
        /// </summary>
        private IEnumerable<QueryResult> ExecuteQuery(Guid sourceId, DateTime newerThan)
        {
            // The context is disposed when this block ends, so ToList must run inside it; a query
            // returned unenumerated could not run afterwards.
            using (var context = new OpcModel())
            {
                // The date filter is strict, so an item modified exactly at newerThan is skipped.
                // An item with two enabled alarms and one disabled alarm gives two rows, both
                // carrying the item's Id.
                return (from item in context.ItemEntities.AsNoTracking()
                        where item.ParentId == sourceId && item.LastModifiedDate > newerThan
                        join detail in context.AlarmDetailsEntities.AsNoTracking().Where(d => d.EnableAlarm) on item.Id equals detail.ParentId into details
                        from detail in details.DefaultIfEmpty()
                        select new QueryResult
                        {
                            // The alarm columns are cast to nullable so a missing detail yields
                            // null, while Operator falls back to the enum default.
                            Id = item.Id,
                            ItemType = item.Type,
                            Name = item.Name,
                            ItemId = item.ItemId,
                            BitPick = item.BitPick,
                            LastModifiedDate = item.LastModifiedDate,
                            AlarmId = (Guid?)detail.Id,
                            AlarmType = (AlarmDetailsType?)detail.Type,
                            AlarmConditionValue = detail.AlarmConditionValue,
                            Operator = detail == null ? default(ComparisionOperator) : detail.Operator
                        }).ToList();
            }
        }
    }
}
