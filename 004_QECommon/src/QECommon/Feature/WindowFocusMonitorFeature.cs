/*
 * Keeps a shared table of per-source path subscriptions and focus-status traffic between one
 * service side and its clients over one named IPC channel. The service owns the authoritative
 * subscription table, keyed by source, and publishes three things: the set of sources that have a
 * listener, the full subscription list, and per-item subscribe or unsubscribe messages. A client
 * mirrors that list, diffs each update against its own copy, and reports added or removed paths to
 * its IClientListener. Status flows back the other way: the service calls RequestStatus, the
 * client's listener answers, and NotifyStatusInfo routes the result to the service listener
 * registered for that source. Both sides must be started before any messages are sent; before
 * that, the service only buffers list values.
 */
namespace QECommon.Feature
{
    /// <summary>
    /// Window Focus Monitor 功能模块（Common 层）
    /// </summary>
    public class WindowFocusMonitorFeature
    {
        /// <summary>
        /// Channel name that both Service.Start and Client.Start pass to their IPC objects, so both
        /// sides must use the same value to find each other.
        /// </summary>
        private const string IPC_PATH = "QE_WINDOW_FOCUS_MONITOR";

        /// <summary>
        /// Service side: stores subscriptions per source, tracks which sources have a listener, and
        /// pushes both to clients through the props registered on m_IPC.
        /// </summary>
        public class Service
        {
            /// <summary>
            /// Every prop below is registered on this one IPC object in Start and unregistered in
            /// reverse order in Stop or when Start fails.
            /// </summary>
            private readonly ServiceIPC m_IPC = new();

            private readonly FocusMonitorEnabledProp.Service m_FocusMonitorEnabledProp = new();
            private readonly FocusSubscribeListProp.Service m_FocusSubscribeListProp = new();
            private readonly FocusSubscribeProp.Service m_FocusSubscribeProp = new();
            private readonly FocusUnsubscribeProp.Service m_FocusUnsubscribeProp = new();
            private readonly FocusRequestProp.Service m_FocusRequestProp = new();
            private readonly FocusStatusInfoProp.Service m_FocusStatusInfoProp = new();

            /// <summary>
            /// Guards m_Listeners, m_SubscriptionsBySource and the started check in Start and Stop.
            /// Listener callbacks and prop notifications are made after the lock is released.
            /// </summary>
            private readonly object m_StateLock = new();
            /// <summary>
            /// One listener per source, and RegisterListener replaces an existing one. The key set
            /// is what gets published as the enabled-source list.
            /// </summary>
            private readonly Dictionary<FOCUS_SOURCE, IServiceListener> m_Listeners = new();
            /// <summary>
            /// Normalized, de-duplicated subscriptions per source. A source whose list becomes
            /// empty is removed rather than stored with an empty array.
            /// </summary>
            private readonly Dictionary<FOCUS_SOURCE, FOCUS_SUBSCRIBE_INFO[]> m_SubscriptionsBySource = new();
            /// <summary>
            /// Non-null exactly while the service is started. Other methods check it to choose
            /// between only buffering values and sending them to clients.
            /// </summary>
            private QEIPC.Service? m_pIPCService;

            /// <summary>
            /// Registers every prop, seeds the subscription list buffer, then starts IPC. If IPC
            /// fails to start, it unregisters everything and clears the service reference, so Start
            /// can be called again later.
            /// </summary>
            public virtual bool Start(QEIPC.Service ipcService)
            {
                QEDebug.QE.Verify(ipcService != null);
                lock (m_StateLock)
                {
                    // A repeated Start is a no-op that reports success and keeps the first IPC
                    // service.
                    if (m_pIPCService != null)
                    {
                        return true;
                    }

                    m_pIPCService = ipcService;
                    m_FocusMonitorEnabledProp.Register(m_IPC);
                    m_FocusSubscribeListProp.Register(m_IPC);
                    // Subscriptions added before Start are already in the map, so the buffer is
                    // filled before clients can connect and read it.
                    m_FocusSubscribeListProp.UpdateBuffer(GetAllSubscriptionsLocked());
                    m_FocusSubscribeProp.Register(m_IPC);
                    m_FocusUnsubscribeProp.Register(m_IPC);
                    m_FocusRequestProp.Register(m_IPC);
                    m_FocusStatusInfoProp.Register(m_IPC, OnFocusStatusInfo);

                    // The failure path unregisters in the reverse order of registration.
                    if (!m_IPC.Start(ipcService, IPC_PATH))
                    {
                        m_FocusStatusInfoProp.Unregister(m_IPC);
                        m_FocusRequestProp.Unregister();
                        m_FocusUnsubscribeProp.Unregister();
                        m_FocusSubscribeProp.Unregister();
                        m_FocusSubscribeListProp.Unregister(m_IPC);
                        m_FocusMonitorEnabledProp.Unregister(m_IPC);
                        m_pIPCService = null;
                        QEDebug.Log.Error("[Focus] IPC service start failed. path=QE_WINDOW_FOCUS_MONITOR");
                        return false;
                    }

                    return true;
                }
            }

