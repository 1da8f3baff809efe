/*
 * Pairs a firmware status code with an error code in a struct with 1-byte packing.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct FIRMWARE_UPDATE_STATUS
    {
        [JsonInclude] public FirmwareStatusCode eStatusCode;
        [JsonInclude] public FirmwareErrorCode eErrorCode;
    }
}
