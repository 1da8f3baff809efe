/*
 * Pairs a connection flag with a device path string and hands the work of measuring, writing and
 * reading the struct to FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct AUDIO_DEVICE_PATH : ICustomMarshalType<AUDIO_DEVICE_PATH>
    {
        [JsonInclude] public bool bConnected;
        [JsonInclude] public string DevicePath;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// Reads a new value starting at p and ignores the fields of the instance it is called on;
        /// p is passed by ref, so the call can move the caller's pointer.
        /// </summary>
        public readonly AUDIO_DEVICE_PATH UnmarshalValue(ref nint p) => FieldMarshaler.Read<AUDIO_DEVICE_PATH>(ref p);
    }
}
