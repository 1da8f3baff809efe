/*
 * Wraps one BluetoothState in a packed struct; Get returns it and, being readonly, never changes
 * the struct.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct BLUETOOTH_STATE
    {
        [JsonInclude] public BluetoothState eValue;

        public readonly BluetoothState Get()
        {
            return eValue;
        }
    }
}
