using System.Diagnostics;
using System.Runtime.InteropServices;
using QECommon;
using QECommon.FOTA;
using Xunit;

namespace QEFOTA.Tests;

/// <summary>
/// The service's part of a firmware pass, as its firmware job plays it on the QE_FOTA_PROCESS channel:
/// it hands the updater its start info, relays the headset leaving and coming back, and gathers the
/// progress and the result. The updater runs as its own process, as the service starts it.
/// </summary>
public sealed class FirmwarePassTests : IDisposable
{
    private const ushort VID = 0x03F0;
    private const ushort PID = 0x0ABC;
    private const string DEVICE_PATH = "/dev/hid-fota-headset";

    [DllImport("libc", SetLastError = true)]
    private static extern int setenv(string name, string value, int overwrite);

    private readonly string m_Folder = Directory.CreateTempSubdirectory("fota").FullName;
    private readonly QEIPC.Service m_IPCService = new();
    private readonly ServiceIPC m_ProcessIPC = new();
    private readonly QEConfig.Service m_Config = new();
    private readonly QEUSB.Listener m_USBListener = new();
    private readonly HeadsetBinder m_Binder;
    private readonly FOTAProcessorStartInfoProp.Service m_StartInfo = new();
    private readonly FOTAProcessorStatusInfoProp.Service m_StatusInfo = new();
    private readonly FOTAProcessorFinishedProp.Service m_Finished = new();
    private readonly FOTAProcessorChipStartedProp.Service m_ChipStarted = new();
    private readonly FOTAProcessorChipProgressProp.Service m_ChipProgress = new();
    private readonly FOTAProcessorChipFinishedProp.Service m_ChipFinished = new();
    private readonly FOTAProcessorDeviceDisconnectedProp.Service m_DeviceDisconnected = new();
    private readonly FOTAProcessorDeviceConnectedProp.Service m_DeviceConnected = new();
    private readonly List<float> m_Progress = new();
    private readonly TaskCompletionSource<FOTA_FINISHED_INFO> m_Result = new();
    private FOTA_CHIP_FINISH_INFO_LIST m_ChipResult;

    public FirmwarePassTests()
    {
        m_Binder = new HeadsetBinder(this);
    }

    [Fact]
    public void ListedHeadsetTakesTheWholeFirmware()
    {
        var firmware = new byte[3000];
        new Random(7).NextBytes(firmware);
        string file = Path.Combine(m_Folder, "firmware.bin");
        File.WriteAllBytes(file, firmware);
        string received = Path.Combine(m_Folder, "received.bin");

        FOTA_FINISHED_INFO result = Run(file, $"fwsize={firmware.Length} fwout={received}");

        Assert.Equal(1, result.Successful);
        Assert.Equal(0, result.Faults);
        Assert.Equal(0, m_ChipResult.InfoList[0].ErrorCode);
        lock (m_Progress)
        {
            Assert.Equal(100f, m_Progress[^1]);
            Assert.Equal(m_Progress.OrderBy(p => p), m_Progress);
        }
        Assert.Equal(firmware, File.ReadAllBytes(received));
    }

    [Fact]
    public void MissingFirmwareFileFailsTheChip()
    {
        FOTA_FINISHED_INFO result = Run(Path.Combine(m_Folder, "missing.bin"), "fwsize=3000");

        Assert.Equal(0, result.Successful);
        Assert.Equal(1, result.Faults);
        Assert.Equal((int)ErrorCode.DATA_PROVIDER_INIT_FAILED, m_ChipResult.InfoList[0].ErrorCode);
    }

