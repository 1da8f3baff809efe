using QECommon;
using Xunit;

namespace Service.Tests;

/// <summary>
/// A HID V3 headset (Q850 dongle in dongle mode, its microphone present) listed for the device stand-ins:
/// the service binds it, its product comes online over QE_PRODUCT_MANAGEMENT, and its settings set by one
/// client on the product's channel reach the device, are read back from it, and are told to another client; it
/// goes offline when its lines leave the list.
/// </summary>
[Collection("Service")]
public sealed class DeviceHIDV3Tests(ServiceFixture service)
{
    private static readonly string[] Q850 =
    [
        "hid 0x0ECB 0x219A /dev/hid-q850 usagepage=0xFF12 usage=1 serial=SN850 v3.63=01 v3.3072=01",
        "render 0x0ECB 0x219A q850-game interface=0",
        "render 0x0ECB 0x219A q850-chat interface=2",
        "capture 0x0ECB 0x219A q850-mic interface=2",
    ];

    [Fact]
    public void HeadsetSettingsAreSetReadBackAndNotified()
    {
        foreach (var line in Q850)
        {
            service.AddDevice(line);
        }
        using var first = new ProductClient(service);
        using var second = new ProductClient(service);
        string id = first.WaitOnline("Q850");
        ClientIPC a = first.Open(id), b = second.Open(id);

        var otherMute = new Notified<HIDV3MicMuteProp, HIDV3_STATE>();
        var muteProp = new HIDV3MicMuteProp.Client();
        var sidetoneProp = new HIDV3SidetoneProp.Client();
        var autoOffProp = new HIDV3AutoPowerOffProp.Client();
        Assert.True(new HIDV3MicMuteProp.Client().Subscribe(a, otherMute));

        muteProp.Set(b, new HIDV3_STATE(true));
        sidetoneProp.Set(b, new HIDV3_STATUS_LEVEL(true, 3));
        autoOffProp.Set(b, new HIDV3_AUTO_POWER_OFF(true, 900));

        HIDV3_STATE mute = default;
        HIDV3_STATUS_LEVEL sidetone = default;
        HIDV3_AUTO_POWER_OFF autoOff = default;
        Assert.True(ServiceFixture.WaitFor(() => muteProp.GetSync(b, ref mute, 500) && mute.Info == 1), "mute not read back");
        Assert.True(ServiceFixture.WaitFor(() => sidetoneProp.GetSync(b, ref sidetone, 500) && sidetone.Enable && sidetone.Level == 3), "sidetone not read back");
        Assert.True(ServiceFixture.WaitFor(() => autoOffProp.GetSync(b, ref autoOff, 500) && autoOff.Info == 900), "auto power off not read back");
        Assert.True(otherMute.WaitFor(v => v.Info == 1), "the other client was not told of the mute");

        // the equalizer preset chosen on the channel is written to the device: read its bands back on a handle of our own
        new RenderEqSwitchPresetProp.Client().Set(b, new STRING(EqDefaultPresets.BASS_BOOST));
        var hid = new HIDV3Device();
        Assert.True(hid.OpenSync("/dev/hid-q850"));
        var eqInfo = new FuncHIDV3GetDevInfoManaged<HIDV3_EQ_INFO, HIDV3EQInfoProp>.Service(3586);
        eqInfo.Register(hid);
        eqInfo.Enable();
        var gains = EqDefaultPresets.BASS_BOOST_RENDER_EQ_BAND10.DataList.Select(band => band.Gain);
        bool held = ServiceFixture.WaitFor(() => eqInfo.Get().BandInfo?.Select(band => band.BandGain).SequenceEqual(gains) == true);
        eqInfo.Unregister();
        hid.CloseSync();
        Assert.True(held, "the device does not hold the equalizer bands of the preset chosen");

        // two copies of a preset; renaming the one not chosen renames that one and leaves the choice
        string s = Guid.NewGuid().ToString("N")[..6], kept = "K" + s, old = "O" + s, renamed = "R" + s;
        var presetsProp = new RenderEqPresetsProp.Client();
        var currentProp = new RenderEqCurrentPresetProp.Client();
        EQUALIZER_PRESET_DATA[] presets = [];
        Assert.True(ServiceFixture.WaitFor(() => presetsProp.GetSync(b, ref presets, 500) && presets.Length > 0));
        foreach (var name in new[] { kept, old })
        {
            var data = presets[0].Clone();
            data.Name = name;
            data.IsSystem = false;
            new RenderEqCopyPresetProp.Client().Set(b, new PRESET_COPY<EQUALIZER_PRESET_DATA> { SourceName = presets[0].Name, Data = data });
        }
        new RenderEqSwitchPresetProp.Client().Set(b, new STRING(kept));
        STRING current = default;
        Assert.True(ServiceFixture.WaitFor(() => currentProp.GetSync(b, ref current, 500) && current.Name == kept));
        new RenderEqRenamePresetProp.Client().Set(b, new PRESET_RENAME { SourceName = old, DestName = renamed });
        Assert.True(ServiceFixture.WaitFor(() => presetsProp.GetSync(b, ref presets, 500) && presets.Any(p => p.Name == renamed)), "the preset was not renamed");
        Assert.Equal([kept, renamed], presets.Select(p => p.Name).Where(n => n.EndsWith(s)).Order());
        Assert.True(currentProp.GetSync(b, ref current, 500));
        Assert.Equal(kept, current.Name);

        // removing a preset not chosen leaves the choice
        new RenderEqSwitchPresetProp.Client().Set(b, new STRING(EqDefaultPresets.BASS_BOOST));
        Assert.True(ServiceFixture.WaitFor(() => currentProp.GetSync(b, ref current, 500) && current.Name == EqDefaultPresets.BASS_BOOST));
        new RenderEqRemovePresetProp.Client().Set(b, new STRING(renamed));
        Assert.True(ServiceFixture.WaitFor(() => presetsProp.GetSync(b, ref presets, 500) && !presets.Any(p => p.Name == renamed)), "the preset was not removed");
        Assert.True(currentProp.GetSync(b, ref current, 500));
        Assert.Equal(EqDefaultPresets.BASS_BOOST, current.Name);

        service.RemoveDevice("/dev/hid-q850");
        foreach (var path in new[] { "q850-game", "q850-chat", "q850-mic" })
        {
            service.RemoveDevice(path);
        }
        Assert.True(ServiceFixture.WaitFor(() => !first.IsOnline(id), 10000), "the product stayed online");
    }
}