            /// <summary>
            /// Adds or replaces the listener for a source and republishes the enabled-source list,
            /// but only when the source is new. Replacing an existing listener sends nothing.
            /// </summary>
            public virtual void RegisterListener(FOCUS_SOURCE source, IServiceListener listener)
            {
                ArgumentNullException.ThrowIfNull(listener);

                bool added;
                List<FOCUS_SOURCE_INFO> enabledList;
                lock (m_StateLock)
                {
                    // Holds true when the source was already present, so the negated check below
                    // fires only for a first registration.
                    added = m_Listeners.ContainsKey(source);
                    m_Listeners[source] = listener;

                    // The list is built inside the lock from a snapshot of the keys, then sent
                    // outside the lock.
                    enabledList = new List<FOCUS_SOURCE_INFO>();
                    foreach (var item in m_Listeners.Keys)
                    {
                        enabledList.Add(new FOCUS_SOURCE_INFO { Source = item });
                    }
                }

                // Publishing the list goes through NotifyFocusMonitorEnabled, which only buffers
                // the value if the service has not started yet.
                if (!added)
                {
                    NotifyFocusMonitorEnabled(enabledList);
                }
            }

            /// <summary>
            /// Clears the source's subscriptions first, which sends an unsubscribe for each one
            /// when started. It then drops the listener and republishes the enabled list only if a
            /// listener was actually removed.
            /// </summary>
            public virtual void UnregisterListener(FOCUS_SOURCE source)
            {
                SyncSubscriptions(source, []);

                bool removed;
                List<FOCUS_SOURCE_INFO> enabledList;
                lock (m_StateLock)
                {
                    removed = m_Listeners.Remove(source);

                    enabledList = new List<FOCUS_SOURCE_INFO>();
                    foreach (var item in m_Listeners.Keys)
                    {
                        enabledList.Add(new FOCUS_SOURCE_INFO { Source = item });
                    }
                }

                if (removed)
                {
                    NotifyFocusMonitorEnabled(enabledList);
                }
            }

            /// <summary>
            /// Does nothing unless Start succeeded. Subscriptions and listeners are kept, so a
            /// later Start publishes them again from the map.
            /// </summary>
            public virtual void Stop()
            {
                lock (m_StateLock)
                {
                    if (m_pIPCService == null)
                    {
                        return;
                    }

                    // IPC is stopped before the props are unregistered.
                    m_IPC.Stop();

                    m_FocusStatusInfoProp.Unregister(m_IPC);
                    m_FocusRequestProp.Unregister();
                    m_FocusUnsubscribeProp.Unregister();
                    m_FocusSubscribeProp.Unregister();
                    m_FocusSubscribeListProp.Unregister(m_IPC);
                    m_FocusMonitorEnabledProp.Unregister(m_IPC);
                    m_pIPCService = null;
                }
            }

            /// <summary>
            /// Before Start, only the buffer is updated, so the value is available once the prop is
            /// served; after Start, connected clients are notified.
            /// </summary>
            private void NotifyFocusMonitorEnabled(List<FOCUS_SOURCE_INFO> value)
            {
                if (m_pIPCService == null)
                {
                    m_FocusMonitorEnabledProp.UpdateBuffer(value.ToArray());
                    return;
                }
                m_FocusMonitorEnabledProp.Notify(value.ToArray());
            }

