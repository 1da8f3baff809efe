using QECommon;
using Xunit;

namespace Service.Tests;

/// <summary>
/// A HID V1 headset (Q810 dongle) and a wired (AUX) headset listed for the device stand-ins: both come
/// online as their products; the HID V1 settings set by one client on the product's channel reach the
/// device, which tells them back to both clients; the wired headset, bound on its channel, starts its audio
/// devices and reads back its setting; the products go offline when their lines leave the list.
/// </summary>
[Collection("Service")]
public sealed class DeviceHIDV1Tests(ServiceFixture service)
{
    // sidetone (get C8, set C9, input 21), standby timer (C6, C7, 20), ANC (45, 46, 02)
    private static readonly string[] Q810 =
    [
        "hid 0x0ECB 0x2069 /dev/hid-q810 usagepage=0xFF13 usage=1 serial=SN810 v1=C8:C9:21 v1=C6:C7:20 v1=45:46:02",
        "render 0x0ECB 0x2069 q810-game interface=0",
        "render 0x0ECB 0x2069 q810-chat interface=2",
        "capture 0x0ECB 0x2069 q810-mic interface=2",
        "aux 0 0 jack-out hwid=JACK1 name=Wired capture=0",
        "aux 0 0 jack-in hwid=JACK1 name=Wired capture=1",
    ];

    [Fact]
    public void HeadsetSettingsAreSetReadBackAndNotifiedAndWiredHeadsetIsListed()
    {
        foreach (var line in Q810)
        {
            service.AddDevice(line);
        }
        using var first = new ProductClient(service);
        using var second = new ProductClient(service);
        string id = first.WaitOnline("Q810");
        string aux = first.WaitOnline("AUX_DEVICE");
        ClientIPC a = first.Open(id), b = second.Open(id);

        var otherSidetone = new Notified<SidetoneLevelProp, SIDETONE_LEVEL>();
        var sidetoneProp = new SidetoneLevelProp.Client();
        var autoOffProp = new AutoPowerOffProp.Client();
        var ancProp = new ANCStateProp.Client();
        Assert.True(new SidetoneLevelProp.Client().Subscribe(a, otherSidetone));

        sidetoneProp.Set(b, new SIDETONE_LEVEL { eValue = SidetoneLevel.HIGH });
        autoOffProp.Set(b, 30);
        ancProp.Set(b, new ANC_STATE { eValue = ANCState.ANC });

        SIDETONE_LEVEL sidetone = default;
        byte autoOff = 0;
        ANC_STATE anc = default;
        Assert.True(ServiceFixture.WaitFor(() => sidetoneProp.GetSync(b, ref sidetone, 500) && sidetone.eValue == SidetoneLevel.HIGH), "sidetone not read back");
        Assert.True(ServiceFixture.WaitFor(() => autoOffProp.GetSync(b, ref autoOff, 500) && autoOff == 30), "auto power off not read back");
        Assert.True(ServiceFixture.WaitFor(() => ancProp.GetSync(b, ref anc, 500) && anc.eValue == ANCState.ANC), "ANC not read back");
        Assert.True(otherSidetone.WaitFor(v => v.eValue == SidetoneLevel.HIGH), "the other client was not told of the sidetone");

        // the wired headset bound on its channel: its render and then its capture device start, and its setting reads back
        ClientIPC wired = first.Open(aux);
        new AUXBindReqProp.Client().Set(wired, new AUX_BIND { bBind = true, Type = AuxDeviceType.UNKNOWN_DEVICE });
        var capture = new ChatCaptureDeviceProp.Client();
        AUDIO_DEVICE_PATH capturePath = default;
        Assert.True(ServiceFixture.WaitFor(() => capture.GetSync(wired, ref capturePath, 500) && capturePath.bConnected && capturePath.DevicePath == "jack-in"), "the wired headset's capture device did not start");
        var wiredSidetoneProp = new SoftwareSidetoneLevelProp.Client();
        wiredSidetoneProp.Set(wired, new SIDETONE_LEVEL { eValue = SidetoneLevel.LOW });
        SIDETONE_LEVEL wiredSidetone = default;
        Assert.True(ServiceFixture.WaitFor(() => wiredSidetoneProp.GetSync(wired, ref wiredSidetone, 500) && wiredSidetone.eValue == SidetoneLevel.LOW), "wired sidetone not read back");

        foreach (var path in new[] { "/dev/hid-q810", "q810-game", "q810-chat", "q810-mic", "jack-out", "jack-in" })
        {
            service.RemoveDevice(path);
        }
        Assert.True(ServiceFixture.WaitFor(() => !first.IsOnline(id) && !first.IsOnline(aux), 10000), "a product stayed online");
    }
}
