/*
 * Declares a profile-merge result and the callback set for profile sync. The callbacks cover
 * remote-change notices, cancellation and completion, a query for whether sync modified anything,
 * and a getter and setter for the local profile's last time as a long.
 */
using QECommon;
using System;

namespace QEService
{
    public struct PROFILE_MERGE_FINISHED_INFO
    {
        public SyncProfileMergeType Type;
        public RemoteProfileInfo RemoteProfileInfo;
        public bool IsExceedLimited;
        public bool IsCreateDefaultProfile;
    }

    public struct PROFILE_SYNC_MANAGER_CALLBACK
    {
        public SyncProfileMergeType Type;
        public Action<REMOTE_PROFILE_NOTIFY_INFO> RemoteProfileChangedNotify;
        public Action CancelProfileSync;
        public Action<PROFILE_MERGE_FINISHED_INFO> ProfileSyncFinished;
        public Func<bool> IsProfileSyncModify;
        public Func<long> GetLoaclProfileLastTime;
        public Action<long> SetLoaclProfileLastTime;
    }
}
