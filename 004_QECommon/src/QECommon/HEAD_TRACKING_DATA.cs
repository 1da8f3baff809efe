/*
 * Plain rotation of four floats laid out without padding.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// A head rotation as a quaternion.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HEAD_TRACKING_DATA
    {
        [JsonInclude] public float X;
        [JsonInclude] public float Y;
        [JsonInclude] public float Z;
        [JsonInclude] public float W;

        /// <summary>
        /// Identity rotation with W = 1. default(HEAD_TRACKING_DATA) is all zeros, a zero-length
        /// quaternion, so start from this value instead.
        /// </summary>
        public static readonly HEAD_TRACKING_DATA INIT_ROTATION = new HEAD_TRACKING_DATA { X = 0, Y = 0, Z = 0, W = 1 };
    }
}
