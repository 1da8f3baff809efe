using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// The pair of audio devices a calibration uses: the capture device and the playback device.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct CALIBRATION_DEVICE_INFO : ICustomMarshalType<CALIBRATION_DEVICE_INFO>
    {
        [JsonInclude] public string CaptureDevicePath;
        [JsonInclude] public string RenderDevicePath;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly CALIBRATION_DEVICE_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<CALIBRATION_DEVICE_INFO>(ref p);
    }
}
