/*
 * Base class for an OPC client that reads, writes and subscribes to items while tracking which
 * alarms share each subscribed item. Subclasses supply the server access through the protected
 * abstract GetValue, WriteItemValue, Subscribe and Unsubscribe methods. The public read and write
 * wrappers here log any exception and return it as a GenericResult error. Subscriptions are
 * counted by alarm ID in AlarmMap: the first alarm for an item subscribes it, later alarms only
 * add their IDs, and removing the last ID unsubscribes it. Subclasses report incoming data and
 * server connection changes through the two protected Invoke methods, which raise the public
 * events.
 */
using System;
using System.Collections.Generic;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.EventArguments;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Resources;
using TELTATRA.Source.Opc.Runtime.Helpers;
using TELTATRA.Source.Opc.Runtime.OpcUaClient.AlarmMapping;
using TELTATRA.Source.Opc.Runtime.OpcUaClient.ToolkitLogging;
using TELTATRA.Source.Opc.Runtime.Services.Dto;
using TELTATRA.Source.Opc.Runtime.SourceConnection;

namespace TELTATRA.Source.Opc.Runtime.OpcUaClient
{
    internal abstract class Win911OpcDaClient : IWin911OpcDaClient, IClientProvider, IDisposable
    {
        private ILogger _logger;
        private IToolkitLogger _toolkitLogger;
        /// <summary>
        /// Keyed by OPC item ID; each entry holds the handle returned by Subscribe and the alarm
        /// detail edit IDs that use that item.
        /// </summary>
        protected AlarmMap AlarmMap { get; } = new AlarmMap();

        protected Win911OpcDaClient(bool onlyGoodQuality, string appName)
        {
            IsGoodQualityOnly = onlyGoodQuality;
            AppName = appName;
        }

        #region Abstract Methods
        public abstract bool Start();
        public abstract void Stop();
        public abstract void HeartbeatItemUpdated(string newOpcItemId, string oldOpcItemId, Guid alarmDetailEditId);
        public abstract GenericResult<List<BrowseItemDto>> BrowseItems();
        public abstract GenericResult TestConnection();
        #endregion

        #region Protected Abstract Methods
        protected abstract object GetValue(string opcItemId);
        protected abstract void WriteItemValue(string opcItemId, string valueToWrite);
        protected abstract int Subscribe(string opcItemId);
        protected abstract void Unsubscribe(int itemHandle);
        #endregion

        #region Properties
        protected string AppName { get; }
        protected bool IsGoodQualityOnly { get; }

        public ILogger Logger
        {
            // Creates a default RuntimeLogger on first read unless a logger was assigned earlier
            // through the setter.
            get => _logger ?? (_logger = new RuntimeLogger());
            set => _logger = value;
        }

        public IToolkitLogger ToolkitLogger
        {
            get => _toolkitLogger ?? (_toolkitLogger = new ToolkitLogger());
            set => _toolkitLogger = value;
        }
        #endregion

        #region Events
        public event EventHandler<EventArgs<ClientReceivedDataDto>> ClientReceivedData;
        public event EventHandler<bool> OpcServerConditionChanged;
        #endregion

