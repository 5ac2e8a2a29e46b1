// Stand-in for Microsoft Sync Framework 2.1 (not served here): the orchestration types that
// SqlSync calls, in their own namespace.
using System;

namespace Microsoft.Synchronization
{
    public enum SyncDirectionOrder
    {
        Upload,
        Download,
        UploadAndDownload,
        DownloadAndUpload
    }

    public abstract class SyncProvider
    {
    }

    public class SyncOperationStatistics
    {
        public DateTime SyncStartTime { get; internal set; }
        public DateTime SyncEndTime { get; internal set; }
        public int UploadChangesApplied { get; internal set; }
        public int UploadChangesFailed { get; internal set; }
        public int UploadChangesTotal { get; internal set; }
        public int DownloadChangesApplied { get; internal set; }
        public int DownloadChangesFailed { get; internal set; }
        public int DownloadChangesTotal { get; internal set; }
    }

    public class SyncOrchestrator
    {
        public SyncProvider LocalProvider { get; set; }
        public SyncProvider RemoteProvider { get; set; }
        public SyncDirectionOrder Direction { get; set; }

        /// <summary>
        /// Runs one session between the two providers in the given direction.
        /// </summary>
        public SyncOperationStatistics Synchronize()
        {
            // The copy of a scope's rows between two databases comes with the SQL Server stand-in.
            throw new NotImplementedException("Sync Framework stand-in: Synchronize is not written yet.");
        }
    }
}
