// Stands in for the product's SQL Server database: switches EF6 to an SQLite file through
// System.Data.SQLite.EF6 and adds what that provider lacks on System.Data.SQLite 2.0.4 under Mono.
using System;
using System.Data.Entity;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace EntityFramework.SQLite
{
    /// <summary>
    /// Code-based EF6 configuration, named by the program's config file:
    /// <c>&lt;entityFramework codeConfigurationType="EntityFramework.SQLite.SqliteConfiguration, EntityFramework.SQLite"/&gt;</c>.
    /// Contexts and migrations stay plain EF6; the connection string's providerName is <see cref="ProviderName"/>.
    /// </summary>
    public class SqliteConfiguration : DbConfiguration
    {
        /// <summary>The providerName of the connection strings.</summary>
        public const string ProviderName = "System.Data.SQLite.EF6";

        /// <summary>The invariant name EF6 finds from an open SQLiteConnection.</summary>
        private const string AdoProviderName = "System.Data.SQLite";

        static SqliteConfiguration()
        {
            // LINQ's Contains/StartsWith/EndsWith are generated as CHARINDEX and REVERSE, which SQLite lacks.
            SQLiteFunction.RegisterFunction(typeof(CharIndexFunction));
            SQLiteFunction.RegisterFunction(typeof(ReverseFunction));
            SQLiteConnection.Changed += (sender, e) =>
            {
                if (e.EventType == SQLiteConnectionEventType.Opened && sender is SQLiteConnection connection)
                {
                    // TimeSpan columns ("time") hold ticks; they read back as TimeSpan.
                    connection.Flags |= SQLiteConnectionFlags.UseConnectionReadValueCallbacks;
                    connection.SetTypeCallbacks(SqliteProviderManifest.TimeType, SQLiteTypeCallbacks.Create(null, ReadTime, null, null));
                }
            };
        }

        public SqliteConfiguration()
        {
            SetProviderFactory(ProviderName, SQLiteProviderFactory.Instance);
            SetProviderFactory(AdoProviderName, SQLiteFactory.Instance);
            foreach (var name in new[] { ProviderName, AdoProviderName })
            {
                SetProviderServices(name, SqliteProviderServices.Instance);
                SetMigrationSqlGenerator(name, () => new SqliteMigrationSqlGenerator());
            }
        }

        private static void ReadTime(SQLiteConvert convert, SQLiteDataReader reader, SQLiteConnectionFlags flags, SQLiteReadEventArgs e,
                                     string typeName, int index, object userData, out bool complete)
        {
            complete = false;
            if (e is SQLiteReadValueEventArgs read && read.MethodName == "GetValue" && !reader.IsDBNull(index))
            {
                read.Value.Value = TimeSpan.FromTicks(reader.GetInt64(index));
                complete = true;
            }
        }

        /// <summary>SQL Server's CHARINDEX(find, search): 1-based position, 0 when absent, case-insensitive like its default collation.</summary>
        [SQLiteFunction(Name = "CHARINDEX", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class CharIndexFunction : SQLiteFunction
        {
            public override object Invoke(object[] args) =>
                args[0] is string find && args[1] is string search
                    ? search.IndexOf(find, StringComparison.OrdinalIgnoreCase) + 1
                    : (object)DBNull.Value;
        }

        /// <summary>SQL Server's REVERSE(text).</summary>
        [SQLiteFunction(Name = "REVERSE", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class ReverseFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (!(args[0] is string text))
                    return DBNull.Value;
                var chars = text.ToCharArray();
                Array.Reverse(chars);
                return new string(chars);
            }
        }
    }
}
