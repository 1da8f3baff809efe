/*
 * Implements pairing, unpairing and background online monitoring of one Nanoleaf product through
 * the shared NanoleafManager, leaving storage of connection details and the online check to
 * subclasses via abstract hooks. Connect finds the device, pairs for an auth token, stores host,
 * port and token through OnConnect and starts a watch loop. That loop polls every WATCH_INTERVAL,
 * reports status through the factory callbacks and delays offline reports until several failed
 * polls. One connect and one watch cancellation source are swapped and cleared under a single
 * lock, so a newer operation cancels an older one and an older one cannot clear a newer one's
 * source.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QECommon;
using PRODUCT_INFO = QECommon.GameCentricLighting.PRODUCT_INFO;
using QECommon.GameCentricLighting;
using static QECommon.GameCentricLighting.ProductManagement;
using QECommon.Nanoleaf;
using DeviceStatus = QECommon.GameCentricLighting.DeviceStatus;

namespace QEService.Feature.Nanoleaf
{
    public abstract class NanoleafProductBase : ICentricLightingPairedProduct, ICentricLightingProduct
    {

        /// <summary>
        /// Bounds pairing, the background unpair request and the blocking waits in derived classes.
        /// </summary>
        protected static readonly TimeSpan PAIR_TIMEOUT = TimeSpan.FromSeconds( 3 );
        protected static readonly TimeSpan WATCH_INTERVAL = TimeSpan.FromSeconds( 3 );

        /// <summary>
        /// Offline is reported only after this many offline polls in a row: polls offline, offline,
        /// offline report on the third, about 6 s after the first; any online poll in between
        /// resets the count.
        /// </summary>
        const int OFFLINE_FAILURE_THRESHOLD = 3;

        protected readonly NanoleafManager m_Manager;
        protected readonly PRODUCT_INFO m_ProductInfo;

        private readonly PRODUCT_FACTORY_CALLBACKS m_Callbacks;
        /// <summary>
        /// Guards both cancellation source fields.
        /// </summary>
        private readonly object m_CancellationLock = new();

        #region CancellationTokenSource

        /// <summary>
        /// Source of the running Connect; replaced by each new Connect and cleared when that
        /// Connect ends.
        /// </summary>
        private CancellationTokenSource? m_pConnectCts;
        private CancellationTokenSource? m_pWatchCts;

        #endregion

        protected NanoleafProductBase( NanoleafManager manager, in PRODUCT_INFO productInfo, in PRODUCT_FACTORY_CALLBACKS callbacks )
        {
            m_Manager = manager;
            m_ProductInfo = productInfo;
            m_Callbacks = callbacks;
        }

        public virtual bool Connect()
        {
            // With no resolvable device the method fails before any cancellation source is
            // created.
            NanoleafDeviceInfo? device = FindDevice();

            if (device == null)
                return false;

            using CancellationTokenSource connectCts = ReplaceConnectCancellationTokenSource();

            // connectCts is disposed by the using declaration when the method returns, after the
            // finally block has released the field.
            try
            {
                // Blocks on the async pairing; true only when pairing succeeded and left a
                // non-empty token on device.
                bool token = AcquireAuthTokenAsync( device, connectCts.Token ).GetAwaiter().GetResult();

                if (token == false)
                {
                    QEDebug.Log.Warning( $"[Nanoleaf] Connect failed because pairing did not produce an auth token. Host={device.Host}" );
                    return false;
                }

                // A cancel that arrives after pairing, such as a Disconnect or a caller timeout,
                // aborts before any details are stored.
                connectCts.Token.ThrowIfCancellationRequested();

                // The token comes from device, which pairing has just filled in.
                OnConnect( new NANOLEAF_DEVICE_API_INFO
                {
                    Host = device.Host,
                    Port = device.Port,
                    AuthToken = device.AuthToken
                } );
                // Online is reported at once; the watch loop then takes over status reporting.
                OnProductStatusChanged( true );
                WatchProductConnectionStatus();

                return true;
            }
            catch (OperationCanceledException)
            {
                QEDebug.Log.Info( $"[Nanoleaf] Connect canceled. Host={device.Host}" );
            }
            catch (Exception ex)
            {
                QEDebug.Log.Warning( $"[Nanoleaf] Connect failed. Host={device.Host}, error={ex.Message}" );
            }
            finally
            {
                // Releases the field only if no newer Connect has replaced it.
                ClearConnectCancellationTokenSource( connectCts );
            }

            return false;
        }

        public virtual void Disconnect()
        {
            DisconnectCore();
        }

        public virtual void Unpair()
        {
            DeleteUserTokenInBackground();
            DisconnectCore();
        }

        protected void DeleteUserTokenInBackground()
        {
            NANOLEAF_DEVICE_API_INFO apiInfo = GetAPIInfo();

            // Without a host and a token there is nothing to delete on the device.
            if (string.IsNullOrWhiteSpace( apiInfo.Host ) || string.IsNullOrWhiteSpace( apiInfo.AuthToken ))
            {
                QEDebug.Log.Warning( $"[Nanoleaf] Skip deleting user token because connection information is incomplete. Product={m_ProductInfo.ID}" );
                return;
            }

            // The manager's cached record for this host loses its token and is marked valid.
            NanoleafDeviceInfo storedDevice = m_Manager.GetOrAddDevice( apiInfo.Host );
            storedDevice.AuthToken = string.Empty;
            storedDevice.AuthTokenValid = true;

            // A separate copy keeps the old token for the delete request, since the cached record
            // was just cleared.
            var tokenOwner = new NanoleafDeviceInfo
            {
                Host = apiInfo.Host,
                Port = apiInfo.Port,
                AuthToken = apiInfo.AuthToken
            };

            // Not awaited: the request runs in the background, is cancelled after PAIR_TIMEOUT and
            // its result is only logged.
            _ = Task.Run( async () =>
            {
                using var cts = new CancellationTokenSource( PAIR_TIMEOUT );
                var success = await m_Manager.UnpairAsync( tokenOwner, cts.Token );
                QEDebug.Log.Info( $"[Nanoleaf] Unpair completed. Product={m_ProductInfo.ID}, Host={apiInfo.Host}, Success={success}" );
            } );
        }

        private void DisconnectCore()
        {
            // Running operations are cancelled before OnDisconnect clears the stored details.
            CancelConnectOperations();
            CancelWatchOperations();

            OnDisconnect();

            QEDebug.Log.Info( $"[Nanoleaf] Disconnect product management for {m_ProductInfo.ID}." );
        }

        protected void WatchProductConnectionStatus()
        {
            // The Verify calls check that callbacks and stored host, token and port are present
            // before watching.
            QEDebug.QE.Verify( m_Callbacks.OnDeviceUpdated != null );
            NanoleafDeviceInfo device = GetOrAddDevice();
            // Any earlier watch loop is cancelled and stops at its next cancellation check,
            // leaving one active loop.
            CancellationTokenSource watchCts = ReplaceWatchCancellationTokenSource();
            NANOLEAF_DEVICE_API_INFO apiInfo = GetAPIInfo();
            QEDebug.QE.Verify( !string.IsNullOrEmpty( apiInfo.Host ), "WatchProductConnectionStatus failed, Host invalid" );
            QEDebug.QE.Verify( !string.IsNullOrEmpty( apiInfo.AuthToken ), "WatchProductConnectionStatus failed. Token invalid" );
            QEDebug.QE.Verify( apiInfo.Port != 0, "WatchProductConnectionStatus failed. Port invalid" );
            device.AuthToken = apiInfo.AuthToken;

            _ = Task.Run( async () =>
            {
                try
                {
                    bool? lastConnectionStatus = null;
                    int offlineTimes = 0;

                    bool bNeedCheckValid = false;

                    while (!watchCts.Token.IsCancellationRequested)
                    {
                        // The device is rebuilt from the stored details on every poll so changes
                        // such as a new address are picked up.
                        apiInfo = GetAPIInfo();
                        device = new NanoleafDeviceInfo
                        {
                            Name = m_ProductInfo.Name,
                            Host = apiInfo.Host,
                            Port = apiInfo.Port,
                            AuthToken = apiInfo.AuthToken
                        };

                        bool bOnline = await VerifyConnectionAsync( device, watchCts.Token );
                        watchCts.Token.ThrowIfCancellationRequested();

                        // If the stored details changed during the check, the result is dropped,
                        // the counters reset and the next poll starts at once, since continue
                        // skips the delay.
                        NANOLEAF_DEVICE_API_INFO latestApiInfo = GetAPIInfo();
                        if (apiInfo.Host != latestApiInfo.Host ||
                            apiInfo.Port != latestApiInfo.Port ||
                            apiInfo.AuthToken != latestApiInfo.AuthToken)
                        {
                            offlineTimes = 0;
                            bNeedCheckValid = false;
                            continue;
                        }

                        if (lastConnectionStatus != bOnline)
                        {
                            bool bNeedUpdateDevice = true;

                            if (!bOnline)
                            {
                                ++offlineTimes;
                                // With threshold 3, the first two offline polls only count;
                                // lastConnectionStatus stays unchanged so the next offline poll
                                // lands here again.
                                bNeedUpdateDevice = offlineTimes >= OFFLINE_FAILURE_THRESHOLD;
                                QEDebug.Log.Warning( $"[Nanoleaf] WatchConnectionStatus detected device offline. Host={device.Host}, times={offlineTimes}" );
                            }

                            if (bNeedUpdateDevice)
                            {
                                offlineTimes = 0;
                                // A token validity check is requested when the polled device
                                // reports its token as not valid.
                                bNeedCheckValid = !device.AuthTokenValid;
                                // Sends a copy of the product info with only Status changed.
                                m_Callbacks.OnDeviceUpdated( m_ProductInfo with { Status = bOnline ? DeviceStatus.ONLINE : DeviceStatus.OFFLINE } );
                                lastConnectionStatus = bOnline;
                                OnProductStatusChanged( bOnline );
                            }
                        }
                        else
                        {
                            // An unchanged status resets the offline count; while still offline
                            // the token validity is rechecked on each poll.
                            offlineTimes = 0;

                            if (!bOnline)
                            {
                                bNeedCheckValid = !device.AuthTokenValid;
                            }
                        }

                        // OnDeviceInvalid fires only if the device is still in the manager's list,
                        // and once per request since the flag is then cleared.
                        if (bNeedCheckValid && ResolveDevice( m_ProductInfo ) != null)
                        {
                            QEDebug.Log.Warning( $"[Nanoleaf] WatchConnectionStatus detected device auth token invalid. Host={device.Host}" );
                            m_Callbacks.OnDeviceInvalid( m_ProductInfo with { Status = bOnline ? DeviceStatus.ONLINE : DeviceStatus.OFFLINE } );
                            bNeedCheckValid = false;
                        }

                        // A cancel during the delay throws OperationCanceledException, which ends
                        // the loop through the first catch.
                        await Task.Delay( WATCH_INTERVAL, watchCts.Token );
                    }
                }
                catch (OperationCanceledException)
                {
                    QEDebug.Log.Info( $"[Nanoleaf] WatchConnectionStatus canceled. Host={device.Host}" );
                }
                catch (Exception ex)
                {
                    QEDebug.Log.Warning( $"[Nanoleaf] WatchConnectionStatus failed. Host={device.Host}, error={ex.Message}" );
                    // Any other failure ends the loop and reports the product offline.
                    m_Callbacks.OnDeviceUpdated( m_ProductInfo with { Status = DeviceStatus.OFFLINE } );
                }
                finally
                {
                    // The loop owns its source: it releases the field only if not replaced, then
                    // disposes the source itself.
                    ClearWatchCancellationTokenSource( watchCts );
                    watchCts.Dispose();
                }
            } );
        }

        /// <summary>
        /// Without a stored host the device is looked up by product ID and may be null; with one,
        /// the manager's record for that host is returned or created.
        /// </summary>
        protected NanoleafDeviceInfo? FindDevice()
        {
            if (string.IsNullOrEmpty( GetAPIInfo().Host ))
            {
                NanoleafDeviceInfo? device = ResolveDevice( m_ProductInfo );

                if (device != null)
                    return device;

                QEDebug.Log.Warning( $"[Nanoleaf] Create product fail, Not found {m_ProductInfo.ID}" );
                return null;
            }

            return m_Manager.GetOrAddDevice( GetAPIInfo().Host );
        }

        /// <summary>
        /// Like FindDevice but never null: when no device matches, the product ID is used as the
        /// host key.
        /// </summary>
        protected NanoleafDeviceInfo GetOrAddDevice()
        {
            NANOLEAF_DEVICE_API_INFO apiInfo = GetAPIInfo();
            string device_host = apiInfo.Host;

            if (string.IsNullOrEmpty( apiInfo.Host ))
            {
                NanoleafDeviceInfo? device = ResolveDevice( m_ProductInfo );

                if (device != null)
                    return device;

                QEDebug.Log.Warning( $"[Nanoleaf] Create product fail, Not found {m_ProductInfo.ID}" );
                device_host = m_ProductInfo.ID;
            }

            return m_Manager.GetOrAddDevice( device_host );
        }

        private async Task<bool> AcquireAuthTokenAsync( NanoleafDeviceInfo device, CancellationToken ct )
        {
            // Pairing is bounded by PAIR_TIMEOUT and the token check runs only if pairing
            // succeeded.
            return await m_Manager.PairByDeviceAsync( device, PAIR_TIMEOUT, ct ) &&
                 !string.IsNullOrEmpty( device.AuthToken );
        }

        #region CancellationTokenSource

        /// <summary>
        /// Cancels and disposes any previous connect source so an in-flight Connect stops.
        /// </summary>
        private CancellationTokenSource ReplaceConnectCancellationTokenSource()
        {
            lock (m_CancellationLock)
            {
                m_pConnectCts?.Cancel();
                m_pConnectCts?.Dispose();
                m_pConnectCts = new CancellationTokenSource();
                return m_pConnectCts;
            }
        }

        /// <summary>
        /// The previous watch source is cancelled but not disposed here; its loop disposes it on
        /// exit.
        /// </summary>
        private CancellationTokenSource ReplaceWatchCancellationTokenSource()
        {
            lock (m_CancellationLock)
            {
                m_pWatchCts?.Cancel();
                m_pWatchCts = new CancellationTokenSource();
                return m_pWatchCts;
            }
        }

        /// <summary>
        /// Only cancels; the owning Connect releases the field.
        /// </summary>
        protected void CancelConnectOperations()
        {
            lock (m_CancellationLock)
            {
                m_pConnectCts?.Cancel();
            }
        }

        protected void CancelWatchOperations()
        {
            lock (m_CancellationLock)
            {
                m_pWatchCts?.Cancel();
            }
        }

        /// <summary>
        /// The identity check keeps an ending Connect from clearing a newer Connect's source.
        /// </summary>
        private void ClearConnectCancellationTokenSource( CancellationTokenSource connectCts )
        {
            lock (m_CancellationLock)
            {
                if (m_pConnectCts == connectCts)
                    m_pConnectCts = null;
            }
        }

        private void ClearWatchCancellationTokenSource( CancellationTokenSource watchCts )
        {
            lock (m_CancellationLock)
            {
                if (m_pWatchCts == watchCts)
                    m_pWatchCts = null;
            }
        }

        #endregion

        /// <summary>
        /// Returns the first manager device whose name and host normalise to this product ID,
        /// ignoring case, or null if none match.
        /// </summary>
        protected NanoleafDeviceInfo? ResolveDevice( in PRODUCT_INFO productInfo )
        {
            var productId = productInfo.ID;
            return m_Manager.Devices.FirstOrDefault( d =>
                string.Equals(
                    NanoleafProductFactory.NormalizeProductId( d.Name, d.Host ),
                    productId,
                    StringComparison.OrdinalIgnoreCase ) );
        }

        public abstract void InvalidProductInfo( in PRODUCT_INFO productInfo );

        /// <summary>
        /// Read on every poll of the watch loop and before each connect, pairing or unpair step.
        /// </summary>
        protected abstract NANOLEAF_DEVICE_API_INFO GetAPIInfo();
        protected abstract void OnConnect( in NANOLEAF_DEVICE_API_INFO info );
        protected abstract void OnDisconnect();
        protected abstract void OnProductStatusChanged( bool bOnline );

        /// <summary>
        /// Decides online or offline for each poll of the watch loop.
        /// </summary>
        protected abstract Task<bool> VerifyConnectionAsync( NanoleafDeviceInfo device, CancellationToken ct );
    }
}
