/*
 * Epic game detector built on WindowsGameDetectorStrategyBase. CollectGames turns each manifest
 * into a game keyed by its executable path, and UpdateGameCache diffs that set against the
 * previous scan to report installs, changes and removals. ValidateCachedGames rechecks known games
 * against their remembered manifests without a full scan. Three dictionaries share
 * m_InstalledGamesLock: installed games, games seen before but now unavailable, and the manifest
 * each game came from. The update and validation methods copy them under the lock, do file work
 * and reporting outside it, then write results back under the lock.
 */
#define QE_DEBUG_L1

using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using Microsoft.Win32;
using QECommon;

namespace QuantumOSC.Features;

[SupportedOSPlatform("windows")]
public sealed partial class EpicStrategy : WindowsGameDetectorStrategyBase
{
    public const string PLATFORM_NAME = "Epic";

    private CloudRegistryRef? m_pCloudRegistryOverride = null;
    private const string EPIC_REGISTRY_PATH = @"Software\Epic Games\EpicGamesLauncher";
    private const string EPIC_CACHE_PATH_VALUE_NAME = "AppDataPath";
    private const string EPIC_CACHE_MANIFEST_NAME = "Manifests";
    private const string EPIC_ITEM_FILE_PATTERN = "*.item";
    private const int DETECTION_LOOP_WAKE_INTERVAL_MS = 5000;
    private FileSystemMonitor? m_pInventoryMonitor = null;
    private const string PLATFORM_FOLDER_NAME = "Epic";

    public EpicStrategy(Action<GameDetectionStateChange> pOnStateChanged) : base(pOnStateChanged, PLATFORM_NAME)
    {

    }

    /// <summary>
    /// The cloud preset rewrite runs before the art mask, and the key is the path after both. If
    /// two manifests give the same path, the later one in sorted order wins. Each kept game's
    /// manifest path is remembered for later revalidation.
    /// </summary>
    internal Dictionary<string, GAME_INFO> CollectGames(string cachePath, CancellationToken ct)
    {
        Dictionary<string, GAME_INFO> games = new(StringComparer.OrdinalIgnoreCase);
        IReadOnlyList<string> itemManifestPaths = EnumerateItemManifestPaths(cachePath);

        foreach (string itemManifestPath in itemManifestPaths)
        {
            ct.ThrowIfCancellationRequested();

            GAME_INFO? gameInfoItem = TryCreateGameInfo(itemManifestPath);
            if (gameInfoItem.HasValue == false || string.IsNullOrWhiteSpace(gameInfoItem.Value.Path))
            {
                continue;
            }

            GAME_INFO gameInfo = ApplyCloudPresetRewriteByExePath(gameInfoItem.Value, gameInfoItem.Value.Path, ct);
            GAME_INFO maskedGameInfo = ApplyCloudArtMask(gameInfo);
            games[maskedGameInfo.Path] = maskedGameInfo;
            RememberTrackedGameManifestPath(maskedGameInfo.Path, itemManifestPath);
        }

        return games;
    }

    /// <summary>
    /// Works on snapshots so manifest reads and reporting happen outside the lock; a game counts as
    /// installed only while IsTrackedGameInstalled still confirms it. Removed games are reported
    /// uninstalled and restored ones installed. Both caches are then replaced with the result, and
    /// the returned paths become the new watch list.
    /// </summary>
    private IReadOnlyCollection<string> ValidateCachedGames(CancellationToken ct)
    {
        Dictionary<string, GAME_INFO> currentInstalledGames;
        Dictionary<string, GAME_INFO> currentUnavailableGames;
        Dictionary<string, string> trackedManifestPaths;
        lock (m_InstalledGamesLock)
        {
            currentInstalledGames = new Dictionary<string, GAME_INFO>(m_InstalledGamesCache, StringComparer.OrdinalIgnoreCase);
            currentUnavailableGames = new Dictionary<string, GAME_INFO>(m_UnavailableGamesCache, StringComparer.OrdinalIgnoreCase);
            trackedManifestPaths = new Dictionary<string, string>(m_TrackedGameManifestPaths, StringComparer.OrdinalIgnoreCase);
        }

        PathValidationResult validationResult = ValidateTrackedGamesByInstallState(
            currentInstalledGames,
            currentUnavailableGames,
            (gamePath, _) => IsTrackedGameInstalled(gamePath, trackedManifestPaths)
        );

        foreach (string removedPath in validationResult.RemovedPaths)
        {
            ct.ThrowIfCancellationRequested();
            ReportUninstalled(removedPath);
        }

        foreach (GAME_INFO restoredGame in validationResult.RestoredGames)
        {
            ct.ThrowIfCancellationRequested();
            ReportInstalled(restoredGame);
        }

        lock (m_InstalledGamesLock)
        {
            m_InstalledGamesCache.Clear();
            foreach (KeyValuePair<string, GAME_INFO> item in validationResult.AvailableGames)
            {
                m_InstalledGamesCache[item.Key] = item.Value;
            }

            m_UnavailableGamesCache.Clear();
            foreach (KeyValuePair<string, GAME_INFO> item in validationResult.UnavailableGames)
            {
                m_UnavailableGamesCache[item.Key] = item.Value;
            }

            TrimTrackedGameManifestPaths();
        }

        return CollectTrackedGameWatchPaths(validationResult.AvailableGames, validationResult.UnavailableGames);
    }

