/*
 * Gives the shared Nanoleaf pairing and monitoring logic a per-product message thread, IPC
 * endpoint and JSON profile. The constructor wires one MessageProcessor into a SafeMessageOwner,
 * the AsyncServiceIPC and the two feature objects. OnCreate registers them, queues the start work,
 * then starts IPC, profile and processor in that order, undoing the parts already started if any
 * step fails. Connection details live in the profile-backed NanoleafAPIInfoProf, which the base
 * class reaches through GetAPIInfo, OnConnect and OnDisconnect. Connect and Disconnect run the
 * base logic on the message thread and block the caller for at most PAIR_TIMEOUT.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using QECommon;
using PRODUCT_INFO = QECommon.GameCentricLighting.PRODUCT_INFO;
using static QECommon.GameCentricLighting.ProductManagement;
using QECommon.Nanoleaf;
using QEIPC;

namespace QEService.Feature.Nanoleaf
{
    public abstract class NanoleafProduct : NanoleafProductBase
    {
        private readonly MessageProcessor m_MessageProcessor = new();
        private readonly MessageProcessorLifecycleHelper m_MessageProcessorLifecycleHelper = new();
        /// <summary>
        /// The instance built by this initialiser is replaced in the constructor by one bound to
        /// m_MessageProcessor.
        /// </summary>
        private readonly AsyncServiceIPC m_IPC = new( null );
        private readonly DeviceProfile m_Profile = new();
        /// <summary>
        /// Holds host, port and auth token for this product, persisted through m_Profile once
        /// Register binds it.
        /// </summary>
        private readonly NanoleafAPIInfoProf m_NanoleafAPIInfoProf = new();
        private readonly QEIPC.Service m_IPCService;
        private readonly SafeMessageOwner m_MessageOwner;
        private readonly NanoleafCrossControlFeature.Provider m_NanoleafCrossControlProvider;
        private readonly NanoleafProductFeature m_NanoleafProductFeature;

        protected NanoleafProduct( FeatureRoute.FeatureRouteManager crossControlManager, NanoleafManager manager, in QECommon.GameCentricLighting.PRODUCT_INFO productInfo, QEIPC.Service ipcService, in PRODUCT_FACTORY_CALLBACKS callbacks, bool bUseHexPalette ) : base( manager, productInfo, callbacks )
        {
            m_IPCService = ipcService;
            // Work for this product is posted through m_MessageOwner, which is handed to the
            // provider and feature below, so it must exist before they are built.
            m_MessageOwner = new SafeMessageOwner( m_MessageProcessorLifecycleHelper.IsRunning, m_MessageProcessor );
            m_IPC = new AsyncServiceIPC( m_MessageProcessor );
            // GetAPIInfo is passed as a delegate, so the provider reads the current stored
            // connection details on each call rather than a snapshot.
            m_NanoleafCrossControlProvider = new NanoleafCrossControlFeature.Provider( crossControlManager, m_Manager, GetAPIInfo, m_ProductInfo.ID, m_MessageOwner );
            m_NanoleafProductFeature = new NanoleafProductFeature( m_IPC, m_Profile, m_MessageOwner, m_Manager, GetAPIInfo, m_ProductInfo.ID, bUseHexPalette, m_NanoleafCrossControlProvider );
        }

        public bool OnCreate()
        {
            // Registration comes first so the API info property is bound to m_Profile, with an
            // empty default, before the profile starts.
            Register();

            m_MessageProcessorLifecycleHelper.PreStart();
            m_MessageOwner.EnableOwner();
            // This work goes onto the message processor, which is only started at the end of this
            // method.
            m_MessageOwner.AsyncExecute( () =>
            {
                m_MessageProcessorLifecycleHelper.Start();
                OnStart();
            } );

            // Each failure path undoes, in reverse order, only what was started before it; e.g. a
            // profile failure stops IPC but never touches the processor.
            if (!m_IPC.Start( m_IPCService, m_ProductInfo.ID ))
            {
                QEDebug.Log.Error( $"[Nanoleaf] Failed to start IPC for product {m_ProductInfo.ID}." );
                m_MessageOwner.DisableOwner();
                m_MessageProcessorLifecycleHelper.Stop();
                Unregister();
                return false;
            }

            if (!m_Profile.Start( GetProductProfilePath( m_ProductInfo.ID ), false ))
            {
                QEDebug.Log.Error( $"[Nanoleaf] Failed to start profile for product {m_ProductInfo.ID}." );
                m_IPC.Stop();
                m_MessageOwner.DisableOwner();
                m_MessageProcessorLifecycleHelper.Stop();
                Unregister();
                return false;
            }

            if (!m_MessageProcessor.Start())
            {
                QEDebug.Log.Error( $"[Nanoleaf] Failed to start message processor for product {m_ProductInfo.ID}." );
                m_Profile.Stop();
                m_IPC.Stop();
                m_MessageOwner.DisableOwner();
                m_MessageProcessorLifecycleHelper.Stop();
                Unregister();
                return false;
            }

            return true;
        }

        public void UpdateCapabilities( NanoleafDeviceInfo device )
        {
            // If the evaluator cannot derive capabilities from the device, the feature keeps its
            // previous capabilities.
            if (NanoleafCapabilityEvaluator.TryGetCapabilities( device, out NanoleafCapability capabilities ))
            {
                m_NanoleafProductFeature.UpdateCapabilities( capabilities );
            }
        }

        /// <summary>
        /// Complete means non-blank host, positive port and non-blank token; a stored host with
        /// port 0 yields false.
        /// </summary>
        public bool HasCompleteConnectionInfo()
        {
            NANOLEAF_DEVICE_API_INFO info = m_NanoleafAPIInfoProf.Get();
            return !string.IsNullOrWhiteSpace( info.Host ) &&
                info.Port > 0 &&
                !string.IsNullOrWhiteSpace( info.AuthToken );
        }

        public void OnDestroy()
        {
            // Stop work is queued before the processor is stopped; when the processor never
            // started, only the helper stop and unregistration run.
            if (m_MessageProcessor.IsStarted())
            {
                m_MessageOwner.AsyncExecute( () =>
                {
                    m_MessageProcessorLifecycleHelper.PreStop();
                    OnStop();
                    m_Profile.Stop();
                    m_IPC.Stop();
                } );
                m_MessageProcessor.Stop();
                m_MessageOwner.DisableOwner();
            }

            m_MessageProcessorLifecycleHelper.Stop();
            Unregister();
        }

        private void Register()
        {
            m_NanoleafAPIInfoProf.Register( m_Profile, new NANOLEAF_DEVICE_API_INFO(), null, false, m_MessageOwner );
            m_NanoleafCrossControlProvider.Register();
            m_NanoleafProductFeature.Register();
        }

        private void Unregister()
        {
            m_NanoleafProductFeature.Unregister();
            m_NanoleafCrossControlProvider.Unregister();
            m_NanoleafAPIInfoProf.Unregister();
        }

        private void OnStart()
        {
            // The watch loop is only started when a host is already stored.
            if (!string.IsNullOrEmpty( m_NanoleafAPIInfoProf.Get().Host ))
            {
                WatchProductConnectionStatus();
            }

            // Hooked here and cleared in OnStop, so audio source name updates only reach the
            // feature while the product is ready.
            m_NanoleafCrossControlProvider.AudioSourceChanged = m_NanoleafProductFeature.UpdateAudioSourceDisplayName;
            m_NanoleafCrossControlProvider.OnProductReady();
            m_NanoleafCrossControlProvider.RefreshAudioSource();
            m_NanoleafProductFeature.OnProductReady();
        }

        private void OnStop()
        {
            // Connect and watch operations are cancelled only when the stored host is non-null.
            if (null != m_NanoleafAPIInfoProf.Get().Host)
            {
                CancelConnectOperations();
                CancelWatchOperations();
            }

            m_NanoleafCrossControlProvider.AudioSourceChanged = null;
            m_NanoleafProductFeature.UpdateAudioSourceDisplayName( string.Empty );
            m_NanoleafCrossControlProvider.OnProductNotReady();
            m_NanoleafProductFeature.OnProductNotReady();
        }

        public override bool Connect()
        {
            // RunContinuationsAsynchronously keeps the waiting thread's continuations from running
            // inline on the message thread that sets the result.
            var completion = new TaskCompletionSource<bool>( TaskCreationOptions.RunContinuationsAsynchronously );
            m_MessageOwner.AsyncExecute( () =>
            {
                try
                {
                    completion.TrySetResult( base.Connect() );
                }
                catch (Exception ex)
                {
                    QEDebug.Log.Warning( $"[Nanoleaf] Connect operation failed. Product={m_ProductInfo.ID}, error={ex.Message}" );
                    completion.TrySetResult( false );
                }
            }, () => completion.TrySetResult( false ) );

            // Waits at most PAIR_TIMEOUT (3 s); on timeout the connect token is cancelled so the
            // base Connect stops before storing details, and false is returned.
            if (!completion.Task.Wait( PAIR_TIMEOUT ))
            {
                CancelConnectOperations();
                QEDebug.Log.Warning( $"[Nanoleaf] Connect timed out. Product={m_ProductInfo.ID}" );
                return false;
            }

            return completion.Task.GetAwaiter().GetResult();
        }

        public override void Disconnect()
        {
            var completion = new TaskCompletionSource<bool>( TaskCreationOptions.RunContinuationsAsynchronously );
            m_MessageOwner.AsyncExecute( () =>
            {
                try
                {
                    base.Disconnect();
                    completion.TrySetResult( true );
                }
                catch (Exception ex)
                {
                    QEDebug.Log.Warning( $"[Nanoleaf] Disconnect operation failed. Product={m_ProductInfo.ID}, error={ex.Message}" );
                    completion.TrySetResult( false );
                }
            }, () => completion.TrySetResult( false ) );

            // A timeout is only logged; the queued disconnect may still run later.
            if (!completion.Task.Wait( PAIR_TIMEOUT ))
            {
                QEDebug.Log.Warning( $"[Nanoleaf] Disconnect timed out. Product={m_ProductInfo.ID}" );
            }
        }

        public override void Unpair()
        {
            // The token is deleted before Disconnect because Disconnect clears the stored host and
            // token that the deletion reads.
            DeleteUserTokenInBackground();
            Disconnect();
        }

        /// <summary>
        /// Intentionally empty; address updates are handled by the overload that takes a discovered
        /// NanoleafDeviceInfo.
        /// </summary>
        public override void InvalidProductInfo( in QECommon.GameCentricLighting.PRODUCT_INFO productInfo )
        {
        }

        internal void InvalidProductInfo( NanoleafDeviceInfo device )
        {
            m_MessageOwner.AsyncExecute( () =>
            {
                NANOLEAF_DEVICE_API_INFO apiInfo = m_NanoleafAPIInfoProf.Get();
                // Only a paired product whose address changed is updated: stored host A and
                // discovered host B on the same port stores host B and keeps the token.
                if (!HasCompleteConnectionInfo() || (apiInfo.Host == device.Host && apiInfo.Port == device.Port))
                    return;

                QEDebug.Log.Info( $"[Nanoleaf] Discovered address changed. ID={m_ProductInfo.ID}, Old={apiInfo.Host}:{apiInfo.Port}, New={device.Host}:{device.Port}" );
                apiInfo.Host = device.Host;
                apiInfo.Port = device.Port;
                m_NanoleafAPIInfoProf.Set( apiInfo );
            } );
        }

        protected override NANOLEAF_DEVICE_API_INFO GetAPIInfo()
        {
            return m_NanoleafAPIInfoProf.Get();
        }

        protected override void OnConnect( in NANOLEAF_DEVICE_API_INFO info )
        {
            m_NanoleafAPIInfoProf.Set( info );
        }

        /// <summary>
        /// Only the online transition invalidates the effect, under the reason "ProductOnline";
        /// going offline does nothing here.
        /// </summary>
        protected override void OnProductStatusChanged( bool bOnline )
        {
            m_MessageOwner.AsyncExecute( () =>
            {
                if (bOnline)
                    m_NanoleafProductFeature.InvalidateEffect( "ProductOnline" );
            } );
        }

        protected override void OnDisconnect()
        {
            // Storing empty details makes HasCompleteConnectionInfo false and stops OnStart from
            // watching after a restart.
            m_NanoleafAPIInfoProf.Set( new NANOLEAF_DEVICE_API_INFO() );
        }

        protected override async Task<bool> VerifyConnectionAsync( NanoleafDeviceInfo device, System.Threading.CancellationToken ct )
        {
            // The device counts as online when the lighting state query returns non-null within
            // WATCH_INTERVAL.
            var state = await m_Manager.GetLightingStateAsync( device, WATCH_INTERVAL, ct );
            return state != null;
        }

        private static string GetProductProfilePath( string productId )
        {
            // Builds the path of product.json inside the product's data folder.
            return Path.Combine( UtilPath.GetGameCentricLightingProductDataFolder( productId ), "product.json" );
        }
    }
}
