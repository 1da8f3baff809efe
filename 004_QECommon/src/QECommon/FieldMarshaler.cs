using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;
using QEDebug;

namespace QECommon
{
    /// <summary>
    /// Marshals a data struct field by field, in declaration order, for the IPC messages of the
    /// property families: blittable values as their native layout, strings as MarshalString does,
    /// arrays, lists and maps as a 4-byte count then their items, a nullable value as a presence byte then the value, nested custom types through their own
    /// ICustomMarshalType.
    /// </summary>
    internal static class FieldMarshaler
    {
        private const int COUNT_LEN = 4;

        private static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new();
        private static readonly ConcurrentDictionary<Type, bool> s_Blittable = new();

        public static int Len<T>(in T value) where T : struct
        {
            return FieldsLen(typeof(T), value);
        }

        public static void Write<T>(in T value, ref nint p) where T : struct
        {
            WriteFields(typeof(T), value, ref p);
        }

        public static T Read<T>(ref nint p) where T : struct
        {
            return (T)ReadFields(typeof(T), ref p);
        }

        private static FieldInfo[] Fields(Type type)
        {
            return s_Fields.GetOrAdd(type, t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderBy(f => f.MetadataToken).ToArray());
        }

        private static bool IsBlittable(Type type)
        {
            return s_Blittable.GetOrAdd(type, t =>
                t.IsPrimitive || t.IsEnum
                || (t.IsValueType && !IsCustom(t) && Fields(t).All(f => IsBlittable(f.FieldType))));
        }

        private static bool IsCustom(Type type)
        {
            return typeof(ICustomMarshalType<>).MakeGenericType(type).IsAssignableFrom(type);
        }

        private static int FieldsLen(Type type, object value)
        {
            int len = 0;
            foreach (var field in Fields(type))
            {
                len += ValueLen(field.FieldType, field.GetValue(value));
            }
            return len;
        }

        private static void WriteFields(Type type, object value, ref nint p)
        {
            foreach (var field in Fields(type))
            {
                WriteValue(field.FieldType, field.GetValue(value), ref p);
            }
        }

        private static object ReadFields(Type type, ref nint p)
        {
            object value = Activator.CreateInstance(type);
            foreach (var field in Fields(type))
            {
                field.SetValue(value, ReadValue(field.FieldType, ref p));
            }
            return value;
        }

        private static Type ItemType(Type type)
        {
            return type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
        }

        private static bool IsMap(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>);
        }

        private static bool IsList(Type type)
        {
            return type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>));
        }

        private static int ValueLen(Type type, object value)
        {
            if (type == typeof(string))
            {
                return MarshalString.Len((string)value);
            }
            if (type == typeof(bool))
            {
                return 1;
            }
            if (Nullable.GetUnderlyingType(type) is Type inner)
            {
                return 1 + (value == null ? 0 : ValueLen(inner, value));
            }
            if (IsMap(type))
            {
                int len = COUNT_LEN;
                if (value != null)
                {
                    var args = type.GetGenericArguments();
                    foreach (DictionaryEntry entry in (IDictionary)value)
                    {
                        len += ValueLen(args[0], entry.Key) + ValueLen(args[1], entry.Value);
                    }
                }
                return len;
            }
            if (IsList(type))
            {
                int len = COUNT_LEN;
                if (value != null)
                {
                    foreach (var item in (IEnumerable)value)
                    {
                        len += ValueLen(ItemType(type), item);
                    }
                }
                return len;
            }
            if (type.IsEnum || IsBlittable(type))
            {
                return Marshal.SizeOf(type.IsEnum ? Enum.GetUnderlyingType(type) : type);
            }
            if (IsCustom(type))
            {
                return (int)type.GetMethod("GetLength", Type.EmptyTypes).Invoke(value, null);
            }
            QE.Verify(type.IsValueType);
            return FieldsLen(type, value);
        }

        private static void WriteValue(Type type, object value, ref nint p)
        {
            if (type == typeof(string))
            {
                p += MarshalString.MarshalStringToPtr(p, (string)value);
            }
            else if (type == typeof(bool))
            {
                Marshal.WriteByte(p, (bool)value ? (byte)1 : (byte)0);
                p += 1;
            }
            else if (Nullable.GetUnderlyingType(type) is Type inner)
            {
                WriteValue(typeof(bool), value != null, ref p);
                if (value != null)
                {
                    WriteValue(inner, value, ref p);
                }
            }
            else if (IsMap(type))
            {
                var map = value as IDictionary;
                var args = type.GetGenericArguments();
                Marshal.WriteInt32(p, map?.Count ?? 0);
                p += COUNT_LEN;
                if (map != null)
                {
                    foreach (DictionaryEntry entry in map)
                    {
                        WriteValue(args[0], entry.Key, ref p);
                        WriteValue(args[1], entry.Value, ref p);
                    }
                }
            }
            else if (IsList(type))
            {
                var items = value as IList;
                Marshal.WriteInt32(p, items?.Count ?? 0);
                p += COUNT_LEN;
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        WriteValue(ItemType(type), item, ref p);
                    }
                }
            }
            else if (type.IsEnum || IsBlittable(type))
            {
                var nativeType = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
                Marshal.StructureToPtr(type.IsEnum ? Convert.ChangeType(value, nativeType) : value, p, false);
                p += Marshal.SizeOf(nativeType);
            }
            else if (IsCustom(type))
            {
                object[] args = { p };
                type.GetMethod("MarshalValue", new[] { typeof(nint).MakeByRefType() }).Invoke(value, args);
                p = (nint)args[0];
            }
            else
            {
                WriteFields(type, value, ref p);
            }
        }

        private static object ReadValue(Type type, ref nint p)
        {
            if (type == typeof(string))
            {
                p += MarshalString.MarshalStringFromPtr(p, out string str);
                return str;
            }
            if (type == typeof(bool))
            {
                byte b = Marshal.ReadByte(p);
                p += 1;
                return b != 0;
            }
            if (Nullable.GetUnderlyingType(type) is Type inner)
            {
                return (bool)ReadValue(typeof(bool), ref p) ? ReadValue(inner, ref p) : null;
            }
            if (IsMap(type))
            {
                int count = Marshal.ReadInt32(p);
                p += COUNT_LEN;
                var args = type.GetGenericArguments();
                var map = (IDictionary)Activator.CreateInstance(type);
                for (int i = 0; i < count; i++)
                {
                    object key = ReadValue(args[0], ref p);
                    map[key] = ReadValue(args[1], ref p);
                }
                return map;
            }
            if (IsList(type))
            {
                int count = Marshal.ReadInt32(p);
                p += COUNT_LEN;
                var itemType = ItemType(type);
                IList items = type.IsArray ? Array.CreateInstance(itemType, count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < count; i++)
                {
                    object item = ReadValue(itemType, ref p);
                    if (type.IsArray)
                    {
                        items[i] = item;
                    }
                    else
                    {
                        items.Add(item);
                    }
                }
                return items;
            }
            if (type.IsEnum || IsBlittable(type))
            {
                var nativeType = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
                object value = Marshal.PtrToStructure(p, nativeType);
                p += Marshal.SizeOf(nativeType);
                return type.IsEnum ? Enum.ToObject(type, value) : value;
            }
            if (IsCustom(type))
            {
                object[] args = { p };
                object value = type.GetMethod("UnmarshalValue", new[] { typeof(nint).MakeByRefType() }).Invoke(Activator.CreateInstance(type), args);
                p = (nint)args[0];
                return value;
            }
            return ReadFields(type, ref p);
        }
    }
}
