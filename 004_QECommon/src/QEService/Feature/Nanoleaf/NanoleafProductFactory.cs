/*
 * Creates and tracks Nanoleaf lighting products, keyed by an ID built from the discovered device
 * name, and passes discovery events to the callbacks given to Start. Start must run before Create.
 * It hooks the manager's device-found event and starts discovery. Each discovered device is
 * handled later on the message owner's async executor: a device with no product yet is reported as
 * updated, and one that already has a product is either refreshed or reported invalid. Stop
 * unhooks discovery, destroys every tracked product and clears all state, so Start can run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeatureRoute;
using QECommon;
using PRODUCT_INFO = QECommon.GameCentricLighting.PRODUCT_INFO;
using QECommon.GameCentricLighting;
using static QECommon.GameCentricLighting.ProductManagement;
using DeviceStatus = QECommon.GameCentricLighting.DeviceStatus;

namespace QEService.Feature.Nanoleaf
{
	public sealed class NanoleafProductFactory : ICentricLightingProductFactory
	{
		public const string PRODUCT_TYPE = "Nanoleaf";

		private readonly FeatureRoute.FeatureRouteManager m_CrossControlManager;
		/// <summary>
		/// One manager does discovery and is also handed to every product that Create builds.
		/// </summary>
		private readonly NanoleafManager m_Manager = new();
		private readonly Dictionary<string, NanoleafProduct> m_Products = new();
		/// <summary>
		/// IDs already reported through OnDeviceInvalid. OnDeviceInvalid fires once per ID until
		/// Destroy or Stop removes the ID from this set.
		/// </summary>
		private readonly HashSet<string> m_InvalidProducts = new();

		private PRODUCT_FACTORY_CALLBACKS? m_pCallbacks = null;
		private SafeMessageOwner? m_pMessageOwner = null;

		private QEIPC.Service? m_pIPCService = null;

		public NanoleafProductFactory( FeatureRouteManager crossControlManager )
		{
			m_CrossControlManager = crossControlManager;
		}

		/// <summary>
		/// The checks assert that the factory is not already started. The method always returns
		/// true.
		/// </summary>
		public bool Start( QEIPC.Service ipcService, in PRODUCT_FACTORY_CALLBACKS callbacks, SafeMessageOwner messageOwner )
		{
			QEDebug.QE.Verify( m_pIPCService == null );
			QEDebug.QE.Verify( m_pCallbacks == null );
			QEDebug.QE.Verify( m_pMessageOwner == null );

			m_pIPCService = ipcService;
			m_pCallbacks = callbacks;
			m_pMessageOwner = messageOwner;
			m_Manager.OnDeviceFound += OnDeviceFound;
			m_Manager.Start();
			return true;
		}

		public void Stop()
		{
			if( m_pIPCService != null )
			{
				m_Manager.OnDeviceFound -= OnDeviceFound;
				m_Manager.Stop();

				// The keys are copied first because Destroy removes entries from m_Products inside
				// the loop.
				foreach( var productId in m_Products.Keys.ToArray() )
				{
					Destroy( productId );
				}

				m_Products.Clear();
				m_InvalidProducts.Clear();

				m_pCallbacks = null;
				m_pIPCService = null;
				m_pMessageOwner = null;
			}
		}

		/// <summary>
		/// The product's PID is mapped to a shape type. The result is null for an unmapped PID, for
		/// an unhandled shape, or when OnCreate fails. Only products that succeed are stored.
		/// Callers must not pass an ID that already has a product.
		/// </summary>
		public ICentricLightingProduct? Create( in PRODUCT_INFO productInfo )
		{
			QEDebug.QE.Verify( productInfo.ProductType == PRODUCT_TYPE );
			QEDebug.QE.Verify( m_pIPCService != null );
			QEDebug.QE.Verify( m_pCallbacks != null );
			QEDebug.QE.Verify( m_Products.ContainsKey( productInfo.ID ) == false );

			var shapeType = QECommon.Feature.NanoleafModelPidMap.NanoleafPid2ShapeType( productInfo.ProductID );

			if( shapeType == QECommon.Feature.NanoleafModelPidMap.NanoleafShapeType.None )
			{
				return null;
			}

			NanoleafProduct? product = shapeType switch
			{
				QECommon.Feature.NanoleafModelPidMap.NanoleafShapeType.Shape => new NanoleafShape( m_CrossControlManager, m_Manager, productInfo, m_pIPCService, m_pCallbacks.Value ),
				QECommon.Feature.NanoleafModelPidMap.NanoleafShapeType.Strip => new NanoleafStrip( m_CrossControlManager, m_Manager, productInfo, m_pIPCService, m_pCallbacks.Value ),
				QECommon.Feature.NanoleafModelPidMap.NanoleafShapeType.Line => new NanoleafLine( m_CrossControlManager, m_Manager, productInfo, m_pIPCService, m_pCallbacks.Value ),
				QECommon.Feature.NanoleafModelPidMap.NanoleafShapeType.Rope => new NanoleafRope( m_CrossControlManager, m_Manager, productInfo, m_pIPCService, m_pCallbacks.Value ),
				QECommon.Feature.NanoleafModelPidMap.NanoleafShapeType.Block => new NanoleafBlock( m_CrossControlManager, m_Manager, productInfo, m_pIPCService, m_pCallbacks.Value ),
				_ => null,
			};

			if( product == null )
			{
				return null;
			}

			if( product.OnCreate() )
			{
				m_Products[productInfo.ID] = product;
				return product;
			}
			else
			{
				return null;
			}
		}

		public void Destroy( string productID )
		{
			if( m_Products.TryGetValue( productID, out NanoleafProduct? product ) )
			{
				product.OnDestroy();
				m_Products.Remove( productID );
			}

			// The invalid mark is cleared even for an ID with no product. A product created again
			// for that ID can then be reported invalid again.
			m_InvalidProducts.Remove( productID );
		}

		public string ProductType => PRODUCT_TYPE;

		public ICentricLightingProduct? GetProduct( string productID )
		{
			if( m_Products.TryGetValue( productID, out var product ) == false )
			{
				return null;
			}

			return product;
		}

		public void RescanAsync()
		{
			m_Manager.Rescan();
		}

		private void OnDeviceFound( NanoleafDeviceInfo device )
		{
			// Devices without a name are dropped, because the ID and the display name come from
			// the name.
			if( string.IsNullOrEmpty( device.Name ) )
			{
				return;
			}

			// Only these five fields are carried into the deferred work below.
			device = new NanoleafDeviceInfo
			{
				Name = device.Name,
				Host = device.Host,
				Port = device.Port,
				Model = device.Model,
				FirmwareVersion = device.FirmwareVersion,
			};

			// Dictionary access happens inside this deferred action. Before Start or after Stop
			// the message owner is null, so the event is dropped.
			m_pMessageOwner?.AsyncExecute( () =>
			{
				var productPid = QECommon.Feature.NanoleafModelPidMap.NanoleafModel2PID( device.Model );
				if( QECommon.Feature.NanoleafModelPidMap.NanoleafPid2ShapeType( productPid ) == QECommon.Feature.NanoleafModelPidMap.NanoleafShapeType.None )
				{
					return;
				}

				var productId = NormalizeProductId( device.Name, device.Host );
				if( m_Products.TryGetValue( productId, out var existingProduct ) )
				{
					existingProduct.UpdateCapabilities( device );
					var connectionInfoComplete = existingProduct.HasCompleteConnectionInfo();

					// Add returns false for an ID that is already marked. The warning and callback
					// therefore fire only the first time. Later incomplete reports fall through to
					// the final return without touching the product.
					if( connectionInfoComplete == false && m_InvalidProducts.Add( productId ) )
					{
						QEDebug.Log.Warning( $"[Nanoleaf] Remove stale paired product because connection information is incomplete. ID={productId}, Host={device.Host}" );

						m_pCallbacks?.OnDeviceInvalid?.Invoke( new PRODUCT_INFO
						{
							ID = productId,
							Name = NormalizeProductName( device.Name, device.Host ),
							ProductType = PRODUCT_TYPE,
							DiscoveryType = DiscoveryType.MDNS,
							ProductID = productPid,
							Status = DeviceStatus.OFFLINE,
						} );
						return;
					}

					if( connectionInfoComplete )
					{
						// Only a product with complete connection info is given the new device
						// data.
						existingProduct.InvalidProductInfo( device );
					}

					return;
				}

				// A device with a supported model but no product yet is announced with no Status
				// set. The owner of the callbacks can then call Create.
				m_pCallbacks?.OnDeviceUpdated?.Invoke( new PRODUCT_INFO
				{
					ID = productId,
					Name = NormalizeProductName( device.Name, device.Host ),
					ProductType = PRODUCT_TYPE,
					DiscoveryType = DiscoveryType.MDNS,
					ProductID = productPid,
				} );
			} );
		}

		/// <summary>
		/// For example, "Desk._nanoleafapi._tcp.local" becomes "Desk", so the ID is
		/// "Nanoleaf_Desk".
		/// </summary>
		public static string NormalizeProductId( string? deviceName, string fallbackHost )
		{
			var productName = NormalizeProductName( deviceName, fallbackHost );
			return $"Nanoleaf_{productName}";
		}

		/// <summary>
		/// The name is trimmed, and then at most one known service suffix is removed, ignoring
		/// case. If the name is null, the host is returned unchanged.
		/// </summary>
		public static string NormalizeProductName( string? deviceName, string fallbackHost )
		{
			var productName = deviceName?.Trim() ?? string.Empty;

			if( productName.EndsWith( "._nanoleafapi._tcp.local", StringComparison.OrdinalIgnoreCase ) )
			{
				productName = productName[..^"._nanoleafapi._tcp.local".Length];
			}
			else if( productName.EndsWith( "._nanoleafapi._tcp", StringComparison.OrdinalIgnoreCase ) )
			{
				productName = productName[..^"._nanoleafapi._tcp".Length];
			}
			else if( productName.EndsWith( ".nanoleaf.tcp", StringComparison.OrdinalIgnoreCase ) )
			{
				productName = productName[..^".nanoleaf.tcp".Length];
			}

			// A name made only of a suffix, or only of whitespace, ends up empty and is replaced
			// by the host.
			return string.IsNullOrEmpty( productName ) ? fallbackHost : productName;
		}
	}
}
