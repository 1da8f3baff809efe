/*
 * Finds games installed through Steam on Windows. It reads the Steam root from the registry (a
 * cloud override first, otherwise the default key), takes the library roots from
 * libraryfolders.vdf and parses each appmanifest .acf into a GAME_INFO with optional downloaded
 * art. Each scan result is compared with m_InstalledGamesCache under m_InstalledGamesLock: new or
 * changed games are reported installed, and vanished ones are reported uninstalled and moved to
 * m_UnavailableGamesCache. RunDetectionLoop rescans and then blocks on watcher handles. Manifest
 * inventory changes trigger a full rescan, tracked-path changes revalidate cached paths, and
 * pending-manifest changes retry single app ids that first discovery held back.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using QECommon;

#endregion

namespace QuantumOSC.Features;

[SupportedOSPlatform( "windows" )]
public sealed partial class SteamStrategy : WindowsGameDetectorStrategyBase
{
	/// <summary>
	/// Guards the installed, unavailable, tracked app id, pending and discovered-root collections.
	/// Callers copy these under the lock and report changes outside it.
	/// </summary>
	private readonly        object                                           m_InstalledGamesLock         = new();
	/// <summary>
	/// Install path to game info for games that are currently reported installed; keys compare
	/// case-insensitively.
	/// </summary>
	private readonly        Dictionary<string, GAME_INFO>                    m_InstalledGamesCache        = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// Games that were reported installed and then went missing. They are kept so a later scan can
	/// restore them with their original CreateTime.
	/// </summary>
	private readonly        Dictionary<string, GAME_INFO>                    m_UnavailableGamesCache      = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// Install path to Steam app id. IsTrackedGameInstalled uses it to find the manifest again.
	/// TrimTrackedGameAppIds keeps only paths present in one of the two game caches.
	/// </summary>
	private readonly        Dictionary<string, string>                       m_TrackedGameAppIds          = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// App ids whose manifest was not ready for first discovery in a library root with no earlier
	/// find. The pending-manifest watchers retry them.
	/// </summary>
	private readonly        HashSet<string>                                  m_PendingFirstDiscoveryAppIds = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// Library roots in which at least one game was found. Manifests in these roots never enter the
	/// pending set, and lookups search these roots first.
	/// </summary>
	private readonly        HashSet<string>                                  m_DiscoveredLibraryRoots      = new(StringComparer.OrdinalIgnoreCase);
	private readonly        Dictionary<string, SteamArtInfo>                 m_ArtCache                   = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// The 64-bit registry view is tried before the 32-bit one, and the first non-blank value wins.
	/// </summary>
	private static readonly RegistryView[]                                   s_RegistryViews              = [ RegistryView.Registry64, RegistryView.Registry32 ];
	/// <summary>
	/// Default value names, tried in this order under the Steam key when no cloud override supplies
	/// its own.
	/// </summary>
	private static readonly string[]                                         s_DefaultSteamValueNames     = [ "SteamPath", "InstallPath" ];
	/// <summary>
	/// Art fetcher; the internal constructor can inject it, otherwise it is FetchArtInfo.
	/// </summary>
	private readonly        Func<string, string, CancellationToken, SteamArtInfo> m_FetchArtInfo;
	/// <summary>
	/// Set by OnCloudConfigApplied and read on every GetSteamRootPath call, so a change takes
	/// effect on the next lookup.
	/// </summary>
	private                 CloudRegistryRef?                                m_pCloudRegistryOverride;
	/// <summary>
	/// Delay, in milliseconds, between a pending manifest's change and its second recheck signal.
	/// </summary>
	private const           int                                              PENDING_MANIFEST_RECHECK_DELAY_MS = 500;
	private const           string                                           STEAM_REGISTRY_PATH          = @"SOFTWARE\Valve\Steam";
	private const           string                                           STEAM_PATH_VALUE_NAME        = "SteamPath";
	private const           string                                           STEAM_INSTALL_PATH_VALUE_NAME = "InstallPath";
	private const           string                                           STEAM_APPS_DIRECTORY_NAME    = "steamapps";
	private const           string                                           STEAM_COMMON_DIRECTORY_NAME  = "common";
	private const           string                                           STEAM_APP_MANIFEST_PREFIX    = "appmanifest_";
	private const           string                                           STEAM_APP_MANIFEST_EXTENSION = ".acf";
	private const           string                                           STEAM_LIBRARY_FOLDERS_FILE_NAME = "libraryfolders.vdf";
	/// <summary>
	/// Wait timeout of the detection loop in milliseconds; on each timeout the loop checks the
	/// Steam root path again.
	/// </summary>
	internal const          int                                              DETECTION_LOOP_WAKE_INTERVAL_MS = 5_000;
	/// <summary>
	/// Matches a line made of a quoted key followed by a quoted value. For example, tab
	/// "installdir" tab tab "Foo Bar" yields key installdir and value Foo Bar. Neither part may
	/// contain a quote, the value may be empty, and the nesting depth is ignored.
	/// </summary>
	private static readonly Regex                                            s_KeyValuePattern =
		new( "^\\s*\"(?<key>[^\"]+)\"\\s+\"(?<value>[^\"]*)\"", RegexOptions.Compiled );
	public const             string                                          PLATFORM_NAME               = "Steam";
	private const            string                                          PLATFORM_FOLDER_NAME        = PLATFORM_NAME;
	private const            string                                          STEAM_ART_USER_AGENT        = "QuantumEngine-SteamArt/1.0";
	/// <summary>
	/// Game names that contain any of these words, ignoring case, are not reported unless a cloud
	/// override supplies its own list.
	/// </summary>
	private static readonly string[]  s_DefaultBlacklistKeywords = [ "Steamworks", "Dedicated Server" ];
	/// <summary>
	/// Art files in order of preference. FetchArtInfo returns the first one found either in the
	/// local cache or by download.
	/// </summary>
	private static readonly string[]  s_ArtCandidates            = [ "capsule_616x353.jpg", "header.jpg", "library_600x900_2x.jpg", "library_600x900.jpg" ];

	/// <summary>
	/// Result of checking cached games: the new installed and unavailable maps, the paths to report
	/// uninstalled and the games to report installed again.
	/// </summary>
	internal readonly record struct PathValidationResult
	(
		Dictionary<string, GAME_INFO> AvailableGames
	,	Dictionary<string, GAME_INFO> UnavailableGames
	,	string[]                      RemovedPaths
	,	GAME_INFO[]                   RestoredGames
	);

	/// <summary>
	/// Subset of an appmanifest .acf file that TryReadManifest extracts.
	/// </summary>
	internal readonly record struct SteamAppManifest
	(
		string Name
	,	string InstallDir
	,	int    StateFlags
	,	long   SizeOnDisk
	)
	{
		/// <summary>
		/// True when StateFlags is exactly 4 or SizeOnDisk is non-zero. For example, StateFlags 6
		/// with SizeOnDisk 0 is not ready, and StateFlags 6 with SizeOnDisk 1024 is ready.
		/// </summary>
		public bool   IsReadyForFirstDiscovery => StateFlags == 4 || SizeOnDisk != 0;
	}

	/// <summary>
	/// A manifest together with the library root it came from and the derived install path
	/// root\steamapps\common\installdir.
	/// </summary>
	internal readonly record struct SteamLibraryGameLocation
	(
		string           LibraryRoot
	,	SteamAppManifest Manifest
	,	string           InstallPath
	);

	/// <summary>
	/// Loop state that lives only for one RunDetectionLoop call.
	/// </summary>
	private sealed class DetectionLoopState
	{
		/// <summary>
		/// Set when a manual-rescan handle fires; pending manual requests are completed only after
		/// the next rescan has finished.
		/// </summary>
		public bool HasPendingManualRescan { get; set; }
		/// <summary>
		/// Starts true, so the first loop pass always performs a full scan before it waits.
		/// </summary>
		public bool NeedsRescan { get; set; } = true;
		/// <summary>
		/// Root path seen by the last full rescan, which timeout wakeups compare against.
		/// </summary>
		public string ObservedSteamRootPath { get; set; } = string.Empty;
	}

	/// <summary>
	/// Delegates to GameDetectorStrategyCommon and only repackages the tuple into a
	/// PathValidationResult.
	/// </summary>
	internal static PathValidationResult ValidateTrackedGamesByInstallState
	(
		IReadOnlyDictionary<string, GAME_INFO> installedGames
	,	IReadOnlyDictionary<string, GAME_INFO> unavailableGames
	,	Func<string, GAME_INFO, bool> isGameInstalled
	)
	{
		(Dictionary<string, GAME_INFO> aAvailableGames, Dictionary<string, GAME_INFO> aUnavailableGames, string[] aRemovedPaths, GAME_INFO[] aRestoredGames) =
			GameDetectorStrategyCommon.ValidateTrackedGamesByInstallState
				( installedGames, unavailableGames, isGameInstalled );
		return new PathValidationResult( aAvailableGames, aUnavailableGames, aRemovedPaths, aRestoredGames );
	}

	/// <summary>
	/// Variant that judges each game by whether its path is available, ignoring manifests.
	/// </summary>
	internal static PathValidationResult ValidateTrackedGamesByPathAvailability
	(
		IReadOnlyDictionary<string, GAME_INFO> installedGames
	,	IReadOnlyDictionary<string, GAME_INFO> unavailableGames
	)
	{
		// The GAME_INFO argument is ignored; only the path decides.
		return ValidateTrackedGamesByInstallState
			( installedGames, unavailableGames, ( gamePath, _ ) => GameDetectorStrategyCommon.IsGamePathAvailable( gamePath ) );
	}

	/// <summary>
	/// Full scan. For every library root and every valid manifest it builds a game entry and keys
	/// the result by install path. App ids skipped for first discovery replace the pending set. A
	/// manifest that is not ready in a root with an earlier find is dropped without becoming
	/// pending.
	/// </summary>
	internal Dictionary<string, GAME_INFO> CollectGames( string steamRootPath, CancellationToken ct )
	{
		Dictionary<string, GAME_INFO>    aCollected  = new( StringComparer.OrdinalIgnoreCase );
		// Collects the app ids that are held back this pass; at the end they replace the whole
		// pending set.
		HashSet<string>                  aSkippedAppIds = new( StringComparer.OrdinalIgnoreCase );
		// Local copy of the discovered roots that grows during this pass, so once one game is
		// found in a root, later manifests in the same root count as being in a discovered
		// location.
		HashSet<string>                  aDiscoveredLibraryRoots =
			new( GetDiscoveredLibraryRoots(), StringComparer.OrdinalIgnoreCase );
		// Roots come from the Steam root and libraryfolders.vdf; they are read fresh on every
		// scan.
		foreach( string libraryRoot in GetSteamLibraryRoots( steamRootPath ) )
		{
			foreach( string manifestPath in EnumerateManifestPaths( libraryRoot ) )
			{
				// Checked once per manifest, so cancellation interrupts a scan between files.
				ct.ThrowIfCancellationRequested();
				if( TryExtractAppIdFromManifestPath( manifestPath, out string? appId ) == false )
				{
					continue;
				}

				// Parses the manifest without checking that the install folder exists;
				// TryCreateGameInfo checks that below.
				SteamLibraryGameLocation? gameLocation = TryCreateGameLocation( libraryRoot, manifestPath );
				if( gameLocation.HasValue == false )
				{
					continue;
				}

				// Decides between holding the app id back (unknown root) and silently dropping a
				// not-ready manifest (known root).
				bool hasDiscoveredLocation = aDiscoveredLibraryRoots.Contains( gameLocation.Value.LibraryRoot );
				if( ShouldSkipFirstDiscoveryByManifest( gameLocation.Value.Manifest, hasDiscoveredLocation ) )
				{
					aSkippedAppIds.Add( appId! );
					continue;
				}

				// Repeats the readiness test, so in a discovered root a manifest that is not ready
				// is dropped here instead of becoming pending.
				if( IsReadyForInstallMonitoring( gameLocation.Value.Manifest ) == false )
				{
					continue;
				}

				// Passing the already built location avoids a second lookup through
				// TryResolveGameLocation.
				GAME_INFO? gameInfo = TryCreateGameInfo( steamRootPath, appId!, ct, gameLocation );
				// A null result covers a missing install folder and a blacklisted name.
				if( gameInfo.HasValue == false || string.IsNullOrWhiteSpace( gameInfo.Value.Path ) )
				{
					continue;
				}

				// Keyed by install path, so two manifests pointing at the same folder leave only
				// the later one.
				aCollected[ gameInfo.Value.Path ] = gameInfo.Value;
				// The root is recorded both in the shared set and in the local copy, so later
				// scans and the rest of this pass treat it as discovered.
				RememberDiscoveredLibraryRoot( gameLocation.Value.LibraryRoot );
				aDiscoveredLibraryRoots.Add( gameLocation.Value.LibraryRoot );
			}
		}

		// Replacing, not adding, means app ids that are ready now or gone leave the pending set
		// after each full scan.
		ReplacePendingFirstDiscoveryAppIds( aSkippedAppIds );
		return aCollected;
	}

	/// <summary>
	/// Overload that resolves the game's location from the app id.
	/// </summary>
	internal GAME_INFO? TryCreateGameInfo( string steamRootPath, string appId, CancellationToken ct )
	{
		return TryCreateGameInfo( steamRootPath, appId, ct, null );
	}

	/// <summary>
	/// Builds the game entry. It resolves the location if none is given, requires the install path
	/// to exist, drops blacklisted names, records the path-to-app-id mapping and gets the art. The
	/// entry then goes through the cloud preset rewrite and the cloud art mask.
	/// </summary>
	internal GAME_INFO? TryCreateGameInfo( string steamRootPath, string appId, CancellationToken ct, SteamLibraryGameLocation? gameLocation )
	{
		ct.ThrowIfCancellationRequested();
		// ??= keeps a location the caller passed in and looks one up only when it is null.
		gameLocation ??= TryResolveGameLocation( steamRootPath, appId );
		if( gameLocation.HasValue == false )
		{
			return null;
		}

		// An install path that exists as a file is accepted as well as a folder.
		if( Directory.Exists( gameLocation.Value.InstallPath ) == false &&
		    File.Exists( gameLocation.Value.InstallPath ) == false )
		{
			return null;
		}

		SteamAppManifest manifest = gameLocation.Value.Manifest;
		// Uses the cloud override's keyword list when it has one, otherwise the default list.
		if( IsBlacklistedGameName( manifest.Name, GetSteamBlacklistKeywords() ) )
		{
			return null;
		}

		// Recorded before the art fetch, so even a game whose art fails is tracked by app id.
		// TrimTrackedGameAppIds removes the mapping later if the path never reaches a cache.
		RememberTrackedGameAppId( gameLocation.Value.InstallPath, appId );
		// This can delete the app's art folder or download art, depending on whether remote art is
		// allowed.
		SteamArtInfo artInfo = GetOrFetchArtInfo( appId, gameLocation.Value.Manifest.Name, ct );
		// CreateTime is set to now here; UpdateGameCache replaces it with the earlier value for
		// paths it has seen before.
		GAME_INFO    gameInfo = new()
		{
			Name            = gameLocation.Value.Manifest.Name
		,	Path            = gameLocation.Value.InstallPath
		,	ArtPath         = artInfo.Path
		,	ArtHash         = artInfo.Hash
		,	ArtType         = string.IsNullOrEmpty( artInfo.Path ) ? GameArtType.NONE : GameArtType.CACHE_LOGO,
			LinkedProfileId = string.Empty,
			Uninstalled     = false,
			Removed         = false,
			GamePlatform    = PLATFORM_NAME,
			CreateTime      = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
		}
		;
		// Anchor derived from the install folder; the cloud preset matcher uses it.
		GAME_INFO    rawGameInfo  = gameInfo;
		string       anchor       = QECommon.Feature.GameDetectionCloudPresetMatcher.GetAnchorFromInstallDir(gameLocation.Value.InstallPath);
		// The preset rewrite runs before the art mask, so the mask applies to the rewritten entry.
		GAME_INFO    finalGameInfo = ApplyCloudPresetRewrite(rawGameInfo, anchor, ct);
		return ApplyCloudArtMask(finalGameInfo);
	}

	/// <summary>
	/// Keeps previous entries whose path still exists but that the current scan did not produce,
	/// for example a folder whose manifest was deleted. Entries from the current scan always win.
	/// </summary>
	internal static void PreserveTrackedGamesWithoutManifest
	(
		IDictionary<string, GAME_INFO> currentGames
	,	IReadOnlyDictionary<string, GAME_INFO> previousGames
	)
	{
		QEDebug.QE.Verify( currentGames != null );
		QEDebug.QE.Verify( previousGames != null );

		// Only adds missing keys; keys already in currentGames are never overwritten.
		foreach( var previousGame in previousGames )
		{
			// Checks only that the path is available; the manifest is not consulted again.
			if( currentGames.ContainsKey( previousGame.Key ) == false &&
			    IsGamePathAvailable( previousGame.Key ) )
			{
				currentGames[ previousGame.Key ] = previousGame.Value;
			}
		}
	}

	/// <summary>
	/// Returns a copy so callers can enumerate it without holding the lock.
	/// </summary>
	private IReadOnlyList<string> GetDiscoveredLibraryRoots()
	{
		lock( m_InstalledGamesLock )
		{
			return [ .. m_DiscoveredLibraryRoots ];
		}
	}

	/// <summary>
	/// Copy made under the lock so the caller can use it while other threads change the map.
	/// </summary>
	private IReadOnlyDictionary<string, string> GetTrackedGameAppIds()
	{
		lock( m_InstalledGamesLock )
		{
			return new Dictionary<string, string>( m_TrackedGameAppIds, StringComparer.OrdinalIgnoreCase );
		}
	}

	/// <summary>
	/// Adding a root that is already present is a no-op because the set ignores duplicates
	/// case-insensitively.
	/// </summary>
	private void RememberDiscoveredLibraryRoot( string libraryRoot )
	{
		lock( m_InstalledGamesLock )
		{
			m_DiscoveredLibraryRoots.Add( libraryRoot );
		}
	}

	/// <summary>
	/// A blank path or app id is ignored so no empty key enters the map.
	/// </summary>
	private void RememberTrackedGameAppId( string gamePath, string appId )
	{
		if( string.IsNullOrWhiteSpace( gamePath ) || string.IsNullOrWhiteSpace( appId ) )
		{
			return;
		}

		lock( m_InstalledGamesLock )
		{
			m_TrackedGameAppIds[ gamePath ] = appId;
		}
	}

	/// <summary>
	/// Copy made under the lock, for the same reason as GetDiscoveredLibraryRoots.
	/// </summary>
	private IReadOnlyCollection<string> GetPendingFirstDiscoveryAppIds()
	{
		lock( m_InstalledGamesLock )
		{
			return [.. m_PendingFirstDiscoveryAppIds]
			;
		}
	}

	/// <summary>
	/// Maps each pending app id to its manifest path. It searches the discovered roots together
	/// with the roots configured now, and the first root that has the file wins. App ids with no
	/// manifest file in any root get no entry and therefore no watcher.
	/// </summary>
	private IReadOnlyDictionary<string, string> GetPendingManifestPaths( string steamRootPath )
	{
		// Without a usable Steam root there is nothing to watch, so the map is empty and the sync
		// disposes every pending watcher.
		if( string.IsNullOrWhiteSpace( steamRootPath ) ||
		    Directory.Exists( steamRootPath ) == false )
		{
			return new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
		}

		HashSet<string> aLibraryRoots =
			new( GetDiscoveredLibraryRoots(), StringComparer.OrdinalIgnoreCase )
			;
		foreach( string bLibraryRoot in GetSteamLibraryRoots( steamRootPath ) )
		{
			aLibraryRoots.Add( bLibraryRoot );
		}

		Dictionary<string, string> aManifestPaths = new( StringComparer.OrdinalIgnoreCase );
		foreach( string bAppId in GetPendingFirstDiscoveryAppIds() )
		{
			string? aManifestPath = TryResolveManifestPathFromLibraries( bAppId, aLibraryRoots );
			if( string.IsNullOrWhiteSpace( aManifestPath ) == false )
			{
				aManifestPaths[ bAppId ] = aManifestPath;
			}
		}

		return aManifestPaths;
	}

	/// <summary>
	/// Lists the steamapps folders to watch: those of the configured library roots and those of
	/// roots where games were found earlier. Only existing folders are listed, and duplicates
	/// collapse case-insensitively.
	/// </summary>
	private IReadOnlyCollection<string> GetManifestInventoryWatchPaths( string steamRootPath )
	{
		if( string.IsNullOrWhiteSpace( steamRootPath ) ||
		    Directory.Exists( steamRootPath ) == false )
		{
			return Array.Empty<string>();
		}

		HashSet<string> aWatchPaths =
			new( StringComparer.OrdinalIgnoreCase );
		foreach( string bLibraryRoot in GetSteamLibraryRoots( steamRootPath ) )
		{
			string aSteamAppsPath = Path.Combine( bLibraryRoot, STEAM_APPS_DIRECTORY_NAME );
			if( Directory.Exists( aSteamAppsPath ) )
			{
				aWatchPaths.Add( aSteamAppsPath );
			}
		}

		// Discovered roots are added as well, so a library that has dropped out of
		// libraryfolders.vdf is still watched while games from it are known.
		foreach( string bLibraryRoot in GetDiscoveredLibraryRoots() )
		{
			string aSteamAppsPath = Path.Combine( bLibraryRoot, STEAM_APPS_DIRECTORY_NAME );
			if( Directory.Exists( aSteamAppsPath ) )
			{
				aWatchPaths.Add( aSteamAppsPath );
			}
		}

		return [ .. aWatchPaths ];
	}

	/// <summary>
	/// Computes watch paths from both caches under the lock, so an unavailable game's path is
	/// watched too and its return is noticed.
	/// </summary>
	private IReadOnlyCollection<string> GetTrackedGameWatchPaths()
	{
		lock( m_InstalledGamesLock )
		{
			return CollectTrackedGameWatchPaths( m_InstalledGamesCache, m_UnavailableGamesCache );
		}
	}

	/// <summary>
	/// Reports the whole cached state again: every installed game as installed and every
	/// unavailable game as uninstalled. The caches are copied first so the reporting callbacks run
	/// outside the lock.
	/// </summary>
	protected override void ReportGameListStatus()
	{
		Dictionary<string, GAME_INFO> aInstalledGamesCache;
		Dictionary<string, GAME_INFO> aUnavailableGamesCache;
		lock( m_InstalledGamesLock )
		{
			aInstalledGamesCache = new Dictionary<string, GAME_INFO>( m_InstalledGamesCache, StringComparer.OrdinalIgnoreCase );
			aUnavailableGamesCache = new Dictionary<string, GAME_INFO>( m_UnavailableGamesCache, StringComparer.OrdinalIgnoreCase );
		}

		foreach( KeyValuePair<string, GAME_INFO> cachedGame in aInstalledGamesCache.ToArray() )
		{
			GAME_INFO gameInfo = cachedGame.Value;
			ReportInstalled( in gameInfo );
		}

		foreach( KeyValuePair<string, GAME_INFO> cachedGame in aUnavailableGamesCache )
		{
			ReportUninstalled( cachedGame.Value.Path );
		}
	}

	/// <summary>
	/// Clears and refills under a single lock, so readers see either the old set or the new one,
	/// never a partly built set.
	/// </summary>
	private void ReplacePendingFirstDiscoveryAppIds( IEnumerable<string> appIds )
	{
		lock( m_InstalledGamesLock )
		{
			m_PendingFirstDiscoveryAppIds.Clear();
			foreach( string appId in appIds )
			{
				m_PendingFirstDiscoveryAppIds.Add( appId );
			}
		}
	}

	/// <summary>
	/// Used when Steam itself is gone. It wipes all tracking state, then reports each previously
	/// installed path as uninstalled. Entries in the unavailable cache are cleared without a new
	/// report.
	/// </summary>
	private void ReportAllGamesUninstalled( CancellationToken ct )
	{
		Dictionary<string, GAME_INFO> previousGames;
		lock( m_InstalledGamesLock )
		{
			previousGames = new Dictionary<string, GAME_INFO>( m_InstalledGamesCache, StringComparer.OrdinalIgnoreCase );
			m_InstalledGamesCache.Clear();
			m_UnavailableGamesCache.Clear();
			m_TrackedGameAppIds.Clear();
			m_PendingFirstDiscoveryAppIds.Clear();
			m_DiscoveredLibraryRoots.Clear();
		}

		// Reporting happens after the lock is released, so a callback that calls back into this
		// class cannot deadlock.
		foreach( string gamePath in previousGames.Keys )
		{
			ct.ThrowIfCancellationRequested();
			ReportUninstalled( gamePath );
		}
	}

	/// <summary>
	/// Rechecks the cached games against their manifests without a full scan. It reports paths that
	/// disappeared and games that came back, writes the new caches and returns the paths the
	/// tracked-path watchers should follow.
	/// </summary>
	private IReadOnlyCollection<string> ValidateCachedGamePaths( CancellationToken ct )
	{
		// Read once, before the lock, and reused for every game in this pass.
		string steamRootPath = GetSteamRootPath();
		Dictionary<string, GAME_INFO> installedGamesCache;
		Dictionary<string, GAME_INFO> unavailableGamesCache;
		IReadOnlyDictionary<string, string> trackedGameAppIds;
		lock( m_InstalledGamesLock )
		{
			installedGamesCache = new Dictionary<string, GAME_INFO>( m_InstalledGamesCache, StringComparer.OrdinalIgnoreCase );
			unavailableGamesCache = new Dictionary<string, GAME_INFO>( m_UnavailableGamesCache, StringComparer.OrdinalIgnoreCase );
			trackedGameAppIds = new Dictionary<string, string>( m_TrackedGameAppIds, StringComparer.OrdinalIgnoreCase );
		}
		// IsTrackedGameInstalled decides each game, so a folder that still exists counts as
		// installed only if its manifest still points at it.
		PathValidationResult result = ValidateTrackedGamesByInstallState(
			installedGamesCache,
			unavailableGamesCache,
			( gamePath, _ ) => IsTrackedGameInstalled( steamRootPath, gamePath, trackedGameAppIds ) );

		// Removals are reported before restorations, and both happen before the caches are written
		// back.
		foreach( string gamePath in result.RemovedPaths )
		{
			ct.ThrowIfCancellationRequested();
			ReportUninstalled( gamePath );
		}

		foreach( GAME_INFO restoredGame in result.RestoredGames )
		{
			ct.ThrowIfCancellationRequested();
			ReportInstalled( restoredGame );
		}

		// The caches are replaced wholesale with the validation result, then the app id map is
		// trimmed to match.
		lock( m_InstalledGamesLock )
		{
			m_InstalledGamesCache.Clear();
			foreach( var cachedGame in result.AvailableGames )
			{
				m_InstalledGamesCache[ cachedGame.Key ] = cachedGame.Value;
			}

			m_UnavailableGamesCache.Clear();
			foreach( var unavailableGame in result.UnavailableGames )
			{
				m_UnavailableGamesCache[ unavailableGame.Key ] = unavailableGame.Value;
			}

			TrimTrackedGameAppIds();
		}

		// Computed from the local result rather than the fields, so the lock is not needed again.
		return CollectTrackedGameWatchPaths( result.AvailableGames, result.UnavailableGames );
	}

	/// <summary>
	/// A cached game counts as installed only if every check passes: its path is available, the
	/// Steam root exists, its app id is known, the manifest can be found and is ready, the
	/// manifest's install path equals the cached path, and that path is still available. For
	/// example, a game moved to another library resolves to a different path and returns false.
	/// </summary>
	private bool IsTrackedGameInstalled(
		string steamRootPath,
		string gamePath,
		IReadOnlyDictionary<string, string> trackedGameAppIds )
	{
		// A cheap check on the file system first, before any registry or manifest work.
		if( IsGamePathAvailable( gamePath ) == false )
		{
			return false;
		}

		if( string.IsNullOrWhiteSpace( steamRootPath ) ||
		    Directory.Exists( steamRootPath ) == false )
		{
			return false;
		}

		// Paths that have no recorded app id cannot be matched to a manifest, so they count as not
		// installed.
		if( trackedGameAppIds.TryGetValue( gamePath, out string? appId ) == false ||
		    string.IsNullOrWhiteSpace( appId ) )
		{
			return false;
		}

		// Discovered roots are searched first; a location found only through the full root list
		// adds that root to the discovered set.
		SteamLibraryGameLocation? gameLocation = TryResolveGameLocation( steamRootPath, appId );
		if( gameLocation is null ||
		    gameLocation.Value.Manifest.IsReadyForFirstDiscovery == false )
		{
			return false;
		}

		// Comparison ignores case because Windows paths do.
		if( string.Equals( gameLocation.Value.InstallPath, gamePath, StringComparison.OrdinalIgnoreCase ) == false )
		{
			return false;
		}

		// Checked a second time, in case the folder vanished while the manifest was being read.
		return IsGamePathAvailable( gameLocation.Value.InstallPath );
	}

	/// <summary>
	/// Retries every pending app id.
	/// </summary>
	private void ValidatePendingFirstDiscoveryGames( CancellationToken ct )
	{
		ValidatePendingFirstDiscoveryGames( ct, null );
	}

	/// <summary>
	/// Retries the pending app ids, or only those also in targetAppIds. The ones that now have a
	/// ready manifest and a valid game entry are merged into the installed set; the others stay
	/// pending. Pending ids outside the target are left unchanged.
	/// </summary>
	private void ValidatePendingFirstDiscoveryGames( CancellationToken ct, IReadOnlyCollection<string>? targetAppIds )
	{
		IReadOnlyCollection<string> pendingManifestAppIds = GetPendingFirstDiscoveryAppIds();
		if( pendingManifestAppIds.Count == 0 )
		{
			return;
		}

		// With a target list, only ids that are both pending and targeted are tried; an id that is
		// not pending is ignored.
		HashSet<string> targetPendingManifestAppIds = targetAppIds is null
			? new HashSet<string>( pendingManifestAppIds, StringComparer.OrdinalIgnoreCase )
			: new HashSet<string>( pendingManifestAppIds.Intersect( targetAppIds, StringComparer.OrdinalIgnoreCase ), StringComparer.OrdinalIgnoreCase );
		if( targetPendingManifestAppIds.Count == 0 )
		{
			return;
		}

		string steamRootPath = GetSteamRootPath();
		// Without a Steam root, no pending id can ever resolve, so the whole set is cleared.
		if( string.IsNullOrWhiteSpace( steamRootPath ) ||
		    Directory.Exists( steamRootPath ) == false )
		{
			ReplacePendingFirstDiscoveryAppIds( Array.Empty<string>() );
			return;
		}

		// Starts from the full pending set, so ids outside the target carry over untouched.
		HashSet<string> remainingPendingAppIds = new( pendingManifestAppIds, StringComparer.OrdinalIgnoreCase );
		Dictionary<string, GAME_INFO> discoveredGames = new( StringComparer.OrdinalIgnoreCase );
		foreach( string appId in targetPendingManifestAppIds )
		{
			ct.ThrowIfCancellationRequested();
			// Removed first and added back on each failure path, so only ids that succeed leave
			// the set.
			remainingPendingAppIds.Remove( appId );
			SteamLibraryGameLocation? gameLocation = TryResolveGameLocation( steamRootPath, appId );
			if( gameLocation.HasValue == false ||
			    ShouldSkipPendingFirstDiscovery( gameLocation.Value.Manifest ) )
			{
				// Still missing or still not ready: the id stays pending for the next signal.
				remainingPendingAppIds.Add( appId );
				continue;
			}

			GAME_INFO? gameInfo = TryCreateGameInfo( steamRootPath, appId, ct, gameLocation );
			if( gameInfo.HasValue == false ||
			    string.IsNullOrWhiteSpace( gameInfo.Value.Path ) )
			{
				remainingPendingAppIds.Add( appId );
				continue;
			}

			discoveredGames[ gameInfo.Value.Path ] = gameInfo.Value;
		}

		// Written before the cache update, so a rescan triggered by the reports sees the reduced
		// pending set.
		ReplacePendingFirstDiscoveryAppIds( remainingPendingAppIds );
		if( discoveredGames.Count == 0 )
		{
			return;
		}

		// Merges into a copy of the installed cache, so UpdateGameCache does not treat every other
		// game as removed.
		Dictionary<string, GAME_INFO> currentGames;
		lock( m_InstalledGamesLock )
		{
			currentGames = new Dictionary<string, GAME_INFO>( m_InstalledGamesCache, StringComparer.OrdinalIgnoreCase );
		}

		foreach( KeyValuePair<string, GAME_INFO> discoveredGame in discoveredGames )
		{
			currentGames[ discoveredGame.Key ] = discoveredGame.Value;
		}

		// UpdateGameCache reports only the newly added entries as installed, because the others
		// compare equal to their cached values.
		UpdateGameCache( currentGames, ct );
	}

	/// <summary>
	/// Applies a new installed set. It keeps CreateTime from either cache for known paths, reports
	/// new or changed games as installed and reports vanished ones as uninstalled. It then rewrites
	/// the caches: vanished games move to the unavailable cache and games present again leave it.
	/// </summary>
	private void UpdateGameCache( Dictionary<string, GAME_INFO> currentGames, CancellationToken ct )
	{
		Dictionary<string, GAME_INFO> previousGames;
		Dictionary<string, GAME_INFO> previousUnavailableGames;
		lock( m_InstalledGamesLock )
		{
			previousGames = new Dictionary<string, GAME_INFO>( m_InstalledGamesCache, StringComparer.OrdinalIgnoreCase );
			previousUnavailableGames = new Dictionary<string, GAME_INFO>( m_UnavailableGamesCache, StringComparer.OrdinalIgnoreCase );
		}

		// ToArray is needed because the loop writes back into currentGames while enumerating it.
		foreach( KeyValuePair<string, GAME_INFO> currentGame in currentGames.ToArray() )
		{
			ct.ThrowIfCancellationRequested();
			GAME_INFO currentGameInfo = currentGame.Value;
			// Checks the installed cache first, then the unavailable one, so a restored game keeps
			// its original CreateTime.
			if( previousGames.TryGetValue( currentGame.Key, out GAME_INFO previousGameInfo ) ||
			    previousUnavailableGames.TryGetValue( currentGame.Key, out previousGameInfo ) )
			{
				currentGameInfo.CreateTime = previousGameInfo.CreateTime;
				currentGames[ currentGame.Key ] = currentGameInfo;
			}
		}

		// A path is reported when it is new or when its value no longer equals the cached one;
		// unchanged games are not reported again.
		foreach( KeyValuePair<string, GAME_INFO> currentGame in currentGames )
		{
			ct.ThrowIfCancellationRequested();
			if( previousGames.TryGetValue( currentGame.Key, out GAME_INFO previousGameInfo ) == false )
			{
				GAME_INFO currentGameInfo = currentGame.Value;
				ReportInstalled( in currentGameInfo );
				continue;
			}

			// The comparison includes CreateTime, which was copied above, so a rescan that changed
			// nothing reports nothing.
			if( previousGameInfo != currentGame.Value )
			{
				GAME_INFO currentGameInfo = currentGame.Value;
				ReportInstalled( in currentGameInfo );
			}
		}

		// Every path in the previous installed set that is missing from the new set is reported
		// once as uninstalled.
		foreach( string gamePath in previousGames.Keys.Except( currentGames.Keys, StringComparer.OrdinalIgnoreCase ) )
		{
			ct.ThrowIfCancellationRequested();
			ReportUninstalled( gamePath );
		}

		// Reporting happens before this block, outside the lock. Another thread may therefore
		// observe the caches before they reflect the reports.
		lock( m_InstalledGamesLock )
		{
			m_InstalledGamesCache.Clear();
			foreach( var currentGame in currentGames )
			{
				m_InstalledGamesCache[ currentGame.Key ] = currentGame.Value;
			}

			// The last known info of a vanished game is kept, so the tracked-path watchers can
			// still follow its folder.
			foreach( string missingGamePath in previousGames.Keys.Except( currentGames.Keys, StringComparer.OrdinalIgnoreCase ) )
			{
				m_UnavailableGamesCache[ missingGamePath ] = previousGames[ missingGamePath ];
			}

			// A game that is present again must not stay in the unavailable cache at the same
			// time.
			foreach( string gamePath in currentGames.Keys )
			{
				m_UnavailableGamesCache.Remove( gamePath );
			}

			// Runs inside the lock, since it reads both caches and changes the app id map.
			TrimTrackedGameAppIds();
		}
	}

	/// <summary>
	/// Drops app id entries whose path is in neither cache. Every caller shown holds
	/// m_InstalledGamesLock while calling it.
	/// </summary>
	private void TrimTrackedGameAppIds()
	{
		HashSet<string> aTrackedPaths = new( m_InstalledGamesCache.Keys, StringComparer.OrdinalIgnoreCase );
		foreach( string unavailableGamePath in m_UnavailableGamesCache.Keys )
		{
			aTrackedPaths.Add( unavailableGamePath );
		}

		// ToArray materialises the orphan keys before removing them from the map.
		foreach( string orphanGamePath in m_TrackedGameAppIds.Keys.Except( aTrackedPaths, StringComparer.OrdinalIgnoreCase ).ToArray() )
		{
			m_TrackedGameAppIds.Remove( orphanGamePath );
		}
	}

	private static bool IsGamePathAvailable( string gamePath )
	{
		return GameDetectorStrategyCommon.IsGamePathAvailable( gamePath );
	}

	/// <summary>
	/// One full rescan pass. A missing Steam root clears all state and returns an empty map.
	/// Otherwise it scans, keeps games whose manifest is gone but whose folder remains, and applies
	/// the result. Any exception, cancellation included, is logged and turns into null.
	/// </summary>
	private Dictionary<string, GAME_INFO>? RescanPlatformCore( CancellationToken ct )
	{
		try
		{
			// The empty map returned here tells the caller there are no games, whereas null means
			// the pass failed.
			if( TryGetInstalledSteamRootPath( out string steamRootPath ) == false )
			{
				ReportAllGamesUninstalled( ct );
				return [
				]
				;
			}

			Dictionary<string, GAME_INFO> currentGames = RefreshCurrentGameList( steamRootPath, ct );
			lock( m_InstalledGamesLock )
			{
				// Reads m_InstalledGamesCache directly, so the lock must be held.
				PreserveTrackedGamesWithoutManifest( currentGames, m_InstalledGamesCache );
			}

			// Runs after preservation, so kept entries compare equal to their cached copies and
			// are not reported again.
			UpdateGameCache( currentGames, ct );
			return currentGames;
		}
		catch( Exception pException )
		{
			QEDebug.Log.Error( $"[GameDetection] Windows Steam rescan failed. {pException}" );
			return null;
		}
	}

	/// <summary>
	/// True only when the registry gives a non-blank path that exists as a directory.
	/// </summary>
	private bool TryGetInstalledSteamRootPath( out string steamRootPath )
	{
		steamRootPath = GetSteamRootPath();
		return !string.IsNullOrWhiteSpace( steamRootPath ) &&
		       Directory.Exists( steamRootPath );
	}

	private Dictionary<string, GAME_INFO> RefreshCurrentGameList( string steamRootPath, CancellationToken ct )
	{
		return CollectGames( steamRootPath, ct );
	}

	/// <summary>
	/// Forwards to the base Rescan with no cancellation.
	/// </summary>
	public override void RefreshGamePathAvailability()
	{
		Rescan( System.Threading.CancellationToken.None );
	}

	/// <summary>
	/// Main loop. Between waits it rescans when flagged, then waits on inventory, tracked-path and
	/// pending-manifest handles in that order. The handlers test the wait index in turn and so
	/// route the wakeup. The using declarations dispose all watchers when cancellation ends the
	/// loop with an exception.
	/// </summary>
	protected override void RunDetectionLoop( CancellationToken ct )
	{
		using ManifestInventoryWatcherGroup watcherGroup = new();
		using TrackedGamePathWatcherGroup trackedGamePathWatchers = new( TryBuildTrackedGameDirectoryWatchArguments );
		using PendingManifestWatcherGroup pendingFirstDiscoveryWatchers = new();
		// NeedsRescan starts true, so the first pass scans and creates the watchers.
		DetectionLoopState state = new();

		while( true )
		{
			ct.ThrowIfCancellationRequested();
			if( state.NeedsRescan )
			{
				PerformDetectionLoopRescan( watcherGroup, trackedGamePathWatchers, pendingFirstDiscoveryWatchers, state, ct );
			}

			// Captured before the wait, so a pending wakeup index maps to the same app id order as
			// the handles being waited on.
			IReadOnlyList<string> pendingManifestAppIds = pendingFirstDiscoveryWatchers.GetAppIdsInWaitOrder();
			IReadOnlyList<WaitHandle> trackedGamePathWaitHandles = trackedGamePathWatchers.GetWaitHandles();
			// Also captured before the wait; the tracked-path group can change when the
			// tracked-path branch resyncs it.
			int trackedGamePathWatcherCount = trackedGamePathWaitHandles.Count;
			// Handles are joined in the order inventory, tracked paths, pending manifests. The
			// handler offsets below assume that order.
			int waitResult = WaitForChange( ct,
				watcherGroup.GetWaitHandles(),
				trackedGamePathWaitHandles,
				pendingFirstDiscoveryWatchers.GetWaitHandles() );
			// Index 0 is the cancellation slot, so the token is checked to end the loop by
			// throwing.
			if( waitResult == 0 )
			{
				ct.ThrowIfCancellationRequested();
			}

			// A timeout is always consumed here, whether or not a rescan is flagged.
			if( TryHandleTimeoutWakeup( waitResult, state ) )
			{
				continue;
			}

			if( TryHandleManualRescanWakeup( waitResult, state ) )
			{
				continue;
			}

			// Inventory wakeups flag a full rescan, which runs at the top of the next pass.
			if( TryHandleManifestInventoryWakeup( waitResult, watcherGroup.Count, state ) )
			{
				continue;
			}

			// Tracked-path wakeups revalidate the cached games and resync only the tracked-path
			// watchers, without a full scan.
			if( TryHandleTrackedGamePathWakeup( waitResult, watcherGroup.Count, trackedGamePathWatcherCount ) )
			{
				// TryRefreshTrackedGamePathAvailability runs ValidateCachedGamePaths and yields
				// the new watch paths; the watchers are resynced only when it succeeds.
				if( TryRefreshTrackedGamePathAvailability( ValidateCachedGamePaths, out IReadOnlyCollection<string> trackedGamePaths ) )
				{
					trackedGamePathWatchers.SyncWatchPaths( trackedGamePaths );
				}

				continue;
			}

			// Handles before this range are the inventory handles plus the tracked-path handles
			// that were waited on.
			if( TryHandlePendingManifestWakeup( waitResult, watcherGroup.Count + trackedGamePathWatcherCount, pendingManifestAppIds, pendingFirstDiscoveryWatchers, ct ) )
			{
				continue;
			}

			// Any index that no handler claims falls back to a full rescan.
			state.NeedsRescan = true;
		}
	}

	/// <summary>
	/// Runs one full scan, then resyncs all three watcher groups from its result and records the
	/// root it used. Manual rescan requests are completed only after that, so a requester sees the
	/// updated state.
	/// </summary>
	private void PerformDetectionLoopRescan
	(
		ManifestInventoryWatcherGroup    manifestInventoryWatchers
	,	TrackedGamePathWatcherGroup trackedGamePathWatchers
	,	PendingManifestWatcherGroup      pendingManifestWatchers
	,	DetectionLoopState               state
	,	CancellationToken                ct
	)
	{
		// Read before the scan and stored afterwards, so a later timeout compares against the root
		// this scan used.
		string steamRootPath = GetSteamRootPath();
		// Return value ignored; the caches and pending set the scan updated are what the watchers
		// are built from.
		RescanPlatformCore( ct );
		// The watchers are synced after the scan because their paths come from the discovered
		// roots, caches and pending set it just updated.
		manifestInventoryWatchers.SyncWatchPaths( GetManifestInventoryWatchPaths( steamRootPath ) );
		trackedGamePathWatchers.SyncWatchPaths( GetTrackedGameWatchPaths() );
		pendingManifestWatchers.SyncManifestPaths( GetPendingManifestPaths( steamRootPath ) );
		state.ObservedSteamRootPath = steamRootPath;
		state.NeedsRescan           = false;
		if( state.HasPendingManualRescan == false )
		{
			return;
		}

		// Base-class hook that releases callers waiting on a manual rescan.
		CompletePendingManualRescanRequests();
		state.HasPendingManualRescan = false;
	}

	/// <summary>
	/// Claims only timeout results. A full rescan is flagged only when ShouldRescanOnTimeout says
	/// the root path warrants one; otherwise the loop simply waits again.
	/// </summary>
	private bool TryHandleTimeoutWakeup( int waitResult, DetectionLoopState state )
	{
		if( waitResult != (int)WaitHandle.WaitTimeout )
		{
			return false;
		}

		string currentSteamRootPath = GetSteamRootPath();
		// The observed root is updated right away, so the next timeout compares against the new
		// path.
		if( ShouldRescanOnTimeout( state.ObservedSteamRootPath, currentSteamRootPath ) )
		{
			state.ObservedSteamRootPath = currentSteamRootPath;
			state.NeedsRescan           = true;
			return true;
		}

		return true;
	}

	/// <summary>
	/// Marks the manual request so the next rescan completes it, and forces that rescan.
	/// </summary>
	private static bool TryHandleManualRescanWakeup( int waitResult, DetectionLoopState state )
	{
		if( IsManualRescanWaitResult( waitResult ) == false )
		{
			return false;
		}

		state.HasPendingManualRescan = true;
		state.NeedsRescan            = true;
		return true;
	}

	/// <summary>
	/// Claims wait indices that fall among the inventory handles.
	/// </summary>
	private static bool TryHandleManifestInventoryWakeup
	(
		int waitResult
	,	int manifestInventoryWatcherCount
	,	DetectionLoopState state
	)
	{
		// Watcher handles start at index 2, after the base handles for cancellation and manual
		// rescan. For example, with 3 inventory watchers, results 2 to 4 map to indices 0 to 2.
		int manifestInventoryWaitIndex = waitResult - 2;
		if( manifestInventoryWaitIndex < 0 ||
		    manifestInventoryWaitIndex >= manifestInventoryWatcherCount )
		{
			return false;
		}

		state.NeedsRescan = true;
		return true;
	}

	/// <summary>
	/// Claims indices that fall among the tracked-path handles, which follow the inventory handles.
	/// </summary>
	private static bool TryHandleTrackedGamePathWakeup( int waitResult, int manifestInventoryWatcherCount, int trackedGamePathWatcherCount )
	{
		// For example, with 3 inventory and 2 tracked watchers, result 6 gives 6 - 2 - 3 = 1,
		// which is inside the tracked range 0 to 1.
		int trackedGamePathWaitIndex = waitResult - 2 - manifestInventoryWatcherCount;
		return trackedGamePathWaitIndex >= 0 &&
		    trackedGamePathWaitIndex < trackedGamePathWatcherCount;
	}

	/// <summary>
	/// Claims indices among the pending-manifest handles. It retries only the app id whose handle
	/// fired, then resyncs the pending watchers with the reduced pending set.
	/// </summary>
	private bool TryHandlePendingManifestWakeup
	(
		int waitResult
	,	int precedingWatcherCount
	,	IReadOnlyList<string> pendingManifestAppIds
	,	PendingManifestWatcherGroup pendingManifestWatchers
	,	CancellationToken ct
	)
	{
		// Adds 1 because TryGetPendingManifestWaitIndex subtracts 1 more, giving waitResult - 2 -
		// precedingWatcherCount. For example, with 3 inventory and 2 tracked watchers, result 7
		// gives pending index 0.
		if( TryGetPendingManifestWaitIndex( waitResult, precedingWatcherCount + 1, pendingManifestAppIds.Count,
			out int pendingManifestWaitIndex ) == false )
		{
			return false;
		}

		// The app id is looked up in the list captured before the wait, so it matches the handle
		// that actually fired.
		ValidatePendingFirstDiscoveryGames( ct, [
			pendingManifestAppIds[ pendingManifestWaitIndex ]
		]
		)
		;
		// Resyncing disposes the watcher of an id that has just been discovered; an id that is
		// still pending keeps its watcher.
		pendingManifestWatchers.SyncManifestPaths( GetPendingManifestPaths( GetSteamRootPath() ) );
		return true;
	}

	/// <summary>
	/// Joins the three handle groups in the fixed order that the wakeup handlers' index arithmetic
	/// expects, then waits through the base overload.
	/// </summary>
	private int WaitForChange
	(
		CancellationToken ct
	,	IReadOnlyCollection<WaitHandle>    manifestInventoryWaitHandles
	,	IReadOnlyCollection<WaitHandle>    trackedGamePathWaitHandles
	,	IReadOnlyCollection<WaitHandle>    pendingManifestWaitHandles
	)
	{
		List<WaitHandle> allWaitHandles =
			[
			]
			;
		// Changing this order would send wakeups to the wrong handler.
		allWaitHandles.AddRange( manifestInventoryWaitHandles );
		allWaitHandles.AddRange( trackedGamePathWaitHandles );
		allWaitHandles.AddRange( pendingManifestWaitHandles );
		return WaitForChange( ct, allWaitHandles, DETECTION_LOOP_WAKE_INTERVAL_MS );
	}

	/// <summary>
	/// Index into the pending list is waitResult - 1 - precedingWaitHandleCount; it is valid only
	/// within 0 to count - 1.
	/// </summary>
	internal static bool TryGetPendingManifestWaitIndex
	(
		int waitResult
	,	int precedingWaitHandleCount
	,	int pendingManifestWatcherCount
	,	out int pendingManifestWaitIndex
	)
	{
		// For example, waitResult 7 with 6 preceding handles gives 0, and with 2 pending watchers
		// only indices 0 and 1 are accepted.
		pendingManifestWaitIndex = waitResult - 1 - precedingWaitHandleCount;
		return pendingManifestWaitIndex >= 0 &&
		    pendingManifestWaitIndex < pendingManifestWatcherCount;
	}

	/// <summary>
	/// Thin wrapper over the shared rule, kept internal on this class.
	/// </summary>
	internal static bool ShouldRescanOnTimeout( string? previousSteamRootPath, string currentSteamRootPath )
	{
		return GameDetectorStrategyCommon.ShouldRescanOnTimeout( previousSteamRootPath, currentSteamRootPath );
	}

	/// <summary>
	/// Resolves the registry location (hive, key path and value names), using fields from the cloud
	/// override where present and defaults otherwise. It then reads both registry views and returns
	/// the first non-blank value, or an empty string when none is found.
	/// </summary>
	private string GetSteamRootPath()
	{
		// Cloud `registry` override (if present) takes precedence over the
		// hardcoded defaults.
		var resolved = CloudConfigRegistryResolver.TryResolve( m_pCloudRegistryOverride,
			RegistryHive.LocalMachine );
		// Each part falls back on its own, so a resolved override can supply some fields and
		// default the others.
		RegistryHive                       hive       = resolved?.Hive       ?? RegistryHive.LocalMachine;
		string                             registryPath = resolved?.Path      ?? STEAM_REGISTRY_PATH;
		IReadOnlyList<string>              valueNames = resolved?.ValueNames ?? s_DefaultSteamValueNames;

		// The 64-bit view is tried first; the 32-bit view is tried only when the first yields
		// nothing.
		foreach( RegistryView registryView in s_RegistryViews )
		{
			string? value = TryReadRegistryStringValue( hive, registryView, registryPath, valueNames );
			if( string.IsNullOrWhiteSpace( value ) == false )
			{
				return value;
			}
		}

		// Callers treat an empty string as Steam not being installed.
		return string.Empty;
	}

	/// <summary>
	/// Opens the key in the given hive and view and returns the first value name whose data is a
	/// non-blank string. A missing key, non-string data or an exception (logged) gives null.
	/// </summary>
	private static string? TryReadRegistryStringValue( RegistryHive hive, RegistryView registryView, string registryPath, IReadOnlyList<string> valueNames )
	{
		QEDebug.QE.Verify( !string.IsNullOrWhiteSpace( registryPath ) );
		QEDebug.QE.Verify( valueNames != null && valueNames.Count > 0 );

		try
		{
			using RegistryKey baseKey = RegistryKey.OpenBaseKey( hive, registryView );
			using RegistryKey? registryKey = baseKey.OpenSubKey( registryPath );
			// OpenSubKey returns null for a missing key, which simply means this view has no Steam
			// entry.
			if( registryKey is null )
			{
				return null;
			}

			// Walk the ValueNames list in order, returning the first
			// non-empty string value.
			foreach( string valueName in valueNames )
			{
				// The pattern test skips values stored as numbers or binary as well as blank
				// strings.
				if( registryKey.GetValue( valueName ) is string registryValue &&
					string.IsNullOrWhiteSpace( registryValue ) == false )
				{
					return registryValue;
				}
			}

			return null;
		}
		catch( Exception pException )
		{
			QEDebug.Log.Warning( $"[GameDetection] Failed to read registry value from {hive}:{registryView}:{registryPath}. {pException.Message}" );
			return null;
		}
	}

	/// <summary>
	/// Reads a manifest line by line with s_KeyValuePattern, ignoring how deeply a line is nested.
	/// For a key that appears more than once, the last occurrence wins. It returns null unless both
	/// name and installdir are non-blank.
	/// </summary>
	internal static SteamAppManifest? TryReadManifest( string manifestPath )
	{
		if( string.IsNullOrWhiteSpace( manifestPath ) || File.Exists( manifestPath ) == false )
		{
			return null;
		}

		string? manifestName = null;
		string? installDir = null;
		int stateFlags = 0;
		long sizeOnDisk = 0;
		// File.ReadLines streams the file, so only the current line is held in memory.
		foreach( string line in File.ReadLines( manifestPath ) )
		{
			Match match = s_KeyValuePattern.Match( line );
			if( match.Success == false )
			{
				continue;
			}

			string key = match.Groups[ "key" ].Value;
			string value = match.Groups[ "value" ].Value;
			// Key comparisons ignore case, so "Name" and "name" both match.
			if( string.Equals( key, "name", StringComparison.OrdinalIgnoreCase ) )
			{
				manifestName = value;
				continue;
			}

			if( string.Equals( key, "installdir", StringComparison.OrdinalIgnoreCase ) )
			{
				installDir = value;
				continue;
			}

			if( string.Equals( key, "StateFlags", StringComparison.OrdinalIgnoreCase ) )
			{
				// A value that is not a number leaves 0, because TryParse sets the output to 0
				// when it fails.
				int.TryParse( value, out stateFlags );
				continue;
			}

			if( string.Equals( key, "SizeOnDisk", StringComparison.OrdinalIgnoreCase ) )
			{
				long.TryParse( value, out sizeOnDisk );
			}
		}

		// StateFlags and SizeOnDisk may stay 0, which makes the manifest not ready, but name and
		// installdir are required.
		if( string.IsNullOrWhiteSpace( manifestName ) || string.IsNullOrWhiteSpace( installDir ) )
		{
			return null;
		}

		return new SteamAppManifest( manifestName, installDir, stateFlags, sizeOnDisk );
	}

	/// <summary>
	/// Collects library roots: the Steam root itself plus every "path" value in
	/// steamapps\libraryfolders.vdf. All are normalised to full paths without a trailing separator,
	/// and duplicates collapse case-insensitively.
	/// </summary>
	internal static IReadOnlyList<string> GetSteamLibraryRoots( string steamRootPath )
	{
		HashSet<string> aLibraryRoots = new( StringComparer.OrdinalIgnoreCase );

		// The Steam root counts as a library even when libraryfolders.vdf is missing.
		AddLibraryRoot( steamRootPath );
		string aLibraryFoldersPath =
			Path.Combine( steamRootPath, STEAM_APPS_DIRECTORY_NAME, STEAM_LIBRARY_FOLDERS_FILE_NAME );
		if( File.Exists( aLibraryFoldersPath ) == false )
		{
			return [ .. aLibraryRoots ];
		}

		foreach( string line in File.ReadLines( aLibraryFoldersPath ) )
		{
			Match match = s_KeyValuePattern.Match( line );
			if( match.Success == false || string.Equals( match.Groups[ "key" ].Value, "path",
				    StringComparison.OrdinalIgnoreCase ) == false )
			{
				continue;
			}

			// vdf files escape backslashes, so "D:\\Lib" becomes D:\Lib before normalisation.
			AddLibraryRoot( UnescapeSteamPath( match.Groups[ "value" ].Value ) );
		}

		return [ .. aLibraryRoots ];

		// Local helper that shares aLibraryRoots, so every root goes through the same
		// normalisation.
		void AddLibraryRoot( string path )
		{
			// Normalising lets D:\Lib\ and d:\lib collapse to one entry; paths that cannot be
			// normalised are dropped.
			string? normalizedPath = NormalizeSteamLibraryRoot( path );
			if( normalizedPath is null )
			{
				return;
			}

			aLibraryRoots.Add( normalizedPath );
		}
	}

	/// <summary>
	/// For example, app id 123 gives appmanifest_123.acf.
	/// </summary>
	internal static string BuildManifestFileName( string appId )
	{
		return $"{STEAM_APP_MANIFEST_PREFIX}{appId}{STEAM_APP_MANIFEST_EXTENSION}";
	}

	/// <summary>
	/// A manifest is held back for first discovery only when it is not ready and its root has no
	/// earlier find.
	/// </summary>
	internal static bool ShouldSkipFirstDiscoveryByManifest( in SteamAppManifest manifest, bool hasDiscoveredLocation )
	{
		return hasDiscoveredLocation == false && manifest.IsReadyForFirstDiscovery == false;
	}

	/// <summary>
	/// Pending retries use readiness alone, since the root no longer matters once an id is pending.
	/// </summary>
	internal static bool ShouldSkipPendingFirstDiscovery( in SteamAppManifest manifest )
	{
		return manifest.IsReadyForFirstDiscovery == false;
	}

	/// <summary>
	/// A game is reported only after its manifest passes the same readiness test.
	/// </summary>
	internal static bool IsReadyForInstallMonitoring( in SteamAppManifest manifest )
	{
		return manifest.IsReadyForFirstDiscovery;
	}

	/// <summary>
	/// Searches the discovered roots first, then every configured root. A root found only by the
	/// wider search is added to the discovered set.
	/// </summary>
	private SteamLibraryGameLocation? TryResolveGameLocation( string steamRootPath, string appId )
	{
		SteamLibraryGameLocation? discoveredLocation = TryResolveGameLocationFromDiscoveredLibraries( appId );
		if( discoveredLocation.HasValue )
		{
			return discoveredLocation;
		}

		// The fallback rereads libraryfolders.vdf, which picks up libraries added since the last
		// scan.
		IReadOnlyList<string> libraryRoots = GetSteamLibraryRoots( steamRootPath );
		SteamLibraryGameLocation? fallbackLocation = TryResolveGameLocationFromLibraries( appId, libraryRoots );
		if( fallbackLocation.HasValue )
		{
			RememberDiscoveredLibraryRoot( fallbackLocation.Value.LibraryRoot );
		}

		return fallbackLocation;
	}

	private SteamLibraryGameLocation? TryResolveGameLocationFromDiscoveredLibraries( string appId )
	{
		return TryResolveGameLocationFromLibraries( appId, GetDiscoveredLibraryRoots() );
	}

	/// <summary>
	/// Returns the first root whose manifest exists, parses and points at an install folder that
	/// exists; a root failing any of these is skipped.
	/// </summary>
	private static SteamLibraryGameLocation? TryResolveGameLocationFromLibraries
	(
		string appId
	,	IEnumerable<string> libraryRoots
	)
	{
		foreach( string libraryRoot in libraryRoots )
		{
			// Wraps the single root in a collection so the shared manifest path lookup can be
			// reused.
			string? aManifestPath = TryResolveManifestPathFromLibraries( appId, [
				libraryRoot
			]
			)
			;
			if( string.IsNullOrWhiteSpace( aManifestPath ) )
			{
				continue;
			}

			SteamAppManifest? manifest = TryReadManifest( aManifestPath );
			if( manifest is null )
			{
				continue;
			}

			string installPath =
				Path.Combine( libraryRoot, STEAM_APPS_DIRECTORY_NAME, STEAM_COMMON_DIRECTORY_NAME,
					manifest.Value.InstallDir );
			// Unlike TryCreateGameLocation, this requires the install folder to exist, so a
			// leftover manifest in one library does not hide the real install in another.
			if( Directory.Exists( installPath ) == false )
			{
				continue;
			}

			return new SteamLibraryGameLocation( libraryRoot, manifest.Value, installPath );
		}

		return null;
	}

	/// <summary>
	/// Builds a location straight from a known manifest path; the install path is not checked for
	/// existence here.
	/// </summary>
	private static SteamLibraryGameLocation? TryCreateGameLocation( string libraryRoot, string manifestPath )
	{
		SteamAppManifest? manifest = TryReadManifest( manifestPath );
		if( manifest is null )
		{
			return null;
		}

		string installPath = Path.Combine( libraryRoot, STEAM_APPS_DIRECTORY_NAME, STEAM_COMMON_DIRECTORY_NAME,
			manifest.Value.InstallDir );
		return new SteamLibraryGameLocation( libraryRoot, manifest.Value, installPath );
	}

	/// <summary>
	/// Returns the path of the first root that has appmanifest_&lt;appId&gt;.acf under steamapps,
	/// or null.
	/// </summary>
	internal static string? TryResolveManifestPathFromLibraries( string appId, IEnumerable<string> libraryRoots )
	{
		foreach( string libraryRoot in libraryRoots )
		{
			string manifestPath = Path.Combine( libraryRoot, STEAM_APPS_DIRECTORY_NAME, BuildManifestFileName( appId ) );
			if( File.Exists( manifestPath ) )
			{
				return manifestPath;
			}
		}

		return null;
	}

	/// <summary>
	/// Lists the valid manifest files directly under steamapps (subfolders are not searched). Names
	/// without a numeric app id are dropped and the rest are sorted, so scans run in a stable
	/// order. A missing folder or an enumeration error (logged) gives an empty list.
	/// </summary>
	internal static IReadOnlyList<string> EnumerateManifestPaths( string libraryRoot )
	{
		string steamAppsPath = Path.Combine( libraryRoot, STEAM_APPS_DIRECTORY_NAME );
		if( Directory.Exists( steamAppsPath ) == false )
		{
			return Array.Empty<string>()
			;
		}

		try
		{
			List<string> aManifestPaths = [
			]
			;
			// The glob alone would accept names like appmanifest_x.acf, so the filter rechecks the
			// app id.
			aManifestPaths.AddRange(
				Directory.EnumerateFiles( steamAppsPath, $"{STEAM_APP_MANIFEST_PREFIX}*{STEAM_APP_MANIFEST_EXTENSION}",
						SearchOption.TopDirectoryOnly )
					.Where( path => TryExtractAppIdFromManifestPath( path, out _ ) )
					.OrderBy( path => path, StringComparer.OrdinalIgnoreCase ) );
			return aManifestPaths;
		}
		catch( Exception pException )
		{
			QEDebug.Log.Warning( $"[GameDetection] Failed to enumerate Steam manifests under {steamAppsPath}. {pException.Message}" );
			return Array.Empty<string>()
			;
		}
	}

	/// <summary>
	/// Accepts only file names of the form appmanifest_&lt;digits&gt;.acf, ignoring case. For
	/// example, appmanifest_123.acf gives "123", while appmanifest_abc.acf and appmanifest_.acf
	/// fail. On failure appId is left as an empty string, not null.
	/// </summary>
	internal static bool TryExtractAppIdFromManifestPath( string manifestPath, out string? appId )
	{
		appId = string.Empty;
		string fileName = Path.GetFileName( manifestPath );
		if( string.IsNullOrWhiteSpace( fileName ) ||
		    fileName.StartsWith( STEAM_APP_MANIFEST_PREFIX, StringComparison.OrdinalIgnoreCase ) == false ||
		    fileName.EndsWith( STEAM_APP_MANIFEST_EXTENSION, StringComparison.OrdinalIgnoreCase ) == false )
		{
			return false;
		}

		// The prefix ends in "_" and the extension starts with ".", so they cannot overlap and the
		// length is never negative.
		string candidateAppId = fileName.Substring( STEAM_APP_MANIFEST_PREFIX.Length,
			fileName.Length - STEAM_APP_MANIFEST_PREFIX.Length - STEAM_APP_MANIFEST_EXTENSION.Length );
		if( IsAppId( candidateAppId ) == false )
		{
			return false;
		}

		appId = candidateAppId;
		return true;
	}

	/// <summary>
	/// Only ASCII digits count, so full-width or other Unicode digits are rejected; an empty string
	/// is rejected too.
	/// </summary>
	private static bool IsAppId( string value )
	{
		return value.Length > 0 && value.All( char.IsAsciiDigit );
	}

	/// <summary>
	/// Collapses each doubled backslash into one; other escapes are left as they are.
	/// </summary>
	private static string UnescapeSteamPath( string value )
	{
		return value.Replace( @"\\", @"\" );
	}

	/// <summary>
	/// Returns a full path without a trailing separator, or null for a blank path or a path that
	/// GetFullPath rejects (logged).
	/// </summary>
	private static string? NormalizeSteamLibraryRoot( string? path )
	{
		if( string.IsNullOrWhiteSpace( path ) )
		{
			return null;
		}

		try
		{
			string fullPath = Path.GetFullPath( path );
			// Trimming the separator makes D:\Lib\ and D:\Lib equal in the case-insensitive sets.
			return Path.TrimEndingDirectorySeparator( fullPath );
		}
		catch( Exception pException )
		{
			QEDebug.Log.Warning( $"[GameDetection] Failed to normalize Steam library path. {path}. {pException.Message}" );
			return null;
		}
	}

	public SteamStrategy( Action<GameDetectionStateChange>? pOnStateChanged ) : this( pOnStateChanged, null )
	{
	}

	/// <summary>
	/// A null fetcher falls back to FetchArtInfo, so only callers that pass their own fetcher avoid
	/// network access.
	/// </summary>
	internal SteamStrategy( Action<GameDetectionStateChange>? pOnStateChanged, Func<string, string, CancellationToken, SteamArtInfo>? fetchArtInfo ) : base( pOnStateChanged, PLATFORM_NAME )
	{
		m_FetchArtInfo = fetchArtInfo ?? FetchArtInfo;
	}

	/// <summary>
	/// Builds the remote art URL from the app id and the asset file name.
	/// </summary>
	internal static string BuildArtUrl( string appId, string assetFileName )
	{
		return $"https://cdn.cloudflare.steamstatic.com/steam/apps/{appId}/{assetFileName}";
	}

	/// <summary>
	/// Returns cache folder\Steam\&lt;appId&gt;\&lt;asset&gt; and creates the app folder if needed,
	/// so even a pure cache lookup creates the directory.
	/// </summary>
	internal static string BuildArtCachePath( string appId, string assetFileName )
	{
		string appCacheFolder =
			Path.Combine( UtilPath.GetGameDetectionGameCacheFolder(), PLATFORM_FOLDER_NAME, appId );
		if( Directory.Exists( appCacheFolder ) == false )
		{
			Directory.CreateDirectory( appCacheFolder );
		}

		return Path.Combine( appCacheFolder, assetFileName );
	}

	/// <summary>
	/// Hash of the art bytes, stored as ArtHash so consumers can tell when an image has changed.
	/// </summary>
	internal static string ComputeSHA256( byte[] content )
	{
		return UtilEncrypt.ComputeSHA256( content );
	}

	internal static IReadOnlyList<string> GetDefaultBlacklistKeywords()
	{
		return s_DefaultBlacklistKeywords;
	}

	/// <summary>
	/// True when the name contains any non-blank keyword, ignoring case. For example, "Steamworks
	/// Common Redistributables" matches "Steamworks". A blank name never matches, and a null list
	/// means the default keywords.
	/// </summary>
	internal static bool IsBlacklistedGameName( string? gameName, IReadOnlyList<string>? blacklistKeywords = null )
	{
		if( string.IsNullOrWhiteSpace( gameName ) )
		{
			return false;
		}

		IReadOnlyList<string> keywords = blacklistKeywords ?? s_DefaultBlacklistKeywords;
		for( int aIndex = 0; aIndex < keywords.Count; aIndex++ )
		{
			string keyword = keywords[ aIndex ];
			// Blank keywords are skipped, since an empty keyword would match every name.
			if( string.IsNullOrWhiteSpace( keyword ) == false &&
				gameName.Contains( keyword, StringComparison.OrdinalIgnoreCase ) )
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// A cloud override list replaces the defaults entirely rather than adding to them.
	/// </summary>
	private IReadOnlyList<string> GetSteamBlacklistKeywords()
	{
		return GetCloudPlatformOverride()?.SteamBlacklistKeywords ?? s_DefaultBlacklistKeywords;
	}

	/// <summary>
	/// Writes the downloaded bytes to the cache path, replacing any existing file, and returns the
	/// path with the hash of those bytes.
	/// </summary>
	internal static SteamArtInfo CreateCachedArtInfo( string appId, string assetFileName, byte[] artBytes )
	{
		string artPath = BuildArtCachePath( appId, assetFileName );
		File.WriteAllBytes( artPath, artBytes );
		QEDebug.Log.Info( $"[GameDetection] Cached Steam art for {appId} at {artPath}." );
		return new SteamArtInfo( artPath, ComputeSHA256( artBytes ) );
	}

	/// <summary>
	/// Gets art for one app. When remote art is not allowed, it deletes that app's art folder and
	/// returns Empty. Otherwise it uses the in-memory entry if its file still exists, or else
	/// fetches outside the lock and stores the result.
	/// </summary>
	private SteamArtInfo GetOrFetchArtInfo( string appId, string gameName, CancellationToken ct )
	{
		// Deleting the folder stops a later fetch from reusing files cached before remote art was
		// turned off.
		if( AllowsPlatformRemoteArt() == false )
		{
			string disabledCacheFolder = Path.Combine( UtilPath.GetGameDetectionGameCacheFolder(),
				PLATFORM_FOLDER_NAME, appId );
			if( Directory.Exists( disabledCacheFolder ) )
			{
				Directory.Delete( disabledCacheFolder, true );
			}

			return SteamArtInfo.Empty;
		}

		// m_ArtCache is locked on itself, separately from m_InstalledGamesLock.
		lock( m_ArtCache )
		{
			if( m_ArtCache.TryGetValue( appId, out SteamArtInfo cachedArtInfo ) &&
			    string.IsNullOrWhiteSpace( cachedArtInfo.Path ) == false &&
			    File.Exists( cachedArtInfo.Path ) )
			{
				return cachedArtInfo;
			}
		}

		// Called outside the lock so a slow download does not block other callers; two threads may
		// fetch the same app at once.
		SteamArtInfo artInfo = m_FetchArtInfo( appId, gameName, ct );
		if( string.IsNullOrWhiteSpace( artInfo.Path ) )
		{
			QEDebug.Log.Info( $"[GameDetection] Steam art not available for {appId}." );
		}

		// An Empty result is stored too, but its blank path fails the hit test above, so the next
		// call tries again.
		lock( m_ArtCache )
		{
			m_ArtCache[ appId ] = artInfo;
		}

		return artInfo;
	}

	/// <summary>
	/// Tries each candidate asset in order of preference. For each one it first reuses a non-empty
	/// file already on disk, otherwise downloads it. The first success is cached on disk and
	/// returned. Cancellation of the token is rethrown; other failures move on to the next
	/// candidate.
	/// </summary>
	private static SteamArtInfo FetchArtInfo( string appId, string gameName, CancellationToken ct )
	{
		foreach( string assetFileName in s_ArtCandidates )
		{
			ct.ThrowIfCancellationRequested();
			// The disk cache is checked per candidate, so a cached lower-priority file is used
			// only after the higher-priority ones have failed to download.
			SteamArtInfo cachedArtInfo = TryGetCachedArtInfo( appId, assetFileName );
			if( string.IsNullOrWhiteSpace( cachedArtInfo.Path ) == false )
			{
				QEDebug.Log.Info( $"[GameDetection] Reusing local Steam art cache for {gameName}. {cachedArtInfo.Path}" );
				return cachedArtInfo;
			}

			string artUrl = BuildArtUrl( appId, assetFileName );
			try
			{
				using MemoryStream artBuffer = new();
				// Blocks on the async download, since this method is synchronous and runs on the
				// detection thread.
				var downloadState = UtilDownload.DownloadAsync( artUrl, artBuffer, null, 10_000, ct, STEAM_ART_USER_AGENT ).GetAwaiter()
					.GetResult();
				// A cancelled download is turned into an exception only when the token itself was
				// cancelled; other cancel states count as ordinary failures.
				if( downloadState == UtilDownload.DownloadState.DOWNLOAD_CANCEL &&
					ct.IsCancellationRequested )
				{
					throw new OperationCanceledException( ct );
				}

				// Any other unsuccessful state moves on to the next candidate.
				if( downloadState != UtilDownload.DownloadState.DOWNLOAD_SUCCEED )
				{
					continue;
				}

				byte[] artBytes = artBuffer.ToArray();
				// A download of zero bytes is not cached and counts as a failure.
				if( artBytes.Length == 0 )
				{
					continue;
				}

				return CreateCachedArtInfo( appId, assetFileName, artBytes );
			}
			catch( OperationCanceledException ) when ( ct.IsCancellationRequested )
			{
				// Only cancellation caused by this token stops the loop; other
				// OperationCanceledExceptions are logged as failures.
				throw;
			}
			catch( Exception pException )
			{
				QEDebug.Log.Warning( $"[GameDetection] Failed to fetch Steam art for {appId} from {artUrl}. {pException.Message}" );
			}
		}

		// Empty when every candidate has failed; the caller logs that no art is available.
		return SteamArtInfo.Empty;
	}

	/// <summary>
	/// Returns the cached file with its hash, or Empty when the file is missing or has zero length.
	/// </summary>
	internal static SteamArtInfo TryGetCachedArtInfo( string appId, string assetFileName )
	{
		string artPath = BuildArtCachePath( appId, assetFileName );
		if( File.Exists( artPath ) == false )
		{
			return SteamArtInfo.Empty;
		}

		// Reads the whole file to hash it, so each cache hit costs one full file read.
		byte[] artBytes = File.ReadAllBytes( artPath );
		if( artBytes.Length == 0 )
		{
			return SteamArtInfo.Empty;
		}

		return new SteamArtInfo( artPath, ComputeSHA256( artBytes ) );
	}
}
