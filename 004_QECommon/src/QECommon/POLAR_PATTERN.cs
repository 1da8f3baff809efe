/*
 * Wraps one PolarPattern enum value in a packed struct; Valid checks it against the enum's
 * declared members.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct POLAR_PATTERN
    {
        [JsonInclude] public PolarPattern eValue;

        public POLAR_PATTERN(PolarPattern value)
        {
            eValue = value;
        }

        /// <summary>
        /// A zero-valued default passes only if PolarPattern declares a member whose value is zero.
        /// </summary>
        public readonly bool Valid()
        {
            return Enum.IsDefined(eValue);
        }
    }
}
