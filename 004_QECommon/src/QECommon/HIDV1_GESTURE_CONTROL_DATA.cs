using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// The gesture controls of a HID V1 device with the action of each.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV1_GESTURE_CONTROL_DATA
    {
        [JsonInclude] public byte Count;
        [JsonInclude] [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_ITEM_COUNT)] public HIDV1_GESTURE_CONTROL_ITEM[] Items;

        public const int MAX_ITEM_COUNT = 8;

        public HIDV1_GESTURE_CONTROL_DATA()
        {
            Count = 0;
            Items = new HIDV1_GESTURE_CONTROL_ITEM[MAX_ITEM_COUNT];
        }

        /// <summary>
        /// The action of each control that the report holds.
        /// </summary>
        public readonly Dictionary<HIDV1GestureControlType, byte> GetData()
        {
            var data = new Dictionary<HIDV1GestureControlType, byte>();
            for (int i = 0; Items != null && i < Math.Min(Count, Items.Length); ++i)
            {
                data[Items[i].eConrol] = Items[i].action;
            }
            return data;
        }
    }
}
