/*
 * Client and service halves of the game-detection channel. The client joins
 * "QE_GAME_DETECTION_APP" and subscribes to five state props. It also binds six one-way props, and
 * passes each change on to a callback given to Start. Its setters and Execute methods reach the
 * service only while the channel is started. The service registers the matching props, seeds state
 * from a snapshot, pushes later state through its Notify methods and receives the rescan command
 * through its own ICommandListened implementation. On add, update and delete events, both sides
 * patch their cached game list with GameDetectionListUtils. Start or Register must come first, and
 * Stop or Unregister undo them in reverse.
 */
using System;
using QEIPC;

namespace QECommon.Feature
{
    //  Client IPC
    public class GameDetectionAppClientIPC
    {
        /// <summary>
        /// The client channel; its IsStarted state gates every public method and Stop, so calls
        /// before Start succeeds or after Stop do nothing.
        /// </summary>
        private readonly ClientIPC m_IPC = new ClientIPC();
        // readwrite props
        private readonly IsEnableGameDetectionProp.Client m_IsEnabledProp = new IsEnableGameDetectionProp.Client();
        private readonly IsVisibleGameDetectionOverlayProp.Client m_IsOverlayVisibleProp = new IsVisibleGameDetectionOverlayProp.Client();
        private readonly GameListViewTypeProp.Client m_GameListViewTypeProp = new GameListViewTypeProp.Client();
        private readonly GameInfoListProp.Client m_GameInfoListProp = new GameInfoListProp.Client();
        private readonly GameInfoAddedProp.Client m_GameInfoAddedProp = new GameInfoAddedProp.Client();
        private readonly GameInfoDeletedProp.Client m_GameInfoDeletedProp = new GameInfoDeletedProp.Client();
        private readonly GameInfoUpdateProp.Client m_GameInfoUpdateProp = new GameInfoUpdateProp.Client();
        private readonly CloudAppConfigProp.Client m_CloudAppConfigProp = new CloudAppConfigProp.Client();
        private readonly AddGameInfoProp.Client m_AddGameInfoProp = new AddGameInfoProp.Client();
        private readonly AppAddGameResponseProp.Client m_AppAddGameResponseProp = new AppAddGameResponseProp.Client();
        private readonly RemoveGameProp.Client m_RemoveGameProp = new RemoveGameProp.Client();
        private readonly RemoveGameAckProp.Client m_AppRemoveGameAckProp = new RemoveGameAckProp.Client();
        private readonly UpdateGameLinkedProfileProp.Client m_UpdateGameLinkedProfileProp = new UpdateGameLinkedProfileProp.Client();
        private readonly EnableGameProfileProp.Client m_EnableGameProfileProp = new EnableGameProfileProp.Client();
        private readonly RescanGameInfoListControlProp.Client m_RescanGameInfoListControlProp = new RescanGameInfoListControlProp.Client();
        private readonly RescanGameInfoListControlAckProp.Client m_RescanGameInfoListControlAckProp = new RescanGameInfoListControlAckProp.Client();
        // readwrite propListeners
        private PropListener<IsEnableGameDetectionProp, byte> m_IsEnabledListener;
        private PropListener<IsVisibleGameDetectionOverlayProp, byte> m_IsOverlayVisibleListener;
        private PropListener<GameListViewTypeProp, byte> m_GameListViewTypeListener;
        private PropListener<GameInfoListProp, GAME_INFO_LIST> m_GameInfoListListener;
        private PropListener<CloudAppConfigProp, STRING> m_CloudAppConfigListener;
        // writeonly propexecuters
        private ExecuteResp<GAME_INFO> m_OnGameInfoAdded;
        /// <summary>
        /// The added, deleted and updated wrappers hold the caller's callbacks and are invoked from
        /// the local handlers below, after the cached list has been patched.
        /// </summary>
        private ExecuteResp<GAME_INFO> m_OnGameInfoDeleted;
        private ExecuteResp<GAME_INFO> m_OnGameInfoUpdated;
        /// <summary>
        /// These three are bound straight to their props in Start, so rescan, add and remove
        /// acknowledgements reach the caller with no local processing.
        /// </summary>
        private ExecuteResp m_OnRescanGameInfoListControlAck;
        private ExecuteResp<ADD_GAME_RESP> m_OnAddGameResponseAck;
        private ExecuteResp<STRING_LIST> m_OnRemoveGameResponseAck;

