/*
 * Pairs a macro operation type with the MACRO_ITEM it applies to, for transport as JSON or through
 * FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct MACRO_ITEM_OPERATE : ICustomMarshalType<MACRO_ITEM_OPERATE>
    {
        [JsonInclude] public MacroOperateType Type;
        [JsonInclude] public MACRO_ITEM Item;

        /// <summary>
        /// The item is copied by value, but its ActionList reference stays shared with the caller's
        /// item; pass item.Clone() for an independent list.
        /// </summary>
        public MACRO_ITEM_OPERATE(MacroOperateType type, in MACRO_ITEM item)
        {
            Type = type;
            Item = item;
        }

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly MACRO_ITEM_OPERATE UnmarshalValue(ref nint p) => FieldMarshaler.Read<MACRO_ITEM_OPERATE>(ref p);
    }
}
