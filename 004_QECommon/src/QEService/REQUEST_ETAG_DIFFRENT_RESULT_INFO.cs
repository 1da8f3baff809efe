/*
 * Holds the outcome of an ETag comparison: whether the compared values differed, and a last sync
 * time stored as a long.
 */
namespace QEService
{
    public struct REQUEST_ETAG_DIFFRENT_RESULT_INFO
    {
        public REQUEST_ETAG_DIFFRENT_RESULT_INFO(bool bDiffrent, long lastSyncTime)
        {
            IsDiffrent = bDiffrent;
            LastSyncTime = lastSyncTime;
        }
        public bool IsDiffrent { get; set; }
        public long LastSyncTime { get; set; }
    }

}
