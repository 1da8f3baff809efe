/*
 * Connects game detection state between a service side and a client side over IPC. The service
 * publishes the game list, detector and overlay flags, cloud control config, and overlay show/hide
 * commands. The client subscribes to these and can send added games, uninstalled paths and rescan
 * acks back. Single-game add, delete and update events patch a buffered list on each side instead
 * of resending it, so both copies stay in step. A rescan goes out from the service as a full list
 * plus a command, and the client's ack reaches the service through its ICommandListened
 * implementation.
 */
using System;
using System.Text.Json.Serialization;
using QEDebug;
using QEIPC;

namespace QECommon.Feature
{
    /// <summary>
    /// Service end of the channel. It implements ICommandListened for the ack prop so it can pass
    /// itself as that prop's listener in Register.
    /// </summary>
    public class GameDetectionControlServiceIPC : ICommandListened<RescanGameInfoListManageAckProp>
    {
        /// <summary>
        /// Holds the buffered game list. Notify replaces it, and the three single-item Notify
        /// methods patch it in place with UpdateBuffer.
        /// </summary>
        private readonly GameInfoListProp.Service m_GameInfoListProp = new GameInfoListProp.Service();
        private readonly GameInfoAddedProp.Service m_GameInfoAddedProp = new GameInfoAddedProp.Service();
        private readonly GameInfoDeletedProp.Service m_GameInfoDeletedProp = new GameInfoDeletedProp.Service();
        private readonly GameInfoUpdateProp.Service m_GameInfoUpdateProp = new GameInfoUpdateProp.Service();
        private readonly EnableDetectorProp.Service m_EnableDetectorProp = new EnableDetectorProp.Service();
        private readonly EnableGameDetectionOverlayProp.Service m_EnableGameDetectionOverlayProp = new EnableGameDetectionOverlayProp.Service();
        private readonly ShowGameDetectionOverlayUIProp.Service m_ShowGameDetectionOverlayUIProp = new ShowGameDetectionOverlayUIProp.Service();
        private readonly HideGameDetectionOverlayUIProp.Service m_HideGameDetectionOverlayUIProp = new HideGameDetectionOverlayUIProp.Service();
        private readonly AddGameInfoProp.Service m_AddGameProp = new AddGameInfoProp.Service();
        private readonly UninstalledGameProp.Service m_UninstalledGameProp = new UninstalledGameProp.Service();
        private readonly RescanGameInfoListManageProp.Service m_RescanGameInfoListManageProp = new RescanGameInfoListManageProp.Service();
        private readonly RescanGameInfoListManageAckProp.Service m_RescanGameInfoListManageAckProp = new RescanGameInfoListManageAckProp.Service();
        private readonly CloudControlConfigProp.Service m_CloudControlConfigProp = new CloudControlConfigProp.Service();

        /// <summary>
        /// Stored so the explicit OnExecute, which takes no arguments, can reach the caller's ack
        /// callback. It is cleared in Unregister.
        /// </summary>
        private Action m_OnRescanGameInfoListManageAck;

