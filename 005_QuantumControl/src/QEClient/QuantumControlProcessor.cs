/*
 * Runs the client side of QuantumControl as a state-machine class. OnCreate starts the config
 * client and builds the DetectorManager. Entering SStandby, which OnIPCPortChanged does, brings up
 * the IPC client and every component that talks over it, starting them in a fixed order; on any
 * failure it stops those already started in reverse order, and OnLeave tears the same set down in
 * that reverse order. Callbacks from components (product online, language change, overlay toggle,
 * show and hide requests) are wrapped in CallMethod before they touch the product list or the
 * overlay. OnDestroy expects the IPC client to be gone already, so SStandby has to be left before
 * the class is destroyed.
 */
using System;
using System.Collections.Generic;
using QECommon;
using QECommon.Feature;
using static QECommon.Feature.CursorFeature;
using QECommon.Macro;
using static QECommon.QEConfig;
using QEDebug;
using QEIPC;
using QESUI;
using QuantumControl.Products;
using QuantumOSC.Features;

namespace QEClient
{
    public class QuantumControlProcessor : SUIClass<QuantumControlProcessor>, IConfigListener
    {
        /// <summary>
        /// Created in OnCreate and disposed in OnDestroy. SStandby starts and stops it over the IPC
        /// client and hangs the game-detection overlay on its Overlay property, so it must be
        /// non-null whenever SStandby is entered.
        /// </summary>
        private DetectorManager m_pDetectorManager;
        private readonly QECommon.QEConfig.Client m_Config = new QECommon.QEConfig.Client();
        private readonly QEIPC.Client m_IPCClient = new QEIPC.Client();
        private readonly QECommon.Feature.OSCFeature.Client m_OSCFeature = new QECommon.Feature.OSCFeature.Client();
        /// <summary>
        /// Base-station objects added in OnProductOnline and removed when each one finishes;
        /// OnLanguageChanged walks this list to switch each device's language.
        /// </summary>
        private readonly List<QBaseStation> m_Products = new List<QBaseStation>();
        private readonly QECommon.Feature.OSCPowerStateListenFeature.Client m_OSCPowerStateListenFeature = new QECommon.Feature.OSCPowerStateListenFeature.Client();
        private readonly QECommon.Macro.QuantumControlMacroFeature.Client m_ControlMacroFeature = new QECommon.Macro.QuantumControlMacroFeature.Client();
        private readonly QECommon.Feature.CursorFeature.OSCClient m_CursorFeature = new QECommon.Feature.CursorFeature.OSCClient();
        private readonly WindowFocusMonitorFeature m_WindowFocusMonitorFeature = new WindowFocusMonitorFeature();

        protected override bool OnCreate()
        {
            // The config client starts before anything else, and a failed Start is undone with
            // Uninitialize before returning.
            m_Config.Initialize();
            if (!m_Config.Start(this))
            {
                Log.Error("QE client config start failed!");
                m_Config.Uninitialize();
                return false;
            }

            try
            {
                // The manager is registered as a window-focus listener for game detection right
                // after it is built. If either step throws, the partly built manager is disposed
                // and the config client is stopped and uninitialized, undoing everything OnCreate
                // did.
                m_pDetectorManager = new DetectorManager();
                m_WindowFocusMonitorFeature.RegisterListener(FOCUS_SOURCE.GAME_DETECTION, m_pDetectorManager);
            }
            catch (Exception ex)
            {
                Log.Error($"GameDetection manager create failed. {ex}");
                m_pDetectorManager?.Dispose();
                m_Config.Stop();
                m_Config.Uninitialize();
                m_pDetectorManager = null;
                return false;
            }

            return true;
        }

        protected override void OnDestroy()
        {
            // Requires SStandby to have been left, since its OnLeave destroys the IPC client.
            // Teardown then runs the reverse of OnCreate: detector manager, focus monitor, then
            // config.
            QE.Verify(!m_IPCClient.IsCreated());
            m_pDetectorManager?.Dispose();
            m_pDetectorManager = null;
            m_WindowFocusMonitorFeature.Dispose();
            m_Config.Stop();
            m_Config.Uninitialize();
        }

