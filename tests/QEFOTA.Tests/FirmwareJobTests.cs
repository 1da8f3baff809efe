/*
 * Runs the built service program as a child process inside a private temp folder, connects to it
 * as an IPC client and drives a firmware update from start to end. The constructor starts the
 * service, waits for its start line, learns the IPC port through a config client, then subscribes
 * to the product channel and to the status, progress and finished props of QE_FOTA_CONTROL. Update
 * writes the headset into the device list file, waits until the product is ready, sends the start
 * command and blocks on the finished notification. Dispose undoes all of this in reverse.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using QECommon;
using QECommon.FOTA;
using Xunit;

namespace QEFOTA.Tests;

/// <summary>
/// The service's firmware job as a client runs it: the service runs as its program, a listed HID V3
/// headset comes online, and a client of QE_FOTA_CONTROL asks for its update with a firmware file.
/// The service starts the updater beside it and relays its progress and result to the client.
/// </summary>
public sealed class FirmwareJobTests : IDisposable, IConfigListener,
    IPropListened<FOTAControllerProgressProp, float>, IPropListened<FOTAControllerStatusProp, FOTA_STATUS_INFO>
{
    // The headset: the USB dongle of a wireless HID V3 headset (product Q850Proxy, firmware product Q850);
    // firmware packets of 64 bytes, bursts of 8, 1 ms apart.
    private const string PRODUCT = "Q850";
    /// <summary>
    /// Template for the device list file: string.Format puts the test's firmware attributes in
    /// place of {0}, so "fwsize=3000" ends the first device line with that text, and each device
    /// line ends in a newline.
    /// </summary>
    private const string HEADSET = "hid 0x0ECB 0x219A /dev/hid-fota-dongle usagepage=0xFF12 usage=1 serial=FOTA1"
        + " v3.2816=4000 v3.2817=08 v3.2819=0100 {0}\n"
        + "render 0x0ECB 0x219A fota-game interface=0\nrender 0x0ECB 0x219A fota-chat interface=2\ncapture 0x0ECB 0x219A fota-mic interface=2\n";

    /// <summary>
    /// On Unix, Environment.SetEnvironmentVariable changes only the runtime's own copy, so native
    /// code that reads the process environment also needs setenv.
    /// </summary>
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder, service process
    /// and client, and Dispose deletes the folder.
    /// </summary>
    private readonly string m_Folder = Directory.CreateTempSubdirectory("fota").FullName;
    private readonly Process m_Service;
    private readonly QEIPC.Client m_IPC = new();
    private readonly ClientIPC m_Control = new();
    private readonly ClientIPC m_ProductIPC = new();
    private readonly Products m_Products = new();
    private readonly FOTAControllerStartCmd.Client m_Start = new();
    private readonly FOTAControllerStatusProp.Client m_Status = new();
    private readonly FOTAControllerProgressProp.Client m_Progress = new();
    private readonly FOTAFinishedProp.Client m_Finished = new();
    private readonly List<float> m_ProgressList = new();
    private readonly List<FOTAState> m_States = new();
    /// <summary>
    /// Completed by the first finished notification; TrySetResult ignores any later ones.
    /// </summary>
    private readonly TaskCompletionSource<FOTAState> m_Result = new();

    public FirmwareJobTests()
    {
        // The service and the updater that it starts share this client's scope, and the run's folder and devices.
        Environment.SetEnvironmentVariable("QE_SHM_SCOPE", $"fota{Environment.ProcessId}");
        Assert.Equal(0, setenv("QE_SHM_SCOPE", $"fota{Environment.ProcessId}", 1));
        // With an empty list no device exists until Update writes the headset.
        File.WriteAllText(Path.Combine(m_Folder, "devices.txt"), "");

        // the service's output beside this one: tests/QEFOTA.Tests/bin/<configuration>/<framework>/
        var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        // Five steps up from the <framework> folder: configuration, bin, QEFOTA.Tests, tests, then
        // the repository root.
        string root = output.Parent!.Parent!.Parent!.Parent!.Parent!.FullName;
        string program = Path.Combine(root, "004_QECommon", "service", "bin", output.Parent.Name, output.Name, "QuantumService");
        // TMPDIR, the device list and the data root keep the service inside the run's folder;
        // standard input is redirected so Dispose can send it "exit".
        m_Service = Process.Start(new ProcessStartInfo(program)
        {
            Environment = { ["TMPDIR"] = Directory.CreateDirectory(Path.Combine(m_Folder, "tmp")).FullName, ["QE_DEVICE_LIST"] = Path.Combine(m_Folder, "devices.txt"), ["QE_SERVICE_DATA_ROOT"] = Path.Combine(m_Folder, "data") },
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        })!;
        string? line;
        // Skips output until the start line; if the stream ends first, line is null and the next
        // assertion fails.
        while ((line = m_Service.StandardOutput.ReadLine()) != null && !line.StartsWith("Service started."))
        {
        }
        Assert.True(line != null, "the service did not start");
        // The rest of the output is read in the background so the child never blocks on a full
        // pipe.
        _ = m_Service.StandardOutput.ReadToEndAsync();

        Assert.True(QESHM.Global.Initialize(Path.Combine(m_Folder, "client-shm.log")));
        Assert.True(QEIPC.Global.Initialize(Path.Combine(m_Folder, "client-ipc.log")));
        // The config client only serves to read the service's IPC port, so it is stopped once the
        // IPC client exists.
        var config = new QEConfig.Client();
        config.Initialize();
        Assert.True(config.Start(this));
        Assert.True(m_IPC.Create(config.IPCPort, "FOTAJobTests", "QE_FOTA_TEST", true));
        config.Stop();
        config.Uninitialize();
        Assert.True(m_ProductIPC.Start(m_IPC, ProductManagement.IPC_PATH));
        Assert.True(m_Products.Subscribe(m_ProductIPC));
        Assert.True(m_Control.Start(m_IPC, "QE_FOTA_CONTROL"));
        Assert.True(m_Status.Subscribe(m_Control, this));
        Assert.True(m_Progress.Subscribe(m_Control, this));
        m_Finished.Bind((in OTA_FINISHED_NOTIFICATION_INFO value) => m_Result.TrySetResult(value.State));
        m_Finished.Register(m_Control);
    }

    [Fact]
    public void ListedHeadsetTakesTheWholeFirmwareThroughTheService()
    {
        // A fixed seed gives the same 3000 bytes on each run, and the final check compares them
        // byte for byte with what the device received.
        var firmware = new byte[3000];
        new Random(7).NextBytes(firmware);
        string file = Path.Combine(m_Folder, "firmware.bin");
        File.WriteAllBytes(file, firmware);
        string received = Path.Combine(m_Folder, "received.bin");

        // fwout names the file that the device entry writes the received firmware into, read back
        // at the end of the test.
        Assert.Equal(FOTAState.FOTA_FINISHED, Update(file, $"fwsize={firmware.Length} fwout={received}"));

        lock (m_ProgressList)
        {
            // The last progress value is exactly 100, and the list equals its own sorted copy, so
            // progress never went down.
            Assert.Equal(100f, m_ProgressList[^1]);
            Assert.Equal(m_ProgressList.Order(), m_ProgressList);
        }
        lock (m_States) Assert.Contains(FOTAState.FOTA_STARTED, m_States);
        Assert.Equal(firmware, File.ReadAllBytes(received));
    }

    [Fact]
    public void MissingFirmwareFileEndsTheJobInError()
    {
        // A file that is not there has an empty hash, so the service starts the updater, whose data
        // provider cannot open the file: the chip fails and the service reports the error.
        Assert.Equal(FOTAState.FOTA_ERROR, Update(Path.Combine(m_Folder, "missing.bin"), "fwsize=3000"));
        lock (m_States) Assert.Contains(FOTAState.FOTA_STARTED, m_States);
    }

    private FOTAState Update(string firmwareFile, string firmwareAttributes)
    {
        // Writing the headset into the list file is what brings it online for the service; each
        // call replaces the whole file.
        File.WriteAllText(Path.Combine(m_Folder, "devices.txt"), string.Format(HEADSET, firmwareAttributes));
        PRODUCT_INFO product = default;
        // Waits up to ten seconds for a READY product whose type is PRODUCT plus "Proxy"; its
        // DeviceID goes into the start command.
        Assert.True(SpinWait.SpinUntil(() => m_Products.TryGet(PRODUCT + "Proxy", out product), 10000), "the headset is not ready");

        m_Start.Set(m_Control, new FOTA_CLIENT_START_INFO
        {
            ProductName = PRODUCT,
            DeviceID = product.DeviceID,
            PackagePath = firmwareFile,
            PackageHash = UtilEncrypt.ComputeSHA256(firmwareFile),
            eChipGroupType = ChipGroupType.CHIP_PROXY,
        });
        Assert.True(m_Result.Task.Wait(TimeSpan.FromSeconds(60)), "the service reported no result");
        return m_Result.Task.Result;
    }

    /// <summary>
    /// Appended under the same lock that the test takes when it reads the list.
    /// </summary>
    void IPropListened<FOTAControllerProgressProp, float>.OnChanged(in float value)
    {
        lock (m_ProgressList) m_ProgressList.Add(value);
    }

    void IPropListened<FOTAControllerStatusProp, FOTA_STATUS_INFO>.OnChanged(in FOTA_STATUS_INFO value)
    {
        lock (m_States) m_States.Add(value.eState);
    }

    public void OnIPCPortChanged(ushort ipcPort)
    {
    }

    /// <summary>
    /// Undoes the constructor in reverse: props and channels before the IPC client, then "exit" to
    /// the service with a kill after 30 seconds, then the client globals, and the folder last.
    /// </summary>
    public void Dispose()
    {
        m_Finished.Unregister(m_Control);
        m_Progress.Unsubscribe(m_Control);
        m_Status.Unsubscribe(m_Control);
        m_Control.Stop();
        m_Products.Unsubscribe(m_ProductIPC);
        m_ProductIPC.Stop();
        m_IPC.Destroy();
        m_Service.StandardInput.WriteLine("exit");
        if (!m_Service.WaitForExit(30000))
        {
            m_Service.Kill();
        }
        QEIPC.Global.Uninitialize();
        QESHM.Global.Uninitialize();
        Directory.Delete(m_Folder, true);
    }

    /// <summary>The products ready, as the service's product management channel tells them.</summary>
    private sealed class Products : ProductManagement.BaseListener
    {
        private readonly List<PRODUCT_INFO> m_Ready = new();

        public bool TryGet(string productType, out PRODUCT_INFO product)
        {
            // Find gives a default PRODUCT_INFO when nothing matches, so a null DeviceID means no
            // ready product of that type.
            lock (m_Ready) product = m_Ready.Find(p => p.ProductType == productType);
            return product.DeviceID != null;
        }

        private void Update(in PRODUCT_INFO device)
        {
            string id = device.DeviceID;
            lock (m_Ready)
            {
                // Each event first drops the device's entry and adds it back only when READY, so a
                // device appears at most once and an offline or not-ready event removes it.
                m_Ready.RemoveAll(p => p.DeviceID == id);
                if (device.eStatus == DeviceStatus.READY) m_Ready.Add(device);
            }
        }

        protected override void OnProductOnline(in PRODUCT_INFO device) => Update(device);

        protected override void OnProductOffline(in PRODUCT_INFO device) => Update(device);

        protected override void OnProductReady(in PRODUCT_INFO device) => Update(device);

        protected override void OnProductNotReady(in PRODUCT_INFO device) => Update(device);

        protected override void OnProductList(PRODUCT_INFO[] deviceList, uint validCount)
        {
            // Only the first validCount entries of the array hold devices.
            for (int i = 0; i < validCount; i++) Update(deviceList[i]);
        }
    }
}
