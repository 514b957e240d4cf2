using System;
using System.Collections.Generic;

namespace TELTATRA.Source.Opc.Runtime.OpcUaClient.AlarmMapping
{
    /// <summary>
    ///     Represents an Opc alarm item and its associated alarm ids
    /// </summary>
    public class AlarmMapItem
    {
        #region Ctor

        /// <summary>
        /// Keeps the caller's list out of the item: the ids are copied into a fresh list, so later
        /// changes to the argument do not reach the map. A null argument gives an empty list.
        /// </summary>
        public AlarmMapItem(string itemId, int handle, List<Guid> alarmDetailEditIds)
        {
            ItemId = itemId;
            OpcHandle = handle;

            // the alarm needs a collection of alarm ids
            AlarmIds = new List<Guid>();

            if (alarmDetailEditIds != null)
            {
                AlarmIds.AddRange(alarmDetailEditIds);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Represents the handle of the item assigned by Opc.
        /// </summary>
        public int OpcHandle { get; set; }

        /// <summary>
        ///     The full item Id of the opc item
        /// </summary>
        public string ItemId { get; set; }

        /// <summary>
        ///     A collection of alarm edit Ids
        /// </summary>
        public List<Guid> AlarmIds { get; set; }

        #endregion
    }
}
