/*
 * Tests that HID V3 input reports reach the mic mute property, that its feature data marshals both
 * ways, and that properties read and write devices listed in a file named by QE_DEVICE_LIST.
 * InputDevice passes built reports straight to the input handler, and Report builds them from a
 * header and a payload. Each property is registered on a service channel and a device, enabled
 * before use, and then disabled, unregistered and closed in reverse order.
 */
using System.Runtime.InteropServices;
using QECommon;
using Xunit;

namespace QECommon.Tests;

/// <summary>
/// Device information that a HID V3 device reports reaches the property registered for its feature.
/// </summary>
public class PropsHIDV3Tests
{
    /// <summary>
    /// setenv from the C library sets QE_DEVICE_LIST in this process, with overwrite 1 replacing a
    /// value left by an earlier test; it returns 0 on success.
    /// </summary>
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    // HIDV3MicMuteProp's feature on the device
    private const ushort MIC_MUTE_FEATURE = 3075;

    /// <summary>Feeds input reports as the device would send them.</summary>
    private sealed class InputDevice : HIDV3Device
    {
        /// <summary>
        /// The report is copied into unmanaged memory because OnInputReport takes a length and a
        /// pointer, as reports from a device arrive.
        /// </summary>
        public void Input(params byte[] report)
        {
            IntPtr p = Marshal.AllocHGlobal(report.Length);
            Marshal.Copy(report, 0, p, report.Length);
            OnInputReport((uint)report.Length, p);
            Marshal.FreeHGlobal(p);
        }
    }

    // input report: id, identifier, command, packet count and index, payload length; then status and feature blocks
    private static byte[] Report(ushort command, params byte[] payload)
    {
        // The command and the payload length are written low byte first; with one packet, the
        // packet count is 1 and the index 0.
        var header = new byte[] { 134, 0x00, 0xDD, (byte)command, (byte)(command >> 8), 1, 0, (byte)payload.Length, (byte)(payload.Length >> 8) };
        return [.. header, .. payload];
    }

    private static (InputDevice Device, HIDV3MicMuteProp.Service Prop, ServiceIPC IPC, List<byte> Inputs) Setup()
    {
        var device = new InputDevice();
        var ipc = new ServiceIPC();
        var prop = new HIDV3MicMuteProp.Service();
        var inputs = new List<byte>();
        // inputResponse records the Info of each state the property delivers, so the tests can
        // count deliveries.
        prop.Register(ipc, device, inputResponse: (in HIDV3_STATE v) => inputs.Add(v.Info));
        return (device, prop, ipc, inputs);
    }

    [Fact]
    public void NotificationOfTheFeatureReachesTheProperty()
    {
        var (device, prop, ipc, inputs) = Setup();

        // notify (command 3): status SUCCESS, another feature first, then the mic mute feature
        device.Input(Report(3, 0, 0x01, 0x0C, 1, 0, 9, MIC_MUTE_FEATURE & 0xFF, MIC_MUTE_FEATURE >> 8, 1, 0, 1));

        // Exactly one value is delivered, the 1 of the mic mute block; the other feature's block
        // is not delivered here.
        Assert.Equal([1], inputs);
        Assert.Equal(1, prop.Get().Info);
        prop.Unregister(ipc, device);
    }

    [Fact]
    public void FailedStatusOrTruncatedFeatureIsNotDelivered()
    {
        var (device, prop, ipc, inputs) = Setup();

        // a response with a failed status
        device.Input(Report(1, 1, MIC_MUTE_FEATURE & 0xFF, MIC_MUTE_FEATURE >> 8, 1, 0, 1));
        // a feature whose length runs past the payload
        device.Input(Report(3, 0, MIC_MUTE_FEATURE & 0xFF, MIC_MUTE_FEATURE >> 8, 4, 0, 1));

        Assert.Empty(inputs);
        prop.Unregister(ipc, device);
    }

    [Fact]
    public void EqualizerInfoIsReadFromItsRawFeatureData()
    {
        var info = new HIDV3_EQ_INFO { Name = "Bass"u8.ToArray(), BandInfo = [new(100, 6, 0.7f, 1), new(8000, -3, 1, 1)] };
        info.Head.BandCount = 2;
        // The buffer is sized by GetLength and pinned, so its address stays fixed while
        // MarshalValue writes through the pointer.
        var bytes = new byte[info.GetLength()];
        var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        // start keeps the beginning of the buffer, because MarshalValue moves p past what it
        // wrote.
        nint p = handle.AddrOfPinnedObject(), start = p;
        info.MarshalValue(ref p);

        // The same bytes are read twice, once through HIDV3_FEATURE_RAW_DATA and once through
        // UnmarshalValue; the first read is checked for name and gains, the second for
        // frequencies.
        var read = new HIDV3_FEATURE_RAW_DATA(bytes).ToManaged<HIDV3_EQ_INFO>();
        var bands = default(HIDV3_EQ_INFO).UnmarshalValue(ref start).BandInfo;   // no length: the bands
        // The handle is freed only after both reads, since the pointers are valid only while the
        // buffer is pinned.
        handle.Free();

        Assert.Equal("Bass", System.Text.Encoding.UTF8.GetString(read.Name));
        Assert.Equal([6f, -3f], read.BandInfo.Select(b => b.BandGain));
        Assert.Equal([100f, 8000f], bands.Select(b => b.Frequency));
    }

