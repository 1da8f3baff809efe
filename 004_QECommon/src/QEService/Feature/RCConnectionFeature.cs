/*
 * Publishes the remote-control host's network identity over IPC and keeps it current as the
 * machine's IPv4 address, the pairing state and the power state change. Register seeds the stored
 * QR-code and connection profiles and binds the status, connection-info, QR-code and disconnect
 * properties to the IPC channel. Start wires RCManager events and the retry timer, then starts IPC
 * and the message processor. Network, timer, power and pairing callbacks funnel through
 * ExecuteOnMessageThread or the message owner into InvalidateIPAddress, which rebuilds the
 * RCManager on an address change. A shared lock guards the retry counter, the timer and the cached
 * address.
 */
#define QE_DEBUG_L1

using System;
using System.Linq;
using System.Text.Json;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Timers;
using System.Threading;
using System.Diagnostics;

using QuantumApp.Feature;

namespace QEService.Feature
{
    internal class RCConnectionFeature
    {
        /// <summary>
        /// Serves the remote-control connection properties and also handles the disconnect command
        /// through the explicitly implemented OnExecute.
        /// </summary>
        public class Service : QECommon.ICommandListened<QECommon.RCDisconnectProp>
        {
            /// <summary>
            /// Port advertised in the host info until RCManager reports a different server port
            /// through OnServerPortChanged.
            /// </summary>
            private const ushort LISTENED_PORT = 57120;
            private const int QUERY_IP_INTERVAL = 3000; // 3000ms
            /// <summary>
            /// Timer ticks allowed per refresh cycle before retrying stops; with the 3000 ms
            /// interval this gives about a 30 second window.
            /// </summary>
            private const int REQUERY_IP_MAX_TIMES = 10;

            private readonly QECommon.MessageOwner m_MessageOwner = null;
            private readonly RCManager m_RCManager = null;
            private readonly QECommon.RCQRCodeInfoProf m_RCQRCodeInfoProf = new();
            private readonly QECommon.RCConnectionInfoProf m_RCConnectionInfoProf = new();
            private readonly QECommon.AsyncServiceIPC m_IPC;
            /// <summary>
            /// Counts retry ticks since the last FocusRefreshIPAddress, which resets it to zero;
            /// guarded by m_NetWorkLock.
            /// </summary>
            private int m_QueryIPTimerCount = 0;
            /// <summary>
            /// Address the RCManager was last activated with; an empty IP means no active manager,
            /// and Deactive clears it.
            /// </summary>
            private QE_HOST_CONNECTION_INFO m_ConnectionInfo = new();
            private readonly QECommon.RCStatusProp.Service m_RCStatusProp = new();
            private readonly QECommon.RCConnectionInfoProp.Service m_RCConnectionInfoProp = new();
            private readonly QECommon.RCQRCodeInfoProp.Service m_RCQRCodeInfoProp = new();
            private readonly QECommon.RCDisconnectProp.Service m_RCDisconnectProp = new();
            private readonly QECommon.MessageProcessor m_MessageProcessor = new();
            /// <summary>
            /// Guards the retry counter, the timer and m_ConnectionInfo; InvalidateIPAddress calls
            /// Deactive while holding it, which works because C# locks are re-entrant on the same
            /// thread.
            /// </summary>
            private readonly object m_NetWorkLock = new();
            /// <summary>
            /// Starts in the wake state, so a first wake notification is treated as no change and
            /// does not force a refresh.
            /// </summary>
            private QEMISC.QEPowerState m_PowerState = QEMISC.QEPowerState.POWER_WEAKUP;
            private readonly System.Timers.Timer m_QueryIPTimer = new System.Timers.Timer();
            private readonly HostInfo m_HostInfo = new HostInfo();

            /// <summary>
            /// The message owner and the IPC wrapper share one message processor, so queued work
            /// and IPC traffic are handled by the same worker.
            /// </summary>
            public Service(RCManager rcManger)
            {
                m_MessageOwner = new(m_MessageProcessor);
                m_RCManager = rcManger;
                m_IPC = new(m_MessageProcessor);
            }

