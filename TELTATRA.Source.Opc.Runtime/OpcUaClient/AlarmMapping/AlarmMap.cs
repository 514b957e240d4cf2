using System;
using System.Collections.Concurrent;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;

namespace TELTATRA.Source.Opc.Runtime.OpcUaClient.AlarmMapping
{
    /// <summary>
    ///     Maps alarms based on their handles to enable an opc source to
    ///     retrieve alarm edits extremely quickly. A handle map is usually generated after
    ///     a configuration push has been received
    /// </summary>
    internal class AlarmMap
    {
        #region Logger

        /// <summary>
        /// Created lazily on first read so tests can inject a logger before any call logs.
        /// </summary>
        private ILogger _logger;

        public ILogger Logger
        {
            get => _logger ?? (_logger = new RuntimeLogger());
            set => _logger = value;
        }

        #endregion

        #region Fields & Ctor

        /// <summary>
        ///     A map of <see cref="AlarmMapItem" />. The key is a string value that represents the full Opc
        ///     identifier for an Alarm item. No two elements in this property will have the same key
        /// </summary>
        private readonly ConcurrentDictionary<string, AlarmMapItem> _map = new ConcurrentDictionary<string, AlarmMapItem>();

        #endregion

        #region Public API

        /// <summary>
        ///     Adds or Updates an alarm map item in the collection.
        /// </summary>
        /// <param name="alarmMapItem">The alarm map item.</param>
        /// <returns>True if it add/update is successful, false otherwise</returns>
        public bool AddOrUpdate(AlarmMapItem alarmMapItem)
        {
            // fail quickly if the values are wrong
            try
            {
                if (alarmMapItem == null)
                {
                    return false;
                }

                // The key is the item id, so a second item with the same id replaces the first
                // whole and its alarm ids are not merged. A null ItemId makes the dictionary
                // throw, which the catch turns into false.
                _map.AddOrUpdate(alarmMapItem.ItemId, alarmMapItem, (s, item) => alarmMapItem);
                return true;
            }
            catch (Exception ex)
            {
                // The message uses the null-conditional, so logging still works when the item was
                // null.
                Logger.LogException(ex, 0,
                    $"Error adding or updating alarm map for Opc Item: {alarmMapItem?.ItemId}");

                return false;
            }
        }

        /// <summary>
        ///     Removes an entry given its Opc ID and Teltatra Object Id
        /// </summary>
        /// <param name="opcItemId">The Opc Id of the parent item</param>
        /// <param name="win911ObjectId">The Teltatra ObjectId of the child item</param>
        /// <returns>The Alarm Map Item that was modified.</returns>
        public AlarmMapItem RemoveSingleEntry(string opcItemId, Guid win911ObjectId)
        {
            // fail quickly if the values are wrong
            if (string.IsNullOrEmpty(opcItemId))
            {
                return null;
            }

            // Returns null when the id is not mapped. Otherwise the stored item is changed in
            // place and stays in the map even if its last alarm id is removed.
            if (_map.TryGetValue(opcItemId, out var result))
            {
                // List.Remove drops only the first match. It is not synchronized, so concurrent
                // edits of the same item's list race even though the dictionary itself is
                // concurrent.
                result.AlarmIds.Remove(win911ObjectId);
            }

            return result;
        }

        /// <summary>
        ///     Removes an entry from the map given the Opc Id of the item to remove
        /// </summary>
        /// <param name="opcItemId">The Opc Id of the item to remove</param>
        /// <returns>The Alarm Map Item that was removed</returns>
        public AlarmMapItem RemoveEntry(string opcItemId)
        {
            // fail quickly if the values are wrong
            if (string.IsNullOrEmpty(opcItemId))
            {
                return null;
            }

            // Returns null when nothing was mapped under the id.
            _map.TryRemove(opcItemId, out var result);
            return result;
        }

        /// <summary>
        ///     Removes all entries in the alarm item collection
        /// </summary>
        public void RemoveAll()
        {
            _map.Clear();
        }

        /// <summary>
        ///     Gets an entry from the map given the Opc Id of the item to retrieve
        /// </summary>
        /// <param name="opcItemId">The Opc Id of the item to retrieve</param>
        /// <returns>The Alarm Map Item that was found or null</returns>
        public AlarmMapItem GetEntry(string opcItemId)
        {
            // fail quickly if the values are wrong
            if (string.IsNullOrEmpty(opcItemId))
            {
                return null;
            }

            _map.TryGetValue(opcItemId, out var result);
            return result;
        }

        #endregion
    }
}
