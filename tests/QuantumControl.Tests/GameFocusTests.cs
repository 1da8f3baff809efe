/*
 * Starts the service with an empty device list, then drives game detection over IPC. The channel's
 * callbacks feed blocking collections that the test takes from with timeouts, and each
 * current-preset notification arrives through the listener's OnChanged into m_CurrentPresets. The
 * order of steps matters: the profile subscription exists before the games are added, the watch on
 * the second game is seen in the log before its file is deleted, and the linked game gets the
 * focus only after its profile was checked not to be current yet.
 */
using System.Collections.Concurrent;
using QECommon;
using QECommon.Feature;
using QEService;
using QuantumOSC.Features;
using Xunit;

namespace QuantumControl.Tests;

// Game detection between the running service and the control program that the service starts: two custom games
// added through the service's game-detection channel are watched; one taken from disk is reported uninstalled; a
// rescan is answered; when the window of the other game's process has the focus, the control program reports it
// and the service switches to the profile linked to that game.
public sealed class GameFocusTests : IConfigListener, IPropListened<ProfileCurrentPresetProp, STRING>
{
    /// <summary>
    /// Added to from the IPC listener's callback while the test thread reads it, hence a concurrent
    /// collection. Nothing takes from it, so every reported preset name stays in it for the
    /// Contains checks.
    /// </summary>
    private readonly BlockingCollection<string> m_CurrentPresets = new();

    [Fact]
    public void GamesAreWatchedAndTheFocusOfALinkedGameSwitchesTheServiceToItsProfile()
    {
        using var run = new ProgramRun(string.Empty);
        string foreground = Path.Combine(run.Root, "foreground");
        File.WriteAllText(foreground, string.Empty);
        // Must be set before StartService, because ProgramRun copies Environment into each process
        // only when it starts it.
        run.Environment["USER32_FOREGROUND"] = foreground;
        string first = CreateGame(run.Root, "First");
        string second = CreateGame(run.Root, "Second");
        // The Id of this preset is linked to the first game; its Name is what the current-preset
        // notification reports once the switch happens.
        PROFILE_PRESET_DATA linked = ProfilePreset.PRESETS[1];
        run.StartService();

        var config = new QEConfig.Client();
        var client = new QEIPC.Client();
        var profileChannel = new ClientIPC();
        var currentPreset = new ProfileCurrentPresetProp.Client();
        var games = new GameDetectionAppClientIPC();
        var added = new BlockingCollection<string>();
        var updated = new BlockingCollection<GAME_INFO>();
        var rescanned = new BlockingCollection<bool>();
        try
        {
            config.Initialize();
            Assert.True(config.Start(this));
            Assert.True(client.Create(config.IPCPort, "game-focus-test", "test"));
            Assert.True(profileChannel.Start(client, "QE_PROFILE"));
            Assert.True(currentPreset.Subscribe(profileChannel, this));
            Assert.True(games.Start(client, new GameDetectionAppClientCallbacks
            {
                OnGameInfoListChanged = (in GAME_INFO_LIST _) => { },
                OnIsEnabledChanged = (in byte _) => { },
                OnIsOverlayVisibleChanged = (in byte _) => { },
                OnGameListViewTypeChanged = (in byte _) => { },
                OnGameInfoAdded = (in GAME_INFO game) => added.Add(game.Path),
                OnGameInfoDeleted = (in GAME_INFO _) => { },
                OnGameInfoUpdated = (in GAME_INFO game) => updated.Add(game),
                OnCloudAppConfigChanged = (in STRING _) => { },
                OnRescanGameInfoListControlAck = () => rescanned.Add(true),
                OnAddGameResponse = (in ADD_GAME_RESP _) => { },
                OnRemoveGameResponse = (in STRING_LIST _) => { },
            }));
            // The first game carries the preset's Id; the second gets an empty profile id, so Game
            // sets ProfileEnabled false for it.
            games.ExecuteAddAppGame(Game(first, linked.Id));
            games.ExecuteAddAppGame(Game(second, string.Empty));
            // The adds are expected back in the order sent, with 20 seconds allowed for each.
            Assert.True(added.TryTake(out string? path, 20000));
            Assert.Equal(first, path);
            Assert.True(added.TryTake(out path, 20000));
            Assert.Equal(second, path);
            // Checked at once, without waiting: adding a linked game must not by itself switch the
            // profile.
            Assert.DoesNotContain(linked.Name, m_CurrentPresets);
            // Deleting the file before this line appears could happen before the control program
            // watches the path, and the uninstall might then go unreported.
            run.WaitFor("QuantumControl.log", "[Focus] Watch GAME_DETECTION", second);

            File.Delete(second);
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            // Each TryTake waits up to 200 ms; updates for other games, or not yet marked
            // uninstalled, are dropped, and the loop fails only when the 30-second deadline
            // passes.
            while (!(updated.TryTake(out GAME_INFO game, 200) && game.Path == second && game.Uninstalled))
                Assert.True(DateTime.UtcNow < end, "the game taken from disk was not reported");
            games.ExecuteRescanGameInfoListControl();
            Assert.True(rescanned.TryTake(out _, 20000));

            // Runs the copied program with argument 60, so the process stays alive long enough,
            // and writes its process id into the foreground file so that its window counts as
            // focused.
            File.WriteAllText(foreground, run.Start(first, false, "60").Id.ToString());
            end = DateTime.UtcNow.AddSeconds(30);
            while (!m_CurrentPresets.Contains(linked.Name))
            {
                Assert.True(DateTime.UtcNow < end, "the profile did not switch");
                Thread.Sleep(100);
            }
        }
        finally
        {
            // Teardown in reverse order of setup, in finally so the channels close even when an
            // assertion fails.
            games.Stop();
            currentPreset.Unsubscribe(profileChannel);
            profileChannel.Stop();
            client.Destroy();
            config.Stop();
            config.Uninitialize();
        }
    }

    /// <summary>
    /// ProfileEnabled follows from the profile id alone: true only for a non-empty id.
    /// </summary>
    private static GAME_INFO Game(string path, string profileId) => new()
    {
        Name = Path.GetFileNameWithoutExtension(path),
        Path = path,
        GamePlatform = CustomStrategy.PLATFORM_NAME,
        LinkedProfileId = profileId,
        ProfileEnabled = profileId.Length > 0,
        ArtPath = string.Empty,
        ArtHash = string.Empty,
        RelocatePathList = [],
    };

    // A game is a program of its own: a copy of a small system program under the game's folder.
    private static string CreateGame(string root, string name)
    {
        string path = Path.Combine(root, "Games", name, name.ToLowerInvariant() + ".exe");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // The copied program runs and ends on its own, so the game needs no build of its own.
        File.Copy("/bin/sleep", path);
        // Read, write and execute for the user only, so that ProgramRun.Start can launch the copy.
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return path;
    }

    void IConfigListener.OnIPCPortChanged(ushort ipcPort) { }
    void IPropListened<ProfileCurrentPresetProp, STRING>.OnChanged(in STRING value) => m_CurrentPresets.Add(value.Name);
}
