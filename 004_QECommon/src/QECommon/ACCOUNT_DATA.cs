using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// The account that a check or a password reset is asked for.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct ACCOUNT_DATA : ICustomMarshalType<ACCOUNT_DATA>
    {
        [JsonInclude] public string Account;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly ACCOUNT_DATA UnmarshalValue(ref nint p) => FieldMarshaler.Read<ACCOUNT_DATA>(ref p);
    }
}
