/*
 * Maps equalizer gains between a data scale and a device scale with a linear rule, device value =
 * slope * gain + intercept. GetScalerDenominator gives the slope and GetScalerNumerator gives the
 * intercept, both truncated to short. A caller computes the two factors once and passes them to
 * ToDevice or FromDevice; FromDevice hands them to the EQUALIZER_DATA constructor.
 */
using QEDebug;

namespace QECommon;


internal static class EqualizerConvert
{
    /// <summary>
    /// The result is truncated toward zero, so the sample range gives 6, not 6.83. MaxDataScale
    /// must differ from MinDataScale because their difference is the divisor.
    /// </summary>
    public static short GetScalerDenominator(in EQUALIZER_SCALER equalizerScaler)
    {
        /*
         * (141 - 59) / (12 - 0) = 82 / 12 = 6.8333333333
         */
        return (short)((equalizerScaler.MaxDeviceScale - equalizerScaler.MinDeviceScale) /
                       (equalizerScaler.MaxDataScale - equalizerScaler.MinDataScale));
    }

    /// <summary>
    /// The intercept is the device value for gain 0 (59 in the sample). With the truncated slope of
    /// 6, a gain of 12 maps to 6 * 12 + 59 = 131.
    /// </summary>
    public static short GetScalerNumerator(in EQUALIZER_SCALER equalizerScaler)
    {
        /*
         * (12 * 59 - 141 * 0) / (12 - 0) = 708 / 12 = 59
         */
        return (short)((equalizerScaler.MaxDataScale * equalizerScaler.MinDeviceScale -
                        equalizerScaler.MaxDeviceScale * equalizerScaler.MinDataScale) /
                       (equalizerScaler.MaxDataScale - equalizerScaler.MinDataScale));
    }

    public static EQUALIZER_DEVICE_DATA ToDevice(in EQUALIZER_DATA data, short denominator, short numerator)
    {
        // BandCount is stored as a byte on the device side, so it must be at most 255.
        QE.Verify(data.BandCount <= byte.MaxValue);
        
        var deviceData = new EQUALIZER_DEVICE_DATA
        {
            BandCount = (byte)data.BandCount,
            
        };

        QE.Verify(deviceData.BandData != null);
        // The device band array must hold every source band before the loop indexes into it.
        QE.Verify((long)data.BandCount <= deviceData.BandData.Length);
        for (int i = 0; i < deviceData.BandCount; ++i)
        {
            // For example, gain 3 gives 6 * 3 + 59 = 77. The sbyte cast keeps only the low 8 bits,
            // so results outside -128..127 wrap in an unchecked context.
            deviceData.BandData[i] = (sbyte)(denominator * data.BandData[i].Gain + numerator);
        }

        for (int i = 0; i < deviceData.BandCount; ++i)
        {
            deviceData.BandData[i] = (sbyte)(denominator * data.BandData[i].Gain + numerator);
        }


        return deviceData;
    }

    public static EQUALIZER_DATA FromDevice(in EQUALIZER_DEVICE_DATA deviceData, short denominator, short numerator)
    {
        return new EQUALIZER_DATA(deviceData, denominator, numerator);
    }
}
