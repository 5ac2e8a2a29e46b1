// Stand-in for Microsoft Sync Framework 2.1 (not served here): the scope and table descriptions
// and the conflict types of Microsoft.Synchronization.Data that SqlSync calls.
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Synchronization.Data
{
    public enum DbSyncCreationOption
    {
        Skip,
        CreateOrUseExisting
    }

    /// <summary>
    /// Sync Framework defines more conflict types, such as LocalDeleteRemoteUpdate and
    /// ErrorsOccurred; this stub has only two.
    /// </summary>
    public enum DbConflictType
    {
        LocalUpdateRemoteUpdate,
        LocalInsertRemoteInsert
    }

    /// <summary>
    /// Sync Framework's ApplyAction also has RetryApplyingRow and RetryNextSync, which this stub
    /// lacks.
    /// </summary>
    public enum ApplyAction
    {
        Continue,
        RetryWithForceWrite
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

    public class DbSyncScopeDescription
    {
        public DbSyncScopeDescription(string scopeName)
        {
            ScopeName = scopeName;
        }

        public string ScopeName { get; set; }
        public Collection<DbSyncTableDescription> Tables { get; } = new Collection<DbSyncTableDescription>();
    }

    public class DbSyncConflict
    {
        public DbConflictType Type { get; set; }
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
