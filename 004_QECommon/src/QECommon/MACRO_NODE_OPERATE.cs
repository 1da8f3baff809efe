/*
 * Describes one change to the macro tree: the operation type, the node, the parent and relative
 * node IDs, and a drop position. It travels as JSON or through FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct MACRO_NODE_OPERATE : ICustomMarshalType<MACRO_NODE_OPERATE>
    {
        [JsonInclude] public MacroNodeOperateType Type;
        /// <summary>
        /// Held by value, but its ChildList reference is shared with the node it was copied from.
        /// </summary>
        [JsonInclude] public MACRO_TREE_NODE Node;
        [JsonInclude] public string ParentId;
        [JsonInclude] public string RelativeNodeId;
        [JsonInclude] public MacroNodeDropPosition DropPosition;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly MACRO_NODE_OPERATE UnmarshalValue(ref nint p) => FieldMarshaler.Read<MACRO_NODE_OPERATE>(ref p);
    }
}
