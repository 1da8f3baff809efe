/*
 * Carries product (device) state between a service and its listeners over IPC using fixed binary
 * layouts. A BaseListener registers handlers for the five notification IDs on a ClientIPC and then
 * sends a subscribe request as a consistent message. The BaseService side records each subscribing
 * target and answers by broadcasting the full product list. Later online, offline, ready and
 * not-ready changes reach the service's On* methods, are copied into unmanaged buffers and are
 * sent to every recorded subscriber. Subscribe must come before Unsubscribe, and Register before
 * Unregister, and the finalizers of both bases verify that each pair was completed.
 */
using System;
using System.Collections.Generic;
using QEDebug;
using static QEDebug.QE;
using static QEDebug.Log;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace QECommon
{
    public class ProductManagement
    {
        public const string IPC_PATH = "QE_PRODUCT_MANAGEMENT";

        /// <summary>
        /// Client-side base. Subclasses implement the five On* callbacks, and OnMessage calls one
        /// of them after decoding the raw buffer.
        /// </summary>
        public abstract class BaseListener : IIPCClient
        {
            /// <summary>
            /// The finalizer only checks that Unsubscribe ran. A listener that still holds its
            /// subscription fails the Verify.
            /// </summary>
            ~BaseListener()
            {
                Verify( m_pSubscription == null );
            }

            public bool Subscribe( ClientIPC ipc )
            {
                Verify( ipc != null );

                // Handlers are registered before the subscribe request is created, so the product
                // list the service sends back in reply already has a handler to land on.
                ipc.Register( DEVICE_ONLINE_MSG, this );
                ipc.Register( DEVICE_READY_MSG, this );
                ipc.Register( DEVICE_NOT_READY_MSG, this );
                ipc.Register( DEVICE_OFFLINE_MSG, this );
                ipc.Register( VALID_DEVICE_LIST_MSG, this );

                var msg = new QEIPC.IPC_MSG( SUBSCRIBE_MSG );
                // The subscription is kept as a consistent message and is released in Unsubscribe.
                // A null result means subscribing failed, so every handler registered above is
                // removed again and false is returned.
                m_pSubscription = ipc.CreateConsistentMessage( in msg );
                if ( m_pSubscription == null )
                {
                    ipc.Unregister( DEVICE_ONLINE_MSG );
                    ipc.Unregister( DEVICE_READY_MSG );
                    ipc.Unregister( DEVICE_NOT_READY_MSG );
                    ipc.Unregister( DEVICE_OFFLINE_MSG );
                    ipc.Unregister( VALID_DEVICE_LIST_MSG );
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Requires a successful Subscribe first (m_pSubscription non-null). It sends the
            /// unsubscribe request, drops the five handlers and releases the subscription, which
            /// leaves the listener able to Subscribe again.
            /// </summary>
            public void Unsubscribe( ClientIPC ipc )
            {
                Verify( ipc != null );
                Verify( m_pSubscription != null );

                var msg = new QEIPC.IPC_MSG( UNSUBSCRIBE_MSG );
                ipc.SendMessage( in msg );

                ipc.Unregister( DEVICE_ONLINE_MSG );
                ipc.Unregister( DEVICE_READY_MSG );
                ipc.Unregister( DEVICE_NOT_READY_MSG );
                ipc.Unregister( DEVICE_OFFLINE_MSG );
                ipc.Unregister( VALID_DEVICE_LIST_MSG );

                m_pSubscription.Release( );
                m_pSubscription = null;
            }

            protected abstract void OnProductOnline( in PRODUCT_INFO device );

            protected abstract void OnProductOffline( in PRODUCT_INFO device );

            protected abstract void OnProductReady( in PRODUCT_INFO device );

            protected abstract void OnProductNotReady( in PRODUCT_INFO device );

            protected abstract void OnProductList( PRODUCT_INFO[ ] deviceList, UInt32 validCount );

            public void OnMessage( IntPtr msgBuf )
            {
                Verify( msgBuf != IntPtr.Zero );
                // The message ID is taken from the first two bytes of the buffer, which is the
                // start of the IPC_MSG header.
                var msgID = (UInt16)Marshal.ReadInt16( msgBuf );
                switch ( msgID )
                {
                    case DEVICE_ONLINE_MSG:
                        {
                            OnProductOnline( GetProduct( msgBuf ) );
                            break;
                        }

                    case DEVICE_READY_MSG:
                        {
                            OnProductReady( GetProduct( msgBuf ) );
                            break;
                        }

                    case DEVICE_OFFLINE_MSG:
                        {
                            OnProductOffline( GetProduct( msgBuf ) );
                            break;
                        }

                    case DEVICE_NOT_READY_MSG:
                        {
                            OnProductNotReady( GetProduct( msgBuf ) );
                            break;
                        }

                    // Any ID other than the four single-device notifications lands here, and the
                    // Verify asserts that it is the device list.
                    case VALID_DEVICE_LIST_MSG:
                    default:
                        {
                            Verify( msgID == VALID_DEVICE_LIST_MSG );
                            // The decoding below assumes the header is exactly two UInt32 values:
                            // the ID word at offset 0 and the total length at offset 4. The device
                            // count therefore sits at offset 8.
                            Verify( sizeof( UInt32 ) + sizeof( UInt32 ) == Marshal.SizeOf< QEIPC.IPC_MSG >( ) );

                            var deviceCount = (UInt32)Marshal.ReadInt32( msgBuf + sizeof( UInt32 ) + sizeof( UInt32 ) );
                            // Checks the declared length against header, count and entries. For
                            // example, with 3 devices the length must be 8 + 4 + 3 *
                            // sizeof(PRODUCT_INFO).
                            Verify( Marshal.ReadInt32( msgBuf + sizeof( UInt32 ) ) == Marshal.SizeOf< QEIPC.IPC_MSG >( ) + sizeof( UInt32 ) + Marshal.SizeOf< PRODUCT_INFO >( ) * deviceCount );

                            var deviceList = new PRODUCT_INFO[ deviceCount ];
                            // Skips the header and the count to reach the first entry at offset
                            // 12. Each iteration then steps by one PRODUCT_INFO size, matching how
                            // NotifyDeviceList packs the entries.
                            msgBuf += Marshal.SizeOf< QEIPC.IPC_MSG >( ) + sizeof( UInt32 );
                            for ( UInt32 i = 0; i < deviceCount; ++i )
                            {
                                deviceList[ i ] = Marshal.PtrToStructure< PRODUCT_INFO >( msgBuf );
                                msgBuf += Marshal.SizeOf< PRODUCT_INFO >( );
                            }

                            OnProductList( deviceList, deviceCount );
                            break;
                        }
                }
            }

            /// <summary>
            /// Reads a single-device notification as a DEVICE_NOTIFY_MSG and returns only its
            /// PRODUCT_INFO part.
            /// </summary>
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            protected static PRODUCT_INFO GetProduct( IntPtr notifyMsg )
            {
                return Marshal.PtrToStructure< DEVICE_NOTIFY_MSG >( notifyMsg ).Device;
            }

            /// <summary>
            /// Non-null exactly between a successful Subscribe and the matching Unsubscribe.
            /// </summary>
            protected QEIPC.ConsistentMsg m_pSubscription = null;
        }

        /// <summary>
        /// Service-side base. It tracks subscribing targets, answers subscribe requests with the
        /// list from OnQueryProductList and sends device changes to all subscribers.
        /// </summary>
        public abstract class BaseService : IIPCService
        {
            /// <summary>
            /// The finalizer checks that Unregister emptied the subscriber list.
            /// </summary>
            ~BaseService()
            {
                Verify( m_Subscribers.Count == 0 );
            }

            public void Register( ServiceIPC ipc )
            {
                Verify( ipc != null );

                // Register expects an empty subscriber list, so the service cannot be registered
                // again while it still holds targets from an earlier registration.
                lock ( this )
                {
                    Verify( m_Subscribers.Count == 0 );
                }

                ipc.Register( SUBSCRIBE_MSG, this );
                ipc.Register( UNSUBSCRIBE_MSG, this );
            }

            public void Unregister( ServiceIPC ipc )
            {
                Verify( ipc != null );

                // Message handlers are removed before the held targets are released and cleared.
                ipc.Unregister( SUBSCRIBE_MSG );
                ipc.Unregister( UNSUBSCRIBE_MSG );

                lock ( this )
                {
                    foreach ( var client in m_Subscribers )
                    {
                        client.Release( );
                    }

                    m_Subscribers.Clear( );
                }
            }

            protected abstract PRODUCT_INFO[ ] OnQueryProductList( );

            /// <summary>
            /// Each of the four public On* methods logs the change and forwards it to NotifyDevice
            /// with the matching notification ID.
            /// </summary>
            public void OnDeviceOnline( in PRODUCT_INFO value )
            {
                Log.Info( "send DeviceOnline msg, ProductType:" + value.ProductType + ", DeviceID:" + value.DeviceID );

                NotifyDevice( DEVICE_ONLINE_MSG, in value );
            }

            public void OnDeviceOffline( in PRODUCT_INFO value )
            {
                Log.Info( "send DeviceOffline msg, ProductType:" + value.ProductType + ", DeviceID:" + value.DeviceID );

                NotifyDevice( DEVICE_OFFLINE_MSG, in value );
            }

            public void OnDeviceReady( in PRODUCT_INFO value )
            {
                Log.Info( "send DeviceReady msg, ProductType:" + value.ProductType + ", DeviceID:" + value.DeviceID );

                NotifyDevice( DEVICE_READY_MSG, in value );
            }

            public void OnDeviceNotReady( in PRODUCT_INFO value )
            {
                Log.Info( "send DeviceNotReady msg, ProductType:" + value.ProductType + ", DeviceID:" + value.DeviceID );

                NotifyDevice( DEVICE_NOT_READY_MSG, in value );
            }

            public void OnMessage( QEIPC.Target client, IntPtr msgBuf )
            {
                Verify( client != null );
                Verify( msgBuf != IntPtr.Zero );
                var msgID = (UInt16)Marshal.ReadInt16( msgBuf );
                switch ( msgID )
                {
                    case SUBSCRIBE_MSG:
                        {
                            lock ( this )
                            {
                                // A target that is already in the list is replaced: the stored
                                // reference is released and the new one is stored, so each target
                                // appears once. In both paths the new client gets one Refer, which
                                // is balanced by a later Release.
                                var index = m_Subscribers.FindIndex( target => target.Equals( client ) );
                                if ( index == -1 )
                                {
                                    m_Subscribers.Add( client );
                                }
                                else
                                {
                                    Verify( index >= 0 );
                                    m_Subscribers[ index ].Release( );
                                    m_Subscribers[ index ] = client;
                                }

                                client.Refer( );
                            }

                            // The list is queried and broadcast to every subscriber, not only the
                            // one that just subscribed. This runs outside the lock, and
                            // NotifyDeviceList takes the lock again to send.
                            NotifyDeviceList( OnQueryProductList( ) );
                            break;
                        }

                    case UNSUBSCRIBE_MSG:
                    default:
                        {
                            // Any ID other than subscribe is treated as unsubscribe, and the
                            // Verify asserts that it is one. Unsubscribing a target that is not in
                            // the list does nothing.
                            Verify( msgID == UNSUBSCRIBE_MSG );
                            lock ( this )
                            {
                                var index = m_Subscribers.FindIndex( target => target.Equals( client ) );
                                if ( index != -1 )
                                {
                                    Verify( index >= 0 );
                                    m_Subscribers[ index ].Release( );
                                    m_Subscribers.RemoveAt( index );
                                }
                            }
                            break;
                        }
                }
            }

            /// <summary>
            /// Builds one unmanaged buffer, sends it to every subscriber and then frees it. The
            /// layout is a UInt32 ID, a UInt32 total length, a UInt32 count, then the entries back
            /// to back. For example, an empty array gives a 12-byte message with a count of 0.
            /// </summary>
            protected void NotifyDeviceList( PRODUCT_INFO[ ] valueList )
            {
                Verify( sizeof( UInt32 ) + sizeof( UInt32 ) == Marshal.SizeOf< QEIPC.IPC_MSG >( ) );

                var msgLength = Marshal.SizeOf< QEIPC.IPC_MSG >( ) + Marshal.SizeOf< UInt32 >( ) + Marshal.SizeOf< PRODUCT_INFO >( ) * valueList.Length;
                Verify( msgLength > 0 );

                var msgBuf = Marshal.AllocHGlobal( msgLength );
                var ptr = msgBuf;

                Marshal.WriteInt32( ptr, VALID_DEVICE_LIST_MSG );
                ptr += sizeof( UInt32 );

                Marshal.WriteInt32( ptr, msgLength );
                ptr += sizeof( UInt32 );

                Marshal.WriteInt32( ptr, valueList.Length );
                ptr += sizeof( UInt32 );

                foreach ( var value in valueList )
                {
                    Marshal.StructureToPtr( value, ptr, false );
                    ptr += Marshal.SizeOf< PRODUCT_INFO >( );
                }

                lock ( this )
                {
                    // On the subscribe path a subscriber has just been added before this runs, and
                    // the Verify asserts that the list is not empty.
                    Verify( m_Subscribers.Count != 0 );
                    foreach ( var client in m_Subscribers )
                    {
                        client.SendMessage( msgBuf );
                    }
                }

                // The buffer is freed only after every SendMessage call has returned.
                Marshal.FreeHGlobal( msgBuf );
            }

            /// <summary>
            /// Returns early, without allocating, when nobody is subscribed. The count check and
            /// the sending use separate locks, so the loop sends to whatever subscribers exist by
            /// then, possibly none.
            /// </summary>
            protected void NotifyDevice( UInt16 msgID, in PRODUCT_INFO value )
            {
                lock ( this )
                {
                    if ( m_Subscribers.Count == 0 )
                    {
                        return;
                    }
                }

                var msgBuf = Marshal.AllocHGlobal( Marshal.SizeOf< DEVICE_NOTIFY_MSG >( ) );

                Marshal.StructureToPtr( new DEVICE_NOTIFY_MSG( msgID, value ), msgBuf, false );

                lock ( this )
                {
                    foreach ( var client in m_Subscribers )
                    {
                        client.SendMessage( msgBuf );
                    }
                }

                Marshal.FreeHGlobal( msgBuf );
            }

            /// <summary>
            /// Targets that currently hold a subscription. Each entry got one Refer and is Released
            /// on unsubscribe, resubscribe or Unregister. Every access is guarded by lock(this).
            /// </summary>
            private readonly List< QEIPC.Target > m_Subscribers = new( );
        }

        /// <summary>
        /// Message IDs shared by both sides. IDs 2 to 5 are single-device notifications, 6 and 7
        /// are requests from listeners, and 8 carries the full list.
        /// </summary>
        protected const UInt16 DEVICE_ONLINE_MSG = 2;
        protected const UInt16 DEVICE_OFFLINE_MSG = 3;
        protected const UInt16 DEVICE_READY_MSG = 4;
        protected const UInt16 DEVICE_NOT_READY_MSG = 5;
        protected const UInt16 SUBSCRIBE_MSG = 6;
        protected const UInt16 UNSUBSCRIBE_MSG = 7;
        protected const UInt16 VALID_DEVICE_LIST_MSG = 8;

        /// <summary>
        /// Wire form of a single-device notification: the IPC header followed directly by one
        /// PRODUCT_INFO. Pack = 1 keeps padding out from between them.
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode )]
        protected struct DEVICE_NOTIFY_MSG
        {
            public QEIPC.IPC_MSG Header;
            public PRODUCT_INFO Device;

            public DEVICE_NOTIFY_MSG( UInt16 msgID, in PRODUCT_INFO device )
            {
                this.Header.MsgID = msgID;
                // The header length covers the whole struct, header included.
                this.Header.Length = (uint)Marshal.SizeOf< DEVICE_NOTIFY_MSG >( );
                this.Device = device;
            }
        }

    }
}
