/*
 * A lighting preset: ID, name, system and modified flags, color key frames, mode, current motion,
 * its motion configs and two long time values. It travels as JSON or through FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon.Nanoleaf
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct NANOLEAF_PRESET : ICustomMarshalType<NANOLEAF_PRESET>
    {
        [JsonInclude] public string ID;
        [JsonInclude] public string Name;
        [JsonInclude] public bool IsSystem;
        [JsonInclude] public bool IsModify;
        /// <summary>
        /// KeyFrames and MotionList are arrays, so copying this struct shares them between the
        /// original and the copy.
        /// </summary>
        [JsonInclude] public GCL_KEY_FRAME[] KeyFrames;
        [JsonInclude] public ModeType ModeType;
        [JsonInclude] public MotionType CurrentMotionType;
        [JsonInclude] public NANOLEAF_MOTION_CONFIG[] MotionList;
        [JsonInclude] public long CreatedTime;
        [JsonInclude] public long UpdateTime;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly NANOLEAF_PRESET UnmarshalValue(ref nint p) => FieldMarshaler.Read<NANOLEAF_PRESET>(ref p);
    }
}
