/*
 * Wraps one platform detector strategy and keeps a lock-guarded set of the game paths currently
 * reported as installed. The factory builds the strategy with this class's change handler, so each
 * report goes from the strategy to OnGameFileStateChanged. That handler updates the set, and
 * CreateEvent turns the report into a platform-tagged event for the send callback. Lifecycle and
 * watch calls pass straight through to the strategy. Cloud-config and started queries reach only
 * strategies derived from GameDetectorStrategyBase, and use fixed fallbacks for any other
 * strategy.
 */
using QECommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace QuantumOSC.Features
{
	public sealed class GDDetector
	{
		public GDDetector(
			Func<Action<GameDetectionStateChange>, IGameDetectorStrategy> pStrategyFactory,
			Action<GameDetectionEvent, CancellationToken> pSendDetectorEvent,
			COLLECTION_TYPE collectionType,
			Action<Action> postToDetectorThread = null )
		{
			QEDebug.QE.Verify( pStrategyFactory != null );
			QEDebug.QE.Verify( pSendDetectorEvent != null );

			// Passing OnGameFileStateChanged to the factory is what connects the strategy's
			// reports to the installed set and the event sender.
			m_Strategy = pStrategyFactory( OnGameFileStateChanged );
			m_SendDetectorEvent = pSendDetectorEvent;
			m_CollectionType = collectionType;

			if ( postToDetectorThread != null )
			{
				// poster 是可选能力，并不是所有 detector strategy 都支持。
				(m_Strategy as GameDetectorStrategyBase)?.BindDetectorThreadPoster(
					postToDetectorThread );
			}
		}

		public bool Start()
		{
			return m_Strategy.Start();
		}

		public void Stop()
		{
			m_Strategy.Stop();
		}

		public string Platform()
		{
			return m_Strategy.Platform();
		}

		public COLLECTION_TYPE CollectionType => m_CollectionType;

		public void Rescan(
			CancellationToken ct,
			Action onFinished )
		{
			m_Strategy.Rescan(
				ct,
				onFinished );
		}

		public void WatchGamePath( string targetPath )
		{
			m_Strategy.WatchGamePath( targetPath );
		}

		public void UnwatchGamePath( string targetPath )
		{
			// The path is removed from the set before the strategy stops watching it, so
			// GetInstalledSnapshots stops listing it even without a later uninstall report.
			lock( m_StateLock )
			{
				m_InstalledGamePaths.Remove( targetPath );
			}

			m_Strategy.UnwatchGamePath( targetPath );
		}

		public void RefreshGameListWatcher( GAME_INFO[]? gameInfos )
		{
			m_Strategy.RefreshGameListWatcher( gameInfos );
		}

		public void RefreshGamePathAvailability()
		{
			m_Strategy.RefreshGamePathAvailability();
		}

		public void Dispose()
		{
			m_Strategy.Dispose();
		}

		internal bool IsStarted()
		{
			return (m_Strategy as GameDetectorStrategyBase)?.IsStarted() ?? false;
		}

		internal bool IsCloudPlatformEnabled()
		{
			// A strategy outside the base class counts as enabled here, while IsStarted counts it
			// as not started.
			return ( m_Strategy as GameDetectorStrategyBase )?.IsCloudPlatformEnabled() ?? true;
		}

		internal void ApplyCloudConfig( CloudPlatformOverride? @override, IReadOnlyList<CloudGamePreset>? presets )
		{
			( m_Strategy as GameDetectorStrategyBase )?.ApplyCloudConfig( @override, presets );
		}

		public IReadOnlyList<string> GetInstalledSnapshots()
		{
			lock( m_StateLock )
			{
				// ToList copies the set under the lock, so callers iterate a snapshot that later
				// reports cannot change.
				return m_InstalledGamePaths.ToList();
			}
		}

		void OnGameFileStateChanged(
			GameDetectionStateChange stateChange )
		{
			QEDebug.QE.Verify( stateChange != null );
			QEDebug.QE.Verify( !string.IsNullOrWhiteSpace( stateChange.GamePath ) );

			// The set is updated inside the lock, but the event is sent after the lock is
			// released, so the send callback never runs while the lock is held.
			lock( m_StateLock )
			{
				switch( stateChange )
				{
					case InstalledGameDetectionStateChange _:
					case InstalledGameInfoDetectionStateChange _:
						// Both install kinds add the path. The set compares ordinally, so paths
						// that differ only in case are stored as separate entries.
						m_InstalledGamePaths.Add( stateChange.GamePath );
						break;

					case UninstalledGameDetectionStateChange _:
						m_InstalledGamePaths.Remove( stateChange.GamePath );
						break;

					default:
						throw new NotSupportedException(
							"Unsupported game detection state change type: " +
							stateChange.GetType().Name );
				}
			}

			m_SendDetectorEvent(
				CreateEvent(
					m_Strategy.Platform(),
						stateChange ),
					CancellationToken.None );
		}

		static GameDetectionEvent CreateEvent(
			string platform,
			GameDetectionStateChange stateChange )
		{
			// Each kind of state change maps to the matching event kind with the same platform and
			// path. Only the info kind also carries GameInfo.
			switch( stateChange )
			{
				case InstalledGameInfoDetectionStateChange installedGameInfoStateChange:
					return new InstalledGameInfoDetectionEvent(
						platform,
						installedGameInfoStateChange.GamePath,
						installedGameInfoStateChange.GameInfo );
				case InstalledGameDetectionStateChange installedStateChange:
					return new InstalledGameDetectionEvent(
						platform,
						installedStateChange.GamePath );
				case UninstalledGameDetectionStateChange uninstalledStateChange:
					return new UninstalledGameDetectionEvent(
						platform,
						uninstalledStateChange.GamePath );
				default:
					throw new NotSupportedException(
						"Unsupported game detection state change type: " +
						stateChange.GetType().Name );
			}
		}

		//--------数据定义--------
		readonly IGameDetectorStrategy m_Strategy;
		readonly Action<GameDetectionEvent, CancellationToken> m_SendDetectorEvent;
		readonly COLLECTION_TYPE m_CollectionType;
		readonly HashSet<string> m_InstalledGamePaths =
			new HashSet<string>( StringComparer.Ordinal );
		readonly object m_StateLock = new object();
	}
}
