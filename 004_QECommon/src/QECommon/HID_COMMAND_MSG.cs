using System.Runtime.InteropServices;

namespace QECommon
{
    /// <summary>
    /// A HID command report in unmanaged memory: the command id, the rest of the report length zero.
    /// </summary>
    public struct HID_COMMAND_MSG
    {
        public IntPtr Msg;
        private readonly int m_Length;

        public HID_COMMAND_MSG(byte commandID, int hidLength)
        {
            m_Length = Math.Max(hidLength, 1);
            Msg = Marshal.AllocHGlobal(m_Length);
            unsafe { new Span<byte>((void*)Msg, m_Length).Clear(); }
            Marshal.WriteByte(Msg, commandID);
        }

        public readonly uint GetLength()
        {
            return (uint)m_Length;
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