            /// <summary>
            /// Builds the initial host info once and uses that same object as the server host in
            /// both the QR-code profile and the connection-info profile.
            /// </summary>
            public void Register(QECommon.IProfile profile)
            {

                // Uid takes the current tick count, so each registration yields a new identifier.
                QECommon.RC_HOST_INFO hostInfo = new()
                {
                    Uid = DateTime.Now.Ticks,
                    Port = LISTENED_PORT,
                    Name = System.Environment.MachineName,
                    Uuid = m_HostInfo.GetUUID()
                };

                QECommon.RC_QR_CODE_INFO qrCodeInfo = new()
                {
                    HostInfo = hostInfo
                };
                m_RCQRCodeInfoProf.Register(profile, qrCodeInfo, null, false);

                QECommon.RC_CONNECTION_INFO connInfo = new();
                connInfo.ClientHostInfo = new();
                connInfo.ServerHostInfo = hostInfo;
                m_RCConnectionInfoProf.Register(profile, connInfo, null, false);

                m_RCStatusProp.Register(
                    m_IPC, 
                    null,
                    new QECommon.REMOTE_CONTROL_STATUS{ Value = QECommon.RemoteControlStatus.IDLE }
                );

                m_RCConnectionInfoProp.Register(
                    m_IPC,
                    null,
                    new QECommon.RC_CONNECTION_INFO {}
                );

                // Only the QR-code property is registered with a change callback, so writes from
                // the IPC side reach OnQRCodeInfoChanged.
                m_RCQRCodeInfoProp.Register( 
                    m_IPC, 
                    OnQRCodeInfoChanged,
                    null,
                    new QECommon.STRING { }
                );

                m_RCDisconnectProp.Register( m_IPC, this );
            }

            /// <summary>
            /// Unbinds the IPC properties in the reverse of their registration order, then releases
            /// the two profiles.
            /// </summary>
            public void Unregister()
            {
                m_RCDisconnectProp.Unregister(m_IPC);
                m_RCQRCodeInfoProp.Unregister(m_IPC);
                m_RCConnectionInfoProp.Unregister(m_IPC);
                m_RCStatusProp.Unregister(m_IPC);
                m_RCConnectionInfoProf.Unregister();
                m_RCQRCodeInfoProf.Unregister();
            }

