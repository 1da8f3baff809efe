using System.Runtime.InteropServices;

namespace QECommon
{
    /// <summary>
    /// The result of a HID V3 operation such as a calibration or a recenter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HIDV3_OPERATION_STATUS
    {
        [MarshalAs(UnmanagedType.I1)]
        public bool Start;

        public HIDV3Status status;

        public HIDV3_OPERATION_STATUS(bool inStatus, HIDV3Status inValue)
        {
            this.Start = inStatus;
            this.status = inValue;
        }
    }
}