        /// <summary>
        /// The snapshot seeds the cloud config, game list and overlay flag with their initial
        /// values. The add and uninstall callbacks are handed to their props so that values sent by
        /// the client reach the caller.
        /// </summary>
        public virtual void Register(AsyncServiceIPC ipc, in GameDetectionControlStateSnapshot snapshot, in GameDetectionControlServiceCallbacks callbacks)
        {
			var onAddControlGame = callbacks.OnAddControlGame;
			var onUninstalledGame = callbacks.OnUninstalledGame;

			// Assigned before the ack prop is registered with this object as its listener at the
			// end of the method.
			m_OnRescanGameInfoListManageAck = callbacks.OnRescanGameInfoListManageAck;
			
            m_CloudControlConfigProp.Register(ipc, null, in snapshot.CloudControlConfig);
            m_GameInfoListProp.Register(ipc, null, in snapshot.GameInfoList);
            m_GameInfoAddedProp.Register(ipc);
            m_GameInfoDeletedProp.Register(ipc);
            m_GameInfoUpdateProp.Register(ipc);
            // The detector flag always starts at 0 here and is not taken from the snapshot.
            m_EnableDetectorProp.Register(ipc, null, (byte)0);
            m_EnableGameDetectionOverlayProp.Register(ipc, null, in snapshot.IsOverlayEnabled);
            m_ShowGameDetectionOverlayUIProp.Register(ipc);
            m_HideGameDetectionOverlayUIProp.Register(ipc);
            m_AddGameProp.Register(ipc, onAddControlGame);
            m_UninstalledGameProp.Register(ipc, onUninstalledGame);
            m_RescanGameInfoListManageProp.Register(ipc);
            // Passing this routes each ack the client sends to OnExecute below.
            m_RescanGameInfoListManageAckProp.Register(ipc, this);
        }

        /// <summary>
        /// Undoes Register. The event and command props (added, deleted, update, show, hide,
        /// rescan) are unregistered without the ipc argument, and the rest receive it.
        /// </summary>
        public virtual void Unregister(AsyncServiceIPC ipc)
        {
            m_GameInfoListProp.Unregister(ipc);
            m_GameInfoUpdateProp.Unregister();
            m_GameInfoDeletedProp.Unregister();
            m_GameInfoAddedProp.Unregister();
            m_EnableDetectorProp.Unregister(ipc);
            m_EnableGameDetectionOverlayProp.Unregister(ipc);
            m_HideGameDetectionOverlayUIProp.Unregister();
            m_ShowGameDetectionOverlayUIProp.Unregister();
            m_AddGameProp.Unregister(ipc);
            m_UninstalledGameProp.Unregister(ipc);
            m_RescanGameInfoListManageAckProp.Unregister(ipc);
            m_RescanGameInfoListManageProp.Unregister();
            m_CloudControlConfigProp.Unregister(ipc);

            // Cleared so that an ack that arrives after this point falls through the null check in
            // OnExecute.
            m_OnRescanGameInfoListManageAck = null;
        }

        /// <summary>
        /// Publishes a whole new list and replaces the buffer that the single-item methods below
        /// patch.
        /// </summary>
        public virtual void NotifyGameInfoList(in GAME_INFO_LIST value)
        {
            m_GameInfoListProp.Notify(value);
        }

        /// <summary>
        /// The buffered list gets the appended item through UpdateBuffer, and only the single item
        /// is sent through GameInfoAddedProp. The client's OnGameInfoAdded applies the same Append
        /// to its own copy, so both lists match without resending the list.
        /// </summary>
        public virtual void NotifyGameInfoAdded(in GAME_INFO value)
        {
            m_GameInfoListProp.UpdateBuffer(m_GameInfoListProp.Get().Append(value));
            m_GameInfoAddedProp.Set(value);
        }

        public virtual void NotifyGameInfoDeleted(in GAME_INFO value)
        {
            // Entries are removed by Path, so the Path of value alone decides which entry goes.
            // The full value is still sent with the event.
            m_GameInfoListProp.UpdateBuffer(m_GameInfoListProp.Get().Delete(value.Path));
            m_GameInfoDeletedProp.Set(value);
        }

        public virtual void NotifyGameInfoUpdate(in GAME_INFO value)
        {
            // Replaces the matching entry in the buffered list through Update, then sends the
            // changed item. The client mirrors this in OnGameInfoUpdated.
            m_GameInfoListProp.UpdateBuffer(m_GameInfoListProp.Get().Update(value));
            m_GameInfoUpdateProp.Set(value);
        }

        /// <summary>
        /// The flag travels as a byte. Register starts it at 0.
        /// </summary>
        public virtual void NotifyDetectorEnabled(in byte value)
        {
            m_EnableDetectorProp.Notify(value);
        }