        //  Lifecycle
        private static void VerifyCallbacks(in GameDetectionAppClientCallbacks callbacks)
        {
            // Every callback that Start wraps is checked here. PropListener calls its delegate
            // with no null check of its own.
            QEDebug.QE.Verify(callbacks.OnIsEnabledChanged != null, "callbacks.OnIsEnabledChanged != null");
            QEDebug.QE.Verify(callbacks.OnIsOverlayVisibleChanged != null, "callbacks.OnIsOverlayVisibleChanged != null");
            QEDebug.QE.Verify(callbacks.OnGameListViewTypeChanged != null, "callbacks.OnGameListViewTypeChanged != null");
            QEDebug.QE.Verify(callbacks.OnGameInfoListChanged != null, "callbacks.OnGameInfoListChanged != null");
            QEDebug.QE.Verify(callbacks.OnGameInfoAdded != null, "callbacks.OnGameInfoAdded != null");
            QEDebug.QE.Verify(callbacks.OnGameInfoDeleted != null, "callbacks.OnGameInfoDeleted != null");
            QEDebug.QE.Verify(callbacks.OnGameInfoUpdated != null, "callbacks.OnGameInfoUpdated != null");
            QEDebug.QE.Verify(callbacks.OnCloudAppConfigChanged != null, "callbacks.OnCloudAppConfigChanged != null");
            QEDebug.QE.Verify(callbacks.OnRescanGameInfoListControlAck != null, "callbacks.OnRescanGameInfoListControlAck != null");
            QEDebug.QE.Verify(callbacks.OnAddGameResponse != null, "callbacks.OnAddGameResponse != null");
            QEDebug.QE.Verify(callbacks.OnRemoveGameResponse != null, "callbacks.OnRemoveGameResponse != null");
        }

