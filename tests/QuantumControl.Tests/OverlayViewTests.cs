using QESUI;
using QuantumControl.Features;
using Xunit;

namespace QuantumControl.Tests;

// The overlay's volume page, on the UI state engine: what it shows is read back from the engine's log.
public sealed class OverlayViewTests
{
    private static readonly string s_Log = Path.Combine(Path.GetTempPath(), $"overlay-{Environment.ProcessId}.log");

    [Fact]
    public void TheVolumePageShowsTheVolumeAndTheIconOfItsLevel()
    {
        Assert.True(QESUI.Global.Initialize(s_Log));
        var engine = new SUIEngine();
        Assert.True(engine.Create());
        Assert.True(engine.Start(10, SUIClass<SVolumeValue>.ID.GetID()));
        var window = new SUIWindow();
        try
        {
            Assert.True(window.Create<SVolumeContent>(engine, (IntPtr)1));
            SVolumeContent page = window.GetRootObject<SVolumeContent>();

            page.Volume(42);
            string shown = WaitForLine("text QuantumControl.Features.SVolumeContent/SIdle", "\"42\"");
            Assert.Contains("\"42\"", shown);
            Assert.Contains(LinesOf("SVolumeContent/SIdle Locator"), line => line.EndsWith("res/volume_mid.png"));

            page.Muted(true);
            WaitForLine("SVolumeContent/SIdle Locator", "res/volume_mute.png");
        }
        finally
        {
            window.Destroy();
            engine.Stop();
            engine.Destroy();
        }
    }

    private static IEnumerable<string> LinesOf(string part)
    {
        using var stream = new FileStream(s_Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd().Split('\n').Where(line => line.Contains(part)).ToList();
    }

    private static string WaitForLine(string part, string value)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(10);
        do
        {
            string? line = LinesOf(part).LastOrDefault(l => l.Contains(value));
            if (line != null)
            {
                return line;
            }
            Thread.Sleep(20);
        }
        while (DateTime.UtcNow < end);
        throw new TimeoutException($"no line with {part} {value}");
    }
}
