/*
 * Finds installed Epic games and keeps them current. GetEpicCachePath reads the manifest folder
 * location from the registry, using a cloud override or the launcher's default key. Each *.item
 * JSON file in that folder is parsed by TryReadManifest, filtered by IsGameItem and turned into a
 * GAME_INFO by TryCreateGameInfo. RunDetectionLoop rescans when flagged, then blocks on the
 * inventory event, the tracked-path watchers and a 5-second timeout, and the wake reason decides
 * whether to rescan, poll, or only revalidate tracked paths. DetectionLoopState carries what the
 * last rescan observed from one iteration to the next.
 */
#define QE_DEBUG_L1

using System.Collections.Generic;
using System.Runtime.Versioning;
using Microsoft.Win32;
using QECommon;

namespace QuantumOSC.Features;


using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Threading;

[SupportedOSPlatform("windows")]
public sealed partial class EpicStrategy
{
    /// <summary>
    /// Performs the rescan synchronously on the caller's thread instead of signalling the detection
    /// loop.
    /// </summary>
    public override void RefreshGamePathAvailability()
    {
        Rescan(CancellationToken.None);
    }

    protected override void RunDetectionLoop(CancellationToken ct)
    {
        using WindowsGameDetectorStrategyBase.TrackedGamePathWatcherGroup trackedGamePathWatchers =
            new(TryBuildTrackedGameFileWatchArguments);
        // The state starts with NeedsRescan set, so the first pass always scans before any wait.
        // The using above disposes the watchers when cancellation ends the loop by throwing.
        DetectionLoopState state = new();

        while (true)
        {
            ct.ThrowIfCancellationRequested();

            if (state.NeedsRescan)
            {
                PerformDetectionLoopRescan(trackedGamePathWatchers, state, ct);
            }

            // WaitForChange returns the index of the handle that woke it, or
            // WaitHandle.WaitTimeout after DETECTION_LOOP_WAKE_INTERVAL_MS. The branches below
            // treat index 0 as a cancellation wake, 2 as a rescan request, and anything above 2 as
            // a tracked-path watcher firing.
            int waitResult = WaitForChange(
                ct,
                [.. new WaitHandle[] { m_ItemInventoryChangedEvent }, .. trackedGamePathWatchers.GetWaitHandles()],
                DETECTION_LOOP_WAKE_INTERVAL_MS
            );

            if (waitResult == 0)
            {
                ct.ThrowIfCancellationRequested();
            }

            // The timeout acts as a polling fallback: a changed cache path forces a rescan at
            // once, and otherwise a changed count of .item files does. Example: the last rescan
            // saw 4 manifests and a fifth appears with no event, so the count 5 differs and the
            // next pass rescans.
            if (waitResult == WaitHandle.WaitTimeout)
            {
                string currentCachePath = GetEpicCachePath();
                if (ShouldRescanOnTimeout(state.ObservedCachePath, currentCachePath))
                {
                    state.ObservedCachePath = currentCachePath;
                    state.NeedsRescan = true;
                    continue;
                }

                int currentItemCount = CountItemManifests(currentCachePath);
                if (currentItemCount != state.ObservedItemCount)
                {
                    state.ObservedItemCount = currentItemCount;
                    state.NeedsRescan = true;
                }

                continue;
            }

            // Manual rescan wakes are checked before the numeric indices, so they are never read
            // as inventory or watcher signals.
            if (TryHandleManualRescanWakeup(waitResult, state))
            {
                continue;
            }

            if (waitResult == 2)
            {
                state.NeedsRescan = true;
                continue;
            }

            // Tracked-path wakes only revalidate already known games against their manifests. The
            // watch list is resynced only when the refresh reports success.
            if (waitResult > 2 &&
                TryRefreshTrackedGamePathAvailability(ValidateCachedGames, out IReadOnlyCollection<string> reconciledPaths))
            {
                trackedGamePathWatchers.SyncWatchPaths(reconciledPaths);
            }
        }
    }

    /// <summary>
    /// Marks the request as pending so PerformDetectionLoopRescan completes it only after the scan
    /// has finished, not when the request arrives.
    /// </summary>
    private static bool TryHandleManualRescanWakeup(int waitResult, DetectionLoopState state)
    {
        if (!IsManualRescanWaitResult(waitResult))
        {
            return false;
        }

        state.HasPendingManualRescan = true;
        state.NeedsRescan = true;
        return true;
    }

