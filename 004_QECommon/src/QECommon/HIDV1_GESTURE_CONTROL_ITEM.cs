/*
 * One gesture control and its action byte, packed without padding; HIDV1_GESTURE_CONTROL_DATA
 * holds up to eight of these.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV1_GESTURE_CONTROL_ITEM
    {
        [JsonInclude] public HIDV1GestureControlType eConrol;
        [JsonInclude] public byte action;
    }
}
