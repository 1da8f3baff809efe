/*
 * Wraps one ProfileSyncState value in a packed struct set through the constructor; unlike
 * POLAR_PATTERN, it has no Valid check.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct PROFILE_SYNC_STATE
    {
        [JsonInclude] public ProfileSyncState eValue;

        public PROFILE_SYNC_STATE(ProfileSyncState value)
        {
            eValue = value;
        }
    }
}
