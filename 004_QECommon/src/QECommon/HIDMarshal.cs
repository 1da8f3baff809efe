using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QECommon
{
    /// <summary>
    /// Writes and reads a value of a HID report: custom marshalled types write their own
    /// bytes, plain values are copied as they lie in memory, other structures go through the marshaller.
    /// </summary>
    internal static class HIDMarshal
    {
        public static int GetLength<_ValueType>(in _ValueType value) where _ValueType : struct
        {
            if (value is ICustomMarshalTypeHID<_ValueType> custom)
                return custom.GetHidDataLength();
            if (value is ICustomMarshalTypeEx<_ValueType> ex)
                return ex.GetLength();
            return RuntimeHelpers.IsReferenceOrContainsReferences<_ValueType>()
                ? Marshal.SizeOf<_ValueType>() : Unsafe.SizeOf<_ValueType>();
        }

        public static unsafe void Write<_ValueType>(IntPtr p, in _ValueType value) where _ValueType : struct
        {
            if (value is ICustomMarshalTypeHID<_ValueType> custom)
                custom.MarshalHidValue(ref p);
            else if (value is ICustomMarshalTypeEx<_ValueType> ex)
                ex.MarshalValue(ref p);
            else if (RuntimeHelpers.IsReferenceOrContainsReferences<_ValueType>())
                Marshal.StructureToPtr(value, p, false);
            else
                Unsafe.WriteUnaligned((void*)p, value);
        }

        public static unsafe _ValueType Read<_ValueType>(IntPtr p, int length) where _ValueType : struct
        {
            if (default(_ValueType) is ICustomMarshalTypeEx<_ValueType> custom)
                return custom.UnmarshalValue(ref p, length);
            if (RuntimeHelpers.IsReferenceOrContainsReferences<_ValueType>())
                return Marshal.PtrToStructure<_ValueType>(p);

            if (length >= Unsafe.SizeOf<_ValueType>())
                return Unsafe.ReadUnaligned<_ValueType>((void*)p);

            // a shorter value: the missing bytes stay zero
            _ValueType value = default;
            Buffer.MemoryCopy((void*)p, Unsafe.AsPointer(ref value), Unsafe.SizeOf<_ValueType>(), Math.Max(length, 0));
            return value;
        }

        /// <summary>
        /// Sends one HID V3 feature report: header with the command id, then the payload that fill writes.
        /// </summary>
        public static bool Send(HIDV3Device device, ushort commandID, ushort identifier, int payloadLength, Action<IntPtr> fill)
        {
            QEDebug.QE.Verify(payloadLength >= 0 && payloadLength < ushort.MaxValue);
            int length = HIDV3Device.HID_V3_HEADER_LENGTH + payloadLength;
            IntPtr msg = Marshal.AllocHGlobal(length);
            try
            {
                IntPtr payload = HIDV3Device.HID_V3_HEADER.FormatHeader(msg, commandID, (ushort)payloadLength,
                    identifier: identifier);
                fill?.Invoke(payload);
                return device.SendFeatureReport((uint)length, msg);
            }
            finally
            {
                Marshal.FreeHGlobal(msg);
            }
        }
    }
}