            /// <summary>
            /// 以实例传入的订阅列表替换对应来源的全部订阅（幂等，推荐使用）
            /// </summary>
            public virtual void SyncSubscriptions(FOCUS_SOURCE source, IEnumerable<FOCUS_SUBSCRIBE_INFO> values)
            {
                ArgumentNullException.ThrowIfNull(values);

                // Normalization runs outside the lock because it only reads its arguments.
                var normalizedSubscriptions = NormalizeSubscriptions(source, values);
                FOCUS_SUBSCRIBE_INFO[] oldSubscriptions;
                FOCUS_SUBSCRIBE_INFO[] subscriptionList;
                lock (m_StateLock)
                {
                    // The previous list for the source is captured here so the per-item messages
                    // below send only the difference.
                    oldSubscriptions = m_SubscriptionsBySource.GetValueOrDefault(source, Array.Empty<FOCUS_SUBSCRIBE_INFO>());
                    if (normalizedSubscriptions.Length == 0)
                    {
                        m_SubscriptionsBySource.Remove(source);
                    }
                    else
                    {
                        m_SubscriptionsBySource[source] = normalizedSubscriptions;
                    }

                    subscriptionList = GetAllSubscriptionsLocked();
                }

                // The full list is always placed in the buffer without a change notification;
                // clients already connected learn of the change through the per-item messages
                // below.
                m_FocusSubscribeListProp.UpdateBuffer(subscriptionList);
                if (m_pIPCService == null)
                {
                    return;
                }

                // oldKeys is built from the incoming list and newKeys from the previous one. So
                // the first loop unsubscribes entries that are no longer wanted and the second
                // subscribes only those that were not there before. Example: previous {A, B},
                // incoming {B, C} sends unsubscribe A and subscribe C.
                var oldKeys = normalizedSubscriptions.Select(value => BuildSubscriptionKey(value)).ToHashSet(StringComparer.OrdinalIgnoreCase);
                var newKeys = oldSubscriptions.Select(value => BuildSubscriptionKey(value)).ToHashSet(StringComparer.OrdinalIgnoreCase);

                foreach (var value in oldSubscriptions)
                {
                    if (oldKeys.Contains(BuildSubscriptionKey(value)) == true)
                    {
                        continue;
                    }

                    m_FocusUnsubscribeProp.Set(value);
                }

                foreach (var value in normalizedSubscriptions)
                {
                    if (newKeys.Contains(BuildSubscriptionKey(value)) == true)
                    {
                        continue;
                    }

                    m_FocusSubscribeProp.Set(value);
                }
            }

            /// <summary>
            /// Also replaces the source's list, but sends no per-item messages. Once started, it
            /// notifies clients with the whole merged list; before that, it only fills the buffer.
            /// </summary>
            public void SetupSubscriptions(FOCUS_SOURCE source, IEnumerable<FOCUS_SUBSCRIBE_INFO> values)
            {
                ArgumentNullException.ThrowIfNull(values);

                var normalizedSubscriptions = NormalizeSubscriptions(source, values);
                FOCUS_SUBSCRIBE_INFO[] subscriptionList;
                lock (m_StateLock)
                {
                    if (normalizedSubscriptions.Length == 0)
                    {
                        m_SubscriptionsBySource.Remove(source);
                    }
                    else
                    {
                        m_SubscriptionsBySource[source] = normalizedSubscriptions;
                    }

                    subscriptionList = GetAllSubscriptionsLocked();
                }

                if (m_pIPCService == null)
                {
                    m_FocusSubscribeListProp.UpdateBuffer(subscriptionList);
                    return;
                }

                m_FocusSubscribeListProp.Notify(subscriptionList);
            }

            /// <summary>
            /// Requests are dropped silently while the service is not started.
            /// </summary>
            public virtual void RequestStatus(in FOCUS_SOURCE_INFO request)
            {
                if (m_pIPCService == null)
                {
                    return;
                }
                m_FocusRequestProp.Set(in request);
            }

            /// <summary>
            /// Called for each status message from a client. It finds the listener for the
            /// message's source under the lock and calls it outside the lock. A source with no
            /// listener is ignored.
            /// </summary>
            private void OnFocusStatusInfo(in FOCUS_STATUS_INFO value)
            {
                IServiceListener? listener;
                lock (m_StateLock)
                {
                    m_Listeners.TryGetValue(value.Source, out listener);
                }
                listener?.OnFocusStatusInfo(in value);
            }

