/*
 * Keeps a snapshot of remote settings downloaded as JSON and refreshes it on a timer. Initialize
 * creates the cancellation source and starts the timer. Each tick, and each RefreshRemoteConfig
 * call, goes through TryGetRemoteConfig, which downloads the JSON, deserializes it into the nested
 * structs, swaps the snapshot under m_RemoteConfigLock and raises RemoteConfigRefreshed. A success
 * keeps the long refresh period, while a failure shortens it so the retry comes sooner.
 * Uninitialize cancels pending downloads and stops the timer, and the finalizer expects it to have
 * run.
 */
#define QE_DEBUG_L1

using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using QEDebug;

namespace QECommon {
    public class QERemoteConfig {
        private static readonly string REMOTE_CONFIG_URL = QEACCOUNT.CloudServer.Url("https://remote-settings.example/quantum_platform/config/global.json");
        /// <summary>
        /// Timer periods are in milliseconds: 86400000 is 24 hours between refreshes after a
        /// success, and 900000 below is 15 minutes between retries after a failure.
        /// </summary>
        private const int REFRESH_REMOTECONFIG_INTERVAL = 86400000;
        private const int REFRESH_REMOTECONFIG_ABORT_INTERVAL = 900000;

        /// <summary>
        /// These sections are value types whose properties have defaults, so until the first
        /// successful download a reader sees defaults such as Enable false or a carousel interval
        /// of 10.
        /// </summary>
        public struct API_INFO {
            public API_INFO() {
            }

            [JsonPropertyName("x")]
            public string Key { get; set; } = "";
        }

        public struct BANNER_INFO {
            public BANNER_INFO() {
            }

            [JsonPropertyName("x")]
            public string Key { get; set; } = "";

            [JsonPropertyName("x_debug")]
            public string DebugKey { get; set; } = "";

            [JsonPropertyName("carousel_interval")]
            public int CarouselInsterval { get; set; } = 10;
        }

        public struct CONFIG {
            public CONFIG() {
            }

            [JsonPropertyName("enable")]
            public bool Enable { get; set; } = false;

            [JsonPropertyName("info")]
            public API_INFO ApiInfo { get; set; } = new API_INFO();
        }

        public struct SENTRY_API_INFO {
            public SENTRY_API_INFO() {
            }

            [JsonPropertyName("u")]
            public string Url { get; set; } = "";
        }

        public struct SENTRY_CONFIG {
            public SENTRY_CONFIG() {
            }

            [JsonPropertyName("dump_expired_time")]
            public int DumpExpiredTime { get; set; } = 172800;

            [JsonPropertyName("enable")]
            public bool Enable { get; set; } = false;

            [JsonPropertyName("info")]
            public SENTRY_API_INFO ApiInfo { get; set; } = new SENTRY_API_INFO();
        }

        public struct USER_ACCOUNT_CONFIG {
            public USER_ACCOUNT_CONFIG() {
            }

            [JsonPropertyName("info")]
            public API_INFO ApiInfo { get; set; } = new API_INFO();
        }

        public struct MARKET_CAMPAIGN_CONFIG {
            public MARKET_CAMPAIGN_CONFIG() {
            }

            [JsonPropertyName("info")]
            public BANNER_INFO BannerInfo { get; set; } = new BANNER_INFO();
        }

        /// <summary>
        /// Deserialize gets null options, so JSON keys must match these property names exactly,
        /// with the same case.
        /// </summary>
        public struct REMOTE_CONFIG {
            public REMOTE_CONFIG() {
            }

            [JsonPropertyName("fb")]
            public CONFIG Firebase { get; set; } = new CONFIG();

            [JsonPropertyName("st")]
            public SENTRY_CONFIG Sentry { get; set; } = new SENTRY_CONFIG();

            [JsonPropertyName("ua")]
            public USER_ACCOUNT_CONFIG UserAccount { get; set; } = new USER_ACCOUNT_CONFIG();

            [JsonPropertyName("mc")]
            public MARKET_CAMPAIGN_CONFIG MarketCampaign { get; set; } = new MARKET_CAMPAIGN_CONFIG();
        }

        /// <summary>
        /// Raised while m_RemoteConfigLock is still held, so a handler on the same thread can read
        /// the section getters, because a thread can take a lock it already holds.
        /// </summary>
        public delegate void RemoteConfigRefreshedEventHandler();

        /// <summary>
        /// Non-null only between Initialize and Uninitialize; its token goes to the download so
        /// that Uninitialize can cancel a download in flight.
        /// </summary>
        private CancellationTokenSource m_pCancellationTokenSource;
        public RemoteConfigRefreshedEventHandler RemoteConfigRefreshed;

        private readonly System.Timers.Timer m_RefreshRemoteConfigTimer = new System.Timers.Timer();
        private readonly object m_RemoteConfigLock = new object();
        private REMOTE_CONFIG m_RemoteConfig = new REMOTE_CONFIG();

        /// <summary>
        /// The whole struct is replaced in one locked assignment, so a reader never sees sections
        /// from two different downloads.
        /// </summary>
        private REMOTE_CONFIG RemoteConfig {
            get {
                lock (m_RemoteConfigLock) {
                    return m_RemoteConfig;
                }
            }
            set {
                lock (m_RemoteConfigLock) {
                    m_RemoteConfig = value;
                }
            }
        }

