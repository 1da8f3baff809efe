using QECommon;
using QEMISC;
using Xunit;
using static FeatureRoute.FRBSControlFeature;

namespace QuantumControl.Tests;

// The base station's dial against the running service and the control program that the service starts: the
// device sends its dial reports, the service moves its radial menu and sets the volume on the product, and the
// overlay's shown text (read back from the UI engine's log) follows: primary menu, volume page, the new volume. The
// headset's battery level, then its charging, shows on the overlay's status view with the image for it.
// Then the overlay bridge: the overlay reports its power state on connecting, the language set on the service reaches
// the overlay's window, a power state reported on the overlay's power channel reaches the service's listeners, a client
// that leaves with the cursor changed has the overlay reset the system cursors, and the base station unplugged reaches
// the overlay as its product offline.
public sealed class DialMenuTests : IConfigListener, IBSFeatureRouteListened
{
    private const string DEVICE_PATH = "/dev/hid-dial-test";
    private const string DIAL_REPORT = "8600DD03000100070000A00F0200";
    private const string UI_LOG = "QuantumOSCStateUI.log";

    [Fact]
    public void DialEventsMoveThroughTheMenusAndSetTheVolumeOnTheProduct()
    {
        using var run = new ProgramRun(
            $"hid 0x0ECB 0x2127 {DEVICE_PATH} usagepage=0xFF12 usage=1 serial=DIAL1 v3.53=01 v3.13=55\n"
            + "render 0x0ECB 0x2127 dial-render default=1 volume=40\n"
            + "render 0x0ECB 0x2127 dial-chat interface=2\n"
            + "capture 0x0ECB 0x2127 dial-capture default=1 interface=2\n");
        run.Environment["USER32_INPUT_LOG"] = Path.Combine(run.Root, "input.log");
        run.StartService();
        var config = new QEConfig.Client();
        var client = new QEIPC.Client();
        var channel = new ClientIPC();
        var route = new Client(this);
        try
        {
            config.Initialize();
            Assert.True(config.Start(this));
            Assert.True(client.Create(config.IPCPort, "dial-menu-test", "test"));
            Assert.True(channel.Start(client, "Q950BaseStation/USB\\VID_0ECB&PID_2127"));
            route.Register(channel);
            route.SetControlMode(new CONTROL_MODE { Mode = BSControlMode.RADIAL });

            run.WaitFor(UI_LOG, "Views.SBattery");
            run.WaitFor(UI_LOG, "SStatusView/SIdle", "res/battery/battery_80.png");     // the headset's 85 %
            File.AppendAllText(run.DeviceList + ".input", $"{DEVICE_PATH} 8600DD030001000600000D000100D5\n");   // feature 13: charging, 85 %
            run.WaitFor(UI_LOG, "SStatusView/SIdle", "res/battery/charging_battery_80.png");
            run.WaitFor("QuantumServer.log", "OnPowerStateChanged state=POWER_WEAKUP");   // the overlay's own report on connecting
            Thread.Sleep(1000);

            Dial(run, "0301");       // the primary menu opens on its first item
            run.WaitFor(UI_LOG, "SPrimaryMenuView+SInnerCircle+SContent+SInnerCircleContent/SIdle", "\"VOLUME\"");
            Dial(run, "0100");
            Dial(run, "0200");       // a short press opens the volume's page
            run.WaitFor(UI_LOG, "enter QuantumControl.Views.PageAnimator SToSecondaryMenu");
            run.WaitFor(UI_LOG, "SVolumeContent/SIdle", "\"40\"");
            Dial(run, "0301");       // one step clockwise: the product's volume, as the service reports it, is shown
            run.WaitFor(UI_LOG, "SVolumeContent/SIdle", "\"42\"");

            var app = new ClientIPC();
            Assert.True(app.Start(client, "QE_SERVICE_APP"));
            int switched = run.WaitFor(UI_LOG, "dynamic text");
            new APPLanguageCodeProp.Client().Set(app, new STRING("ja"));
            run.WaitFor(UI_LOG, "dynamic text", times: switched + 1);
            app.Stop();

            // A client that leaves with the cursor changed: the service has the overlay reset the system cursors.
            var other = new QEIPC.Client();
            var cursor = new ClientIPC();
            Assert.True(other.Create(config.IPCPort, "dial-cursor-test", "test"));
            Assert.True(cursor.Start(other, "QE_CURSOR"));
            new IsCursorModifiedProp.Client().Set(cursor, 1);
            Thread.Sleep(300);
            cursor.Stop();
            other.Destroy();
            run.WaitFor(Path.Combine(run.Root, "input.log"), "spi action=0x0057");

            var power = new ClientIPC();
            Assert.True(power.Start(client, "QE_OSC_POWER_STATE_LISTEN"));
            new PCPowerStateProp.Client().Set(power, new POWER_STATE { eState = QEPowerState.POWER_SLEEP });
            run.WaitFor("QuantumServer.log", "OnPowerStateChanged state=POWER_SLEEP");
            power.Stop();

            File.WriteAllText(run.DeviceList, string.Empty);      // the base station unplugged
            run.WaitFor("QuantumControl.log", "OnProductOffline");
            Assert.Equal(0, run.WaitFor("QuantumControl.log", "Failed to load", times: 0));
        }
        finally
        {
            route.Unregister();
            channel.Stop();
            client.Destroy();
            config.Stop();
            config.Uninitialize();
        }
    }

    private static void Dial(ProgramRun run, string action)
    {
        File.AppendAllText(run.DeviceList + ".input", $"{DEVICE_PATH} {DIAL_REPORT}{action}\n");
        Thread.Sleep(300);
    }

    void IConfigListener.OnIPCPortChanged(ushort ipcPort) { }
    void IBSFeatureRouteListened.OnControlModeChanged(in CONTROL_MODE value) { }
    void IBSFeatureRouteListened.OnClassicItemChanged(in CLASSIC_ITEM value) { }
    void IBSFeatureRouteListened.OnRadialItemsChanged(in RADIAL_ITEMS value) { }
    void IBSFeatureRouteListened.OnClassicMacroSelectionChanged(in STRING value) { }
}
