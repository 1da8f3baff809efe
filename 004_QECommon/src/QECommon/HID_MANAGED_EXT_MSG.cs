using System.Runtime.InteropServices;

namespace QECommon
{
    /// <summary>
    /// A HID get report in unmanaged memory that names what it asks for: the message id, the key, then room
    /// for the value (up to the report length); Get reads the value that the device wrote after the key.
    /// </summary>
    public struct HID_MANAGED_EXT_MSG<_Key, _Value> where _Key : unmanaged where _Value : unmanaged
    {
        public IntPtr Msg;
        private readonly int m_Length;

        public unsafe HID_MANAGED_EXT_MSG(byte msgID, in _Key key, int hidLength = 0)
        {
            m_Length = Math.Max(hidLength, 1 + sizeof(_Key) + sizeof(_Value));
            Msg = Marshal.AllocHGlobal(m_Length);
            new Span<byte>((void*)Msg, m_Length).Clear();
            Marshal.WriteByte(Msg, msgID);
            *(_Key*)(Msg + 1) = key;
        }

        public readonly uint GetLength()
        {
            return (uint)m_Length;
        }

        public readonly unsafe _Value Get()
        {
            return *(_Value*)(Msg + 1 + sizeof(_Key));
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
