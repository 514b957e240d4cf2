// Stands in for the product's SQL Server database: System.Data.SQLite.EF6's provider services, wrapped
// for what it lacks on System.Data.SQLite 2.0.4 (the manifest, the database file, TimeSpan values).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;
using System.Linq;

namespace EntityFramework.SQLite
{
    /// <summary>EF6 provider services of the SQLite file: SQL from System.Data.SQLite.EF6, the rest here.</summary>
    internal sealed class SqliteProviderServices : DbProviderServices
    {
        public static readonly SqliteProviderServices Instance = new SqliteProviderServices();

        private static readonly DbProviderServices Provider =
            (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        private readonly ConcurrentDictionary<string, SqliteProviderManifest> _manifests = new ConcurrentDictionary<string, SqliteProviderManifest>();

        private SqliteProviderServices()
        {
        }

        /// <summary>
        /// The connection's options that shape SQL and parameters, never its file: the provider's own token is the
        /// whole connection string. BinaryGUID follows the connection's default, so Guid parameters match stored keys.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            var source = new DbConnectionStringBuilder { ConnectionString = connection.ConnectionString };
            var token = new DbConnectionStringBuilder { { "BinaryGUID", source.TryGetValue("BinaryGUID", out var binary) ? binary : true } };
            foreach (var key in new[] { "DateTimeFormat", "DateTimeKind", "DateTimeFormatString" })
                if (source.TryGetValue(key, out var value))
                    token.Add(key, value);
            return token.ConnectionString;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) =>
            _manifests.GetOrAdd(manifestToken, token => new SqliteProviderManifest(token));

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            switch (commandTree)
            {
                case DbInsertCommandTree insert:
                    commandTree = new DbInsertCommandTree(insert.MetadataWorkspace, insert.DataSpace, insert.Target, Ticks(insert.SetClauses), insert.Returning);
                    break;
                case DbUpdateCommandTree update:
                    commandTree = new DbUpdateCommandTree(update.MetadataWorkspace, update.DataSpace, update.Target, update.Predicate, Ticks(update.SetClauses), update.Returning);
                    break;
            }
            return Provider.CreateCommandDefinition(((SqliteProviderManifest)providerManifest).Inner, commandTree);
        }

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            Provider.SetParameterValue(parameter, parameterType, value);
            StoreTime(parameter);
        }

        /// <summary>The file exists (SQLite creates it on first open; migrations then add the tables).</summary>
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) =>
            File.Exists(FilePath(connection));

        /// <summary>Creates the empty file and its folder; migrations create the tables.</summary>
        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            var path = Path.GetFullPath(FilePath(connection));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            SQLiteConnection.CreateFile(path);
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(FilePath(connection));
        }

        /// <summary>TimeSpan parameters of queries go to "time" columns as ticks.</summary>
        private static void StoreTime(DbParameter parameter)
        {
            if (parameter.DbType != DbType.Time)
                return;
            parameter.DbType = DbType.Int64;
            if (parameter.Value is TimeSpan time)
                parameter.Value = time.Ticks;
        }

        /// <summary>TimeSpan values go to "time" columns as ticks (the provider's SQL generator knows no TimeSpan).</summary>
        private static ReadOnlyCollection<DbModificationClause> Ticks(IEnumerable<DbModificationClause> clauses) =>
            clauses.Cast<DbSetClause>()
                   .Select(clause => clause.Value is DbConstantExpression constant && constant.Value is TimeSpan time
                                         ? DbExpressionBuilder.SetClause(clause.Property, DbExpression.FromInt64(time.Ticks))
                                         : clause)
                   .ToList<DbModificationClause>()
                   .AsReadOnly();

        private static string FilePath(DbConnection connection)
        {
            const string dataDirectory = "|DataDirectory|";
            var path = new SQLiteConnectionStringBuilder(connection.ConnectionString).DataSource;
            if (!path.StartsWith(dataDirectory, StringComparison.OrdinalIgnoreCase))
                return path;
            var folder = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
            return Path.Combine(folder, path.Substring(dataDirectory.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }
    }
}
