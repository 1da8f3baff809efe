using System.Collections.Concurrent;
using QuantumOSC.Features;
using Xunit;

namespace QuantumControl.Tests;

// Custom games: the detector watches the executables that it is given and reports one that goes from disk.
public sealed class CustomStrategyTests : IDisposable
{
    private readonly string m_Root = Directory.CreateTempSubdirectory("gd-custom-").FullName;
    private readonly BlockingCollection<GameDetectionEvent> m_Events = new();

    public void Dispose() => Directory.Delete(m_Root, true);

    [Fact]
    public void AGameRemovedFromDiskIsReportedUninstalled()
    {
        string first = CreateExecutable("First", "first.exe");
        string second = CreateExecutable("Second", "second.exe");
        var detector = new GDDetector(onChanged => new CustomStrategy(onChanged), (e, _) => m_Events.Add(e), COLLECTION_TYPE.FILE);
        Assert.True(detector.Start());
        try
        {
            detector.WatchGamePath(first);
            detector.WatchGamePath(second);

            File.Delete(first);

            GameDetectionEvent removed = NextEvent(e => e is UninstalledGameDetectionEvent);
            Assert.Equal(first, removed.GamePath);
            Assert.Equal(CustomStrategy.PLATFORM_NAME, removed.Platform);
            Assert.DoesNotContain(m_Events, e => e is UninstalledGameDetectionEvent && e.GamePath == second);
        }
        finally
        {
            detector.Stop();
        }
    }

    private string CreateExecutable(string folder, string name)
    {
        string path = Path.Combine(m_Root, folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, "exe");
        return path;
    }

    private GameDetectionEvent NextEvent(Func<GameDetectionEvent, bool> match)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(20);
        while (m_Events.TryTake(out GameDetectionEvent? e, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero))
        {
            if (match(e))
            {
                return e;
            }
        }
        throw new TimeoutException("no such event");
    }
}
