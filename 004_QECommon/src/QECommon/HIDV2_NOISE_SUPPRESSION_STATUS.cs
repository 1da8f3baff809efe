/*
 * Noise suppression state and level, packed, with a range check that callers can use before
 * applying the value.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV2_NOISE_SUPPRESSION_STATUS
    {
        [JsonInclude] public HIDV2OpenStatus eState;
        [JsonInclude] public byte Level;

        /// <summary>
        /// Holds only for ON or OFF with a level from 0 to 100; for example, ON with 100 passes,
        /// while OFF with 101 or any other state fails.
        /// </summary>
        public readonly bool Valid()
        {
            return eState is HIDV2OpenStatus.ON or HIDV2OpenStatus.OFF && Level <= 100;
        }
    }
}
