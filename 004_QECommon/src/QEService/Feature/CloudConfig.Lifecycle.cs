/*
 * Public lifecycle for the controller: callers bind the worker post action and callbacks, call
 * LoadPersisted to restore the last envelope from the profile, then Start and Stop periodic
 * fetching. Shutdown stops fetching and then the profile. LoadPersisted and Shutdown share
 * m_bProfileStarted, and Start and Stop share m_bFetchActive, so repeated calls do nothing.
 */
using System;
using System.Timers;
using QECommon;

namespace QEService.Feature;

internal partial class GameDetectionCloudConfigController {
    /// <summary>绑定 worker post 端点。</summary>
    public void BindPostToWorker(Action<Action> postToWorker) {
        m_PostToWorker = postToWorker;
    }

    /// <summary>注册下游订阅。</summary>
    public void Register(in GameDetectionCloudConfigCallbacks callbacks) {
        m_Callbacks = callbacks;
    }

    /// <summary>注销端点——清空字段。当前控制器没有 attach 状态机，注销端点只是断开投递。</summary>
    public void Unregister() {
        m_Callbacks = default;
    }

    /// <summary>
    /// 启动 Profile 并加载落盘的 envelope 缓存。
    /// 缓存会被应用到当前 payload，但不通知订阅者。
    /// </summary>
    public bool LoadPersisted() {
        if (m_bProfileStarted) {
            return true;
        }
        m_RawProf.Register(m_Profile, in string.Empty, null, false, null);
        var profilePath = m_ProfilePathProvider();
        if (!m_Profile.Start(profilePath, false)) {
            // Undoing the registration on failure lets a later LoadPersisted call register again.
            m_RawProf.Unregister();
            QEDebug.Log.Error("[GameDetection] CloudConfig profile start failed. path=" + profilePath);
            return false;
        }
        m_bProfileStarted = true;

        var seed = m_RawProf.Get();
        if (!string.IsNullOrEmpty(seed)) {
            // The seed passes presetsAlreadyPersisted, so the presets body is read from the cache
            // file and never rewritten; if that file no longer matches its hash, the seed is
            // rejected and the payloads keep their previous values.
            TryApplyEnvelope(seed, presetsResponse: null, presetsAlreadyPersisted: true, notify: false, out _);
        }
        return true;
    }

    /// <summary>服务关闭。停 fetch + timer，停止 Profile 并反注册 Raw 本体。</summary>
    public void Shutdown() {
        Stop();
        if (m_bProfileStarted) {
            m_Profile.Stop();
            m_RawProf.Unregister();
            m_bProfileStarted = false;
        }
    }

    /// <summary>启动首次 fetch。</summary>
    public void Start() {
        if (m_bFetchActive) {
            return;
        }
        m_bFetchActive = true;
        QEDebug.Log.Info("[GameDetection] CloudConfig started.");
        FireFetchAsync();
    }

    /// <summary>停 fetch + timer。</summary>
    public void Stop() {
        if (!m_bFetchActive) {
            return;
        }
        m_bFetchActive = false;

        // The fields are cleared before cancelling, so an OnFetchCompleted or OnTimerFired that
        // was posted earlier finds m_bFetchActive false or a different reference and schedules no
        // further fetch.
        var pRequestCts = m_pRequestCts;
        var pRefreshTimer = m_pRefreshTimer;
        m_pRequestCts = null;
        m_pRefreshTimer = null;
        QEDebug.Log.Info("[GameDetection] CloudConfig stopped.");

        try {
            pRequestCts?.Cancel();
        }
        catch {
            // CTS 已经 Dispose 走这个 race；不 actionable
        }
        pRequestCts?.Dispose();

        pRefreshTimer?.Stop();
        pRefreshTimer?.Dispose();
    }
}
