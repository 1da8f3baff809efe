using System.Runtime.InteropServices;

namespace QECommon
{
    public static class StructSpanExtensions
    {
        /// <summary>
        /// The bytes of a plain value, as a view over the value itself.
        /// </summary>
        public static Span<byte> StructToSpanByte<_ValueType>(ref this _ValueType value) where _ValueType : unmanaged
        {
            return MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1));
        }
    }
}
