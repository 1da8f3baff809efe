/*
 * A path with its AddGameResp result, laid out packed with Unicode strings; length, writing and
 * reading each go through FieldMarshaler over this struct's fields.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct ADD_GAME_RESP : ICustomMarshalType<ADD_GAME_RESP>
    {
        [JsonInclude] public string Path;
        [JsonInclude] public AddGameResp Resp;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly ADD_GAME_RESP UnmarshalValue(ref nint p) => FieldMarshaler.Read<ADD_GAME_RESP>(ref p);
    }
}
