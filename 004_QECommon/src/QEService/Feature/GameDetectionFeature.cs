/*
 * Coordinates game detection inside the service. Register wires callbacks so that changes in the
 * configure module reach both IPC modules, the overlay controller and the window-focus handler,
 * while requests from the App and Control sides flow back into the configure module. Start loads
 * the persisted configuration and the cloud config, then pushes a full snapshot to the IPC
 * modules. It then queues the runtime start-up to run on the message-processor worker and opens
 * the two IPC channels and the processor; if any step fails, the steps already taken are undone.
 * Stop disables the runtime on the worker before shutting the pieces down.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.ServiceProcess;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using QECommon;

namespace QEService.Feature
{
    internal class GameDetectionFeature
    {
        public class Service
        {
            /// <summary>
            /// Builds the default collaborators and passes the optional profile switcher and focus
            /// monitor through; a null focus monitor is replaced by a new instance in the internal
            /// constructor.
            /// </summary>
            public Service(IProfileSwitcher profileSwitcher = null, QECommon.Feature.WindowFocusMonitorFeature.Service windowFocusMonitorFeature = null)
                : this(new GameDetectionConfigure(), new GameDetectionCloudConfigController(), new QECommon.Feature.GameDetectionAppServiceIPC(), new QECommon.Feature.GameDetectionControlServiceIPC(), new GameDetectionDetectorController(), windowFocusMonitorFeature, new GameDetectionOverlayUIController(), profileSwitcher)
            {
            }

            /// <summary>
            /// Takes every collaborator from outside so that each one can be substituted.
            /// </summary>
            internal Service(GameDetectionConfigure configure, GameDetectionCloudConfigController cloudConfig, QECommon.Feature.GameDetectionAppServiceIPC appIPCModule, QECommon.Feature.GameDetectionControlServiceIPC controlIPCModule, GameDetectionDetectorController detectorController, QECommon.Feature.WindowFocusMonitorFeature.Service windowFocusMonitor, GameDetectionOverlayUIController overlayUIController, IProfileSwitcher profileSwitcher = null)
            {
                m_Configure = configure;
                m_CloudConfig = cloudConfig;
                m_AppIPCModule = appIPCModule;
                m_ControlIPCModule = controlIPCModule;
                m_DetectorController = detectorController;
                m_OverlayUIController = overlayUIController;
                // The message processor and lifecycle helper are field initializers, so they
                // already exist here; the owner created from them is shared by the focus handler,
                // the overlay callbacks and the cloud-config post-to-worker closure.
                m_MessageOwner = new SafeMessageOwner(m_MessageProcessorLifecycleHelper.IsRunning, m_MessageProcessor);
                // Both IPC channels are bound to the same message processor, so their traffic is
                // handled on the same worker as the other queued work.
                m_AppIPC = new AsyncServiceIPC(m_MessageProcessor);
                m_ControlIPC = new AsyncServiceIPC(m_MessageProcessor);
                // The focus handler's show and hide calls go straight to the overlay controller,
                // so focus-driven overlays still pass through that controller's visibility gate.
                m_WindowFocusHandler = new GameDetectionWindowFocusHandler(
                    windowFocusMonitor ?? new QECommon.Feature.WindowFocusMonitorFeature.Service(),
                    m_MessageOwner,
                    profileSwitcher,
                    new GameDetectionOverlayCallbacks
                    {
                        OnShowOverlayUI = m_OverlayUIController.ShowOverlayUI,
                        OnHideOverlayUI = m_OverlayUIController.HideOverlayUI,
                        MessageOwner = m_MessageOwner,
                    });
                // Inject the post-to-worker closure so the cloud-config controller
                // can dispatch its callbacks on the message-processor worker.
                // The lambda closes over `m_MessageOwner` and forwards to `AsyncExecute`.
                m_CloudConfig.BindPostToWorker(action => m_MessageOwner.AsyncExecute(action, null));
            }

            public void Register()
            {
                // Enabled, overlay-visible and game-list changes go through local handlers that
                // fan out to both IPC modules; view-type changes and add/remove responses go only
                // to the App side.
                m_Configure.Register(new GameDetectionConfigureCallbacks{
                    OnIsEnabledChanged = HandleProfileIsEnabledChanged,
                    OnIsOverlayVisibleChanged = HandleProfileIsOverlayVisibleChanged,
                    OnGameListViewTypeChanged = m_AppIPCModule.NotifyGameListViewType,
                    OnGameInfoListChanged = HandleProfileGameInfoListChanged,
                    OnGameInfoAdded = HandleProfileGameInfoAdded,
                    OnGameInfoDeleted = HandleProfileGameInfoDeleted,
                    OnGameInfoUpdated = HandleProfileGameInfoUpdated,
                    OnAddGameResp = m_AppIPCModule.NotifyAppAddGameResp,
                    OnRemoveGameResp = m_AppIPCModule.NotifyAppRemoveGameResp,
                });
                m_CloudConfig.Register(new GameDetectionCloudConfigCallbacks{
                    OnCloudAppConfigChanged = m_AppIPCModule.NotifyCloudAppConfig,
                    OnCloudControlConfigChanged = m_ControlIPCModule.NotifyCloudControlConfig,
                });

                // Warm the controller's local cache with the disk-loaded payload
                // so `CurrentAppPayload` / `CurrentControlPayload` are filled
                // before the IPC modules below are registered with their snapshots.
                if (!m_CloudConfig.LoadPersisted())
                {
                    // Only a warning here, so Register continues; the IPC modules are then
                    // registered with whatever cloud payloads the controller currently holds.
                    global::QEDebug.Log.Warning("[GameDetection] CloudConfig warm-up load failed during Register; IPC default snapshot will be empty until Start.");
                }

                // One snapshot feeds both IPC registrations, so App and Control start from the
                // same state.
                var snapshot = m_Configure.GetSnapshot();
                // App requests map directly onto configure setters, except the rescan request,
                // which also has to drive the Control side.
                m_AppIPCModule.Register(m_AppIPC, ToAppStateSnapshot(in snapshot), new QECommon.Feature.GameDetectionAppServiceCallbacks
                {
                    OnIsEnabledChanged = m_Configure.SetIsEnabled,
                    OnIsOverlayVisibleChanged = m_Configure.SetIsOverlayVisible,
                    OnGameListViewTypeChanged = m_Configure.SetGameListViewType,
                    OnAddAppGame = m_Configure.AddAppGame,
                    OnRemoveGame = m_Configure.RemoveGame,
                    OnEnableGameProfile = m_Configure.EnableProfile,
                    OnUpdateGameLinkedProfile = m_Configure.UpdateGameLinkedProfile,
                    OnRescanGameInfoListControl = HandleIPCRescanGameInfoListControl,
                });
                // The Control side never receives the raw flags, only their combination; for
                // example, IsEnabled 1 with IsOverlayVisible 0 gives IsOverlayEnabled 0.
                m_ControlIPCModule.Register(m_ControlIPC, new QECommon.Feature.GameDetectionControlStateSnapshot
                {
                    GameInfoList = snapshot.GameInfoList,
                    IsOverlayEnabled = BuildControlOverlayEnabledState(snapshot.IsEnabled, snapshot.IsOverlayVisible),
                    CloudControlConfig = m_CloudConfig.CurrentControlPayload,
                }, new QECommon.Feature.GameDetectionControlServiceCallbacks
                {
                    OnAddControlGame = m_Configure.AddControlGame,
                    OnUninstalledGame = m_Configure.UninstallGame,
                    OnRescanGameInfoListManageAck = m_AppIPCModule.ExecuteRescanGameInfoListControlAck,
                });
                // Detector enable changes go only to the Control side.
                m_DetectorController.Register(new GameDetectionDetectorControllerCallbacks
                {
                    OnDetectorEnabledChanged = m_ControlIPCModule.NotifyDetectorEnabled,
                });
                // Overlay show and hide requests that pass the controller's gate end up as
                // Control-side IPC executions.
                m_OverlayUIController.Register(new GameDetectionOverlayUIControllerCallbacks
                {
                    OnShowOverlayUI = m_ControlIPCModule.ExecuteShowGameDetectionOverlayUI,
                    OnHideOverlayUI = m_ControlIPCModule.ExecuteHideGameDetectionOverlayUI,
                });
            }

            /// <summary>
            /// Tears down in the reverse of Register's order; the cloud controller is shut down
            /// before its callbacks are removed.
            /// </summary>
            public void Unregister()
            {
                m_OverlayUIController.Unregister();
                m_DetectorController.Unregister();
                m_ControlIPCModule.Unregister(m_ControlIPC);
                m_AppIPCModule.Unregister(m_AppIPC);
                m_CloudConfig.Shutdown();
                m_CloudConfig.Unregister();
                m_Configure.Unregister();
            }

            /// <summary>
            /// Returns false on any failure, after reversing the steps completed so far in the
            /// opposite order.
            /// </summary>
            public bool Start(QEIPC.Service ipcService)
            {
                // Configure must complete its JSON load before any IPC
                // instance is started so the first AppRequestSnapshot call hands the
                // App layer real persisted state instead of the constructor defaults.
                if (!m_Configure.Start())
                {
                    QEDebug.Log.Error("[GameDetection] Configure module start failed.");
                    return false;
                }

                // Hydrate CloudConfigController from local persisted config only. The
                // cloud start/stop lifecycle is driven later on the message-processor
                // worker thread through SyncRuntimeEnabledStateInternal.
                if (!m_CloudConfig.LoadPersisted())
                {
                    QEDebug.Log.Error("[GameDetection] CloudConfig load persisted failed.");
                    // The configure module has already started at this point, so it is stopped
                    // before failing.
                    m_Configure.Stop();
                    return false;
                }

                var snapshot = m_Configure.GetSnapshot();
                // Runs on the calling thread, so the IPC modules hold current state before either
                // channel is opened below.
                SyncSnapshotToIPCModulesInternal(in snapshot);
                // The focus handler gets the game list now; it is started later from the worker.
                m_WindowFocusHandler.UpdateGameInfoList(m_Configure.GetSnapshot().GameInfoList);
                m_MessageProcessorLifecycleHelper.PreStart();
                // The owner is enabled before AsyncExecute so that the start-up closure is
                // accepted; the closure runs on the worker thread, which NotifySnapshotInternal
                // and SyncRuntimeEnabledStateInternal both verify.
                m_MessageOwner.EnableOwner();
                m_MessageOwner.AsyncExecute(() =>
                {
                    m_MessageProcessorLifecycleHelper.Start();
                    NotifySnapshotInternal();
                    // Starts or stops the cloud controller, the detector and the focus handler
                    // according to the persisted enabled flag.
                    SyncRuntimeEnabledStateInternal(m_Configure.GetSnapshot().IsEnabled);
                });
                if (!m_AppIPC.Start(ipcService, "QE_GAME_DETECTION_APP"))
                {
                    QEDebug.Log.Error("[GameDetection] App IPC start failed. QE_GAME_DETECTION_APP");
                    // Undoes the owner, configure, cloud and lifecycle steps; no IPC channel is
                    // open yet.
                    m_MessageOwner.DisableOwner();
                    m_Configure.Stop();
                    m_CloudConfig.Shutdown();
                    m_MessageProcessorLifecycleHelper.Stop();
                    return false;
                }
                if (!m_ControlIPC.Start(ipcService, "QE_GAME_DETECTION_CONTROL"))
                {
                    QEDebug.Log.Error("[GameDetection] Control IPC start failed. QE_GAME_DETECTION_CONTROL");
                    // The App channel is open by now, so it is stopped as well.
                    m_AppIPC.Stop();
                    m_MessageOwner.DisableOwner();
                    m_Configure.Stop();
                    m_CloudConfig.Shutdown();
                    m_MessageProcessorLifecycleHelper.Stop();
                    return false;
                }

                if (!m_MessageProcessor.Start())
                {
                    QEDebug.Log.Error("[GameDetection] Message processor start failed.");
                    // Both channels are open by now, so both are stopped before the shared undo
                    // steps.
                    m_ControlIPC.Stop();
                    m_AppIPC.Stop();
                    m_MessageOwner.DisableOwner();
                    m_Configure.Stop();
                    m_CloudConfig.Shutdown();
                    m_MessageProcessorLifecycleHelper.Stop();
                    return false;
                }
                return true;
            }

            public void Stop()
            {
                // The worker phase is skipped if the processor never started; the configure, cloud
                // and lifecycle shutdown below always runs.
                if (m_MessageProcessor.IsStarted())
                {
                    m_MessageOwner.AsyncExecute(() =>
                    {
                        m_MessageProcessorLifecycleHelper.PreStop();
                        // A value of 0 converts to false, which hides the overlay and stops the
                        // focus handler, the detector and the cloud controller, in that order.
                        SyncRuntimeEnabledStateInternal(0);
                        // The channels are stopped from the worker, after the runtime is disabled,
                        // and only if they are still started.
                        if (m_AppIPC.IsStarted())
                        {
                            m_AppIPC.Stop();
                        }
                        if (m_ControlIPC.IsStarted())
                        {
                            m_ControlIPC.Stop();
                        }
                    });
                    m_MessageProcessor.Stop();
                    m_MessageOwner.DisableOwner();
                }
                m_Configure.Stop();
                m_CloudConfig.Shutdown();
                m_MessageProcessorLifecycleHelper.Stop();
            }

            /// <summary>
            /// Worker-only. Re-applies the persisted visibility so that the overlay controller
            /// hides the overlay if the configuration says it is not visible.
            /// </summary>
            private void NotifySnapshotInternal()
            {
                QEDebug.QE.Verify(m_MessageProcessor.IsWorkThread());
                var snapshot = m_Configure.GetSnapshot();
                m_OverlayUIController.SyncOverlayVisibility(in snapshot.IsOverlayVisible);
            }

            /// <summary>
            /// Pushes the full state to both IPC modules; the Control side gets the combined
            /// overlay flag rather than the two raw ones.
            /// </summary>
            private void SyncSnapshotToIPCModulesInternal(in GameDetectionSnapshot snapshot)
            {
                m_AppIPCModule.NotifySnapshot(ToAppStateSnapshot(in snapshot));
                m_ControlIPCModule.NotifyGameInfoList(in snapshot.GameInfoList);
                m_ControlIPCModule.NotifyOverlayEnabled(BuildControlOverlayEnabledState(snapshot.IsEnabled, snapshot.IsOverlayVisible));
                // A local copy is needed because the argument is passed with an explicit in
                // modifier, which needs a variable rather than a property.
                QECommon.STRING cloudControlConfig = m_CloudConfig.CurrentControlPayload;
                m_ControlIPCModule.NotifyCloudControlConfig(in cloudControlConfig);
            }

            /// <summary>
            /// Must arrive on the worker thread, because SyncRuntimeEnabledStateInternal verifies
            /// that; the App side gets the raw value and the Control side the value combined with
            /// the current visibility.
            /// </summary>
            private void HandleProfileIsEnabledChanged(in byte value)
            {
                m_AppIPCModule.NotifyIsEnabled(in value);
                m_ControlIPCModule.NotifyOverlayEnabled(BuildControlOverlayEnabledState(value, m_Configure.GetSnapshot().IsOverlayVisible));
                SyncRuntimeEnabledStateInternal(value);
            }

            /// <summary>
            /// Changes only the overlay gate; the detector, cloud and focus runtime keep running.
            /// </summary>
            private void HandleProfileIsOverlayVisibleChanged(in byte value)
            {
                m_AppIPCModule.NotifyIsOverlayVisible(in value);
                m_ControlIPCModule.NotifyOverlayEnabled(BuildControlOverlayEnabledState(m_Configure.GetSnapshot().IsEnabled, value));
                m_OverlayUIController.SyncOverlayVisibility(in value);
            }

            private void HandleProfileGameInfoListChanged(in GAME_INFO_LIST value)
            {
                m_AppIPCModule.NotifyGameInfoList(in value);
                m_ControlIPCModule.NotifyGameInfoList(in value);
                // A wholesale list replacement also refreshes the focus handler's copy.
                m_WindowFocusHandler.UpdateGameInfoList(in value);
            }

            private void HandleProfileGameInfoAdded(in GAME_INFO value)
            {
                QEDebug.Log.Info("[GameDetection] Game info added: "
                    + $"name={value.Name}, path={value.Path}, relocatePathList={string.Join(";", value.RelocatePathList)}, profile={value.LinkedProfileId}, platform={value.GamePlatform}");

                m_AppIPCModule.NotifyGameInfoAdded(in value);
                m_ControlIPCModule.NotifyGameInfoAdded(in value);
                // The focus handler gets the full list from a fresh snapshot, not just the added
                // entry.
                m_WindowFocusHandler.UpdateGameInfoList(m_Configure.GetSnapshot().GameInfoList);
            }

            private void HandleProfileGameInfoDeleted(in GAME_INFO_LIST value)
            {
                // A null list is treated as empty, so nothing is notified and only the focus list
                // is refreshed.
                foreach (var item in value.GameInfoList ?? Array.Empty<GAME_INFO>())
                {
                    QEDebug.Log.Info("[GameDetection] Game info deleted: " + $"path={item.Path}");
                    m_AppIPCModule.NotifyGameInfoDeleted(item);
                    m_ControlIPCModule.NotifyGameInfoDeleted(item);
                }
                m_WindowFocusHandler.UpdateGameInfoList(m_Configure.GetSnapshot().GameInfoList);
            }

            private void HandleProfileGameInfoUpdated(in GAME_INFO_LIST value)
            {

                // Each updated entry is sent separately to both sides, then the focus handler is
                // refreshed once from a fresh snapshot.
                foreach (var item in value.GameInfoList ?? Array.Empty<GAME_INFO>())
                {
                    QEDebug.Log.Info("[GameDetection] Game info updated: "
                        + $"name={item.Name}, path={item.Path}, relocatePathList={string.Join(";", item.RelocatePathList)}, profile={item.LinkedProfileId}, removed={item.Removed}, uninstalled={item.Uninstalled}");

                    m_AppIPCModule.NotifyGameInfoUpdate(item);
                    m_ControlIPCModule.NotifyGameInfoUpdate(item);
                }
                m_WindowFocusHandler.UpdateGameInfoList(m_Configure.GetSnapshot().GameInfoList);
            }

            private void HandleIPCRescanGameInfoListControl()
            {
                // 1. 清理 removed == true 的游戏（持久化内存 JSON）。
                m_Configure.PurgeRemovedGames();
                // 2. 通知 control 侧对清理之后的 game info list 重新扫描。
                m_ControlIPCModule.ExecuteRescanGameInfoListManage();
            }

            /// <summary>
            /// Combines the configure snapshot with the cloud controller's current App payload, so
            /// the payload is read at call time.
            /// </summary>
            private QECommon.Feature.GameDetectionAppStateSnapshot ToAppStateSnapshot(in GameDetectionSnapshot snapshot) => new QECommon.Feature.GameDetectionAppStateSnapshot
            {
                IsEnabled = snapshot.IsEnabled,
                IsOverlayVisible = snapshot.IsOverlayVisible,
                GameListViewType = snapshot.GameListViewType,
                GameInfoList = snapshot.GameInfoList,
                CloudAppConfig = m_CloudConfig.CurrentAppPayload,
            };

            /// <summary>
            /// Worker-only. The overlay controller is updated first so that disabling hides the
            /// overlay before anything stops; components start in cloud, detector, focus order and
            /// stop in reverse.
            /// </summary>
            private void SyncRuntimeEnabledStateInternal(byte value)
            {
                QEDebug.QE.Verify(m_MessageProcessor.IsWorkThread());
                var enabled = BYTE.Convert(value);
                m_OverlayUIController.SyncRuntimeEnabled(in value);
                if (enabled)
                {
                    m_CloudConfig.Start();
                    m_DetectorController.Start();
                    m_WindowFocusHandler.Start();
                }
                else
                {
                    m_WindowFocusHandler.Stop();
                    m_DetectorController.Stop();
                    m_CloudConfig.Stop();
                }
            }

            /// <summary>
            /// Returns a true byte only when both inputs convert to true; for example, 1 and 1 give
            /// true, while 1 and 0 give false.
            /// </summary>
            private static byte BuildControlOverlayEnabledState(byte isEnabled, byte isOverlayVisible)
            {
                bool enabled = BYTE.Convert(isEnabled);
                bool configuredVisible = BYTE.Convert(isOverlayVisible);
                return BYTE.Convert(enabled && configuredVisible);
            }

            private readonly GameDetectionConfigure m_Configure;
            private readonly GameDetectionCloudConfigController m_CloudConfig;
            private readonly QECommon.Feature.GameDetectionAppServiceIPC m_AppIPCModule;
            private readonly QECommon.Feature.GameDetectionControlServiceIPC m_ControlIPCModule;
            private readonly GameDetectionDetectorController m_DetectorController;
            private readonly GameDetectionWindowFocusHandler m_WindowFocusHandler;
            private readonly GameDetectionOverlayUIController m_OverlayUIController;
            private readonly QECommon.SafeMessageOwner m_MessageOwner;
            /// <summary>
            /// Shared by both IPC channels and the message owner; Start and Stop check its state to
            /// decide what to undo.
            /// </summary>
            private readonly QECommon.MessageProcessor m_MessageProcessor = new QECommon.MessageProcessor();
            /// <summary>
            /// Its IsRunning is handed to the message owner at construction.
            /// </summary>
            private readonly QECommon.MessageProcessorLifecycleHelper m_MessageProcessorLifecycleHelper = new QECommon.MessageProcessorLifecycleHelper();
            private readonly QECommon.AsyncServiceIPC m_AppIPC;
            private readonly QECommon.AsyncServiceIPC m_ControlIPC;
        }
    }
}
