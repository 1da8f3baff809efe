/*
 * A packed HIDV3BSOpreationType action and a signed step count, which GetRotateType reduces to a
 * rotation direction.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV3_BS_OPERATION_INFO
    {
        [JsonInclude] public HIDV3BSOpreationType ActionType;
        // The knob's steps, signed as its callers take them: below zero counter-clockwise.
        [JsonInclude] public sbyte ActionInfo;

        /// <summary>
        /// Returns INVALID for any action type other than KNOB_ROTATE and for zero steps; for
        /// example, KNOB_ROTATE with -3 gives LEFT and with 2 gives RIGHT.
        /// </summary>
        public readonly HIDV3BSRotateType GetRotateType()
        {
            return ActionType != HIDV3BSOpreationType.KNOB_ROTATE || ActionInfo == 0 ? HIDV3BSRotateType.INVALID
                : ActionInfo < 0 ? HIDV3BSRotateType.LEFT : HIDV3BSRotateType.RIGHT;
        }
    }
}