        public virtual void NotifyOverlayEnabled(in byte value)
        {
            m_EnableGameDetectionOverlayProp.Notify(value);
        }
        
        /// <summary>
        /// Show carries overlay data through Set, while Hide below is a bare command with no
        /// payload.
        /// </summary>
        public virtual void ExecuteShowGameDetectionOverlayUI(GAME_DETECTION_OVERLAY_INFO value)
        {
            m_ShowGameDetectionOverlayUIProp.Set(value);
        }

        public virtual void ExecuteHideGameDetectionOverlayUI()
        {
            m_HideGameDetectionOverlayUIProp.Execute();
        }

        /// <summary>
        /// The current buffered list is published before the rescan command is executed, so the
        /// list is sent ahead of the command that asks clients to rescan it.
        /// </summary>
        public virtual void ExecuteRescanGameInfoListManage()
        {
            m_GameInfoListProp.Notify(m_GameInfoListProp.Get());
            m_RescanGameInfoListManageProp.Execute();
        }

        public virtual void NotifyCloudControlConfig(in STRING value)
        {
            m_CloudControlConfigProp.Notify(value);
        }

        /// <summary>
        /// Runs when a client calls NotifyRescanGameInfoListManageAck. The null check covers calls
        /// before Register assigns the callback and after Unregister clears it.
        /// </summary>
        void ICommandListened<RescanGameInfoListManageAckProp>.OnExecute()
        {
            if (m_OnRescanGameInfoListManageAck != null)
            {
                m_OnRescanGameInfoListManageAck();
            }
        }
    }

    /// <summary>
    /// Client end of the channel. It owns its own ClientIPC, started on the
    /// QE_GAME_DETECTION_CONTROL channel in Start and stopped in Stop.
    /// </summary>
    public sealed class GameDetectionControlClientIPC
    {
        private readonly ClientIPC m_IPC = new ClientIPC();
        private readonly GameInfoListProp.Client m_GameInfoListProp = new GameInfoListProp.Client();
        private readonly EnableDetectorProp.Client m_EnableDetectorProp = new EnableDetectorProp.Client();
        private readonly EnableGameDetectionOverlayProp.Client m_EnableGameDetectionOverlayProp = new EnableGameDetectionOverlayProp.Client();
        private readonly GameInfoAddedProp.Client m_GameInfoAddedProp = new GameInfoAddedProp.Client();
        private readonly GameInfoDeletedProp.Client m_GameInfoDeletedProp = new GameInfoDeletedProp.Client();
        private readonly GameInfoUpdateProp.Client m_GameInfoUpdateProp = new GameInfoUpdateProp.Client();
        private readonly AddGameInfoProp.Client m_AddGameInfoProp = new AddGameInfoProp.Client();
        private readonly UninstalledGameProp.Client m_UninstalledGameProp = new UninstalledGameProp.Client();
        private readonly RescanGameInfoListManageProp.Client m_RescanGameInfoListManageProp = new RescanGameInfoListManageProp.Client();
        private readonly RescanGameInfoListManageAckProp.Client m_RescanGameInfoListManageAckProp = new RescanGameInfoListManageAckProp.Client();
        private readonly ShowGameDetectionOverlayUIProp.Client m_ShowGameDetectionOverlayUIProp = new ShowGameDetectionOverlayUIProp.Client();
        private readonly HideGameDetectionOverlayUIProp.Client m_HideGameDetectionOverlayUIProp = new HideGameDetectionOverlayUIProp.Client();
        private readonly CloudControlConfigProp.Client m_CloudControlConfigProp = new CloudControlConfigProp.Client();

