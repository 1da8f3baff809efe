/*
 * Contracts for game detection IPC between an app side and a control side, each reached through
 * its own path name. Each side has a client callback struct that receives state changes and
 * responses, and a service callback struct that receives incoming commands. The app side and
 * control side each also have a snapshot struct holding current values of that state. Every
 * callback member is a delegate field, so a default instance has all of them null until assigned.
 * Rescan callbacks come in request and Ack pairs split across the client and service structs.
 */
using System;


namespace QECommon.Feature
{
    public static class GameDetectionIPCPath
    {
        public const String APP_PATH = "QE_GAME_DETECTION_APP";
        public const String CONTROL_PATH = "QE_GAME_DETECTION_CONTROL";
    }

    public struct GameDetectionAppClientCallbacks
    {
        public SetResp<Byte> OnIsEnabledChanged;
        public SetResp<Byte> OnIsOverlayVisibleChanged;
        public SetResp<Byte> OnGameListViewTypeChanged;
        public SetResp<GAME_INFO_LIST> OnGameInfoListChanged;
        public SetResp<GAME_INFO> OnGameInfoAdded;
        public SetResp<GAME_INFO> OnGameInfoDeleted;
        public SetResp<GAME_INFO> OnGameInfoUpdated;
        public SetResp<STRING> OnCloudAppConfigChanged;
        public Action OnRescanGameInfoListControlAck;
        public SetResp<ADD_GAME_RESP> OnAddGameResponse;
        public SetResp<STRING_LIST> OnRemoveGameResponse;
    }

    /// <summary>
    /// Holds one value for each of the app client's IsEnabled, IsOverlayVisible, GameListViewType,
    /// GameInfoList and CloudAppConfig change callbacks, with matching types.
    /// </summary>
    public struct GameDetectionAppStateSnapshot
    {
        public Byte IsEnabled;
        public Byte IsOverlayVisible;
        public Byte GameListViewType;
        public GAME_INFO_LIST GameInfoList;
        public STRING CloudAppConfig;
    }

    public struct GameDetectionAppServiceCallbacks
    {
        public SetResp<Byte> OnIsEnabledChanged;
        public SetResp<Byte> OnIsOverlayVisibleChanged;
        public SetResp<Byte> OnGameListViewTypeChanged;
        public CommandListened<GAME_INFO> OnAddAppGame;
        public CommandListened<STRING_LIST> OnRemoveGame;
        public CommandListened<GAME_ENABLE_PROFILE_INFO> OnEnableGameProfile;
        public CommandListened<UPDATE_GAME_LINKED_PROFILE_LIST> OnUpdateGameLinkedProfile;
        public Action OnRescanGameInfoListControl;
    }

    public struct GameDetectionControlClientCallbacks
    {
        public SetResp<GAME_INFO_LIST> OnGameInfoListChanged;
        public SetResp<Byte> OnEnableDetectorChanged;
        public SetResp<Byte> OnEnableOverlayChanged;
        public SetResp<GAME_INFO> OnGameInfoAdded;
        public SetResp<GAME_INFO> OnGameInfoDeleted;
        public SetResp<GAME_INFO> OnGameInfoUpdated;
        public SetResp<STRING> OnCloudControlConfigChanged;
        public Action OnRescanGameInfoListManage;
        /// <summary>
        /// Show and hide use ExecuteResp rather than the SetResp used for state changes; show
        /// carries GAME_DETECTION_OVERLAY_INFO, while hide uses the non-generic form.
        /// </summary>
        public ExecuteResp<GAME_DETECTION_OVERLAY_INFO> OnShowOverlay;
        public ExecuteResp OnHideOverlay;
    }

    public struct GameDetectionControlStateSnapshot
    {
        public GAME_INFO_LIST GameInfoList;
        public Byte IsOverlayEnabled;
        public STRING CloudControlConfig;
    }

    /// <summary>
    /// Command handlers on the control service: a game to add, an uninstalled game given as a
    /// STRING, and the Ack of a rescan.
    /// </summary>
    public struct GameDetectionControlServiceCallbacks
    {
        public CommandListened<GAME_INFO> OnAddControlGame;
        public CommandListened<STRING> OnUninstalledGame;
        public Action OnRescanGameInfoListManageAck;
    }
}