            /// <summary>
            /// Caller must hold m_StateLock. It flattens every source's array into one list, which
            /// is the value published as the subscription list.
            /// </summary>
            private FOCUS_SUBSCRIBE_INFO[] GetAllSubscriptionsLocked()
            {
                var subscriptions = new List<FOCUS_SUBSCRIBE_INFO>();
                subscriptions.AddRange(m_SubscriptionsBySource.Values.SelectMany(value => value));
                return subscriptions.ToArray();
            }

            /// <summary>
            /// Returns a new array, so callers cannot change the stored list. An unknown source
            /// gives an empty array.
            /// </summary>
            protected FOCUS_SUBSCRIBE_INFO[] GetSubscriptionsSnapshot(FOCUS_SOURCE source)
            {
                lock (m_StateLock)
                {
                    var subscriptions = m_SubscriptionsBySource.GetValueOrDefault(source, Array.Empty<FOCUS_SUBSCRIBE_INFO>());
                    return subscriptions.ToArray();
                }
            }

            /// <summary>
            /// Overwrites each entry's Source with the given source, drops entries whose path
            /// normalizes to blank, and collapses duplicates by key with the last one winning.
            /// Example: " C:\Games\App\ " and "c:\games\app" become one entry.
            /// </summary>
            private static FOCUS_SUBSCRIBE_INFO[] NormalizeSubscriptions(FOCUS_SOURCE source, IEnumerable<FOCUS_SUBSCRIBE_INFO> values)
            {
                var subscriptions = new Dictionary<string, FOCUS_SUBSCRIBE_INFO>(StringComparer.OrdinalIgnoreCase);
                foreach (var item in values)
                {
                    var value = item;
                    value.Source = source;
                    if (TryNormalizeSubscription(value, out var normalized) == true)
                    {
                        // The key is rebuilt from the already-normalized path, so inputs that
                        // differ only in case, surrounding spaces or a trailing separator collapse
                        // together.
                        subscriptions[BuildSubscriptionKey(normalized)] = normalized;
                    }
                }

                var result = new FOCUS_SUBSCRIBE_INFO[subscriptions.Count];
                var index = 0;
                foreach (var value in subscriptions.Values)
                {
                    result[index] = value;
                    index++;
                }
                return result;
            }

            /// <summary>
            /// Fails only when the path is null, empty or whitespace after normalization. The
            /// normalized copy carries the cleaned path.
            /// </summary>
            private static bool TryNormalizeSubscription(FOCUS_SUBSCRIBE_INFO value, out FOCUS_SUBSCRIBE_INFO normalized)
            {
                normalized = value;
                normalized.Path = NormalizePath(value.Path);
                return string.IsNullOrWhiteSpace(normalized.Path) != true;
            }

            /// <summary>
            /// Key format is the source's byte value, a pipe, then the normalized path, for example
            /// "2|C:\Games\App". It is compared case-insensitively wherever it is used.
            /// </summary>
            private static string BuildSubscriptionKey(FOCUS_SUBSCRIBE_INFO value)
            {
                return $"{(byte)value.Source}|{NormalizePath(value.Path)}";
            }

