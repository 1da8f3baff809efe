/*
 * Packed struct wrapping one SidetoneLevel, converted to and from a byte.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct SIDETONE_LEVEL
    {
        [JsonInclude] public SidetoneLevel eValue;

        public readonly byte ToByte()
        {
            return (byte)eValue;
        }

        public SidetoneLevel FromByte(byte value)
        {
            // Bytes that are not defined SidetoneLevel values become OFF. The result is stored in
            // eValue and also returned.
            eValue = Enum.IsDefined((SidetoneLevel)value) ? (SidetoneLevel)value : SidetoneLevel.OFF;
            return eValue;
        }
    }
}
