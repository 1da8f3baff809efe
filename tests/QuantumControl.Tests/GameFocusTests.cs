using System.Collections.Concurrent;
using QECommon;
using QECommon.Feature;
using QEService;
using QuantumOSC.Features;
using Xunit;

namespace QuantumControl.Tests;

// Game detection between the service and the control program, each started as its own process: two custom games
// added through the service's game-detection channel; when the window of one game's process has the focus, the
// control program reports it and the service switches to the profile linked to that game.
public sealed class GameFocusTests : IConfigListener, IPropListened<ProfileCurrentPresetProp, STRING>
{
    private readonly BlockingCollection<string> m_CurrentPresets = new();

    [Fact]
    public void TheFocusOfALinkedGameSwitchesTheServiceToItsProfile()
    {
        using var run = new ProgramRun(string.Empty);
        string foreground = Path.Combine(run.Root, "foreground");
        File.WriteAllText(foreground, string.Empty);
        run.Environment["USER32_FOREGROUND"] = foreground;
        string first = CreateGame(run.Root, "First");
        string second = CreateGame(run.Root, "Second");
        PROFILE_PRESET_DATA linked = ProfilePreset.PRESETS[1];
        run.StartService();
        run.StartControl();

        var config = new QEConfig.Client();
        var client = new QEIPC.Client();
        var profileChannel = new ClientIPC();
        var currentPreset = new ProfileCurrentPresetProp.Client();
        var games = new GameDetectionAppClientIPC();
        var added = new BlockingCollection<string>();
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
                OnGameInfoUpdated = (in GAME_INFO _) => { },
                OnCloudAppConfigChanged = (in STRING _) => { },
                OnRescanGameInfoListControlAck = () => { },
                OnAddGameResponse = (in ADD_GAME_RESP _) => { },
                OnRemoveGameResponse = (in STRING_LIST _) => { },
            }));
            games.ExecuteAddAppGame(Game(first, linked.Id));
            games.ExecuteAddAppGame(Game(second, string.Empty));
            Assert.True(added.TryTake(out string? path, 20000));
            Assert.Equal(first, path);
            Assert.True(added.TryTake(out path, 20000));
            Assert.Equal(second, path);
            Assert.DoesNotContain(linked.Name, m_CurrentPresets);
            run.WaitFor("QuantumControl.log", "[WindowFocus] Monitor started");

            var game = run.Start(first, false, "60");
            File.WriteAllText(foreground, game.Id.ToString());

            DateTime end = DateTime.UtcNow.AddSeconds(30);
            while (!m_CurrentPresets.Contains(linked.Name))
            {
                Assert.True(DateTime.UtcNow < end, "the profile did not switch");
                Thread.Sleep(100);
            }
        }
        finally
        {
            games.Stop();
            currentPreset.Unsubscribe(profileChannel);
            profileChannel.Stop();
            client.Destroy();
            config.Stop();
            config.Uninitialize();
        }
    }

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
        File.Copy("/bin/sleep", path);
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return path;
    }

    void IConfigListener.OnIPCPortChanged(ushort ipcPort) { }
    void IPropListened<ProfileCurrentPresetProp, STRING>.OnChanged(in STRING value) => m_CurrentPresets.Add(value.Name);
}
