/*
 * Supplies one report data item, identified by source id and report key and read through a client
 * provider.
 */
using System;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Runtime.Alarms;
using TELTATRA.Source.Opc.Runtime.SourceConnection;

namespace TELTATRA.Source.Opc.Runtime.DataProviders
{
	internal interface IDataProvider
	{
		Guid SourceId { get; }
		DataItem RequestDataReportItem(IClientProvider dataReader);
		ReportItemKey ReportItemKey { get; }
	}
}
