/*
 * Wraps one NoiseReductionLevel for JSON and interop transport.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct NOISEREDUCTION_LEVEL
    {
        [JsonInclude] public NoiseReductionLevel eValue;

        /// <summary>
        /// True only when eValue equals a named member; an integer cast outside them returns false.
        /// </summary>
        public readonly bool Valid()
        {
            return Enum.IsDefined(eValue);
        }
    }
}