        /// <summary>
        /// These listeners adapt the caller's callbacks to IPropListened for the subscriptions.
        /// Start creates them and Stop sets them to null.
        /// </summary>
        private PropListener<GameInfoListProp, GAME_INFO_LIST> m_GameInfoListListener;
        private PropListener<EnableDetectorProp, byte> m_EnableDetectorListener;
        private PropListener<EnableGameDetectionOverlayProp, byte> m_EnableOverlayListener;
        private PropListener<CloudControlConfigProp, STRING> m_CloudControlConfigListener;
        /// <summary>
        /// Copies of the caller's event callbacks. The private handlers invoke them with ?. so that
        /// calls after Stop clears them do nothing.
        /// </summary>
        private ExecuteResp<GAME_INFO> m_OnGameInfoAdded;
        private ExecuteResp<GAME_INFO> m_OnGameInfoDeleted;
        private ExecuteResp<GAME_INFO> m_OnGameInfoUpdated;
        private ExecuteResp m_OnRescanGameInfoListManage;

        /// <summary>
        /// Eight callbacks are checked here. OnShowOverlay and OnHideOverlay are not checked and
        /// are bound to their props directly in Start.
        /// </summary>
        private static void VerifyCallbacks(in GameDetectionControlClientCallbacks callbacks)
        {
            QE.Verify(callbacks.OnGameInfoListChanged != null);
            QE.Verify(callbacks.OnEnableDetectorChanged != null);
            QE.Verify(callbacks.OnEnableOverlayChanged != null);
            QE.Verify(callbacks.OnGameInfoAdded != null);
            QE.Verify(callbacks.OnGameInfoDeleted != null);
            QE.Verify(callbacks.OnGameInfoUpdated != null);
            QE.Verify(callbacks.OnCloudControlConfigChanged != null);
            QE.Verify(callbacks.OnRescanGameInfoListManage != null);
        }