        /// <summary>
        /// Each getter returns a copy of its struct, so a caller's value does not change when a
        /// later refresh swaps the snapshot.
        /// </summary>
        public USER_ACCOUNT_CONFIG UserAccount {
            get {
                lock (m_RemoteConfigLock) {
                    return RemoteConfig.UserAccount;
                }
            }
        }

        public MARKET_CAMPAIGN_CONFIG MarketCampaign {
            get {
                lock (m_RemoteConfigLock) {
                    return RemoteConfig.MarketCampaign;
                }
            }
        }

        public CONFIG Firebase {
            get {
                lock (m_RemoteConfigLock) {
                    return RemoteConfig.Firebase;
                }
            }
        }

        public SENTRY_CONFIG Sentry {
            get {
                lock (m_RemoteConfigLock) {
                    return RemoteConfig.Sentry;
                }
            }
        }

        ~QERemoteConfig() {
            QE.Verify(!m_RefreshRemoteConfigTimer.Enabled);
            QE.Verify(m_pCancellationTokenSource == null);
        }

        /// <summary>
        /// Nothing is fetched here, and the first tick comes only after 24 hours, so callers use
        /// RefreshRemoteConfig for an immediate load. Removing the handler before adding it keeps a
        /// single subscription across repeated Initialize calls.
        /// </summary>
        public void Initialize() {
            QE.Verify(m_pCancellationTokenSource == null);
            m_pCancellationTokenSource = new CancellationTokenSource();
            m_RefreshRemoteConfigTimer.Interval = REFRESH_REMOTECONFIG_INTERVAL;
            m_RefreshRemoteConfigTimer.Elapsed -= RefreshRemoteConfigTimeout;
            m_RefreshRemoteConfigTimer.Elapsed += RefreshRemoteConfigTimeout;
            m_RefreshRemoteConfigTimer.Start();
        }

        /// <summary>
        /// Does nothing if not initialized; otherwise it cancels and clears the source, so
        /// Initialize may run again.
        /// </summary>
        public void Uninitialize() {
            if (m_pCancellationTokenSource != null) {
                QE.Verify(m_pCancellationTokenSource != null);
                m_pCancellationTokenSource.Cancel();
                m_RefreshRemoteConfigTimer.Stop();
                m_pCancellationTokenSource = null;
            }
        }

        /// <summary>
        /// The callback runs after the attempt whether or not it succeeded, so it signals
        /// completion, not success; being async void, this method cannot be awaited.
        /// </summary>
        public async void RefreshRemoteConfig(Action pRemoteConfigReady = null) {
            QE.Verify(m_pCancellationTokenSource != null);
            QE.Verify(m_RefreshRemoteConfigTimer.Enabled);
            await TryGetRemoteConfig(true);
            pRemoteConfigReady?.Invoke();
        }

        /// <summary>
        /// Returns true only when a non-empty reply parsed. A null or empty reply, a download error
        /// or a JSON error all return false, set the 15-minute retry period and keep the previous
        /// snapshot.
        /// </summary>
        public async Task<bool> TryGetRemoteConfig(bool bHasCallback = true) {
            QE.Verify(m_pCancellationTokenSource != null);
            try {
                string info = await UtilDownload.GetUrlInfo(REMOTE_CONFIG_URL, m_pCancellationTokenSource.Token);
                lock (m_RemoteConfigLock) {
                    if (info != null && info.Length != 0) {
                        // A parse exception is thrown before the assignment, so m_RemoteConfig
                        // stays unchanged.
                        RemoteConfig = JsonSerializer.Deserialize<REMOTE_CONFIG>(info, (JsonSerializerOptions)null);
                        if (bHasCallback) {
                            RemoteConfigRefreshed?.Invoke();
                        }
                        // Restores the daily period after an earlier failure set the 15-minute
                        // one.
                        m_RefreshRemoteConfigTimer.Interval = REFRESH_REMOTECONFIG_INTERVAL;
                        Log.Info($"[RemoteConfig] Firebase enable={RemoteConfig.Firebase.Enable}");
                        Log.Info($"[RemoteConfig] Sentry enable={RemoteConfig.Sentry.Enable}");
                        return true;
                    }
                    Log.Error("Get remote sentry config null.");
                }
            } catch (Exception ex) {
                Log.Error("Get remote sentry config exception=" + ex.Message);
            }
            m_RefreshRemoteConfigTimer.Interval = REFRESH_REMOTECONFIG_ABORT_INTERVAL;
            return false;
        }

        /// <summary>
        /// Timer handler, called on a thread-pool thread, so it can overlap a manual refresh; the
        /// lock orders the two snapshot swaps.
        /// </summary>
        private async void RefreshRemoteConfigTimeout(object sender, ElapsedEventArgs e) {
            Log.Info("[RemoteConfig] Auto refresh remote config.");
            await TryGetRemoteConfig(true);
            Log.Info("[RemoteConfig] Auto refresh remote config finish.");
        }
    }
}
