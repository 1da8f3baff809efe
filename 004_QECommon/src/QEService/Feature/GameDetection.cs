/*
 * Groups the delegates and values that game detection exchanges: a response callback per setting
 * and game-list change, a detector on/off callback, overlay show and hide handlers, and a
 * point-in-time settings snapshot. An interface abstracts fetching cloud configuration as text, so
 * the fetch can be replaced or cancelled.
 */
using QECommon;
using QEService.Platform.Windows;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using System.Text.Json;
using System;

namespace QEService.Feature
{
    internal struct GameDetectionConfigureCallbacks
    {
        public QECommon.SetResp<byte> OnIsEnabledChanged;
        public QECommon.SetResp<byte> OnIsOverlayVisibleChanged;
        public QECommon.SetResp<byte> OnGameListViewTypeChanged;
        public QECommon.SetResp<QECommon.GAME_INFO_LIST> OnGameInfoListChanged;
        public QECommon.SetResp<QECommon.GAME_INFO> OnGameInfoAdded;
        public QECommon.SetResp<QECommon.GAME_INFO_LIST> OnGameInfoDeleted;
        public QECommon.SetResp<QECommon.GAME_INFO_LIST> OnGameInfoUpdated;
        public QECommon.SetResp<QECommon.ADD_GAME_RESP> OnAddGameResp;
        public QECommon.SetResp<QECommon.STRING_LIST> OnRemoveGameResp;
    }

    /// <summary>
    /// Flags are stored as bytes, matching the byte-typed callbacks above, rather than as bool.
    /// </summary>
    internal struct GameDetectionSnapshot
    {
        public byte IsEnabled;
        public byte IsOverlayVisible;
        public byte GameListViewType;
        public QECommon.GAME_INFO_LIST GameInfoList;
    }

    internal struct GameDetectionDetectorControllerCallbacks
    {
        public QECommon.SetResp<byte> OnDetectorEnabledChanged;
    }

    internal struct GameDetectionOverlayCallbacks
    {
        public QECommon.CommandListened<QECommon.GAME_DETECTION_OVERLAY_INFO> OnShowOverlayUI;
        public Action OnHideOverlayUI;
        public QECommon.MessageOwner MessageOwner;
    }

    /// <summary>
    /// Both handlers are nullable, so callers must check for null before invoking them.
    /// </summary>
    internal struct GameDetectionOverlayUIControllerCallbacks
    {
        public Action<QECommon.GAME_DETECTION_OVERLAY_INFO>? OnShowOverlayUI;
        public Action? OnHideOverlayUI;
    }

    /// <summary>
    /// Resolves to the fetched body as a string; the token lets the caller abandon the request.
    /// </summary>
    internal interface IGameDetectionCloudConfigFetcher
    {
        Task<string> FetchAsync(string url, CancellationToken token);
    }
}
