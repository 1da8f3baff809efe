using System;
using System.Threading;
using System.Threading.Tasks;
using QECommon;
using Timer = System.Timers.Timer;

namespace QEService.Feature {
    // ----------------------------------------------------------------------
    //  CloudConfig 控制器类定义与构造函数。
    //
    //  这个 partial 放「常量 + 字段 + ctor + fetch 调度」：
    //    - 字段：下游订阅者、Profile 持久化、当前 payload 缓存、fetch/timer 状态。
    //    - ctor：依赖注入默认实现；HTTP 超时与重试间隔可由参数覆盖，否则取下面的默认常量。
    // ----------------------------------------------------------------------
    internal partial class GameDetectionCloudConfigController {

        private const int SUPPORTED_SCHEMA_VERSION = 1;
        private const int HTTP_TIMEOUT_MS = 15000;
        private const int NETWORK_RETRY_INTERVAL_MS = 900000;
        private const int INCOMPATIBLE_RETRY_INTERVAL_MS = 900000;
        private const int DEFAULT_REFRESH_INTERVAL_SEC = 86400;
        private static readonly string CLOUD_CONFIG_URL = QEACCOUNT.CloudServer.Url("https://appstorage.cloud.example/quantum_platform/config/game_detection.json");

        // Profile 文件与 presets 落盘文件的路径来源。
        private readonly Func<string> m_ProfilePathProvider;
        private readonly Func<string> m_PresetsFilePathProvider;

        // 下游注入的 callback 集合。Cloud Config 数据写出 app 侧或控制侧通过这几条端点投递。
        private GameDetectionCloudConfigCallbacks m_Callbacks;

        // Profile + RawProf 模组的持久化。Profile 由本控制器独占启停；
        // RawProf 是数据本体（原始 envelope JSON）。
        private readonly DeviceProfile m_Profile = new DeviceProfile();
        private readonly GameDetectionCloudConfigProf m_RawProf = new GameDetectionCloudConfigProf();

        // Profile 已启动标志（含「无文件时沿用默认 Get() 值」场景）。
        private bool m_bProfileStarted;

        // 当前 config cache 的指纹 + 给 app / 控制二个下游 raw JSON payload。
        // m_LastConfigVersion 由 envelope 的 config_version 字段写入。
        private string m_LastConfigVersion = string.Empty;
        private string m_AppPayload = string.Empty;
        private string m_ControlPayload = string.Empty;

        // envelope 顶层 refresh_interval（秒）。成功路径用它作为下一次周期 fetch 的 timer delay；
        // 解析失败 / 未拿到 envelope 时用 NetworkRetryIntervalMs 或 IncompatibleRetryIntervalMs，不读这个字段。
        // 默认 = DefaultRefreshIntervalSec（86400，1 天）；写满非法值时同样回退默认，不会变成 0 / 负数刷得过猛。
        private int m_LastRefreshIntervalSec = DEFAULT_REFRESH_INTERVAL_SEC;

        // fetch lifecycle state. 用 CTS 持有正在飞的 HTTP 请求，timer 管周期刷新 / 重试。
        // 由下文的 Lifecycle partial 实际启停。
        private bool m_bFetchActive;
        private CancellationTokenSource m_pRequestCts;
        private Timer m_pRefreshTimer;

        public GameDetectionCloudConfigController(
            Func<string> profilePathProvider = null,
            IGameDetectionCloudConfigFetcher fetcher = null,
            Action<Action> postToWorker = null,
            int? httpTimeoutMsOverride = null,
            int? networkRetryIntervalMsOverride = null,
            int? incompatibleRetryIntervalMsOverride = null,
            Func<string> presetsFilePathProvider = null) {

            m_ProfilePathProvider = profilePathProvider ?? DefaultProfilePathProvider;
            m_PresetsFilePathProvider = presetsFilePathProvider ?? DefaultPresetsFilePathProvider;
            m_Fetcher = fetcher ?? new GameDetectionCloudConfigFetcher();
            m_PostToWorker = postToWorker ?? (action => action());
            m_HttpTimeoutMs = httpTimeoutMsOverride ?? HTTP_TIMEOUT_MS;
            m_NetworkRetryIntervalMs = networkRetryIntervalMsOverride ?? NETWORK_RETRY_INTERVAL_MS;
            m_IncompatibleRetryIntervalMs = incompatibleRetryIntervalMsOverride ?? INCOMPATIBLE_RETRY_INTERVAL_MS;
        }

        /// <summary>app 侧当前 config cache raw JSON payload。空串 = config cache 不可用。</summary>
        public STRING CurrentAppPayload => new STRING(m_AppPayload);

        /// <summary>控制侧当前 contro cache raw JSON payload。空串 = config cache 不可用。</summary>
        public STRING CurrentControlPayload => new STRING(m_ControlPayload);

        private static string DefaultProfilePathProvider() {
            return UtilPath.GetGameDetectionCloudConfigPath();
        }

        private static string DefaultPresetsFilePathProvider() {
            return UtilPath.GetGameDetectionCloudPresetsPath();
        }

        /// <summary>启动一次 HTTP fetch。会 cancel 并替换之前挂起的请求。</summary>
        private void FireFetchAsync() {
            if (!m_bFetchActive) {
                return;
            }
            m_pRequestCts?.Cancel();
            m_pRequestCts?.Dispose();
            var pCts = new CancellationTokenSource(m_HttpTimeoutMs);
            m_pRequestCts = pCts;

            // 用 Task.Run 让 HTTP 走线程池；结果再经 m_PostToWorker 投递回 worker 线程
            // （状态机和 profile 操作都不是 thread-safe）。
            _ = Task.Run(() => RunFetchAsync(pCts.Token, pCts));
        }

