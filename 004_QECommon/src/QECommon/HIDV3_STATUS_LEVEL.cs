/*
 * Packed enable flag and level byte, with a pair of converters between the application's
 * SidetoneLevel and this device form.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// An enable flag with a level (sidetone, ANC, game/chat balance) of a HID V3 device.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV3_STATUS_LEVEL
    {
        [JsonInclude] [MarshalAs(UnmanagedType.I1)] public bool Enable;
        [JsonInclude] public byte Level;

        public HIDV3_STATUS_LEVEL(bool enable, byte level)
        {
            Enable = enable;
            Level = level;
        }

        /// <summary>
        /// Enable is false only for OFF, and Level always carries the enum's numeric value cast to
        /// a byte, so OFF's own value is still sent.
        /// </summary>
        public static HIDV3_STATUS_LEVEL ValidatorSideTone(SidetoneLevel level)
        {
            return new HIDV3_STATUS_LEVEL(level != SidetoneLevel.OFF, (byte)level);
        }

        /// <summary>
        /// A disabled value, or a level not declared in SidetoneLevel, becomes OFF; any defined
        /// non-OFF level that fits a byte survives a round trip through ValidatorSideTone.
        /// </summary>
        public static SidetoneLevel ConvertToAppSidetone(in HIDV3_STATUS_LEVEL value)
        {
            return value.Enable && Enum.IsDefined((SidetoneLevel)value.Level) ? (SidetoneLevel)value.Level : SidetoneLevel.OFF;
        }
    }
}
