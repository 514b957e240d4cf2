/*
 * Contract for a disposable watchdog on one item. Client data updates its watched value, and it
 * can be acknowledged, reported, invalidated, or have its timer stopped, besides answering alarm
 * requests.
 */
using System;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Runtime.OpcUaClient;

namespace TELTATRA.Source.Opc.Runtime.Alarms
{
	internal interface IWatchdog : ISupportAlarmRequest, IDisposable
	{
		Guid BusinessObjectId { get; }
		string ItemId { get; }
		bool IsSilenced { get; set; }
		Task UpdateWatchdogValue(ClientReceivedDataDto clientReceivedDataDto);
		Task<GenericResult> Acknowledge(string actor, string comment);
		Task<AlarmItem> CreateReportAlarmItem(int index);
		void StopTimer();
		Task Invalidate();
	}
}
