/*
 * Pairs a control with an action and its raw data. The constructor builds the raw data so that its
 * 8-byte array exists; default(GESTURE_CONTROL_ITEM) and fresh array slots skip the constructor
 * and leave that array null.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct GESTURE_CONTROL_ITEM
    {
        [JsonInclude] public GestureControlType eControl;
        [JsonInclude] public GestureActionType eAction;
        [JsonInclude] public GESTURE_CONTROL_ACTION_RAW_DATA actionRawData;

        public GESTURE_CONTROL_ITEM()
        {
            eControl = default;
            eAction = default;
            actionRawData = new GESTURE_CONTROL_ACTION_RAW_DATA();
        }
    }
}
