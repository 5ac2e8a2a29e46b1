// Stand-in for Microsoft Sync Framework 2.1 (not served here): the provisioning, description and
// provider types of Microsoft.Synchronization.Data.SqlServer that SqlSync calls.
using System;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;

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
        private readonly SqlConnection _connection;

        public SqlSyncScopeProvisioning(SqlConnection connection, DbSyncScopeDescription scopeDescription)
            : this(connection, scopeDescription, SqlSyncScopeProvisioningType.Scope)
        {
        }

        public SqlSyncScopeProvisioning(SqlConnection connection, DbSyncScopeDescription scopeDescription, SqlSyncScopeProvisioningType provisioningType)
        {
            _connection = connection;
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
        internal DbSyncCreationOption CreateTableDefault { get; private set; } = DbSyncCreationOption.Skip;
        internal DbSyncCreationOption CreateProceduresDefault { get; private set; } = DbSyncCreationOption.CreateOrUseExisting;
        internal bool UseBulkProceduresDefault { get; private set; }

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
            UseBulkProceduresDefault = useBulk;
        }

        public void PopulateFromTemplate(string scopeName, string templateName)
        {
            throw new NotImplementedException("Sync Framework stand-in: PopulateFromTemplate is not written yet.");
        }

        public bool TemplateExists(string templateName)
        {
            throw new NotImplementedException("Sync Framework stand-in: TemplateExists is not written yet.");
        }

        public bool ScopeExists(string scopeName)
        {
            throw new NotImplementedException("Sync Framework stand-in: ScopeExists is not written yet.");
        }

        public string Script()
        {
            throw new NotImplementedException("Sync Framework stand-in: Script is not written yet.");
        }

        public void Apply()
        {
            throw new NotImplementedException("Sync Framework stand-in: Apply is not written yet.");
        }
    }

    public static class SqlSyncDescriptionBuilder
    {
        public static DbSyncTableDescription GetDescriptionForTable(string tableName, SqlConnection connection)
        {
            throw new NotImplementedException("Sync Framework stand-in: GetDescriptionForTable is not written yet.");
        }

        public static DbSyncScopeDescription GetDescriptionForScope(string scopeName, string objectPrefixName, SqlConnection connection)
        {
            throw new NotImplementedException("Sync Framework stand-in: GetDescriptionForScope is not written yet.");
        }
    }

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
    }

    public class SqlSyncScopeDeprovisioning
    {
        private readonly SqlConnection _connection;

        public SqlSyncScopeDeprovisioning(SqlConnection connection)
        {
            _connection = connection;
        }

        public void DeprovisionStore()
        {
            throw new NotImplementedException("Sync Framework stand-in: DeprovisionStore is not written yet.");
        }
    }
}
