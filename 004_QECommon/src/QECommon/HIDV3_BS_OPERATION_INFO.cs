using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV3_BS_OPERATION_INFO
    {
        [JsonInclude] public HIDV3BSOpreationType ActionType;
        [JsonInclude] public byte ActionInfo;

        public readonly HIDV3BSRotateType GetRotateType()
        {
            return ActionType == HIDV3BSOpreationType.KNOB_ROTATE && Enum.IsDefined((HIDV3BSRotateType)ActionInfo)
                ? (HIDV3BSRotateType)ActionInfo : HIDV3BSRotateType.INVALID;
        }
    }
}
