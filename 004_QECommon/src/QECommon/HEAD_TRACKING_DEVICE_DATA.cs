using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// A head rotation as the sensor of the device reports it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HEAD_TRACKING_DEVICE_DATA
    {
        [JsonInclude] public float X;
        [JsonInclude] public float Y;
        [JsonInclude] public float Z;
        [JsonInclude] public float W;
        [JsonInclude] public SensorDataAccuracy Accuracy;
    }
}
