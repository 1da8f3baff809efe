/*
 * Defines an audio direction enum and a packed interop struct pairing that direction with an MI
 * byte and an Effect value.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.JavaScript;


using QECommon;

namespace QEService.Platform.Windows
{
    public enum AudioType : byte {
        UNKNOWN = 0,
        RENDER = 1,
        CAPTURE = 2
    }

    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode, Pack=1)]
    internal struct USB_DEVICE_EFFECT
    {
        public AudioType AudioType;
        public byte MI;
        public Effect Effect;
    }

}
