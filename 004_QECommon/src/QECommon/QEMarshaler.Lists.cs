/*
 * Copies arrays into and out of unmanaged memory in one layout: a 4-byte element count, then the
 * elements packed back to back. The list helpers handle string arrays, blittable struct arrays and
 * arrays of self-marshaling types. Each pairs a Len method, used to size the buffer, with a write
 * and a read method that return the bytes consumed, so a caller can advance to the next field. A
 * null array is written as count zero and read back as an empty array. A reflection helper reads a
 * field's MarshalAs SizeConst, and a custom marshaler writes the same count-then-items layout into
 * memory it allocates itself.
 */
#define QE_DEBUG_L1

using System;
using System.Reflection;
using System.Runtime.InteropServices;
using QEDebug;

namespace QECommon {
    internal static class MarshalStringList {
        private const int LIST_HEAD_LEN = 4;

        /// <summary>
        /// Sums the 4-byte head and each string's MarshalString.Len, so a null or empty array needs
        /// 4 bytes.
        /// </summary>
        public static int Len(string[] s) {
            int len = LIST_HEAD_LEN;
            if (s != null) {
                foreach (string str in s) {
                    len += MarshalString.Len(str);
                }
            }
            return len;
        }

        /// <summary>
        /// The caller must supply at least Len(strList) bytes at p; each string is written at the
        /// running offset, which grows by the size that string reports.
        /// </summary>
        public static int MarshalStringListToPtr(nint p, string[] strList) {
            QE.Verify(p != IntPtr.Zero);
            int count = strList != null ? strList.Length : 0;
            Marshal.WriteInt32(p, count);
            int offset = LIST_HEAD_LEN;
            if (strList != null) {
                foreach (string str in strList) {
                    offset += MarshalString.MarshalStringToPtr(p + offset, str);
                }
            }
            return offset;
        }

        /// <summary>
        /// Reads the strings back in order at the running offset, so the returned byte count equals
        /// Len of the decoded array.
        /// </summary>
        public static int MarshalStringListFromPtr(nint p, out string[] strList) {
            QE.Verify(p != IntPtr.Zero);
            int count = Marshal.ReadInt32(p);
            if (count == 0) {
                strList = Array.Empty<string>();
                return LIST_HEAD_LEN;
            }
            strList = new string[count];
            int offset = LIST_HEAD_LEN;
            for (int i = 0; i < count; i++) {
                offset += MarshalString.MarshalStringFromPtr(p + offset, out strList[i]);
            }
            return offset;
        }
    }

    internal static class MarshalUnmanagedList<T> where T : unmanaged {
        private const int LIST_HEAD_LEN = 4;

        public static int Len(T[] list) {
            // Elements have a fixed stride, so the size is known without visiting them; three
            // 8-byte structs give 4 + 3 * 8 = 28.
            return LIST_HEAD_LEN + (list != null ? list.Length : 0) * Marshal.SizeOf<T>();
        }

        public static int MarshalValue(nint p, T[] list) {
            QE.Verify(p != IntPtr.Zero);
            int count = list != null ? list.Length : 0;
            Marshal.WriteInt32(p, count);
            if (list != null) {
                int itemSize = Marshal.SizeOf<T>();
                for (int i = 0; i < count; i++) {
                    // fDeleteOld is false because the target is raw buffer memory with no earlier
                    // structure to release.
                    Marshal.StructureToPtr(list[i], p + LIST_HEAD_LEN + i * itemSize, false);
                }
            }
            // Returns the same value Len gives for this array.
            return LIST_HEAD_LEN + count * Marshal.SizeOf<T>();
        }

        public static int UnmarshalValue(nint p, out T[] list) {
            QE.Verify(p != IntPtr.Zero);
            int count = Marshal.ReadInt32(p);
            if (count == 0) {
                list = Array.Empty<T>();
                return LIST_HEAD_LEN;
            }
            list = new T[count];
            int itemSize = Marshal.SizeOf<T>();
            for (int i = 0; i < count; i++) {
                list[i] = Marshal.PtrToStructure<T>(p + LIST_HEAD_LEN + i * itemSize);
            }
            return LIST_HEAD_LEN + count * itemSize;
        }
    }

    /// <summary>
    /// Covers element types whose encoded size can vary; each item writes or reads itself and moves
    /// a shared cursor past its own bytes.
    /// </summary>
    internal static class CustomMarshalList<T> where T : ICustomMarshalType<T>, IEquatable<T> {
        private const int LIST_HEAD_LEN = 4;

        public static int Len(T[] list) {
            int len = LIST_HEAD_LEN;
            if (list != null) {
                foreach (T item in list) {
                    len += item.GetLength();
                }
            }
            return len;
        }

