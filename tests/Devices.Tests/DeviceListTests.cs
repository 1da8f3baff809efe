/*
 * Drives the USB and wired (AUX) device layers from a text file of device lines. The test writes
 * the file, points QE_DEVICE_LIST at it, and subclasses the listeners and binders so that each
 * callback adds a short string to one blocking queue. Events are taken one at a time with a 5 s
 * limit, and events that may come in either order are read in pairs and sorted before comparing.
 * Rewriting the file changes the listed devices, which is how the USB headset is made to leave.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Xunit;

namespace Devices.Tests;

/// <summary>
/// The device layers as the service uses them to find headsets: a USB binder for a vendor and product id
/// and the device's interfaces, and the wired (AUX) listener and binder; the devices are those that the
/// run lists.
/// </summary>
public sealed class DeviceListTests : IDisposable
{
    /// <summary>
    /// The C library's setenv changes the process environment itself, not only .NET's view of it.
    /// </summary>
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    /// <summary>
    /// A fresh temp folder for each test, since xUnit creates a new instance of the class for each
    /// test.
    /// </summary>
    private readonly string m_Folder = Directory.CreateTempSubdirectory("devices").FullName;
    /// <summary>
    /// One queue shared by every subclass's callbacks, which may run on other threads.
    /// </summary>
    private readonly BlockingCollection<string> m_Events = new();

    private string List(string lines)
    {
        string list = Path.Combine(m_Folder, "devices.txt");
        File.WriteAllText(list, lines);
        // Overwrite flag 1 replaces a value left by an earlier test; setenv returns 0 on success.
        Assert.Equal(0, setenv("QE_DEVICE_LIST", list, 1));
        return list;
    }

    private string Next()
    {
        // Fails the test if no event arrives within 5000 ms, instead of blocking forever.
        Assert.True(m_Events.TryTake(out string e, 5000), "no device event");
        return e;
    }

    [Fact]
    public void UsbHeadsetArrivesWithItsInterfacesAndLeavesWithItsLines()
    {
        // Three lines: an HID and a capture interface of 03F0:0ABC, and an HID of 03F0:0DEF that
        // the binder below does not ask for.
        string list = List("hid 0x03F0 0x0ABC /dev/hid-headset usagepage=0xFF13 usage=1 serial=SN42\n"
                         + "capture 0x03F0 0x0ABC headset-mic\n"
                         + "hid 0x03F0 0x0DEF /dev/hid-other usagepage=0xFF13\n");
        Assert.True(QEUSB.Global.Initialize(Path.Combine(m_Folder, "usb.log")));
        var listener = new QEUSB.Listener();
        var binder = new UsbBinder(m_Events);
        Assert.True(listener.Create(5712));
        // The binder takes only this vendor and product id, so the 0DEF line raises no events.
        Assert.True(binder.Create(listener, 0x03F0, 0x0ABC));

        // Device arrival comes first, with both ids as four hex digits and the serial from the HID
        // line.
        Assert.Equal("device 03F0:0ABC SN42", Next());
        // The two interface events may come in either order, so they are sorted before comparing.
        var interfaces = new[] { Next(), Next() }.Order().ToArray();
        Assert.Equal(new[] { "audio+ headset-mic capture", "hid+ /dev/hid-headset FF13" }, interfaces);

        // Rewriting the list without the headset's lines removes it: both interfaces leave, and
        // then the device.
        File.WriteAllText(list, "hid 0x03F0 0x0DEF /dev/hid-other usagepage=0xFF13\n");
        Assert.Equal(new[] { "audio- headset-mic", "hid- /dev/hid-headset" }, new[] { Next(), Next() }.Order().ToArray());
        Assert.Equal("device gone", Next());

        // The device is unbound before the binder and listener are destroyed.
        binder.Device.Unbind();
        binder.Destroy();
        listener.Destroy();
    }

    [Fact]
    public void WiredHeadsetIsReportedAndBindsItsRenderAndCaptureDevices()
    {
        // Two aux lines share hardware id JACK1: a render endpoint with capture=0 and a capture
        // endpoint with capture=1.
        List("aux 0 0 jack-out hwid=JACK1 name=Wired capture=0\naux 0 0 jack-in hwid=JACK1 name=WiredMic capture=1\n");
        Assert.True(QEAUX.Global.Initialize(Path.Combine(m_Folder, "aux.log")));
        var listener = new AuxListener(m_Events);
        Assert.True(listener.Start(5712, ""));
        // bCapture prints as True or False; the pair is sorted because the order of arrival is not
        // fixed.
        Assert.Equal(new[] { "aux+ JACK1 jack-in WiredMic True", "aux+ JACK1 jack-out Wired False" }, new[] { Next(), Next() }.Order().ToArray());

        var binder = new AuxBinder(m_Events);
        // Binding by hardware id pairs the render and capture endpoints listed under JACK1.
        Assert.True(binder.BindAUX(listener.Handle, "JACK1"));
        Assert.Equal("bound JACK1 render=jack-out capture=jack-in", Next());
        Assert.True(binder.IsAudioBound());
        binder.UnbindAUX(false);

        var unlisted = new AuxBinder(m_Events);
        // JACK2 is not listed, yet BindAUX still returns true; the failure arrives only through
        // the callback.
        Assert.True(unlisted.BindAUX(listener.Handle, "JACK2"));
        Assert.Equal("bind failed", Next());
        Assert.False(unlisted.IsAudioBound());
        unlisted.UnbindAUX(false);
        listener.Stop();
    }

    /// <summary>
    /// Empties the device list first, pauses 200 ms, then deletes the folder with everything in it.
    /// </summary>
    public void Dispose()
    {
        File.WriteAllText(Path.Combine(m_Folder, "devices.txt"), "");
        Thread.Sleep(200);
        Directory.Delete(m_Folder, true);
    }

    private sealed class UsbBinder(BlockingCollection<string> events) : QEUSB.Binder
    {
        public readonly UsbDevice Device = new(events);

        protected override void OnDeviceConnected(IntPtr hDevice)
        {
            var info = QEUSB.Device.GetDeviceInfo(hDevice);
            Assert.True(Device.Bind(hDevice));
            events.Add($"device {info.VendorID:X4}:{info.ProductID:X4} {info.SerialNumber}");
        }
    }

    private sealed class UsbDevice(BlockingCollection<string> events) : QEUSB.Device
    {
        protected override void OnHIDDeviceConnected(string hidDeviceID, uint mediaInterface, ushort usagePage, ushort usage) => events.Add($"hid+ {hidDeviceID} {usagePage:X4}");
        protected override void OnHIDDeviceDisconnected(string hidDeviceID) => events.Add($"hid- {hidDeviceID}");
        protected override void OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture) => events.Add($"audio+ {audioDeviceID} {(bCapture ? "capture" : "render")}");
        protected override void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture) => events.Add($"audio- {audioDeviceID}");
        protected override void OnDeviceDisconnected() => events.Add("device gone");
    }

    private sealed class AuxListener(BlockingCollection<string> events) : QEAUX.DeviceListener
    {
        /// <summary>
        /// Exposes the base listener's handle so a binder can bind against it.
        /// </summary>
        public IntPtr Handle => m_Listener;
        protected override void OnDeviceConnected(in QEAUX.DEVICE_INFO deviceInfo, IntPtr hDevice) => events.Add($"aux+ {deviceInfo.HardwareID} {deviceInfo.DeviceID} {deviceInfo.Name} {deviceInfo.bCapture}");
        protected override void OnDeviceDisconnected(string deviceID) => events.Add($"aux- {deviceID}");
    }

    private sealed class AuxBinder(BlockingCollection<string> events) : QEAUX.Binder
    {
        protected override void OnBindSuccess(QEAUX.BIND_DEVICE_INFO info)
        {
            // The base handler runs before the event is queued, so once the test takes the event,
            // IsAudioBound already reflects the bind.
            base.OnBindSuccess(info);
            events.Add($"bound {info.HardwareID} render={info.pRenderID} capture={info.pCaptureID}");
        }

        protected override void OnBindFailure()
        {
            base.OnBindFailure();
            events.Add("bind failed");
        }
    }
}
