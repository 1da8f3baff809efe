/*
 * Tests that equalizer presets keep their gains through a round trip to the headset device scale
 * and back, and that one preset is read back unchanged from its IPC message. The theory runs once
 * per default Q350 render preset and looks the preset up again by name. The marshal test writes
 * into one unmanaged buffer and reads from it, checking that both pointers move by the same
 * length.
 */
using QECommon;
using Xunit;

namespace QECommon.Tests;

public class EqualizerConvertTests
{
    // The scaler of the Q350 and Q360 headsets: gains of -6..6 dB on a device scale of 0..48.
    private static readonly EQUALIZER_SCALER SCALER = new() { MinDataScale = -6, MaxDataScale = 6, MinDeviceScale = 0, MaxDeviceScale = 48 };

    /// <summary>
    /// Yields one theory row per default Q350 preset, holding only its name; the test finds the
    /// preset again by that name.
    /// </summary>
    public static TheoryData<string> Q350Presets()
    {
        var data = new TheoryData<string>();
        foreach (var preset in EqDefaultPresets.Q350T_DEFAULT_RENDER_EQ_PRESETS)
        {
            data.Add(preset.Name);
        }
        return data;
    }

    [Theory]
    [MemberData(nameof(Q350Presets))]
    public void PresetGainsComeBackFromTheDeviceScale(string name)
    {
        // Single throws unless exactly one preset carries the name, so preset names must be unique
        // for every row to run.
        EQUALIZER_PRESET_DATA preset = EqDefaultPresets.Q350T_DEFAULT_RENDER_EQ_PRESETS.Single(p => p.Name == name);
        // The same denominator and numerator are passed to both directions, so a round trip can
        // only come back exactly if both use one mapping of the 12 dB data range onto the 48-step
        // device range.
        short denominator = EqualizerConvert.GetScalerDenominator(SCALER);
        short numerator = EqualizerConvert.GetScalerNumerator(SCALER);

        EQUALIZER_DEVICE_DATA device = EqualizerConvert.ToDevice(new EQUALIZER_DATA(preset.DataList, (uint)preset.DataCount), denominator, numerator);
        Assert.Equal(preset.DataCount, device.BandCount);
        // Only the first BandCount entries are checked, and each must lie in the device range
        // 0..48.
        Assert.All(device.BandData.Take(device.BandCount), value => Assert.InRange(value, SCALER.MinDeviceScale, SCALER.MaxDeviceScale));

        EQUALIZER_DATA back = EqualizerConvert.FromDevice(device, denominator, numerator);
        // Only gains are compared, so other band fields may change in the round trip without
        // failing this test.
        Assert.Equal(preset.DataList.Select(band => band.Gain), back.BandData.Select(band => band.Gain));
    }

    [Fact]
    public void PresetIsReadBackFromItsIpcMessage()
    {
        EQUALIZER_PRESET_DATA preset = EqDefaultPresets.BASS_BOOST_RENDER_EQ_BAND10;
        ICustomMarshalType<EQUALIZER_PRESET_DATA> value = preset;
        // The buffer is sized by GetLength, so MarshalValue must write no more than that many
        // bytes.
        nint buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(value.GetLength());
        try
        {
            // Separate copies of the buffer pointer are passed by ref because MarshalValue and
            // UnmarshalValue each advance the pointer they are given past the bytes they handle.
            nint write = buffer;
            value.MarshalValue(ref write);
            nint read = buffer;
            EQUALIZER_PRESET_DATA back = value.UnmarshalValue(ref read);

            // The writer must advance by exactly GetLength bytes, and the reader must consume the
            // same number, or the next value in a message would be misread.
            Assert.Equal(buffer + value.GetLength(), write);
            Assert.Equal(write, read);
            Assert.Equal((preset.Name, preset.Id, preset.IsSystem), (back.Name, back.Id, back.IsSystem));
            Assert.True(back.DataEquals(preset));
        }
        finally
        {
            // The buffer is freed in finally so it is released even when an assertion throws.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
        }
    }
}
