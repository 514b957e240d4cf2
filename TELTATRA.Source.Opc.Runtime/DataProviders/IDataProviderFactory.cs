/*
 * Asynchronously builds data providers for a set of pending report keys and data items. It exposes
 * the logger, alarm factory and item-edit collection factory that its implementations work with.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Factories;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Runtime.Alarms;

namespace TELTATRA.Source.Opc.Runtime.DataProviders
{
	internal interface IDataProviderFactory
	{
		ILogger Logger { get; }
		IAlarmFactory AlarmFactory { get; }
		IObjectCollectionFactory<IItemEdit> ItemEditCollectionFactory { get; }
		Task<List<IDataProvider>> CreateDataProviders(Collection<ReportItemKey> pendingReportKeys, Collection<DataItem> dataItems);
	}
}
