// Stands in for the product's SQL Server database: the migration SQL (SQL Server's migration SQL
// generator) for the SQLite file, which System.Data.SQLite.EF6 does not have.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;

namespace EntityFramework.SQLite
{
    /// <summary>
    /// SQL of the migration operations that code migrations and automatic migrations produce: tables, columns (added,
    /// dropped, renamed, changed), indexes, foreign keys of new tables, and the history rows. Schemas ("dbo.") are dropped, as SQLite has none;
    /// index names get their table's name in front, as SQLite's are per database.
    /// </summary>
    internal sealed class SqliteMigrationSqlGenerator : MigrationSqlGenerator
    {
        private bool _binaryGuid;

        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            ProviderManifest = SqliteProviderServices.Instance.GetProviderManifest(providerManifestToken);
            _binaryGuid = !new DbConnectionStringBuilder { ConnectionString = providerManifestToken }.TryGetValue("BinaryGUID", out var binary)
                          || SQLiteConvert.ToBoolean(binary.ToString());
            var operations = migrationOperations.ToList();
            return operations.SelectMany(operation => Generate(operation, operations))
                             .Select(sql => new MigrationStatement { Sql = sql })
                             .ToList();
        }

        private IEnumerable<string> Generate(MigrationOperation operation, IList<MigrationOperation> batch)
        {
            switch (operation)
            {
                case CreateTableOperation table:
                    var lines = table.Columns.Select(column => Column(column, forExistingRows: false)).ToList();
                    if (table.PrimaryKey != null)
                        lines.Add($"PRIMARY KEY ({Names(table.PrimaryKey.Columns)})");
                    // SQLite takes foreign keys only in CREATE TABLE.
                    lines.AddRange(batch.OfType<AddForeignKeyOperation>().Where(key => key.DependentTable == table.Name).Select(key =>
                        $"FOREIGN KEY ({Names(key.DependentColumns)}) REFERENCES {Name(key.PrincipalTable)} ({Names(key.PrincipalColumns)})"
                        + (key.CascadeDelete ? " ON DELETE CASCADE" : "")));
                    return new[] { $"CREATE TABLE {Name(table.Name)} (\n  {string.Join(",\n  ", lines)}\n)" };
                case DropTableOperation table:
                    return new[] { $"DROP TABLE {Name(table.Name)}" };
                case AddForeignKeyOperation key when batch.OfType<CreateTableOperation>().Any(table => table.Name == key.DependentTable):
                    return Enumerable.Empty<string>();
                case DropForeignKeyOperation key when batch.OfType<DropTableOperation>().Any(table => table.Name == key.DependentTable):
                    return Enumerable.Empty<string>();
                case AddColumnOperation add:
                    return new[] { $"ALTER TABLE {Name(add.Table)} ADD COLUMN {Column(add.Column, forExistingRows: true)}" };
                case DropColumnOperation drop:
                    return new[] { $"ALTER TABLE {Name(drop.Table)} DROP COLUMN {Name(drop.Name)}" };
                case AlterColumnOperation alter:
                    // SQLite cannot change a column: a new one takes over the old one's values. EF drops the column's
                    // indexes before and creates them again after.
                    var old = Name(alter.Column.Name + "_old");
                    return new[]
                    {
                        $"ALTER TABLE {Name(alter.Table)} RENAME COLUMN {Name(alter.Column.Name)} TO {old}",
                        $"ALTER TABLE {Name(alter.Table)} ADD COLUMN {Column(alter.Column, forExistingRows: true)}",
                        $"UPDATE {Name(alter.Table)} SET {Name(alter.Column.Name)} = {old} WHERE {old} IS NOT NULL",
                        $"ALTER TABLE {Name(alter.Table)} DROP COLUMN {old}"
                    };
                case RenameColumnOperation rename:
                    return new[] { $"ALTER TABLE {Name(rename.Table)} RENAME COLUMN {Name(rename.Name)} TO {Name(rename.NewName)}" };
                case CreateIndexOperation index:
                    return new[] { $"CREATE {(index.IsUnique ? "UNIQUE " : "")}INDEX {IndexName(index.Table, index.Name)} ON {Name(index.Table)} ({Names(index.Columns)})" };
                case DropIndexOperation index:
                    return new[] { $"DROP INDEX {IndexName(index.Table, index.Name)}" };
                case HistoryOperation history:
                    return history.CommandTrees.Select(History).ToList();
                default:
                    throw new NotSupportedException($"The SQLite database cannot carry out {operation.GetType().Name}.");
            }
        }

        /// <summary>The history row's INSERT or DELETE from System.Data.SQLite.EF6, with its parameters written in.</summary>
        private string History(DbModificationCommandTree tree)
        {
            using (var command = SqliteProviderServices.Instance.CreateCommandDefinition(ProviderManifest, tree).CreateCommand())
                return command.Parameters.Cast<DbParameter>()
                              .OrderByDescending(parameter => parameter.ParameterName.Length)
                              .Aggregate(command.CommandText, (sql, parameter) => sql.Replace(parameter.ParameterName, Literal(parameter.Value)));
        }

        /// <summary>
        /// A column definition; string columns compare without case, like SQL Server's default collation. A NOT NULL
        /// column added to existing rows gets its CLR default as SQL default, as SQLite requires one.
        /// </summary>
        private string Column(ColumnModel column, bool forExistingRows)
        {
            var type = column.StoreType ?? ProviderManifest.GetStoreType(column.TypeUsage).EdmType.Name
                       + (column.MaxLength < int.MaxValue ? $"({column.MaxLength})" : "");
            var sql = $"{Name(column.Name)} {type}";
            if (column.IsNullable == false)
                sql += " NOT NULL";
            if (column.DefaultValueSql != null)
                sql += $" DEFAULT ({column.DefaultValueSql})";
            else if (column.DefaultValue != null || (forExistingRows && column.IsNullable == false))
                sql += " DEFAULT " + Literal(column.DefaultValue ?? column.ClrDefaultValue);
            return column.Type == PrimitiveTypeKind.String ? sql + " COLLATE NOCASE" : sql;
        }

        private string Literal(object value)
        {
            switch (value)
            {
                case null:
                    return "NULL";
                case string text:
                    return "'" + text.Replace("'", "''") + "'";
                case byte[] bytes:
                    return "X'" + BitConverter.ToString(bytes).Replace("-", "") + "'";
                case bool flag:
                    return flag ? "1" : "0";
                case Guid guid:
                    return _binaryGuid ? Literal(guid.ToByteArray()) : Literal(guid.ToString());
                case DateTime time:
                    return Literal(time.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
                case TimeSpan span:
                    return span.Ticks.ToString(CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static string IndexName(string table, string index) => Name(table + "_" + index);

        private static string Names(IEnumerable<string> names) => string.Join(", ", names.Select(Name));

        /// <summary>A quoted name without its schema.</summary>
        private static string Name(string name) => "\"" + name.Substring(name.LastIndexOf('.') + 1) + "\"";
    }
}
