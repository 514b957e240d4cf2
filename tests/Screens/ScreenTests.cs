/*
 * Runs the parts of the configuration screens that need no WPF window: the CSV import parser on a
 * temp file, a new item's alarm conditions, the database import's operator mapping, and the Excel
 * export read back with the spreadsheet library. Internal members are reached by reflection:
 * RuntimeTypes builds the runtime's condition type, and GetMethod fetches SqlHelper's private
 * operator mapping. The export test adds its policy and label to the SharedItemsProvider lists and
 * removes them in finally, because those lists outlive the test. Membership in the DataPortal
 * collection keeps these tests from running in parallel with the runtime tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.Dispatcher.Business.Label;
using TELTATRA.Dispatcher.Business.NotificationPolicy;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.UI.WPF.Helpers;
using TELTATRA.Source.Opc.UI.WPF.Source.Export;
using TELTATRA.Source.Opc.UI.WPF.Source.Import;
using TELTATRA.Source.Opc.UI.WPF.Source.Import.CSV;
using TELTATRA.Tests.Runtime;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Xunit;

namespace TELTATRA.Tests.Screens
{
    /// <summary>
    /// What of the configuration screens runs without WPF: the CSV import's parser, the conditions of
    /// a new item and of a database import, and the Excel export of a source's items and watchdogs.
    /// </summary>
    [Collection("DataPortal")]
    public class ScreenTests
    {
        [Fact]
        public void CsvParserReadsAGoodFileAndReportsABadLine()
        {
            var file = new FileInfo(Path.GetTempFileName());
            try
            {
                File.WriteAllLines(file.FullName, new[] { "Item Id,Name", "Plant.Level,Tank level", "", "\"ns=2;s=Line,1\"" });
                var good = CsvParser.ParseFile(file, true);
                // Appends a fifth line with three fields, which makes the second parse fail and
                // flag that line.
                File.AppendAllLines(file.FullName, new[] { "Pump,Pump,Running" });
                var bad = CsvParser.ParseFile(file, true);

                Assert.True(good.IsParseSuccessful);
                Assert.Equal(new[] { ("Plant.Level", "Tank level", 2), ("ns=2;s=Line,1", "ns=2;s=Line,1", 4) }, good.Items.Select(i => (i.ItemIdNodeId, i.FriendlyTagName, i.LineNumber)));
                Assert.False(bad.IsParseSuccessful);
                Assert.Equal(5, bad.Items.Single(i => i.IsError).LineNumber);
            }
            finally
            {
                file.Delete();
            }
        }

        [Fact]
        public async Task ANewItemsHighConditionsAlarmAboveTheirLimitAndItsLowConditionsBelow()
        {
            // As the import makes an item: new, with its six conditions, and Hi enabled at 30.
            var item = (await ItemEdit.CreateWithChildrenAsync(Guid.NewGuid())).Result;
            (item.Type, item.HiAlarm.EnableAlarm, item.HiAlarm.AlarmConditionValue) = (AlarmType.Level, true, "30");
            // Wraps the item's Hi alarm in the runtime's own condition type, which the tests can
            // only reach through RuntimeTypes.
            var hi = RuntimeTypes.New("Alarms.AlarmConditionInfo", item.HiAlarm);

            // CheckAlarmCondition takes the comparison of value and limit. 35 against 30 gives 1,
            // which alarms on the high condition; 25 gives -1, which does not.
            Assert.Equal((true, false), ((bool)RuntimeTypes.Invoke(hi, "CheckAlarmCondition", 35.0.CompareTo(30.0)), (bool)RuntimeTypes.Invoke(hi, "CheckAlarmCondition", 25.0.CompareTo(30.0))));
            // A new item's six conditions come in pairs, in the order Equals, Greater, Less.
            Assert.Equal(new[] { ComparisionOperator.Equals, ComparisionOperator.Equals, ComparisionOperator.Greater, ComparisionOperator.Greater, ComparisionOperator.Less, ComparisionOperator.Less },
                item.AlarmDetails.Select(d => d.Operator).ToArray());
        }

        [Fact]
        public void ADatabaseConditionOnANonZeroItemImportsAsAnAlarmOnNotZero()
        {
            // The old database's yes/no conditions; the import compares the item against 0.
            var getOperator = typeof(SqlHelper).GetMethod("GetOperator", BindingFlags.NonPublic | BindingFlags.Static);
            // Each pair is a condition and its value. Not equal to 0 and equal to 1 both map to
            // NotEqual; equal to 0 and not equal to 1 both map to Equal.
            Assert.Equal(new[] { ComparisionOperator.NotEqual, ComparisionOperator.NotEqual, ComparisionOperator.Equal, ComparisionOperator.Equal },
                new[] { ("NotEqualTo", "0"), ("EqualTo", "1"), ("EqualTo", "0"), ("NotEqualTo", "1") }.Select(c => (ComparisionOperator)getOperator.Invoke(null, new object[] { c.Item1, c.Item2 })).ToArray());
        }

        [Fact]
        public async Task ExcelExportWritesEveryAlarmTypeAndWatchdogOnItsSheet()
        {
            // The export writes names, not ids, so each view gets an id and a name and is added to
            // the shared lists the export resolves ids against.
            var policy = new NotificationPolicyView();
            var label = new LabelView();
            foreach (var (view, name) in new (IManagedValues, string)[] { (policy, "Operators"), (label, "Line 1") })
            {
                view.LoadValue("Id", Guid.NewGuid());
                view.LoadValue("Name", name);
            }
            SharedItemsProvider.NotificationPolicies.Add(policy);
            SharedItemsProvider.Labels.Add(label);
            // One item per alarm type, each with the same policy and label. The NoAlarm item is
            // named Report.
            var items = new[] { (AlarmType.Boolean, "Boolean"), (AlarmType.ValueMatch, "ValueMatch"), (AlarmType.Level, "Level"), (AlarmType.NoAlarm, "Report") }.Select(kind =>
            {
                var (type, name) = kind;
                // Blocks on the task, since the Select lambda is synchronous.
                var item = ItemEdit.CreateWithChildrenAsync(Guid.NewGuid()).Result.Result;
                (item.Type, item.ItemId, item.Name, item.NotificationPolicyId) = (type, name + ".Id", name + " item", policy.Id);
                item.LabelsAssociation.AddNew().LabelId = label.Id;
                return item;
            }).ToList();
            // Only the Level item gets a HiHi limit, which must appear in the Level sheet's limit
            // column.
            items[2].HiHiAlarm.AlarmConditionValue = "212";
            var watchdog = (await WatchdogEdit.CreateAsync()).Result;
            (watchdog.Name, watchdog.ItemId, watchdog.Timeout, watchdog.NotificationPolicyId) = ("Heartbeat", "Plant.Heartbeat", 90, policy.Id);
            watchdog.LabelsAssociation.AddNew().LabelId = label.Id;
            var file = Path.GetTempFileName();
            try
            {
                Assert.True((await ItemsExport.PerformExportItemsAsync(file, items, new[] { watchdog }.ToList())).Succeeded);
                using var stream = File.OpenRead(file);
                // Sheets are keyed by name so cells can be read by sheet, row and column.
                var sheets = new XlsxFormatProvider().Import(stream).Worksheets.ToDictionary(w => w.Name);
                // Rows and columns are zero-based: row 0 is the header and row 1 the only data
                // row.
                string Cell(string sheet, int row, int column) => sheets[sheet].Cells[row, column].GetValue().Value.RawValue;

                Assert.Equal(new[] { "ValueMatch", "Boolean", "Level", "No Alarm", "Watchdog" }, sheets.Keys);
                // Each sheet has its own width, and every sheet ends at row 1: one header row and
                // one item or watchdog.
                Assert.Equal(new[] { 18, 19, 29, 7, 9 }, sheets.Values.Select(s => s.UsedCellRange.ColumnCount));
                Assert.Equal(new[] { 1, 1, 1, 1, 1 }, sheets.Values.Select(s => s.UsedCellRange.ToIndex.RowIndex));
                Assert.Equal(("Item Id", "Boolean.Id", "Operators", "Line 1"), (Cell("Boolean", 0, 0), Cell("Boolean", 1, 0), Cell("Boolean", 1, 4), Cell("Boolean", 1, 7)));
                Assert.Equal(("Item Id", "ValueMatch item", "Operators", "Line 1"), (Cell("ValueMatch", 0, 0), Cell("ValueMatch", 1, 1), Cell("ValueMatch", 1, 3), Cell("ValueMatch", 1, 6)));
                Assert.Equal(("HiHi Alarm Condition Limit", "Level.Id", "Operators", "212"), (Cell("Level", 0, 10), Cell("Level", 1, 0), Cell("Level", 1, 2), Cell("Level", 1, 10)));
                Assert.Equal(("ItemId", "Report.Id", "Line 1"), (Cell("No Alarm", 0, 0), Cell("No Alarm", 1, 0), Cell("No Alarm", 1, 6)));
                Assert.Equal(("Name", "Plant.Heartbeat", "90", "Operators", "Line 1"), (Cell("Watchdog", 0, 0), Cell("Watchdog", 1, 1), Cell("Watchdog", 1, 6), Cell("Watchdog", 1, 7), Cell("Watchdog", 1, 8)));
                Assert.Equal(new[] { "Description", "Severity", "Timeout", "Notification Policy" }, new[] { 2, 5, 6, 7 }.Select(c => Cell("Watchdog", 0, c)));
            }
            finally
            {
                // Runs even if the export fails, so no other test sees this policy and label in
                // the shared lists.
                File.Delete(file);
                SharedItemsProvider.NotificationPolicies.Remove(policy);
                SharedItemsProvider.Labels.Remove(label);
            }
        }
    }
}
