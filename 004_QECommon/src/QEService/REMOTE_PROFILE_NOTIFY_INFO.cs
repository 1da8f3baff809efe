/*
 * Bundles what a remote-profile notification carries: the merge type, a custom ID, the remote
 * profile info, its ETag and a callback for when the merge finishes.
 */
using System;
using QECommon;

namespace QEService;

public struct REMOTE_PROFILE_NOTIFY_INFO
{
    public SyncProfileMergeType Type;
    public string CustomID;

    public REMOTE_PROFILE_NOTIFY_INFO(
        RemoteProfileInfo pRemoteProfileInfo,
        Action<PROFILE_MERGE_FINISHED_INFO> pOnMergeFinishedCallBack,
        SyncProfileMergeType type,
        string pCustomID)
    {
        // The ETag is not a constructor parameter. It starts as an empty string and can only be
        // set afterwards through its setter.
        RemoteProfileEtag = "";
        RemoteProfileInfo = pRemoteProfileInfo;
        OnMergeFinishedCallBack = pOnMergeFinishedCallBack;
        Type = type;
        // A null custom ID is stored as an empty string, so CustomID is non-null when built
        // through this constructor.
        CustomID = pCustomID ?? "";
    }

    public string RemoteProfileEtag { get; set; }

    public RemoteProfileInfo RemoteProfileInfo { get; set; }

    public Action<PROFILE_MERGE_FINISHED_INFO> OnMergeFinishedCallBack { get; set; }
}
