/*
 * Nanoleaf enums for capability flags, mode, audio-reactive channel, motion plugin and motion
 * kinds, motion parameters and update results; all except the flags are numbered from zero in
 * declaration order.
 */
using System;

namespace QECommon.Nanoleaf
{
    /// <summary>
    /// Bit flags on a UInt32 base: NONE is 0 and AUDIO_REACTIVE is bit 0 (value 1), so test
    /// membership with a bitwise AND.
    /// </summary>
    [Flags]
    public enum NanoleafCapability : UInt32
    {
        NONE = 0,
        AUDIO_REACTIVE = 1 << 0
    }

    public enum ModeType
    {
        SCENE,
        AUDIO_REACTIVE,
        DISPLAY_SYNC,
        STATIC
    }
    public enum AudioReactiveChannel
    {
        BOTH,
        LEFT,
        RIGHT
    }

    public enum MotionPluginType
    {
        COLOR,
        RHYTHM
    }

    public enum MotionType
    {
        RANDOM,
        WHEEL,
        FLOW,
        FADE,
        HIGHLIGHT,
        BRUST,
        METEOR_SHOWER,
        PAINT_SPLATTER,
        STREAKING_NOTES,
        FIREWORKS,
        PULSE_POP_BEATS,
        RIPPLE,
        CLASSIC_VISUALIZER,
        SOUND_BAR
    }

    public enum MotionParameterType
    {
        TRANS_TIME,
        LOOP,
        LIN_DIRECTION,
        RAD_DIRECTION,
        ROT_DIRECTION,
        DELAY_TIME,
        N_COLORS_PER_FRAME,
        MAIN_COLOR_PROB
    }

    public enum UpdateMotionErrorCode
    {
        SUCCESS,
        FAIL
    }

}