        /// <summary>
        /// Returns false if the channel cannot start or any state subscription fails. On a
        /// subscription failure it unsubscribes those already made, in reverse order, and stops the
        /// channel, leaving nothing subscribed.
        /// </summary>
        public virtual bool Start(QEIPC.Client ipc, in GameDetectionAppClientCallbacks callbacks)
        {
            QEDebug.QE.Verify(ipc != null, "ipc != null");
            VerifyCallbacks(in callbacks);

            if (!m_IPC.Start(ipc, "QE_GAME_DETECTION_APP"))
            {
                QEDebug.Log.Error("[GameDetection] start client ipc failed. QE_GAME_DETECTION_APP");
                return false;
            }

            // Listeners and response wrappers are built before any subscription because Subscribe
            // and Bind take them as arguments.
            m_IsEnabledListener = new PropListener<IsEnableGameDetectionProp, byte>(callbacks.OnIsEnabledChanged);
            m_IsOverlayVisibleListener = new PropListener<IsVisibleGameDetectionOverlayProp, byte>(callbacks.OnIsOverlayVisibleChanged);
            m_GameListViewTypeListener = new PropListener<GameListViewTypeProp, byte>(callbacks.OnGameListViewTypeChanged);
            m_GameInfoListListener = new PropListener<GameInfoListProp, GAME_INFO_LIST>(callbacks.OnGameInfoListChanged);
            m_CloudAppConfigListener = new PropListener<CloudAppConfigProp, STRING>(callbacks.OnCloudAppConfigChanged);

            m_OnGameInfoAdded = new ExecuteResp<GAME_INFO>(callbacks.OnGameInfoAdded);
            m_OnGameInfoDeleted = new ExecuteResp<GAME_INFO>(callbacks.OnGameInfoDeleted);
            m_OnGameInfoUpdated = new ExecuteResp<GAME_INFO>(callbacks.OnGameInfoUpdated);
            m_OnRescanGameInfoListControlAck = new ExecuteResp(callbacks.OnRescanGameInfoListControlAck);
            m_OnAddGameResponseAck = new ExecuteResp<ADD_GAME_RESP>(callbacks.OnAddGameResponse);
            m_OnRemoveGameResponseAck = new ExecuteResp<STRING_LIST>(callbacks.OnRemoveGameResponse);

            // Subscriptions run in a fixed order: cloud config, enabled, overlay, view type, game
            // list. Each failure branch undoes exactly the ones before it, so a new state prop
            // needs its Unsubscribe in every later branch and in Stop.
            if (!m_CloudAppConfigProp.Subscribe(m_IPC, m_CloudAppConfigListener))
            {
                m_IPC.Stop();
                QEDebug.Log.Error("[GameDetection] subscribe CloudAppConfigProp failed.");
                return false;
            }

            if (!m_IsEnabledProp.Subscribe(m_IPC, m_IsEnabledListener))
            {
                m_CloudAppConfigProp.Unsubscribe(m_IPC);
                m_IPC.Stop();
                QEDebug.Log.Error("[GameDetection] subscribe IsEnableGameDetectionProp failed.");
                return false;
            }

            if (!m_IsOverlayVisibleProp.Subscribe(m_IPC, m_IsOverlayVisibleListener))
            {
                m_IsEnabledProp.Unsubscribe(m_IPC);
                m_CloudAppConfigProp.Unsubscribe(m_IPC);
                m_IPC.Stop();
                QEDebug.Log.Error("[GameDetection] subscribe IsVisibleGameDetectionOverlayProp failed.");
                return false;
            }

            if (!m_GameListViewTypeProp.Subscribe(m_IPC, m_GameListViewTypeListener))
            {
                m_IsOverlayVisibleProp.Unsubscribe(m_IPC);
                m_IsEnabledProp.Unsubscribe(m_IPC);
                m_CloudAppConfigProp.Unsubscribe(m_IPC);
                m_IPC.Stop();
                QEDebug.Log.Error("[GameDetection] subscribe GameListViewTypeProp failed.");
                return false;
            }

            if (!m_GameInfoListProp.Subscribe(m_IPC, m_GameInfoListListener))
            {
                m_GameListViewTypeProp.Unsubscribe(m_IPC);
                m_IsOverlayVisibleProp.Unsubscribe(m_IPC);
                m_IsEnabledProp.Unsubscribe(m_IPC);
                m_CloudAppConfigProp.Unsubscribe(m_IPC);
                m_IPC.Stop();
                QEDebug.Log.Error("[GameDetection] subscribe GameInfoListProp failed.");
                return false;
            }

            // The added, deleted and updated props are bound to this class's handlers, not the
            // caller's callbacks, so the cached game list is updated before the caller hears of
            // the change.
            m_GameInfoAddedProp.Bind(new ExecuteResp<GAME_INFO>(OnGameInfoAdded));
            m_GameInfoAddedProp.Register(m_IPC);
            m_GameInfoDeletedProp.Bind(new ExecuteResp<GAME_INFO>(OnGameInfoDeleted));
            m_GameInfoDeletedProp.Register(m_IPC);
            m_GameInfoUpdateProp.Bind(new ExecuteResp<GAME_INFO>(OnGameInfoUpdated));
            m_GameInfoUpdateProp.Register(m_IPC);
            m_RescanGameInfoListControlAckProp.Bind(m_OnRescanGameInfoListControlAck);
            m_RescanGameInfoListControlAckProp.Register(m_IPC);
            m_AppAddGameResponseProp.Bind(m_OnAddGameResponseAck);
            m_AppAddGameResponseProp.Register(m_IPC);
            m_AppRemoveGameAckProp.Bind(m_OnRemoveGameResponseAck);
            m_AppRemoveGameAckProp.Register(m_IPC);

            // Register calls report no status, so success depends only on the channel start and
            // the five subscriptions.
            return true;
        }

        /// <summary>
        /// Sends the rescan command with no payload. The service's answer arrives through
        /// OnRescanGameInfoListControlAck.
        /// </summary>
        public virtual void ExecuteRescanGameInfoListControl()
        {
            if (!m_IPC.IsStarted())
            {
                return;
            }

            m_RescanGameInfoListControlProp.Execute(m_IPC);
        }