        private async Task RunFetchAsync(CancellationToken token, CancellationTokenSource pOwnedCts) {
            string envelopeResponse = null;
            string presetsResponse = null;
            bool presetsAlreadyPersisted = false;
            Exception error = null;
            try {
                var candidateEnvelopeResponse = await m_Fetcher.FetchAsync(CLOUD_CONFIG_URL, token).ConfigureAwait(false);
                envelopeResponse = candidateEnvelopeResponse;

                // 预校验 envelope 拿到 game_presets 元数据，再决策要不要 GET presets。
                // 不合法的 envelope 不触发 presets 下载。
                if (!string.IsNullOrEmpty(envelopeResponse)
                    && TryPreValidateEnvelope(envelopeResponse)
                    && TryReadEnvelopePresetsMeta(envelopeResponse, out var declaredHash, out var presetsUrl)) {
                    // 落盘命中就能省一次 HTTP。
                    if (TryReadLocalPresetsIfHashMatches(
                            m_PresetsFilePathProvider(),
                            declaredHash,
                            out var cachedPresetsBody)) {
                        presetsResponse = cachedPresetsBody;
                        presetsAlreadyPersisted = true;
                    }
                    else if (!string.IsNullOrWhiteSpace(presetsUrl)) {
                        var candidatePresetsResponse = await m_Fetcher
                            .FetchAsync(presetsUrl, token)
                            .ConfigureAwait(false);
                        presetsResponse = candidatePresetsResponse;
                    }
                    else {
                        QEDebug.Log.Info(
                            "[GameDetection] CloudConfig envelope advertises game_presets_hash "
                            + "without game_presets_url; skipping presets fetch.");
                    }
                }
            }
            catch (Exception e) {
                error = e;
            }

            // Hop 回 worker：OnFetchCompleted 落地。profile 启停 / payload 写入都在 worker 线程上进行。
            // cancel 路径仍然 hop 进 worker，确保「释放 pOwnedCts」这种写 m_pRequestCts
            // 的操作也只在 worker 线程上发生，避免 Stop 与 fetch continuation 在不同线程上竞争。
            m_PostToWorker(() => OnFetchCompleted(pOwnedCts, envelopeResponse, presetsResponse, presetsAlreadyPersisted, error));
        }

        /// <summary>fetch 完成后的处理路径，由 RunFetchAsync 投递上来。</summary>
        private void OnFetchCompleted(CancellationTokenSource pOwnedCts, string envelopeResponse, string presetsResponse, bool presetsAlreadyPersisted, Exception error) {
            if (ReferenceEquals(m_pRequestCts, pOwnedCts)) {
                m_pRequestCts = null;
            }
            try {
                pOwnedCts.Dispose();
            }
            catch {
                // CTS disposal races are non-actionable on shutdown.
            }

            if (!m_bFetchActive) {
                // 期间被 Stop()：丢弃本轮结果，不写 Profile / Payload，也不调度下一轮 timer。
                return;
            }

            if (error != null || string.IsNullOrEmpty(envelopeResponse)) {
                QEDebug.Log.Error("[GameDetection] CloudConfig fetch failed. error="
                                 + (error?.Message ?? "empty body"));
                ScheduleRetry(m_NetworkRetryIntervalMs);
                return;
            }

            if (!TryApplyEnvelope(
                envelopeResponse,
                presetsResponse,
                presetsAlreadyPersisted,
                notify: true,
                out var result)) {
                var retryDelayMs = result == CloudConfigApplyResult.IncompatibleVersion
                    ? m_IncompatibleRetryIntervalMs
                    : m_NetworkRetryIntervalMs;
                ScheduleRetry(retryDelayMs);
                return;
            }

            ScheduleNextRefresh();
        }

        /// <summary>按 envelope.refresh_interval 排下一次刷新。</summary>
        private void ScheduleNextRefresh() {
            ScheduleTimer((int)Math.Min((long)m_LastRefreshIntervalSec * 1000, int.MaxValue));
        }

        /// <summary>按给定延迟排重试。</summary>
        private void ScheduleRetry(int delayMs) {
            ScheduleTimer(delayMs);
        }

        private void ScheduleTimer(int delayMs) {
            if (!m_bFetchActive) {
                return;
            }
            if (delayMs <= 0) {
                delayMs = m_NetworkRetryIntervalMs;
            }
            m_pRefreshTimer?.Stop();
            m_pRefreshTimer?.Dispose();

            var pTimer = new Timer(delayMs) { AutoReset = false };
            m_pRefreshTimer = pTimer; // 旧 timer 必须先 Stop + Dispose；上一步的 ?. 已经做了
            pTimer.Elapsed += (_, _) => m_PostToWorker(() => OnTimerFired(pTimer));
            pTimer.Start();
        }

        /// <summary>
        /// timer thread 进 worker 之后的回调。引用比对守护：异步期间任何 Stop / 重建 timer 之后，
        /// 旧回调都不能再误触发 fetch。
        /// </summary>
        private void OnTimerFired(Timer pTimer) {
            if (!ReferenceEquals(m_pRefreshTimer, pTimer)) {
                // 我们已经被换过 timer，老回调直接忽略。Dispose 让 .NET 释放内核句柄。
                try {
                    pTimer.Dispose();
                }
                catch {
                    // race with kernel timer wind-down；不 actionable
                }
                return;
            }
            m_pRefreshTimer = null;
            try {
                pTimer.Dispose();
            }
            catch {
                // race with kernel timer wind-down；不 actionable
            }
            FireFetchAsync();
        }
    }
}
