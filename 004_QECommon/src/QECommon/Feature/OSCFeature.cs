/*
 * Relays online products from one process to subscribed processes over an IPC channel at a fixed
 * path, and publishes a shared language code. The Service side keeps the supported products now
 * online and a list of subscribed client targets. A subscribe message adds the client and is
 * answered with the full product list, and each supported product that later comes online is
 * pushed to every subscriber. The Client side subscribes after starting, decodes list and
 * single-product messages, and hands each product to the callback registered for its type. On each
 * side Start must come before Stop, and the finalizers assert that Stop ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QECommon.Feature
{
	public class OSCFeature
	{
		private const string IPC_PATH = "QE_OSC_PRODUCTS";
		/// <summary>
		/// The first two bytes of every message are read as one of these IDs. Subscribe and
		/// unsubscribe go from client to service; the list and online messages go from service to
		/// client.
		/// </summary>
		private const UInt16 SUBSCRIBE_MSG = 2;
		private const UInt16 UNSUBSCRIBE_MSG = 3;
		private const UInt16 PRODUST_LIST_MSG = 4;
		private const UInt16 PRODUST_ONLINE_MSG = 5;

		public class Service : IIPCService
		{
			private QEIPC.Service m_pIPCService;
			private readonly ServiceIPC m_IPC = new ServiceIPC();

			/// <summary>
			/// Product types this service relays; products of any other type are ignored by the
			/// online and offline notifications.
			/// </summary>
			private string[] m_SupportProducts = Array.Empty<string>();
			/// <summary>
			/// Supported products now online, in arrival order; a new subscriber receives this
			/// whole list as its first product message.
			/// </summary>
			private List<PRODUCT_INFO> m_ValidProducts = new List<PRODUCT_INFO>();
			/// <summary>
			/// Each target here holds one reference taken with Refer, released on unsubscribe,
			/// resubscribe or Stop; guarded by lock(this).
			/// </summary>
			private readonly List<QEIPC.Target> m_Subscribers = new List<QEIPC.Target>();

			private string m_LanguageCode = String.Empty;
			private readonly LanguageCodeProp.Service m_LanguageCodeProp = new LanguageCodeProp.Service();

			public Service( string[] products )
			{
				this.m_SupportProducts = products;
			}

			~Service()
			{
				QEDebug.QE.Verify( this.m_pIPCService == null );
				QEDebug.QE.Verify( this.m_ValidProducts.Count == 0 );
				QEDebug.QE.Verify( this.m_Subscribers.Count == 0 );
			}

			public bool Start( QEIPC.Service ipcService )
			{
				QEDebug.QE.Verify( this.m_ValidProducts.Count == 0 );
				QEDebug.QE.Verify( this.m_pIPCService == null );

				this.m_pIPCService = ipcService;
				// The property is registered with the stored code, so a language set before Start
				// still reaches clients.
				lock( this.m_LanguageCode ) {
					this.m_LanguageCodeProp.Register( this.m_IPC, null, new STRING( this.m_LanguageCode ) );
				}
				this.m_IPC.Register( SUBSCRIBE_MSG, this );
				this.m_IPC.Register( UNSUBSCRIBE_MSG, this );
				if( !this.m_IPC.Start( this.m_pIPCService, IPC_PATH ) ) {
					QEDebug.Log.Error( "IPC service start failed. path=" + IPC_PATH );
					// Clearing the reference makes Stop skip its teardown after a failed Start.
					this.m_pIPCService = null;
					return false;
				}

				return true;
			}

			public void Stop()
			{
				if( this.m_pIPCService != null ) {
					QEDebug.QE.Verify( this.m_ValidProducts.Count == 0 );

					// Teardown follows Start in reverse: the IPC stops first, then handlers and
					// the property are unregistered, then every subscriber reference is released.
					this.m_IPC.Stop();
					this.m_IPC.Unregister( UNSUBSCRIBE_MSG );
					this.m_IPC.Unregister( SUBSCRIBE_MSG );
					this.m_LanguageCodeProp.Unregister( this.m_IPC );

					foreach( var target in this.m_Subscribers ) {
						target.Release();
					}
					this.m_Subscribers.Clear();

					this.m_pIPCService = null;
				}
			}

			public void NotifyLanguageChanged( string languageCode )
			{
				lock( this.m_LanguageCode ) {
					this.m_LanguageCode = languageCode;
				}

				// Before Start only the stored value changes; Start later registers the property
				// with it.
				if( this.m_IPC.IsStarted() ) {
					this.m_LanguageCodeProp.Notify( new STRING( languageCode ) );
				}
			}

			public void NotifyProductOnline( in PRODUCT_INFO productInfo )
			{
				if( this.m_SupportProducts.Contains( productInfo.ProductType ) ) {
					QEDebug.QE.Verify( this.m_pIPCService != null );
					QEDebug.QE.Verify( !this.m_ValidProducts.Contains( productInfo ) );

					// Recorded before broadcasting, so a client subscribing afterwards still gets
					// this product in its list.
					this.m_ValidProducts.Add( productInfo );
					NotifyProduct( PRODUST_ONLINE_MSG, in productInfo );
				}
			}

			public void NotifyProductOffline( in PRODUCT_INFO productInfo )
			{
				// Subscribers get no message here; the product only disappears from lists sent to
				// later subscribers.
				if( this.m_SupportProducts.Contains( productInfo.ProductType ) ) {
					QEDebug.QE.Verify( this.m_ValidProducts.Contains( productInfo ) );
					this.m_ValidProducts.Remove( productInfo );
				}
			}

			private unsafe void NotifyProductList( QEIPC.Target client )
			{
				QEDebug.QE.Verify( client != null );
				QEDebug.QE.Verify( sizeof( UInt32 ) + sizeof( UInt32 ) == Marshal.SizeOf<QEIPC.IPC_MSG>() );

				// The layout is an 8-byte header (ID, total length), a 32-bit product count, then
				// each product as MarshalValue writes it. With products of 20 and 30 bytes,
				// msgLength = 8 + 4 + 50 = 62; with none it is 12 and the count is 0.
				int msgLength = Marshal.SizeOf<QEIPC.IPC_MSG>()	+ Marshal.SizeOf<UInt32>() + this.m_ValidProducts.Sum( info => info.GetLength() );
				QEDebug.QE.Verify( msgLength > 0 );

				var pMsg = Marshal.AllocHGlobal( msgLength );
				{
					var pCurrent = pMsg;

					// The header is written as two 32-bit words; the Verify above checks that
					// IPC_MSG is exactly those 8 bytes.
					Marshal.WriteInt32( pCurrent, (Int32)PRODUST_LIST_MSG ); pCurrent += sizeof( UInt32 );
					Marshal.WriteInt32( pCurrent, (Int32)msgLength ); pCurrent += sizeof( UInt32 );

					Marshal.WriteInt32( pCurrent, (Int32)this.m_ValidProducts.Count ); pCurrent += sizeof( UInt32 );

					foreach( var info in this.m_ValidProducts ) {
						info.MarshalValue( ref pCurrent );
					}

					lock( this ) {
						client.SendMessage( pMsg );
					}
				}
				Marshal.FreeHGlobal( pMsg );
			}

			private void NotifyProduct( UInt16 msgID, in PRODUCT_INFO value )
			{
				lock( this ) {
					// Returning here builds no buffer when nobody listens. The lock is released
					// while marshalling and taken again for the sends, where one buffer goes to
					// every subscriber and is freed after the last send.
					if( this.m_Subscribers.Count == 0 ) {
						return;
					}
				}

				// PRODUCT_INFO holds strings: its fields follow the header as FieldMarshaler writes them
				int msgLength = Marshal.SizeOf<QEIPC.IPC_MSG>() + value.GetLength();
				var pMsg = Marshal.AllocHGlobal( msgLength );
				Marshal.StructureToPtr( new QEIPC.IPC_MSG { MsgID = msgID, Length = (UInt32)msgLength }, pMsg, false );
				var pValue = pMsg + Marshal.SizeOf<QEIPC.IPC_MSG>();
				value.MarshalValue( ref pValue );
				lock( this ) {
					foreach( var subscriber in this.m_Subscribers ) {
						subscriber.SendMessage( pMsg );
					}
				}
				Marshal.FreeHGlobal( pMsg );
			}

			void IIPCService.OnMessage( QEIPC.Target client, IntPtr msgBuf )
			{
				QEDebug.QE.Verify( client != null );
				QEDebug.QE.Verify( msgBuf != IntPtr.Zero );

				// Any ID other than SUBSCRIBE_MSG is handled as an unsubscribe.
				UInt16 msgID = (UInt16)Marshal.ReadInt16( msgBuf );
				if( msgID == SUBSCRIBE_MSG ) {
					QEDebug.Log.Info( "SUBSCRIBE_MSG" );

					lock( this ) {
						// A client that subscribes again replaces its earlier target, whose
						// reference is released. Either way the new target gets one reference, so
						// each entry holds exactly one.
						int index = this.m_Subscribers.FindIndex( target => target.Equals( client ) );
						if( index == -1 ) {
							this.m_Subscribers.Add( client );
						} else {
							QEDebug.QE.Verify( index >= 0 );

							this.m_Subscribers[index].Release();
							this.m_Subscribers[index] = client;
						}
						client.Refer();
					}

					// Sent outside the lock and only to this client, as its starting snapshot.
					NotifyProductList( client );
				} else {
					QEDebug.QE.Verify( msgID == UNSUBSCRIBE_MSG );

					lock( this ) {
						int index = this.m_Subscribers.FindIndex( target => target.Equals( client ) );
						// Unsubscribing a client not in the list does nothing.
						if( index != -1 ) {
							QEDebug.QE.Verify( index >= 0 );

							this.m_Subscribers[index].Release();
							this.m_Subscribers.RemoveAt( index );
						}
					}
				}
			}
		}

		public class Client : IIPCClient, IPropListened<LanguageCodeProp, STRING>
		{
			public delegate void OnLanguageCodeDelegate( in string languageCode );
			public delegate void OnProductOnlineDelegate( in PRODUCT_INFO productInfo );
			public delegate void OnProductOfflineDelegate( in PRODUCT_INFO productInfo );

            /// <summary>
            /// Non-null exactly while the client is started; Stop and the finalizer depend on it.
            /// </summary>
            protected QEIPC.ConsistentMsg m_pSubscription;

			private QEIPC.Client m_pIPCClient;
            private readonly ClientIPC m_IPC = new ClientIPC();

            /// <summary>
            /// Maps a product type to its online callback; products whose type has no entry are
            /// dropped.
            /// </summary>
            private readonly SortedList<string, OnProductOnlineDelegate> m_SupportProducts = new SortedList<string, OnProductOnlineDelegate>();
			private OnLanguageCodeDelegate m_pLanguageCodeDelegate;
			private readonly LanguageCodeProp.Client m_LanguageCodeProp = new LanguageCodeProp.Client();

			~Client()
			{
				QEDebug.QE.Verify( this.m_pSubscription == null );
			}

			public bool Start( QEIPC.Client ipcClient, OnLanguageCodeDelegate notify )
			{
				QEDebug.QE.Verify( this.m_pIPCClient == null );
				QEDebug.QE.Verify( this.m_pSubscription == null );
				QEDebug.QE.Verify( this.m_pLanguageCodeDelegate == null );

				this.m_pLanguageCodeDelegate = notify;
				this.m_pIPCClient = ipcClient;
				this.m_IPC.Register( PRODUST_LIST_MSG, this );
				this.m_IPC.Register( PRODUST_ONLINE_MSG, this );
				// Each failure path undoes what was registered so far, restoring the fields to
				// their state before Start.
				if( !this.m_IPC.Start( this.m_pIPCClient, IPC_PATH ) ) {
					QEDebug.Log.Error( "IPC client start failed. path=" + IPC_PATH );
					this.m_pIPCClient = null;
					this.m_pLanguageCodeDelegate = null;
					this.m_IPC.Unregister( PRODUST_ONLINE_MSG );
					this.m_IPC.Unregister( PRODUST_LIST_MSG );
					return false;
				}
				this.m_LanguageCodeProp.Subscribe( this.m_IPC, this );
				// The subscribe message is created last, after the handlers are in place for the
				// list the service sends back.
				this.m_pSubscription = this.m_IPC.CreateConsistentMessage( new QEIPC.IPC_MSG( SUBSCRIBE_MSG ) );
				if( this.m_pSubscription == null ) {
					this.m_IPC.Stop();
					this.m_LanguageCodeProp.Unsubscribe( this.m_IPC );
					this.m_IPC.Unregister( PRODUST_ONLINE_MSG );
					this.m_IPC.Unregister( PRODUST_LIST_MSG );
					this.m_pIPCClient = null;
					this.m_pLanguageCodeDelegate = null;
					return false;
				}

				return true;
			}

			public void Stop()
			{
				if( this.m_pSubscription != null ) {
					// Unsubscribe is sent while the IPC still runs, before the subscription is
					// released and the channel stopped.
					this.m_IPC.SendMessage( new QEIPC.IPC_MSG( UNSUBSCRIBE_MSG ) );
					this.m_pSubscription.Release();
					this.m_pSubscription = null;

					this.m_LanguageCodeProp.Unsubscribe( this.m_IPC );
					this.m_IPC.Stop();
					this.m_IPC.Unregister( PRODUST_ONLINE_MSG );
					this.m_IPC.Unregister( PRODUST_LIST_MSG );
					this.m_pIPCClient = null;
					this.m_pLanguageCodeDelegate = null;
				}
			}

			public void RegisterProduct( string productType, OnProductOnlineDelegate notify )
			{
				// One callback per type; a duplicate key would also make SortedList.Add throw.
				QEDebug.QE.Verify( !this.m_SupportProducts.ContainsKey( productType ) );

				this.m_SupportProducts.Add( productType, notify );
			}

			public void UnregisterProduct( string productType )
			{
				QEDebug.QE.Verify( this.m_SupportProducts.ContainsKey( productType ) );

				this.m_SupportProducts.Remove( productType );
			}

			private void OnProductOnline( in PRODUCT_INFO info )
			{
				if( this.m_SupportProducts.ContainsKey( info.ProductType ) ) {
					this.m_SupportProducts[info.ProductType]( in info );
				}
			}

			private void OnProductList( in PRODUCT_INFO[] infoList )
			{
				// Listed products reach the same per-type callback as single online notifications.
				foreach( var info in infoList ) {
					OnProductOnline( in info );
				}
			}

			void IIPCClient.OnMessage( IntPtr msgBuf )
			{
				QEDebug.QE.Verify( msgBuf != IntPtr.Zero );

				UInt16 msgID = (UInt16)Marshal.ReadInt16( msgBuf );
				if( msgID == PRODUST_LIST_MSG ) {
					QEDebug.QE.Verify( sizeof( UInt32 ) + sizeof( UInt32 ) == Marshal.SizeOf<QEIPC.IPC_MSG>() );

					// Reads the length word and the count that follows it; the cursor then starts
					// past both, and pEnd marks where the products must end.
					UInt32 msgLength = (UInt32)Marshal.ReadInt32( msgBuf + sizeof( UInt32 ) );
					UInt32 deviceCount = (UInt32)Marshal.ReadInt32( msgBuf + sizeof( UInt32 ) + sizeof( UInt32 ) );
					var infoList = new PRODUCT_INFO[deviceCount];

					var pEnd = msgBuf + (nint)msgLength;
					msgBuf += Marshal.SizeOf<QEIPC.IPC_MSG>() + sizeof( UInt32 );

					for( UInt32 i = 0 ; i < deviceCount ; i++ ) {
						infoList[i] = default( PRODUCT_INFO ).UnmarshalValue( ref msgBuf );
					}
					// The products must end exactly at the declared length, otherwise the whole
					// list is dropped and no callback runs. For length 62 and count 2, the two
					// products must span bytes 12 to 62.
					if( msgBuf != pEnd ) {
						QEDebug.Log.Error( "Invalid product list message. length=" + msgLength + " count=" + deviceCount );
						return;
					}

					OnProductList( in infoList );
				} else {
					QEDebug.QE.Verify( msgID == PRODUST_ONLINE_MSG );

					var info = GetProduct( msgBuf );
					OnProductOnline( in info );
				}
			}

			void IPropListened<LanguageCodeProp, STRING>.OnChanged( in STRING value )
			{
				QEDebug.QE.Verify( this.m_pLanguageCodeDelegate != null );

				// An empty language name is not forwarded to the delegate.
				if( value.Name.Length != 0 ) {
					this.m_pLanguageCodeDelegate( value.Name );
				}
			}

			/// <summary>
			/// Skips the IPC_MSG header and decodes the single product that NotifyProduct placed
			/// after it.
			/// </summary>
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			protected static PRODUCT_INFO GetProduct( IntPtr notifyMsg )
			{
				var p = notifyMsg + Marshal.SizeOf<QEIPC.IPC_MSG>();
				return default( PRODUCT_INFO ).UnmarshalValue( ref p );
			}
		}
	}
}
