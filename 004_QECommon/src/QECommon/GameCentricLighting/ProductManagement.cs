/*
 * Bridges game-centric lighting devices between a device-managing service and its IPC clients over
 * the QE_GAME_CENTRIC_LIGHTING_PRODUCT_MANAGEMENT channel. The Service keeps product factories
 * keyed by product type. It persists the connected-device list in a profile, mirrors it in an
 * ID-keyed cache, and answers connect, disconnect and rescan requests by publishing acks and
 * device notifications as IPC props. Factory callbacks and the cache setup and teardown are queued
 * through a SafeMessageOwner onto a message processor. The Client subscribes to the same props and
 * turns them into the callbacks it was given, choosing the status callback from each device's
 * status. Each side is started before use, and its Stop undoes the start steps in reverse order.
 */
using QEIPC;
using QEDebug;
using Profile = QEService.DeviceProfile;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QECommon.GameCentricLighting
{
    public class ProductManagement
    {
        /// <summary>
        /// Client side of the channel: it listens for list, add, delete, update, ack and discovery
        /// props from the service and forwards each to a LIGHTING_PRODUCT_CLIENT_CALLBACKS
        /// delegate, and sends connect, disconnect and rescan requests back.
        /// </summary>
        public class Client : IPropListened<GameCentricLightingConnectedDeviceListProp, PRODUCT_INFO_LIST>,
                              IPropListened<GameCentricLightingAddConnectedDeviceProp, PRODUCT_INFO>,
                              IPropListened<GameCentricLightingDeleteConnectedDeviceProp, PRODUCT_INFO>,
                              ICentricLightingProductManagmentClient
        {
            /// <summary>
            /// The callbacks are copied into a readonly field, so they must be complete at
            /// construction; they cannot be swapped after Start has bound them.
            /// </summary>
            public Client( in LIGHTING_PRODUCT_CLIENT_CALLBACKS callbacks )
            {
                m_Callbacks = callbacks;
                // Runs before any IPC exists, so a missing delegate is reported here rather than
                // on the first incoming prop.
                VerifyCallbacks();
            }

            /// <summary>
            /// Returns false without subscribing anything when the IPC channel fails to start, so a
            /// failed Start leaves no bindings for Stop to undo.
            /// </summary>
            public bool Start( QEIPC.Client ipc )
            {
                if( !m_IPC.Start( ipc, "QE_GAME_CENTRIC_LIGHTING_PRODUCT_MANAGEMENT" ) )
                {
                    Log.Error( "[GameCentricLighting] Client IPC start failed. QE_GAME_CENTRIC_LIGHTING_PRODUCT_MANAGEMENT" );
                    return false;
                }

                // The list prop delivers through this object as listener, which reaches
                // OnProductList through the explicit OnChanged below, while the other props are
                // bound straight to delegates.
                m_ConnectedDeviceListProp.Subscribe( m_IPC, this );
                m_AddConnectedDeviceProp.Bind( m_Callbacks.OnAddConnectedDevice );
                m_AddConnectedDeviceProp.Register( m_IPC );
                m_DeleteConnectedDeviceProp.Bind( m_Callbacks.OnDeleteConnectedDevice );
                m_DeleteConnectedDeviceProp.Register( m_IPC );
                // Status updates go through a local dispatcher instead of one callback, because
                // one update prop carries four kinds of status change.
                m_ConnectedDeviceUpdateProp.Bind( OnConnectedDeviceUpdate );
                m_ConnectedDeviceUpdateProp.Register( m_IPC );
                m_ConnectDeviceAckProp.Bind( m_Callbacks.OnConnectDeviceAck );
                m_ConnectDeviceAckProp.Register( m_IPC );
                m_DisconnectDeviceAckProp.Bind( m_Callbacks.OnDisconnectDeviceAck );
                m_DisconnectDeviceAckProp.Register( m_IPC );
                m_NotConnectedDeviceReceivedProp.Bind( m_Callbacks.OnProductDiscovered );
                m_NotConnectedDeviceReceivedProp.Register( m_IPC );

                return true;
            }

            /// <summary>
            /// Unregisters and unbinds in exactly the reverse of Start's order, and stops the
            /// channel last so every prop is detached before the IPC goes away.
            /// </summary>
            public void Stop()
            {
                m_NotConnectedDeviceReceivedProp.Unregister( m_IPC );
                m_NotConnectedDeviceReceivedProp.Unbind();
                m_DisconnectDeviceAckProp.Unregister( m_IPC );
                m_DisconnectDeviceAckProp.Unbind();
                m_ConnectDeviceAckProp.Unregister( m_IPC );
                m_ConnectDeviceAckProp.Unbind();
                m_ConnectedDeviceUpdateProp.Unregister( m_IPC );
                m_ConnectedDeviceUpdateProp.Unbind();
                m_DeleteConnectedDeviceProp.Unregister( m_IPC );
                m_DeleteConnectedDeviceProp.Unbind();
                m_AddConnectedDeviceProp.Unregister( m_IPC );
                m_AddConnectedDeviceProp.Unbind();
                m_ConnectedDeviceListProp.Unsubscribe( m_IPC );

                m_IPC.Stop();
            }

            /// <summary>
            /// Requests are dropped silently while the channel is not started; the outcome arrives
            /// later through OnConnectDeviceAck, not as a return value.
            /// </summary>
            public void ConnectDevice( in PRODUCT_INFO device )
            {
                if( m_IPC.IsStarted() )
                {
                    m_ConnectDeviceProp.Set( m_IPC, device );
                }
            }

            /// <summary>
            /// Like ConnectDevice, this does nothing before Start or after Stop; the result comes
            /// back through OnDisconnectDeviceAck.
            /// </summary>
            public void DisconnectDevice( in PRODUCT_INFO device )
            {
                if( m_IPC.IsStarted() )
                {
                    m_DisconnectDeviceProp.Set( m_IPC, device );
                }
            }

            /// <summary>
            /// Fires a rescan command with no payload; any devices found come back through
            /// OnProductDiscovered.
            /// </summary>
            public void RescanLigtingDevice()
            {
                if( m_IPC.IsStarted() )
                {
                    m_RescanLightingDeviceProp.Execute( m_IPC );
                }
            }

            /// <summary>
            /// Checks each delegate that the client may invoke, using QE.Verify, so a null delegate
            /// is reported up front.
            /// </summary>
            private void VerifyCallbacks()
            {
                QE.Verify( m_Callbacks.OnProductOnline != null );
                QE.Verify( m_Callbacks.OnProductOffline != null );
                QE.Verify( m_Callbacks.OnProductDiscovered != null );
                QE.Verify( m_Callbacks.OnProductReady != null );
                QE.Verify( m_Callbacks.OnProductNotReady != null );
                QE.Verify( m_Callbacks.OnProductList != null );
                QE.Verify( m_Callbacks.OnAddConnectedDevice != null );
                QE.Verify( m_Callbacks.OnDeleteConnectedDevice != null );
                QE.Verify( m_Callbacks.OnConnectDeviceAck != null );
            }

            /// <summary>
            /// Unwraps the PRODUCT_INFO_LIST envelope so the callback receives the bare array.
            /// </summary>
            void IPropListened<GameCentricLightingConnectedDeviceListProp, PRODUCT_INFO_LIST>.OnChanged( in PRODUCT_INFO_LIST value )
            {
                m_Callbacks.OnProductList( value.ProductInfoList );
            }

            /// <summary>
            /// Same forwarding as the delegate bound in Start for this prop.
            /// </summary>
            void IPropListened<GameCentricLightingAddConnectedDeviceProp, PRODUCT_INFO>.OnChanged( in PRODUCT_INFO value )
            {
                m_Callbacks.OnAddConnectedDevice( value );
            }

            void IPropListened<GameCentricLightingDeleteConnectedDeviceProp, PRODUCT_INFO>.OnChanged( in PRODUCT_INFO value )
            {
                m_Callbacks.OnDeleteConnectedDevice( value );
            }

            /// <summary>
            /// Maps one update prop onto four callbacks by device status; a status not named in the
            /// switch reaches no callback.
            /// </summary>
            private void OnConnectedDeviceUpdate( in PRODUCT_INFO device )
            {
                switch( device.Status )
                {
                    case DeviceStatus.ONLINE:
                        m_Callbacks.OnProductOnline( device );
                    break;
                    case DeviceStatus.OFFLINE:
                        m_Callbacks.OnProductOffline( device );
                    break;
                    case DeviceStatus.READY:
                        m_Callbacks.OnProductReady( device );
                    break;
                    case DeviceStatus.NOT_READY:
                        m_Callbacks.OnProductNotReady( device );
                    break;
                }
            }

            /// <summary>
            /// The interface methods forward to the public ones, so callers through
            /// ICentricLightingProductManagmentClient get the same IsStarted check.
            /// </summary>
            void ICentricLightingProductManagmentClient.ConnectDevice( in PRODUCT_INFO device )
            {
                ConnectDevice( device );
            }

            void ICentricLightingProductManagmentClient.DisconnectDevice( in PRODUCT_INFO device )
            {
                DisconnectDevice( device );
            }

            private readonly LIGHTING_PRODUCT_CLIENT_CALLBACKS m_Callbacks;
            /// <summary>
            /// One channel shared by every prop below; Start must succeed on it before any prop is
            /// used.
            /// </summary>
            private readonly ClientIPC m_IPC = new ClientIPC();
            private readonly GameCentricLightingConnectedDeviceListProp.Client m_ConnectedDeviceListProp = new GameCentricLightingConnectedDeviceListProp.Client();
            private readonly GameCentricLightingAddConnectedDeviceProp.Client m_AddConnectedDeviceProp = new GameCentricLightingAddConnectedDeviceProp.Client();
            private readonly GameCentricLightingDeleteConnectedDeviceProp.Client m_DeleteConnectedDeviceProp = new GameCentricLightingDeleteConnectedDeviceProp.Client();
            private readonly GameCentricLightingConnectedDeviceUpdateProp.Client m_ConnectedDeviceUpdateProp = new GameCentricLightingConnectedDeviceUpdateProp.Client();
            private readonly GameCentricLightingConnectDeviceProp.Client m_ConnectDeviceProp = new GameCentricLightingConnectDeviceProp.Client();
            private readonly GameCentricLightingConnectDeviceAckProp.Client m_ConnectDeviceAckProp = new GameCentricLightingConnectDeviceAckProp.Client();
            private readonly GameCentricLightingDisconnectDeviceProp.Client m_DisconnectDeviceProp = new GameCentricLightingDisconnectDeviceProp.Client();
            private readonly GameCentricLightingDisconnectDeviceAckProp.Client m_DisconnectDeviceAckProp = new GameCentricLightingDisconnectDeviceAckProp.Client();
            private readonly GameCentricLightingRescanLightingDeviceProp.Client m_RescanLightingDeviceProp = new GameCentricLightingRescanLightingDeviceProp.Client();
            private readonly GameCentricLightingNotConnectedDeviceReceivedProp.Client m_NotConnectedDeviceReceivedProp = new GameCentricLightingNotConnectedDeviceReceivedProp.Client();
        }

        /// <summary>
        /// Delegates the Client invokes; the two ack delegates receive the PRODUCT_INFO together
        /// with a MANAGED_COMMAND_ACK result code and message.
        /// </summary>
        public struct LIGHTING_PRODUCT_CLIENT_CALLBACKS
        {
            public SetResp<PRODUCT_INFO> OnProductOnline;
            public ExecuteResp<PRODUCT_INFO> OnProductOffline;
            public ExecuteResp<PRODUCT_INFO> OnProductDiscovered;
            public SetResp<PRODUCT_INFO> OnProductReady;
            public SetResp<PRODUCT_INFO> OnProductNotReady;
            public SetResp<PRODUCT_INFO[]> OnProductList;
            public ExecuteResp<PRODUCT_INFO> OnAddConnectedDevice;
            public ExecuteResp<PRODUCT_INFO> OnDeleteConnectedDevice;
            public ExecuteResp<MANAGED_COMMAND_ACK<PRODUCT_INFO>> OnConnectDeviceAck;
            public ExecuteResp<MANAGED_COMMAND_ACK<PRODUCT_INFO>> OnDisconnectDeviceAck;
        }

        /// <summary>
        /// Service side: owns the persisted connected-device list, the product factories and the
        /// message processor, and serves the props the Client listens to.
        /// </summary>
        public class Service : ICommandListened<GameCentricLightingRescanLightingDeviceProp>
        {
            /// <summary>
            /// Field initializers have already created the processor and lifecycle helper, so both
            /// can be handed to the owner and the IPC here; the owner gates queued work on the
            /// helper's IsRunning.
            /// </summary>
            public Service()
            {
                m_MessageOwner = new SafeMessageOwner( m_MessageProcessorLifecycleHelper.IsRunning, m_MessageProcessor );
                m_IPC = new AsyncServiceIPC( m_MessageProcessor );
            }

            /// <summary>
            /// Each stage that can fail undoes every earlier stage in reverse order before
            /// returning false, so a failed Start leaves nothing registered or running.
            /// </summary>
            public bool Start( ICentricLightingProductFactory[] factories, QEIPC.Service ipcService )
            {
                // Registering first fills the factory map, which the queued cache setup and
                // StartFactories below depend on.
                Register( factories );

                m_MessageProcessorLifecycleHelper.PreStart();
                m_MessageOwner.EnableOwner();
                // Cache setup and the first rescan are handed to the message owner instead of
                // being run here, so they follow the same queued path as the factory callbacks.
                m_MessageOwner.AsyncExecute( () => // Begin Caches Accessor
                {
                    m_MessageProcessorLifecycleHelper.Start();
                    InitLocalCache();
                    OnRescanDevice();
                } ); // End Caches Accessor

                // The same channel name as the Client's, so both sides meet on one IPC endpoint.
                if( !m_IPC.Start( ipcService, "QE_GAME_CENTRIC_LIGHTING_PRODUCT_MANAGEMENT" ) )
                {
                    Log.Error( "[GameCentricLighting] App IPC start failed. QE_GAME_CENTRIC_LIGHTING_PRODUCT_MANAGEMENT" );
                    m_MessageOwner.DisableOwner();
                    m_MessageProcessorLifecycleHelper.Stop();
                    Unregister();
                    return false;
                }

                // The profile backs the persisted connected-device list read by InitLocalCache and
                // written on every connect and disconnect.
                if( !m_Profile.Start( UtilPath.GetGameCentricLightingConfigPath() ) )
                {
                    Log.Error( $"[GameCentricLighting] Profile start failed. {UtilPath.GetGameCentricLightingConfigPath()}" );
                    m_IPC.Stop();
                    m_MessageOwner.DisableOwner();
                    m_MessageProcessorLifecycleHelper.Stop();
                    Unregister();
                    return false;
                }

                // StartFactories already stops the factories it started before a failure, so this
                // branch only unwinds the stages before it.
                if( !StartFactories( ipcService ) )
                {
                    m_Profile.Stop();
                    m_IPC.Stop();
                    m_MessageOwner.DisableOwner();
                    m_MessageProcessorLifecycleHelper.Stop();
                    Unregister();
                    return false;
                }

                // Started last, after the IPC, profile and factories it relies on are all up.
                if( !m_MessageProcessor.Start() )
                {
                    Log.Error( "[GameCentricLighting] Message processor start failed." );
                    StopFactories();
                    m_Profile.Stop();
                    m_IPC.Stop();
                    m_MessageOwner.DisableOwner();
                    m_MessageProcessorLifecycleHelper.Stop();
                    Unregister();
                    return false;
                }

                return true;
            }

            // If this API is invoked, the destruction process is run synchronously, and it is executed after all messages in the processor have been processed.
            public void Stop()
            {
                if( m_MessageProcessor.IsStarted() )
                {
                    m_MessageOwner.AsyncExecute( () => // Begin Caches Accessor
                    { // Tear down main instances.
                        // Set the stopping value to true and prevent new messages from being sent.
                        m_MessageProcessorLifecycleHelper.PreStop();

                        // Since the local cache cannot be accessed from the outside, it is safe to release.
                        UninitLocalCache();
                        StopFactories();

                        m_Profile.Stop();
                        m_IPC.Stop();
                    } ); // End Caches Accessor

                    // At this point the message processor should be idle.
                    // This means that we can disable the owner immediately and finish the shutdown process.
                    // However, 'm_MessageProcessor' will no longer be able to check the execution status of the message, so 'm_MessageProcessorLifecycleHelper' is required.
                    m_MessageProcessor.Stop( false );
                    m_MessageOwner.DisableOwner();
                }

                // Since all resources have been released, the end process can be performed at this point.
                m_MessageProcessorLifecycleHelper.Stop();
                Unregister();
            }

            // The destruction process is executed asynchronously.
            public void StopAsync()
            {
                m_MessageOwner.AsyncExecute( () => // Begin Caches Accessor
                { // Tear down main instances.
                    // Set the stopping value to true and prevent new messages from being sent.
                    m_MessageProcessorLifecycleHelper.PreStop();

                    // Since the local cache cannot be accessed from the outside, it is safe to release.
                    UninitLocalCache();
                    StopFactories();

                    m_Profile.Stop();
                    m_IPC.Stop();

                    m_MessageProcessor.Stop( true );
                    m_MessageOwner.DisableOwner();
                    m_MessageProcessorLifecycleHelper.Stop();
                    Unregister();
                } ); // End Caches Accessor
            }

            /// <summary>
            /// Reports running while any of the three parts is still up, so a partly stopped
            /// service still counts as running.
            /// </summary>
            public bool IsRunning()
            {
                return m_MessageProcessorLifecycleHelper.IsRunning() || m_Profile.IsStarted() || m_IPC.IsStarted();
            }

            /// <summary>
            /// Factories go into the map before the props are registered; a second factory with the
            /// same ProductType trips QE.Verify in Subscribe.
            /// </summary>
            private void Register( ICentricLightingProductFactory[] factories )
            {
                foreach( var factory in factories )
                {
                    Subscribe( factory );
                }

                m_ConnectedDeviceListProp.Register( m_IPC );
                m_AddConnectedDeviceProp.Register( m_IPC );
                m_DeleteConnectedDeviceProp.Register( m_IPC );
                m_ConnectedDeviceUpdateProp.Register( m_IPC );
                // Connect and disconnect props carry request handlers, while the ack and
                // notification props are only published from this side.
                m_ConnectDeviceProp.Register( m_IPC, OnConnectDevice );
                m_ConnectDeviceAckProp.Register( m_IPC );
                m_DisconnectDeviceProp.Register( m_IPC, OnDisconnectDevice );
                m_DisconnectDeviceAckProp.Register( m_IPC );
                m_RescanLightingDeviceProp.Register( m_IPC, this );
                m_NotConnectedDeviceReceivedProp.Register( m_IPC );

                // Binds the persisted device list to the profile, the source that InitLocalCache,
                // OnConnectDevice and RemoveConnectedDevice read and write.
                m_ConnectedDeviceListProf.Register( m_Profile, [], null, false, null, true );
            }

            /// <summary>
            /// Reverses Register: props first in reverse order, then the factory map is emptied
            /// through Unsubscribe.
            /// </summary>
            private void Unregister()
            {
                m_ConnectedDeviceListProf.Unregister();
                m_NotConnectedDeviceReceivedProp.Unregister();
                m_RescanLightingDeviceProp.Unregister( m_IPC );
                m_DisconnectDeviceAckProp.Unregister();
                m_DisconnectDeviceProp.Unregister( m_IPC );
                m_ConnectDeviceAckProp.Unregister();
                m_ConnectDeviceProp.Unregister( m_IPC );
                m_ConnectedDeviceUpdateProp.Unregister();
                m_DeleteConnectedDeviceProp.Unregister();
                m_AddConnectedDeviceProp.Unregister();
                m_ConnectedDeviceListProp.Unregister( m_IPC );

                foreach( var factory in m_ProductFactory.Values )
                {
                    Unsubscribe( factory );
                }
            }

            /// <summary>
            /// The map is keyed by ProductType, the same key PRODUCT_INFO.ProductType is looked up
            /// by in every handler below.
            /// </summary>
            private void Subscribe( ICentricLightingProductFactory factory )
            {
                QE.Verify( !m_ProductFactory.ContainsKey( factory.ProductType ) );
                m_ProductFactory[factory.ProductType] = factory;
            }

            private void Unsubscribe( ICentricLightingProductFactory factory )
            {
                m_ProductFactory.Remove( factory.ProductType );
            }

            /// <summary>
            /// All factories share one callbacks struct, so device updates from every product type
            /// enter through OnDeviceUpdated and OnDeviceInvalid.
            /// </summary>
            private bool StartFactories( QEIPC.Service ipcService )
            {
                var callbacks = new PRODUCT_FACTORY_CALLBACKS()
                {
                    OnDeviceUpdated = OnDeviceUpdated,
                    OnDeviceInvalid = OnDeviceInvalid,
                };

                // Walks the map by position so a failure at one position can roll back the
                // factories at lower positions.
                for( var index = 0; index < m_ProductFactory.Values.Count; index++ )
                {
                    var factory = m_ProductFactory.ElementAt( index ).Value;
                    if( !factory.Start( ipcService, callbacks, m_MessageOwner ) )
                    {
                        Log.Error( $"[GameCentricLighting] Product factory start failed. ProductType: {factory.ProductType}" );
                        // Only factories before the failed one are stopped; for example with three
                        // factories where the second fails, closeIndex runs 0 only, stopping the
                        // first.
                        for( var closeIndex = 0; closeIndex < index; closeIndex++ )
                        {
                            m_ProductFactory.ElementAt( closeIndex ).Value.Stop();
                        }
                        return false;
                    }
                }

                return true;
            }

            private void StopFactories()
            {
                foreach( var factory in m_ProductFactory.Values )
                {
                    factory.Stop();
                }
            }

            /// <summary>
            /// Copies the array before sending, so later changes to the caller's array do not reach
            /// the prop value.
            /// </summary>
            protected virtual void NotifyConnectedDeviceList( in PRODUCT_INFO[] deviceList )
            {
                var val = new PRODUCT_INFO_LIST();
                val.ProductInfoList = deviceList.ToArray();
                m_ConnectedDeviceListProp.Notify( val );
            }

            /// <summary>
            /// Publishes the newly connected device on its own prop, separate from the full list.
            /// </summary>
            protected virtual void NotifyAddConnectedDevice( in PRODUCT_INFO device )
            {
                m_AddConnectedDeviceProp.Set( device );
            }

            /// <summary>
            /// Acts only when the ID was in the cache, so removing an unknown ID sends no list
            /// update and no delete notification.
            /// </summary>
            protected virtual void NotifyRemoveDevice( in PRODUCT_INFO info )
            {
                if( m_ProductInfoCache.Remove( info.ID ) )
                {
                    Log.Info( $"[GameCentricLighting] Remove connected product update. ID: {info.ID}, ProductType: {info.ProductType}" );

                    var infoList = new PRODUCT_INFO_LIST();
                    var valList = m_ProductInfoCache.Values;
                    // Rebuilds the list from the remaining cache; for example with A and B cached,
                    // removing A leaves a one-element array holding B.
                    var index = 0;
                    var array = new PRODUCT_INFO[valList.Count];
                    foreach( var item in valList )
                    {
                        array[index] = item;
                        index++;
                    }
                    infoList.ProductInfoList = array;
                    // The list prop is updated with UpdateBuffer rather than Notify, followed by
                    // the per-device delete prop.
                    m_ConnectedDeviceListProp.UpdateBuffer( infoList );
                    m_DeleteConnectedDeviceProp.Set( info );
                }
            }

            /// <summary>
            /// Inserts or replaces the device in the cache by ID, republishes the whole list from
            /// the cache, then sends the single device on the update prop.
            /// </summary>
            protected virtual void NotifyConnectedDeviceUpdate( in PRODUCT_INFO device )
            {
                Log.Info( $"[GameCentricLighting] Connected device update. ID: {device.ID}, ProductType: {device.ProductType}, Status: {device.Status}" );

                m_ProductInfoCache[device.ID] = device;
                var infoList = new PRODUCT_INFO_LIST();
                var valList = m_ProductInfoCache.Values;
                var index = 0;
                var array = new PRODUCT_INFO[valList.Count];
                foreach( var item in valList )
                {
                    array[index] = item;
                    index++;
                }
                infoList.ProductInfoList = array;
                m_ConnectedDeviceListProp.UpdateBuffer( infoList );
                m_ConnectedDeviceUpdateProp.Set( device );
            }

            protected virtual void NotifyConnectDeviceAck( in MANAGED_COMMAND_ACK<PRODUCT_INFO> ack )
            {
                m_ConnectDeviceAckProp.Set( ack );
            }

            protected virtual void NotifyDisconnectDeviceAck( in MANAGED_COMMAND_ACK<PRODUCT_INFO> ack )
            {
                m_DisconnectDeviceAckProp.Set( ack );
            }

            protected virtual void NotifyNotConnectedDeviceReceived( in PRODUCT_INFO device )
            {
                m_NotConnectedDeviceReceivedProp.Set( device );
            }

            /// <summary>
            /// Rebuilds products from the persisted list at start; entries whose product type has
            /// no factory are kept as they are, without a product.
            /// </summary>
            private void InitLocalCache()
            {
                var productInfoList = new List<PRODUCT_INFO>( m_ConnectedDeviceListProf.Get() );
                for( var index = 0; index < productInfoList.Count; index++ )
                {
                    var productInfo = productInfoList[index];
                    if( m_ProductFactory.TryGetValue( productInfo.ProductType, out var factory ) )
                    {
                        // When a known factory cannot create a product, the entry is dropped from
                        // the cache and the published list, though the profile still keeps it.
                        if( factory.Create( productInfo ) == null )
                        {
                            Log.Warning( $"[GameCentricLighting] Failed to create product. ID: {productInfo.ID}, ProductType: {productInfo.ProductType}" );
                            productInfoList.RemoveAt( index );
                            // Steps the index back after a removal so the shifted next entry is
                            // not skipped; for example with A, B, C where B fails, index returns
                            // to 0 and the next pass reads C at 1.
                            index--;
                        }
                    }
                }

                // The cache is rebuilt from scratch here, and IDs in the list must be unique
                // because ToDictionary throws on a repeated key.
                m_ProductInfoCache = productInfoList.ToDictionary( item => item.ID, item => item );
                NotifyConnectedDeviceList( productInfoList.ToArray() );
            }

            /// <summary>
            /// Reads the persisted list but never writes it, so the same devices are restored by
            /// InitLocalCache on the next Start.
            /// </summary>
            private void UninitLocalCache()
            {
                var productInfoList = new List<PRODUCT_INFO>( m_ConnectedDeviceListProf.Get() );
                for( var index = 0; index < productInfoList.Count; index++ )
                {
                    var productInfo = productInfoList[index];
                    if( m_ProductFactory.TryGetValue( productInfo.ProductType, out var factory ) )
                    {
                        productInfo.Status = DeviceStatus.OFFLINE; // To inform the client that the device is offline.
                        // Each device is reported offline before its product is destroyed; this
                        // also writes the offline entry into the cache and republishes the list.
                        NotifyConnectedDeviceUpdate( productInfo );
                        factory.Destroy( productInfo.ID );
                    }
                }

                // Finally publishes an empty list, replacing the offline list that the updates
                // above built up.
                NotifyConnectedDeviceList( [] );
            }

            void ICommandListened<GameCentricLightingRescanLightingDeviceProp>.OnExecute()
            {
                OnRescanDevice();
            }

            /// <summary>
            /// Handler for a client connect request; every path sends exactly one connect ack with
            /// its own result code, and only the success path changes the list and cache.
            /// </summary>
            private void OnConnectDevice( in PRODUCT_INFO productInfo )
            {
                var productInfoList = new List<PRODUCT_INFO>( m_ConnectedDeviceListProf.Get() );
                var productID = productInfo.ID;

                // The duplicate check runs on the persisted list, not the cache, so a stored
                // device whose product failed to create still counts as present.
                if( productInfoList.Any( item => item.ID == productID ) )
                {
                    Log.Warning( $"[GameCentricLighting] Device already exists in the connected device list. ID: {productID}" );
                    NotifyConnectDeviceAck( new MANAGED_COMMAND_ACK<PRODUCT_INFO>( productInfo, ( int )MANAGED_COMMAND_ACK_CODE.DEVICE_ERROR, "" ) );
                    return;
                }

                if( m_ProductFactory.TryGetValue( productInfo.ProductType, out var factory ) )
                {
                    var product = factory.Create( productInfo );
                    if( product == null )
                    {
                        Log.Warning( $"[GameCentricLighting] Failed to create product. ID: {productInfo.ID}, ProductType: {productInfo.ProductType}" );
                        NotifyConnectDeviceAck( new MANAGED_COMMAND_ACK<PRODUCT_INFO>( productInfo, ( int )MANAGED_COMMAND_ACK_CODE.FAILED, "Failed to create product" ) );
                        return;
                    }
                    // A product whose Connect fails is destroyed before the ack so no half-created
                    // product stays in the factory.
                    if( product.Connect() )
                    {
                        NotifyConnectDeviceAck( new MANAGED_COMMAND_ACK<PRODUCT_INFO>( productInfo, ( int )MANAGED_COMMAND_ACK_CODE.OK, "" ) );
                        NotifyAddConnectedDevice( productInfo );
                        // The ONLINE status goes on a copy, so the ack, the add notification and
                        // the persisted list keep the status the client sent.
                        var value = productInfo;
                        value.Status = DeviceStatus.ONLINE;
                        NotifyConnectedDeviceUpdate( value );
                    }
                    else
                    {
                        Log.Warning( $"[GameCentricLighting] Failed to connect product for device. ID: {productInfo.ID}, ProductType: {productInfo.ProductType}" );
                        factory.Destroy( productID );
                        NotifyConnectDeviceAck( new MANAGED_COMMAND_ACK<PRODUCT_INFO>( productInfo, ( int )MANAGED_COMMAND_ACK_CODE.DEVICE_UNKNOWN, "Failed to connect product" ) );
                        return;
                    }
                }
                else
                {
                    Log.Warning( $"[GameCentricLighting] Not found for product type. ID: {productInfo.ID}, ProductType: {productInfo.ProductType}" );
                    NotifyConnectDeviceAck( new MANAGED_COMMAND_ACK<PRODUCT_INFO>( productInfo, ( int )MANAGED_COMMAND_ACK_CODE.INVALID_ARGUMENT, $"Unsupported device {productInfo.ProductType}({productInfo.ID})" ) );
                    return;
                }

                // The persisted entry keeps the request's status, while the cache already holds
                // the ONLINE copy from NotifyConnectedDeviceUpdate, so the TryAdd below leaves it
                // unchanged.
                productInfoList.Add( productInfo );
                m_ProductInfoCache.TryAdd( productID, productInfo );
                m_ConnectedDeviceListProf.Set( productInfoList.ToArray() );
            }

            /// <summary>
            /// A client disconnect always passes unpair as true, which also triggers a rescan after
            /// a successful removal.
            /// </summary>
            private void OnDisconnectDevice( in PRODUCT_INFO productInfo )
            {
                RemoveConnectedDevice( productInfo, true );
            }

            /// <summary>
            /// Shared by client disconnects (unpair true) and factory-reported invalid devices
            /// (unpair false).
            /// </summary>
            private void RemoveConnectedDevice( in PRODUCT_INFO productInfo, bool unpair )
            {
                var productInfoList = new List<PRODUCT_INFO>( m_ConnectedDeviceListProf.Get() );
                var productID = productInfo.ID;
                var rescanFlag = false;

                // An ID missing from the persisted list returns an error ack before any factory or
                // cache work.
                if( !productInfoList.Any( item => item.ID == productID ) )
                {
                    Log.Warning( $"[GameCentricLighting] Product not found in the connected product list. ID: {productID}" );
                    NotifyDisconnectDeviceAck( new MANAGED_COMMAND_ACK<PRODUCT_INFO>( productInfo, ( int )MANAGED_COMMAND_ACK_CODE.DEVICE_ERROR, $"Device not found {productInfo.ProductType}({productInfo.ID})" ) );
                    return;
                }

                if( m_ProductFactory.TryGetValue( productInfo.ProductType, out var factory ) )
                {
                    var product = factory.GetProduct( productID );
                    if( product != null )
                    {
                        // Unpair is used only for paired products on a client request; otherwise,
                        // and for device-invalid removals, plain Disconnect is called.
                        if( unpair && product is ICentricLightingPairedProduct pairedProduct )
                        {
                            pairedProduct.Unpair();
                        }
                        else
                        {
                            product.Disconnect();
                        }

                        factory.Destroy( productID );
                        NotifyDisconnectDeviceAck( new MANAGED_COMMAND_ACK<PRODUCT_INFO>( productInfo, ( int )MANAGED_COMMAND_ACK_CODE.OK, $"Device disconnected {productInfo.ProductType}({productInfo.ID})" ) );
                        NotifyRemoveDevice( productInfo );
                        rescanFlag = unpair;
                        // A device still ONLINE or READY is republished as not connected so
                        // clients can offer it again; the status is taken from the passed info,
                        // not the stored one.
                        if( productInfo.Status == DeviceStatus.ONLINE || productInfo.Status == DeviceStatus.READY )
                        {
                            NotifyNotConnectedDeviceReceived( productInfo );
                        }
                    }
                    else
                    {
                        // With no live product an error ack is sent, yet the entry is still
                        // removed from the list and cache below.
                        NotifyDisconnectDeviceAck( new MANAGED_COMMAND_ACK<PRODUCT_INFO>( productInfo, ( int )MANAGED_COMMAND_ACK_CODE.DEVICE_ERROR, $"Device not found {productInfo.ProductType}({productInfo.ID})" ) );
                    }
                }
                else
                {
                    // An unknown product type sends no ack, but the stored entry is still removed
                    // below.
                    Log.Warning( $"[GameCentricLighting] Not found for product type. ID: {productInfo.ID}, ProductType: {productInfo.ProductType}" );
                }

                // Removes every entry with this ID, then persists the shorter list; the cache
                // removal may already have been done by NotifyRemoveDevice.
                productInfoList.RemoveAll( item => item.ID == productID );
                m_ProductInfoCache.Remove( productID );
                m_ConnectedDeviceListProf.Set( productInfoList.ToArray() );

                // Rescan runs only after a successful removal with unpair set, so the unpaired
                // device can be rediscovered.
                if( rescanFlag )
                {
                    OnRescanDevice();
                }
            }

            /// <summary>
            /// Returns without waiting, since each factory scans asynchronously and reports back
            /// through OnDeviceUpdated or OnDeviceInvalid.
            /// </summary>
            private void OnRescanDevice()
            {
                foreach( var factory in m_ProductFactory.Values )
                {
                    factory.RescanAsync();
                }
            }

            /// <summary>
            /// Factory callback; its work is queued through the message owner before it reads or
            /// changes the cache.
            /// </summary>
            private void OnDeviceUpdated( PRODUCT_INFO productInfo )
            {
                m_MessageOwner.AsyncExecute( () => // Begin Caches Accessor
                {
                    if( m_ProductFactory.TryGetValue( productInfo.ProductType, out var factory ) )
                    {
                        // A device not in the cache is treated as discovered but not connected,
                        // and its product is not touched.
                        if( !m_ProductInfoCache.ContainsKey( productInfo.ID ) )
                        {
                            NotifyNotConnectedDeviceReceived( productInfo );
                            return;
                        }
                        NotifyConnectedDeviceUpdate( productInfo );
                        var product = factory.GetProduct( productInfo.ID );
                        if( product != null )
                        {
                            // The product is told about the new info after the cache and clients
                            // have already been updated.
                            product.InvalidProductInfo( productInfo );
                        }
                    }
                    else
                    {
                        Log.Warning( $"[GameCentricLighting] Not found for product type. ID: {productInfo.ID}, ProductType: {productInfo.ProductType}" );
                    }
                } ); // End Caches Accessor
            }

            /// <summary>
            /// Factory callback for a device that became invalid; connected devices are removed
            /// without unpairing and without a rescan.
            /// </summary>
            private void OnDeviceInvalid( PRODUCT_INFO productInfo )
            {
                m_MessageOwner.AsyncExecute( () => // Begin Caches Accessor
                {
                    var connected = m_ProductInfoCache.ContainsKey( productInfo.ID );
                    if( connected )
                    {
                        RemoveConnectedDevice( productInfo, false );
                    }
                    // Complements RemoveConnectedDevice, which already republishes ONLINE or READY
                    // devices; for example a connected device reported OFFLINE is republished
                    // here, and an unconnected one always is.
                    if( !connected || ( productInfo.Status != DeviceStatus.ONLINE && productInfo.Status != DeviceStatus.READY ) )
                    {
                        NotifyNotConnectedDeviceReceived( productInfo );
                    }
                } ); // End Caches Accessor
            }

            /// <summary>
            /// Queues work for m_MessageProcessor and accepts it only while the lifecycle helper
            /// reports running.
            /// </summary>
            private readonly SafeMessageOwner m_MessageOwner;
            /// <summary>
            /// Async IPC built on the same processor, so incoming requests share the processor with
            /// the queued cache work.
            /// </summary>
            private readonly AsyncServiceIPC m_IPC;
            private readonly GameCentricLightingConnectedDeviceListProp.Service m_ConnectedDeviceListProp = new GameCentricLightingConnectedDeviceListProp.Service();
            private readonly GameCentricLightingAddConnectedDeviceProp.Service m_AddConnectedDeviceProp = new GameCentricLightingAddConnectedDeviceProp.Service();
            private readonly GameCentricLightingDeleteConnectedDeviceProp.Service m_DeleteConnectedDeviceProp = new GameCentricLightingDeleteConnectedDeviceProp.Service();
            private readonly GameCentricLightingConnectedDeviceUpdateProp.Service m_ConnectedDeviceUpdateProp = new GameCentricLightingConnectedDeviceUpdateProp.Service();
            private readonly GameCentricLightingConnectDeviceProp.Service m_ConnectDeviceProp = new GameCentricLightingConnectDeviceProp.Service();
            private readonly GameCentricLightingConnectDeviceAckProp.Service m_ConnectDeviceAckProp = new GameCentricLightingConnectDeviceAckProp.Service();
            private readonly GameCentricLightingDisconnectDeviceProp.Service m_DisconnectDeviceProp = new GameCentricLightingDisconnectDeviceProp.Service();
            private readonly GameCentricLightingDisconnectDeviceAckProp.Service m_DisconnectDeviceAckProp = new GameCentricLightingDisconnectDeviceAckProp.Service();
            private readonly GameCentricLightingRescanLightingDeviceProp.Service m_RescanLightingDeviceProp = new GameCentricLightingRescanLightingDeviceProp.Service();
            private readonly GameCentricLightingNotConnectedDeviceReceivedProp.Service m_NotConnectedDeviceReceivedProp = new GameCentricLightingNotConnectedDeviceReceivedProp.Service();

            private readonly MessageProcessor m_MessageProcessor = new MessageProcessor();
            /// <summary>
            /// Tracks running and stopping state apart from the processor; the owner checks it, and
            /// PreStop stops new messages being sent during teardown.
            /// </summary>
            private readonly MessageProcessorLifecycleHelper m_MessageProcessorLifecycleHelper = new MessageProcessorLifecycleHelper();

            /// <summary>
            /// Profile storage opened on the game-centric lighting config path in Start.
            /// </summary>
            private readonly Profile m_Profile = new Profile();

            /// <summary>
            /// Persisted connected-device list stored in m_Profile; it survives Stop and is
            /// reloaded by InitLocalCache.
            /// </summary>
            private readonly GameCentricLightingConnectedDeviceListProf m_ConnectedDeviceListProf = new GameCentricLightingConnectedDeviceListProf();

            /// <summary>
            /// Working set of connected devices, replaced as a whole by InitLocalCache and kept in
            /// step with the list prop by the Notify methods.
            /// </summary>
            private Dictionary<string, PRODUCT_INFO> m_ProductInfoCache = []; // Key: ID

            /// <summary>
            /// One factory per product type; a second factory with the same type trips QE.Verify
            /// during Register.
            /// </summary>
            private readonly Dictionary<string, ICentricLightingProductFactory> m_ProductFactory = []; // Key: ProductType
        }

        /// <summary>
        /// Given to each factory on Start; the service queues both callbacks through its message
        /// owner before touching its state.
        /// </summary>
        public struct PRODUCT_FACTORY_CALLBACKS
        {
            public Action<PRODUCT_INFO> OnDeviceUpdated;
            public Action<PRODUCT_INFO> OnDeviceInvalid;
        }

        /// <summary>
        /// Requests a client can send; the Client implements the connect and disconnect methods
        /// explicitly and the rescan one publicly.
        /// </summary>
        public interface ICentricLightingProductManagmentClient
        {
            public void ConnectDevice( in PRODUCT_INFO device );
            public void DisconnectDevice( in PRODUCT_INFO device );
            public void RescanLigtingDevice();
        }

        /// <summary>
        /// Contract the service relies on: a unique ProductType key, Create returning null on
        /// failure, GetProduct returning null for an unknown ID, and Destroy by ID.
        /// </summary>
        public interface ICentricLightingProductFactory
        {
            bool Start( QEIPC.Service ipcService, in PRODUCT_FACTORY_CALLBACKS callbacks, SafeMessageOwner messageOwner );
            void Stop();
            string ProductType { get; }
            ICentricLightingProduct? Create( in PRODUCT_INFO productInfo );
            void Destroy( string productID );
            ICentricLightingProduct? GetProduct( string productID );
            void RescanAsync();
        }

        /// <summary>
        /// A created device; Connect reports success as a bool, and InvalidProductInfo receives
        /// each fresh update for a connected device.
        /// </summary>
        public interface ICentricLightingProduct
        {
            bool Connect();
            void Disconnect();
            void InvalidProductInfo( in PRODUCT_INFO productInfo );
        }

        /// <summary>
        /// Products that also hold a pairing; on a client disconnect, Unpair is called instead of
        /// Disconnect.
        /// </summary>
        public interface ICentricLightingPairedProduct : ICentricLightingProduct
        {
            void Unpair();
        }
    }
}
