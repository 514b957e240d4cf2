using System;
using System.Collections.Generic;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Enumerations;

namespace TELTATRA.Source.Opc.Business.Interfaces
{
    /// <summary>
    /// The item-to-label list DAL with a cache of the labels of a source's items: loaded in one
    /// query, then read per item from the same DAL instance.
    /// </summary>
    public interface IItemToLabelEditCollectionDal
    {
        GenericResult LoadSourceItemLabels(Guid sourceId);

        object[] GetItemLabels(Guid itemId);
    }

    /// <summary>
    /// The DAL of the light views of a source's items with their alarms.
    /// </summary>
    public interface IItemAlarmViewCollectionDal
    {
        /// <summary>
        /// The items of the source changed after the time, each with the alarms it subscribes.
        /// </summary>
        IEnumerable<IItemLightView> Search(Guid sourceId, DateTime newerThan);
    }

    /// <summary>
    /// What the runtime needs of an item to subscribe it before the item is loaded.
    /// </summary>
    public interface IItemLightView
    {
        Guid Id { get; }

        string ItemId { get; }

        string Name { get; }

        AlarmType Type { get; }

        BitPickOption BitPick { get; }

        DateTime LastModifiedDate { get; }

        IEnumerable<IAlarmLightView> Alarms { get; }
    }

    /// <summary>
    /// What the runtime needs of an alarm detail to decide whether its item must be loaded.
    /// </summary>
    public interface IAlarmLightView
    {
        Guid Id { get; }

        AlarmDetailsType Type { get; }

        string AlarmConditionValue { get; }

        ComparisionOperator Operator { get; }
    }
}
