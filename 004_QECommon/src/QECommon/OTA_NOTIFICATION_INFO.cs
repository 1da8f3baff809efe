using System.Runtime.InteropServices;

namespace QECommon
{
    /// <summary>
    /// The headset's OTA notification: the offset and length of the data that it asks for next, the
    /// percentage reached (hundredths of a percent) and the state (HIDV3Status, or erasing).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OTA_NOTIFICATION_INFO
    {
        public const byte STATUS_ERASING = 0x03;

        public uint AbsoluteOffset;
        public uint DataLength;
        public ushort Percentage;
        public byte StatusCode;

        public readonly bool IsErasingState() => StatusCode == STATUS_ERASING;

        public readonly bool IsSuccessState() => StatusCode == (byte)HIDV3Status.SUCCESS;
    }
}
