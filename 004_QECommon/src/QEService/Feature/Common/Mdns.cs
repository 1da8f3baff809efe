/*
 * Discovers instances of one DNS-SD service type over multicast DNS on UDP port 5353. Start
 * launches a background ListenLoop that runs one session through RunOneSessionAsync. Each session
 * joins the multicast group on every active IPv4 interface and runs a sender task that waits on a
 * semaphore and sends one PTR query per count. Meanwhile a receive loop hands each packet to
 * ParseResponse, which folds PTR, SRV, TXT and A data into per-instance partial entries kept
 * across packets. Once an entry has a host and a port, OnRecordFound is raised on the thread pool.
 * Start, Stop, Rescan and the session's cleanup coordinate through m_Lock and the per-session
 * semaphore held by RequeryTriggerState.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Text;

namespace QEService.Feature.Common
{
    /// <summary>
    /// Minimal mDNS client for one service type. Listens for PTR / SRV /
    /// TXT / A records matching the given service and fires OnRecordFound
    /// whenever an instance has a known host and port, with host/port/txt records parsed.
    ///
    /// Usage:
    ///   var d = new Mdns("_nanoleafapi._tcp.local");
    ///   d.OnRecordFound += rec => /* per device */;
    ///   d.Start();
    /// Call Stop() to halt.
    /// </summary>
    internal sealed class Mdns
    {
        /// <summary>
        /// Snapshot handed to OnRecordFound subscribers; init-only, so a handler cannot change the
        /// shared partial entry it was copied from.
        /// </summary>
        public sealed class Record
        {
            public string InstanceName { get; init; } = string.Empty;
            public string Host { get; init; } = string.Empty;
            public int Port { get; init; }
            public string Model { get; init; } = string.Empty;
            public string FirmwareVersion { get; init; } = string.Empty;
            
        }

        /// <summary>
        /// Mutable accumulator for one instance, filled piece by piece as SRV, TXT and A records
        /// arrive in separate packets.
        /// </summary>
        private sealed class Entry
        {
            public string InstanceName { get; set; } = string.Empty;
            public string Host { get; set; } = string.Empty;
            public int Port { get; set; } = DEFAULT_NANOLEAF_API_PORT;
            public string Model { get; set; } = string.Empty;
            public string FirmwareVersion { get; set; } = string.Empty;
            /// <summary>
            /// Port starts at the default and is only ever replaced by a positive SRV port, so in
            /// practice an entry becomes complete as soon as a host address is known.
            /// </summary>
            public bool IsComplete => !string.IsNullOrEmpty(Host) && Port > 0;
        }

        /// <summary>
        /// Holds the requery semaphore of the current session so Start and Rescan can wake that
        /// session's sender task from outside it.
        /// </summary>
        internal sealed class RequeryTriggerState
        {
            readonly object m_Lock = new object();

            SemaphoreSlim? m_pCurrent;

            public SemaphoreSlim CreateForNewSession()
            {
                lock(m_Lock)
                {
                    // The initial count of 1 lets the sender send its first query right away, and
                    // the int.MaxValue ceiling lets releases pile up, each one producing one more
                    // query.
                    m_pCurrent = new SemaphoreSlim(1, int.MaxValue);
                    return m_pCurrent;
                }
            }

            public SemaphoreSlim? GetCurrent()
            {
                lock(m_Lock) 
                    return m_pCurrent;
            }

            public void ClearCurrent()
            {
                lock(m_Lock)
                    m_pCurrent = null;
            }

            /// <summary>
            /// Forgets the trigger only if it is still the current one, so a session ending after a
            /// restart does not drop the newer session's semaphore; the dispose runs outside the
            /// lock.
            /// </summary>
            public void DisposeOwned(SemaphoreSlim? ownedTrigger)
            {
                lock (m_Lock)
                {
                    if (ReferenceEquals(m_pCurrent, ownedTrigger))
                        m_pCurrent = null;
                }

                ownedTrigger?.Dispose();
            }
        }

        // mDNS multicast group (224.0.0.251) and port (5353)
        const string MDNS_ADDRESS = "224.0.0.251";
        const int MDNS_PORT = 5353;

        // Pause after each query before the next re-query may be sent.
        const int TAIL_LISTEN_MS = 2000;

        /// <summary>
        /// Guards m_PartialEntries, m_pListenCancel and m_pListenTask, which the public methods,
        /// the listen loop and the parser all touch from different threads.
        /// </summary>
        readonly object m_Lock = new();
        /// <summary>
        /// Keyed by instance name and kept across packets, because the records describing one
        /// device may arrive in different responses; Stop empties it.
        /// </summary>
        readonly Dictionary<string, Entry> m_PartialEntries = new Dictionary<string, Entry>();
        readonly RequeryTriggerState m_RequeryTriggerState = new RequeryTriggerState();

        readonly string m_ServiceName;
        CancellationTokenSource? m_pListenCancel;
        Task? m_pListenTask;

        public event Action<Record>? OnRecordFound;

        // ===== Public =====
        public Mdns(string serviceName) { m_ServiceName = serviceName; }

        /// <summary>
        /// A second Start while a session runs does not open another socket; it only releases the
        /// existing trigger so one more query is sent.
        /// </summary>
        public void Start()
        {
            bool restartSession;
            SemaphoreSlim? triggerRequery;
            lock (m_Lock)
            {
                restartSession = m_pListenTask != null;
                if (!restartSession)
                {
                    m_pListenCancel = new CancellationTokenSource();
                    triggerRequery = m_RequeryTriggerState.CreateForNewSession();
                    // The task is started while m_Lock is held, and ListenLoop takes the same lock
                    // first, so it cannot read the session fields before both are assigned here.
                    m_pListenTask = Task.Run(() => ListenLoop());
                }
                else
                {
                    triggerRequery = m_RequeryTriggerState.GetCurrent();
                }
            }

            if (restartSession)
            {
                // Released outside m_Lock; GetCurrent may return null if the session is just
                // ending, in which case nothing is queued.
                try { triggerRequery?.Release(); } catch (SemaphoreFullException) { }
                QEDebug.Log.Info("[mDNS] Discovery for " + m_ServiceName + " already running - triggered re-query.");
            }
            else
                QEDebug.Log.Info("[mDNS] Discovery for " + m_ServiceName + " started.");
        }

        /// <summary>
        /// Detaches the session fields under the lock before cancelling, so ListenLoop's cleanup
        /// sees that the token source no longer matches and leaves its disposal to this method.
        /// </summary>
        public void Stop()
        {
            CancellationTokenSource? cts;
            Task? listenTask;
            lock (m_Lock)
            {
                cts = m_pListenCancel;
                listenTask = m_pListenTask;
                m_pListenCancel = null;
                m_pListenTask = null;
                m_RequeryTriggerState.ClearCurrent();
                m_PartialEntries.Clear();
            }

            try
            {
                cts?.Cancel();
                // Waits at most one second; if the session is still winding down, Stop carries on
                // and disposes the token source anyway, and any exception is only logged.
                listenTask?.Wait(1000);
            }
            catch (Exception ex)
            {
                QEDebug.Log.Warning("[mDNS] Stop discovery for " + m_ServiceName + " failed: " + ex.Message);
            }
            finally
            {
                cts?.Dispose();
            }

            QEDebug.Log.Info("[mDNS] Discovery for " + m_ServiceName + " stopped.");
        }

        /// <summary>
        /// Restarts the discovery session and triggers a new mDNS query.
        /// </summary>
        public void Rescan()
        {
            bool hadSession;
            // Only the presence of a task is checked; Stop below does the actual teardown of the
            // old session.
            lock (m_Lock) hadSession = m_pListenTask != null;

            if (hadSession)
            {
                QEDebug.Log.Info("[mDNS] Discovery for " + m_ServiceName + " restarting session before re-query.");
                Stop();
            }
            else
                QEDebug.Log.Info("[mDNS] Discovery for " + m_ServiceName + " is not running - starting.");

            // Start opens a fresh session whose trigger already has a count of 1, which sends the
            // first query immediately.
            Start();

            SemaphoreSlim? triggerRequery;
            lock (m_Lock)
                triggerRequery = m_RequeryTriggerState.GetCurrent();

            // This release raises the new trigger's count to 2, so after the first query and its
            // 2000 ms tail a second query is sent.
            try { triggerRequery?.Release(); } catch (SemaphoreFullException) { }
            QEDebug.Log.Info("[mDNS] Discovery for " + m_ServiceName + " triggered re-query.");
        }

        // ===== Listen loop (background task) =====
        async Task ListenLoop()
        {
            // Captured locally so the finally block can compare them against the shared fields and
            // clean up only what this session owns.
            SemaphoreSlim? sessionRequeryTrigger = null;
            CancellationTokenSource? sessionCancel = null;

            try
            {
                CancellationToken baseToken;
                lock (m_Lock)
                {
                    // Stop may have run between Task.Run and this point; then there is no session
                    // to run.
                    if (m_pListenCancel == null)
                        return;

                    sessionCancel = m_pListenCancel;
                    baseToken = m_pListenCancel.Token;
                    sessionRequeryTrigger = m_RequeryTriggerState.GetCurrent();
                }

                if (sessionRequeryTrigger == null)
                    return;

                // Returns when the receive loop ends, whether by cancellation, a socket error or
                // the sender task stopping.
                await RunOneSessionAsync(baseToken, sessionRequeryTrigger);
            }
            catch (OperationCanceledException) { /* normal shutdown */ }
            catch (Exception e)
            {
                QEDebug.Log.Warning($"[mDNS] Discovery session for {m_ServiceName} ended unexpectedly: {e.Message}.");
            }
            finally
            {
                lock (m_Lock)
                {
                    // If Stop or a Rescan restart already replaced or cleared these fields they
                    // belong to no one or to a newer session, so they are left alone.
                    if (ReferenceEquals(m_pListenCancel, sessionCancel))
                    {
                        m_pListenCancel?.Dispose();
                        m_pListenCancel = null;
                        m_pListenTask = null;
                    }
                }

                // The session's own semaphore is always disposed here, even when Stop already
                // cleared it from the shared state.
                m_RequeryTriggerState.DisposeOwned(sessionRequeryTrigger);

                QEDebug.Log.Info("[mDNS] Discovery session for " + m_ServiceName + " ended.");
            }
        }

        /// <summary>
        /// Owns the socket for one session; the using declarations close it and the linked token
        /// source when the method returns.
        /// </summary>
        async Task RunOneSessionAsync(CancellationToken ct, SemaphoreSlim requeryTrigger)
        {
            using var udp = new UdpClient(AddressFamily.InterNetwork);
            // Must be set before Bind so the socket can share port 5353 with other mDNS listeners
            // on the same host.
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Any, MDNS_PORT));

            var mcast = IPAddress.Parse(MDNS_ADDRESS);

            // The same address list drives both the per-interface joins and the per-interface
            // sends.
            var localAddrs = GetActiveIPv4Addresses();
            int joined = 0;
            foreach (var addr in localAddrs)
            {
                try
                {
                    udp.JoinMulticastGroup(mcast, addr);
                    joined++;
                    QEDebug.Log.Info($"[mDNS] Joined {m_ServiceName} on {addr}");
                }
                catch (Exception ex)
                {
                    QEDebug.Log.Warning($"[mDNS] Join {m_ServiceName} on {addr} failed: {ex.Message}");
                }
            }
            // With no interface joined explicitly, the group is joined on the system default
            // interface; an exception here ends the session through ListenLoop's handler.
            if (joined == 0)
            {
                udp.JoinMulticastGroup(mcast);
                QEDebug.Log.Warning("[mDNS] Joined " + m_ServiceName + " on default interface only.");
            }

            var endPoint = new IPEndPoint(mcast, MDNS_PORT);
            var query = BuildPtrQuery(m_ServiceName);

            // Cancelled by Stop through ct, by the sender task when it exits, or after the receive
            // loop ends; either side stopping stops the other.
            using var sessionCts = CancellationTokenSource.CreateLinkedTokenSource(ct);

            // Query sender on a background task; sends one query per re-query trigger.
            var senderTask = Task.Run(async () =>
            {
                try
                {
                    while(true)
                    {
                        // Each wait consumes one count of the trigger, so every Release from Start
                        // or Rescan yields exactly one query.
                        await requeryTrigger.WaitAsync(sessionCts.Token);
                        await SendQueryOnAllInterfacesAsync(udp, query, endPoint, localAddrs, ct);
                        
                        // small post-query tail before waiting for the next trigger
                        try { await Task.Delay(TAIL_LISTEN_MS, ct); } catch { }
                    }
                }
                catch (OperationCanceledException) { /* expected */ }
                finally { try { sessionCts.Cancel(); } catch { } }
            }, ct);

            // Every received datagram on the port is parsed, including traffic for other services,
            // since filtering happens in ParseResponse.
            while (!sessionCts.IsCancellationRequested)
            {
                System.Net.Sockets.UdpReceiveResult r;
                try
                {
                    // Any receive failure other than cancellation ends the session rather than
                    // retrying.
                    r = await udp.ReceiveAsync(sessionCts.Token);
                }
                catch (OperationCanceledException) { break; }
                catch (Exception e)
                {
                    QEDebug.Log.Warning("[mDNS] Receive for " + m_ServiceName + " failed: " + e.Message);
                    break;
                }

                // Parsing runs on the receive loop, so a slow parse delays the next receive.
                try { ParseResponse(r.Buffer); }
                catch (Exception e)
                {
                    QEDebug.Log.Warning("[mDNS] Parse for " + m_ServiceName + " failed: " + e.Message);
                    // keep listening; a single malformed packet must not kill the session
                }
            }

            // Cancelling unblocks the sender's WaitAsync; its exceptions are swallowed because the
            // session is over either way.
            try { sessionCts.Cancel(); } catch { }
            try { await senderTask; } catch { }
        }

        /// <summary>
        /// Sends the mDNS query once through each active local IPv4 interface,
        /// or through the default interface when none is known.
        /// </summary>
        static async Task SendQueryOnAllInterfacesAsync(UdpClient udp, byte[] query, IPEndPoint endPoint, List<IPAddress> localAddrs, CancellationToken ct)
        {
            // Returns without sending when the session is already being stopped.
            if (ct.IsCancellationRequested) return;

            try
            {
                // Mirror the join-all strategy: one send per joined interface.
                if (localAddrs.Count > 0)
                {
                    foreach (var addr in localAddrs)
                    {
                        try
                        {
                            // Selects the outgoing interface for the following send; the option
                            // stays on the shared socket after the loop, holding the last address
                            // used.
                            udp.Client.SetSocketOption(
                                SocketOptionLevel.IP,
                                SocketOptionName.MulticastInterface,
                                addr.GetAddressBytes());

                            // A failure on one interface is logged and the loop moves on, so one
                            // bad adapter does not block queries on the others.
                            await udp.SendAsync(query, query.Length, endPoint);
                        }
                        catch (Exception ex)
                        {
                            QEDebug.Log.Warning($"[mDNS] Send via {addr} failed: {ex.Message}");
                        }
                    }
                }
                else
                {
                    // No interface was found, so the packet goes out on whatever interface the
                    // system picks for multicast.
                    await udp.SendAsync(query, query.Length, endPoint);
                }
                QEDebug.Log.Info("[mDNS] Query sent.");
            }
            catch (Exception e)
            {
                QEDebug.Log.Warning("[mDNS] Query send failed: " + e.Message);
            }
        }
        /// <summary>
        /// Returns an empty list rather than throwing when enumeration fails, which sends callers
        /// down their default-interface paths.
        /// </summary>
        static List<IPAddress> GetActiveIPv4Addresses()
        {
            var list = new List<IPAddress>();
            try
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Down, loopback and non-multicast adapters are skipped because they cannot
                    // carry mDNS traffic to other devices.
                    if (nic.OperationalStatus != OperationalStatus.Up) continue;
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                    if (!nic.SupportsMulticast) continue;

                    foreach (var addrInfo in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (addrInfo.Address.AddressFamily != AddressFamily.InterNetwork)
                            continue;
                        
                        // An interface with several IPv4 addresses contributes each of them, so it
                        // is joined and queried once per address.
                        list.Add(addrInfo.Address);
                    }
                }
            }
            catch (Exception e)
            {
                QEDebug.Log.Warning("[mDNS] Enumerate NICs failed: " + e.Message);
            }
            return list;
        }

        // ===== DNS message builders / parsers =====

        static byte[] BuildPtrQuery(string serviceName)
        {
            // Builds a plain query with a zero header apart from one question; for
            // "_nanoleafapi._tcp.local" the labels are 12, 4 and 5 bytes, giving 12 + 25 + 4 = 41
            // bytes in total.
            using var ms = new System.IO.MemoryStream();
            // ID=0, flags=0
            ms.Write(new byte[] { 0x00, 0x00, 0x00, 0x00 }, 0, 4);
            // QDCount=1, ANCount=0, NSCount=0, ARCount=0
            ms.Write(new byte[] { 0, 1, 0, 0, 0, 0, 0, 0 }, 0, 8);

            // QNAME: "<serviceName>"
            foreach (var part in serviceName.Split('.'))
            {
                // Empty labels from a leading, trailing or doubled dot are dropped, since a zero
                // length byte would end the name early.
                if (part.Length == 0) continue;
                ms.WriteByte((byte)part.Length);
                // ASCII encoding replaces any non-ASCII character with '?', so the service name is
                // expected to be plain ASCII.
                var bytes = Encoding.ASCII.GetBytes(part);
                ms.Write(bytes, 0, bytes.Length);
            }
            ms.WriteByte(0); // root

            // QTYPE=PTR(12), QCLASS=IN(1)
            ms.Write(new byte[] { 0x00, 0x0C, 0x00, 0x01 }, 0, 4);

            // Built once per session and reused for every query that session sends.
            return ms.ToArray();
        }

        /// <summary>
        /// Extracts at most one instance per packet and merges it into m_PartialEntries; malformed
        /// data can throw, which the receive loop logs and survives.
        /// </summary>
        void ParseResponse(byte[] data)
        {
            // Anything shorter than the 12-byte DNS header is ignored.
            if (data.Length < 12) return;

            int pos = 12;
            // Section counts are big-endian 16-bit values at header offsets 4 through 11.
            int questions = (data[4] << 8) | data[5];
            int answers = (data[6] << 8) | data[7];
            int authority = (data[8] << 8) | data[9];
            int additional = (data[10] << 8) | data[11];

            // Skip QNAME + QTYPE + QCLASS in the question section.
            for (int i = 0; i < questions; i++)
            {
                // Each question is a name followed by 4 bytes of QTYPE and QCLASS, which are
                // skipped.
                SkipName(data, ref pos);
                pos += 4;
            }

            // Parse answer / authority / additional records.
            string host = string.Empty;
            string instanceName = string.Empty;
            // Host name → IPv4 address from A records.
            var aRecords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // SRV ports, TXT models and firmware versions, keyed by record name.
            var instancePorts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var instanceModels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var instanceFw = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Answer, authority and additional sections are walked as one run, since all three
            // share the same record layout.
            int totalRecords = answers + authority + additional;
            for (int i = 0; i < totalRecords; i++)
            {
                // Stops early instead of reading past the buffer when the counts promise more
                // records than the packet holds.
                if (pos + 10 > data.Length) break; // minimal record: name ptr (2) + type(2) + class(2) + ttl(4) + rdlen(2)

                // Decompresses the owner name and leaves pos at the fixed fields that follow it.
                string name = ReadName(data, ref pos);
                if (pos + 10 > data.Length) break;

                int type = (data[pos] << 8) | data[pos + 1];
                pos += 2;
                pos += 2; // class
                pos += 4; // TTL
                int rdLength = (data[pos] << 8) | data[pos + 1];
                pos += 2;

                int rdataStart = pos;
                // True when the owner name is a child of the service, such as "X.<service>", which
                // marks SRV and TXT records worth keeping.
                bool isOurInstance = name.EndsWith("." + m_ServiceName, StringComparison.OrdinalIgnoreCase);

                switch (type)
                {
                    case 12: // PTR - service instance name
                        {
                            int p = rdataStart;
                            // Reads from a copy of the position so pos is only moved by the
                            // rdLength jump at the end of the loop.
                            string ptrTarget = ReadName(data, ref p);
                            // Heuristic: PTR points to our service
                            if (ptrTarget.EndsWith("." + m_ServiceName, StringComparison.OrdinalIgnoreCase) ||
                                ptrTarget.Equals(m_ServiceName, StringComparison.OrdinalIgnoreCase))
                                instanceName = ptrTarget;
                            // If several PTR records match, the last one read becomes the packet's
                            // instance name.
                            break;
                        }
                    // SRV RDATA is priority, weight and port, two bytes each, so the port sits at
                    // offsets 4 and 5; bytes 0x3E 0x95 give 62 * 256 + 149 = 16021.
                    case 33: // SRV - service location (port)
                        if (isOurInstance && rdLength >= 6)
                        {
                            instancePorts[name] = (data[rdataStart + 4] << 8) | data[rdataStart + 5];
                        }
                        break;
                    // A records are kept for any host name, not just ours, and matched to the
                    // instance later.
                    case 1: // A - IPv4 address
                        if (rdLength == 4)
                        {
                            string ip = $"{data[rdataStart]}.{data[rdataStart + 1]}.{data[rdataStart + 2]}.{data[rdataStart + 3]}";
                            // Keyed by host name, so a repeated A record for the same host keeps
                            // the last address.
                            aRecords[name] = ip;
                        }
                        break;
                    case 16: // TXT - metadata (md=model, srcvers=firmware)
                        if (isOurInstance)
                        {
                            int p = rdataStart;
                            // TXT RDATA is a series of length-prefixed strings.
                            // Walk every segment until we consume RDLENGTH bytes.
                            while (p < rdataStart + rdLength)
                            {
                                // Each TXT segment starts with a one-byte length, for example 0x05
                                // followed by "md=AB" yields the model "AB".
                                int len = data[p++];
                                // A zero-length segment or one running past RDATA ends the walk;
                                // segments already read are kept.
                                if (len <= 0 || p + len > rdataStart + rdLength) break;
                                var s = Encoding.UTF8.GetString(data, p, len);
                                p += len;
                                if (s.StartsWith("md=", StringComparison.OrdinalIgnoreCase))
                                    instanceModels[name] = s.Substring(3);
                                else if (s.StartsWith("srcvers=", StringComparison.OrdinalIgnoreCase))
                                    instanceFw[name] = s.Substring(8);
                            }
                        }
                        break;
                }
                // Jumps by the declared RDATA length whatever the type, which keeps the walk
                // aligned past unknown records and partly parsed ones.
                pos = rdataStart + rdLength;
            }

            // Resolve port / model / firmware for the instance.
            int port = 0;
            string model = string.Empty;
            string fw = string.Empty;
            // With a PTR answer, port, model and firmware are looked up under that instance name;
            // missing values stay 0 or empty.
            if (!string.IsNullOrEmpty(instanceName))
            {
                instancePorts.TryGetValue(instanceName, out port);
                instanceModels.TryGetValue(instanceName, out var m);
                instanceFw.TryGetValue(instanceName, out var f);
                model = m ?? string.Empty;
                fw = f ?? string.Empty;
            }
            else if (instancePorts.Count == 1 && instanceModels.Count <= 1)
            {
                var only = instancePorts.First();
                instanceName = only.Key;
                port = only.Value;
                if (instanceModels.TryGetValue(only.Key, out var m)) model = m;
                if (instanceFw.TryGetValue(only.Key, out var f)) fw = f;
            }

            // Match A-record host.
            if (aRecords.Count == 1)
                host = aRecords.Values.First();
            else if (aRecords.Count > 1)
            {
                // Pick the A record whose name matches the instance name
                foreach (var kv in aRecords)
                    if (!string.IsNullOrEmpty(instanceName) &&
                        instanceName.StartsWith(kv.Key.Split('.')[0], StringComparison.OrdinalIgnoreCase))
                    {
                        host = kv.Value;
                        break;
                    }
                // No name matched, so the first address in dictionary enumeration order is used.
                if (string.IsNullOrEmpty(host))
                    host = aRecords.Values.First();
            }

            // Store or update partial entry.
            Record? foundRecord = null;
            lock (m_Lock)
            {
                // The instance name from this packet is the normal key for merging.
                string key = instanceName;
                // A packet with addresses but no instance name is tied to an existing entry whose
                // host appears among those addresses.
                if (string.IsNullOrEmpty(key) && aRecords.Count > 0)
                    key = m_PartialEntries.Keys.FirstOrDefault(k =>
                        m_PartialEntries[k].Host != string.Empty &&
                        aRecords.ContainsValue(m_PartialEntries[k].Host)) ?? string.Empty;
                // Nothing identifies an instance, so the packet contributes nothing.
                if (string.IsNullOrEmpty(key)) return;

                if (!m_PartialEntries.TryGetValue(key, out var entry))
                {
                    entry = new Entry { InstanceName = key };
                    m_PartialEntries[key] = entry;
                }
                // Only non-empty values overwrite, so a later packet lacking a field never erases
                // what an earlier one supplied.
                if (!string.IsNullOrEmpty(host)) entry.Host = host;
                if (port > 0) entry.Port = port;
                if (!string.IsNullOrEmpty(model)) entry.Model = model;
                if (!string.IsNullOrEmpty(fw)) entry.FirmwareVersion = fw;

                // Once an entry is complete, every later packet that updates it passes this check
                // and raises the event again.
                if (!entry.IsComplete) return;

                // Copied while m_Lock is held so the handler gets a consistent snapshot that later
                // packets cannot change.
                foundRecord = new Record
                {
                    InstanceName = entry.InstanceName,
                    Host = entry.Host,
                    Port = entry.Port,
                    Model = entry.Model,
                    FirmwareVersion = entry.FirmwareVersion
                };
            }

            // Raised on the thread pool after the lock is released, so handlers neither block the
            // receive loop nor run while m_Lock is held.
            if (foundRecord != null)
                ThreadPool.QueueUserWorkItem(_ => OnRecordFound?.Invoke(foundRecord));
        }

        // ===== Name encoding helpers =====

        /// <summary>DNS name decompression: follows pointers, returns decoded dot-separated name.</summary>
        static string ReadName(byte[] data, ref int pos)
        {
            // Decodes a possibly compressed DNS name and returns its labels joined with dots.
            var sb = new StringBuilder();
            // After the first pointer jump, the caller's position must end two bytes past that
            // pointer rather than at the end of the pointed-to name.
            bool jumped = false;
            int saved = pos;
            int guard = 0;

            while (pos < data.Length)
            {
                int len = data[pos];
                // A zero length byte is the root label and ends the name.
                if (len == 0) { pos++; break; }
                if ((len & 0xC0) == 0xC0)
                {
                    // compression pointer
                    if (pos + 1 >= data.Length) break;
                    // The low 14 bits of the two bytes form an offset from the start of the
                    // message; 0xC0 0x0C points to offset 12, the first byte after the header.
                    int off = ((len & 0x3F) << 8) | data[pos + 1];
                    if (!jumped) { saved = pos + 2; jumped = true; }
                    pos = off;
                    // Caps jumps at about 20 so a pointer cycle cannot loop forever; the name read
                    // so far is returned.
                    if (++guard > 20) break; // defend against loops
                    continue;
                }
                pos++;
                // A label running past the buffer ends decoding with what was read so far.
                if (pos + len > data.Length) break;
                if (sb.Length > 0) sb.Append('.');
                sb.Append(Encoding.ASCII.GetString(data, pos, len));
                pos += len;
            }

            // Restores the position just past the first pointer when one was followed.
            if (jumped) pos = saved;
            return sb.ToString();
        }

        /// <summary>
        /// Moves past a name without decoding it; a compression pointer is always two bytes and
        /// ends the name, so it is never followed.
        /// </summary>
        static void SkipName(byte[] data, ref int pos)
        {
            while (pos < data.Length)
            {
                int len = data[pos];
                if (len == 0) { pos++; return; }
                if ((len & 0xC0) == 0xC0) { pos += 2; return; }
                // Skips the length byte and the label bytes; an overlong length pushes pos past
                // the buffer, and the loop then exits.
                pos += 1 + len;
            }
        }

        // Default Nanoleaf REST port; mDNS SRV records will override this when available.
        private const int DEFAULT_NANOLEAF_API_PORT = 16021;
    }
}