        #region Get/Set Point Value Methods
        /// <summary>
        /// Makes WriteValue calls run one at a time across threads; ReadValue takes no lock.
        /// </summary>
        private readonly object _writeLock = new object();
        public GenericResult<ItemValueReadResult> ReadValue(string opcItemId, BitPickOption bitPickOption, int bitIndex)
        {
            try 
            {
                var readValue = GetValue(opcItemId);
                if (readValue == null)
                {
                    return new GenericResult<ItemValueReadResult>
                    {
                        Error = string.Format(OpcStringResources.Error_OpcClientReturnedNullValueForItemId, AppName, opcItemId)
                    };
                }
                // The type is captured before bit picking, so the result reports the item's own
                // type even when a single bit is returned; for example, a boxed Int32 read with a
                // bit option still reports Int32.
                var itemType = readValue.GetType();
                if (bitPickOption != BitPickOption.None)
                {
                    readValue = BitPickHelper.GetBitPickValue(readValue, bitPickOption, bitIndex);
                }
                return new GenericResult<ItemValueReadResult>(new ItemValueReadResult(readValue.ToString(), itemType, ""));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, 0,
                    $"{AppName}: Error occurred while reading value from itemId: {opcItemId}, with BitOption {bitPickOption} and bit index {bitIndex}");
                // Even on failure the result carries an ItemValueReadResult with only
                // ExceptionType set, so callers can see which exception occurred.
                return new GenericResult<ItemValueReadResult>(ex)
                {
                    Result = new ItemValueReadResult
                    {
                        ExceptionType = ex.GetType().ToString()
                    }
                };
            }
        }

        public GenericResult WriteValue(string opcItemId, string valueToWrite)
        {
            try
            {
                lock (_writeLock)
                {
                    WriteItemValue(opcItemId, valueToWrite);
                }
                return new GenericResult(true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, 0, AppName + ": Error occurred while write value: " + valueToWrite + " to item: " + opcItemId);
                return new GenericResult(ex);
            }
        }

        public void SubscribeToItem(string opcItemId, List<Guid> alarmDetailEditIds)
        {
            // If another alarm already subscribed this item, its IDs are merged without duplicates
            // and no second subscription is made; for example, an entry holding [A] called with
            // [A, B] ends up as [A, B].
            var existingAlarmMapItem = AlarmMap.GetEntry(opcItemId);
            if (existingAlarmMapItem != null)
            {
                //Combine list of alarm detail edit Ids on all alarms that share this item ID.
                foreach (var alarmId in alarmDetailEditIds)
                {
                    if (existingAlarmMapItem.AlarmIds.Contains(alarmId)) continue;
                    existingAlarmMapItem.AlarmIds.Add(alarmId);
                }
                return;
            }
            // Subscribe runs before the entry is added, so if it throws, no map entry is recorded
            // and the exception reaches the caller.
            var opcHandle = Subscribe(opcItemId);
            var newAlarmMapItem = new AlarmMapItem(opcItemId, opcHandle, alarmDetailEditIds);
            AlarmMap.AddOrUpdate(newAlarmMapItem);
        }

        public void UnsubscribeItem(string opcItemId, Guid alarmDetailEditId)
        {
            // Removes only this alarm's ID from the item's entry; a null result is treated as
            // nothing to unsubscribe.
            var mapItem = AlarmMap.RemoveSingleEntry(opcItemId, alarmDetailEditId);
            if (mapItem == null)
            {
                return;
            }
            // Other alarms still use this item, so the server subscription is kept.
            if (mapItem.AlarmIds.Count > 0)
            {
                return;
            }
            // The last alarm is gone, so the server handle is released first and then the entry is
            // dropped.
            Unsubscribe(mapItem.OpcHandle);
            AlarmMap.RemoveEntry(opcItemId);
        }

        public AlarmMapItem GetAlarmMap(string opcItemId)
        {
            return AlarmMap.GetEntry(opcItemId);
        }
        #endregion

        #region Protected Methods
        protected void InvokeClientReceivedData(ClientReceivedDataDto dataDto)
        {
            // The null-conditional call means raising the event with no subscribers does nothing.
            ClientReceivedData?.Invoke(this, 
                new EventArgs<ClientReceivedDataDto>(dataDto));
        }

        protected void InvokeOpcServerConditionChanged(bool connectionStatus)
        {
            OpcServerConditionChanged?.Invoke(this, connectionStatus);
        }
        #endregion
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The map is cleared only on the disposing path; this method itself never calls
            // Unsubscribe for the stored handles.
            if (!disposing) return;
            AlarmMap.RemoveAll();
        }
    }
}