    /// <summary>
    /// Re-sends the full current state: every installed game, then every unavailable one as
    /// uninstalled.
    /// </summary>
    protected override void ReportGameListStatus()
    {
        Dictionary<string, GAME_INFO> currentInstalledGames;
        Dictionary<string, GAME_INFO> currentUnavailableGames;
        lock (m_InstalledGamesLock)
        {
            currentInstalledGames = new Dictionary<string, GAME_INFO>(m_InstalledGamesCache, StringComparer.OrdinalIgnoreCase);
            currentUnavailableGames = new Dictionary<string, GAME_INFO>(m_UnavailableGamesCache, StringComparer.OrdinalIgnoreCase);
        }

        foreach (KeyValuePair<string, GAME_INFO> game in currentInstalledGames.ToArray())
        {
            ReportInstalled(game.Value);
        }

        foreach (KeyValuePair<string, GAME_INFO> game in currentUnavailableGames)
        {
            ReportUninstalled(game.Value.Path);
        }
    }

    private IReadOnlyCollection<string> GetTrackedGameWatchPaths()
    {
        lock (m_InstalledGamesLock)
        {
            return CollectTrackedGameWatchPaths(m_InstalledGamesCache, m_UnavailableGamesCache);
        }
    }

    /// <summary>
    /// Re-reads the manifest recorded for this path. Returns false if none was recorded, the
    /// manifest is gone or no longer a game, or it now resolves to a different executable path
    /// (compared case-insensitively).
    /// </summary>
    private bool IsTrackedGameInstalled(string gamePath, IReadOnlyDictionary<string, string> trackedManifestPaths)
    {
        if (!trackedManifestPaths.TryGetValue(gamePath, out string? manifestPath) || string.IsNullOrWhiteSpace(manifestPath))
        {
            return false;
        }

        if (TryReadManifest(manifestPath) is not EpicItemManifest manifest || !manifest.IsGame)
        {
            return false;
        }

        return TryResolveInstalledGamePath(manifest, out string resolvedInstalledPath) &&
            string.Equals(resolvedInstalledPath, gamePath, StringComparison.OrdinalIgnoreCase);
    }

    internal readonly record struct PathValidationResult(Dictionary<string, GAME_INFO> AvailableGames, Dictionary<string, GAME_INFO> UnavailableGames, string[] RemovedPaths, GAME_INFO[] RestoredGames)
    {
        public Dictionary<string, GAME_INFO> AvailableGames { get; init; } = AvailableGames;
        public Dictionary<string, GAME_INFO> UnavailableGames { get; init; } = UnavailableGames;
        public string[] RemovedPaths { get; init; } = RemovedPaths;
        public GAME_INFO[] RestoredGames { get; init; } = RestoredGames;
    }