        public virtual void SetIsEnabled(bool value)
        {
            if (!m_IPC.IsStarted())
            {
                return;
            }

            // BYTE.Convert turns the bool into the byte the prop carries; the enabled listener
            // reports changes back as that byte.
            m_IsEnabledProp.Set(m_IPC, BYTE.Convert(value));
        }

        public virtual void SetIsOverlayVisible(bool value)
        {
            if (!m_IPC.IsStarted())
            {
                return;
            }

            m_IsOverlayVisibleProp.Set(m_IPC, BYTE.Convert(value));
        }

        public virtual void SetGameListViewType(byte value)
        {
            if (!m_IPC.IsStarted())
            {
                return;
            }

            // The byte is forwarded as given, with no range check on this side.
            m_GameListViewTypeProp.Set(m_IPC, value);
        }

        public virtual void ExecuteAddAppGame(in GAME_INFO value)
        {
            if (!m_IPC.IsStarted())
            {
                return;
            }

            // Hands the game to the service's add prop. The outcome comes back later as an
            // ADD_GAME_RESP through OnAddGameResponse, not as a return value.
            m_AddGameInfoProp.Set(m_IPC, value);
        }

        public virtual void ExecuteUpdateGameLinkedProfile(in UPDATE_GAME_LINKED_PROFILE_LIST value)
        {
            if (!m_IPC.IsStarted())
            {
                return;
            }

            m_UpdateGameLinkedProfileProp.Set(m_IPC, value);
        }

        public virtual void ExecuteRemoveGame(in STRING_LIST value)
        {
            if (!m_IPC.IsStarted())
            {
                return;
            }

            // The service answers through the remove-ack prop with a STRING_LIST delivered to
            // OnRemoveGameResponse.
            m_RemoveGameProp.Set(m_IPC, value);
        }

        public virtual void ExecuteEnabledProfile(in GAME_ENABLE_PROFILE_INFO enabledProfiles)
        {
            if (!m_IPC.IsStarted())
            {
                return;
            }

            m_EnableGameProfileProp.Set(m_IPC, enabledProfiles);
        }

        /// <summary>
        /// Tears down in reverse of Start. One-way props are unregistered and unbound, state props
        /// are unsubscribed, wrappers are dropped and the channel stops last. A second call returns
        /// early because the channel is no longer started.
        /// </summary>
        public virtual void Stop()
        {
            if (!m_IPC.IsStarted())
            {
                return;
            }

            m_AppRemoveGameAckProp.Unregister(m_IPC);
            m_AppRemoveGameAckProp.Unbind();

            m_AppAddGameResponseProp.Unregister(m_IPC);
            m_AppAddGameResponseProp.Unbind();

            m_RescanGameInfoListControlAckProp.Unregister(m_IPC);
            m_RescanGameInfoListControlAckProp.Unbind();

            m_GameInfoDeletedProp.Unregister(m_IPC);
            m_GameInfoDeletedProp.Unbind();

            m_GameInfoAddedProp.Unregister(m_IPC);
            m_GameInfoAddedProp.Unbind();

            m_GameInfoUpdateProp.Unregister(m_IPC);
            m_GameInfoUpdateProp.Unbind();

            m_GameInfoListProp.Unsubscribe(m_IPC);
            m_GameListViewTypeProp.Unsubscribe(m_IPC);
            m_IsOverlayVisibleProp.Unsubscribe(m_IPC);
            m_IsEnabledProp.Unsubscribe(m_IPC);
            m_CloudAppConfigProp.Unsubscribe(m_IPC);

            // Clearing the wrappers releases the caller's callbacks. The local handlers use
            // ?.Invoke, so an event handled after this point reaches no callback.
            m_OnRescanGameInfoListControlAck = null;
            m_OnGameInfoUpdated = null;
            m_OnGameInfoDeleted = null;
            m_OnGameInfoAdded = null;
            m_CloudAppConfigListener = null;
            m_GameInfoListListener = null;
            m_GameListViewTypeListener = null;
            m_IsOverlayVisibleListener = null;
            m_IsEnabledListener = null;

            // Stopped only after every prop has been detached from the channel.
            m_IPC.Stop();
        }

