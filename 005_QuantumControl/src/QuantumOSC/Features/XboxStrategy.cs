/*
 * Finds games installed as Windows app packages for the current user and reports them as installed
 * or uninstalled through the base detector. A full rescan lists the packages and reads each
 * manifest and its MicrosoftGame.config to find an executable, a name and a logo. It drops system
 * packages, applies the cloud preset and art-mask rewrites, then compares the result with a cache
 * keyed by executable path. Between rescans, package catalog events upsert or remove single
 * packages. m_PackageChangeLock serializes rescans against event updates, and m_InstalledGamesLock
 * guards the path cache and the package-to-path map. Reports are always raised outside
 * m_InstalledGamesLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QECommon;
using QECommon.Feature;
using QEDebug;

using Windows.Management.Deployment;


namespace QuantumOSC.Features
{
   /// <summary>
   /// Game detector for app-package installs; the detection loop rescans on start and on manual
   /// requests, while catalog events keep the cache current in between.
   /// </summary>
   [System.Runtime.Versioning.SupportedOSPlatform("windows10.0.14393.0")]
   public sealed class XboxStrategy : WindowsGameDetectorStrategyBase
   {
      /// <summary>
      /// Package identity plus its install directory and the AppxManifest.xml path inside it, as
      /// built by TryCreatePackageInfo; both paths existed when it was built.
      /// </summary>
      internal readonly record struct XboxPackageInfo( string PackageIdentifier, string DisplayName, string InstallLocation, string ManifestPath );

      /// <summary>
      /// Result of TryReadManifest: ExecutablePath is an absolute path to an existing file, and
      /// ArtPath is an existing file or empty.
      /// </summary>
      internal readonly record struct XboxManifestInfo( string DisplayName, string ExecutablePath, string ArtPath );

      /// <summary>
      /// Pairs a game with the package that produced it, so a removal by package identifier can
      /// find the cached executable path.
      /// </summary>
      private readonly record struct TrackedXboxGame( string PackageIdentifier, GAME_INFO GameInfo );

      /// <summary>
      /// Per-loop flags owned by RunDetectionLoop; NeedsRescan starts true so the first pass always
      /// performs a full scan.
      /// </summary>
      private sealed class DetectionLoopState
      {
         public bool HasPendingManualRescan { get; set; }

         public bool NeedsRescan { get; set; } = true;
      }

      public const string PLATFORM_NAME = "Xbox";

      private const string APPX_MANIFEST_FILE_NAME = "AppxManifest.xml";
      private const string MICROSOFT_GAME_CONFIG_FILE_NAME = "MicrosoftGame.config";
      private static readonly System.Xml.Linq.XNamespace s_AppxManifestNamespace = "http://schemas.microsoft.com/appx/manifest/foundation/windows10";
      /// <summary>
      /// Lowercase fragments matched as substrings against a package's identifier, display name and
      /// install location; any hit excludes the package.
      /// </summary>
      private static readonly string[] s_SystemPackageTokens =
      [
         "microsoft.gamingservices",
         "microsoft.xboxgameoverlay",
         "microsoft.xboxidentityprovider",
         "microsoft.xboxgamecallableui",
         "microsoft.xboxspeechtotext",
         "microsoft.gamingapp",
         "microsoft.xbox.tcui"
      ];
      /// <summary>
      /// File names without extension, compared whole and case-insensitively against a candidate
      /// executable's name.
      /// </summary>
      private static readonly string[] s_SystemExecutableNames =
      [
         "gamebar",
         "gamebarft",
         "gamebarpresencewriter",
         "gamingservices",
         "gamingservicesnet",
         "xboxgameoverlay",
         "xboxidp"
      ];
      /// <summary>
      /// Non-null only while the catalog event subscription is active; read and written under
      /// m_PackageMonitorLock.
      /// </summary>
      private Windows.ApplicationModel.PackageCatalog m_pPackageCatalog;
      private readonly object m_InstalledGamesLock = new object();
      /// <summary>
      /// Executable path to reported game info, case-insensitive; this is the state diffed on each
      /// rescan.
      /// </summary>
      private readonly Dictionary<string, GAME_INFO> m_InstalledGamesCache = new Dictionary<string, GAME_INFO>( StringComparer.OrdinalIgnoreCase );
      /// <summary>
      /// Package identifier to the executable path it owns in m_InstalledGamesCache; a path can
      /// lose its cache entry only when no identifier maps to it.
      /// </summary>
      private readonly Dictionary<string, string> m_TrackedPackageGamePaths = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
      /// <summary>
      /// Package source used by every full scan; the internal constructor can replace it with any
      /// enumerator.
      /// </summary>
      private readonly Func<IReadOnlyList<XboxPackageInfo>> m_EnumeratePackages = EnumerateXboxPackages;
      private readonly object m_PackageMonitorLock = new object();
      /// <summary>
      /// Held across a whole rescan and across each single-package update or removal, so the two
      /// never interleave; always taken before m_InstalledGamesLock.
      /// </summary>
      private readonly object m_PackageChangeLock = new object();

      public XboxStrategy( Action<GameDetectionStateChange> pOnStateChanged )
         : base( pOnStateChanged, PLATFORM_NAME )
      {
      }

      /// <summary>
      /// Alternate constructor that takes the package list from the given delegate instead of the
      /// package manager; a null delegate fails the verification.
      /// </summary>
      internal XboxStrategy( Action<GameDetectionStateChange> pOnStateChanged, Func<IReadOnlyList<XboxPackageInfo>> enumeratePackages )
         : base( pOnStateChanged, PLATFORM_NAME )
      {
         QE.Verify( enumeratePackages != null );

         m_EnumeratePackages = enumeratePackages;
      }

      /// <summary>
      /// Full rescan: collects the current games and diffs them into the cache while holding
      /// m_PackageChangeLock. Cancellation is rethrown only when this token asked for it. Every
      /// other exception is logged and swallowed, so the detection loop keeps running; if
      /// collection fails, the cache and its reports stay unchanged.
      /// </summary>
      internal void RescanPlatform( CancellationToken ct )
      {
         try
         {
            lock ( m_PackageChangeLock )
            {
               var currentGames = CollectTrackedGames( ct );
               UpdateGameCache( currentGames, ct );
            }
         }
         catch ( OperationCanceledException ) when ( ct.IsCancellationRequested )
         {
            throw;
         }
         catch ( Exception ex )
         {
            Log.Error( $"[GameDetection] Windows Xbox rescan failed. {ex}" );
         }
      }

      /// <summary>
      /// Same collection as a rescan but with package identifiers dropped; it neither touches the
      /// cache nor reports anything.
      /// </summary>
      internal Dictionary<string, GAME_INFO> CollectGames( CancellationToken ct )
      {
         return CollectTrackedGames( ct ).ToDictionary(
            item => item.Key,
            item => item.Value.GameInfo,
            StringComparer.OrdinalIgnoreCase
         );
      }

      /// <summary>
      /// Builds a map from executable path to tracked game. The cloud art flag is read once per
      /// scan; when it is Disable, art is not cached and games carry empty art. If two packages
      /// resolve to the same path, the one enumerated later wins.
      /// </summary>
      private Dictionary<string, TrackedXboxGame> CollectTrackedGames( CancellationToken ct )
      {
         var trackedGames = new Dictionary<string, TrackedXboxGame>( StringComparer.OrdinalIgnoreCase );
         var bUseCloudArt = GetCloudArtFlag() != CloudArtFlag.Disable;

         foreach ( var packageInfo in m_EnumeratePackages() )
         {
            // Checked per package because each one costs file and XML reads.
            ct.ThrowIfCancellationRequested();

            var pTrackedGameOpt = TryCreateTrackedGame( packageInfo, bUseCloudArt );
            if ( pTrackedGameOpt.HasValue == false )
               continue;

            var pTrackedGame = pTrackedGameOpt.Value;
            if ( string.IsNullOrWhiteSpace( pTrackedGame.GameInfo.Path ) )
               continue;

            // Preset rewrite is looked up by executable path, then the art mask is applied; the
            // entry is keyed by the Path left after both steps.
            var pResolvedGame = ApplyCloudPresetRewriteByExePath( pTrackedGame.GameInfo, pTrackedGame.GameInfo.Path, ct );
            pTrackedGame = pTrackedGame with { GameInfo = ApplyCloudArtMask( pResolvedGame ) };
            trackedGames[ pTrackedGame.GameInfo.Path ] = pTrackedGame;
         }

         return trackedGames;
      }

      /// <summary>
      /// Incremental counterpart of a rescan for one package. If the package no longer yields a
      /// game (system package, missing game config or executable), whatever its identifier tracked
      /// is removed instead. Building the game and the rewrites run without the lock; only the
      /// cache change is serialized.
      /// </summary>
      internal void ApplyPackageChange( XboxPackageInfo packageInfo )
      {
         var trackedGameOpt = TryCreateTrackedGame( packageInfo, GetCloudArtFlag() != CloudArtFlag.Disable );
         if ( trackedGameOpt.HasValue == false )
         {
            RemoveTrackedGameByPackageIdentifier( packageInfo.PackageIdentifier );
            return;
         }

         var pTrackedGame = trackedGameOpt.Value;
         var pResolvedGame = ApplyCloudPresetRewriteByExePath( pTrackedGame.GameInfo, pTrackedGame.GameInfo.Path, CancellationToken.None );
         pTrackedGame = pTrackedGame with { GameInfo = ApplyCloudArtMask( pResolvedGame ) };
         lock ( m_PackageChangeLock )
         {
            UpsertTrackedGame( pTrackedGame );
         }
      }

      /// <summary>
      /// Removal entry point by identifier; unknown or blank identifiers do nothing.
      /// </summary>
      internal void ApplyPackageRemoval( string packageIdentifier )
      {
         RemoveTrackedGameByPackageIdentifier( packageIdentifier );
      }

      /// <summary>
      /// Returns a copy, so callers can enumerate it while events keep changing the cache.
      /// </summary>
      internal IReadOnlyDictionary<string, GAME_INFO> GetInstalledGamesSnapshot()
      {
         lock ( m_InstalledGamesLock )
         {
            return new Dictionary<string, GAME_INFO>( m_InstalledGamesCache, StringComparer.OrdinalIgnoreCase );
         }
      }

      /// <summary>
      /// Diffs a fresh scan against the cache and replaces the cache with it. The previous state is
      /// copied first so reporting runs without the lock.
      /// </summary>
      private void UpdateGameCache( Dictionary<string, TrackedXboxGame> currentGames, CancellationToken ct )
      {
         Dictionary<string, GAME_INFO> previousGames;

         lock ( m_InstalledGamesLock )
         {
            previousGames = new Dictionary<string, GAME_INFO>( m_InstalledGamesCache, StringComparer.OrdinalIgnoreCase );
         }

         // Freshly built games carry the current time as CreateTime, so for paths already cached
         // the old CreateTime is copied over. Without this every game would compare unequal and be
         // reported again on each scan. A copy of the entries is iterated because values are
         // replaced inside the loop.
         foreach ( var kvp in currentGames.ToArray() )
         {
            ct.ThrowIfCancellationRequested();

            if ( previousGames.TryGetValue( kvp.Key, out var previousGame ) )
            {
               var updatedGame = kvp.Value.GameInfo with
               {
                  CreateTime = previousGame.CreateTime
               };

               currentGames[ kvp.Key ] = kvp.Value with { GameInfo = updatedGame };
            }
         }

         // Reports only new or changed games. Equality is member-wise on the record, so an
         // unchanged game whose CreateTime was just restored is skipped.
         foreach ( var kvp in currentGames )
         {
            ct.ThrowIfCancellationRequested();

            if ( previousGames.TryGetValue( kvp.Key, out var previousGame ) && previousGame == kvp.Value.GameInfo )
               continue;

            ReportInstalled( kvp.Value.GameInfo );
         }

         // Paths cached before but absent now are reported uninstalled; for example, a cache of
         // {a, b} and a scan of {b} reports a.
         var removedGamePaths = previousGames.Keys
            .Except( currentGames.Keys, StringComparer.OrdinalIgnoreCase )
            .ToArray();

         foreach ( var removedGamePath in removedGamePaths )
         {
            ct.ThrowIfCancellationRequested();
            ReportUninstalled( removedGamePath );
         }

         // The cache and the package map are rebuilt together from the scan, so events handled
         // later see a consistent pair.
         lock ( m_InstalledGamesLock )
         {
            m_InstalledGamesCache.Clear();
            m_TrackedPackageGamePaths.Clear();
            foreach ( var kvp in currentGames )
            {
               m_InstalledGamesCache[ kvp.Key ] = kvp.Value.GameInfo;
               m_TrackedPackageGamePaths[ kvp.Value.PackageIdentifier ] = kvp.Key;
            }
         }
      }

      /// <summary>
      /// Re-reports every cached game as installed, from a copy so the lock is not held during the
      /// callbacks.
      /// </summary>
      protected override void ReportGameListStatus()
      {
         Dictionary<string, GAME_INFO> currentInstalledGames;
         lock ( m_InstalledGamesLock )
         {
            currentInstalledGames = new Dictionary<string, GAME_INFO>( m_InstalledGamesCache, StringComparer.OrdinalIgnoreCase );
         }

         foreach ( var kvp in currentInstalledGames.ToArray() )
            ReportInstalled( kvp.Value );
      }

      /// <summary>
      /// Inserts or updates one game under m_InstalledGamesLock, then reports after releasing it.
      /// CreateTime is taken first from the entry the package owned before, then from an entry
      /// already at the same path. If the package moved to a new path, the old path leaves the
      /// cache and is reported uninstalled. Example: a package mapped to C:\A\g.exe now resolving
      /// to D:\B\g.exe keeps its CreateTime, C:\A\g.exe is reported uninstalled and D:\B\g.exe
      /// installed.
      /// </summary>
      private void UpsertTrackedGame( in TrackedXboxGame trackedGame )
      {
         var packageIdentifier = trackedGame.PackageIdentifier;
         var currentGame = trackedGame.GameInfo;
         GAME_INFO pPreviousGame = default;
         var bGameWasCached = false;
         GAME_INFO pPreviousTrackedGame = default;
         var bTrackedGameWasCached = false;
         string? sPreviousTrackedGamePath = null;
         var bChanged = false;

         lock ( m_InstalledGamesLock )
         {
            bGameWasCached = m_InstalledGamesCache.TryGetValue( currentGame.Path, out pPreviousGame );

            if ( m_TrackedPackageGamePaths.TryGetValue( trackedGame.PackageIdentifier, out var previousPathForPackage ) )
            {
               sPreviousTrackedGamePath = previousPathForPackage;
               bTrackedGameWasCached = m_InstalledGamesCache.TryGetValue( previousPathForPackage, out pPreviousTrackedGame );
            }

            if ( bTrackedGameWasCached )
               currentGame = currentGame with { CreateTime = pPreviousTrackedGame.CreateTime };
            else if ( bGameWasCached )
               currentGame = currentGame with { CreateTime = pPreviousGame.CreateTime };

            if ( string.IsNullOrWhiteSpace( sPreviousTrackedGamePath ) == false && string.Equals( sPreviousTrackedGamePath, currentGame.Path, StringComparison.OrdinalIgnoreCase ) == false )
               m_InstalledGamesCache.Remove( sPreviousTrackedGamePath );

            // Any other package that mapped to this path loses that mapping, so one path has one
            // owning package and a later removal of the other package finds nothing to uninstall.
            var stalePackagePaths = m_TrackedPackageGamePaths
               .Where( item => string.Equals( item.Value, currentGame.Path, StringComparison.OrdinalIgnoreCase ) && string.Equals( item.Key, packageIdentifier, StringComparison.OrdinalIgnoreCase ) == false )
               .Select( item => item.Key )
               .ToArray();

            foreach ( var stalePackageIdentifier in stalePackagePaths )
               m_TrackedPackageGamePaths.Remove( stalePackageIdentifier );

            // True when the path was not cached, its cached info differs, or the package
            // previously mapped elsewhere or not at all, since string.Equals with a null previous
            // path is false.
            bChanged = bGameWasCached == false || pPreviousGame != currentGame || string.Equals( sPreviousTrackedGamePath, currentGame.Path, StringComparison.OrdinalIgnoreCase ) == false;

            m_InstalledGamesCache[ currentGame.Path ] = currentGame;
            m_TrackedPackageGamePaths[ packageIdentifier ] = currentGame.Path;
         }

         if ( string.IsNullOrWhiteSpace( sPreviousTrackedGamePath ) == false && string.Equals( sPreviousTrackedGamePath, currentGame.Path, StringComparison.OrdinalIgnoreCase ) == false )
            ReportUninstalled( sPreviousTrackedGamePath );

         if ( bChanged )
            ReportInstalled( currentGame );
      }

      /// <summary>
      /// Drops a package's mapping and, only if no other package still maps to the same path,
      /// removes and reports that path as uninstalled. Takes m_PackageChangeLock before
      /// m_InstalledGamesLock, the same order used by rescans and upserts. An unknown identifier
      /// returns inside the locks without reporting.
      /// </summary>
      private void RemoveTrackedGameByPackageIdentifier( string packageIdentifier )
      {
         if ( string.IsNullOrWhiteSpace( packageIdentifier ) )
            return;

         lock ( m_PackageChangeLock )
         {
            string? sRemovedGamePath = null;
            lock ( m_InstalledGamesLock )
            {
               if ( m_TrackedPackageGamePaths.TryGetValue( packageIdentifier, out var gamePath ) == false )
                  return;

               m_TrackedPackageGamePaths.Remove( packageIdentifier );

               var bGamePathStillReferenced = m_TrackedPackageGamePaths.Values.Contains( gamePath, StringComparer.OrdinalIgnoreCase );
               if ( bGamePathStillReferenced == false )
               {
                  m_InstalledGamesCache.Remove( gamePath );
                  sRemovedGamePath = gamePath;
               }
            }

            if ( string.IsNullOrWhiteSpace( sRemovedGamePath ) == false )
               ReportUninstalled( sRemovedGamePath );
         }
      }

      /// <summary>
      /// Art flag used when no cloud config sets one.
      /// </summary>
      private protected override CloudArtFlag GetDefaultArtFlag()
         => CloudArtFlag.PlatformCacheOrCloudConfigUrl;

      /// <summary>
      /// After new cloud settings are stored, running detectors rescan so the new art flag and
      /// presets reach every cached game.
      /// </summary>
      private protected override void OnCloudConfigApplied( CloudPlatformOverride @override, IReadOnlyList<CloudGamePreset> presets )
      {
         base.OnCloudConfigApplied( @override, presets );
         Log.Info( $"[GameDetection] CloudConfig[{PLATFORM_NAME}]: applied art_flag={GetCloudArtFlag()}, presets={presets.Count}." );

         if ( IsStarted() )
            Rescan( CancellationToken.None, null );
      }

      /// <summary>
      /// Loops until an exception ends it; there is no other exit. A scan runs on the first pass
      /// and after each manual-rescan wakeup. Other wakeups only loop back to waiting, because
      /// package changes arrive through catalog events instead.
      /// </summary>
      protected override void RunDetectionLoop( CancellationToken ct )
      {
         var state = new DetectionLoopState();
         while ( true )
         {
            ct.ThrowIfCancellationRequested();
            if ( state.NeedsRescan )
               PerformDetectionLoopRescan( state, ct );

            var waitResult = WaitForChange( ct );
            // A wait result of 0 is followed by a cancellation check, so a cancelled token ends
            // the loop here.
            if ( waitResult == 0 )
               ct.ThrowIfCancellationRequested();

            if ( TryHandleManualRescanWakeup( waitResult, state ) )
               continue;
         }
      }

      /// <summary>
      /// Pending manual-rescan requests are completed only after the scan has run. Because
      /// RescanPlatform swallows non-cancellation errors, they are completed even when that scan
      /// failed.
      /// </summary>
      private void PerformDetectionLoopRescan( DetectionLoopState state, CancellationToken ct )
      {
         RescanPlatform( ct );
         state.NeedsRescan = false;

         if ( state.HasPendingManualRescan == false )
            return;

         CompletePendingManualRescanRequests();
         state.HasPendingManualRescan = false;
      }

      /// <summary>
      /// Waits only on the base's own handles; no extra handles are added.
      /// </summary>
      private int WaitForChange( CancellationToken ct )
         => WaitForChange( ct, Array.Empty<WaitHandle>() );

      /// <summary>
      /// Returns true for a manual-rescan result after flagging both a rescan and a pending request
      /// to complete.
      /// </summary>
      private static bool TryHandleManualRescanWakeup( int waitResult, DetectionLoopState state )
      {
         if ( IsManualRescanWaitResult( waitResult ) == false )
            return false;

         state.HasPendingManualRescan = true;
         state.NeedsRescan = true;
         return true;
      }

      /// <summary>
      /// Turns a package into game info, or null when it is a system package, its manifest yields
      /// no executable, or the executable is missing or a system executable. The name comes from
      /// the manifest, falling back to the package's display name, and the path may be moved to an
      /// XboxGames copy. CreateTime is the current time; callers replace it with a cached one when
      /// the path is known. ArtType is NONE whenever no art file was cached.
      /// </summary>
      internal static GAME_INFO? TryCreateGameInfo( XboxPackageInfo packageInfo, bool cacheArt = true )
      {
         if ( IsXboxSystemPackage( packageInfo.PackageIdentifier, packageInfo.DisplayName, packageInfo.InstallLocation ) )
            return null;

         var pManifestInfoOpt = TryReadManifest( packageInfo.ManifestPath, packageInfo.InstallLocation, packageInfo.DisplayName );
         if ( pManifestInfoOpt.HasValue == false ||
            string.IsNullOrWhiteSpace( pManifestInfoOpt.Value.ExecutablePath ) ||
            System.IO.File.Exists( pManifestInfoOpt.Value.ExecutablePath ) == false ||
            IsXboxSystemExecutable( pManifestInfoOpt.Value.ExecutablePath ) )
            return null;

         var sName = string.IsNullOrWhiteSpace( pManifestInfoOpt.Value.DisplayName ) ? packageInfo.DisplayName : pManifestInfoOpt.Value.DisplayName;
         var sExecutablePath = TryCorrectXboxExecutablePath( packageInfo.InstallLocation, sName, pManifestInfoOpt.Value.ExecutablePath );
         var pArtInfo = cacheArt
            ? GameDetectionLocalArtCache.EnsureCached( pManifestInfoOpt.Value.ArtPath, PLATFORM_NAME, PLATFORM_NAME )
            : GameDetectionLocalArtInfo.Empty;
         return new GAME_INFO
         {
            Name = sName,
            Path = sExecutablePath,
            ArtPath = pArtInfo.Path,
            ArtHash = pArtInfo.Hash,
            ArtType = string.IsNullOrEmpty( pArtInfo.Path ) ? GameArtType.NONE : GameArtType.CACHE_LOGO,
            LinkedProfileId = string.Empty,
            Uninstalled = false,
            Removed = false,
            GamePlatform = PLATFORM_NAME,
            CreateTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
         };
      }

      /// <summary>
      /// Wraps TryCreateGameInfo with the package identifier and also rejects results with a blank
      /// path.
      /// </summary>
      private static TrackedXboxGame? TryCreateTrackedGame( XboxPackageInfo packageInfo, bool cacheArt = true )
      {
         var gameInfoOpt = TryCreateGameInfo( packageInfo, cacheArt );
         if ( gameInfoOpt.HasValue == false || string.IsNullOrWhiteSpace( gameInfoOpt.Value.Path ) )
            return null;

         return new TrackedXboxGame( packageInfo.PackageIdentifier, gameInfoOpt.Value );
      }

      internal static XboxManifestInfo? TryReadManifest( string manifestPath, string installLocation, string fallbackDisplayName )
      {
         if ( string.IsNullOrWhiteSpace( manifestPath ) || string.IsNullOrWhiteSpace( installLocation ) || System.IO.File.Exists( manifestPath ) == false || System.IO.Directory.Exists( installLocation ) == false )
            return null;

         try
         {
            var sGameConfigExecutablePath = TryReadGameConfigExecutableRelativePath( manifestPath );
            if ( sGameConfigExecutablePath == null )
               return null;

            var pDocument = System.Xml.Linq.XDocument.Load( manifestPath );
            var pRoot = pDocument.Root;
            var pPackageProperties = pRoot?.Element( s_AppxManifestNamespace + "Properties" );
            // Takes the first Application element that has a non-empty Executable attribute;
            // manifests with none are rejected.
            var pApplicationElement = pRoot?.Element( s_AppxManifestNamespace + "Applications" )?
               .Elements( s_AppxManifestNamespace + "Application" )
               .FirstOrDefault( element => string.IsNullOrEmpty( element.Attribute( "Executable" )?.Value ) == false );
            if ( pApplicationElement == null )
               return null;

            // VisualElements is matched by local name only, so it is found whatever namespace it
            // is declared in.
            var pVisualElement = pApplicationElement?
               .Elements()
               .FirstOrDefault( element => string.Equals( element.Name.LocalName, "VisualElements", StringComparison.OrdinalIgnoreCase ) );
            var sApplicationExecutablePath = pApplicationElement?.Attribute( "Executable" )?.Value;
            var sExecutablePath = string.IsNullOrWhiteSpace( sGameConfigExecutablePath ) == false ? sGameConfigExecutablePath : sApplicationExecutablePath;
            var sResolvedExecutablePath = TryResolveManifestRelativePath( installLocation, sExecutablePath );
            if ( string.IsNullOrWhiteSpace( sResolvedExecutablePath ) || System.IO.File.Exists( sResolvedExecutablePath ) == false )
               sResolvedExecutablePath = string.Empty;

            // Name order: package Properties DisplayName, VisualElements DisplayName, the caller's
            // fallback, then the executable's file name.
            var sDisplayName = FirstNonEmpty(
               pPackageProperties?.Element( s_AppxManifestNamespace + "DisplayName" )?.Value,
               pVisualElement?.Attribute( "DisplayName" )?.Value,
               fallbackDisplayName,
               System.IO.Path.GetFileNameWithoutExtension( sResolvedExecutablePath ) ) ?? string.Empty;

            // Logo order: Square150x150Logo, Square44x44Logo, then Properties Logo; ms-resource
            // references and paths outside the install directory resolve to null.
            var sArtPath = TryResolveManifestRelativePath(
               installLocation,
               FirstNonEmpty(
                  pVisualElement?.Attribute( "Square150x150Logo" )?.Value,
                  pVisualElement?.Attribute( "Square44x44Logo" )?.Value,
                  pPackageProperties?.Element( s_AppxManifestNamespace + "Logo" )?.Value ) );

            if ( string.IsNullOrWhiteSpace( sArtPath ) || System.IO.File.Exists( sArtPath ) == false )
               sArtPath = string.Empty;

            if ( string.IsNullOrWhiteSpace( sResolvedExecutablePath ) || IsXboxSystemExecutable( sResolvedExecutablePath ) )
               return null;

            return new XboxManifestInfo( sDisplayName, sResolvedExecutablePath, sArtPath );
         }
         catch ( Exception ex )
         {
            Log.Warning( $"[GameDetection] Failed to read Xbox manifest {manifestPath}. {ex.Message}" );
            return null;
         }
      }

      /// <summary>
      /// Queries PackageManager.FindPackagesForUser and keeps packages for which
      /// TryCreatePackageInfo succeeds. Any exception during the query or iteration is logged and
      /// an empty list is returned. Duplicates by identifier (case-insensitive) keep the first one
      /// seen.
      /// </summary>
      private static IReadOnlyList<XboxPackageInfo> EnumerateXboxPackages()
      {
         var trackedPackages = new List<XboxPackageInfo>();

         try
         {
            var pPackageManager = new PackageManager();
            var pPackages = pPackageManager.FindPackagesForUser( string.Empty );
            if ( pPackages == null )
               return Array.Empty<XboxPackageInfo>();

            foreach ( var pPackage in pPackages )
            {
               var pPackageInfoOpt = TryCreatePackageInfo( pPackage );
               if ( pPackageInfoOpt.HasValue )
                  trackedPackages.Add( pPackageInfoOpt.Value );
            }
         }
         catch ( Exception ex )
         {
            Log.Warning( $"[GameDetection] Failed to enumerate Xbox packages from PackageManager. {ex.Message}" );
            return Array.Empty<XboxPackageInfo>();
         }

         var uniquePackages = new List<XboxPackageInfo>();
         uniquePackages.AddRange( trackedPackages
            .GroupBy( package => package.PackageIdentifier, StringComparer.OrdinalIgnoreCase )
            .Select( group => group.First() ) );

         return uniquePackages;
      }

      /// <summary>
      /// Reads a package through reflection and succeeds only when InstalledLocation.Path is an
      /// existing directory containing AppxManifest.xml and an identifier can be found. The
      /// identifier is Id.FullName, else Id.FamilyName, else Id.Name, in the same order as
      /// TryGetPackageIdentifier, so scans and events use matching keys. The display name falls
      /// back to Id.Name, then to the identifier. Exceptions are logged and give null.
      /// </summary>
      private static XboxPackageInfo? TryCreatePackageInfo( object package )
      {
         if ( package == null )
            return null;

         try
         {
            var sInstalledPath = GetNestedStringProperty( package, "InstalledLocation", "Path" ) ?? string.Empty;
            if ( string.IsNullOrWhiteSpace( sInstalledPath ) || System.IO.Directory.Exists( sInstalledPath ) == false )
               return null;

            var sManifestPath = System.IO.Path.Combine( sInstalledPath, APPX_MANIFEST_FILE_NAME );
            if ( System.IO.File.Exists( sManifestPath ) == false )
               return null;

            var pId = GetPropertyValue( package, "Id" );
            var sPackageIdentifier = FirstNonEmpty(
               GetStringProperty( pId, "FullName" ),
               GetStringProperty( pId, "FamilyName" ),
               GetStringProperty( pId, "Name" ) ) ?? string.Empty;
            if ( string.IsNullOrWhiteSpace( sPackageIdentifier ) )
               return null;

            var sDisplayName = FirstNonEmpty(
               GetStringProperty( package, "DisplayName" ),
               GetStringProperty( pId, "Name" ),
               sPackageIdentifier ) ?? sPackageIdentifier;

            return new XboxPackageInfo( sPackageIdentifier, sDisplayName, sInstalledPath, sManifestPath );
         }
         catch ( Exception ex )
         {
            Log.Warning( $"[GameDetection] Failed to resolve Xbox package info from PackageManager. {ex.Message}" );
            return null;
         }
      }

      /// <summary>
      /// True when any non-blank candidate contains a system token; for example, an install
      /// location containing "microsoft.gamingservices" excludes the package.
      /// </summary>
      private static bool IsXboxSystemPackage( string packageIdentifier, string displayName, string installLocation )
      {
         var candidates = new[] { packageIdentifier, displayName, installLocation };
         foreach ( var candidate in candidates )
         {
            if ( string.IsNullOrWhiteSpace( candidate ) )
               continue;

            var normalizedCandidate = candidate.ToLowerInvariant();
            if ( s_SystemPackageTokens.Any( token => normalizedCandidate.Contains( token, StringComparison.OrdinalIgnoreCase ) ) )
               return true;
         }

         return false;
      }

      /// <summary>
      /// Compares only the file name without extension; for example, a path ending in GameBar.exe
      /// matches "gamebar".
      /// </summary>
      private static bool IsXboxSystemExecutable( string executablePath )
      {
         var executableName = System.IO.Path.GetFileNameWithoutExtension( executablePath );
         return s_SystemExecutableNames.Any( name => string.Equals( name, executableName, StringComparison.OrdinalIgnoreCase ) );
      }

      /// <summary>
      /// Empty string for a missing or zero-length file; otherwise the SHA-256 of the whole file's
      /// bytes.
      /// </summary>
      private static string ComputeArtHash( string artPath )
      {
         if ( string.IsNullOrWhiteSpace( artPath ) || System.IO.File.Exists( artPath ) == false )
            return string.Empty;

         var bytes = System.IO.File.ReadAllBytes( artPath );
         return bytes.Length == 0 ? string.Empty : bytes.ComputeSHA256();
      }

      /// <summary>
      /// Collects candidate XboxGames roots for this install and lets the core decide whether to
      /// swap the executable path.
      /// </summary>
      internal static string TryCorrectXboxExecutablePath( string installLocation, string displayName, string executablePath )
      {
         var xboxGamesRootPaths = GetXboxGamesRootPaths( installLocation );
         return TryCorrectXboxExecutablePathCore( xboxGamesRootPaths, displayName, installLocation, executablePath );
      }

      /// <summary>
      /// Single-root overload; a blank root becomes an empty list, which leaves the path unchanged.
      /// </summary>
      internal static string TryCorrectXboxExecutablePathCore(
         string? xboxGamesRootPath,
         string? displayName,
         string? installLocation,
         string? executablePath )
      {
         return TryCorrectXboxExecutablePathCore(
            string.IsNullOrWhiteSpace( xboxGamesRootPath ) ? Array.Empty<string>() : new[] { xboxGamesRootPath },
            displayName,
            installLocation,
            executablePath );
      }

      /// <summary>
      /// Returns the input unchanged when it is blank or missing; a null input comes back as null.
      /// Otherwise it tries each root and returns the first rebuilt path that matches the current
      /// executable. Example: install C:\Pkg, executable C:\Pkg\bin\g.exe and name "G" give
      /// D:\XboxGames\G\Content\bin\g.exe; that path is chosen if it exists with the same length.
      /// </summary>
      internal static string TryCorrectXboxExecutablePathCore(
         IEnumerable<string> xboxGamesRootPaths,
         string? displayName,
         string? installLocation,
         string? executablePath )
      {
         if ( string.IsNullOrWhiteSpace( executablePath ) || System.IO.File.Exists( executablePath ) == false )
            return executablePath!;

         foreach ( var xboxGamesRootPath in xboxGamesRootPaths )
         {
            var fallbackPath = TryBuildXboxGamesExecutablePath( xboxGamesRootPath, displayName, installLocation, executablePath );
            if ( string.IsNullOrWhiteSpace( fallbackPath ) )
               continue;

            if ( AreMatchingExecutableFiles( executablePath, fallbackPath ) )
               return fallbackPath;
         }

         return executablePath!;
      }

      /// <summary>
      /// Candidate roots are XboxGames on the install location's drive plus XboxGames on every
      /// ready drive; the set removes case-insensitive duplicates. A drive that throws while being
      /// probed is skipped.
      /// </summary>
      private static string[] GetXboxGamesRootPaths( string installLocation )
      {
         var xboxGamesRootPaths = new HashSet<string>( StringComparer.OrdinalIgnoreCase );

         var installLocationRootPath = TryGetXboxGamesRootPathFromInstallLocation( installLocation );
         if ( string.IsNullOrWhiteSpace( installLocationRootPath ) == false )
            xboxGamesRootPaths.Add( installLocationRootPath );

         var drives = System.IO.DriveInfo.GetDrives();
         for ( int i = 0; i < drives.Length; ++i )
         {
            var drive = drives[ i ];
            try
            {
               if ( drive.IsReady == false )
                  continue;

               var rootPath = drive.RootDirectory.FullName;
               if ( string.IsNullOrWhiteSpace( rootPath ) )
                  continue;

               xboxGamesRootPaths.Add( System.IO.Path.Combine( rootPath, "XboxGames" ) );
            }
            catch
            {
            }
         }

         var rootedCount = xboxGamesRootPaths.Count;
         var rootedArray = new string[ rootedCount ];
         var rootedIndex = 0;
         foreach ( var rootPath in xboxGamesRootPaths )
         {
            rootedArray[ rootedIndex ] = rootPath;
            ++rootedIndex;
         }

         return rootedArray;
      }

      /// <summary>
      /// Example: C:\Some\Pkg gives C:\XboxGames. Blank or invalid paths give null.
      /// </summary>
      private static string? TryGetXboxGamesRootPathFromInstallLocation( string? installLocation )
      {
         if ( string.IsNullOrWhiteSpace( installLocation ) )
            return null;

         try
         {
            var sPathRoot = System.IO.Path.GetPathRoot( System.IO.Path.GetFullPath( installLocation ) );
            if ( string.IsNullOrWhiteSpace( sPathRoot ) )
               return null;

            return System.IO.Path.Combine( sPathRoot, "XboxGames" );
         }
         catch
         {
            return null;
         }
      }

      /// <summary>
      /// Rebuilds the executable under &lt;root&gt;\&lt;displayName&gt;, trying a Content subfolder
      /// first and then the folder itself. The relative part comes from removing the install
      /// location's text from the path, case-sensitively, and trimming leading separators. It
      /// returns a full path only when the file exists, and null otherwise or on path errors.
      /// </summary>
      private static string? TryBuildXboxGamesExecutablePath(
         string? xboxGamesRootPath,
         string? displayName,
         string? installLocation,
         string? executablePath )
      {
         if ( string.IsNullOrWhiteSpace( xboxGamesRootPath ) ||
            string.IsNullOrWhiteSpace( displayName ) ||
            string.IsNullOrWhiteSpace( installLocation ) ||
            string.IsNullOrWhiteSpace( executablePath ) )
            return null;

         var relativeExecutablePath = executablePath
            .Replace( installLocation, string.Empty )
            .TrimStart( System.IO.Path.DirectorySeparatorChar );
         if ( string.IsNullOrWhiteSpace( relativeExecutablePath ) )
            return null;

         try
         {
            var candidatePath = System.IO.Path.Combine( xboxGamesRootPath, displayName, "Content", relativeExecutablePath );
            if ( System.IO.File.Exists( candidatePath ) )
               return System.IO.Path.GetFullPath( candidatePath );

            candidatePath = System.IO.Path.Combine( xboxGamesRootPath, displayName, relativeExecutablePath );
            if ( System.IO.File.Exists( candidatePath ) )
               return System.IO.Path.GetFullPath( candidatePath );

            return null;
         }
         catch
         {
            return null;
         }
      }

      /// <summary>
      /// Matches when both paths normalize to the same full path, or when both files exist with
      /// equal byte length; contents are not compared. Any path error counts as no match.
      /// </summary>
      private static bool AreMatchingExecutableFiles( string currentPath, string candidatePath )
      {

         try
         {
            var normalizedCurrentPath = System.IO.Path.GetFullPath( currentPath );
            var normalizedCandidatePath = System.IO.Path.GetFullPath( candidatePath );
            if ( string.Equals( normalizedCurrentPath, normalizedCandidatePath, StringComparison.OrdinalIgnoreCase ) )
               return true;

            var currentFile = new System.IO.FileInfo( normalizedCurrentPath );
            var candidateFile = new System.IO.FileInfo( normalizedCandidatePath );
            if ( currentFile.Exists == false || candidateFile.Exists == false || currentFile.Length != candidateFile.Length )
               return false;

            return true;
         }
         catch
         {
            return false;
         }
      }

      /// <summary>
      /// Looks for MicrosoftGame.config beside the manifest and returns the Name attribute of the
      /// first Executable element whose parent is ExecutableList; element names are matched by
      /// local name, case-insensitively. Returns null when the file, the element or the attribute
      /// is missing; parse failures are logged.
      /// </summary>
      private static string? TryReadGameConfigExecutableRelativePath( string manifestPath )
      {
         if ( string.IsNullOrWhiteSpace( manifestPath ) || System.IO.File.Exists( manifestPath ) == false )
            return null;

         var installRoot = System.IO.Path.GetDirectoryName( manifestPath );
         if ( string.IsNullOrWhiteSpace( installRoot ) )
            return null;

         var gameConfigPath = System.IO.Path.Combine( installRoot, MICROSOFT_GAME_CONFIG_FILE_NAME );
         if ( System.IO.File.Exists( gameConfigPath ) == false )
            return null;

         try
         {
            var document = System.Xml.Linq.XDocument.Load( gameConfigPath );
            return document.Descendants()
               .FirstOrDefault( element => string.Equals( element.Name.LocalName, "Executable", StringComparison.OrdinalIgnoreCase ) && element.Parent != null && string.Equals( element.Parent.Name.LocalName, "ExecutableList", StringComparison.OrdinalIgnoreCase ) )?
               .Attribute( "Name" )?.Value;
         }
         catch ( Exception ex )
         {
            Log.Warning( $"[GameDetection] Failed to read Xbox game config near manifest {manifestPath}. {ex.Message}" );
            return null;
         }
      }

      /// <summary>
      /// Resolves a manifest-relative path under rootPath. Both slash styles become the platform
      /// separator and leading separators are stripped, so "/bin/g.exe" and "bin\g.exe" resolve
      /// alike. Results that leave the root, such as "..\..\x.exe", and ms-resource references give
      /// null.
      /// </summary>
      private static string? TryResolveManifestRelativePath( string rootPath, string? relativePath )
      {
         if ( string.IsNullOrWhiteSpace( rootPath ) ||
            string.IsNullOrWhiteSpace( relativePath ) ||
            relativePath.StartsWith( "ms-resource:", StringComparison.OrdinalIgnoreCase ) )
            return null;

         try
         {
            var normalizedRootPath = System.IO.Path.GetFullPath( rootPath );
            var normalizedRelativePath = relativePath
               .Replace( '/', System.IO.Path.DirectorySeparatorChar )
               .Replace( '\\', System.IO.Path.DirectorySeparatorChar )
               .TrimStart( System.IO.Path.DirectorySeparatorChar );
            var combinedPath = System.IO.Path.GetFullPath( System.IO.Path.Combine( normalizedRootPath, normalizedRelativePath ) );

            return combinedPath.StartsWith( normalizedRootPath, StringComparison.OrdinalIgnoreCase ) ? combinedPath : null;
         }
         catch
         {
            return null;
         }
      }

      /// <summary>
      /// Whitespace-only values count as empty; returns null when every candidate is empty.
      /// </summary>
      private static string? FirstNonEmpty( params string?[] candidates )
      {
         foreach ( var candidate in candidates )
         {
            if ( string.IsNullOrWhiteSpace( candidate ) == false )
               return candidate;
         }

         return null;
      }

      /// <summary>
      /// Public instance property read by reflection; null when the instance is null or has no such
      /// property.
      /// </summary>
      private static object? GetPropertyValue( object? instance, string propertyName )
      {
         return instance?.GetType().GetProperty( propertyName )?.GetValue( instance );
      }

      /// <summary>
      /// Identifier used by the event handlers, in the same order as TryCreatePackageInfo; null
      /// when none is found.
      /// </summary>
      private static string? TryGetPackageIdentifier( object? package )
      {
         var pId = GetPropertyValue( package, "Id" );
         return FirstNonEmpty(
            GetStringProperty( pId, "FullName" ),
            GetStringProperty( pId, "FamilyName" ),
            GetStringProperty( pId, "Name" ) );
      }

      private static string? GetStringProperty( object? instance, string propertyName )
      {
         return GetPropertyValue( instance, propertyName ) as string;
      }

      /// <summary>
      /// Follows the property names in order and returns null as soon as a step is null or the
      /// final value is not a string.
      /// </summary>
      private static string? GetNestedStringProperty( object instance, params string[] propertyPath )
      {
         object? value = instance;
         foreach ( var itemName in propertyPath )
         {
            value = GetPropertyValue( value, itemName );
            if ( value == null )
               return null;
         }

         return value as string;
      }

      /// <summary>
      /// Returns false when the package catalog subscription cannot be opened.
      /// </summary>
      protected override bool OnBeforeStartDetectionLoop()
      {
         return TryStartPackageMonitor();
      }

      protected override void OnAfterStopDetectionLoop()
      {
         StopPackageMonitor();
      }

      /// <summary>
      /// Does nothing when a catalog is already open. All four handlers are attached before the
      /// field is set, and a failure leaves the field null.
      /// </summary>
      private bool TryStartPackageMonitor()
      {
         lock ( m_PackageMonitorLock )
         {
            if ( m_pPackageCatalog != null )
               return true;

            try
            {
               var pPackageCatalog = Windows.ApplicationModel.PackageCatalog.OpenForCurrentUser();
               pPackageCatalog.PackageInstalling += OnPackageInstalling;
               pPackageCatalog.PackageUninstalling += OnPackageUninstalling;
               pPackageCatalog.PackageUpdating += OnPackageUpdating;
               pPackageCatalog.PackageStatusChanged += OnPackageStatusChanged;
               m_pPackageCatalog = pPackageCatalog;
               return true;
            }
            catch ( Exception ex )
            {
               Log.Error( $"[GameDetection] Failed to start Xbox package change monitor. {ex}" );
               m_pPackageCatalog = null;
               return false;
            }
         }
      }

      /// <summary>
      /// Detaches the same four handlers and drops the catalog, so no event reaches this instance
      /// after the loop stops.
      /// </summary>
      private void StopPackageMonitor()
      {
         lock ( m_PackageMonitorLock )
         {
            if ( m_pPackageCatalog == null )
               return;

            m_pPackageCatalog.PackageInstalling -= OnPackageInstalling;
            m_pPackageCatalog.PackageUninstalling -= OnPackageUninstalling;
            m_pPackageCatalog.PackageUpdating -= OnPackageUpdating;
            m_pPackageCatalog.PackageStatusChanged -= OnPackageStatusChanged;
            m_pPackageCatalog = null;
         }
      }

      /// <summary>
      /// Only completed installs are handled; progress notifications are ignored.
      /// </summary>
      private void OnPackageInstalling( Windows.ApplicationModel.PackageCatalog sender, Windows.ApplicationModel.PackageInstallingEventArgs args )
      {
         if ( args.IsComplete == false )
            return;

         HandlePackageChanged( args.Package, true );
      }

      /// <summary>
      /// A null identifier makes the removal return at its blank check.
      /// </summary>
      private void OnPackageUninstalling( Windows.ApplicationModel.PackageCatalog sender, Windows.ApplicationModel.PackageUninstallingEventArgs args )
      {
         if ( args.IsComplete == false )
            return;

         RemoveTrackedGameByPackageIdentifier( TryGetPackageIdentifier( args.Package )! );
      }

      /// <summary>
      /// The target package is applied before the source is removed, and only when their
      /// identifiers differ. If both resolve to the same executable, the upsert already dropped the
      /// source's mapping, so the removal finds nothing and no uninstall is reported.
      /// </summary>
      private void OnPackageUpdating( Windows.ApplicationModel.PackageCatalog sender, Windows.ApplicationModel.PackageUpdatingEventArgs args )
      {
         if ( args.IsComplete == false )
            return;

         var sSourcePackageIdentifier = TryGetPackageIdentifier( args.SourcePackage );
         var sTargetPackageIdentifier = TryGetPackageIdentifier( args.TargetPackage );
         HandlePackageChanged( args.TargetPackage, true );
         if ( string.Equals( sSourcePackageIdentifier, sTargetPackageIdentifier, StringComparison.OrdinalIgnoreCase ) == false )
            RemoveTrackedGameByPackageIdentifier( sSourcePackageIdentifier! );
      }

      /// <summary>
      /// Passes false, so a status change whose package can't be resolved leaves its tracked game
      /// in place.
      /// </summary>
      private void OnPackageStatusChanged( Windows.ApplicationModel.PackageCatalog sender, Windows.ApplicationModel.PackageStatusChangedEventArgs args )
      {
         HandlePackageChanged( args.Package, false );
      }

      /// <summary>
      /// Needs an identifier before anything else. When the package's install directory or manifest
      /// can't be resolved, it removes the tracked game only if asked to. Otherwise
      /// ApplyPackageChange decides between upsert and removal.
      /// </summary>
      internal void HandlePackageChanged( object? package, bool removeWhenPackageInfoMissing )
      {
         var packageIdentifier = TryGetPackageIdentifier( package );
         if ( string.IsNullOrWhiteSpace( packageIdentifier ) )
            return;

         var packageInfoOpt = TryCreatePackageInfo( package! );
         if ( packageInfoOpt.HasValue == false )
         {
            if ( removeWhenPackageInfoMissing )
               RemoveTrackedGameByPackageIdentifier( packageIdentifier );

            return;
         }

         ApplyPackageChange( packageInfoOpt.Value );
      }
   }
}
