/*
 * Holds one DongleState; the static ToUIDongleState maps an HIDV3DongleState to it by numeric
 * value, going through a byte.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct DONGLE_STATE
    {
        [JsonInclude] public DongleState eValue;

        public static DongleState ToUIDongleState(HIDV3DongleState state)
        {
            return (DongleState)(byte)state;
        }
    }
}