            /// <summary>
            /// Returns false when either the IPC channel or the message processor fails to start,
            /// after detaching every handler it attached so a later Start does not subscribe twice.
            /// </summary>
            public bool Start(QEIPC.Service ipcService)
            {
                m_MessageOwner.EnableOwner();
                // Queued before the processor starts, so the initial status, QR code and
                // connection info are announced from the worker thread.
                m_MessageOwner.AsyncExecute(NotifyCurrentState);
                
                {
                    m_RCManager.OnPortChangedHandle += OnServerPortChanged;
                    m_RCManager.OnPairStatusChangedHandle += OnPairStatusChanged;
                    m_RCManager.OnPairSuccessInfoHandle += OnPairSuccessInfo;
                }

                {
                    m_QueryIPTimer.Elapsed += OnDetectedIPTimeout!;
                    m_QueryIPTimer.Interval = QUERY_IP_INTERVAL;
                }

                if (!m_IPC.Start(ipcService, "QE_RC_CONNECTION"))
                {
                    QEDebug.Log.Error("[RC] Service IPC start failed. QE_RC_CONNECTION");
                    m_QueryIPTimer.Elapsed -= OnDetectedIPTimeout!;

                    m_RCManager.OnPortChangedHandle -= OnServerPortChanged;
                    m_RCManager.OnPairStatusChangedHandle -= OnPairStatusChanged;
                    m_RCManager.OnPairSuccessInfoHandle -= OnPairSuccessInfo;
                    m_MessageOwner.DisableOwner();
                    return false;
                }

                // If the processor fails after IPC succeeded, the IPC channel is also stopped
                // before the handlers are detached.
                if (!m_MessageProcessor.Start())
                {
                    QEDebug.Log.Error("[RC] Message processor start failed.");
                    m_IPC.Stop();

                    m_QueryIPTimer.Elapsed -= OnDetectedIPTimeout!;
                    
                    m_RCManager.OnPortChangedHandle -= OnServerPortChanged;
                    m_RCManager.OnPairStatusChangedHandle -= OnPairStatusChanged;
                    m_RCManager.OnPairSuccessInfoHandle -= OnPairSuccessInfo;
                    m_MessageOwner.DisableOwner();
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Removes the network listener and timer first so no new refresh is queued, then tears
            /// down IPC, events and the processor, and finally destroys the RCManager.
            /// </summary>
            public void Stop()
            {
                StopLocalIPAddressListener();
                m_QueryIPTimer.Stop();
                m_QueryIPTimer.Elapsed -= OnDetectedIPTimeout!;
                if (m_IPC.IsStarted())
                {
                    m_IPC.Stop();
                }

                m_RCManager.OnPortChangedHandle -= OnServerPortChanged;
                m_RCManager.OnPairStatusChangedHandle -= OnPairStatusChanged;
                m_RCManager.OnPairSuccessInfoHandle -= OnPairSuccessInfo;

                if (m_MessageProcessor.IsStarted())
                {
                    m_MessageProcessor.Stop(false);
                }

                m_MessageOwner.DisableOwner();
                m_RCManager.Destroy();
            }

            /// <summary>
            /// Writes the new IP, UUID and machine name into the stored connection info, copies
            /// that server host into the QR-code profile, and creates the RCManager from the
            /// connection info serialized as JSON. On a false return the profiles already hold the
            /// new address, but the caller leaves m_ConnectionInfo unchanged.
            /// </summary>
            private bool Active(QE_HOST_CONNECTION_INFO info)
            {
                var connInfo = m_RCConnectionInfoProf.Get();
                connInfo.ServerHostInfo.Uuid = m_HostInfo.GetUUID();
                connInfo.ServerHostInfo.IPAddress = info.IP;
                connInfo.ServerHostInfo.Name = System.Environment.MachineName;
                m_RCConnectionInfoProf.Set(connInfo);

                var qrcode = m_RCQRCodeInfoProf.Get();
                qrcode.HostInfo = connInfo.ServerHostInfo;
                m_RCQRCodeInfoProf.Set(qrcode);

                string json = JsonSerializer.Serialize(connInfo);
                if (!m_RCManager.Create(json))
                {
                    QEDebug.Log.Warning("[RC] Create RC manager failed.");
                    return false;
                }

                // The IP comes from a unicast IPv4 address found by GetDefaultConnectionInfo, so
                // it is expected to parse.
                QEDebug.QE.Verify(IPAddress.TryParse(info.IP, out IPAddress? ip));
                QEDebug.QE.Verify(ip != null);
                OnLocalActivate();

                return true;
            }

            /// <summary>
            /// Runs a non-forced refresh, so a manager already active on the same address is left
            /// alone.
            /// </summary>
            public void TryActive()
            {
                ExecuteOnMessageThread(() => {
                    FocusRefreshIPAddress(false);
                });
            }

            /// <summary>
            /// Clears the cached IP under the lock so the next InvalidateIPAddress treats the host
            /// as inactive and calls Active again.
            /// </summary>
            private void Deactive()
            {
                lock (m_NetWorkLock)
                {
                    m_QueryIPTimer.Stop();
                    m_ConnectionInfo.IP = string.Empty;
                }
                m_RCManager.Destroy();
            }
            
            /// <summary>
            /// Refreshes the address first, then subscribes to address-change events so later
            /// changes trigger their own refresh.
            /// </summary>
            public void EnableNetwork()
            {
                ExecuteOnMessageThread(delegate
                {
                    FocusRefreshIPAddress(false);
                    StartLocalIPAddressListener();
                });
            }

            /// <summary>
            /// Unsubscribes before deactivating so an address-change event cannot reactivate the
            /// manager right away.
            /// </summary>
            public void DisableNetwork()
            {
                ExecuteOnMessageThread(delegate
                {
                    StopLocalIPAddressListener();
                    Deactive();
                });
            }

            /// <summary>
            /// Keeps the advertised port in both profiles in step with the port RCManager actually
            /// listens on; no property notification is sent here.
            /// </summary>
            private void OnServerPortChanged(ushort port)
            {
                ExecuteOnMessageThread(() => {
                    var connInfo = m_RCConnectionInfoProf.Get();
                    connInfo.ServerHostInfo.Port = port;
                    m_RCConnectionInfoProf.Set(connInfo);

                    var qrcode = m_RCQRCodeInfoProf.Get();
                    qrcode.HostInfo = connInfo.ServerHostInfo;
                    m_RCQRCodeInfoProf.Set(qrcode);
                });
            }

            /// <summary>
            /// Maps RCManager's integer pair status onto the published status. For example,
            /// PAIRED_OFFLINE becomes OFFLINE, and UNPAIR also clears the stored client and token.
            /// </summary>
            private void OnPairStatusChanged(int status)
            {
                m_MessageOwner.AsyncExecute(delegate
                {
                    QECommon.RemoteControlStatus target = QECommon.RemoteControlStatus.IDLE;
                    switch ((QERC.QERCPairStatus)status)
                    {
                        case QERC.QERCPairStatus.UNPAIR:
                            target = QECommon.RemoteControlStatus.IDLE;
                            ResetPairInfo();
                            break;
                        case QERC.QERCPairStatus.PAIRED:
                            target = QECommon.RemoteControlStatus.PAIRED;
                            break;
                        case QERC.QERCPairStatus.PAIRED_OFFLINE:
                            target = QECommon.RemoteControlStatus.OFFLINE;
                            break;
                        // An unknown value leaves the target at IDLE, so IDLE is still published
                        // after the warning.
                        default:
                            QEDebug.Log.Warning($"Unexpected status.{status}");
                            break;
                    }
                    
                    m_RCStatusProp.Notify( new QECommon.REMOTE_CONTROL_STATUS { Value = target } );
                });
            }
            
            /// <summary>
            /// Receives the paired connection info as JSON, stores it, publishes it and echoes it
            /// back to RCManager, all on the worker thread.
            /// </summary>
            private void OnPairSuccessInfo(string info)
            {
                m_MessageOwner.AsyncExecute(delegate
                {
                    var connInfo = JsonSerializer.Deserialize<QECommon.RC_CONNECTION_INFO>(info);

                    m_RCConnectionInfoProf.Set(connInfo);
                    m_RCConnectionInfoProp.Notify(connInfo);
                    m_RCManager.RespPairedInfo(connInfo);
                });
            }

            /// <summary>
            /// Keeps the server host but drops the client host and sets the token to zero, which
            /// NotifyCurrentState later reads as unpaired.
            /// </summary>
            private void ResetPairInfo()
            {
                QECommon.RC_CONNECTION_INFO connInfo = m_RCConnectionInfoProf.Get();
                connInfo.ClientHostInfo = new();
                connInfo.Token = 0;
                m_RCConnectionInfoProf.Set(connInfo);
                m_RCConnectionInfoProp.Notify(connInfo);
            }

            /// <summary>
            /// Stops any running retry cycle and tries the address once; the timer is started only
            /// when that attempt fails, and each later tick retries.
            /// </summary>
            private void FocusRefreshIPAddress(bool bForceRefresh = false)
            {
                lock (m_NetWorkLock)
                {
                    m_QueryIPTimerCount = 0;
                    m_QueryIPTimer.Stop();
                    if (!InvalidateIPAddress(bForceRefresh))
                    {
                        m_QueryIPTimer.Start();
                    }
                }
            }

            /// <summary>
            /// Runs on a timer thread, so the retry is moved onto the message thread before it
            /// touches shared state.
            /// </summary>
            private void OnDetectedIPTimeout(object sender, EventArgs e)
            {

                ExecuteOnMessageThread(delegate
                {
                    lock (m_NetWorkLock)
                    {
                        m_QueryIPTimerCount++;
                        QEDebug.Log.Info($"[RC] Retry query local IP address, retry times={m_QueryIPTimerCount}");
                        // Tick N sets the count to N; ticks 1 to 9 retry and restart the timer on
                        // failure, while tick 10 stops without querying. Any success also stops
                        // the timer and resets the count.
                        if (m_QueryIPTimerCount < REQUERY_IP_MAX_TIMES && !InvalidateIPAddress()) {
                            m_QueryIPTimer.Start();
                        } else {
                            m_QueryIPTimerCount = 0;
                            m_QueryIPTimer.Stop();
                        }
                    }
                });
            }

            /// <summary>
            /// Returns false when the platform throws PlatformNotSupportedException for
            /// address-change notification; the result is not used by EnableNetwork.
            /// </summary>
            private bool StartLocalIPAddressListener()
            {

                try
                {
                    NetworkChange.NetworkAddressChanged += OnNetworkChanged;
                }
                catch (PlatformNotSupportedException)
                {
                    QEDebug.Log.Warning("[RC] Network listener start failed.");
                    return false;
                }

                return true;
            }

            private void StopLocalIPAddressListener()
            {
                NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
            }

            /// <summary>
            /// Raised by the system on its own thread whenever any address changes; the handler
            /// only schedules a non-forced refresh.
            /// </summary>
            private void OnNetworkChanged(object sender, EventArgs e)
            {
                QEDebug.Log.Info("[RC] OnNetworkChanged");
                ExecuteOnMessageThread(delegate
                {
                    FocusRefreshIPAddress(false);
                });
            }

            /// <summary>
            /// Acts only on a real transition. On wake it forces a refresh, which rebuilds the
            /// manager even when the IP is unchanged.
            /// </summary>
            public void OnPowerStateChanged(QEMISC.QEPowerState eState)
            {
                ExecuteOnMessageThread(delegate
                {
                    QEDebug.Log.Info($"[RC] OnPowerStateChanged state={eState}, current={m_PowerState}");
                    if (eState != m_PowerState)
                    {
                        m_PowerState = eState;
                        if (eState == QEMISC.QEPowerState.POWER_WEAKUP)
                        {
                            FocusRefreshIPAddress(bForceRefresh: true);
                        }
                    }
                });
            }

            /// <summary>
            /// Returns true when the manager is active on the current default address, whether it
            /// was just activated or already was, and false when no usable address exists or
            /// activation fails. Callers use false to keep the retry timer running.
            /// </summary>
            private bool InvalidateIPAddress(bool bForceRefresh = false)
            {

                lock (m_NetWorkLock)
                {
                    // Losing the default address tears down any active manager, so clients are not
                    // shown a stale IP.
                    if (!GetDefaultConnectionInfo(out QE_HOST_CONNECTION_INFO info))
                    {
                        Deactive();
                        return false;
                    }

                    if (string.IsNullOrEmpty(m_ConnectionInfo.IP))
                    {
                        if (Active(info))
                        {
                            m_ConnectionInfo = info;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (bForceRefresh || info.IP != m_ConnectionInfo.IP)
                    {
                        // The old manager is destroyed before the new one is created, so at most
                        // one exists at a time.
                        Deactive();
                        if (Active(info))
                        {
                            m_ConnectionInfo = info;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            /// <summary>
            /// Publishes the current QR-code profile as a JSON string, queued onto the message
            /// owner.
            /// </summary>
            public void OnLocalActivate()
            {
                m_MessageOwner.AsyncExecute(delegate
                {
                    string qrCode = JsonSerializer.Serialize(m_RCQRCodeInfoProf.Get());
                    m_RCQRCodeInfoProp.Notify(new QECommon.STRING(qrCode));
                });
            }

            /// <summary>
            /// The IPC value's Name carries the QR-code info as JSON; it is stored in the profile
            /// without being broadcast again.
            /// </summary>
            private void OnQRCodeInfoChanged(in QECommon.STRING qrCode)
            {
                string value = qrCode.Name;
                QEDebug.Log.Info($"[RC] Update QRCode: {value}");

                var connInfo = JsonSerializer.Deserialize<QECommon.RC_QR_CODE_INFO>(value);
                m_RCQRCodeInfoProf.Set(connInfo);
            }

            /// <summary>
            /// Handles the disconnect command on the calling thread rather than through the message
            /// owner: it clears the pairing, publishes IDLE, and asks an existing manager to
            /// disconnect with unpairing.
            /// </summary>
            void QECommon.ICommandListened<QECommon.RCDisconnectProp>.OnExecute()
            {
                QECommon.RC_CONNECTION_INFO connInfo = m_RCConnectionInfoProf.Get();
                QEDebug.Log.Info($"[RC] Unpair: {connInfo.ClientHostInfo.IPAddress}:{connInfo.ClientHostInfo.Port}({connInfo.ClientHostInfo.Name})");
                
                ResetPairInfo();

                m_RCStatusProp.Notify(new QECommon.REMOTE_CONTROL_STATUS { Value = QECommon.RemoteControlStatus.IDLE });
                // Taken under the network lock so the manager cannot be destroyed or rebuilt by a
                // refresh between the check and the disconnect.
                lock (m_NetWorkLock)
                {
                    if (m_RCManager.IsCreated())
                    {
                        m_RCManager.Disconnect(bUnpair: true);
                    }
                }
            }

            /// <summary>
            /// Announces the stored state at start: a nonzero token means a pairing exists with no
            /// live link yet, so OFFLINE is published, and otherwise IDLE.
            /// </summary>
            private void NotifyCurrentState()
            {
                QECommon.RC_CONNECTION_INFO info = m_RCConnectionInfoProf.Get();
                QECommon.RemoteControlStatus status = QECommon.RemoteControlStatus.IDLE;
                if (info.Token != 0) {
                    status = QECommon.RemoteControlStatus.OFFLINE;
                }
                m_RCStatusProp.Notify( new QECommon.REMOTE_CONTROL_STATUS { Value = status });

                string qrCode = JsonSerializer.Serialize(m_RCQRCodeInfoProf.Get());
                m_RCQRCodeInfoProp.Notify(new QECommon.STRING(qrCode));
                m_RCConnectionInfoProp.Notify(info);
            }

            /// <summary>
            /// Runs the action inline when already on the worker thread or when the processor is
            /// not running, and queues it otherwise. Before Start, actions therefore run on the
            /// caller's thread.
            /// </summary>
            private void ExecuteOnMessageThread(Action action)
            {
                if (m_MessageProcessor.IsStarted())
                {
                    if (m_MessageOwner.IsWorkThread())
                    {
                        action();
                    } else {
                        m_MessageOwner.AsyncExecute(action);
                    }
                } else {
                    action();
                }

            }

            /// <summary>
            /// Picks the first IPv4 gateway on an up Ethernet or Wi-Fi interface with nonzero
            /// speed, finds the first such interface that owns that gateway, and returns its first
            /// IPv4 unicast address. On any failure, info is reset to its default and false is
            /// returned.
            /// </summary>
            static private bool GetDefaultConnectionInfo(out QE_HOST_CONNECTION_INFO info)
            {
                var gateway = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(ni => ni.OperationalStatus == OperationalStatus.Up 
                        && ni.Speed > 0 
                        && (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet 
                                || ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
                    .SelectMany(ni => ni.GetIPProperties().GatewayAddresses)
                    .FirstOrDefault(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork);

                if (gateway != null) {
                    // The interface list is read again, so the gateway is matched by address
                    // rather than by the interface that produced it.
                    var defInterface = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(ni => ni.OperationalStatus == OperationalStatus.Up 
                            && ni.Speed > 0 
                            && (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet 
                                    || ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
                        .FirstOrDefault(ni => ni.GetIPProperties().GatewayAddresses.Any( addr => addr.Address.Equals(gateway.Address) ));
                    if (defInterface != null) {
                        var unicastAddress = defInterface.GetIPProperties().UnicastAddresses
                            .FirstOrDefault(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork);
                        if (unicastAddress != null) {
                            info = new QE_HOST_CONNECTION_INFO { IP = unicastAddress.Address.ToString() };
                            if (defInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                                || defInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) {
                                var addrSplits = info.IP.Split('.');
                                if (addrSplits.Length != 4 || (addrSplits[0] == "169" && addrSplits[1] == "254")) {
                                    QEDebug.Log.Warning("[RC] Get default connnection info failed, invalid ipv4 address=" + info.IP);
                                    info = new();
                                    return false;
                                }
                                return true;
                            } else {
                                QEDebug.Log.Warning("[RC] Get default connnection info failed, invalid network interface type=" + defInterface.NetworkInterfaceType);
                                return false;
                            }
                        } else {
                            QEDebug.Log.Warning("[RC] Get default connnection info failed, default ipv4 is not found.");
                        }
                    } else {
                        QEDebug.Log.Warning("[RC] Get default connnection info failed, default interface is not found.");
                    }
                } else {
                    QEDebug.Log.Warning("[RC] Get default connnection info failed, default gateway is not found.");
                }

                info = new();
                return false;
            }

            /// <summary>
            /// Runs netsh wlan show interfaces and returns the value of the first SSID line, or an
            /// empty string when there is none or the process fails.
            /// </summary>
            static private string GetSSID()
            {
                try
                {
                    Process process = new()
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = "netsh",
                            Arguments = "wlan show interfaces",
                            RedirectStandardOutput = true,
                            UseShellExecute = false,
                            CreateNoWindow = true
                        }
                    };

                    process.Start();
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    foreach (var line in output.Split('\n'))
                    {
                        // The BSSID check skips lines that contain SSID only as part of BSSID, so
                        // the network name is read rather than the access point's hardware
                        // address.
                        if (line.Contains("SSID") && !line.Contains("BSSID"))
                        {
                            return line.Split(':')[1].Trim();
                        }
                    }

                    QEDebug.Log.Warning($"[RC] Get SSID failed, not connect to wifi.");
                    return "";
                }
                catch (Exception ex)
                {
                    QEDebug.Log.Warning($"[RC] Get SSID exception={ex.Message}");
                    return "";
                }
            }
        };

        /// <summary>
        /// Holds only the IPv4 address as a string; an empty or null value means no active
        /// connection.
        /// </summary>
        public struct QE_HOST_CONNECTION_INFO
        {
            public string IP;
        };
    }
}
