/*
 * Groups the audio devices reported by a native AUX listener into one product per hardware ID.
 * Native connect and disconnect callbacks arrive on static procs, which recover the factory from
 * the context pointer and post the work onto the factory's own message processor, where the
 * handlers run under a lock. The first device seen for a hardware ID creates a product through
 * NewProduct and reports it online to the ProductManager. Removing the last device under that ID
 * takes the product offline. Each BaseProduct has its own message processor, IPC channel and
 * feature list, and Create and Destroy bring these up and down in a fixed order, rolling back on
 * any failed step.
 */
using QECommon;
using QEDebug;
using QEAUX;
using System.Collections.Generic;
using System;
using System.Linq;


namespace QEService
{
	abstract class AUXProductFactory : DeviceListener
	{
		private readonly QECommon.MessageProcessor m_MessageProcessor = new MessageProcessor();
		/// <summary>
		/// Keyed by hardware ID. Each entry holds the product and the device IDs under it, each
		/// mapped to its capture flag.
		/// </summary>
		private readonly SortedList<string, AUX_PRODUCT_INFO> m_ProductList = new SortedList<string, AUX_PRODUCT_INFO>();
		protected readonly ProductManager m_Manager;
		private readonly QECommon.MessageOwner m_MessageOwner;
		protected Service m_pService;

		public AUXProductFactory( ProductManager manager )
		{
			m_Manager = manager;
			m_MessageOwner = new MessageOwner( m_MessageProcessor );
		}

		public void Register( Service service )
		{
			m_pService = service;
			OnRegister();
		}

		public void Unregister()
		{
			OnUnregister();
			m_pService = null;
		}

		public virtual void OnRegister()
		{ }

		public virtual void OnUnregister()
		{ }