        public static int MarshalValue(nint p, T[] list) {
            QE.Verify(p != IntPtr.Zero);
            int count = list != null ? list.Length : 0;
            nint cursor = p + LIST_HEAD_LEN;
            Marshal.WriteInt32(p, count);
            if (list != null) {
                foreach (T item in list) {
                    QE.Verify(item != null);
                    item.MarshalValue(ref cursor);
                }
            }
            // Bytes written are measured as the cursor's distance from p, which includes the
            // 4-byte head.
            return (int)(cursor - p);
        }

        public static int UnmarshalValue(nint p, out T[] list) {
            QE.Verify(p != IntPtr.Zero);
            int count = Marshal.ReadInt32(p);
            if (count == 0) {
                list = Array.Empty<T>();
                return LIST_HEAD_LEN;
            }
            nint cursor = p + LIST_HEAD_LEN;
            list = new T[count];
            for (int i = 0; i < count; i++) {
                // The default element stored in the new slot is the receiver; the call returns the
                // decoded value and moves the cursor forward.
                list[i] = list[i].UnmarshalValue(ref cursor);
            }
            return (int)(cursor - p);
        }

        /// <summary>
        /// Null matches only null; otherwise the lengths and each element pair must match in order.
        /// </summary>
        public static bool Equals(T[] list1, T[] list2) {
            if (list1 == null || list2 == null) {
                return list1 == null && list2 == null;
            }
            if (list1.Length != list2.Length) {
                return false;
            }
            for (int i = 0; i < list1.Length; i++) {
                if (!list1[i].Equals(list2[i])) {
                    return false;
                }
            }
            return true;
        }

        public static int GetHashCode(T[] list) {
            HashCode hash = default(HashCode);
            // A null array hashes the same as an empty one.
            foreach (T item in list ?? Array.Empty<T>()) {
                hash.Add(item);
            }
            return hash.ToHashCode();
        }
    }

    internal static class MarshalerUtility {
        /// <summary>
        /// Searches only non-public instance fields. If no field of that name carries MarshalAs,
        /// false is passed to QE.Verify and -1 is returned.
        /// </summary>
        public static int GetInstanceFieldLen(object obj, string fieldName) {
            foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)) {
                if (field.Name == fieldName && field.IsDefined(typeof(MarshalAsAttribute), false)) {
                    return ((MarshalAsAttribute)field.GetCustomAttributes(typeof(MarshalAsAttribute), false)[0]).SizeConst;
                }
            }
            QE.Verify(false);
            return -1;
        }
    }

    public class StructArrayMarshaler<T> : ICustomMarshaler where T : unmanaged {
        public static ICustomMarshaler GetInstance(string cookie) {
            return new StructArrayMarshaler<T>();
        }

        public void CleanUpManagedData(object managedObj) {
        }

        /// <summary>
        /// Frees the buffer that MarshalManagedToNative got from AllocHGlobal.
        /// </summary>
        public void CleanUpNativeData(nint pNativeData) {
            QE.Verify(pNativeData != IntPtr.Zero);
            Marshal.FreeHGlobal(pNativeData);
        }

        public int GetNativeDataSize() {
            // Native data is passed as a pointer.
            return IntPtr.Size;
        }

        public nint MarshalManagedToNative(object managedObj) {
            QE.Verify(managedObj is T[]);
            T[] array = (T[])managedObj;
            // Two 12-byte structs need 4 + 2 * 12 = 28 bytes.
            int size = Marshal.SizeOf<int>() + array.Length * Marshal.SizeOf<T>();
            nint ptr = Marshal.AllocHGlobal(size);
            Marshal.WriteInt32(ptr, array.Length);
            ptr += Marshal.SizeOf<int>();
            foreach (T item in array) {
                Marshal.StructureToPtr(item, ptr, false);
                ptr += Marshal.SizeOf<T>();
            }
            // The write loop moved ptr forward by exactly size, so subtracting size gives back the
            // start of the allocation.
            return ptr - size;
        }

        public object MarshalNativeToManaged(nint pNativeData) {
            QE.Verify(pNativeData != 0);
            // Reads the layout MarshalManagedToNative writes: a count, then elements at the size
            // of T.
            int count = Marshal.ReadInt32(pNativeData);
            pNativeData += Marshal.SizeOf<int>();
            T[] array = new T[count];
            for (int i = 0; i < count; i++) {
                array[i] = Marshal.PtrToStructure<T>(pNativeData);
                pNativeData += Marshal.SizeOf<T>();
            }
            return array;
        }
    }
}