        /// <summary>
        /// Order: build listeners, bind and register the six event and command props, start the
        /// IPC, then subscribe config, list, detector flag and overlay flag. Each failure undoes
        /// the bindings, unsubscribes in reverse order whatever was already subscribed, stops the
        /// IPC if it had started, logs and returns false.
        /// </summary>
        public bool Start(QEIPC.Client ipc, in GameDetectionControlClientCallbacks callbacks)
        {
            QE.Verify(ipc != null);

            VerifyCallbacks(in callbacks);

            m_GameInfoListListener = new PropListener<GameInfoListProp, GAME_INFO_LIST>(callbacks.OnGameInfoListChanged);
            m_EnableDetectorListener = new PropListener<EnableDetectorProp, byte>(callbacks.OnEnableDetectorChanged);
            m_EnableOverlayListener = new PropListener<EnableGameDetectionOverlayProp, byte>(callbacks.OnEnableOverlayChanged);
            m_CloudControlConfigListener = new PropListener<CloudControlConfigProp, STRING>(callbacks.OnCloudControlConfigChanged);

            // Invoke method groups convert the callback delegates to the ExecuteResp types stored
            // here.
            m_OnGameInfoAdded = callbacks.OnGameInfoAdded.Invoke;
            m_OnGameInfoDeleted = callbacks.OnGameInfoDeleted.Invoke;
            m_OnGameInfoUpdated = callbacks.OnGameInfoUpdated.Invoke;
            m_OnRescanGameInfoListManage = callbacks.OnRescanGameInfoListManage.Invoke;

            // Bound to the private handlers rather than the callbacks, so the local list buffer is
            // patched before the caller is told.
            m_GameInfoAddedProp.Bind(OnGameInfoAdded);
            m_GameInfoAddedProp.Register(m_IPC);
            m_GameInfoDeletedProp.Bind(OnGameInfoDeleted);
            m_GameInfoDeletedProp.Register(m_IPC);
            m_GameInfoUpdateProp.Bind(OnGameInfoUpdated);
            m_GameInfoUpdateProp.Register(m_IPC);

            m_RescanGameInfoListManageProp.Bind(m_OnRescanGameInfoListManage);
            m_RescanGameInfoListManageProp.Register(m_IPC);

            m_ShowGameDetectionOverlayUIProp.Bind(callbacks.OnShowOverlay);
            m_ShowGameDetectionOverlayUIProp.Register(m_IPC);

            m_HideGameDetectionOverlayUIProp.Bind(callbacks.OnHideOverlay);
            m_HideGameDetectionOverlayUIProp.Register(m_IPC);

            // Start
            if (!m_IPC.Start(ipc, "QE_GAME_DETECTION_CONTROL"))
            {
                // The IPC failed to start and nothing is subscribed yet, so only the bindings are
                // undone and there is no Stop call.
                m_HideGameDetectionOverlayUIProp.Unregister(m_IPC);
                m_HideGameDetectionOverlayUIProp.Unbind();
                m_ShowGameDetectionOverlayUIProp.Unregister(m_IPC);
                m_ShowGameDetectionOverlayUIProp.Unbind();
                m_RescanGameInfoListManageProp.Unregister(m_IPC);
                m_RescanGameInfoListManageProp.Unbind();
                m_GameInfoUpdateProp.Unregister(m_IPC);
                m_GameInfoUpdateProp.Unbind();
                m_GameInfoDeletedProp.Unregister(m_IPC);
                m_GameInfoDeletedProp.Unbind();
                m_GameInfoAddedProp.Unregister(m_IPC);
                m_GameInfoAddedProp.Unbind();

                Log.Error("[GameDetection] start client ipc failed. QE_GAME_DETECTION_CONTROL");
                return false;
            }

            // The first subscription. If it fails, only the bindings need undoing, plus a Stop
            // because the IPC is now running.
            if (!m_CloudControlConfigProp.Subscribe(m_IPC, m_CloudControlConfigListener))
            {
                m_HideGameDetectionOverlayUIProp.Unregister(m_IPC);
                m_HideGameDetectionOverlayUIProp.Unbind();
                m_ShowGameDetectionOverlayUIProp.Unregister(m_IPC);
                m_ShowGameDetectionOverlayUIProp.Unbind();
                m_RescanGameInfoListManageProp.Unregister(m_IPC);
                m_RescanGameInfoListManageProp.Unbind();
                m_GameInfoUpdateProp.Unregister(m_IPC);
                m_GameInfoUpdateProp.Unbind();
                m_GameInfoDeletedProp.Unregister(m_IPC);
                m_GameInfoDeletedProp.Unbind();
                m_GameInfoAddedProp.Unregister(m_IPC);
                m_GameInfoAddedProp.Unbind();

                m_IPC.Stop();

                Log.Error($"[GameDetection] subscribe CloudControlConfigProp failed.");
                return false;
            }

            // Subscribe
            if (!m_GameInfoListProp.Subscribe(m_IPC, m_GameInfoListListener))
            {
                // Same unwinding as the failure above, plus unsubscribing the cloud config that
                // has already succeeded.
                m_HideGameDetectionOverlayUIProp.Unregister(m_IPC);
                m_HideGameDetectionOverlayUIProp.Unbind();
                m_ShowGameDetectionOverlayUIProp.Unregister(m_IPC);
                m_ShowGameDetectionOverlayUIProp.Unbind();
                m_RescanGameInfoListManageProp.Unregister(m_IPC);
                m_RescanGameInfoListManageProp.Unbind();
                m_GameInfoUpdateProp.Unregister(m_IPC);
                m_GameInfoUpdateProp.Unbind();
                m_GameInfoDeletedProp.Unregister(m_IPC);
                m_GameInfoDeletedProp.Unbind();
                m_GameInfoAddedProp.Unregister(m_IPC);
                m_GameInfoAddedProp.Unbind();
                m_CloudControlConfigProp.Unsubscribe(m_IPC);

                m_IPC.Stop();

                Log.Error($"[GameDetection] subscribe GameInfoListProp failed.");
                return false;
            }

            // Each later failure adds one more Unsubscribe for the subscription just before it,
            // listed newest first.
            if (!m_EnableDetectorProp.Subscribe(m_IPC, m_EnableDetectorListener))
            {
                m_HideGameDetectionOverlayUIProp.Unregister(m_IPC);
                m_HideGameDetectionOverlayUIProp.Unbind();
                m_ShowGameDetectionOverlayUIProp.Unregister(m_IPC);
                m_ShowGameDetectionOverlayUIProp.Unbind();
                m_RescanGameInfoListManageProp.Unregister(m_IPC);
                m_RescanGameInfoListManageProp.Unbind();
                m_GameInfoUpdateProp.Unregister(m_IPC);
                m_GameInfoUpdateProp.Unbind();
                m_GameInfoDeletedProp.Unregister(m_IPC);
                m_GameInfoDeletedProp.Unbind();
                m_GameInfoAddedProp.Unregister(m_IPC);
                m_GameInfoAddedProp.Unbind();
                m_GameInfoListProp.Unsubscribe(m_IPC);
                m_CloudControlConfigProp.Unsubscribe(m_IPC);

                m_IPC.Stop();

                Log.Error($"[GameDetection] subscribe EnableDetectorProp failed.");
                return false;
            }

            if (!m_EnableGameDetectionOverlayProp.Subscribe(m_IPC, m_EnableOverlayListener))
            {
                m_HideGameDetectionOverlayUIProp.Unregister(m_IPC);
                m_HideGameDetectionOverlayUIProp.Unbind();
                m_ShowGameDetectionOverlayUIProp.Unregister(m_IPC);
                m_ShowGameDetectionOverlayUIProp.Unbind();
                m_RescanGameInfoListManageProp.Unregister(m_IPC);
                m_RescanGameInfoListManageProp.Unbind();
                m_GameInfoUpdateProp.Unregister(m_IPC);
                m_GameInfoUpdateProp.Unbind();
                m_GameInfoDeletedProp.Unregister(m_IPC);
                m_GameInfoDeletedProp.Unbind();
                m_GameInfoAddedProp.Unregister(m_IPC);
                m_GameInfoAddedProp.Unbind();
                m_EnableDetectorProp.Unsubscribe(m_IPC);
                m_GameInfoListProp.Unsubscribe(m_IPC);
                m_CloudControlConfigProp.Unsubscribe(m_IPC);

                m_IPC.Stop();

                Log.Error($"[GameDetection] subscribe EnableGameDetectionOverlayProp failed.");
                return false;
            }

            // Reached only when the IPC started and all four subscriptions succeeded.
            return true;
        }

