/*
 * A one-byte connection flag from a HID V3 device, packed.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV3_CONNECTION_STATUS
    {
        [JsonInclude] public byte Info;

        /// <summary>
        /// Only exactly 1 counts as connected, so 0, 2 or 0xFF all read as disconnected.
        /// </summary>
        public readonly bool IsConnected()
        {
            return Info == 1;
        }
    }
}