        /// <summary>
        /// Config callback for a new IPC port. SStandby's OnEnter reads the port from
        /// m_Config.IPCPort when it creates the IPC client.
        /// </summary>
        public void OnIPCPortChanged(ushort ipcPort)
        {
            Enter(SStandby.ID);
        }

        /// <summary>
        /// Active while connected: owns the IPC client, the product registrations and the
        /// game-detection overlay window.
        /// </summary>
        private sealed class SStandby : SUIConstructState<SStandby, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                // OnCreate's failure path leaves the manager null, so entering this state after a
                // failed create trips this verify.
                QE.Verify(Class.m_pDetectorManager != null);

                Log.Info("QuantumControl client start.");

                // Hooked before anything starts so overlay enable and disable notifications reach
                // this state; OnLeave clears it first.
                Class.m_pDetectorManager.SetOverlayWindowEnabledChanged(OnGameDetectionOverlayWindowEnabledChanged);

                // Both product names route to OnProductOnline, and every failure branch below
                // unregisters both again.
                Class.m_OSCFeature.RegisterProduct("Q950BaseStation", OnProductOnline);
                Class.m_OSCFeature.RegisterProduct("Q950XBaseStation", OnProductOnline);

                // IPC 客户端
                if (!Class.m_IPCClient.Create(Class.m_Config.IPCPort, $"{Environment.ProcessId:X16}", "QE_OSC_WINDOW", true))
                {
                    // The client was given the config port and the process ID as 16 uppercase hex
                    // digits (process 4660 becomes 0000000000001234). At this point only the
                    // product registrations exist to undo.
                    Log.Error("IPC client create failed.");
                    Class.m_OSCFeature.UnregisterProduct("Q950BaseStation");
                    Class.m_OSCFeature.UnregisterProduct("Q950XBaseStation");
                    return false;
                }

                // Each following step starts one more component on the shared IPC client. A
                // failure undoes exactly the steps before it, in reverse order, ending with
                // destroying the client and unregistering the products.
                if (!Class.m_OSCFeature.Start(Class.m_IPCClient, OnLanguageChanged))
                {
                    Log.Error("ProductFeature Start failed.");
                    Class.m_IPCClient.Destroy();
                    Class.m_OSCFeature.UnregisterProduct("Q950BaseStation");
                    Class.m_OSCFeature.UnregisterProduct("Q950XBaseStation");
                    return false;
                }

