/*
 * Holds a profile preset with a Name and a Color. FieldMarshaler computes its size, writes it and
 * reads it, and JsonInclude makes both fields part of JSON.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct USER_PROFILE_CREATION_PRESET : ICustomMarshalType<USER_PROFILE_CREATION_PRESET>
    {
        [JsonInclude] public string Name;
        [JsonInclude] public uint Color;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly USER_PROFILE_CREATION_PRESET UnmarshalValue(ref nint p) => FieldMarshaler.Read<USER_PROFILE_CREATION_PRESET>(ref p);
    }
}