    /// <summary>
    /// Thin adapter that turns the shared helper's tuple into a PathValidationResult.
    /// </summary>
    private static PathValidationResult ValidateTrackedGamesByInstallState(
        IReadOnlyDictionary<string, GAME_INFO> installedGames,
        IReadOnlyDictionary<string, GAME_INFO> unavailableGames,
        Func<string, GAME_INFO, bool> isGameInstalled)
    {
        (Dictionary<string, GAME_INFO> availableGames, Dictionary<string, GAME_INFO> unavailableGamesResult, string[] removedPaths, GAME_INFO[] restoredGames) =
            GameDetectorStrategyCommon.ValidateTrackedGamesByInstallState(installedGames, unavailableGames, isGameInstalled);

        return new PathValidationResult(availableGames, unavailableGamesResult, removedPaths, restoredGames);
    }

    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Detector refresh failures should not tear down service lifetime.")]
    private void UpdateGameCache(Dictionary<string, GAME_INFO> currentGames, CancellationToken ct)
    {
        Dictionary<string, GAME_INFO> lastInstalledGames;
        Dictionary<string, GAME_INFO> lastUnavailableGames;
        lock (m_InstalledGamesLock)
        {
            lastInstalledGames = new Dictionary<string, GAME_INFO>(m_InstalledGamesCache, StringComparer.OrdinalIgnoreCase);
            lastUnavailableGames = new Dictionary<string, GAME_INFO>(m_UnavailableGamesCache, StringComparer.OrdinalIgnoreCase);
        }

        // CreateTime is carried over from the previous installed or unavailable entry. A game seen
        // before therefore keeps its first time and does not look changed just because it was
        // rebuilt.
        foreach (KeyValuePair<string, GAME_INFO> game in currentGames.ToArray())
        {
            ct.ThrowIfCancellationRequested();
            GAME_INFO gameInfo = game.Value;
            if (lastInstalledGames.TryGetValue(game.Key, out GAME_INFO lastGameInfo) || lastUnavailableGames.TryGetValue(game.Key, out lastGameInfo))
            {
                gameInfo.CreateTime = lastGameInfo.CreateTime;
                currentGames[game.Key] = gameInfo;
            }
        }

        // New games and games whose data changed are reported installed; unchanged ones are not.
        // Example: the last scan had A and B, and this one has A unchanged, B with new art, and a
        // new C, so B and C are reported and A is not.
        foreach (KeyValuePair<string, GAME_INFO> currentGame in currentGames)
        {
            ct.ThrowIfCancellationRequested();
            if (!lastInstalledGames.TryGetValue(currentGame.Key, out GAME_INFO lastGameInfo))
            {
                ReportInstalled(currentGame.Value);
                continue;
            }

            if (lastGameInfo != currentGame.Value)
            {
                ReportInstalled(currentGame.Value);
            }
        }

        // Games no longer found are reported uninstalled by path. If B had vanished in the example
        // above, it would be reported here and moved to the unavailable cache below.
        foreach (string removedPath in lastInstalledGames.Keys.Except(currentGames.Keys, StringComparer.OrdinalIgnoreCase))
        {
            ct.ThrowIfCancellationRequested();
            ReportUninstalled(removedPath);
        }

        // Caches are rewritten only after reporting. Installed becomes exactly this scan, dropped
        // games move to unavailable, and any game found again leaves unavailable.
        lock (m_InstalledGamesLock)
        {
            m_InstalledGamesCache.Clear();
            foreach (KeyValuePair<string, GAME_INFO> currentGame in currentGames)
            {
                m_InstalledGamesCache[currentGame.Key] = currentGame.Value;
            }

            foreach (string removedPath in lastInstalledGames.Keys.Except(currentGames.Keys, StringComparer.OrdinalIgnoreCase))
            {
                m_UnavailableGamesCache[removedPath] = lastInstalledGames[removedPath];
            }

            foreach (string key in currentGames.Keys)
            {
                m_UnavailableGamesCache.Remove(key);
            }

            TrimTrackedGameManifestPaths();
        }
    }

    /// <summary>
    /// Used when no manifest folder is known. All three maps are emptied and each previously
    /// installed game is reported uninstalled, while unavailable games are dropped without a
    /// report.
    /// </summary>
    private void ReportAllGamesUninstalled(CancellationToken ct)
    {
        Dictionary<string, GAME_INFO> lastInstalledGames;
        lock (m_InstalledGamesLock)
        {
            lastInstalledGames = new Dictionary<string, GAME_INFO>(m_InstalledGamesCache, StringComparer.OrdinalIgnoreCase);
            m_InstalledGamesCache.Clear();
            m_UnavailableGamesCache.Clear();
            m_TrackedGameManifestPaths.Clear();
        }

        foreach (string removedPath in lastInstalledGames.Keys)
        {
            ct.ThrowIfCancellationRequested();
            ReportUninstalled(removedPath);
        }
    }

    private void RememberTrackedGameManifestPath(string gamePath, string manifestPath)
    {
        if (string.IsNullOrWhiteSpace(gamePath) || string.IsNullOrWhiteSpace(manifestPath))
        {
            return;
        }

        lock (m_InstalledGamesLock)
        {
            m_TrackedGameManifestPaths[gamePath] = manifestPath;
        }
    }

    /// <summary>
    /// The caller must hold m_InstalledGamesLock. Drops manifest mappings for paths in neither
    /// cache, so the map never holds more entries than the tracked games.
    /// </summary>
    private void TrimTrackedGameManifestPaths()
    {
        HashSet<string> activePaths = new(m_InstalledGamesCache.Keys, StringComparer.OrdinalIgnoreCase);
        foreach (string unavailablePath in m_UnavailableGamesCache.Keys)
        {
            activePaths.Add(unavailablePath);
        }

        foreach (string stalePath in m_TrackedGameManifestPaths.Keys.Except(activePaths, StringComparer.OrdinalIgnoreCase).ToArray())
        {
            m_TrackedGameManifestPaths.Remove(stalePath);
        }
    }
}