                // 电源状态监听特性
                if (!Class.m_OSCPowerStateListenFeature.Start(Class.m_IPCClient))
                {
                    Log.Error("PowerStateListenFeature start failed.");
                    Class.m_OSCFeature.Stop();
                    Class.m_IPCClient.Destroy();
                    Class.m_OSCFeature.UnregisterProduct("Q950BaseStation");
                    Class.m_OSCFeature.UnregisterProduct("Q950XBaseStation");
                    return false;
                }
                // 宏特性
                if (!Class.m_ControlMacroFeature.Start(Class.m_IPCClient))
                {
                    Log.Error("ControlMacroFeature start failed.");
                    Class.m_OSCPowerStateListenFeature.Stop();
                    Class.m_OSCFeature.Stop();
                    Class.m_IPCClient.Destroy();
                    Class.m_OSCFeature.UnregisterProduct("Q950BaseStation");
                    Class.m_OSCFeature.UnregisterProduct("Q950XBaseStation");
                    return false;
                }
                // 鼠标特性
                if (!Class.m_CursorFeature.Register(Class.m_IPCClient))
                {
                    Log.Error("CursorFeature register failed.");
                    Class.m_ControlMacroFeature.Stop();
                    Class.m_OSCPowerStateListenFeature.Stop();
                    Class.m_OSCFeature.Stop();
                    Class.m_IPCClient.Destroy();
                    Class.m_OSCFeature.UnregisterProduct("Q950BaseStation");
                    Class.m_OSCFeature.UnregisterProduct("Q950XBaseStation");
                    return false;
                }
                // The detector manager starts after the cursor feature, so its failure branch
                // unregisters the cursor first and then walks the rest of the rollback.
                if (!Class.m_pDetectorManager.Start(Class.m_IPCClient))
                {
                    Log.Error($"{nameof(DetectorManager)} start failed.");
                    Class.m_CursorFeature.Unregister(Class.m_IPCClient);
                    Class.m_ControlMacroFeature.Stop();
                    Class.m_OSCPowerStateListenFeature.Stop();
                    Class.m_OSCFeature.Stop();
                    Class.m_IPCClient.Destroy();
                    Class.m_OSCFeature.UnregisterProduct("Q950BaseStation");
                    Class.m_OSCFeature.UnregisterProduct("Q950XBaseStation");
                    return false;
                }
                if (!Class.m_WindowFocusMonitorFeature.Start(Class.m_IPCClient))
                {
                    Log.Error($"{nameof(WindowFocusMonitorFeature)} start failed.");
                    // Non-null here, as checked by the verify at entry.
                    Class.m_pDetectorManager!.Stop();
                    Class.m_CursorFeature.Unregister(Class.m_IPCClient);
                    Class.m_ControlMacroFeature.Stop();
                    Class.m_OSCPowerStateListenFeature.Stop();
                    Class.m_OSCFeature.Stop();
                    Class.m_IPCClient.Destroy();
                    Class.m_OSCFeature.UnregisterProduct("Q950BaseStation");
                    Class.m_OSCFeature.UnregisterProduct("Q950XBaseStation");
                    return false;
                }

                // Success leaves the IPC client and the six components started on it running until
                // OnLeave.
                return true;
            }

            protected override void OnLeave()
            {
                Log.Info("QuantumControl client stop.");
                // Cleared first so no enable notification can recreate the overlay while teardown
                // runs.
                Class.m_pDetectorManager?.SetOverlayWindowEnabledChanged(null);
                // Everything below exists only after a successful Create, and a failed OnEnter has
                // already destroyed the client. The order mirrors OnEnter in reverse, with the
                // overlay removed once the detector manager has stopped.
                if (Class.m_IPCClient.IsCreated())
                {
                    Class.m_WindowFocusMonitorFeature.Stop();
                    Class.m_pDetectorManager?.Stop();
                    RemoveGameDetectionOverlayWindow();
                    Class.m_CursorFeature.Unregister(Class.m_IPCClient);
                    Class.m_ControlMacroFeature.Stop();
                    Class.m_OSCPowerStateListenFeature.Stop();
                    Class.m_OSCFeature.Stop();
                    Class.m_IPCClient.Destroy();
                    Class.m_OSCFeature.UnregisterProduct("Q950BaseStation");
                    Class.m_OSCFeature.UnregisterProduct("Q950XBaseStation");
                }
            }

            private void OnLanguageChanged(in string languageCode)
            {
                // C# lambdas cannot capture in parameters, so the value is copied into a local
                // before it goes into CallMethod. OnProductOnline and ShowGameDetectionOverlay use
                // the same pattern.
                string localLanguageCode = languageCode;
                CallMethod(() =>
                {
                    // 对所有Product设备语言切换
                    foreach (QBaseStation item in Class.m_Products)
                    {
                        item.SwitchLanguage(localLanguageCode);
                    }
                    // The overlay is optional; it exists only between
                    // EnsureGameDetectionOverlayWindow and RemoveGameDetectionOverlayWindow.
                    Class.m_pDetectorManager?.Overlay?.SwitchLanguage(localLanguageCode);
                });
            }

