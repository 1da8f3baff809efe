/*
 * Compares unmanaged values byte for byte, and turns raw memory, marshaled structs and
 * zero-terminated byte arrays into text for logging.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace QECommon
{
    /// <summary>
    /// Compares unmanaged values by their bytes.
    /// </summary>
    public static class StructConvert
    {
        /// <summary>
        /// Views each value as a one-element span and compares the raw bytes, so padding bytes
        /// count and floats compare by bit pattern: 0.0 and -0.0 differ.
        /// </summary>
        public static bool Equals<T>(in T left, in T right) where T : unmanaged
        {
            return MemoryMarshal.AsBytes(new ReadOnlySpan<T>(in left)).SequenceEqual(MemoryMarshal.AsBytes(new ReadOnlySpan<T>(in right)));
        }
    }

    /// <summary>
    /// Text forms of raw messages for the log.
    /// </summary>
    public static class StringConvert
    {
        public static string IntptrToHexString(IntPtr data, int length)
        {
            // A zero pointer or a length of zero or less gives an empty string before any copy is
            // made.
            if (data == IntPtr.Zero || length <= 0)
            {
                return string.Empty;
            }
            var bytes = new byte[length];
            Marshal.Copy(data, bytes, 0, length);
            // Output is uppercase with two characters per byte, so the bytes 0x01 0xAB become
            // "01AB".
            return Convert.ToHexString(bytes);
        }

        public static string StructToHexString<T>(in T value) where T : struct
        {
            // This is the marshaled size, which can differ from the managed size, and it sets how
            // many bytes are printed.
            int length = Marshal.SizeOf<T>();
            IntPtr buffer = Marshal.AllocHGlobal(length);
            Marshal.StructureToPtr(value, buffer, false);
            string text = IntptrToHexString(buffer, length);
            Marshal.FreeHGlobal(buffer);
            return text;
        }

        public static string ByteArrayToUTF8String(byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            // Text stops at the first zero byte, or runs the whole array if there is none, so
            // {0x41, 0x42, 0, 0x43} gives "AB".
            int length = Array.IndexOf(data, (byte)0);
            return Encoding.UTF8.GetString(data, 0, length < 0 ? data.Length : length);
        }
    }
}
