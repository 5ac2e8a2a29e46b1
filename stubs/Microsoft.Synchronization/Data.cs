// Stand-in for Microsoft Sync Framework 2.1 (not served here): the scope and table descriptions
// and the conflict types of Microsoft.Synchronization.Data that SqlSync calls.
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace Microsoft.Synchronization.Data
{
    public enum DbSyncCreationOption
    {
        Skip,
        Create,
        CreateOrUseExisting
    }

    public enum DbConflictType
    {
        ErrorsOccurred,
        LocalUpdateRemoteUpdate,
        LocalUpdateRemoteDelete,
        LocalDeleteRemoteUpdate,
        LocalInsertRemoteInsert,
        LocalDeleteRemoteDelete
    }

    public enum ApplyAction
    {
        Continue,
        RetryApplyingRow,
        RetryWithForceWrite,
        RetryNextSync
    }

    public class DbSyncColumnDescription
    {
        public string UnquotedName { get; set; }
        public string Type { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsNullable { get; set; }
    }

    public class DbSyncTableDescription
    {
        public DbSyncTableDescription(string unquotedName)
        {
            UnquotedGlobalName = unquotedName;
        }

        public string UnquotedGlobalName { get; set; }
        public Collection<DbSyncColumnDescription> Columns { get; } = new Collection<DbSyncColumnDescription>();
        public string[] PkColumnNames => Columns.Where(c => c.IsPrimaryKey).Select(c => c.UnquotedName).ToArray();
    }

    public class DbSyncTableDescriptionCollection : Collection<DbSyncTableDescription>
    {
        public DbSyncTableDescription this[string name] => this.FirstOrDefault(t => string.Equals(t.UnquotedGlobalName, name, StringComparison.OrdinalIgnoreCase));
    }

    public class DbSyncScopeDescription
    {
        public DbSyncScopeDescription(string scopeName)
        {
            ScopeName = scopeName;
        }

        public string ScopeName { get; set; }
        public DbSyncTableDescriptionCollection Tables { get; } = new DbSyncTableDescriptionCollection();
    }

    public class DbSyncConflict
    {
        public DbConflictType Type { get; set; }
        public DataTable LocalChange { get; set; }
        public DataTable RemoteChange { get; set; }
    }

    public class DbApplyChangeFailedEventArgs : EventArgs
    {
        public DbApplyChangeFailedEventArgs(DbSyncConflict conflict)
        {
            Conflict = conflict;
            Action = ApplyAction.Continue;
        }

        public DbSyncConflict Conflict { get; private set; }
        public ApplyAction Action { get; set; }
    }
}
