/*
 * Contract for a disposable item alarm that also answers alarm requests. It exposes its identity,
 * item and condition info and working event. Callers can reset it, acknowledge it, invalidate it,
 * report on it, or feed it client data through ProcessAlarmUpdate. DispatcherProxy and
 * AlarmLifetimeIdGenerator are settable so they can be supplied after creation.
 */
using System;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Runtime.OpcUaClient;
using TELTATRA.Source.Opc.Runtime.Proxies;
using TELTATRA.Source.Opc.Runtime.SourceConnection;

namespace TELTATRA.Source.Opc.Runtime.Alarms
{
	internal interface IAlarm : ISupportAlarmRequest, IDisposable
	{
		Guid InstanceId { get; }
		Guid BusinessObjectId { get; }
		bool IsSilenced { get; set; }
		AlarmItemInfo AlarmItemInfo { get; }
		AlarmConditionInfo AlarmConditionInfo { get; }
		AlarmEvent WorkingAlarmEvent { get; }
		IClientProvider ClientProvider { get; }
		bool IsTerminalState { get; }
		IDispatcherProxy DispatcherProxy { get; set; }
		IAlarmLifetimeIdGenerator AlarmLifetimeIdGenerator { get; set; }
		Task ResetAlarm();
		Task<GenericResult> AcknowledgeAlarm(string actor, string ackComment = "");
		Task<bool> ProcessAlarmUpdate(ClientReceivedDataDto clientReceivedDataDto);
		Task Invalidate();
		Task<AlarmItem> CreateReportAlarmItem(int index);
	}
}
