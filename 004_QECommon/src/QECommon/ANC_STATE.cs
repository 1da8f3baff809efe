/*
 * Wraps one ANCState value and offers two checks that replace an unusable value with OFF.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct ANC_STATE
    {
        [JsonInclude] public ANCState eValue;

        public readonly ANCState Get()
        {
            return eValue;
        }

        public static ANC_STATE Validate(in ANC_STATE state)
        {
            // An undefined value such as (ANCState)42 is replaced by OFF, and a named value comes
            // back unchanged.
            return Enum.IsDefined(state.eValue) ? state : new ANC_STATE { eValue = ANCState.OFF };
        }

        public static ANC_STATE ValidateNoANC(in ANC_STATE state)
        {
            // ANC becomes OFF here; any other value is then checked by Validate, so an undefined
            // value also ends as OFF.
            return state.eValue != ANCState.ANC ? Validate(state) : new ANC_STATE { eValue = ANCState.OFF };
        }
    }
}
