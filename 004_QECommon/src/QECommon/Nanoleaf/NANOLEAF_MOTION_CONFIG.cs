/*
 * A motion's type, plugin type and parameter list, carried as JSON or through FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon.Nanoleaf
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct NANOLEAF_MOTION_CONFIG : ICustomMarshalType<NANOLEAF_MOTION_CONFIG>
    {
        [JsonInclude] public MotionType MotionType;
        [JsonInclude] public MotionPluginType MotionPluginType;
        /// <summary>
        /// Holds type and value pairs for this motion. No constructor sets it, so a default
        /// instance leaves it null.
        /// </summary>
        [JsonInclude] public LIGHTING_SCENE_MOTION_PARAMETER[] MotionParameters;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly NANOLEAF_MOTION_CONFIG UnmarshalValue(ref nint p) => FieldMarshaler.Read<NANOLEAF_MOTION_CONFIG>(ref p);
    }
}