		/// <summary>
		/// The owner is enabled before the processor starts. The base listener is started last with
		/// the static async callbacks. If either start fails, the steps already done are undone in
		/// reverse order and false is returned.
		/// </summary>
		public bool Start( ushort ipcPort )
		{
			m_MessageOwner.EnableOwner();
			if ( !m_MessageProcessor.Start() )
			{
				m_MessageOwner.DisableOwner();
				return false;
			}

			if ( !Start( ipcPort, ASYNC_CALLBACKS ) )
			{
				m_MessageProcessor.Stop();
				m_MessageOwner.DisableOwner();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Hides the base Stop. The listener is stopped first so no further callbacks get posted,
		/// then the processor and owner are shut down in reverse of Start.
		/// </summary>
		new public void Stop()
		{
			base.Stop();
			m_MessageProcessor.Stop();
			m_MessageOwner.DisableOwner();
		}

		/// <summary>
		/// The product entry is added to the list before DeviceOnline is called. If DeviceOnline
		/// fails, the entry is removed again and the device is not recorded.
		/// </summary>
		protected override void OnDeviceConnected( in QEAUX.DEVICE_INFO deviceInfo, IntPtr hDevice )
		{
			lock ( this )
			{
				AUX_PRODUCT_INFO info;
				if ( !m_ProductList.TryGetValue( deviceInfo.HardwareID, out info ) )
				{
					info.pProduct = NewProduct( deviceInfo.HardwareID, hDevice );
					info.DeviceList = new SortedList<string, bool>();

					m_ProductList.Add( deviceInfo.HardwareID, info );

					if ( !m_Manager.DeviceOnline( info.pProduct ) )
					{
						QEDebug.Log.Error( "[AUX] Device create failed! " + deviceInfo.DeviceID );
						m_ProductList.Remove( deviceInfo.HardwareID );
						return;
					}
				}

				QE.Verify( info.pProduct != null );
				// AUX_PRODUCT_INFO is a struct, so info is a copy. DeviceList is a reference,
				// though, so this Add updates the list stored in m_ProductList. A device ID that
				// is already present makes SortedList.Add throw.
				info.DeviceList.Add( deviceInfo.DeviceID, deviceInfo.bCapture );
				info.pProduct.DeviceConnected( deviceInfo.DeviceID, deviceInfo.bCapture );
			}
		}

		/// <summary>
		/// Searches every product linearly for the device and handles only the first match. The
		/// early return also keeps enumeration from continuing after m_ProductList has been
		/// modified. When a product's device count reaches zero, it is dropped and ProductOffline
		/// is called.
		/// </summary>
		protected override void OnDeviceDisconnected( string deviceID )
		{
			lock ( this )
			{
				foreach ( var product in m_ProductList )
				{
					bool bCapture = false;
					if ( product.Value.DeviceList.TryGetValue( deviceID, out bCapture ) )
					{
						product.Value.DeviceList.Remove( deviceID );
						product.Value.pProduct.DeviceDisconnected( deviceID, bCapture );

						if ( product.Value.DeviceList.Count == 0 )
						{
							m_ProductList.Remove( product.Key );
							product.Value.pProduct.ProductOffline();
						}

						return;
					}
				}

				QEDebug.Log.Warning( "[AUX] OnDeviceDisconnected not found. " + deviceID );
			}
		}

		/// <summary>
		/// Called by the native side on its own thread. The device info is read from hDevice right
		/// away, and the handler then runs on the factory's processor.
		/// </summary>
		private static void OnAsyncDeviceConnectedProc( IntPtr context, IntPtr hDevice )
		{
			QE.Verify( context != IntPtr.Zero );
			QE.Verify( hDevice != IntPtr.Zero );

			AUXProductFactory factory = ClassConvert.IntPtrToClass<AUXProductFactory>( context );
			QEAUX.DEVICE_INFO deviceInfo = GetDeviceInfo( hDevice );

			factory.m_MessageOwner.AsyncExecute( delegate
			{
				factory.OnDeviceConnected( deviceInfo, hDevice );
			} );
		}

		private static void OnAsyncDeviceDisconnectedProc( IntPtr context, string deviceID )
		{
			QE.Verify( context != IntPtr.Zero );

			AUXProductFactory factory = ClassConvert.IntPtrToClass<AUXProductFactory>( context );

			factory.m_MessageOwner.AsyncExecute( delegate
			{
				factory.OnDeviceDisconnected( deviceID );
			} );
		}

		/// <summary>
		/// Held in a static field, so these delegate instances stay referenced for as long as the
		/// type is loaded.
		/// </summary>
		private static readonly DEVICE_CALLBACKS ASYNC_CALLBACKS = new DEVICE_CALLBACKS()
		{
			OnDeviceConnected = new QEAUX.OnDeviceConnected( OnAsyncDeviceConnectedProc ),
			OnDeviceDisconnected = new QEAUX.OnDeviceDisconnected( OnAsyncDeviceDisconnectedProc ),
		};

		private struct AUX_PRODUCT_INFO
		{
			public AUXProductFactory.BaseProduct pProduct;
			public SortedList<string, bool> DeviceList;
		}


		/// <summary>
		/// Called under the factory lock when the first device for a hardware ID connects.
		/// </summary>
		protected abstract BaseProduct NewProduct( string hardWareID, IntPtr hDevice );

		/// <summary>
		/// Base for one AUX product. It runs its own message processor and IPC channel and forwards
		/// device events to the features applied to it.
		/// </summary>
		protected abstract class BaseProduct : Binder, IProduct
		{
			protected readonly QECommon.MessageProcessor m_MessageProcessor = new MessageProcessor();
			protected readonly QECommon.MessageOwner m_MessageOwner;
			protected readonly QECommon.AsyncServiceIPC m_IPC;
			protected readonly ProductProfile m_Profile;
			protected readonly Feature.RCManager m_RCManager;

			protected ProductManager m_ProductManager;
			protected QECommon.PRODUCT_INFO m_Info;

			private readonly SortedList<string, bool> m_AudioDeviceInfoList = new SortedList<string, bool>();
			private QECommon.Feature.IFeature[] m_FeatureList = Array.Empty<QECommon.Feature.IFeature>();
			private Feature.IAudioFeature[] m_AudioFeatureList = Array.Empty<Feature.IAudioFeature>();

			/// <summary>
			/// Registers the profile for GetProductType. Every failure path in Create, and Destroy,
			/// unregisters it again. m_Info.DeviceID holds the hardware ID, not an audio device ID.
			/// </summary>
			public BaseProduct( ProductManager productManager, string hardWareID )
			{
				m_MessageOwner = new MessageOwner( m_MessageProcessor );

				ProductProfile? pPorfile = productManager.RegisterProfile( GetProductType() );
				QE.Verify( pPorfile != null );

				m_ProductManager = productManager;
				m_RCManager = productManager.GetRCManager();
				m_Profile = pPorfile;
				m_IPC = new AsyncServiceIPC( m_MessageProcessor );

				m_Info.DeviceID = hardWareID;
				m_Info.eConnectType = DeviceConnectType.AUX;
				QE.Verify( hardWareID.Length > 0 );
			}

			public abstract string GetProductType();

			/// <summary>
			/// Defers the base bind handling onto this product's message processor.
			/// </summary>
			protected override void OnBindSuccess( BIND_DEVICE_INFO info )
			{
				m_MessageOwner.AsyncExecute( delegate
				{
					base.OnBindSuccess( info );
				} );
			}

			protected override void OnBindFailure()
			{
				m_MessageOwner.AsyncExecute( delegate
				{
					base.OnBindFailure();
				} );
			}


			/// <summary>
			/// Steps run in this order: enable owner, start IPC, register features, OnCreate, start
			/// profile, mark READY and notify features then the subclass, start the message
			/// processor. Each failure undoes only the completed steps, in reverse order, then
			/// unregisters the profile. Returns true only when every step succeeded.
			/// </summary>
			public bool Create()
			{
				m_MessageOwner.EnableOwner();
				if ( !m_IPC.Start( m_ProductManager.GetIPCService(), m_Info.DeviceID ) )
				{
					m_MessageOwner.DisableOwner();
					m_ProductManager.UnregisterProfile( GetProductType() );
					return false;
				}

				if ( !OnCreateInternal() )
				{
					QEDebug.Log.Error( "Product OnCreateInternal failed. " + m_Info.DeviceID );
					m_IPC.Stop();
					m_MessageOwner.DisableOwner();
					m_ProductManager.UnregisterProfile( GetProductType() );
					return false;
				}

				if ( !OnCreate() )
				{
					QEDebug.Log.Error( "Product OnCreate failed. " + m_Info.DeviceID );
					OnDestroyInternal();
					m_IPC.Stop();
					m_MessageOwner.DisableOwner();
					m_ProductManager.UnregisterProfile( GetProductType() );
					return false;
				}

				if ( !m_ProductManager.StartProfile( GetProductType() ) )
				{
					QEDebug.Log.Error( "Product start profile failed. " + m_Info.DeviceID );
					OnDestroy();
					OnDestroyInternal();
					m_IPC.Stop();
					m_MessageOwner.DisableOwner();
					m_ProductManager.UnregisterProfile( GetProductType() );
					return false;
				}

				// ProductType and READY are set only after the profile has started. The rollback
				// below clears ProductType again.
				m_Info.ProductType = GetProductType();
				m_Info.eStatus = DeviceStatus.READY;
				OnProfileStartedInternal();
				OnProfileStarted();

				if ( !m_MessageProcessor.Start() )
				{
					QEDebug.Log.Error( "Product start message processor start failed. " + m_Info.DeviceID );
					m_MessageOwner.DisableOwner();
					OnProfileStopped();
					OnProfileStoppedInternal();
					m_ProductManager.StopProfile( GetProductType() );
					OnDestroy();
					OnDestroyInternal();
					m_IPC.Stop();
					m_Info.ProductType = "";
					m_ProductManager.UnregisterProfile( GetProductType() );
					return false;
				}

				return true;
			}

			/// <summary>
			/// Acts only if the message processor is running, which is the case once Create has
			/// fully succeeded. Teardown mirrors Create in reverse.
			/// </summary>
			public void Destroy()
			{
				if ( m_MessageProcessor.IsStarted() )
				{
					OnProfileStopped();
					OnProfileStoppedInternal();
					m_ProductManager.StopProfile( GetProductType() );
					OnDestroy();
					OnDestroyInternal();
					m_IPC.Stop();

					m_MessageProcessor.Stop( true );
					m_MessageOwner.DisableOwner();
					m_Info.ProductType = "";
					m_ProductManager.UnregisterProfile( GetProductType() );
				}
			}

			/// <summary>
			/// Registers features in list order. On the first failure, the ones already registered
			/// are unregistered in reverse. For example, if feature 2 of 0..3 fails, features 1 and
			/// then 0 are unregistered.
			/// </summary>
			private bool OnCreateInternal()
			{
				for ( int i = 0; i < m_FeatureList.Length; ++i )
				{
					if ( !m_FeatureList[i].Register() )
					{
						for ( int index = i - 1; index >= 0; --index )
						{
							m_FeatureList[index].Unregister();
						}
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// Unregisters in reverse of registration order.
			/// </summary>
			private void OnDestroyInternal()
			{
				foreach ( QECommon.Feature.IFeature feature in Enumerable.Reverse( m_FeatureList ) )
				{
					feature.Unregister();
				}
			}

			private void OnProfileStartedInternal()
			{
				foreach ( QECommon.Feature.IFeature feature in m_FeatureList )
				{
					feature.OnProfileStarted();
				}
			}

			private void OnProfileStoppedInternal()
			{
				foreach ( QECommon.Feature.IFeature feature in m_FeatureList )
				{
					feature.OnProfileStopped();
				}
			}


			/// <summary>
			/// On the first failing audio feature, the earlier ones are disconnected in reverse
			/// order and ProductFailed posts a full teardown of all tracked audio devices.
			/// </summary>
			protected bool StartAudioFeature( string audioDeviceID, bool bCapture )
			{
				for ( int i = 0; i < m_AudioFeatureList.Length; ++i )
				{
					if ( !m_AudioFeatureList[i].OnAudioDeviceConnected( audioDeviceID, 0, bCapture ) )
					{
						QEDebug.Log.Error( $"[Feature] OnAudioDeviceConnected failed! [{m_AudioFeatureList[i]}] " );

						for ( int index = i - 1; index >= 0; --index )
						{
							m_AudioFeatureList[index].OnAudioDeviceDisconnected( audioDeviceID, bCapture );
						}

						ProductFailed();
						return false;
					}
				}

				return true;
			}

			protected void StopAudioFeature( string audioDeviceID, bool bCapture )
			{
				for ( int i = 0; i < m_AudioFeatureList.Length; ++i )
				{
					m_AudioFeatureList[i].OnAudioDeviceDisconnected( audioDeviceID, bCapture );
				}
			}


			/// <summary>
			/// Appends to the existing lists rather than replacing them. Children of audio features
			/// go into m_FeatureList but not into m_AudioFeatureList. For example, [A(audio, child
			/// C), B] adds A, B, C to m_FeatureList and only A to m_AudioFeatureList. Only features
			/// applied before Create are registered by it.
			/// </summary>
			protected void ApplyFeatureList( QECommon.Feature.IFeature[] featureList )
			{
				List<Feature.IAudioFeature> audioFeatureList = new();
				audioFeatureList.AddRange( featureList.Where( feature => feature is Feature.IAudioFeature ).Select( feature => (Feature.IAudioFeature)feature ) );
				Feature.IAudioFeature[] audioFeatures = audioFeatureList.ToArray();
				QECommon.Feature.IFeature[] tempList = [ ..featureList, .. GetChildFeatureList( audioFeatures ) ];
				m_FeatureList = [ .. m_FeatureList, .. tempList ];
				m_AudioFeatureList = [ .. m_AudioFeatureList, .. audioFeatures ];
			}

			static Feature.IAudioFeature[] GetChildFeatureList( Feature.IAudioFeature[] audioFeautureList )
			{
				List<Feature.IAudioFeature> childFeatureList = new();
				foreach ( Feature.IAudioFeature feature in audioFeautureList )
				{
					childFeatureList.AddRange( feature.GetChildFeatureList() );
				}
				return childFeatureList.ToArray();
			}



			/// <summary>
			/// Binds using the static bind callbacks below.
			/// </summary>
			public bool BindAUX( IntPtr hListener, String hardwareID )
			{
				return BindAUX( hListener, hardwareID, ASYNC_CALLBACKS );
			}


			protected virtual bool OnCreate()
			{
				return true;
			}

			protected virtual void OnProfileStarted()
			{ }

			protected virtual void OnProfileStopped()
			{ }

			protected virtual void OnDestroy()
			{ }

			public ref QECommon.PRODUCT_INFO GetProductInfo() => ref m_Info;
			string IProduct.GetFOTAProductType() => GetProductType();

			/// <summary>
			/// Only posts the handling to this product's processor; the call itself returns at
			/// once.
			/// </summary>
			public void DeviceConnected( string deviceID, bool bCapture )
			{
				OnDeviceConnectedAsync( deviceID, bCapture );
			}

			public void DeviceDisconnected( string deviceID, bool bCapture )
			{
				OnDeviceDisconnectedAsync( deviceID, bCapture );
			}

			/// <summary>
			/// Iterates a copy because OnDeviceDisconnected removes entries from
			/// m_AudioDeviceInfoList. The Verify expects overrides to call the base so the list
			/// ends up empty before DeviceFailed is reported.
			/// </summary>
			protected void ProductFailed()
			{
				QE.Verify( m_ProductManager != null );
				m_MessageOwner.AsyncExecute( delegate
					{
						foreach ( KeyValuePair<string, bool> info in new SortedList<string, bool>( m_AudioDeviceInfoList ) )
						{
							OnDeviceDisconnected( info.Key, info.Value );
						}

						QE.Verify( m_AudioDeviceInfoList.Count == 0 );
						m_ProductManager.DeviceFailed( m_Info.DeviceID );
					} );
			}

			public void ProductOffline()
			{
				QE.Verify( m_ProductManager != null );
				m_MessageOwner.AsyncExecute( delegate
					{
						m_ProductManager.DeviceOffline( m_Info.DeviceID );
					} );
			}

			private void OnDeviceConnectedAsync( string deviceID, bool bCapture )
			{
				m_MessageOwner.AsyncExecute( delegate
					{
						OnDeviceConnected( deviceID, bCapture );
					} );
			}

			private void OnDeviceDisconnectedAsync( string deviceID, bool bCapture )
			{
				m_MessageOwner.AsyncExecute( delegate
					{
						OnDeviceDisconnected( deviceID, bCapture );
					} );
			}

			/// <summary>
			/// Connecting a device ID that is already tracked fails the Verify. Overrides should
			/// call the base so the list stays in step with the connected devices.
			/// </summary>
			protected virtual void OnDeviceConnected( string deviceID, bool bCapture )
			{
				Log.Info( $"{m_Info.ProductType} OnDeviceConnected: {deviceID}, {( bCapture ? "Capture" : "Render" )}" );

				QE.Verify( !m_AudioDeviceInfoList.ContainsKey( deviceID ) );
				m_AudioDeviceInfoList.Add( deviceID, bCapture );
			}

			protected virtual void OnDeviceDisconnected( string deviceID, bool bCapture )
			{
				Log.Info( $"{m_Info.ProductType} OnDeviceDisconnected: {deviceID}, {( bCapture ? "Capture" : "Render" )}" );

				QE.Verify( m_AudioDeviceInfoList.ContainsKey( deviceID ) );
				m_AudioDeviceInfoList.Remove( deviceID );
			}

			static BIND_CALLBACKS ASYNC_CALLBACKS = new BIND_CALLBACKS()
			{
				OnBindFinished = new OnBindFinished( OnAsyncBindFinishedProc ),
			};

			/// <summary>
			/// A zero hInfo means the bind failed. Otherwise the info is read from hInfo before the
			/// handler is posted.
			/// </summary>
			private static void OnAsyncBindFinishedProc( IntPtr context, IntPtr hInfo )
			{
				QE.Verify( context != IntPtr.Zero );

				BaseProduct product = ClassConvert.IntPtrToClass<BaseProduct>( context );

				if ( hInfo == IntPtr.Zero )
				{
					product.m_MessageOwner.AsyncExecute( delegate
					{
						product.OnBindFailure();
					} );
				}
				else
				{
					BIND_DEVICE_INFO info = GetBindDeviceInfo( hInfo );

					product.m_MessageOwner.AsyncExecute( delegate
					{
						product.OnBindSuccess( info );
					} );
				}
			}

			void IProduct.OnReady() => m_ProductManager.ProductProfileSyncReady();
			void IProduct.OnNotReady() { }
		}
	}
}
