/*
 * Sets up the service side of QE_GAME_DETECTION_CONTROL in process, with a snapshot of two custom
 * games and callbacks that queue the reported paths. It then starts DetectorManager as a client on
 * the same port. After the detector is enabled, the test waits until the second game is reported
 * installed, deletes its file and expects that path to be reported uninstalled. The finally block
 * stops the client side before the channel, processor and service.
 */
using System.Collections.Concurrent;
using QECommon;
using QECommon.Feature;
using QuantumOSC.Features;
using Xunit;

namespace QuantumControl.Tests;

// The control program's game detection against the service's game detection channel, over the IPC stand-in:
// the service lists custom games and enables the detector; a game taken from disk is reported uninstalled.
public sealed class DetectorReportTests : IDisposable
{
    private readonly string m_Root = Directory.CreateTempSubdirectory("gd-report-").FullName;

    public void Dispose() => Directory.Delete(m_Root, true);

    [Fact]
    public void ACustomGameGoneFromDiskIsReportedToTheService()
    {
        // Each game is a small file in its own folder under the test's root; only the second is
        // deleted.
        string first = CreateExecutable("First", "first.exe");
        string second = CreateExecutable("Second", "second.exe");
        var installed = new BlockingCollection<string>();
        var uninstalled = new BlockingCollection<string>();

        var service = new QEIPC.Service();
        ushort port = 0;
        Assert.True(service.Create(ref port));
        var processor = new MessageProcessor();
        var channel = new AsyncServiceIPC(processor);
        var control = new GameDetectionControlServiceIPC();
        // The callbacks feed BlockingCollections, which the test takes from with a timeout.
        control.Register(channel, new GameDetectionControlStateSnapshot
        {
            GameInfoList = new GAME_INFO_LIST { GameInfoList = [CustomGame(first), CustomGame(second)] },
            CloudControlConfig = new STRING(string.Empty),
        }, new GameDetectionControlServiceCallbacks
        {
            OnAddControlGame = (in GAME_INFO game) => installed.Add(game.Path),
            OnUninstalledGame = (in STRING path) => uninstalled.Add(path.Name),
            OnRescanGameInfoListManageAck = () => { },
        });
        Assert.True(channel.Start(service, "QE_GAME_DETECTION_CONTROL"));
        Assert.True(processor.Start());

        var client = new QEIPC.Client();
        Assert.True(client.Create(port, "detector-report-test", "test"));
        var detectors = new DetectorManager();
        try
        {
            Assert.True(detectors.Start(client));
            control.NotifyDetectorEnabled(1);
            // The detector reports each game that it watches and finds on disk: the second one is watched from then on.
            string? path;
            // Reports may also come for the first game, so they are drained until the second path
            // appears, and each take waits up to 20 seconds.
            do
                Assert.True(installed.TryTake(out path, 20000), "the watched game was not reported installed");
            while (path != second);

            File.Delete(second);

            // The uninstalled callback gets the path in a STRING, whose Name must be the deleted
            // file's full path.
            Assert.True(uninstalled.TryTake(out path, 20000));
            Assert.Equal(second, path);
        }
        finally
        {
            detectors.Stop();
            detectors.Dispose();
            client.Destroy();
            channel.Stop();
            control.Unregister(channel);
            processor.Stop();
            service.Destroy();
        }
    }

    /// <summary>
    /// The custom platform name marks the entry as a custom game; the other text fields are empty
    /// and no relocate paths are given.
    /// </summary>
    private static GAME_INFO CustomGame(string path) => new()
    {
        Name = Path.GetFileNameWithoutExtension(path),
        Path = path,
        GamePlatform = CustomStrategy.PLATFORM_NAME,
        LinkedProfileId = string.Empty,
        ArtPath = string.Empty,
        ArtHash = string.Empty,
        RelocatePathList = [],
    };

    private string CreateExecutable(string folder, string name)
    {
        string path = Path.Combine(m_Root, folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, "exe");
        return path;
    }
}
