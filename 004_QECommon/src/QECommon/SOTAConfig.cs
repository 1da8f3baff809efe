using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// The state of the software update.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct SOTAConfig
    {
        [JsonInclude] public Feature.SOTAManager.SOTAStatus Status;
    }
}
