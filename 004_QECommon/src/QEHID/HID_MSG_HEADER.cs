using System.Runtime.InteropServices;

namespace QEHID
{
    /// <summary>
    /// First byte of every HID report: the report (message) id. Protocol headers start with it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HID_MSG_HEADER
    {
        public byte MsgID;
    }
}