        //  Local Common Process
        private void OnGameInfoAdded(in GAME_INFO value)
        {
            // Appends the new game to the list cached by the game-list prop and writes it back
            // with UpdateBuffer, so later Get calls see it. For example, [A, B] plus C becomes [A,
            // B, C]. The caller is then given only the single item.
            GameInfoListProp.Client gameInfoListClient = m_GameInfoListProp;
            GAME_INFO_LIST currentList = m_GameInfoListProp.Get();
            GAME_INFO_LIST updatedList = GameDetectionListUtils.Append(in currentList, in value);
            gameInfoListClient.UpdateBuffer(updatedList);
            m_OnGameInfoAdded?.Invoke(value);
        }

        private void OnGameInfoUpdated(in GAME_INFO value)
        {
            // Replaces the entry whose normalized path matches. If none matches, the cached list
            // is written back unchanged and the callback still fires.
            GameInfoListProp.Client gameInfoListClient = m_GameInfoListProp;
            GAME_INFO_LIST currentList = m_GameInfoListProp.Get();
            GAME_INFO_LIST updatedList = GameDetectionListUtils.Update(in currentList, in value);
            gameInfoListClient.UpdateBuffer(updatedList);
            m_OnGameInfoUpdated?.Invoke(value);
        }

        private void OnGameInfoDeleted(in GAME_INFO value)
        {
            // Removes by Path alone, dropping every entry with that normalized path. A blank path
            // leaves the list as it was.
            GameInfoListProp.Client gameInfoListClient = m_GameInfoListProp;
            GAME_INFO_LIST currentList = m_GameInfoListProp.Get();
            GAME_INFO_LIST updatedList = GameDetectionListUtils.Delete(in currentList, value.Path);
            gameInfoListClient.UpdateBuffer(updatedList);
            m_OnGameInfoDeleted?.Invoke(value);
        }

        //  Internal Listener
        private sealed class PropListener<TProp, TValue> : IPropListened<TProp, TValue>
        {
            /// <summary>
            /// Adapts a SetResp delegate to the IPropListened interface that Subscribe expects.
            /// TProp only selects which interface instantiation is implemented.
            /// </summary>
            private readonly SetResp<TValue> m_OnChanged;

            public PropListener(SetResp<TValue> onChanged)
            {
                m_OnChanged = onChanged;
            }

            /// <summary>
            /// Explicit implementation, so the callback is reachable only through the interface the
            /// prop calls.
            /// </summary>
            void IPropListened<TProp, TValue>.OnChanged(in TValue value)
            {
                m_OnChanged(value);
            }
        }
    }

    /// <summary>
    /// Service half of the channel. It implements ICommandListened so that the rescan command prop
    /// can call back into this object.
    /// </summary>
    public class GameDetectionAppServiceIPC : ICommandListened<RescanGameInfoListControlProp>
    {
        private readonly IsEnableGameDetectionProp.Service m_IsEnableProp = new IsEnableGameDetectionProp.Service();
        private readonly IsVisibleGameDetectionOverlayProp.Service m_IsOverlayVisibleProp = new IsVisibleGameDetectionOverlayProp.Service();
        private readonly GameListViewTypeProp.Service m_GameListViewTypeProp = new GameListViewTypeProp.Service();
        private readonly GameInfoListProp.Service m_GameInfoListProp = new GameInfoListProp.Service();
        private readonly GameInfoAddedProp.Service m_GameInfoAddedProp = new GameInfoAddedProp.Service();
        private readonly AppAddGameResponseProp.Service m_AppAddGameResponseProp = new AppAddGameResponseProp.Service();
        private readonly GameInfoDeletedProp.Service m_GameInfoDeletedProp = new GameInfoDeletedProp.Service();
        private readonly GameInfoUpdateProp.Service m_GameInfoUpdateProp = new GameInfoUpdateProp.Service();
        private readonly CloudAppConfigProp.Service m_CloudAppConfigProp = new CloudAppConfigProp.Service();
        private readonly RemoveGameProp.Service m_RemoveGameProp = new RemoveGameProp.Service();
        private readonly RemoveGameAckProp.Service m_AppRemoveGameAckProp = new RemoveGameAckProp.Service();
        private readonly EnableGameProfileProp.Service m_EnableGameProfileProp = new EnableGameProfileProp.Service();
        private readonly UpdateGameLinkedProfileProp.Service m_UpdateGameLinkedProfileProp = new UpdateGameLinkedProfileProp.Service();
        private readonly AddGameInfoProp.Service m_AddGameProp = new AddGameInfoProp.Service();
        private readonly RescanGameInfoListControlProp.Service m_RescanGameInfoListControlProp = new RescanGameInfoListControlProp.Service();
        private readonly RescanGameInfoListControlAckProp.Service m_RescanGameInfoListControlAckProp = new RescanGameInfoListControlAckProp.Service();
        /// <summary>
        /// Kept only for the rescan command; every other callback is handed to its prop during
        /// Register.
        /// </summary>
        private GameDetectionAppServiceCallbacks m_Callbacks;

