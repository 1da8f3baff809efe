/*
 * Shared base for platform game detectors. It owns the start, stop and dispose lifecycle under one
 * lock, runs the subclass hooks OnStart, OnStop and OnRescan with exceptions logged instead of
 * propagated, and turns Report calls into state-change callbacks. A second lock guards the cloud
 * configuration, made of a platform override and a preset list. ApplyCloudConfig replaces that
 * configuration as a whole, then hands it to OnCloudConfigApplied through the detector-thread
 * poster, or inline when no poster is bound. The art-flag helpers derive the allowed cover sources
 * from that configuration, and GameDetectorStrategyCommon holds stateless helpers for rechecking
 * tracked games.
 */
using System;
using QECommon;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace QuantumOSC.Features
{
	/// <summary>
	/// Base class for platform-specific game detector strategies.
	/// </summary>
	public abstract class GameDetectorStrategyBase : IGameDetectorStrategy, IDisposable
	{
		/// <summary>
		/// 初始化对象的状态变化处理（新装了一个游戏或者卸载了一个游戏时调用）
		/// </summary>
		/// <param name="pOnStateChanged">必须的回调函数</param>
		/// <param name="platformName">
		/// platformName 必须是一个非空字符串且有意义且不会发生变化，比如 "Ubisoft"。
		/// 这个字符串会被用于日志和调试，所以不要随便改动
		/// </param>
		protected GameDetectorStrategyBase( Action<GameDetectionStateChange> pOnStateChanged, string platformName )
		{
			// 确保 platformName 不为空
			QEDebug.QE.Verify( pOnStateChanged != null );
			QEDebug.QE.Verify( !string.IsNullOrWhiteSpace( platformName ) );
			
			m_PlatformName = platformName;
			m_pOnStateChanged = pOnStateChanged;
		}

		internal void ApplyCloudConfig( CloudPlatformOverride? @override, IReadOnlyList<CloudGamePreset>? presets )
		{
			// mark: 这里只做原子替换并发布到探测线程。
			CloudGamePreset[] blReadOnlyArea = presets == null
				? System.Array.Empty<CloudGamePreset>()
				: presets.ToArray();
			// ToArray gives the stored snapshot its own array, so later edits to the caller's list
			// cannot alter it. A null list becomes an empty array.
			IReadOnlyList<CloudGamePreset> snapshotPresets = blReadOnlyArea;

			lock( m_CloudConfigStateLock )
			{
				m_pCloudPlatformOverride = @override;
				m_CloudPresets = snapshotPresets;
			}

			// The lambda captures this call's override and snapshot instead of re-reading the
			// fields, so the hook sees exactly these values even if another apply replaces them
			// first.
			PostToDetectorThread( () => OnCloudConfigApplied( @override, snapshotPresets ) );
		}

		/// <summary>
		/// 在云端配置替换之后，在探测线程内调用。默认实现在封面被禁用时清理本地封面缓存目录。
		/// </summary>
		/// <param name="override">要设置的云端平台配置信息</param>
		/// <param name="presets">要设置的云端游戏预设列表</param>
		private protected virtual void OnCloudConfigApplied( CloudPlatformOverride? @override, IReadOnlyList<CloudGamePreset> presets )
		{
			if( GetCloudArtFlag() == CloudArtFlag.Disable )
				ClearPlatformLocalArtCaches();
		}

		/// <summary>
		/// mark:判断该探测器是否被云端配置启用（无配置时视为启用）<br/>
		/// </summary>
		internal bool IsCloudPlatformEnabled()
		{
			lock( m_CloudConfigStateLock )
			{
				// With no override stored, the platform counts as enabled.
				return m_pCloudPlatformOverride?.Enable ?? true;
			}
		}

		/// <summary>
		/// 返回云端配置的封面标志；未配置时返回探测器的默认值。
		/// </summary>
		/// <returns></returns>
		internal CloudArtFlag GetCloudArtFlag()
		{
			lock( m_CloudConfigStateLock )
			{
				// An override whose ArtFlag is null behaves like no override and yields the
				// subclass default. Otherwise the raw integer is normalized: for example, 3 gives
				// CloudConfigUrlOnly and an unknown 9 gives All.
				return m_pCloudPlatformOverride?.ArtFlag != null
					? NormalizeCloudArtFlag( m_pCloudPlatformOverride.ArtFlag )
					: GetDefaultArtFlag();
			}
		}

		/// <summary>
		/// mark: 获取探测器的默认 FLAG
		/// </summary>
		/// <returns></returns>
		private protected virtual CloudArtFlag GetDefaultArtFlag()
		{
			return CloudArtFlag.All;
		}

		private protected CloudPlatformOverride? GetCloudPlatformOverride()
		{
			lock( m_CloudConfigStateLock )
			{
				return m_pCloudPlatformOverride;
			}
		}

		private protected IReadOnlyList<CloudGamePreset> GetCloudPresets()
		{
			lock( m_CloudConfigStateLock )
			{
				// The list is replaced by ApplyCloudConfig and never changed in place, so a caller
				// can keep reading the returned list after the lock is released, even while a
				// later apply swaps in a new one.
				return m_CloudPresets;
			}
		}

		private protected GAME_INFO ApplyCloudArtMask( GAME_INFO gameInfo )
		{
			return CloudConfigArtFilter.Apply( GetCloudArtFlag(), gameInfo );
		}

		/// <summary>
		/// 匹配并覆盖游戏信息字段
		/// </summary>
		private protected GAME_INFO ApplyCloudPresetRewrite( GAME_INFO gameInfo, string anchorDirectory, CancellationToken ct )
		{
			IReadOnlyList<CloudGamePreset> lblReadOnlyArea = GetCloudPresets();
			return CloudConfigPresetApplier.Apply(
				gameInfo,
				anchorDirectory,
				lblReadOnlyArea,
				AllowsCloudConfigUrlArt(),
				gameInfo.Path,
				ct );
		}

		private protected GAME_INFO ApplyCloudPresetRewriteByExePath( GAME_INFO gameInfo, string exePath, CancellationToken ct )
		{
			IReadOnlyList<CloudGamePreset> lblReadOnlyArea = GetCloudPresets();
			return CloudConfigPresetApplier.ApplyByExePath( gameInfo, exePath, lblReadOnlyArea, AllowsCloudConfigUrlArt(), ct );
		}

		private protected bool AllowsPlatformRemoteArt()
		{
			CloudArtFlag flag = GetCloudArtFlag();
			// Remote platform art is allowed by All and by the two flags that pair a platform
			// source with cloud URLs, so PlatformCacheOrCloudConfigUrl permits remote art as well
			// as cached art.
			return flag == CloudArtFlag.All ||
				flag == CloudArtFlag.PlatformRemoteOrCloudConfigUrl ||
				flag == CloudArtFlag.PlatformCacheOrCloudConfigUrl;
		}

		private protected bool AllowsProcessIconArt()
		{
			CloudArtFlag flag = GetCloudArtFlag();
			return flag == CloudArtFlag.All ||
				flag == CloudArtFlag.ProcessIconOnly ||
				flag == CloudArtFlag.ProcessIconOrCloudConfigUrl;
		}

		private protected bool AllowsPlatformCacheArt()
		{
			CloudArtFlag flag = GetCloudArtFlag();
			return flag == CloudArtFlag.All || flag == CloudArtFlag.PlatformCacheOrCloudConfigUrl;
		}

		private protected bool AllowsCloudConfigUrlArt()
		{
			CloudArtFlag flag = GetCloudArtFlag();
			// Of the flags NormalizeCloudArtFlag can produce, only Disable and ProcessIconOnly
			// exclude cloud-config URL art.
			return flag == CloudArtFlag.All ||
				flag == CloudArtFlag.CloudConfigUrlOnly ||
				flag == CloudArtFlag.ProcessIconOrCloudConfigUrl ||
				flag == CloudArtFlag.PlatformCacheOrCloudConfigUrl ||
				flag == CloudArtFlag.PlatformRemoteOrCloudConfigUrl;
		}

		private void ClearPlatformLocalArtCaches()
		{
			foreach( string cacheFolder in GetPlatformLocalArtCacheFolders() )
			{
				if( string.IsNullOrWhiteSpace( cacheFolder ) )
					continue;

				try
				{
					if( System.IO.Directory.Exists( cacheFolder ) )
						System.IO.Directory.Delete( cacheFolder, true );
				}
				catch( Exception exception )
				{
					// A failed deletion is logged, and the loop moves on to the next folder
					// instead of stopping.
					QEDebug.Log.Warning(
						$"[GameDetection] Failed to clear local art cache folder '{cacheFolder}' for {Platform()}. {exception.Message}" );
				}
			}
		}

		private protected virtual IReadOnlyList<string> GetPlatformLocalArtCacheFolders()
		{
			string rootFolder = UtilPath.GetGameDetectionGameCacheFolder();
			// The default is one folder per platform under the shared game-detection cache, named
			// by the platform string, so changing the platform name changes which folder gets
			// cleared.
			return new[] { System.IO.Path.Combine( rootFolder, Platform() ) };
		}

		internal static CloudArtFlag NormalizeCloudArtFlag( int? artFlag )
		{
			if( artFlag == null )
				return CloudArtFlag.All;

			// Values 0 and 2 to 6 map to named flags. The value 1, null and any other value fall
			// through to All, so an unrecognized cloud value enables every art source.
			switch( artFlag.Value )
			{
				case 0:
					return CloudArtFlag.Disable;
				case 2:
					return CloudArtFlag.ProcessIconOnly;
				case 3:
					return CloudArtFlag.CloudConfigUrlOnly;
				case 4:
					return CloudArtFlag.ProcessIconOrCloudConfigUrl;
				case 5:
					return CloudArtFlag.PlatformCacheOrCloudConfigUrl;
				case 6:
					return CloudArtFlag.PlatformRemoteOrCloudConfigUrl;
				default:
					return CloudArtFlag.All;
			}
		}

		//--------数据定义--------

		private readonly object m_CloudConfigStateLock = new object();
		private IReadOnlyList<CloudGamePreset> m_CloudPresets = System.Array.Empty<CloudGamePreset>();

		private readonly object m_StateLock = new object();

		private CloudPlatformOverride? m_pCloudPlatformOverride;
		private readonly string m_PlatformName;
		private Action<GameDetectionStateChange>? m_pOnStateChanged;
		/// <summary>
		/// Set by BindDetectorThreadPoster. While it is null, posted actions run synchronously on
		/// the caller's thread.
		/// </summary>
		private Action<Action>? m_pPostToDetectorThread;

		private bool m_bStarted = false;
		private bool m_bDisposed = false;

		public string Platform()
		{
			return m_PlatformName;
		}

		/// <summary>
		/// 启动探测器策略。
		/// </summary>
		/// <returns>是否 start 成功</returns>
		public bool Start()
		{
			lock ( m_StateLock )
			{
				QEDebug.QE.Verify( !m_bDisposed );
				QEDebug.QE.Verify( !m_bStarted );

				try
				{
					// OnStart runs while the lifecycle lock is held, so a concurrent Stop or
					// Rescan waits for it. If OnStart throws, m_bStarted stays false, and Start
					// logs the error and returns false.
					m_bStarted = OnStart();
				}
				catch ( Exception e )
				{
					QEDebug.Log.Error(
						$"Failed to start {GetType().Name}: {e}");

					return false;
				}
			}

			return m_bStarted;
		}

		public void Stop()
		{
			lock ( m_StateLock )
			{
				if ( !m_bStarted )
					return;

				// The flag is cleared under the lock but OnStop runs outside it. Only the first of
				// several concurrent Stop calls reaches OnStop, and a Rescan arriving meanwhile
				// already sees the strategy as stopped.
				m_bStarted = false;
			}

			try
			{
				OnStop();
			}
			catch ( Exception e )
			{
				QEDebug.Log.Error(
					$"Failed to stop {GetType().Name}: {e}");
			}
		}

		public void Rescan(
			CancellationToken ct,
			Action? onFinished = null )
		{
			lock ( m_StateLock )
			{
				// When the strategy is not running, onFinished is still invoked, synchronously and
				// inside the lock, so callers waiting for completion are released.
				if ( m_bDisposed || !m_bStarted )
				{
					if ( onFinished == null )
						return;

					onFinished();
					return;
				}
			}

			try
			{
				OnRescan(
					ct,
					onFinished );
			}
			catch ( Exception e )
			{
				QEDebug.Log.Error(
					$"Failed to rescan {GetType().Name}: {e}");

				onFinished?.Invoke();
			}
		}

		public virtual void WatchGamePath( string targetPath )
		{
		}

		public virtual void UnwatchGamePath( string targetPath )
		{
		}

		public virtual void RefreshGameListWatcher( GAME_INFO[] gameInfos )
		{
		}

		public virtual void RefreshGamePathAvailability()
		{
		}

		public void Dispose()
		{
			lock ( m_StateLock )
			{
				if ( m_bDisposed )
					return;
					
				m_bDisposed = true;
				// Clearing the callback makes later Report calls do nothing, because they invoke
				// it through ?. before Dispose goes on to stop a running strategy.
				m_pOnStateChanged = null;
			}

			Stop();
		}

		/// <summary>
		/// Whether the strategy has started and has not been disposed.
		/// </summary>
		protected internal bool IsStarted()
		{
			lock ( m_StateLock )
			{
				return m_bStarted && !m_bDisposed;
			}
		}

		internal void BindDetectorThreadPoster( Action<Action> poster )
		{
			QEDebug.QE.Verify( poster != null );

			m_pPostToDetectorThread = poster;
		}

		private protected void PostToDetectorThread( Action action )
		{
			QEDebug.QE.Verify( action != null );

			Action<Action>? postToDetectorThread = m_pPostToDetectorThread;
			if ( postToDetectorThread != null )
			{
				postToDetectorThread( action );
				return;
			}

			action();
		}

		protected void ReportInstalled( string pGamePath )
		{
			m_pOnStateChanged?.Invoke(
				new InstalledGameDetectionStateChange( pGamePath ) );
		}

		protected void ReportInstalled( in GAME_INFO gameInfo )
		{
			m_pOnStateChanged?.Invoke(
				new InstalledGameInfoDetectionStateChange( in gameInfo ) );
		}

		protected void ReportUninstalled( string pGamePath )
		{
			m_pOnStateChanged?.Invoke(
				new UninstalledGameDetectionStateChange( pGamePath ) );
		}

		protected virtual bool OnStart()
		{
			return true;
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnRescan(
			CancellationToken ct,
			Action onFinished )
		{
			onFinished?.Invoke();
		}
	}

	internal static class GameDetectorStrategyCommon
	{
		/// <summary>
		/// Rechecks every tracked game with isGameInstalled. Installed games that fail move to the
		/// unavailable map and are listed as newly unavailable; unavailable games that pass move
		/// back and are listed as newly available. Example: installed {A ok, B gone} and
		/// unavailable {C back} give available {A, C}, unavailable {B}, newly unavailable [B],
		/// newly available [C]. The input maps are left unchanged.
		/// </summary>
		internal static (
			Dictionary<string, GAME_INFO> availableGames,
			Dictionary<string, GAME_INFO> unavailableGames,
			string[] newlyUnavailableGamePaths,
			GAME_INFO[] newlyAvailableGameInfos) ValidateTrackedGamesByInstallState(
				IReadOnlyDictionary<string, GAME_INFO> installedGames,
				IReadOnlyDictionary<string, GAME_INFO> unavailableGames,
				Func<string, GAME_INFO, bool> isGameInstalled )
		{
			QEDebug.QE.Verify( installedGames != null );
			QEDebug.QE.Verify( unavailableGames != null );
			QEDebug.QE.Verify( isGameInstalled != null );

			var availableGames =
				new Dictionary<string, GAME_INFO>( StringComparer.OrdinalIgnoreCase );
			var refreshedUnavailableGames =
				new Dictionary<string, GAME_INFO>(
					unavailableGames,
					StringComparer.OrdinalIgnoreCase );
			var newlyUnavailableGamePaths = new List<string>();
			var newlyAvailableGameInfos = new List<GAME_INFO>();

			foreach ( var installedGame in installedGames )
			{
				if ( isGameInstalled(
					installedGame.Key,
					installedGame.Value ) )
				{
					availableGames[installedGame.Key] = installedGame.Value;
					continue;
				}

				newlyUnavailableGamePaths.Add( installedGame.Key );
				refreshedUnavailableGames[installedGame.Key] = installedGame.Value;
			}

			// This loop walks the original unavailable map, so games that the first loop just
			// moved there are not rechecked in the same call.
			foreach ( var unavailableGame in unavailableGames )
			{
				if ( !isGameInstalled(
					unavailableGame.Key,
					unavailableGame.Value ) )
				{
					continue;
				}

				availableGames[unavailableGame.Key] = unavailableGame.Value;
				refreshedUnavailableGames.Remove( unavailableGame.Key );
				newlyAvailableGameInfos.Add( unavailableGame.Value );
			}

			return (
				availableGames,
				refreshedUnavailableGames,
				newlyUnavailableGamePaths.ToArray(),
				newlyAvailableGameInfos.ToArray());
		}

		internal static bool IsGamePathAvailable( string gamePath )
		{
			if ( string.IsNullOrWhiteSpace( gamePath ) )
				return false;

			return System.IO.File.Exists( gamePath ) || System.IO.Directory.Exists( gamePath );
		}

		internal static bool ShouldRescanOnTimeout(
			string previousObservedPath,
			string currentObservedPath )
		{
			// Null and empty compare equal and case is ignored, so C:\Game versus c:\game returns
			// false; only a real change in the observed path asks for a rescan.
			return !string.Equals(
				previousObservedPath ?? string.Empty,
				currentObservedPath ?? string.Empty,
				StringComparison.OrdinalIgnoreCase );
		}
	}
}
