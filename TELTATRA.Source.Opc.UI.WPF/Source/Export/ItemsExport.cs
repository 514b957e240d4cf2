/*
 * Exports OPC items and watchdogs to an Excel workbook built with the Telerik spreadsheet model.
 * PerformExportItemsAsync splits the items by alarm type and passes each group to a sheet writer.
 * Each writer adds one worksheet, writes a bold header row from its static title array, then
 * writes one row per entry from row 1 down. Notification policies and labels are written by
 * display name, looked up in SharedItemsProvider. When the item list is empty, sample items are
 * created, plus a sample watchdog if that list is also empty, so the file can serve as a filled-in
 * template.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Csla;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.AssociationObjects;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.UI.WPF.Helpers;
using TELTATRA.Source.Opc.UI.WPF.Resources;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.Model;
using TELTATRA.Dispatcher.Business.Label;
using TELTATRA.Dispatcher.Business.NotificationPolicy;
using TELTATRA.Source.Opc.Business.Enumerations;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Export
{
    public static class ItemsExport
    {
        /// <summary>
        /// This is declared before the header arrays because static field initializers run in
        /// textual order. The headers interpolate this value, so moving it below them would put a
        /// null character into the header text. GetLabels uses the same divider to join names, so
        /// header and data always agree.
        /// </summary>
        static readonly char LabelsDivider = ';';

        /// <summary>
        /// Column titles for the Boolean sheet. Each title's position must equal the column index
        /// that ExportBooleanItems writes, so adding or moving a column means changing both places.
        /// </summary>
        static readonly string[] ExportHeaderBoolean =
        {
            "Item Id",
            "Name",
            "Bit Pick Type",
            "Bit Index",
            "Notification Policy",
            "Units",
            "Item Description",
            $"Labels (separated by \"{LabelsDivider}\")",
            "Alarm Trigger Condition",
            "Priority",
            "Alarm Delay Seconds",
            "Active Description",
            "Inactive Description",
            "Value Substitution Item Id",
            "Enable Ack Sync",
            "Ack sync Read ItemId",
            "Ack sync Read Value",
            "Ack sync Write ItemId",
            "Ack sync Write Value"
        };


        /// <summary>
        /// Titles for the ValueMatch sheet. They match the Boolean layout except that "Alarm
        /// Condition Value" replaces the two bit-pick columns, so every later column sits one index
        /// lower.
        /// </summary>
        static readonly string[] ExportHeaderValueMatch =
        {
            "Item Id",
            "Name",
            "Alarm Condition Value",
            "Notification Policy",
            "Units",
            "Item Description",
            $"Labels (separated by \"{LabelsDivider}\")",
            "Alarm Trigger Condition",
            "Priority",
            "Alarm Delay Seconds",
            "Active Description",
            "Inactive Description",
            "Value Substitution Item Id",
            "Enable Ack Sync",
            "Ack sync Read ItemId",
            "Ack sync Read Value",
            "Ack sync Write ItemId",
            "Ack sync Write Value"
        };


        /// <summary>
        /// Titles for the Level sheet. Common fields and deadband settings fill columns 0 to 8,
        /// then four blocks of five columns follow for HiHi, Hi, Lo and LoLo, ending at index 28.
        /// Unlike the Boolean sheet, Item Description comes before Units here.
        /// </summary>
        static readonly string[] ExportHeaderLevel =
        {
            "Item Id",
            "Name",
            "Notification Policy",
            "Item Description",
            "Units",
            $"Labels (separated by \"{LabelsDivider}\")",
            "Deadband Value",
            "Deadband Operator",
            "Alarm Delay Seconds",
            "Enable HiHi Alarm",
            "HiHi Alarm Condition Limit",
            "HiHi Active Desc",
            "HiHi Inactive Desc",
            "HiHi Priority",
            "Enable Hi Alarm",
            "Hi Alarm Condition Limit",
            "Hi Active Desc",
            "Hi Inactive Desc",
            "Hi Priority",
            "Enable Lo Alarm",
            "Lo Alarm Condition Limit",
            "Lo Active Desc",
            "Lo Inactive Desc",
            "Lo Priority",
            "Enable LoLo Alarm",
            "LoLo Alarm Condition Limit",
            "LoLo Active Desc",
            "LoLo Inactive Desc",
            "LoLo Priority"
        };

        /// <summary>
        /// Titles for the no-alarm sheet, written without spaces. They cover only identity,
        /// bit-pick, description, units and labels.
        /// </summary>
        static readonly string[] ExportHeaderNoAlarm =
        {
            "ItemId",
            "Name",
            "BitPickType",
            "BitIndex",
            "Description",
            "Units",
            $"Labels (separated by \"{LabelsDivider}\")"
        };

        /// <summary>
        /// Titles for the watchdog sheet. Name comes before ItemId here, the reverse of the item
        /// sheets.
        /// </summary>
        static readonly string[] ExportHeaderWatchdog =
        {
            "Name",
            "ItemId",
            "Description",
            "Active Description",
            "Inactive Description",
            "Severity",
            "Timeout",
            "Notification Policy",
            $"Labels (separated by \"{LabelsDivider}\")"

        };


        /// <summary>
        /// Builds the whole workbook in memory and opens the target file only after every sheet is
        /// filled, so an exception while building sheets happens before the file is touched.
        /// Returns GenericResult(true) on success, or a result carrying the exception message; no
        /// exception leaves this method.
        /// </summary>
        public static async Task<GenericResult> PerformExportItemsAsync(String fileName, List<ItemEdit> items, List<WatchdogEdit> watchdogs)
        {
            try
            {
                // An empty item list switches to template mode. Four sample items are created, one
                // per alarm type, so every item sheet gets an example row.
                if (items?.Count == 0)
                {
                    items = await CreateDummyItems();

                    // The sample watchdog only replaces an empty watchdog list when the items were
                    // empty too. With real items and no watchdogs, the watchdog sheet gets just
                    // its header.
                    if (watchdogs?.Count == 0)
                    {
                        watchdogs = await CreateDummyWatchdog();
                    }
                }

                Workbook workbook = new Workbook();

                // Each writer appends its worksheet, so this call sequence sets the tab order:
                // ValueMatch, Boolean, Level, NoAlarm, Watchdog. The Where filters are lazy and
                // are enumerated inside each writer.
                ExportValueMatchItems(workbook, items?.Where(i => i.Type == AlarmType.ValueMatch));

                ExportBooleanItems(workbook, items?.Where(i => i.Type == AlarmType.Boolean));

                ExportLevelItems(workbook, items?.Where(i => i.Type == AlarmType.Level));

                ExportNoAlarmItems(workbook, items?.Where(i => i.Type == AlarmType.NoAlarm));

                ExportWatchdogs(workbook, watchdogs);


                XlsxFormatProvider provider = new XlsxFormatProvider();
                // FileMode.Create overwrites any existing file with this name. The using block
                // closes the stream even if Export throws.
                using (FileStream output = new FileStream(fileName, FileMode.Create))
                {
                    provider.Export(workbook, output);
                }

                return new GenericResult(true);
            }
            catch (Exception ex)
            {
                // The exception is logged here and reduced to its message, so callers see a failed
                // GenericResult instead of an exception.
                Logger.LogException(ex, exceptionMessage: "Unable to export OPC items");

                return new GenericResult(ex.Message);
            }
        }

        /// <summary>
        /// Writes one row per Boolean item. The column indexes below mirror ExportHeaderBoolean and
        /// must stay in step with it.
        /// </summary>
        static void ExportBooleanItems(Workbook workbook, IEnumerable<ItemEdit> items)
        {
            var worksheet = workbook.Worksheets.Add();

            worksheet.Name = OpcStringResources.Label_Boolean;

            AddHeader(worksheet, ExportHeaderBoolean);

            // Row 0 holds the header written by AddHeader, so data starts at row 1.
            var row = 1;

            foreach (var item in items)
            {
                worksheet.Cells[row, 0].SetValue(item.ItemId);
                worksheet.Cells[row, 1].SetValue(item.Name);
                // The enum is written by name rather than number, so BitPickOption.Single appears
                // as "Single".
                worksheet.Cells[row, 2].SetValue(item.BitPick.ToString());
                worksheet.Cells[row, 3].SetValue(item.BitIndex);
                // The policy id becomes its display name; an id not found in the shared list gives
                // an empty cell.
                worksheet.Cells[row, 4].SetValue(GetNotificationPolicyName(item.NotificationPolicyId));
                worksheet.Cells[row, 5].SetValue(item.Units);
                worksheet.Cells[row, 6].SetValue(item.Description);
                worksheet.Cells[row, 7].SetValue(GetLabels(item));
                worksheet.Cells[row, 8].SetValue(item.BooleanAlarm.Operator.ToString());
                worksheet.Cells[row, 9].SetValue(item.BooleanAlarm.Severity);
                // The delay is written as a number of seconds: TimeSpan.FromSeconds(1) gives 1,
                // and a delay of 1.5 seconds gives 1.5.
                worksheet.Cells[row, 10].SetValue(item.AlarmDelay.TotalSeconds);
                worksheet.Cells[row, 11].SetValue(item.BooleanAlarm.ActiveDescription);
                worksheet.Cells[row, 12].SetValue(item.BooleanAlarm.InactiveDescription);
                worksheet.Cells[row, 13].SetValue(item.BooleanAlarm.ValueSubstitutionItemId);
                worksheet.Cells[row, 14].SetValue(item.BooleanAlarm.EnableAckSync);
                worksheet.Cells[row, 15].SetValue(item.BooleanAlarm.AckSyncReadItemId);
                worksheet.Cells[row, 16].SetValue(item.BooleanAlarm.AckSyncReadAckedValue);
                worksheet.Cells[row, 17].SetValue(item.BooleanAlarm.AckSyncWriteItemId);
                worksheet.Cells[row, 18].SetValue(item.BooleanAlarm.AckSyncWriteAckedValue);

                row++;
            }

            // Widths are fitted after all rows are written, so they account for the data and not
            // only the headers.
            worksheet.Columns[0, ExportHeaderBoolean.Length - 1].AutoFitWidth();
        }

        /// <summary>
        /// Writes one row per ValueMatch item. Columns must match ExportHeaderValueMatch; bit-pick
        /// settings are not written on this sheet.
        /// </summary>
        static void ExportValueMatchItems(Workbook workbook, IEnumerable<ItemEdit> items)
        {
            var worksheet = workbook.Worksheets.Add();

            worksheet.Name = OpcStringResources.Label_ValueMatch;

            AddHeader(worksheet, ExportHeaderValueMatch);

            var row = 1;

            foreach (var item in items)
            {
                worksheet.Cells[row, 0].SetValue(item.ItemId);
                worksheet.Cells[row, 1].SetValue(item.Name);
                // The condition value in column 2 is why every following column sits one index
                // left of its Boolean counterpart.
                worksheet.Cells[row, 2].SetValue(item.ValueMatchAlarm.AlarmConditionValue);
                worksheet.Cells[row, 3].SetValue(GetNotificationPolicyName(item.NotificationPolicyId));
                worksheet.Cells[row, 4].SetValue(item.Units);
                worksheet.Cells[row, 5].SetValue(item.Description);
                worksheet.Cells[row, 6].SetValue(GetLabels(item));
                worksheet.Cells[row, 7].SetValue(item.ValueMatchAlarm.Operator.ToString());
                worksheet.Cells[row, 8].SetValue(item.ValueMatchAlarm.Severity);
                worksheet.Cells[row, 9].SetValue(item.AlarmDelay.TotalSeconds);
                worksheet.Cells[row, 10].SetValue(item.ValueMatchAlarm.ActiveDescription);
                worksheet.Cells[row, 11].SetValue(item.ValueMatchAlarm.InactiveDescription);
                worksheet.Cells[row, 12].SetValue(item.ValueMatchAlarm.ValueSubstitutionItemId);
                worksheet.Cells[row, 13].SetValue(item.ValueMatchAlarm.EnableAckSync);
                worksheet.Cells[row, 14].SetValue(item.ValueMatchAlarm.AckSyncReadItemId);
                worksheet.Cells[row, 15].SetValue(item.ValueMatchAlarm.AckSyncReadAckedValue);
                worksheet.Cells[row, 16].SetValue(item.ValueMatchAlarm.AckSyncWriteItemId);
                worksheet.Cells[row, 17].SetValue(item.ValueMatchAlarm.AckSyncWriteAckedValue);

                row++;
            }

            worksheet.Columns[0, ExportHeaderValueMatch.Length - 1].AutoFitWidth();
        }

        /// <summary>
        /// Writes one row per Level item. Columns must match ExportHeaderLevel.
        /// </summary>
        static void ExportLevelItems(Workbook workbook, IEnumerable<ItemEdit> items)
        {
            var worksheet = workbook.Worksheets.Add();

            worksheet.Name = OpcStringResources.Label_Level;

            AddHeader(worksheet, ExportHeaderLevel);

            var row = 1;

            foreach (var item in items)
            {
                worksheet.Cells[row, 0].SetValue(item.ItemId);
                worksheet.Cells[row, 1].SetValue(item.Name);
                worksheet.Cells[row, 2].SetValue(GetNotificationPolicyName(item.NotificationPolicyId));
                worksheet.Cells[row, 3].SetValue(item.Description);
                worksheet.Cells[row, 4].SetValue(item.Units);
                worksheet.Cells[row, 5].SetValue(GetLabels(item));
                worksheet.Cells[row, 6].SetValue(item.DeadbandValue);
                // The deadband option is written by enum name, next to its numeric value in column
                // 6.
                worksheet.Cells[row, 7].SetValue(item.DeadbandOption.ToString());
                worksheet.Cells[row, 8].SetValue(item.AlarmDelay.TotalSeconds);

                // Each threshold block writes the enable flag, limit, active description, inactive
                // description and severity in that order. HiHi occupies columns 9 to 13, Hi 14 to
                // 18, Lo 19 to 23 and LoLo 24 to 28.
                worksheet.Cells[row, 9].SetValue(item.HiHiAlarm.EnableAlarm);
                worksheet.Cells[row, 10].SetValue(item.HiHiAlarm.AlarmConditionValue);
                worksheet.Cells[row, 11].SetValue(item.HiHiAlarm.ActiveDescription);
                worksheet.Cells[row, 12].SetValue(item.HiHiAlarm.InactiveDescription);
                worksheet.Cells[row, 13].SetValue(item.HiHiAlarm.Severity);

                worksheet.Cells[row, 14].SetValue(item.HiAlarm.EnableAlarm);
                worksheet.Cells[row, 15].SetValue(item.HiAlarm.AlarmConditionValue);
                worksheet.Cells[row, 16].SetValue(item.HiAlarm.ActiveDescription);
                worksheet.Cells[row, 17].SetValue(item.HiAlarm.InactiveDescription);
                worksheet.Cells[row, 18].SetValue(item.HiAlarm.Severity);

                worksheet.Cells[row, 19].SetValue(item.LoAlarm.EnableAlarm);
                worksheet.Cells[row, 20].SetValue(item.LoAlarm.AlarmConditionValue);
                worksheet.Cells[row, 21].SetValue(item.LoAlarm.ActiveDescription);
                worksheet.Cells[row, 22].SetValue(item.LoAlarm.InactiveDescription);
                worksheet.Cells[row, 23].SetValue(item.LoAlarm.Severity);

                worksheet.Cells[row, 24].SetValue(item.LoLoAlarm.EnableAlarm);
                worksheet.Cells[row, 25].SetValue(item.LoLoAlarm.AlarmConditionValue);
                worksheet.Cells[row, 26].SetValue(item.LoLoAlarm.ActiveDescription);
                worksheet.Cells[row, 27].SetValue(item.LoLoAlarm.InactiveDescription);
                worksheet.Cells[row, 28].SetValue(item.LoLoAlarm.Severity);

                row++;
            }

            worksheet.Columns[0, ExportHeaderLevel.Length - 1].AutoFitWidth();
        }

        /// <summary>
        /// Writes one row per no-alarm item with only the seven columns of ExportHeaderNoAlarm.
        /// </summary>
        static void ExportNoAlarmItems(Workbook workbook, IEnumerable<ItemEdit> items)
        {
            var worksheet = workbook.Worksheets.Add();

            worksheet.Name = OpcStringResources.Label_NoAlarm;

            AddHeader(worksheet, ExportHeaderNoAlarm);

            var row = 1;

            foreach (var item in items)
            {
                worksheet.Cells[row, 0].SetValue(item.ItemId);
                worksheet.Cells[row, 1].SetValue(item.Name);
                worksheet.Cells[row, 2].SetValue(item.BitPick.ToString());
                worksheet.Cells[row, 3].SetValue(item.BitIndex);
                worksheet.Cells[row, 4].SetValue(item.Description);
                worksheet.Cells[row, 5].SetValue(item.Units);
                worksheet.Cells[row, 6].SetValue(GetLabels(item));

                row++;
            }

            worksheet.Columns[0, ExportHeaderNoAlarm.Length - 1].AutoFitWidth();
        }

        /// <summary>
        /// Takes the watchdog list directly rather than a filtered query and writes one row per
        /// watchdog.
        /// </summary>
        static void ExportWatchdogs(Workbook workbook, List<WatchdogEdit> watchdogs)
        {
            var worksheet = workbook.Worksheets.Add();

            // The sheet name comes from the business-layer resource class. It is written out in
            // full because the imported OpcStringResources is the UI one.
            worksheet.Name = TELTATRA.Source.Opc.Business.Resources.OpcStringResources.Label_Watchdog;

            AddHeader(worksheet, ExportHeaderWatchdog);

            var row = 1;

            foreach (var watchdog in watchdogs)
            {
                worksheet.Cells[row, 0].SetValue(watchdog.Name);
                worksheet.Cells[row, 1].SetValue(watchdog.ItemId);
                worksheet.Cells[row, 2].SetValue(watchdog.Description);
                worksheet.Cells[row, 3].SetValue(watchdog.ActiveDescription);
                worksheet.Cells[row, 4].SetValue(watchdog.InactiveDescription);
                worksheet.Cells[row, 5].SetValue(watchdog.Severity);
                // The timeout is written as stored, without conversion; the sample watchdog uses
                // 90.
                worksheet.Cells[row, 6].SetValue(watchdog.Timeout);
                worksheet.Cells[row, 7].SetValue(GetNotificationPolicyName(watchdog.NotificationPolicyId));
                // Uses the WatchdogEdit overload of GetLabels.
                worksheet.Cells[row, 8].SetValue(GetLabels(watchdog));

                row++;
            }

            worksheet.Columns[0, ExportHeaderWatchdog.Length - 1].AutoFitWidth();
        }


        /// <summary>
        /// Writes the titles left to right into row 0 and bolds each cell. The number of header
        /// columns equals the array length, which the writers also use for auto-fitting.
        /// </summary>
        static void AddHeader(Worksheet worksheet, IReadOnlyList<string> headerStrings)
        {
            for (var i = 0; i < headerStrings.Count; i++)
            {
                var cell = worksheet.Cells[0, i];
                cell.SetValue(headerStrings[i]);
                cell.SetIsBold(true);
            }
        }

        /// <summary>
        /// Each sample is awaited in turn. List order does not affect the output, because
        /// PerformExportItemsAsync regroups the items by Type.
        /// </summary>
        static async Task<List<ItemEdit>> CreateDummyItems()
        {
            return new List<ItemEdit>
            {
                await CreateDummyBooleanItem(),
                await CreateDummyLevelItem(),
                await CreateDummyNoAlarmItem(),
                await CreateDummyValueMatchItem()
            };
        }

        static async Task<ItemEdit> CreateDummyBooleanItem()
        {
            // The awaited factory returns a wrapper whose Result is the new item; a fresh Guid
            // gives each sample its own id.
            var item = (await ItemEdit.CreateWithChildrenAsync(Guid.NewGuid())).Result;

            item.Type = AlarmType.Boolean;
            item.Name = "Boolean Item";
            item.ItemId = "Boolean.ItemId";
            item.BitPick = BitPickOption.Single;
            item.BitIndex = 0;
            item.Units = "Item Units";
            item.Description = "Description for Boolean Item";
            item.BooleanAlarm.Severity = 500;
            item.AlarmDelay = TimeSpan.FromSeconds(1);
            item.BooleanAlarm.ActiveDescription = "Description for alarm active";
            item.BooleanAlarm.InactiveDescription = "Description for alarm inactive";
            // This points at "Level.ItemId", the ItemId given to the sample Level item below.
            item.BooleanAlarm.ValueSubstitutionItemId = "Level.ItemId";
            item.BooleanAlarm.EnableAckSync = true;
            item.BooleanAlarm.AckSyncReadItemId = "Boolean.AckSyncReadItemId";
            item.BooleanAlarm.AckSyncReadAckedValue = "1";
            item.BooleanAlarm.AckSyncWriteItemId = "Boolean.AckSyncWriteItemId";
            item.BooleanAlarm.AckSyncWriteAckedValue = "1";

            AddLabelsToDummyItem(item);

            return item;
        }

        static async Task<ItemEdit> CreateDummyValueMatchItem()
        {
            var item = (await ItemEdit.CreateWithChildrenAsync(Guid.NewGuid())).Result;

            item.Type = AlarmType.ValueMatch;
            item.Name = "ValueMatch Item";
            item.ItemId = "ValueMatch.ItemId";
            // The Integer bit pick is set here but not exported, since the ValueMatch sheet has no
            // bit-pick columns.
            item.BitPick = BitPickOption.Integer;
            item.BitIndex = 0;
            item.Units = "Item Units";
            item.Description = "Description for ValueMatch Item";
            item.ValueMatchAlarm.Severity = 500;
            item.AlarmDelay = TimeSpan.FromSeconds(1);
            item.ValueMatchAlarm.ActiveDescription = "Description for alarm active";
            item.ValueMatchAlarm.InactiveDescription = "Description for alarm inactive";
            item.ValueMatchAlarm.ValueSubstitutionItemId = "Level.ItemId";
            item.ValueMatchAlarm.EnableAckSync = true;
            item.ValueMatchAlarm.AckSyncReadItemId = "ValueMatch.AckSyncReadItemId";
            item.ValueMatchAlarm.AckSyncReadAckedValue = "1";
            item.ValueMatchAlarm.AckSyncWriteItemId = "ValueMatch.AckSyncWriteItemId";
            item.ValueMatchAlarm.AckSyncWriteAckedValue = "1";
            // This value lands in column 2 of the ValueMatch sheet.
            item.ValueMatchAlarm.AlarmConditionValue = "0";

            AddLabelsToDummyItem(item);

            return item;
        }

        static async Task<ItemEdit> CreateDummyLevelItem()
        {
            var item = (await ItemEdit.CreateWithChildrenAsync(Guid.NewGuid())).Result;

            item.Type = AlarmType.Level;
            item.Name = "Level Item";
            item.ItemId = "Level.ItemId";
            item.Description = "Description for Level Item";
            item.Units = "Fahrenheit";
            // The deadband of 3 is an absolute amount, in the same Fahrenheit units as the limits
            // below.
            item.DeadbandValue = 3;
            item.DeadbandOption = DeadbandOption.Absolute;

            item.AlarmDelay = TimeSpan.FromSeconds(2);

            item.HiHiAlarm.EnableAlarm = true;
            // The limits descend from HiHi to LoLo (212, 200, 50, 10) and are stored as strings.
            item.HiHiAlarm.AlarmConditionValue = "212";
            item.HiHiAlarm.ActiveDescription = "Description for alarm HiHi Active";
            item.HiHiAlarm.InactiveDescription = "Description for alarm HiHi Inactive";
            item.HiHiAlarm.Severity = 500;

            item.HiAlarm.EnableAlarm = true;
            item.HiAlarm.AlarmConditionValue = "200";
            item.HiAlarm.ActiveDescription = "Description for alarm Hi Active";
            item.HiAlarm.InactiveDescription = "Description for alarm Hi Inactive";
            item.HiAlarm.Severity = 500;

            item.LoAlarm.EnableAlarm = true;
            item.LoAlarm.AlarmConditionValue = "50";
            item.LoAlarm.ActiveDescription = "Description for alarm Lo Active";
            item.LoAlarm.InactiveDescription = "Description for alarm Lo Inactive";
            item.LoAlarm.Severity = 500;

            item.LoLoAlarm.EnableAlarm = true;
            item.LoLoAlarm.AlarmConditionValue = "10";
            item.LoLoAlarm.ActiveDescription = "Description for alarm LoLo Active";
            item.LoLoAlarm.InactiveDescription = "Description for alarm LoLo Inactive";
            item.LoLoAlarm.Severity = 500;

            AddLabelsToDummyItem(item);

            return item;
        }

        static async Task<ItemEdit> CreateDummyNoAlarmItem()
        {
            var item = (await ItemEdit.CreateWithChildrenAsync(Guid.NewGuid())).Result;

            item.Type = AlarmType.NoAlarm;
            item.Name = "Item for Reports";
            // This sample reuses "Boolean.ItemId", the same ItemId as the sample Boolean item and
            // the sample watchdog.
            item.ItemId = "Boolean.ItemId";
            item.BitPick = BitPickOption.Single;
            item.BitIndex = 0;
            item.Units = "Item Units";
            item.Description = "Description for Item";

            AddLabelsToDummyItem(item);

            return item;
        }

        static async Task<List<WatchdogEdit>> CreateDummyWatchdog()
        {
            // The CSLA data portal creates the new WatchdogEdit instance before its fields are
            // filled in.
            var watchdog = await DataPortal.CreateAsync<WatchdogEdit>();

            watchdog.Name = "Watchdog Monitor";
            watchdog.ItemId = "Boolean.ItemId";
            watchdog.Description = "Description for Watchdog";
            watchdog.ActiveDescription = "Connection lost";
            watchdog.InactiveDescription = "Connection established";
            watchdog.Severity = 500;
            watchdog.Timeout = 90;

            // Two label associations with fixed ids are added. Their names appear in the export
            // only if SharedItemsProvider.Labels holds labels with those ids; otherwise GetLabels
            // skips them.
            var labelAssociation1 = watchdog.LabelsAssociation.AddNew();
            var labelAssociation2 = watchdog.LabelsAssociation.AddNew();

            labelAssociation1.LabelId = Guid.Parse("0E2DDDC0-A75F-4894-A896-5777C332B08B");
            labelAssociation2.LabelId = Guid.Parse("729E06B2-EBFD-437D-950F-C6602C0C9D63");

            return new List<WatchdogEdit> { watchdog };
        }
        
        /// <summary>
        /// Attaches to a sample item the same two fixed label ids used by the sample watchdog.
        /// </summary>
        static void AddLabelsToDummyItem(ItemEdit item)
        {
            var label1 = item.Labels.AddNew();
            var label2 = item.Labels.AddNew();

            label1.LabelId = Guid.Parse("0E2DDDC0-A75F-4894-A896-5777C332B08B");
            label2.LabelId = Guid.Parse("729E06B2-EBFD-437D-950F-C6602C0C9D63");
        }


        static string GetNotificationPolicyName(Guid notificationPolicyId)
        {
            // Linear search of the shared policy list; the first policy with a matching id wins.
            var notificationPolicy = SharedItemsProvider.NotificationPolicies.FirstOrDefault(n => n.Id == notificationPolicyId);

            return notificationPolicy != null ? notificationPolicy.Name : string.Empty;
        }
        
        /// <summary>
        /// Joins the names of an item's associated labels with the divider. Returns an empty string
        /// when there are no associations or none of them resolve to a name.
        /// </summary>
        static string GetLabels(ItemEdit item)
        {
            if (item?.LabelsAssociation == null || item.LabelsAssociation.Count == 0)
            {
                return string.Empty;
            }

            var labelsStringBuilder = new StringBuilder();
            foreach (var labelAssociation in item.LabelsAssociation)
            {
                var labelName = GetLabelName(labelAssociation.LabelId);
                // Ids with no matching label, or with a blank name, are skipped, so they add no
                // empty entry to the list.
                if (!string.IsNullOrWhiteSpace(labelName))
                {
                    labelsStringBuilder.Append($"{labelName}{LabelsDivider} ");
                }
            }

            // With names "Pumps" and "Zone A", the builder holds "Pumps; Zone A; ". Trim gives
            // "Pumps; Zone A;", and TrimEnd removes the last divider, leaving "Pumps; Zone A".
            return labelsStringBuilder.ToString().Trim().TrimEnd(LabelsDivider);
        }

        /// <summary>
        /// Same joining rule as the ItemEdit overload, applied to a watchdog's label associations.
        /// </summary>
        static string GetLabels(WatchdogEdit watchdog)
        {
            if (watchdog?.LabelsAssociation == null || watchdog.LabelsAssociation.Count == 0)
            {
                return string.Empty;
            }

            var labelsStringBuilder = new StringBuilder();
            foreach (var labelAssociation in watchdog.LabelsAssociation)
            {
                var labelName = GetLabelName(labelAssociation.LabelId);
                if (!string.IsNullOrWhiteSpace(labelName))
                {
                    labelsStringBuilder.Append($"{labelName}{LabelsDivider} ");
                }
            }

            return labelsStringBuilder.ToString().Trim().TrimEnd(LabelsDivider);
        }

        static string GetLabelName(Guid labelId)
        {
            // Looks up the label id in the shared label list; an unknown id yields an empty
            // string, which callers treat as "skip".
            var label = SharedItemsProvider.Labels.FirstOrDefault(l => l.Id == labelId);

            return label != null ? label.Name : string.Empty;
        }
    }
}
