// Stand-in for Microsoft Sync Framework 2.1 (not served here): the provisioning, description and
// provider types of Microsoft.Synchronization.Data.SqlServer that SqlSync calls. Scopes and
// templates are stored in the database itself (scope_info, scope_templates, scope_config), each
// scope's tables, filter and parameter values as the XML of config_data. The per-table
// procedures and bulk type that Script() creates are named placeholders (the copy of rows is done
// here, by ScopeCopier), kept so that a script can drop and recreate them as SqlSync's UpdateScope
// does.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Synchronization.Data.SqlServer
{
    public enum SqlSyncScopeProvisioningType
    {
        Scope,
        Template
    }

    /// <summary>Filter parameters of a table; the same parameter may serve several tables.</summary>
    public class SqlSyncFilterParameterCollection : Collection<SqlParameter>
    {
        public SqlParameter this[string name] => this.FirstOrDefault(p => string.Equals(p.ParameterName, name, StringComparison.OrdinalIgnoreCase));
    }

    public class SqlSyncTableProvisioning
    {
        internal SqlSyncTableProvisioning(DbSyncTableDescription description)
        {
            Description = description;
        }

        internal DbSyncTableDescription Description { get; private set; }
        public string UnquotedGlobalName => Description.UnquotedGlobalName;
        /// <summary>
        /// Always the global name in this stub; in Sync Framework the local table name can differ
        /// from the global one.
        /// </summary>
        public string UnquotedLocalName => Description.UnquotedGlobalName;
        public Collection<string> FilterColumns { get; } = new Collection<string>();
        public string FilterClause { get; set; } = string.Empty;
        public SqlSyncFilterParameterCollection FilterParameters { get; } = new SqlSyncFilterParameterCollection();

        public void AddFilterColumn(string columnName)
        {
            if (!FilterColumns.Contains(columnName))
            {
                FilterColumns.Add(columnName);
            }
        }
    }

    public class SqlSyncTableProvisioningCollection : Collection<SqlSyncTableProvisioning>
    {
        public SqlSyncTableProvisioning this[string name] => this.FirstOrDefault(t => string.Equals(t.UnquotedGlobalName, name, StringComparison.OrdinalIgnoreCase));
    }

    public class SqlSyncScopeProvisioning
    {
        internal static readonly string[] Procedures = { "selectchanges", "selectrow", "insert", "update", "delete", "insertmetadata", "updatemetadata", "deletemetadata", "bulkinsert", "bulkupdate", "bulkdelete" };
        private readonly SqlConnection _connection;
        private string _scopeName;

        public SqlSyncScopeProvisioning(SqlConnection connection, DbSyncScopeDescription scopeDescription)
            : this(connection, scopeDescription, SqlSyncScopeProvisioningType.Scope)
        {
        }

        public SqlSyncScopeProvisioning(SqlConnection connection, DbSyncScopeDescription scopeDescription, SqlSyncScopeProvisioningType provisioningType)
        {
            _connection = connection;
            _scopeName = scopeDescription.ScopeName;
            ScopeDescription = scopeDescription;
            ProvisioningType = provisioningType;
            foreach (var table in scopeDescription.Tables)
            {
                Tables.Add(new SqlSyncTableProvisioning(table));
            }
        }

        public DbSyncScopeDescription ScopeDescription { get; private set; }
        public SqlSyncScopeProvisioningType ProvisioningType { get; private set; }
        public SqlSyncTableProvisioningCollection Tables { get; } = new SqlSyncTableProvisioningCollection();
        internal DbSyncCreationOption CreateTableDefault { get; private set; } = DbSyncCreationOption.CreateOrUseExisting;
        internal DbSyncCreationOption CreateProceduresDefault { get; private set; } = DbSyncCreationOption.CreateOrUseExisting;
        internal bool UseBulkProceduresDefault { get; private set; } = true;

        public void SetCreateTableDefault(DbSyncCreationOption option)
        {
            CreateTableDefault = option;
        }

        public void SetCreateProceduresDefault(DbSyncCreationOption option)
        {
            CreateProceduresDefault = option;
        }

        public void SetUseBulkProceduresDefault(bool useBulk)
        {
            // The flag is stored, but Script creates the bulk procedures and the bulk type
            // whatever it holds; in Sync Framework, false leaves the bulk procedures out.
            UseBulkProceduresDefault = useBulk;
        }

        /// <summary>
        /// Takes the template's filters for the tables it names; the scope is then provisioned
        /// under scopeName, and the caller sets the parameter values.
        /// </summary>
        public void PopulateFromTemplate(string scopeName, string templateName)
        {
            var template = ScopeStore.Read(_connection, templateName, true);
            if (template == null)
            {
                throw new InvalidOperationException("The template '" + templateName + "' is not provisioned.");
            }
            _scopeName = scopeName;
            foreach (var item in template.Tables)
            {
                var table = Tables[item.Name];
                if (table == null) continue;
                foreach (var c in item.FilterColumns) table.AddFilterColumn(c);
                table.FilterClause = item.FilterClause;
                table.FilterParameters.Clear();
                foreach (var p in item.FilterParameters)
                {
                    table.FilterParameters.Add(new SqlParameter(p.Name, p.Type));
                }
            }
        }

        public bool TemplateExists(string templateName)
        {
            return ScopeStore.Exists(_connection, templateName, true);
        }

        public bool ScopeExists(string scopeName)
        {
            return ScopeStore.Exists(_connection, scopeName, false);
        }

        /// <summary>
        /// The T-SQL that Apply runs, in batches separated by GO: the scope tables, the tables this
        /// side lacks, the per-table objects (unless procedures are skipped), then the scope's rows
        /// between "-- BEGIN Add scope" and "-- END Add Scope", and last the UPDATE that marks its
        /// configuration complete.
        /// </summary>
        public string Script()
        {
            var template = ProvisioningType == SqlSyncScopeProvisioningType.Template;
            var configId = Guid.NewGuid().ToString();
            var sb = new StringBuilder();
            sb.AppendLine("-- " + (template ? "Template" : "Scope") + ": " + _scopeName);
            sb.AppendLine("IF OBJECT_ID(N'scope_config') IS NULL CREATE TABLE [scope_config] ([config_id] [uniqueidentifier] NOT NULL, [config_data] [nvarchar](max) NOT NULL, [scope_status] [nchar](1), CONSTRAINT [PK_scope_config] PRIMARY KEY ([config_id]))");
            sb.AppendLine("GO");
            // This scope_info keeps no sync knowledge or timestamps, which Sync Framework's
            // scope_info holds, so nothing here records how far a scope has synced.
            sb.AppendLine("IF OBJECT_ID(N'scope_info') IS NULL CREATE TABLE [scope_info] ([scope_local_id] [int] NOT NULL IDENTITY, [sync_scope_name] [nvarchar](100) NOT NULL, [scope_config_id] [uniqueidentifier], CONSTRAINT [PK_scope_info] PRIMARY KEY ([sync_scope_name]))");
            sb.AppendLine("GO");
            sb.AppendLine("IF OBJECT_ID(N'scope_templates') IS NULL CREATE TABLE [scope_templates] ([template_name] [nvarchar](100) NOT NULL, [template_config_id] [uniqueidentifier] NOT NULL, CONSTRAINT [PK_scope_templates] PRIMARY KEY ([template_name]))");
            sb.AppendLine("GO");
            // No tracking tables or triggers are created, as Sync Framework creates them, so
            // nothing in this stub records which rows changed.
            foreach (var table in Tables)
            {
                var bare = ScopeStore.Bare(table.UnquotedGlobalName);
                if (CreateTableDefault != DbSyncCreationOption.Skip)
                {
                    // Column sizes, precision and scale are not carried in this stub, so each type
                    // ending in char or binary is declared (max); Sync Framework keeps each
                    // column's size, precision and scale.
                    var columns = table.Description.Columns.Select(c => "[" + c.UnquotedName + "] [" + c.Type + "]" + (ScopeStore.IsVariable(c.Type) ? "(max)" : string.Empty) + (c.IsNullable ? string.Empty : " NOT NULL"));
                    var key = string.Join(", ", table.Description.PkColumnNames.Select(k => "[" + k + "]"));
                    sb.AppendLine("IF OBJECT_ID(N'[dbo].[" + bare + "]') IS NULL CREATE TABLE [dbo].[" + bare + "] (" + string.Join(", ", columns) + ", CONSTRAINT [PK_dbo." + bare + "] PRIMARY KEY (" + key + "))");
                    sb.AppendLine("GO");
                }
                if (CreateProceduresDefault == DbSyncCreationOption.Skip) continue;
                foreach (var name in Procedures)
                {
                    sb.AppendLine("IF OBJECT_ID(N'[" + bare + "_" + name + "]') IS NULL EXEC ('CREATE PROCEDURE [" + bare + "_" + name + "] AS SELECT 0')");
                }
                sb.AppendLine("IF OBJECT_ID(N'[" + bare + "_BulkType]') IS NULL EXEC ('CREATE TYPE [" + bare + "_BulkType] AS TABLE ([sync_row_id] int)')");
                sb.AppendLine("GO");
            }
            var config = new ScopeConfig { Name = _scopeName, IsTemplate = template };
            foreach (var table in Tables)
            {
                config.Tables.Add(ScopeStore.TableConfigOf(table));
            }
            var name2 = _scopeName.Replace("'", "''");
            sb.AppendLine("-- BEGIN Add scope");
            sb.AppendLine("INSERT INTO [scope_config] ([config_id], [config_data], [scope_status]) VALUES ('" + configId + "', N'" + config.ToXml().Replace("'", "''") + "', 'P')");
            if (template)
                sb.AppendLine("INSERT INTO [scope_templates] ([template_name], [template_config_id]) VALUES (N'" + name2 + "', '" + configId + "')");
            else
                sb.AppendLine("INSERT INTO [scope_info] ([sync_scope_name], [scope_config_id]) VALUES (N'" + name2 + "', '" + configId + "')");
            sb.AppendLine("-- END Add Scope");
            sb.AppendLine("UPDATE [scope_config] SET scope_status = 'C' WHERE [config_id] = '" + configId + "'");
            return sb.ToString();
        }

        public void Apply()
        {
            var opened = ScopeStore.Open(_connection);
            try
            {
                using (var transaction = _connection.BeginTransaction())
                {
                    foreach (var batch in Regex.Split(Script(), "^\\s*GO\\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline))
                    {
                        if (string.IsNullOrWhiteSpace(batch)) continue;
                        using (var cmd = new SqlCommand(batch, _connection, transaction))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            finally
            {
                if (opened) _connection.Close();
            }
        }
    }

    public static class SqlSyncDescriptionBuilder
    {
        /// <summary>The table's columns, types and primary key, read from the database.</summary>
        public static DbSyncTableDescription GetDescriptionForTable(string tableName, SqlConnection connection)
        {
            var description = new DbSyncTableDescription(tableName);
            var opened = ScopeStore.Open(connection);
            try
            {
                const string sql = "SELECT c.COLUMN_NAME, c.DATA_TYPE, c.IS_NULLABLE, k.COLUMN_NAME AS KEY_COLUMN " +
                                   "FROM INFORMATION_SCHEMA.COLUMNS AS c LEFT JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE AS k " +
                                   "ON k.TABLE_NAME = c.TABLE_NAME AND k.COLUMN_NAME = c.COLUMN_NAME AND k.CONSTRAINT_NAME LIKE 'PK%' " +
                                   "WHERE c.TABLE_NAME = @table ORDER BY c.ORDINAL_POSITION";
                using (var cmd = new SqlCommand(sql, connection))
                {
                    cmd.Parameters.AddWithValue("@table", ScopeStore.Bare(tableName));
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            description.Columns.Add(new DbSyncColumnDescription
                            {
                                UnquotedName = r.GetString(0),
                                Type = r.GetString(1),
                                IsNullable = r.GetString(2) == "YES",
                                IsPrimaryKey = !r.IsDBNull(3)
                            });
                        }
                    }
                }
            }
            finally
            {
                if (opened) connection.Close();
            }
            if (description.Columns.Count == 0)
            {
                throw new InvalidOperationException("The table '" + tableName + "' was not found.");
            }
            return description;
        }

        /// <summary>A provisioned scope's tables and columns, read back from its configuration.</summary>
        public static DbSyncScopeDescription GetDescriptionForScope(string scopeName, string objectPrefixName, SqlConnection connection)
        {
            // objectPrefixName is not used in this stub, while Sync Framework looks the scope up
            // in the tables that carry that prefix.
            var config = ScopeStore.Read(connection, scopeName, false);
            if (config == null)
            {
                throw new InvalidOperationException("The scope '" + scopeName + "' is not provisioned.");
            }
            var description = new DbSyncScopeDescription(scopeName);
            foreach (var table in config.Tables)
            {
                var t = new DbSyncTableDescription(table.Name);
                foreach (var c in table.Columns) t.Columns.Add(c);
                description.Tables.Add(t);
            }
            return description;
        }
    }

    /// <summary>
    /// Sync Framework's SqlSyncProvider also raises events such as SelectingChanges,
    /// ChangesSelected, ApplyingChanges and ChangesApplied; this stub has ApplyChangeFailed alone.
    /// </summary>
    public class SqlSyncProvider : SyncProvider
    {
        public SqlSyncProvider(string scopeName, SqlConnection connection)
        {
            ScopeName = scopeName;
            Connection = connection;
        }

        public string ScopeName { get; private set; }
        public SqlConnection Connection { get; private set; }

        public event EventHandler<DbApplyChangeFailedEventArgs> ApplyChangeFailed;

        internal ApplyAction OnApplyChangeFailed(DbSyncConflict conflict)
        {
            var args = new DbApplyChangeFailedEventArgs(conflict);
            ApplyChangeFailed?.Invoke(this, args);
            return args.Action;
        }
    }

    public class SqlSyncScopeDeprovisioning
    {
        private readonly SqlConnection _connection;

        public SqlSyncScopeDeprovisioning(SqlConnection connection)
        {
            _connection = connection;
        }

        /// <summary>Removes every scope, template and per-table object that provisioning stored.</summary>
        public void DeprovisionStore()
        {
            var tables = ScopeStore.AllConfigs(_connection).SelectMany(c => c.Tables).Select(t => ScopeStore.Bare(t.Name)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var opened = ScopeStore.Open(_connection);
            try
            {
                var sb = new StringBuilder();
                foreach (var table in tables)
                {
                    foreach (var name in SqlSyncScopeProvisioning.Procedures)
                    {
                        sb.AppendLine("IF OBJECT_ID(N'[" + table + "_" + name + "]') IS NOT NULL DROP PROCEDURE [" + table + "_" + name + "]");
                    }
                    sb.AppendLine("IF OBJECT_ID(N'[" + table + "_BulkType]') IS NOT NULL DROP TYPE [" + table + "_BulkType]");
                }
                foreach (var table in new[] { "scope_info", "scope_templates", "scope_config" })
                {
                    sb.AppendLine("IF OBJECT_ID(N'" + table + "') IS NOT NULL DROP TABLE [" + table + "]");
                }
                using (var cmd = new SqlCommand(sb.ToString(), _connection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                if (opened) _connection.Close();
            }
        }
    }

    internal class FilterParameterConfig
    {
        public string Name;
        public SqlDbType Type;
        public string Value;

        public object TypedValue()
        {
            if (Value == null) return DBNull.Value;
            switch (Type)
            {
                case SqlDbType.UniqueIdentifier: return Guid.Parse(Value);
                case SqlDbType.Int: return int.Parse(Value);
                case SqlDbType.BigInt: return long.Parse(Value);
                case SqlDbType.Bit: return bool.Parse(Value);
                default: return Value;
            }
        }
    }

    internal class TableConfig
    {
        public string Name;
        public List<DbSyncColumnDescription> Columns = new List<DbSyncColumnDescription>();
        public List<string> FilterColumns = new List<string>();
        public string FilterClause = string.Empty;
        public List<FilterParameterConfig> FilterParameters = new List<FilterParameterConfig>();
    }

    /// <summary>A scope's or template's configuration, kept as the XML of config_data.</summary>
    internal class ScopeConfig
    {
        public string Name;
        public bool IsTemplate;
        public List<TableConfig> Tables = new List<TableConfig>();

        public string ToXml()
        {
            var root = new XElement("SqlSyncProviderScopeConfiguration",
                new XAttribute("Name", Name), new XAttribute("IsTemplate", IsTemplate),
                Tables.Select(t => new XElement("Adapter",
                    new XAttribute("Name", t.Name), new XAttribute("FilterClause", t.FilterClause ?? string.Empty),
                    t.Columns.Select(c => new XElement("Col", new XAttribute("name", c.UnquotedName), new XAttribute("type", c.Type), new XAttribute("pk", c.IsPrimaryKey), new XAttribute("null", c.IsNullable))),
                    t.FilterColumns.Select(c => new XElement("FilterCol", c)),
                    t.FilterParameters.Select(p => new XElement("FilterParam", new XAttribute("name", p.Name), new XAttribute("type", p.Type), p.Value == null ? null : new XAttribute("value", p.Value))))));
            // No single quotes, so the XML sits in a T-SQL literal as it is.
            return root.ToString(SaveOptions.DisableFormatting).Replace("'", "&apos;");
        }

        public static ScopeConfig FromXml(string xml)
        {
            var root = XElement.Parse(xml);
            return new ScopeConfig
            {
                Name = (string)root.Attribute("Name"),
                IsTemplate = (bool)root.Attribute("IsTemplate"),
                Tables = root.Elements("Adapter").Select(a => new TableConfig
                {
                    Name = (string)a.Attribute("Name"),
                    FilterClause = (string)a.Attribute("FilterClause"),
                    Columns = a.Elements("Col").Select(c => new DbSyncColumnDescription { UnquotedName = (string)c.Attribute("name"), Type = (string)c.Attribute("type"), IsPrimaryKey = (bool)c.Attribute("pk"), IsNullable = (bool)c.Attribute("null") }).ToList(),
                    FilterColumns = a.Elements("FilterCol").Select(c => c.Value).ToList(),
                    FilterParameters = a.Elements("FilterParam").Select(p => new FilterParameterConfig { Name = (string)p.Attribute("name"), Type = (SqlDbType)Enum.Parse(typeof(SqlDbType), (string)p.Attribute("type")), Value = (string)p.Attribute("value") }).ToList()
                }).ToList()
            };
        }
    }

    /// <summary>Reads scopes and templates back from scope_info, scope_templates and scope_config.</summary>
    internal static class ScopeStore
    {
        public static string Bare(string name) => name.Contains(".") ? name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']') : name.Trim('[', ']');

        public static bool IsVariable(string type) => type.EndsWith("char", StringComparison.OrdinalIgnoreCase) || type.EndsWith("binary", StringComparison.OrdinalIgnoreCase);

        public static bool Open(SqlConnection connection)
        {
            if (connection.State == ConnectionState.Open) return false;
            connection.Open();
            return true;
        }

        public static TableConfig TableConfigOf(SqlSyncTableProvisioning table)
        {
            return new TableConfig
            {
                Name = table.UnquotedGlobalName,
                Columns = table.Description.Columns.ToList(),
                FilterColumns = table.FilterColumns.ToList(),
                FilterClause = table.FilterClause,
                FilterParameters = table.FilterParameters.Select(p => new FilterParameterConfig
                {
                    Name = p.ParameterName,
                    Type = p.SqlDbType,
                    Value = p.Value == null || p.Value is DBNull ? null : Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture)
                }).ToList()
            };
        }

        private static bool Provisioned(SqlConnection connection)
        {
            using (var cmd = new SqlCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @name", connection))
            {
                cmd.Parameters.AddWithValue("@name", "scope_config");
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }

        public static bool Exists(SqlConnection connection, string name, bool template)
        {
            return Read(connection, name, template) != null;
        }

        public static ScopeConfig Read(SqlConnection connection, string name, bool template)
        {
            var opened = Open(connection);
            try
            {
                if (!Provisioned(connection)) return null;
                var sql = template
                    ? "SELECT c.config_data FROM scope_templates AS t JOIN scope_config AS c ON c.config_id = t.template_config_id WHERE t.template_name = @name"
                    : "SELECT c.config_data FROM scope_info AS s JOIN scope_config AS c ON c.config_id = s.scope_config_id WHERE s.sync_scope_name = @name";
                using (var cmd = new SqlCommand(sql, connection))
                {
                    cmd.Parameters.AddWithValue("@name", name);
                    var xml = cmd.ExecuteScalar() as string;
                    return xml == null ? null : ScopeConfig.FromXml(xml);
                }
            }
            finally
            {
                if (opened) connection.Close();
            }
        }

        public static List<ScopeConfig> AllConfigs(SqlConnection connection)
        {
            var list = new List<ScopeConfig>();
            var opened = Open(connection);
            try
            {
                if (!Provisioned(connection)) return list;
                using (var cmd = new SqlCommand("SELECT config_data FROM scope_config", connection))
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read()) list.Add(ScopeConfig.FromXml(r.GetString(0)));
                }
            }
            finally
            {
                if (opened) connection.Close();
            }
            return list;
        }
    }

    /// <summary>
    /// Copies a scope's rows from one provider's database to the other's: rows the destination
    /// lacks are inserted, rows that differ are a conflict handed to the destination provider's
    /// ApplyChangeFailed (RetryWithForceWrite overwrites, any other action keeps the destination
    /// row), and equal rows are left alone. The source scope's filter selects the rows.
    /// </summary>
    internal static class ScopeCopier
    {
        /// <summary>
        /// Every row the source filter selects is compared, not only those changed since the last
        /// sync, and no deletes travel; Sync Framework enumerates changes from its tracking
        /// metadata and applies deletes too.
        /// </summary>
        public static int Copy(SqlSyncProvider source, SqlSyncProvider destination)
        {
            var applied = 0;
            var sourceConfig = ScopeStore.Read(source.Connection, source.ScopeName, false);
            if (sourceConfig == null || ScopeStore.Read(destination.Connection, destination.ScopeName, false) == null)
            {
                throw new InvalidOperationException("The current operation could not be completed because the database is not provisioned for sync: scope '" + source.ScopeName + "'.");
            }
            var openedSource = ScopeStore.Open(source.Connection);
            var openedDestination = ScopeStore.Open(destination.Connection);
            try
            {
                foreach (var table in sourceConfig.Tables)
                {
                    // rowversion columns are written by each database itself.
                    var columns = table.Columns.Where(c => !c.Type.Equals("timestamp", StringComparison.OrdinalIgnoreCase) && !c.Type.Equals("rowversion", StringComparison.OrdinalIgnoreCase)).ToList();
                    var keys = columns.Where(c => c.IsPrimaryKey).ToList();
                    var rows = ReadRows(source.Connection, table, columns);
                    foreach (DataRow row in rows.Rows)
                    {
                        var current = ReadRow(destination.Connection, table, columns, keys, row);
                        if (current.Rows.Count == 0)
                        {
                            Write(destination.Connection, table, columns, keys, row, false);
                            applied++;
                            continue;
                        }
                        if (columns.All(c => Same(row[c.UnquotedName], current.Rows[0][c.UnquotedName]))) continue;
                        // Every differing row counts as LocalUpdateRemoteUpdate here, even when
                        // both sides inserted it; Sync Framework tells insert-insert and delete
                        // conflicts apart.
                        var action = destination.OnApplyChangeFailed(new DbSyncConflict { Type = DbConflictType.LocalUpdateRemoteUpdate });
                        if (action == ApplyAction.RetryWithForceWrite)
                        {
                            Write(destination.Connection, table, columns, keys, row, true);
                            applied++;
                        }
                    }
                }
            }
            finally
            {
                if (openedSource) source.Connection.Close();
                if (openedDestination) destination.Connection.Close();
            }
            return applied;
        }

        private static string List(IEnumerable<DbSyncColumnDescription> columns) => string.Join(", ", columns.Select(c => "[" + c.UnquotedName + "]"));

        private static string Table(TableConfig table) => "[dbo].[" + ScopeStore.Bare(table.Name) + "]";

        private static DataTable ReadRows(SqlConnection connection, TableConfig table, List<DbSyncColumnDescription> columns)
        {
            var sql = "SELECT " + string.Join(", ", columns.Select(c => "[side].[" + c.UnquotedName + "]")) + " FROM " + Table(table) + " AS [side]";
            using (var cmd = new SqlCommand(sql, connection))
            {
                if (!string.IsNullOrEmpty(table.FilterClause))
                {
                    cmd.CommandText += " WHERE " + table.FilterClause;
                    foreach (var p in table.FilterParameters)
                    {
                        cmd.Parameters.Add(new SqlParameter(p.Name, p.Type) { Value = p.TypedValue() });
                    }
                }
                var data = new DataTable();
                using (var adapter = new SqlDataAdapter(cmd)) adapter.Fill(data);
                return data;
            }
        }

        private static DataTable ReadRow(SqlConnection connection, TableConfig table, List<DbSyncColumnDescription> columns, List<DbSyncColumnDescription> keys, DataRow row)
        {
            var sql = "SELECT " + List(columns) + " FROM " + Table(table) + " WHERE " + string.Join(" AND ", keys.Select((k, i) => "[" + k.UnquotedName + "] = @k" + i));
            using (var cmd = new SqlCommand(sql, connection))
            {
                for (var i = 0; i < keys.Count; i++) cmd.Parameters.AddWithValue("@k" + i, row[keys[i].UnquotedName]);
                var data = new DataTable();
                using (var adapter = new SqlDataAdapter(cmd)) adapter.Fill(data);
                return data;
            }
        }

        private static void Write(SqlConnection connection, TableConfig table, List<DbSyncColumnDescription> columns, List<DbSyncColumnDescription> keys, DataRow row, bool update)
        {
            var sql = update
                ? "UPDATE " + Table(table) + " SET " + string.Join(", ", columns.Where(c => !c.IsPrimaryKey).Select(c => "[" + c.UnquotedName + "] = @v" + columns.IndexOf(c))) +
                  " WHERE " + string.Join(" AND ", keys.Select(k => "[" + k.UnquotedName + "] = @v" + columns.IndexOf(k)))
                : "INSERT INTO " + Table(table) + " (" + List(columns) + ") VALUES (" + string.Join(", ", columns.Select((c, i) => "@v" + i)) + ")";
            using (var cmd = new SqlCommand(sql, connection))
            {
                for (var i = 0; i < columns.Count; i++) cmd.Parameters.AddWithValue("@v" + i, row[columns[i].UnquotedName]);
                cmd.ExecuteNonQuery();
            }
        }

        private static bool Same(object a, object b)
        {
            if (a is byte[] x && b is byte[] y) return x.SequenceEqual(y);
            return Equals(a, b);
        }
    }
}
