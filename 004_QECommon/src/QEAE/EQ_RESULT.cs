using System.Runtime.InteropServices;

namespace QEAE
{
    /// <summary>
    /// A result of the earbud SDK: the message (AirohaMessageID), its status (AirohaStatusCode) and
    /// extras that depend on the message; Extra3 is text.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct EQ_RESULT
    {
        public int HandleID;
        public int MsgID;
        public int StatusCode;
        public int Extra1;
        public int Extra2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] Extra3;
    }
}
