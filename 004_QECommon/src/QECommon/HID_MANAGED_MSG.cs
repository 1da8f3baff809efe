using System.Runtime.InteropServices;

namespace QECommon
{
    /// <summary>
    /// A HID report in unmanaged memory: the message id, then the marshalled value, padded to the report
    /// length when one is given. Release frees the memory.
    /// </summary>
    public struct HID_MANAGED_MSG<_ValueType> where _ValueType : struct
    {
        public IntPtr Msg;
        private readonly int m_Length;

        public HID_MANAGED_MSG(byte msgID, in _ValueType value, int hidLength = 0)
        {
            int valueLength = HIDMarshal.GetLength(value);
            m_Length = 1 + Math.Max(hidLength, valueLength);
            Msg = Marshal.AllocHGlobal(m_Length);
            unsafe { new Span<byte>((void*)Msg, m_Length).Clear(); }
            Marshal.WriteByte(Msg, msgID);
            HIDMarshal.Write(Msg + 1, value);
        }

        public readonly uint GetLength()
        {
            return (uint)m_Length;
        }

        public readonly _ValueType Get()
        {
            return HIDMarshal.Read<_ValueType>(Msg + 1, m_Length - 1);
        }

        public void Release()
        {
            if (Msg != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Msg);
                Msg = IntPtr.Zero;
            }
        }
    }
}
