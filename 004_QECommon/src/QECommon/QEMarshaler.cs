/*
 * Converts strings between managed and unmanaged memory in two formats. WStringMarshaler is a
 * custom marshaler for null-terminated UTF-32 strings, using 4-byte code units, in HGlobal memory.
 * MarshalString writes and reads UTF-16 strings prefixed by a 32-bit byte count, with no
 * terminator, and reports how many bytes each step used so callers can walk a packed buffer.
 */
using System.Runtime.InteropServices;
using System.Text;
using QEDebug;

namespace QECommon
{
    public class WStringMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// The cookie is ignored and a new instance is returned on every call.
        /// </summary>
        static public ICustomMarshaler GetInstance(string Cookie)
        {
            return new WStringMarshaler();
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public void CleanUpNativeData(nint pNativeData)
        {
            QE.Verify(pNativeData != IntPtr.Zero);
            Marshal.FreeHGlobal(pNativeData);
        }

        public int GetNativeDataSize()
        {
            return IntPtr.Size;
        }

        public nint MarshalManagedToNative(object managedObj)
        {
            QE.Verify(managedObj is string);

            var data = Encoding.UTF32.GetBytes((string)managedObj);
            // Room for the UTF-32 bytes plus a 4-byte zero terminator. For example, "ab" takes 8 +
            // 4 = 12 bytes; CleanUpNativeData frees the block.
            var native = Marshal.AllocHGlobal(data.Length + sizeof(UInt32));
            
            Marshal.Copy(data, 0, native, data.Length);
            Marshal.WriteInt32(native + data.Length, 0);

            return native;
        }

        public object MarshalNativeToManaged(nint nativeData)
        {
            return MarshalAsWString(nativeData);
        }

        private static int GetStreamLength(nint ptr)
        {
            int len = 0;
            // Counts 4-byte units up to the first zero unit, so the input must be zero-terminated.
            while (Marshal.ReadInt32(ptr) != 0)
            {
                len++;
                ptr += 4;
            }
            return len;
        }

        public static string MarshalAsWString(nint ptr)
        {
            QE.Verify(ptr != IntPtr.Zero);

            // Converts units to bytes. For example, 3 characters give 12 bytes, which excludes the
            // terminator.
            var len = GetStreamLength(ptr) * 4;
            byte[] data = new byte[len];
            Marshal.Copy(ptr, data, 0, len);
            return Encoding.UTF32.GetString(data);
        }
    }

    static class MarshalString
    {
        private const int STRING_HEAD_LEN = 4;

        /// <summary>
        /// Predicts the MarshalStringToPtr size, since Encoding.Unicode uses 2 bytes per char. For
        /// example, "hi" gives 4 + 4 = 8.
        /// </summary>
        public static int Len(string s)
        {
            if (s == null)
            {
                return STRING_HEAD_LEN;
            }
            else
            {
                return STRING_HEAD_LEN + s.Length * 2;
            }
        }

        public static int MarshalStringToPtr(nint p, string str)
        {
            if (str != null)
            {
                var bytes = System.Text.Encoding.Unicode.GetBytes(str);
                var length = bytes.Length;
                Marshal.WriteInt32(p, length);
                Marshal.Copy(bytes, 0, p + STRING_HEAD_LEN, bytes.Length);
                return length + STRING_HEAD_LEN;
            }
            else
            {
                // Null is written as a zero length, so it reads back as String.Empty, the same as
                // "".
                Marshal.WriteInt32(p, 0);
                return STRING_HEAD_LEN;
            }
        }

        public static int MarshalStringFromPtr(nint p, out string str)
        {
            QE.Verify(p != IntPtr.Zero);
            
            var length = Marshal.ReadInt32(p);
            if (length == 0)
            {
                str = String.Empty;
            }
            else
            {
                var bytes = new byte[length];
                Marshal.Copy(p + STRING_HEAD_LEN, bytes, 0, length);
                str = System.Text.Encoding.Unicode.GetString(bytes);
            }

            // Returns the bytes consumed, prefix included, so the caller can advance to the next
            // field.
            return length + STRING_HEAD_LEN;
        }
    }
}
