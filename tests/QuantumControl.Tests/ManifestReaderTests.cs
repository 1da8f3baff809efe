/*
 * Each test writes launcher manifests under its own temporary root and passes that folder straight
 * to a detector's CollectGames. The result is a dictionary keyed by install path, whose values
 * carry name and platform. Steam's reader is expected to follow libraryfolders.vdf into a second
 * library and to leave out the partial download; Epic's is expected to keep only installed items
 * of the games category.
 */
using QuantumOSC.Features;
using Xunit;

namespace QuantumControl.Tests;

// The Steam and Epic detectors read the launchers' manifests from folders that they are given.
public sealed class ManifestReaderTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each Fact gets a folder of its own, removed by
    /// Dispose.
    /// </summary>
    private readonly string m_Root = Directory.CreateTempSubdirectory("gd-manifests-").FullName;

    public void Dispose() => Directory.Delete(m_Root, true);

    [Fact]
    public void SteamReadsTheGamesOfEveryLibraryFolder()
    {
        string steam = Path.Combine(m_Root, "Steam");
        string library = Path.Combine(m_Root, "Library2");
        WriteSteamGame(steam, "10", "Game One", "GameOne", stateFlags: 4);
        WriteSteamGame(library, "20", "Game Two", "GameTwo", stateFlags: 4);
        // StateFlags 1026 with SizeOnDisk 0 marks the entry that the assertion below expects to be
        // left out.
        WriteSteamGame(library, "30", "Still Downloading", "Partial", stateFlags: 1026, sizeOnDisk: 0);
        // Lists both library paths, so the second library's games can be found only by reading
        // this file.
        File.WriteAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf"),
            $"\"libraryfolders\"\n{{\n\t\"0\"\n\t{{\n\t\t\"path\"\t\t\"{steam}\"\n\t}}\n\t\"1\"\n\t{{\n\t\t\"path\"\t\t\"{library}\"\n\t}}\n}}\n");

        // The art lookup always returns Empty, so no art is fetched while collecting.
        using var strategy = new SteamStrategy(_ => { }, (_, _, _) => SteamStrategy.SteamArtInfo.Empty);
        var games = strategy.CollectGames(steam, CancellationToken.None);

        // Sorted before comparing, because the dictionary gives no order.
        Assert.Equal(new[] { "Game One", "Game Two" }, games.Values.Select(game => game.Name).OrderBy(name => name));
        // The key is steamapps/common/installdir under the library that holds the manifest, not
        // under the main Steam folder.
        Assert.Contains(Path.Combine(library, "steamapps", "common", "GameTwo"), games.Keys);
        Assert.All(games.Values, game => Assert.Equal(SteamStrategy.PLATFORM_NAME, game.GamePlatform));
    }

    [Fact]
    public void EpicReadsTheInstalledGameItems()
    {
        string manifests = Path.Combine(m_Root, "Manifests");
        Directory.CreateDirectory(manifests);
        WriteEpicItem(manifests, "a.item", "First Game", "First", "First.exe", "games", install: true);
        WriteEpicItem(manifests, "b.item", "Second Game", "Second", "Bin/Second.exe", "games", install: true);
        // Installed, but of the applications category, so it is expected to be left out.
        WriteEpicItem(manifests, "c.item", "A Tool", "Tool", "Tool.exe", "applications", install: true);
        // No executable is written for it, and it must not be listed.
        WriteEpicItem(manifests, "d.item", "Not Installed", "Gone", "Gone.exe", "games", install: false);

        using var strategy = new EpicStrategy(_ => { });
        var games = strategy.CollectGames(manifests, CancellationToken.None);

        Assert.Equal(new[] { "First Game", "Second Game" }, games.Values.Select(game => game.Name).OrderBy(name => name));
        // InstallLocation joined with LaunchExecutable, including the Bin subfolder.
        Assert.Contains(Path.Combine(m_Root, "Second", "Bin", "Second.exe"), games.Keys);
    }

    private static void WriteSteamGame(string libraryRoot, string appId, string name, string installDir, int stateFlags, long sizeOnDisk = 100)
    {
        string apps = Path.Combine(libraryRoot, "steamapps");
        // The install folder exists on disk even for the partial download.
        Directory.CreateDirectory(Path.Combine(apps, "common", installDir));
        File.WriteAllText(Path.Combine(apps, $"appmanifest_{appId}.acf"),
            $"\"AppState\"\n{{\n\t\"appid\"\t\t\"{appId}\"\n\t\"name\"\t\t\"{name}\"\n\t\"StateFlags\"\t\t\"{stateFlags}\"\n\t\"installdir\"\t\t\"{installDir}\"\n\t\"SizeOnDisk\"\t\t\"{sizeOnDisk}\"\n}}\n");
    }

    private void WriteEpicItem(string manifests, string file, string displayName, string folder, string executable, string category, bool install)
    {
        string location = Path.Combine(m_Root, folder);
        // Only installed items get an executable file; others point at a path that is absent.
        if (install)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(location, executable))!);
            File.WriteAllText(Path.Combine(location, executable), "exe");
        }
        File.WriteAllText(Path.Combine(manifests, file), System.Text.Json.JsonSerializer.Serialize(new
        {
            DisplayName = displayName,
            AppName = folder,
            InstallLocation = location,
            LaunchExecutable = executable,
            AppCategories = new[] { category },
        }));
    }
}
