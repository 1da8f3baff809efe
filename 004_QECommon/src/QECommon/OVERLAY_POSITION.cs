/*
 * Wraps one OverlayPosition value; IsValid accepts only values equal to a named member of that
 * enum, so an arbitrary cast integer fails.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OVERLAY_POSITION
    {
        [JsonInclude] public OverlayPosition Position;

        public readonly bool IsValid()
        {
            return Enum.IsDefined(Position);
        }
    }
}
