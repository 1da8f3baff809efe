#region

using System.Threading;
using QECommon;

#endregion

namespace QuantumOSC.Features;

/// <summary>
/// Hooks Steam into the cloud-config reload pipeline. The platform passes its
/// cloud <c>platform_overrides.Steam.registry</c> (or null if absent — caller
/// must clear back to default in that case). When the override changes, the
/// cached registry locator is reset, cloud presets are already applied via the
/// base class, and the live Steam runtime is rescanned so the new install path
/// is picked up immediately.
/// </summary>
public sealed partial class SteamStrategy
{
    /// <inheritdoc />
    private protected override CloudArtFlag GetDefaultArtFlag() => CloudArtFlag.PlatformCacheOrCloudConfigUrl;

    /// <inheritdoc />
    private protected override void OnCloudConfigApplied( CloudPlatformOverride? @override, System.Collections.Generic.IReadOnlyList<CloudGamePreset> presets )
    {
        base.OnCloudConfigApplied( @override, presets );
        CloudRegistryRef? pRegistry = @override?.Registry;
        if( Equals( pRegistry, m_pCloudRegistryOverride ) == false )
        {
            m_pCloudRegistryOverride = pRegistry;
            if( pRegistry is null )
            {
                QEDebug.Log.Info( $"[GameDetection] CloudConfig[{PLATFORM_NAME}]: registry override cleared, falling back to default." );
            }
            else
            {
                QEDebug.Log.Info( $"[GameDetection] CloudConfig[{PLATFORM_NAME}]: registry override set hive={pRegistry.Hive}, path={pRegistry.Path}, value={pRegistry.Value}." );
            }
        }

        QEDebug.Log.Info( $"[GameDetection] CloudConfig[{PLATFORM_NAME}]: applied art_flag={GetCloudArtFlag()}, presets={presets.Count}." );
        // If the strategy is currently running, re-trigger discovery so the
        // new install path / preset state lands in GameInstalled events
        // immediately instead of waiting for the next manifest change.
        if( IsStarted() )
        {
            Rescan( CancellationToken.None );
        }
    }
}
