using QECommon;
using QESUI;
using QuantumControl.Features;
using QuantumControl.Products;
using Xunit;
using static FeatureRoute.FRBSControlFeature;

namespace QuantumControl.Tests;

// The base station's overlay window driven as the base station drives it, on the UI state engine; what it
// shows is read back from the engine's log: enabled, the volume's configuration page opened from the
// radial menu, then the volume that the product reports, a system action put on the radial menu, and the
// microphone's page while another feature is not ready.
public sealed class OverlayMenuTests
{
    private static readonly string s_Log = Path.Combine(Path.GetTempPath(), $"overlay-{Environment.ProcessId}.log");

    [Fact]
    public void TheVolumePageOfTheMenuShowsTheVolumeThatTheProductReports()
    {
        File.Delete(s_Log);
        Assert.True(QESUI.Global.Initialize(s_Log));
        var engine = new SUIEngine();
        Assert.True(engine.Create());
        Assert.True(engine.Start(10, SUIClass<SVolumeValue>.ID.GetID()));
        var window = new SUIWindow();
        try
        {
            Assert.True(window.Create(engine, (IntPtr)1, QBaseStation.OverlayWindow.ID));
            QBaseStation.OverlayWindow overlay = window.GetRootObject<QBaseStation.OverlayWindow>();

            overlay.Enable(new OVERLAY_ENABLE { Enable = true });
            WaitForLine("enter QuantumControl.Products.QBaseStation+OverlayWindow SEnabled");

            overlay.Interface.ShowPage(new OVERLAY_PAGE_SHOW
            {
                Mode = BSControlMode.RADIAL,
                PageMode = PageShowMode.CONFIG,
                ProviderType = BSControlProviderType.TYPE_Q950,
                Feature = BSControlFeature.RENDER_VOLUME,
            });
            WaitForLine("enter QuantumControl.Views.PageAnimator SToSecondaryMenu");

            overlay.Interface.SetRenderVolume(BSControlProviderType.TYPE_Q950, 0.42f);
            WaitForLine("text QuantumControl.Features.SVolumeContent/SIdle", "\"42\"");
            Assert.Contains(LinesOf("SVolumeContent/SIdle Locator"), line => line.EndsWith("res/volume_mid.png"));

            // A system action put on the radial menu is named by its feature.
            overlay.Interface.RadialItems(new RADIAL_ITEMS { Features = [new CONTROL_FEATURE
            {
                ProviderType = BSControlProviderType.TYPE_SYSTEM,
                FeatureID = BSControlFeature.SYSTEM_MOUSE_SCROLL,
                Icon = string.Empty,
            }] });
            WaitForLine("SInnerCircleContent/SIdle", "\"MOUSE SCROLL\"");

            // The microphone's page stays usable when another feature of the product is not ready.
            overlay.Interface.ShowPage(new OVERLAY_PAGE_SHOW
            {
                Mode = BSControlMode.RADIAL,
                PageMode = PageShowMode.CONFIG,
                ProviderType = BSControlProviderType.TYPE_Q950,
                Feature = BSControlFeature.CAPTURE_MIC_GAIN,
            });
            overlay.Interface.UpdateFeatureState(BSControlProviderType.TYPE_Q950, new FEATURE_STATE { Feature = BSControlFeature.RENDER_VOLUME, Ready = 0 });
            overlay.Interface.SetMicVolume(BSControlProviderType.TYPE_Q950, 0.3f);
            WaitForLine("text QuantumControl.Features.SMicrophoneContent/SIdle", "\"30\"");
        }
        finally
        {
            window.Destroy();
            engine.Stop();
            engine.Destroy();
        }
    }

    private static List<string> LinesOf(string part)
    {
        using var stream = new FileStream(s_Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd().Split('\n').Where(line => line.Contains(part)).ToList();
    }

    private static void WaitForLine(string part, string value = "")
    {
        DateTime end = DateTime.UtcNow.AddSeconds(10);
        while (!LinesOf(part).Any(line => line.Contains(value)))
        {
            Assert.True(DateTime.UtcNow < end, $"no line with {part} {value}");
            Thread.Sleep(20);
        }
    }
}
