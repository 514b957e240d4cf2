/*
 * Client contract for one OPC connection. It can be started and stopped, browse items, test the
 * connection, and look up an item's alarm map. Received data arrives through the
 * ClientReceivedData event, and server condition changes arrive through a bool event.
 * HeartbeatItemUpdated tells the client that the heartbeat's OPC item id changed from the old one
 * to the new one.
 */
using System;
using System.Collections.Generic;
using TELTATRA.BusinessCore.EventArguments;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Runtime.OpcUaClient.AlarmMapping;
using TELTATRA.Source.Opc.Runtime.OpcUaClient.ToolkitLogging;
using TELTATRA.Source.Opc.Runtime.Services.Dto;
using TELTATRA.Source.Opc.Runtime.SourceConnection;

namespace TELTATRA.Source.Opc.Runtime.OpcUaClient
{
	public interface IWin911OpcDaClient : IClientProvider, IDisposable
	{
		ILogger Logger { get; set; }
		IToolkitLogger ToolkitLogger { get; set; }
		event EventHandler<EventArgs<ClientReceivedDataDto>> ClientReceivedData;
		event EventHandler<bool> OpcServerConditionChanged;
		bool Start();
		void Stop();
		void HeartbeatItemUpdated(string newOpcItemId, string oldOpcItemId, Guid alarmDetailEditId);
		GenericResult<List<BrowseItemDto>> BrowseItems();
		GenericResult TestConnection();
		AlarmMapItem GetAlarmMap(string opcItemId);
	}
}
