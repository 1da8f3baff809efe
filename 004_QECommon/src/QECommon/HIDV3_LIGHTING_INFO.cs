using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// The lighting of one LED group of a HID V3 device, the first form of HIDV3_LIGHTING_INFO_V2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV3_LIGHTING_INFO : ICustomMarshalType<HIDV3_LIGHTING_INFO>
    {
        [JsonInclude] public HIDV3LEDGroup Group;
        [JsonInclude] public HIDV3LEDEffect Effect;
        [JsonInclude] public byte R;
        [JsonInclude] public byte G;
        [JsonInclude] public byte B;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly HIDV3_LIGHTING_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<HIDV3_LIGHTING_INFO>(ref p);
    }
}