    private void PerformDetectionLoopRescan(
        TrackedGamePathWatcherGroup trackedGamePathWatchers,
        DetectionLoopState state,
        CancellationToken ct
    )
    {
        // The order matters. The monitor is pointed at the current folder before scanning, and the
        // scan then updates the game caches. Only after that are the watch paths, observed path
        // and item count captured, so the next timeout compares against this scan.
        string cachePath = GetEpicCachePath();
        SyncInventoryMonitor(cachePath);
        RescanPlatformCore(cachePath, ct);
        trackedGamePathWatchers.SyncWatchPaths(GetTrackedGameWatchPaths());
        state.ObservedCachePath = cachePath;
        state.ObservedItemCount = CountItemManifests(cachePath);
        state.NeedsRescan = false;

        if (state.HasPendingManualRescan)
        {
            CompletePendingManualRescanRequests();
            state.HasPendingManualRescan = false;
        }
    }

    /// <summary>
    /// A blank cache path means no launcher location was found, so every known game is reported
    /// uninstalled and an empty set is returned. Any exception is logged and yields null, so the
    /// loop keeps running.
    /// </summary>
    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Detector rescan failures should not tear down service lifetime.")]
    private Dictionary<string, GAME_INFO>? RescanPlatformCore(string cachePath, CancellationToken ct)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(cachePath))
            {
                ReportAllGamesUninstalled(ct);
                return [];
            }

            Dictionary<string, GAME_INFO> currentGames = CollectGames(cachePath, ct);
            UpdateGameCache(currentGames, ct);
            return currentGames;
        }
        catch (Exception ex)
        {
            QEDebug.Log.Error($"[GameDetection] Windows Epic rescan failed. {ex}");
            return null;
        }
    }

    internal static bool ShouldRescanOnTimeout(string? previousCachePath, string? currentCachePath)
    {
        return GameDetectorStrategyCommon.ShouldRescanOnTimeout(previousCachePath, currentCachePath);
    }

    /// <summary>
    /// Resolves the manifest folder. A cloud override that resolves supplies the hive, key path and
    /// value names; otherwise HKLM with EPIC_REGISTRY_PATH and AppDataPath is used. The 64-bit view
    /// is tried before the 32-bit one, the first non-blank result wins, and an empty string is
    /// returned when nothing is found.
    /// </summary>
    private string GetEpicCachePath()
    {
        CloudConfigRegistryResolver.ResolvedRegistry? cloudOverride =
            CloudConfigRegistryResolver.TryResolve(m_pCloudRegistryOverride, RegistryHive.CurrentUser);

        RegistryHive defaultHive = RegistryHive.LocalMachine;
        string defaultPath = EPIC_REGISTRY_PATH;
        IReadOnlyList<string> defaultValueNames = s_DefaultEpicValueNames;

        RegistryHive hive = cloudOverride?.Hive ?? defaultHive;
        string path = cloudOverride?.Path ?? defaultPath;
        IReadOnlyList<string> valueNames = cloudOverride?.ValueNames ?? defaultValueNames;

        foreach (RegistryView registryView in s_RegistryViews)
        {
            string? cachePath = TryReadRegistryStringValue(hive, registryView, path, valueNames);
            if (!string.IsNullOrWhiteSpace(cachePath))
            {
                return NormalizeCandidatePath(cachePath) ?? string.Empty;
            }
        }

        return string.Empty;
    }

    private static string? TryReadRegistryStringValue(RegistryHive hive, RegistryView registryView, string registryPath, IReadOnlyList<string> valueNames)
    {
        try
        {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, registryView);
            using RegistryKey? key = baseKey.OpenSubKey(registryPath);
            if (key is null)
            {
                return null;
            }

            foreach (string valueName in valueNames)
            {
                if (key.GetValue(valueName) is string value && !string.IsNullOrWhiteSpace(value))
                {
                    // The value names are tried in order and the first non-blank string wins. The
                    // Manifests folder is appended unless the value already ends with it:
                    // X:\Launcher\Data becomes X:\Launcher\Data\Manifests, while
                    // X:\Launcher\Data\Manifests is kept as is.
                    return value.EndsWith(EPIC_CACHE_MANIFEST_NAME) ? value : Path.Combine(value, EPIC_CACHE_MANIFEST_NAME);
                }
            }
        }
        catch (Exception ex)
        {
            QEDebug.Log.Warning($"[GameDetection] Failed to read Epic registry value {registryPath} from {hive}:{registryView}. {ex.Message}");
        }

        return null;
    }

    /// <summary>
    /// Uses the real art extractor; the overload below takes the extractor as a delegate so it can
    /// be replaced.
    /// </summary>
    internal static GAME_INFO? TryCreateGameInfo(string manifestPath)
    {
        return TryCreateGameInfo(manifestPath, TryCreateArtInfo);
    }

    internal static GAME_INFO? TryCreateGameInfo(string manifestPath, Func<string, EpicArtInfo> tryCreateArtInfo)
    {
        EpicItemManifest? manifest = TryReadManifest(manifestPath);
        // Non-game items yield null, and so do games whose executable cannot be resolved or is not
        // available on disk.
        if (manifest is not { IsGame: true } || !TryResolveInstalledGamePath(manifest.Value, out string installPath))
        {
            return null;
        }

        // The name falls back from DisplayName to AppName to the executable's file name. For
        // D:\Games\Foo\Foo.exe with both names blank, the name is Foo.exe.
        string gameName = !string.IsNullOrWhiteSpace(manifest.Value.DisplayName)
            ? manifest.Value.DisplayName
            : string.IsNullOrWhiteSpace(manifest.Value.AppName)
                ? Path.GetFileName(installPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
                : manifest.Value.AppName;

        EpicArtInfo artInfo = TryCreateArtInfoSafely(installPath, tryCreateArtInfo);
        // ArtType is PROCESS_ICON only when art extraction produced a path. CreateTime is the
        // current time here, but UpdateGameCache replaces it with the earlier time for games it
        // already knows.
        return new GAME_INFO
        {
            Name = gameName,
            Path = installPath,
            ArtPath = artInfo.Path,
            ArtHash = artInfo.Hash,
            ArtType = string.IsNullOrEmpty(artInfo.Path) ? GameArtType.NONE : GameArtType.PROCESS_ICON,
            LinkedProfileId = string.Empty,
            Uninstalled = false,
            Removed = false,
            GamePlatform = PLATFORM_NAME,
            CreateTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };
    }

    internal static EpicItemManifest? TryReadManifest(string manifestPath)
    {
        // Missing files, unreadable or invalid JSON and non-object roots all return null. Absent
        // or non-string properties become empty strings.
        if (string.IsNullOrWhiteSpace(manifestPath) || !File.Exists(manifestPath))
        {
            return null;
        }

        try
        {
            using FileStream stream = File.OpenRead(manifestPath);
            using JsonDocument document = JsonDocument.Parse(stream);
            JsonElement root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            return new EpicItemManifest(
                ReadStringProperty(root, "DisplayName") ?? string.Empty,
                ReadStringProperty(root, "AppName") ?? string.Empty,
                ReadStringProperty(root, "InstallLocation") ?? string.Empty,
                ReadStringProperty(root, "LaunchExecutable") ?? string.Empty,
                IsGameItem(root)
            );
        }
        catch (Exception ex)
        {
            QEDebug.Log.Warning($"[GameDetection] Failed to read Epic manifest {manifestPath}. {ex.Message}");
            return null;
        }
    }

    internal static bool TryResolveInstalledGamePath(EpicItemManifest manifest, out string installPath)
    {
        string normalizedInstallLocation = NormalizeCandidatePath(manifest.InstallLocation) ?? string.Empty;
        installPath = string.Empty;
        if (string.IsNullOrWhiteSpace(normalizedInstallLocation) || string.IsNullOrWhiteSpace(manifest.LaunchExecutable))
        {
            return false;
        }

        try
        {
            // Builds the executable's full path: InstallLocation D:\Games\Foo with
            // LaunchExecutable Bin\Foo.exe gives D:\Games\Foo\Bin\Foo.exe. The path is accepted
            // only if IsGamePathAvailable reports it as available.
            installPath = Path.GetFullPath(Path.Combine(normalizedInstallLocation, manifest.LaunchExecutable));
        }
        catch (Exception ex)
        {
            QEDebug.Log.Warning($"[GameDetection] Failed to resolve Epic install path. InstallLocation={manifest.InstallLocation}, LaunchExecutable={manifest.LaunchExecutable}. {ex.Message}");
            installPath = string.Empty;
            return false;
        }

        return !string.IsNullOrWhiteSpace(installPath) && IsGamePathAvailable(installPath);
    }

    internal static int CountItemManifests(string cachePath)
    {
        return EnumerateItemManifestPaths(cachePath).Count;
    }

    internal static IReadOnlyList<string> EnumerateItemManifestPaths(string cachePath)
    {
        if (string.IsNullOrWhiteSpace(cachePath) || !Directory.Exists(cachePath))
        {
            return Array.Empty<string>();
        }

        try
        {
            List<string> itemPaths = [];
            // Takes only top-level *.item files, sorted case-insensitively so scans visit
            // manifests in a stable order. Enumeration errors return an empty list, which
            // CountItemManifests reports as zero.
            itemPaths.AddRange(Directory.EnumerateFiles(cachePath, EPIC_ITEM_FILE_PATTERN, SearchOption.TopDirectoryOnly).OrderBy(path => path, StringComparer.OrdinalIgnoreCase));
            return itemPaths;
        }
        catch (Exception ex)
        {
            QEDebug.Log.Warning($"[GameDetection] Failed to enumerate Epic manifests from {cachePath}. {ex.Message}");
            return Array.Empty<string>();
        }
    }

    internal static string? NormalizeCandidatePath(string? candidatePath)
    {
        if (string.IsNullOrWhiteSpace(candidatePath))
        {
            return null;
        }

        try
        {
            // Expands environment variables such as %ProgramData% and makes the path absolute. If
            // that throws, the trimmed input is returned instead.
            return Path.GetFullPath(Environment.ExpandEnvironmentVariables(candidatePath.Trim()));
        }
        catch
        {
            return candidatePath.Trim();
        }
    }

    /// <summary>
    /// An item is a game if AppCategories contains "games" or the comma-separated TechnicalType has
    /// a "games" token, both compared case-insensitively. For example, TechnicalType "Games,
    /// Applications" qualifies.
    /// </summary>
    private static bool IsGameItem(JsonElement root)
    {
        if (root.TryGetProperty("AppCategories", out JsonElement appCategories) &&
            appCategories.ValueKind == JsonValueKind.Array)
        {
            foreach (JsonElement item in appCategories.EnumerateArray())
            {
                if (item.ValueKind == JsonValueKind.String &&
                    string.Equals(item.GetString(), "games", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }

        string? technicalType = ReadStringProperty(root, "TechnicalType");
        if (!string.IsNullOrWhiteSpace(technicalType))
        {
            foreach (string token in technicalType.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
            {
                if (string.Equals(token, "games", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static string? ReadStringProperty(JsonElement root, string propertyName)
    {
        return root.TryGetProperty(propertyName, out JsonElement property) && property.ValueKind == JsonValueKind.String
            ? property.GetString()
            : null;
    }

    private static bool IsGamePathAvailable(string gamePath)
    {
        return GameDetectorStrategyCommon.IsGamePathAvailable(gamePath);
    }

    /// <summary>
    /// The array order sets lookup priority in GetEpicCachePath, with the 64-bit view first.
    /// </summary>
    private static readonly RegistryView[] s_RegistryViews =
    [
        RegistryView.Registry64,
        RegistryView.Registry32
    ];
    private static readonly string[] s_DefaultEpicValueNames =
    [
        EPIC_CACHE_PATH_VALUE_NAME
    ];

    private sealed class DetectionLoopState
    {
        public bool HasPendingManualRescan { get; set; }
        public bool NeedsRescan { get; set; } = true;
        public string ObservedCachePath { get; set; } = string.Empty;
        /// <summary>
        /// The first rescan replaces this start value before any comparison uses it.
        /// </summary>
        public int ObservedItemCount { get; set; } = -1;
    }
}
