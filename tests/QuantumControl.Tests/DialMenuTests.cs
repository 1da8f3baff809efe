using System.Diagnostics;
using QECommon;
using Xunit;
using static FeatureRoute.FRBSControlFeature;

namespace QuantumControl.Tests;

// The base station's dial against the service and the control program, each started as its own process: the
// device sends its dial reports, the service moves its radial menu and sets the volume on the product, and the
// overlay's shown text (read back from the UI engine's log) follows: primary menu, volume page, the new volume.
public sealed class DialMenuTests : IDisposable, IConfigListener, IBSFeatureRouteListened
{
    private const string DEVICE_PATH = "/dev/hid-dial-test";
    private const string DIAL_REPORT = "8600DD03000100070000A00F0200";
    private readonly string m_Root = Directory.CreateTempSubdirectory("dial-menu-").FullName;
    private readonly string m_List;

    public DialMenuTests()
    {
        m_List = Path.Combine(m_Root, "devices.txt");
        File.WriteAllText(m_List,
            $"hid 0x0ECB 0x2127 {DEVICE_PATH} usagepage=0xFF12 usage=1 serial=DIAL1 v3.53=01\n"
            + "render 0x0ECB 0x2127 dial-render default=1 volume=40\n"
            + "render 0x0ECB 0x2127 dial-chat\n"
            + "capture 0x0ECB 0x2127 dial-capture default=1\n");
    }

    public void Dispose()
    {
        Directory.Delete(m_Root, true);
    }

    [Fact]
    public void DialEventsMoveThroughTheMenusAndSetTheVolumeOnTheProduct()
    {
        string uiLog = Path.Combine(m_Root, "tmp", "QuantumENGINE", "QuantumOSCStateUI.log");
        using Process service = Start("QuantumService", true);
        Assert.Contains("Service started", ReadUntil(service, "Service started"));
        var config = new QEConfig.Client();
        var client = new QEIPC.Client();
        var channel = new ClientIPC();
        var route = new Client(this);
        Process? overlay = null;
        try
        {
            config.Initialize();
            Assert.True(config.Start(this));
            Assert.True(client.Create(config.IPCPort, "dial-menu-test", "test"));
            Assert.True(channel.Start(client, "Q950BaseStation/USB\\VID_0ECB&PID_2127"));
            route.Register(channel);
            route.SetControlMode(new CONTROL_MODE { Mode = BSControlMode.RADIAL });

            overlay = Start("QuantumControl", false);
            WaitFor(uiLog, "Views.SBattery");
            Thread.Sleep(1000);

            Dial("0301");       // the primary menu opens on its first item
            WaitFor(uiLog, "SPrimaryMenuView+SInnerCircle+SContent+SInnerCircleContent/SIdle", "\"VOLUME\"");
            Dial("0100");
            Dial("0200");       // a short press opens the volume's page
            WaitFor(uiLog, "enter QuantumControl.Views.PageAnimator SToSecondaryMenu");
            WaitFor(uiLog, "SVolumeContent/SIdle", "\"40\"");
            Dial("0301");       // one step clockwise: the product's volume, as the service reports it, is shown
            WaitFor(uiLog, "SVolumeContent/SIdle", "\"42\"");
        }
        finally
        {
            overlay?.Kill();
            overlay?.WaitForExit();
            route.Unregister();
            channel.Stop();
            client.Destroy();
            config.Stop();
            config.Uninitialize();
            service.StandardInput.WriteLine("exit");
            if (!service.WaitForExit(20000))
                service.Kill();
        }
    }

    // Each program runs with the device list, temp folder (logs) and service data folder of this test.
    private Process Start(string program, bool console)
    {
        var info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, program))
        {
            UseShellExecute = false,
            RedirectStandardInput = console,
            RedirectStandardOutput = console,
        };
        info.Environment["QE_DEVICE_LIST"] = m_List;
        info.Environment["TMPDIR"] = Directory.CreateDirectory(Path.Combine(m_Root, "tmp")).FullName;
        info.Environment["QE_SERVICE_DATA_ROOT"] = Path.Combine(m_Root, "data");
        return Process.Start(info)!;
    }

    private static string ReadUntil(Process process, string part)
    {
        string line = string.Empty;
        while (!line.Contains(part) && process.StandardOutput.ReadLine() is string next)
            line = next;
        return line;
    }

    private void Dial(string action)
    {
        File.AppendAllText(m_List + ".input", $"{DEVICE_PATH} {DIAL_REPORT}{action}\n");
        Thread.Sleep(300);
    }

    private static void WaitFor(string log, string part, string value = "")
    {
        DateTime end = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            if (File.Exists(log))
            {
                using var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                string text = new StreamReader(stream).ReadToEnd();
                if (text.Split('\n').Any(line => line.Contains(part) && line.Contains(value)))
                    return;
            }
            Assert.True(DateTime.UtcNow < end, $"no line with {part} {value}");
            Thread.Sleep(50);
        }
    }

    void IConfigListener.OnIPCPortChanged(ushort ipcPort) { }
    void IBSFeatureRouteListened.OnControlModeChanged(in CONTROL_MODE value) { }
    void IBSFeatureRouteListened.OnClassicItemChanged(in CLASSIC_ITEM value) { }
    void IBSFeatureRouteListened.OnRadialItemsChanged(in RADIAL_ITEMS value) { }
    void IBSFeatureRouteListened.OnClassicMacroSelectionChanged(in STRING value) { }
}