    [Fact]
    public void PropertyReadsAndWritesTheFeatureOfTheDevice()
    {
        string list = Path.Combine(Directory.CreateTempSubdirectory("props").FullName, "devices.txt");
        // The device list entry gives the mic mute feature the value 01, which the first Refresh
        // is expected to report as 1.
        File.WriteAllText(list, $"hid 0x03F0 0x0ABC /dev/hid-props usagepage=0xFF13 usage=1 v3.{MIC_MUTE_FEATURE}=01\n");
        Assert.Equal(0, setenv("QE_DEVICE_LIST", list, 1));

        var device = new HIDV3Device();
        Assert.True(device.OpenSync("/dev/hid-props"));
        var ipc = new ServiceIPC();
        var prop = new HIDV3MicMuteProp.Service();
        var inputs = new System.Collections.Concurrent.BlockingCollection<byte>();
        prop.Register(ipc, device, inputResponse: (in HIDV3_STATE v) => inputs.Add(v.Info));
        // Enable comes before Refresh; the finally block undoes it with Disable before
        // unregistering.
        prop.Enable();
        try
        {
            prop.Refresh();
            Assert.True(inputs.TryTake(out byte first, 5000));
            Assert.Equal(1, first);

            // After writing false, the next Refresh is expected to read 0 back from the device,
            // and Get to return the same.
            prop.Set(new HIDV3_STATE(false));
            prop.Refresh();
            Assert.True(inputs.TryTake(out byte second, 5000));
            Assert.Equal(0, second);
            Assert.Equal(0, prop.Get().Info);
        }
        finally
        {
            prop.Disable();
            prop.Unregister(ipc, device);
            device.CloseSync();
        }
    }

    [Fact]
    public void HIDV1SettingSetByTheServiceIsKeptForItsClients()
    {
        string list = Path.Combine(Directory.CreateTempSubdirectory("props").FullName, "devices.txt");
        // The HID V1 device entry is listed in its own file and under its own device path.
        File.WriteAllText(list, "hid 0x0ECB 0x2069 /dev/hid-props-v1 usagepage=0xFF13 usage=1 v1=CF:D0\n");
        Assert.Equal(0, setenv("QE_DEVICE_LIST", list, 1));

        var device = new HIDV1Device();
        Assert.True(device.OpenSync("/dev/hid-props-v1"));
        var ipc = new ServiceIPC();
        var prop = new DeviceColorIDProp.Service();
        prop.Register(ipc, device);
        prop.Enable();
        try
        {
            prop.Set(new DEVICE_COLOR_ID { eValue = ColorID.RED });
            Assert.Equal(ColorID.RED, prop.Get().eValue);
            // DirectGet reads from the device, so the value set must be held by the device and not
            // only by the property.
            Assert.Equal(ColorID.RED, prop.DirectGet(default).eValue);   // the device holds it too
        }
        finally
        {
            prop.Disable();
            // This Unregister takes only the channel, as Register was given the device only at
            // registration.
            prop.Unregister(ipc);
            device.CloseSync();
        }
    }

    [Fact]
    public void ClientGetAsksTheDeviceForItsValue()
    {
        string list = Path.Combine(Directory.CreateTempSubdirectory("props").FullName, "devices.txt");
        File.WriteAllText(list, $"hid 0x03F0 0x0ABC /dev/hid-props-get usagepage=0xFF13 usage=1 v3.{MIC_MUTE_FEATURE}=01\n");
        Assert.Equal(0, setenv("QE_DEVICE_LIST", list, 1));

        var device = new HIDV3Device();
        Assert.True(device.OpenSync("/dev/hid-props-get"));
        var service = new QEIPC.Service();
        ushort port = 0;
        Assert.True(service.Create(ref port));
        var serviceIPC = new ServiceIPC();
        Assert.True(serviceIPC.Start(service, "QE_PROPS_GET_TEST"));
        var prop = new HIDV3MicMuteProp.Service();
        prop.Register(serviceIPC, device);
        prop.Enable();

        var client = new QEIPC.Client();
        Assert.True(client.Create(port, "props-get-test", "test"));
        var clientIPC = new ClientIPC();
        Assert.True(clientIPC.Start(client, "QE_PROPS_GET_TEST"));
        try
        {
            // the service asks the device (get, then its answer) before it replies
            var value = new HIDV3_STATE(false);
            // Client GetSync goes through the channel to the service, which answers with the
            // device's value of 1, not the false the client passed in.
            Assert.True(new HIDV3MicMuteProp.Client().GetSync(clientIPC, ref value, 5000));
            Assert.Equal(1, value.Info);
        }
        finally
        {
            // Cleanup runs in reverse of setup: the client side first, then the property, the
            // service channel and service, and the device last.
            clientIPC.Stop();
            client.Destroy();
            prop.Disable();
            prop.Unregister(serviceIPC, device);
            serviceIPC.Stop();
            service.Destroy();
            device.CloseSync();
        }
    }
}
