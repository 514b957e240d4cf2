/*
 * Reads OPC item definitions from a SQL Server database and turns them into AlarmImport entries
 * for the import screens. Every query opens its own connection through GetSqlConnection and loads
 * the full result into a DataTable before mapping rows. GetItemsForBooleanAlarms first builds
 * Boolean alarms from items whose Value condition compares against 0 or 1. It then calls
 * GetItemsForNoAlarms with those items' database ids excluded, which appends the remaining
 * described items as Reporting entries. Notification policies and labels are not read as objects
 * from the database: the ids found there are matched against the in-memory lists in
 * SharedItemsProvider.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using TELTATRA.Dispatcher.Business.Label;
using TELTATRA.Dispatcher.Business.NotificationPolicy;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.UI.WPF.Helpers;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Import
{
    public static class SqlHelper
    {
        /// <summary>
        /// Integrated security is used whenever either the user or the password is blank, so a user
        /// name given without a password is ignored.
        /// </summary>
        private static SqlConnection GetSqlConnection(string sqlInstance, string database, string user = "",
            string password = "")
        {
            if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(password))
            {
                var sb = new SqlConnectionStringBuilder
                {
                    DataSource = sqlInstance,
                    InitialCatalog = database,
                    IntegratedSecurity = true
                };
                // Connection string for integrated security  
                return new SqlConnection(sb.ConnectionString);
            }

            // This branch is reached only when both user and password contain non-blank text. The
            // builder places them into the connection string, escaping any characters that would
            // otherwise break the string's syntax.
            var sb2 = new SqlConnectionStringBuilder
            {
                DataSource = sqlInstance,
                InitialCatalog = database,
                IntegratedSecurity = false,
                UserID = user,
                Password = password
            };
            // Connection string for SQL Server security    
            return new SqlConnection(sb2.ConnectionString);
        }

        /// <summary>
        /// Returns an empty list when the instance holds only system databases. Login or connection
        /// failures surface as exceptions from Open, not as an empty result.
        /// </summary>
        public static async Task<List<string>> GetDatabaseNames(string instanceName, string user = "",
            string password = "")
        {
            var databaseModels = new List<string>();
            var dt = new DataTable();

            // The database list is read from master, with the four system databases excluded from
            // the result.
            using (var connection = GetSqlConnection(instanceName, "master", user, password))
            {
                connection.Open();
                using (var command =
                    new SqlCommand("SELECT name FROM master.sys.databases WHERE name NOT IN ('master', 'tempdb', 'model', 'msdb')", connection))
                using (var reader = await command.ExecuteReaderAsync())
                {
                    // Load drains the reader into the table, so every row is read while the
                    // reader's using block is still open.
                    dt.Load(reader);
                    foreach (DataRow row in dt.Rows)
                    {
                        databaseModels.Add(row.Field<string>("name"));
                    }
                }
            }

            return databaseModels;
        }

        /// <summary>
        /// The result lists the Boolean alarms first, then the Reporting entries for all other
        /// described items.
        /// </summary>
        internal static async Task<List<AlarmImport>> GetItemsForBooleanAlarms(string sqlServerName,
            string databaseName, string username, string password)
        {
                var alarmImport = new List<AlarmImport>();
                // Holds ItemEntities.Id, the table's GUID key, not the string ItemId the alarms
                // display.
                var itemIdsToExclude = new List<Guid>();
            var dt = new DataTable();
            using (var connection = GetSqlConnection(sqlServerName, databaseName, username, password))
            {
                connection.Open();
                // The inner joins keep only items that have a link, a condition and condition
                // properties. The WHERE filters on the left-joined property aliases also require a
                // Description, a Priority and a Threshold. GROUP BY folds the rows the label joins
                // multiply. For example, an item with 2 item labels and 3 condition labels joins
                // to 6 rows, which collapse to one whose aggregated strings repeat ids.
                using (var command =
                    new SqlCommand(
                        "SELECT ItemEntities.Id, ItemEntities.ItemId, ItemEntities.Name, ItemEntities.EngineeringUnits, OpcDaLinkEntities.Name AS SourceName, ConditionEntities.Operator, ConditionPropertiesEntities.StrategyId, itemProps.Value as Description, " +
                        " conditionProps.Value AS Threshold, priorityProps.Value AS Priority, STRING_AGG(convert(nvarchar(50), Condition_To_LabelEntities.LabelId), ',') AS ItemLabels, STRING_AGG(convert(nvarchar(50), Item_To_LabelEntities.LabelId), ',') AS ConditionLabels " +
                        "FROM ItemEntities " +
                        "INNER JOIN OpcDaLinkEntities ON ItemEntities.ParentId = OpcDaLinkEntities.Id " +
                        "INNER JOIN ConditionEntities ON ItemEntities.Id = ConditionEntities.ParentId " +
                        " INNER JOIN ConditionPropertiesEntities ON ConditionEntities.Id = ConditionPropertiesEntities.ParentId " +
                        " LEFT JOIN PropertyEntities itemProps ON ItemEntities.Id = itemProps.ParentId " +
                        "" +
                        "LEFT JOIN PropertyEntities priorityProps ON ConditionPropertiesEntities.Id = priorityProps.ParentId " +
                        "LEFT JOIN PropertyEntities conditionProps ON ConditionEntities.Id = conditionProps.ParentId " +
                        " LEFT JOIN Item_To_LabelEntities ON ItemEntities.Id = Item_To_LabelEntities.ItemId " +
                        " LEFT JOIN Condition_To_LabelEntities ON ConditionPropertiesEntities.Id = Condition_To_LabelEntities.ConditionId " +
                        "WHERE itemProps.PropertyName = 'Description' " +
                        " AND priorityProps.PropertyName = 'Priority' " +
                        "AND conditionProps.PropertyName = 'Threshold' " +
                        "AND ConditionEntities.Category = 'Value' " +
                        "AND (conditionProps.Value = '1' OR conditionProps.Value = '0') " +
                        "AND (ConditionEntities.Operator = 'NotEqualTo' OR ConditionEntities.Operator = 'EqualTo') " +
                         "GROUP BY ItemEntities.ItemId, ItemEntities.Name, ItemEntities.Id, ItemEntities.EngineeringUnits, ConditionEntities.Operator, ConditionPropertiesEntities.StrategyId, itemProps.Value, conditionProps.Value, priorityProps.Value, OpcDaLinkEntities.Name", connection))
                using (var reader = await command.ExecuteReaderAsync())
                {
                    dt.Load(reader);
                    foreach (DataRow row in dt.Rows)
                    {
                        // An unmatched StrategyId leaves NotificationPolicy null. Priority text
                        // that is not an integer makes int.Parse throw, which ends the whole
                        // import.
                        var a = new AlarmImport
                        {
                            AlarmType = ImportAlarmType.Boolean,
                            SourceName = row.Field<string>("SourceName"),
                            ItemName = row.Field<string>("Name"),
                            ItemId = row.Field<string>("ItemId"),
                            Units = row.Field<string>("EngineeringUnits"),
                            Description = row.Field<string>("Description"),
                            NotificationPolicy = SharedItemsProvider.NotificationPolicies
                                .FirstOrDefault(p => p.Id == row.Field<Guid>("StrategyId")),
                            BooleanAlarm = new AlarmDetailImport
                            {
                                AlarmDetailsType = AlarmDetailsType.Boolean,
                                EnableAlarm = true,
                                Severity = int.Parse(row.Field<string>("Priority")),
                                AlarmConditionValue = "0", //We always go with alarm on 0 when in manual import mode
                                Operator = GetOperator(row.Field<string>("Operator"), row.Field<string>("Threshold"))
                            }
                        };
                        // When no label rows joined, STRING_AGG yields NULL, and Field<string>
                        // turns that into a null string.
                        var itemLabels = row.Field<string>("ItemLabels");
                        var conditionsLabels = row.Field<string>("ConditionLabels");


                        // Starting from an empty list lets condition labels alone still be
                        // collected when the item has none.
                        var labelCollection = new List<string>();

                        if (!string.IsNullOrWhiteSpace(itemLabels))
                        {
                            // The aggregated ids may repeat, because of the join multiplication
                            // above. Duplicates do no harm here, since the list is only used for
                            // Contains checks.
                            labelCollection = itemLabels.Split(',').ToList();
                        }


                        if (!string.IsNullOrWhiteSpace(conditionsLabels))
                        {
                            // Distinct removes a label that is attached to both the item and its
                            // condition.
                            labelCollection = labelCollection.Concat(conditionsLabels.Split(',')).Distinct().ToList();
                        }


                        // Label ids come back from SQL Server as upper-case GUID text, so the
                        // local ids are upper-cased before comparing; a case mismatch would
                        // silently drop every label.
                        var labels = SharedItemsProvider.Labels.Where(l =>
                            labelCollection.Contains(l.Id.ToString().ToUpperInvariant()));
                        a.Labels.AddRange(labels);
                        alarmImport.Add(a);
                        // Each item turned into a yes/no alarm is recorded here so the report-only
                        // query below does not return it a second time.
                        itemIdsToExclude.Add(row.Field<Guid>("Id"));
                    }
                }
            }

            // Items without a matching yes/no condition are appended as report-only entries, so
            // the result covers every described item once per grouped row.
            alarmImport.AddRange(await GetItemsForNoAlarms(sqlServerName, databaseName, username, password, itemIdsToExclude));

            return alarmImport;
        }

        /// <summary>
        /// Maps the stored operator and threshold to the alarm's comparison against 0: "NotEqualTo
        /// 0" and "EqualTo 1" both mean the item is non-zero, so they become NotEqual; the other two
        /// pairs become Equal.
        /// </summary>
        private static ComparisionOperator GetOperator(string op, string value)
        {
            // && binds tighter than ||, so this tests two complete operator/threshold pairs. For
            // example, "EqualTo" with "0" falls through to Equal, which raises the alarm while the
            // item is 0. The query allows only "0" or "1" thresholds, so value is never null here.
            if (value.Equals("0") && op.Equals("NotEqualTo") ||
                value.Equals("1") && op.Equals("EqualTo"))
            {
                return ComparisionOperator.NotEqual;
            }

            return ComparisionOperator.Equal;
        }


        /// <summary>
        /// Can be called on its own. The default null exclusion list adds no filter, so every item
        /// with a Description property is returned as a Reporting entry.
        /// </summary>
        public static async Task<List<AlarmImport>> GetItemsForNoAlarms(string sqlServerName, string databaseName, string username,
            string password, IEnumerable<Guid> itemIdsToExclude = null)
        {
                var alarmImport = new List<AlarmImport>();
            var dt = new DataTable();
            using (var connection = GetSqlConnection(sqlServerName, databaseName, username, password))
            {
                connection.Open();
                // The exclusion clause is spliced between the WHERE condition and GROUP BY. It
                // begins with AND and ends with a space, so the SQL stays valid whether or not it
                // is empty. An item with several Description property rows appears once per
                // distinct value.
                using (var command =
                    new SqlCommand(
                        "SELECT  ItemEntities.Name, OpcDaLinkEntities.Name AS SourceName, ItemEntities.ItemId, ItemEntities.EngineeringUnits, PropertyEntities.Value, STRING_AGG(convert(nvarchar(50), Item_To_LabelEntities.LabelId), ',') AS Labels " +
                        "FROM    ItemEntities INNER JOIN OpcDaLinkEntities ON ItemEntities.ParentId = OpcDaLinkEntities.Id " +
                        "INNER JOIN PropertyEntities ON ItemEntities.Id = PropertyEntities.ParentId " +
                        "LEFT JOIN Item_To_LabelEntities ON ItemEntities.Id = Item_To_LabelEntities.ItemId " +
                        "WHERE   PropertyEntities.PropertyName = 'Description' " +
                        GetItemIdsToExcludeSQL(itemIdsToExclude) +
                        "GROUP BY ItemEntities.Name, ItemEntities.ItemId, ItemEntities.EngineeringUnits, PropertyEntities.Value, OpcDaLinkEntities.Name", connection))
                using (var reader = await command.ExecuteReaderAsync())
                {
                    // Unlike the Boolean path, these entries get no alarm detail or notification
                    // policy; only names, units, description and labels are set.
                    dt.Load(reader);
                    foreach (DataRow row in dt.Rows)
                    {
                        var a = new AlarmImport
                        {
                            AlarmType = ImportAlarmType.Reporting,
                            SourceName = row.Field<string>("SourceName"),
                            ItemName = row.Field<string>("Name"),
                            ItemId = row.Field<string>("ItemId"),
                            Units = row.Field<string>("EngineeringUnits"),
                            Description = row.Field<string>("Value")
                        };
                        // Only item labels exist for report-only entries; an item without labels
                        // aggregates to null and is skipped.
                        var itemLabels = row.Field<string>("Labels");
                        if (!string.IsNullOrWhiteSpace(itemLabels))
                        {
                            // Ids are compared in upper case, in the same form the Boolean path
                            // uses.
                            var labelCollection = itemLabels.Split(',');
                            var labels = SharedItemsProvider.Labels.Where(l =>
                                labelCollection.Contains(l.Id.ToString().ToUpperInvariant()));
                            a.Labels.AddRange(labels);
                        }
                        alarmImport.Add(a);
                    }
                }
            }

            return alarmImport;
        }

        /// <summary>
        /// Builds an extra WHERE clause with each GUID quoted, e.g. two ids give "AND
        /// ItemEntities.Id NOT IN ('id1','id2') ". A null or empty list yields an empty string,
        /// because NOT IN () would be invalid SQL.
        /// </summary>
        private static string GetItemIdsToExcludeSQL(IEnumerable<Guid> itemIdsToExclude)
        {
            // The trailing space keeps the following GROUP BY from running into the closing
            // parenthesis.
            var sql = "AND ItemEntities.Id NOT IN ({0}) ";
            // Count() enumerates the sequence once here, and Select enumerates it again below.
            if (itemIdsToExclude != null && itemIdsToExclude.Count() > 0)
            {
                // Each Guid is written in its default hyphenated form inside quotes. SQL Server
                // converts that text to uniqueidentifier when comparing, so the letter case of the
                // hex digits does not matter.
                return string.Format(sql,
                                    string.Join(",", itemIdsToExclude.Select(x => string.Format("'{0}'", x.ToString())).ToList()));
            }

            return string.Empty;
        }
    }
}