        public virtual void Register(AsyncServiceIPC ipc, in GameDetectionAppStateSnapshot snapshot, in GameDetectionAppServiceCallbacks callbacks)
        {
            // Stored before any prop is registered, so a rescan command arriving during
            // registration already finds the callbacks.
            m_Callbacks = callbacks;

            // State props start from the snapshot. The enabled, overlay and view-type props also
            // get change callbacks for values the client sets; cloud config and the game list are
            // given none.
            m_CloudAppConfigProp.Register(ipc, null, snapshot.CloudAppConfig);
            m_IsEnableProp.Register(ipc, null, callbacks.OnIsEnabledChanged, snapshot.IsEnabled);
            m_IsOverlayVisibleProp.Register(ipc, null, callbacks.OnIsOverlayVisibleChanged, snapshot.IsOverlayVisible);
            m_GameListViewTypeProp.Register(ipc, null, callbacks.OnGameListViewTypeChanged, snapshot.GameListViewType);
            m_GameInfoListProp.Register(ipc, null, snapshot.GameInfoList);
            // Event props are registered without callbacks; this side only sends on them through
            // Set.
            m_GameInfoAddedProp.Register(ipc);
            m_GameInfoDeletedProp.Register(ipc);
            m_GameInfoUpdateProp.Register(ipc);

            // Request props pass each client-sent value to the matching service callback.
            m_RemoveGameProp.Register(ipc, callbacks.OnRemoveGame);
            m_EnableGameProfileProp.Register(ipc, callbacks.OnEnableGameProfile);
            m_UpdateGameLinkedProfileProp.Register(ipc, callbacks.OnUpdateGameLinkedProfile);
            m_AddGameProp.Register(ipc, callbacks.OnAddAppGame);
            m_RescanGameInfoListControlAckProp.Register(ipc);

            // Routes the rescan command to this object's OnExecute.
            m_RescanGameInfoListControlProp.Register(ipc, this);

            m_AppAddGameResponseProp.Register(ipc);
            m_AppRemoveGameAckProp.Register(ipc);
        }

        /// <summary>
        /// Undoes Register group by group in roughly reverse order, ending with the state props.
        /// </summary>
        public virtual void Unregister(AsyncServiceIPC ipc)
        {
            m_AppRemoveGameAckProp.Unregister();
            m_AppAddGameResponseProp.Unregister();

            m_RescanGameInfoListControlProp.Unregister(ipc);
            m_RescanGameInfoListControlAckProp.Unregister();

            m_AddGameProp.Unregister(ipc);
            m_RemoveGameProp.Unregister(ipc);
            m_EnableGameProfileProp.Unregister(ipc);
            m_UpdateGameLinkedProfileProp.Unregister(ipc);

            m_GameInfoDeletedProp.Unregister();
            m_GameInfoAddedProp.Unregister();
            m_GameInfoUpdateProp.Unregister();

            m_GameInfoListProp.Unregister(ipc);
            m_GameListViewTypeProp.Unregister(ipc);
            m_IsOverlayVisibleProp.Unregister(ipc);
            m_IsEnableProp.Unregister(ipc);
            m_CloudAppConfigProp.Unregister(ipc);
        }