        /// <summary>
        /// Does nothing when the IPC is not started. The service passes the value to its
        /// OnAddControlGame callback.
        /// </summary>
        public void NotifyAddGameInfo(in GAME_INFO value)
        {
            if (!m_IPC.IsStarted())
            {
                return;
            }

            m_AddGameInfoProp.Set(m_IPC, in value);
        }

        /// <summary>
        /// Returns the locally buffered list. There is no started check, so before Start it returns
        /// whatever the prop currently holds.
        /// </summary>
        public GAME_INFO_LIST GetGameInfoList()
        {
            return m_GameInfoListProp.Get();
        }

        /// <summary>
        /// The started check runs first, so a blank path is not verified while stopped. When
        /// started, the path is wrapped in STRING and reaches the service's OnUninstalledGame
        /// callback.
        /// </summary>
        public void NotifyUninstalledGame(string gamePath)
        {
            if (!m_IPC.IsStarted())
            {
                return;
            }

            QE.Verify(!string.IsNullOrWhiteSpace(gamePath));

            m_UninstalledGameProp.Set(m_IPC, new STRING(gamePath));
        }

        /// <summary>
        /// Sends the command that reaches the service's OnExecute, and through it the
        /// OnRescanGameInfoListManageAck callback given to Register.
        /// </summary>
        public void NotifyRescanGameInfoListManageAck()
        {
            if (!m_IPC.IsStarted())
            {
                return;
            }

            m_RescanGameInfoListManageAckProp.Execute(m_IPC);
        }

