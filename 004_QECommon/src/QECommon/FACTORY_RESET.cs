using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// The HID V1 factory reset command, which carries no value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct FACTORY_RESET
    {
        [JsonInclude] public byte Reserved;
    }
}