        /// <summary>
        /// Pushes every state value from the snapshot, in the order enabled, overlay, view type,
        /// game list and cloud config.
        /// </summary>
        public virtual void NotifySnapshot(in GameDetectionAppStateSnapshot snapshot)
        {
            NotifyIsEnabled(snapshot.IsEnabled);
            NotifyIsOverlayVisible(snapshot.IsOverlayVisible);
            NotifyGameListViewType(snapshot.GameListViewType);
            NotifyGameInfoList(snapshot.GameInfoList);
            NotifyCloudAppConfig(snapshot.CloudAppConfig);
        }

        public virtual void NotifyIsEnabled(in byte value)
        {
            m_IsEnableProp.Notify(value);
        }

        public virtual void NotifyIsOverlayVisible(in byte value)
        {
            m_IsOverlayVisibleProp.Notify(value);
        }

        public virtual void NotifyGameListViewType(in byte value)
        {
            m_GameListViewTypeProp.Notify(value);
        }

        public virtual void NotifyGameInfoList(in GAME_INFO_LIST value)
        {
            m_GameInfoListProp.Notify(value);
        }

        public virtual void NotifyGameInfoAdded(in GAME_INFO value)
        {
            // Patches the service's own list buffer before sending the single item. This mirrors
            // the client's OnGameInfoAdded, so both sides derive the same list from one event.
            GameInfoListProp.Service gameInfoListService = m_GameInfoListProp;
            GAME_INFO_LIST currentList = m_GameInfoListProp.Get();
            GAME_INFO_LIST updatedList = GameDetectionListUtils.Append(in currentList, in value);
            gameInfoListService.UpdateBuffer(updatedList);
            m_GameInfoAddedProp.Set(value);
        }

        public virtual void NotifyAppAddGameResp(in ADD_GAME_RESP value)
        {
            // Delivered to the client's OnAddGameResponse as the answer to an earlier
            // ExecuteAddAppGame.
            m_AppAddGameResponseProp.Set(value);
        }

        public virtual void NotifyAppRemoveGameResp(in STRING_LIST value)
        {
            m_AppRemoveGameAckProp.Set(value);
        }

        public virtual void NotifyGameInfoDeleted(in GAME_INFO value)
        {
            GameInfoListProp.Service gameInfoListService = m_GameInfoListProp;
            GAME_INFO_LIST currentList = m_GameInfoListProp.Get();
            // Removes every cached entry whose normalized path equals value.Path, then sends the
            // deleted item.
            GAME_INFO_LIST updatedList = GameDetectionListUtils.Delete(in currentList, value.Path);
            gameInfoListService.UpdateBuffer(updatedList);
            m_GameInfoDeletedProp.Set(value);
        }

        public virtual void NotifyGameInfoUpdate(in GAME_INFO value)
        {
            GameInfoListProp.Service gameInfoListService = m_GameInfoListProp;
            GAME_INFO_LIST currentList = m_GameInfoListProp.Get();
            // If no cached entry matches the path, the buffer is rewritten unchanged and the
            // update event is still sent.
            GAME_INFO_LIST updatedList = GameDetectionListUtils.Update(in currentList, in value);
            gameInfoListService.UpdateBuffer(updatedList);
            m_GameInfoUpdateProp.Set(value);
        }

        public virtual void NotifyCloudAppConfig(in STRING value)
        {
            m_CloudAppConfigProp.Notify(value);
        }

        public virtual void ExecuteRescanGameInfoListControlAck()
        {
            // Answers the client's rescan command; it reaches the client's
            // OnRescanGameInfoListControlAck.
            m_RescanGameInfoListControlAckProp.Execute();
        }

        void ICommandListened<RescanGameInfoListControlProp>.OnExecute()
        {
            // Uses ?.Invoke, so with no rescan callback the command is ignored, whereas the client
            // side requires all of its callbacks.
            m_Callbacks.OnRescanGameInfoListControl?.Invoke();
        }
    }
}