        /// <summary>
        /// Does nothing unless started. It undoes Start in reverse: first the four subscriptions,
        /// then the six bindings, then the stored delegates and listeners. The IPC itself is
        /// stopped last.
        /// </summary>
        public void Stop()
        {
            if (!m_IPC.IsStarted())
            {
                return;
            }

            m_EnableGameDetectionOverlayProp.Unsubscribe(m_IPC);
            m_EnableDetectorProp.Unsubscribe(m_IPC);
            m_GameInfoListProp.Unsubscribe(m_IPC);
            m_CloudControlConfigProp.Unsubscribe(m_IPC);

            m_HideGameDetectionOverlayUIProp.Unregister(m_IPC);
            m_HideGameDetectionOverlayUIProp.Unbind();
            m_ShowGameDetectionOverlayUIProp.Unregister(m_IPC);
            m_ShowGameDetectionOverlayUIProp.Unbind();
            m_RescanGameInfoListManageProp.Unregister(m_IPC);
            m_RescanGameInfoListManageProp.Unbind();
            m_GameInfoUpdateProp.Unregister(m_IPC);
            m_GameInfoUpdateProp.Unbind();
            m_GameInfoDeletedProp.Unregister(m_IPC);
            m_GameInfoDeletedProp.Unbind();
            m_GameInfoAddedProp.Unregister(m_IPC);
            m_GameInfoAddedProp.Unbind();

            // After these become null, the private handlers still patch the buffer if called but
            // no longer reach the caller.
            m_OnRescanGameInfoListManage = null;
            m_OnGameInfoUpdated = null;
            m_OnGameInfoDeleted = null;
            m_OnGameInfoAdded = null;

            m_CloudControlConfigListener = null;
            m_EnableOverlayListener = null;
            m_EnableDetectorListener = null;
            m_GameInfoListListener = null;

            m_IPC.Stop();
        }

        /// <summary>
        /// Mirrors the service's NotifyGameInfoAdded: append to the local buffer, then notify the
        /// caller.
        /// </summary>
        private void OnGameInfoAdded(in GAME_INFO value)
        {
            m_GameInfoListProp.UpdateBuffer(m_GameInfoListProp.Get().Append(value));
            m_OnGameInfoAdded?.Invoke(value);
        }

        /// <summary>
        /// Mirrors NotifyGameInfoUpdate on the service, replacing the matching entry before the
        /// caller sees the change.
        /// </summary>
        private void OnGameInfoUpdated(in GAME_INFO value)
        {
            m_GameInfoListProp.UpdateBuffer(m_GameInfoListProp.Get().Update(value));
            m_OnGameInfoUpdated?.Invoke(value);
        }

        /// <summary>
        /// Removes by Path, the same key the service uses in NotifyGameInfoDeleted.
        /// </summary>
        private void OnGameInfoDeleted(in GAME_INFO value)
        {
            m_GameInfoListProp.UpdateBuffer(m_GameInfoListProp.Get().Delete(value.Path));
            m_OnGameInfoDeleted?.Invoke(value);
        }

        /// <summary>
        /// Adapts one SetResp callback to IPropListened. TProp only selects which interface the
        /// listener satisfies and is not used in the body.
        /// </summary>
        private sealed class PropListener<TProp, TValue> : IPropListened<TProp, TValue>
        {
            private readonly SetResp<TValue> m_OnChanged;

            public PropListener(SetResp<TValue> onChanged)
            {
                m_OnChanged = onChanged;
            }

            void IPropListened<TProp, TValue>.OnChanged(in TValue value)
            {
                // Invoked without a null check, since Start only creates listeners after
                // VerifyCallbacks.
                m_OnChanged.Invoke(value);
            }
        }
    }
}
