/*
 * Contract for item access on a source: it subscribes and unsubscribes items linked to alarm
 * detail ids, and reads or writes single values.
 */
using System;
using System.Collections.Generic;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Runtime.OpcUaClient;

namespace TELTATRA.Source.Opc.Runtime.SourceConnection
{
    public interface IClientProvider
    {
        /// <summary>
        /// Subscribing takes a list of ids at once, while unsubscribing removes one id per call.
        /// </summary>
        void SubscribeToItem(string opcItemId, List<Guid> alarmDetailEditIds);
        void UnsubscribeItem(string opcItemId, Guid alarmDetailEditId);
        /// <summary>
        /// Callers may omit the bit arguments; they default to BitPickOption.None and bit index 0.
        /// </summary>
        GenericResult<ItemValueReadResult> ReadValue(string opcItemId,
            BitPickOption bitPickOption = BitPickOption.None, int bitIndex = 0);
        GenericResult WriteValue(string opcItemId, string valueToWrite);
    }
}
