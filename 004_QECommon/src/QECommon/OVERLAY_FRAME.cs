/*
 * Overlay frame record, a name plus X, Y, Width and Height ints, packed sequentially on 1-byte
 * boundaries; length, write and read delegate to FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OVERLAY_FRAME : ICustomMarshalType<OVERLAY_FRAME>
    {
        [JsonInclude] public string Name;
        [JsonInclude] public int X;
        [JsonInclude] public int Y;
        [JsonInclude] public int Width;
        [JsonInclude] public int Height;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// Builds a new OVERLAY_FRAME from the data at p instead of filling this readonly instance.
        /// </summary>
        public readonly OVERLAY_FRAME UnmarshalValue(ref nint p) => FieldMarshaler.Read<OVERLAY_FRAME>(ref p);
    }
}
