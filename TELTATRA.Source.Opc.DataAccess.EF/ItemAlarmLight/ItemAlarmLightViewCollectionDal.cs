/*
 * Builds lightweight item views for one source from ExecuteQuery rows, each pairing an item with
 * at most one alarm-details row. Rows are grouped per item and reduced to one ItemLightDto whose
 * Alarms list depends on the item's type: boolean items report only their hold-state alarm, analog
 * items every non-hold alarm, and other types none. A boolean item that lacks its expected row is
 * logged and dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Interfaces;
using TELTATRA.BusinessCore.Helpers;

namespace TELTATRA.Source.Opc.DataAccess.EF.ItemAlarmLight
{
    public partial class ItemAlarmLightViewCollectionDal : IItemAlarmViewCollectionDal
    {
        #region IItemAlarmViewCollectionDal Members

        public IEnumerable<IItemLightView> Search(Guid sourceId, DateTime newerThan)
        {
            // The anonymous {Id, ItemType} key compares by value, so all rows of one item fall
            // into one group; QueryGroup defines no equality and would not work as this key.
            var queryGroups = ExecuteQuery(sourceId, newerThan).GroupBy(i => new { i.Id, i.ItemType });

            List<ItemLightDto> resultList = new List<ItemLightDto>();

            foreach (var queryGroup in queryGroups)
            {
                // For a BooleanOn item the on-hold row supplies the item fields, because its alarm
                // is the one reported, and for a BooleanOff item the off-hold row; other items take
                // any row, since item columns repeat on each row.
                QueryResult first = queryGroup.Key.ItemType == AlarmType.BooleanOn
                                        ? queryGroup.FirstOrDefault(i => i.AlarmType == AlarmDetailsType.OnHoldState)
                                        : queryGroup.Key.ItemType == AlarmType.BooleanOff
                                            ? queryGroup.FirstOrDefault(i => i.AlarmType == AlarmDetailsType.OffHoldState)
                                            : queryGroup.First();

                // A boolean item with no row of its hold state is logged and skipped, so the result
                // can hold fewer items than the query.
                if (first == null)
                {
                    Logger.Log(LogType.Error, 0, $"Error fetching boolean alarm details for item with id {queryGroup.Key.Id}");
                    continue;
                }

                // The list goes to CreateItem empty and is filled by the switch below, after the
                // DTO exists.
                List<AlarmLightDto> alarms = new List<AlarmLightDto>();

                ItemLightDto item = CreateItem(first, alarms);

                switch (first.ItemType)
                {
                    case AlarmType.Analog:
                        // The HasValue test drops rows without alarm details, whose AlarmType is
                        // null, before .Value is read. Example: rows typed null, OnHoldState and
                        // one other type yield a single alarm.
                        alarms.AddRange(queryGroup.Where(i => i.AlarmType.HasValue && i.AlarmType != AlarmDetailsType.OnHoldState && i.AlarmType != AlarmDetailsType.OffHoldState).Select(alarm =>
                            new AlarmLightDto
                            {
                                Id = alarm.AlarmId.Value,
                                Type = alarm.AlarmType.Value,
                                Operator = alarm.Operator,
                                AlarmConditionValue = alarm.AlarmConditionValue
                            }));
                        break;

                    case AlarmType.BooleanOn:
                        {
                            // This finds the same row already chosen as first; AlarmId.Value
                            // throws InvalidOperationException if that row has a null AlarmId.
                            QueryResult alarm = queryGroup.First(i => i.AlarmType == AlarmDetailsType.OnHoldState);
                            alarms.Add(new AlarmLightDto { Id = first.AlarmId.Value, Type = AlarmDetailsType.OnHoldState, Operator = alarm.Operator, AlarmConditionValue = alarm.AlarmConditionValue });
                        }
                        break;

                    case AlarmType.BooleanOff:
                        {
                            // As for BooleanOn, first is this same off-hold row.
                            QueryResult alarm = queryGroup.First(i => i.AlarmType == AlarmDetailsType.OffHoldState);
                            alarms.Add(new AlarmLightDto { Id = alarm.AlarmId.Value, Type = AlarmDetailsType.OffHoldState, Operator = alarm.Operator, AlarmConditionValue = alarm.AlarmConditionValue });
                        }
                        break;
                }

                // Item types with no case above are still added, with an empty alarm list.
                resultList.Add(item);
            }

            return resultList;
        }

        #endregion

        /// <summary>
        /// Copies only item-level columns from the chosen row; alarm columns are handled by the
        /// switch in Search.
        /// </summary>
        private ItemLightDto CreateItem(QueryResult first, List<AlarmLightDto> alarms)
        {
            return new ItemLightDto
            {
                Id = first.Id,
                Name = first.Name,
                ItemId = first.ItemId,
                Type = first.ItemType,
                BitPick = first.BitPick,
                LastModifiedDate = first.LastModifiedDate,
                Alarms = alarms
            };
        }

        /// <summary>
        /// Item identity part of a query row; QueryResult adds the item columns and the joined
        /// alarm columns, with AlarmId and AlarmType nullable.
        /// </summary>
        protected class QueryGroup
        {
            public Guid Id { get; set; }

            public AlarmType ItemType { get; set; }
        }

        protected class QueryResult : QueryGroup
        {
            public string Name { get; set; }

            public string ItemId { get; set; }

            public BitPickOption BitPick { get; set; }

            public DateTime LastModifiedDate { get; set; }

            public Guid? AlarmId { get; set; }

            public AlarmDetailsType? AlarmType { get; set; }

            public string AlarmConditionValue { get; set; }

            public ComparisionOperator Operator { get; set; }
        }
    }
}
