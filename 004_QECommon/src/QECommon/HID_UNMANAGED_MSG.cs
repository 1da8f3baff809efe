using System.Runtime.InteropServices;

namespace QECommon
{
    /// <summary>
    /// A HID report of fixed length: the message header followed by the value, as it lies in memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HID_UNMANAGED_MSG<_ValueType> where _ValueType : unmanaged
    {
        public QEHID.HID_MSG_HEADER Header;
        public _ValueType Value;

        public HID_UNMANAGED_MSG(byte msgID, in _ValueType value)
        {
            Header.MsgID = msgID;
            Value = value;
        }
    }
}