            private void OnProductOnline(in PRODUCT_INFO productInfo)
            {
                string localDeviceID = productInfo.DeviceID;
                CallMethod(() =>
                {
                    // Creates a child base-station object bound to the shared IPC client and the
                    // reported device ID. A null result means creation failed, and nothing is
                    // tracked.
                    var pProduct = AddObject<QBaseStation, QBaseStation.CONSTRUCT_PARAM>(QBaseStation.ID, new QBaseStation.CONSTRUCT_PARAM
                    {
                        IPCClient = Class.m_IPCClient,
                        DeviceID = localDeviceID
                    });
                    if (pProduct != null)
                    {
                        Class.m_Products.Add(pProduct);
                        // When the product object reaches its finished state, it is removed and
                        // dropped from m_Products, which keeps the list in step with live objects.
                        BindObjectFinished(pProduct, new OnStateNoParamEnter(() =>
                        {
                            RemoveObject(pProduct);
                            Class.m_Products.Remove(pProduct);
                        }));
                    }
                });
            }

            /// <summary>
            /// Enabled creates the overlay if it is missing and disabled removes it. Repeated
            /// notifications do nothing extra because of the null checks in both helpers.
            /// </summary>
            private void OnGameDetectionOverlayWindowEnabledChanged(bool enabled)
            {
                CallMethod(() =>
                {
                    if (enabled)
                    {
                        EnsureGameDetectionOverlayWindow();
                        return;
                    }
                    RemoveGameDetectionOverlayWindow();
                });
            }

            private void EnsureGameDetectionOverlayWindow()
            {
                QE.Verify(Class.m_pDetectorManager != null);
                // Returning early keeps a second enable from creating a second overlay or a
                // duplicate subscription.
                if (Class.m_pDetectorManager.Overlay != null)
                {
                    return;
                }
                Class.m_pDetectorManager.Overlay = AddObject<GameDetectionOverlay>(GameDetectionOverlay.ID);
                if (Class.m_pDetectorManager.Overlay == null)
                {
                    Log.Error("GameDetection overlay window create failed.");
                    return;
                }
                // Show and hide callbacks are subscribed only once the overlay exists;
                // RemoveGameDetectionOverlayWindow unsubscribes them before removing it.
                Class.m_pDetectorManager.SubscribeOverlayVisibility(new GAME_DETECTION_OVERLAY_CALLBACKS
                {
                    OnShowOverlay = ShowGameDetectionOverlay,
                    OnHideOverlay = HideGameDetectionOverlay
                });
                // If the overlay finishes on its own, the same removal path runs and clears
                // Overlay, so a later enable can build a fresh one.
                BindObjectFinished(Class.m_pDetectorManager.Overlay, new OnStateNoParamEnter(RemoveGameDetectionOverlayWindow));
            }

            private void RemoveGameDetectionOverlayWindow()
            {
                // OnLeave, the disable notification and the overlay's own finish can all reach
                // here, and only the first call finds an overlay to remove.
                if (Class.m_pDetectorManager == null || Class.m_pDetectorManager.Overlay == null)
                {
                    return;
                }
                Class.m_pDetectorManager.UnsubscribeOverlayVisibility();
                RemoveObject(Class.m_pDetectorManager.Overlay);
                // Nulling the property is what lets EnsureGameDetectionOverlayWindow create it
                // again later.
                Class.m_pDetectorManager.Overlay = null;
            }

            private void ShowGameDetectionOverlay(in GAME_DETECTION_OVERLAY_INFO info)
            {
                GAME_DETECTION_OVERLAY_INFO localInfo = info;
                CallMethod(() =>
                {
                    // The overlay may have been removed between the request and this call, hence
                    // the null-conditional chain.
                    Class.m_pDetectorManager?.Overlay?.ShowOverlay(in localInfo);
                });
            }

            private void HideGameDetectionOverlay()
            {
                CallMethod(() =>
                {
                    Class.m_pDetectorManager?.Overlay?.HideOverlay();
                });
            }
        }
    }
}