    private FOTA_FINISHED_INFO Run(string firmwareFile, string firmwareAttributes)
    {
        // The headset: HID V3, packets of 64 bytes, bursts of 8, 1 ms apart.
        string list = Path.Combine(m_Folder, "devices.txt");
        File.WriteAllText(list, $"hid 0x{VID:X4} 0x{PID:X4} {DEVICE_PATH} usagepage=0xFF13 v3.2816=4000 v3.2817=08 v3.2819=0100 {firmwareAttributes}\n");
        Assert.Equal(0, setenv("QE_DEVICE_LIST", list, 1));

        Assert.True(QEDebug.Log.Initialize(Path.Combine(m_Folder, "service.log"), "FOTATest", QEDebug.Log.OutputType.ONLY_FILE, 1 << 20));
        Assert.True(QESHM.Global.Initialize(Path.Combine(m_Folder, "shm.log")));
        Assert.True(QEIPC.Global.Initialize(Path.Combine(m_Folder, "ipc.log")));
        Assert.True(QEUSB.Global.Initialize(Path.Combine(m_Folder, "usb.log")));
        Assert.True(m_Config.Initialize());
        ushort port = 0;
        Assert.True(m_IPCService.Create(ref port));
        m_Config.IPCPort = port;
        Assert.True(m_ProcessIPC.Start(m_IPCService, "QE_FOTA_PROCESS"));

        var startInfo = new FOTA_PROCESSOR_START_INFO { ChipsCount = 1, DevicePath1 = DEVICE_PATH };
        startInfo.ProductInfo.ProductName = "Headset";
        startInfo.ProductInfo.VID = VID;
        startInfo.ProductInfo.PID = PID;
        startInfo.ChipInfo[0].eChipID = QEQFP.FirmwareTypeValue.USB_WIRELESS_TX;
        startInfo.ChipInfo[0].FilePath = firmwareFile;
        m_StartInfo.Register(m_ProcessIPC);
        m_StartInfo.Notify(in startInfo);
        m_StatusInfo.Register(m_ProcessIPC);
        m_ChipStarted.Register(m_ProcessIPC, (in FOTA_CHIP_START_INFO_LIST _) => { });
        m_ChipProgress.Bind((in FOTA_CHIP_PROGRESS_LIST value) => { lock (m_Progress) m_Progress.Add(value.ProgressList[0].Progress); });
        m_ChipProgress.Register(m_ProcessIPC);
        m_ChipFinished.Register(m_ProcessIPC, (in FOTA_CHIP_FINISH_INFO_LIST value) => m_ChipResult = value);
        m_Finished.Register(m_ProcessIPC, (in FOTA_FINISHED_INFO value) => m_Result.TrySetResult(value));
        m_DeviceDisconnected.Register(m_ProcessIPC);
        m_DeviceConnected.Register(m_ProcessIPC);

        Assert.True(m_USBListener.Create(port));
        Assert.True(m_Binder.Create(m_USBListener, VID, PID));

        string bin = AppContext.BaseDirectory;
        using var updater = Process.Start(new ProcessStartInfo("dotnet",
            ["exec", "--runtimeconfig", Path.Combine(bin, "QEFOTA.Tests.runtimeconfig.json"), Path.Combine(bin, "QuantumFWUpdater.dll")])
        {
            Environment = { ["QE_DEVICE_LIST"] = list },
            UseShellExecute = false,
        });
        Assert.True(m_Result.Task.Wait(TimeSpan.FromSeconds(60)), "the updater reported no result");
        Assert.True(updater!.WaitForExit(10000));
        return m_Result.Task.Result;
    }

    public void Dispose()
    {
        m_Binder.Destroy();
        m_USBListener.Destroy();
        m_DeviceConnected.Unregister();
        m_DeviceDisconnected.Unregister();
        m_Finished.Unregister(m_ProcessIPC);
        m_ChipFinished.Unregister(m_ProcessIPC);
        m_ChipProgress.Unregister(m_ProcessIPC);
        m_ChipStarted.Unregister(m_ProcessIPC);
        m_StatusInfo.Unregister(m_ProcessIPC);
        m_StartInfo.Unregister(m_ProcessIPC);
        m_ProcessIPC.Stop();
        m_IPCService.Destroy();
        m_Config.Uninitialize();
        QEIPC.Global.Uninitialize();
        QESHM.Global.Uninitialize();
        QEDebug.Log.Uninitialize();
        Directory.Delete(m_Folder, true);
    }

    /// <summary>
    /// The headset's USB device as the service's product sees it: its HID interface arriving and
    /// leaving goes to the updater, as the product's FOTADeviceReady/NotReady do.
    /// </summary>
    private sealed class HeadsetBinder(FirmwarePassTests test) : QEUSB.Binder
    {
        private readonly HeadsetDevice m_Device = new(test);

        protected override void OnDeviceConnected(IntPtr hDevice)
        {
            m_Device.Unbind();
            m_Device.Bind(hDevice);
        }

        public new void Destroy()
        {
            m_Device.Unbind();
            base.Destroy();
        }
    }

    private sealed class HeadsetDevice(FirmwarePassTests test) : QEUSB.Device
    {
        protected override void OnHIDDeviceConnected(string hidDeviceID, uint mediaInterface, ushort usagePage, ushort usage)
        {
            test.m_DeviceConnected.Set(new FOTA_DEVICE_CONNECT { DevicePath = hidDeviceID, VID = VID, PID = PID });
        }

        protected override void OnHIDDeviceDisconnected(string hidDeviceID)
        {
            test.m_DeviceDisconnected.Set(new FOTA_DEVICE_DISCONNECT(hidDeviceID));
        }
    }
}
