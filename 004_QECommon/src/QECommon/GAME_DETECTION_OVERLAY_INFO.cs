/*
 * Holds overlay details for a detected game and its profile. Length, writing and reading are
 * delegated to FieldMarshaler, which moves the pointer forward through ref. JsonInclude lets
 * System.Text.Json serialize these public fields, which it skips by default.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct GAME_DETECTION_OVERLAY_INFO : ICustomMarshalType<GAME_DETECTION_OVERLAY_INFO>
    {
        [JsonInclude] public string GameName;
        [JsonInclude] public string ProfileName;
        [JsonInclude] public string ProfileId;
        [JsonInclude] public uint ProfileIconColor;
        [JsonInclude] public string ProfileIconPath;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// The instance is not used here; a new value is read from p, and p is advanced.
        /// </summary>
        public readonly GAME_DETECTION_OVERLAY_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<GAME_DETECTION_OVERLAY_INFO>(ref p);
    }
}
