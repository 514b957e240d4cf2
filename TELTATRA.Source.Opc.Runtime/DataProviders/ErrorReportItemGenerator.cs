/*
 * Produces placeholder report items that stand in for items which could not be found, read or
 * loaded. Each public method passes an index and a resource error message to one of two private
 * builders. The builder writes the message into the value, name and description, and marks
 * GenericResult as failed. The not-found variants also pass the key's Id as extra detail, while
 * the read and load variants take only an index.
 */
using System;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.BusinessCore.Resources;
using TELTATRA.Source.Opc.Business.Resources;

namespace TELTATRA.Source.Opc.Runtime.DataProviders
{
    public static class ErrorReportItemGenerator
    {
        public static DataItem DataItemNotFound(ReportItemKey reportItemKey)
        {
            // The key's Id is added as the detail line of the error text, so the report shows
            // which item was missing.
            return GenerateErrorDataItem(reportItemKey.Index, StringResources.Error_ItemNotFound, $"{reportItemKey.Id.ToString()}");
        }

        public static DataItem DataItemReadError(int index)
        {
            return GenerateErrorDataItem(index, OpcStringResources.Error_ReadingDataItem);
        }
        public static AlarmItem AlarmItemNotFound(ReportItemKey reportItemKey)
        {
            return GenerateErrorAlarmItem(reportItemKey.Index, StringResources.Error_ItemNotFound, $"{reportItemKey.Id.ToString()}");
        }
        public static AlarmItem ErrorLoadingAlarmInformationAlarmItem(int index)
        {
            return GenerateErrorAlarmItem(index, OpcStringResources.Error_LoadingAlarmItem);
        }

        /// <summary>
        /// The error text is the message, a newline, the detail, then another newline; with no
        /// detail it becomes the message followed by two newlines.
        /// </summary>
        private static DataItem GenerateErrorDataItem(int index, string error, string additionalErrorDetail = "")
        {
            var dataItem = new DataItem
            {
                Index = index,
                Vtq = { Value = error },
                ItemInfo =
                {
                    Name = error,
                    Description = error
                },

            };
            dataItem.GenericResult.Succeeded = false;
            dataItem.GenericResult.Error = error + Environment.NewLine + additionalErrorDetail + Environment.NewLine;

            return dataItem;
        }
        /// <summary>
        /// Mirrors GenerateErrorDataItem for AlarmItem, with the same field layout and error text
        /// format.
        /// </summary>
        private static AlarmItem GenerateErrorAlarmItem(int index, string error, string additionalErrorDetail = "")
        {
            var alarmItem = new AlarmItem
            {
                Index = index,
                Vtq = { Value = error },
                ItemInfo =
                {
                    Name = error,
                    Description = error
                },

            };
            alarmItem.GenericResult.Succeeded = false;
            alarmItem.GenericResult.Error = error + Environment.NewLine + additionalErrorDetail + Environment.NewLine;

            return alarmItem;
        }
    }
}
