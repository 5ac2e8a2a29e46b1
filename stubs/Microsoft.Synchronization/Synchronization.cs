// Stand-in for Microsoft Sync Framework 2.1 (not served here): the orchestration types that
// SqlSync calls, in their own namespace.
using System;

namespace Microsoft.Synchronization
{
    public enum SyncDirectionOrder
    {
        Upload,
        Download
    }

    public abstract class SyncProvider
    {
    }

    public class SyncOperationStatistics
    {
        public DateTime SyncStartTime { get; internal set; }
        public int UploadChangesApplied { get; internal set; }
        public int DownloadChangesApplied { get; internal set; }
    }

    public class SyncOrchestrator
    {
        public SyncProvider LocalProvider { get; set; }
        public SyncProvider RemoteProvider { get; set; }
        public SyncDirectionOrder Direction { get; set; }

        /// <summary>
        /// Runs one session: Download copies the remote scope's changes to the local database,
        /// Upload the local ones to the remote database.
        /// </summary>
        public SyncOperationStatistics Synchronize()
        {
            var local = LocalProvider as Data.SqlServer.SqlSyncProvider;
            var remote = RemoteProvider as Data.SqlServer.SqlSyncProvider;
            if (local == null || remote == null)
            {
                throw new InvalidOperationException("Both providers must be SqlSyncProvider.");
            }
            var stats = new SyncOperationStatistics { SyncStartTime = DateTime.Now };
            if (Direction == SyncDirectionOrder.Upload)
            {
                stats.UploadChangesApplied = Data.SqlServer.ScopeCopier.Copy(local, remote);
            }
            else
            {
                stats.DownloadChangesApplied = Data.SqlServer.ScopeCopier.Copy(remote, local);
            }
            return stats;
        }
    }
}
