using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HX_CALIBRATION_FILE : ICustomMarshalType<HX_CALIBRATION_FILE>
    {
        [JsonInclude] public string fileName;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly HX_CALIBRATION_FILE UnmarshalValue(ref nint p) => FieldMarshaler.Read<HX_CALIBRATION_FILE>(ref p);
    }
}
