using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// An on/off state of a HID V3 device; Info 0x7F leaves the device value as it is.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV3_STATE
    {
        [JsonInclude] public byte Info;

        public HIDV3_STATE(bool on)
        {
            Info = on ? (byte)1 : (byte)0;
        }

        public bool On { readonly get => Info == 1; set => Info = value ? (byte)1 : (byte)0; }
    }
}