            /// <summary>
            /// Blank input becomes an empty string. Otherwise the trimmed path is expanded with
            /// Path.GetFullPath, which resolves relative paths against the current directory, and
            /// trailing separators are stripped.
            /// </summary>
            private static string NormalizePath(string path)
            {
                if (string.IsNullOrWhiteSpace(path) == true)
                {
                    return string.Empty;
                }

                var fullPath = path.Trim();
                try
                {
                    // Example: "C:\Games\App\" becomes "C:\Games\App". "C:\Games\..\App" becomes
                    // "C:\App" before trimming.
                    return Path.GetFullPath(fullPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                }
                catch
                {
                    // If GetFullPath throws on a malformed path, the path is kept as given apart
                    // from trimming, instead of being rejected.
                    return fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                }
            }
        }
        /// <summary>
        /// Client side: serves subscribe, unsubscribe and status-request props, and subscribes to
        /// the service's enabled-source and subscription-list props. This class receives both lists
        /// through the two OnChanged implementations.
        /// </summary>
        public class Client : IPropListListened<FocusSubscribeListProp, FOCUS_SUBSCRIBE_INFO>,
                              IPropListListened<FocusMonitorEnabledProp, FOCUS_SOURCE_INFO>
        {
            private readonly ClientIPC m_IPC = new();
            private readonly FocusMonitorEnabledProp.Client m_FocusMonitorEnabledProp = new();
            private readonly FocusSubscribeListProp.Client m_FocusSubscribeListProp = new();
            private readonly FocusSubscribeProp.Client m_FocusSubscribeProp = new();
            private readonly FocusUnsubscribeProp.Client m_FocusUnsubscribeProp = new();
            private readonly FocusRequestProp.Client m_FocusRequestProp = new();
            private readonly FocusStatusInfoProp.Client m_FocusStatusInfoProp = new();
            /// <summary>
            /// Local mirror of the service's subscription list, keyed like BuildSubscriptionKey
            /// below. Changes to it are turned into listener callbacks.
            /// </summary>
            private readonly Dictionary<string, FOCUS_SUBSCRIBE_INFO> m_Subscriptions = new(StringComparer.OrdinalIgnoreCase);
            private readonly object m_StateLock = new();
            /// <summary>
            /// Set at the start of Start and cleared by Stop. Callbacks use null-conditional calls
            /// so they do nothing after Stop.
            /// </summary>
            private IClientListener? m_pListener;

            /// <summary>
            /// Binds handlers and registers the three served props before starting IPC, and then
            /// subscribes to the two service props. If a subscription fails, Stop tears down
            /// everything set up so far.
            /// </summary>
            public virtual bool Start(QEIPC.Client ipc, IClientListener listener)
            {
                QEDebug.QE.Verify(ipc != null);
                QEDebug.QE.Verify(listener != null);
                m_pListener = listener;

                m_FocusSubscribeProp.Bind(OnSubscribe);
                m_FocusUnsubscribeProp.Bind(OnUnsubscribe);
                m_FocusRequestProp.Bind(OnFocusRequest);

                m_FocusSubscribeProp.Register(m_IPC);
                m_FocusUnsubscribeProp.Register(m_IPC);
                m_FocusRequestProp.Register(m_IPC);

                // Only props have been registered at this point, so they are unregistered and
                // unbound without calling Stop, which would return early because IPC is not
                // started.
                if (!m_IPC.Start(ipc, IPC_PATH))
                {
                    m_FocusRequestProp.Unregister(m_IPC);
                    m_FocusRequestProp.Unbind();
                    m_FocusUnsubscribeProp.Unregister(m_IPC);
                    m_FocusUnsubscribeProp.Unbind();
                    m_FocusSubscribeProp.Unregister(m_IPC);
                    m_FocusSubscribeProp.Unbind();
                    QEDebug.Log.Error("[Focus] IPC client start failed. path=QE_WINDOW_FOCUS_MONITOR");
                    return false;
                }

                // Subscribing passes this object as the change listener, which may deliver the
                // current lists into SyncSubscriptions and OnFocusMonitorEnabledChanged.
                if (!m_FocusMonitorEnabledProp.Subscribe(m_IPC, this))
                {
                    Stop();
                    QEDebug.Log.Error("[Focus] Subscribe FocusMonitorEnabledProp failed.");
                    return false;
                }

                if (!m_FocusSubscribeListProp.Subscribe(m_IPC, this))
                {
                    Stop();
                    QEDebug.Log.Error("[Focus] Subscribe FocusSubscribeListProp failed.");
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Guarded by IPC state, so calling it twice, or after a failed Start, is harmless.
            /// Clearing the mirror means the next Start reports every subscription as newly added.
            /// </summary>
            public virtual void Stop()
            {
                if (!m_IPC.IsStarted())
                {
                    return;
                }
                
                // Service subscriptions are dropped first, so no list updates arrive while the
                // served props are being unregistered.
                m_FocusMonitorEnabledProp.Unsubscribe(m_IPC);
                m_FocusSubscribeListProp.Unsubscribe(m_IPC);

                m_FocusRequestProp.Unregister(m_IPC);
                m_FocusRequestProp.Unbind();
                m_FocusUnsubscribeProp.Unregister(m_IPC);
                m_FocusUnsubscribeProp.Unbind();
                m_FocusSubscribeProp.Unregister(m_IPC);
                m_FocusSubscribeProp.Unbind();
                m_IPC.Stop();

                lock (m_StateLock)
                {
                    m_Subscriptions.Clear();
                }

                m_pListener = null;
            }

            protected virtual void OnFocusMonitorEnabledChanged(in FOCUS_SOURCE_INFO[] value) { }
            /// <summary>
            /// True when the last received enabled-source list is non-empty, meaning the service
            /// has at least one registered listener.
            /// </summary>
            protected bool IsFocusMonitorEnable()
            {
                return m_FocusMonitorEnabledProp.Get().Length > 0;
            }

            /// <summary>
            /// Ignored until IPC has started. The service passes it to the listener registered for
            /// the value's Source.
            /// </summary>
            public virtual void NotifyStatusInfo(in FOCUS_STATUS_INFO value)
            {
                if (!m_IPC.IsStarted())
                {
                    return;
                }

                m_FocusStatusInfoProp.Set(m_IPC, in value);
            }

            /// <summary>
            /// Every full-list update from the service is reconciled against the local mirror
            /// rather than replayed.
            /// </summary>
            void IPropListListened<FocusSubscribeListProp, FOCUS_SUBSCRIBE_INFO>.OnChanged(in FOCUS_SUBSCRIBE_INFO[] valueList)
            {
                SyncSubscriptions(valueList);
            }

            void IPropListListened<FocusMonitorEnabledProp, FOCUS_SOURCE_INFO>.OnChanged(in FOCUS_SOURCE_INFO[] value)
            {
                OnFocusMonitorEnabledChanged(in value);
            }

            private void OnSubscribe(in FOCUS_SUBSCRIBE_INFO value)
            {
                ApplySubscription(value);
            }

            private void OnUnsubscribe(in FOCUS_SUBSCRIBE_INFO value)
            {
                RemoveSubscription(value);
            }

            /// <summary>
            /// Forwards a service RequestStatus to the listener. The listener is expected to answer
            /// through NotifyStatusInfo.
            /// </summary>
            private void OnFocusRequest(in FOCUS_SOURCE_INFO value)
            {
                QEDebug.QE.Verify(m_pListener != null);
                m_pListener.OnFocusStatusRequest(in value);
            }

            /// <summary>
            /// Replaces the mirror with the given list and reports the difference. Each removed
            /// entry goes to OnFocusUnsubscribe, and all added entries go to one
            /// OnFocusSubscribeList call. Example: mirror {A, B} and list {B, C} give unsubscribe A
            /// and one list call with C.
            /// </summary>
            private void SyncSubscriptions(IEnumerable<FOCUS_SUBSCRIBE_INFO> values)
            {
                // Blank paths are filtered before normalization. ToDictionary throws if two
                // entries in the list produce the same key.
                var nextSubscriptions = values
                    .Where(value => string.IsNullOrWhiteSpace(value.Path) == false)
                    .Select(value => NormalizeSubscription(value))
                    .ToDictionary(value => BuildSubscriptionKey(value), value => value, StringComparer.OrdinalIgnoreCase);

                FOCUS_SUBSCRIBE_INFO[] removedSubscriptions;
                FOCUS_SUBSCRIBE_INFO[] addedSubscriptions;
                lock (m_StateLock)
                {
                    var removedList = new List<FOCUS_SUBSCRIBE_INFO>();
                    // Both differences are computed under the lock against the old mirror, before
                    // it is replaced.
                    removedList.AddRange(m_Subscriptions.Where(item => nextSubscriptions.ContainsKey(item.Key) == false).Select(item => item.Value));
                    removedSubscriptions = removedList.ToArray();

                    var addedList = new List<FOCUS_SUBSCRIBE_INFO>();
                    addedList.AddRange(nextSubscriptions.Where(item => m_Subscriptions.ContainsKey(item.Key) == false).Select(item => item.Value));
                    addedSubscriptions = addedList.ToArray();

                    // Listener callbacks below run after the lock is released, using arrays
                    // captured inside it.
                    m_Subscriptions.Clear();
                    foreach (var item in nextSubscriptions)
                    {
                        m_Subscriptions[item.Key] = item.Value;
                    }
                }

                // Removals are reported before additions.
                foreach (var value in removedSubscriptions)
                {
                    m_pListener?.OnFocusUnsubscribe(in value);
                }

                if (addedSubscriptions.Length > 0)
                {
                    m_pListener?.OnFocusSubscribeList(addedSubscriptions);
                }
            }

            /// <summary>
            /// Handles a single subscribe message. A path already in the mirror, or one that
            /// normalizes to blank, produces no callback.
            /// </summary>
            private void ApplySubscription(FOCUS_SUBSCRIBE_INFO value)
            {
                var normalizedValue = NormalizeSubscription(value);
                if (string.IsNullOrWhiteSpace(normalizedValue.Path) == true)
                {
                    return;
                }

                bool added = false;
                lock (m_StateLock)
                {
                    var key = BuildSubscriptionKey(normalizedValue);
                    // The key check prevents a repeated subscribe from notifying the listener
                    // twice.
                    if (m_Subscriptions.ContainsKey(key) == false)
                    {
                        m_Subscriptions[key] = normalizedValue;
                        added = true;
                    }
                }

                if (added)
                {
                    m_pListener?.OnFocusSubscribe(in normalizedValue);
                }
            }

            /// <summary>
            /// Handles a single unsubscribe message. The listener hears only about entries that
            /// were actually in the mirror.
            /// </summary>
            private void RemoveSubscription(FOCUS_SUBSCRIBE_INFO value)
            {
                var normalizedValue = NormalizeSubscription(value);
                if (string.IsNullOrWhiteSpace(normalizedValue.Path) == true)
                {
                    return;
                }

                bool removed = false;
                lock (m_StateLock)
                {
                    removed = m_Subscriptions.Remove(BuildSubscriptionKey(normalizedValue));
                }

                if (removed)
                {
                    m_pListener?.OnFocusUnsubscribe(in normalizedValue);
                }
            }

            /// <summary>
            /// Unlike the service, the client normalizes with
            /// GameDetectionPathFilter.NormalizeGamePath, so the client's keys come from that
            /// method.
            /// </summary>
            private static FOCUS_SUBSCRIBE_INFO NormalizeSubscription(FOCUS_SUBSCRIBE_INFO value)
            {
                var normalizedValue = value;
                normalizedValue.Path = GameDetectionPathFilter.NormalizeGamePath(value.Path);
                return normalizedValue;
            }

            /// <summary>
            /// Same key format as the service, with the byte value of the source, a pipe and the
            /// path, but the path goes through NormalizeGamePath.
            /// </summary>
            private static string BuildSubscriptionKey(FOCUS_SUBSCRIBE_INFO value)
            {
                return $"{(byte)value.Source}|{GameDetectionPathFilter.NormalizeGamePath(value.Path)}";
            }

            /// <summary>
            /// Adapts a delegate to IPropListened so a single-value prop change can be handled by a
            /// lambda.
            /// </summary>
            private sealed class PropListener<TProp, TValue> : IPropListened<TProp, TValue>
            {
                private readonly Action<TValue> m_OnChanged;

                public PropListener(Action<TValue> onChanged)
                {
                    m_OnChanged = onChanged;
                }

                void IPropListened<TProp, TValue>.OnChanged(in TValue value)
                {
                    m_OnChanged(value);
                }
            }
        }

        /// <summary>
        /// Implemented by the client's owner. It receives subscription changes and status requests
        /// coming from the service.
        /// </summary>
        public interface IClientListener
        {
            void OnFocusSubscribeList(in FOCUS_SUBSCRIBE_INFO[] value);
            void OnFocusSubscribe(in FOCUS_SUBSCRIBE_INFO value);
            void OnFocusUnsubscribe(in FOCUS_SUBSCRIBE_INFO value);
            void OnFocusStatusRequest(in FOCUS_SOURCE_INFO value);
        }

        /// <summary>
        /// Implemented per source on the service side to receive status replies sent by clients.
        /// </summary>
        public interface IServiceListener
        {
            void OnFocusStatusInfo(in FOCUS_STATUS_INFO value);
        }
    }
}
