/*
 * Reads one report value through a client provider and turns it into a report data item at the
 * key's index. The constructor fixes whether each read targets the alarm's own OPC item or a
 * substitution item. RequestDataReportItem then does one read per call and converts a successful
 * result through the alarm info. A failed read returns a read-error item with the same index.
 */
using System;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Runtime.Alarms;
using TELTATRA.Source.Opc.Runtime.OpcUaClient;
using TELTATRA.Source.Opc.Runtime.SourceConnection;

namespace TELTATRA.Source.Opc.Runtime.DataProviders
{
    internal class ItemDataProvider : IDataProvider
    {
        private readonly AlarmItemInfo _alarmItemInfo;
        private readonly bool _valueSubstitutionEnable;
        private readonly string _valueSubstitutionItemId;

        public Guid SourceId { get; }

        public ReportItemKey ReportItemKey { get; }

        public ItemDataProvider(AlarmItemInfo alarmItemInfo, ReportItemKey reportItemKey, bool valueSubstitutionEnable, string valueSubstitutionItemId)
        {
            _alarmItemInfo = alarmItemInfo;
            ReportItemKey = reportItemKey;
            SourceId = alarmItemInfo.SourceId;
            _valueSubstitutionEnable = valueSubstitutionEnable;
            _valueSubstitutionItemId = valueSubstitutionItemId;
        }

        public DataItem RequestDataReportItem(IClientProvider dataReader)
        {
            GenericResult<ItemValueReadResult> readResult;
            if (_valueSubstitutionEnable)
            {
                // A substitution item is read without bit picking and with bit index 0, whereas
                // the alarm's own item below applies the alarm's bit pick type and index.
                readResult = dataReader.ReadValue(_valueSubstitutionItemId, BitPickOption.None, 0);
            }
            else
            {
                readResult = dataReader.ReadValue(_alarmItemInfo.OpcItemId, _alarmItemInfo.BitPickType, _alarmItemInfo.BitIndex);
            }
            if (readResult.Succeeded)
            {
                var dataItem = _alarmItemInfo.CreateReportDataItem(ReportItemKey.Index, readResult.Result);
                return dataItem;
            }
            // A failed read does not throw; the caller receives an error item so the report slot
            // is still filled.
            return ErrorReportItemGenerator.DataItemReadError(ReportItemKey.Index);
        }

    }
}
