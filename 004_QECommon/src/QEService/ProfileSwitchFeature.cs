/*
 * Declares a profile-switch interface whose TrySwitchPresetAsync returns a bool, and a struct
 * holding started and finished SetResp callbacks plus a failure callback.
 */
namespace QEService
{
    public interface IProfileSwitcher
    {
        public bool TrySwitchPresetAsync(in PROFILE_SWITCH_INFO info);
    }

    public struct ProfileSwitchCallbacks
    {
        public QECommon.SetResp<PROFILE_SWITCH_STATUS> OnProfileSwitchStarted;
        public QECommon.SetResp<PROFILE_SWITCH_STATUS> OnProfileSwitchFinished;
        public OnProfileSwitchFail OnProfileSwitchFailed;
    }
}
