/*
 * Carries a device's ID string, instance number and product type, and hands its length, writing
 * and reading to FieldMarshaler through the ICustomMarshalType members.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct DEVICE_ID : ICustomMarshalType<DEVICE_ID>
    {
        [JsonInclude] public string DeviceID;
        [JsonInclude] public uint InstanceID;
        [JsonInclude] public string ProductType;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// Returns a freshly read value; the fields of the instance it is called on are not used.
        /// </summary>
        public readonly DEVICE_ID UnmarshalValue(ref nint p) => FieldMarshaler.Read<DEVICE_ID>(ref p);
    }
}
