/*
 * Tracks online products and connects them to the FOTA and calibration services over IPC. Register
 * sets up both sub-services on the shared IPC service. Start brings up the product management
 * channel, then the FOTA, calibration and footstep services. Stop waits until every product is
 * gone, then tears them down in reverse order. Device callbacks keep two index-aligned lists,
 * products and their info, and fan status changes out to per-type listeners, the global listener
 * and the product itself. A product counter drives the event that Stop waits on.
 */
namespace QEService
{
  using System.Collections.Generic;
  using System.Threading;
  using QECommon;
  using QEIPC;

  internal partial class ProductManager : QECommon.ProductManagement.BaseService
  {
    protected QEIPC.Service?                          m_pIPCService;
    protected QEService.Feature.RCManager?            m_pRCManager;
    private QEService.Feature.FootstepManager?        m_pFootstepManager;
    protected readonly ProductManager.FOTAService     m_FOTAService;
    protected readonly ProductManager.CalibrationService m_CalibrationService;
    /// <summary>
    /// Products added and not yet destroyed. It can briefly exceed the list lengths, because a
    /// product leaves the lists before Destroy runs.
    /// </summary>
    private int                                       m_ProductCount;
    private IProductStatusListener?                   m_pProductListener;
    protected readonly ProfileManager                 m_ProfileManager;
    /// <summary>
    /// m_ProductInfoList[i] always describes m_ProductList[i]; both are changed together under
    /// lock(this).
    /// </summary>
    protected readonly List<QECommon.PRODUCT_INFO>    m_ProductInfoList          = new List<QECommon.PRODUCT_INFO>();
    protected readonly List<IProduct>                 m_ProductList              = new List<IProduct>();
    protected readonly QECommon.ServiceIPC            m_IPC                      = new QECommon.ServiceIPC();
    /// <summary>
    /// Signalled whenever no products are held. It is auto-reset, so the one WaitOne in Stop
    /// consumes the signal, and Start sets it again.
    /// </summary>
    private readonly EventWaitHandle                  m_WaitDeviceEmptyEvent     = new EventWaitHandle( true,  EventResetMode.AutoReset );
    private readonly EventWaitHandle                  m_DisableCreateDeviceEvent = new EventWaitHandle( false, EventResetMode.AutoReset );
    /// <summary>
    /// Keyed by product type; at most one listener per type.
    /// </summary>
    protected readonly SortedList<string, IProductListener> m_ListenerDataMap    = new SortedList<string, IProductListener>( 0 );

    public ProductManager( ProfileManager profileManager )
    {
      m_ProfileManager     = profileManager;
      m_FOTAService        = new ProductManager.FOTAService( this );
      m_CalibrationService = new ProductManager.CalibrationService( this );
    }

    ~ProductManager()
    {
      QEDebug.QE.Verify( m_pIPCService == null );
    }

    /// <summary>
    /// FOTA registration is undone if calibration registration fails. The references are stored
    /// only after both succeed, so a failed Register leaves the manager unregistered.
    /// </summary>
    public bool Register( QEIPC.Service ipcService, IProductStatusListener productListener, QEService.Feature.RCManager rcManager, QEService.Feature.FootstepManager footstepManager )
    {
      QEDebug.QE.Verify( m_pIPCService == null );
      QEDebug.QE.Verify( m_pProductListener == null );
      QEDebug.QE.Verify( m_pRCManager == null );
      QEDebug.QE.Verify( m_pFootstepManager == null );
      if( false == m_FOTAService.Register() ) {
        return false;
      }
      if( false == m_CalibrationService.Register( ipcService ) ) {
        m_FOTAService.Unregister();
        return false;
      }
      m_pIPCService      = ipcService;
      m_pProductListener = productListener;
      m_pRCManager       = rcManager;
      m_pFootstepManager = footstepManager;
      return true;
    }

    public void Unregister()
    {
      // Does nothing unless Register succeeded, since the stored IPC service marks registration.
      if( null != m_pIPCService ) {
        QEDebug.QE.Verify( m_pProductListener != null );
        m_pProductListener = null;
        m_CalibrationService.Unregister( m_pIPCService );
        m_FOTAService.Unregister();
        m_pIPCService      = null;
        m_pFootstepManager = null;
        m_pRCManager       = null;
      }
    }

    /// <summary>
    /// Requires a prior Register and no products yet. Each failing step undoes the earlier ones in
    /// reverse order, so a false return leaves nothing running.
    /// </summary>
    public bool Start()
    {
      QEDebug.QE.Verify( m_pIPCService != null );
      QEDebug.QE.Verify( m_ProductInfoList.Count == 0 );
      QEDebug.QE.Verify( m_ProductList.Count == 0 );
      QEDebug.QE.Verify( m_pFootstepManager != null );
      // Re-arms the empty event that a previous Stop consumed.
      m_WaitDeviceEmptyEvent.Set();
      Register( m_IPC );
      if( false == m_IPC.Start( m_pIPCService, "QE_PRODUCT_MANAGEMENT" ) ) {
        QEDebug.Log.Error( "IPC service start failed. path=QE_PRODUCT_MANAGEMENT" );
        Unregister( m_IPC );
        return false;
      }
      if( false == m_FOTAService.Start( m_pIPCService ) ) {
        QEDebug.Log.Error( "FOTA service start failed." );
        m_IPC.Stop();
        Unregister( m_IPC );
        return false;
      }
      if( false == m_CalibrationService.Start() ) {
        QEDebug.Log.Error( "Calibration service start failed." );
        m_FOTAService.Stop( m_pIPCService );
        m_IPC.Stop();
        Unregister( m_IPC );
        return false;
      }
      if( false == m_pFootstepManager.Start() ) {
        QEDebug.Log.Error( "Footstep service start failed." );
        m_CalibrationService.Stop();
        m_FOTAService.Stop( m_pIPCService );
        m_IPC.Stop();
        Unregister( m_IPC );
        return false;
      }
      return true;
    }

    public void Stop()
    {
      // Runs only on a started manager. It blocks until every product has left through
      // DeviceFailed or DeviceOffline, then stops services in reverse of Start.
      if( m_IPC.IsStarted() ) {
        m_DisableCreateDeviceEvent.Set();
        // Returns at once when no product is held; otherwise it waits until RemoveProductCount
        // brings the count to zero.
        m_WaitDeviceEmptyEvent.WaitOne();
        QEDebug.QE.Verify( m_ProductInfoList.Count == 0 );
        QEDebug.QE.Verify( m_ProductList.Count == 0 );

        QEDebug.QE.Verify( m_pFootstepManager != null );
        m_pFootstepManager.Stop();

        QEDebug.QE.Verify( m_pIPCService != null );
        m_CalibrationService.Stop();
        m_FOTAService.Stop( m_pIPCService );
        m_IPC.Stop();
        Unregister( m_IPC );
      }
    }

    public QEIPC.Service GetIPCService()
    {
      QEDebug.QE.Verify( m_pIPCService != null );
      return m_pIPCService;
    }

    public QEService.Feature.RCManager GetRCManager()
    {
      QEDebug.QE.Verify( m_pRCManager != null );
      return m_pRCManager;
    }

    public QEService.Feature.FootstepManager GetFootstepManager()
    {
      QEDebug.QE.Verify( m_pFootstepManager != null );
      return m_pFootstepManager;
    }

    public void BindProduct( string productName, in FOTA_CHIP_GROUP_CONFIG config )
    {
      m_FOTAService.BindProduct( productName, in config );
    }

    public void UnbindProduct( string productName, ushort vendor, ushort product )
    {
      m_FOTAService.UnbindProduct( productName, vendor, product );
    }

    public bool IsStartedUpgrade( string fotaProductName )
    {
      return m_FOTAService.IsStartedUpgrade( fotaProductName );
    }

    public void ProductFOTADeviceReady( in DEVICE_INFO deviceInfo )
    {
      // The FOTA state machine sees the device before the updater is told it connected;
      // ProductFOTADeviceNotReady uses the same order for removal.
      m_FOTAService.DeviceReady( in deviceInfo );
      m_FOTAService.FOTADeviceConnected( deviceInfo.VendorID, deviceInfo.ProductID, deviceInfo.DevicePath );
    }

    public void ProductFOTADeviceConnected( ushort vid, ushort pid, string devicePath )
    {
      m_FOTAService.FOTADeviceConnected( vid, pid, devicePath );
    }

    public void ProductFOTADeviceNotReady( ushort vid, ushort pid, string devicePath )
    {
      m_FOTAService.DeviceNotReady( vid, pid, devicePath );
      m_FOTAService.FOTADeviceDisconnected( devicePath );
    }

    public void ProductFOTADeviceDisconnected( string devicePath )
    {
      m_FOTAService.FOTADeviceDisconnected( devicePath );
    }

    public void CalibrationDeviceReady( in QECommon.HIDV1Device hid )
    {
      m_CalibrationService.DeviceReady( in hid );
    }

    public void CalibrationDeviceReady( in QECommon.HIDV3Device hid )
    {
      m_CalibrationService.DeviceReady( in hid );
    }

    public void CalibrationDeviceUnready()
    {
      m_CalibrationService.DeviceUnready();
    }

    public void CalibrationAudioDeviceReady( string audioDeviceID, bool bCapture )
    {
      m_CalibrationService.AudioDeviceReady( audioDeviceID, bCapture );
    }

    public void CalibrationAudioDeviceUnready( string audioDeviceID, bool bCapture )
    {
      m_CalibrationService.AudioDeviceUnready( audioDeviceID, bCapture );
    }

    public QECommon.FOTA.FOTAState GetFOTAState()
    {
      return m_FOTAService.GetFOTAState();
    }

    public void UpdateStatus( in QECommon.FOTA.FOTAState state, ushort vid, ushort pid, string productName )
    {
      m_FOTAService.UpdateStatus( in state, vid, pid, productName );
    }

    public void UpdateStatus( in QECommon.FOTA.FOTAState state )
    {
      m_FOTAService.UpdateStatus( in state );
    }

    public void UpdateMCUFOTAProgress( in float progress )
    {
      m_FOTAService.UpdateMCUFOTAProgress( in progress );
    }

    private void AddProductCount()
    {
      // The first product resets the empty event so a later Stop waits. Monitor locks are
      // re-entrant, so calling this inside DeviceOnline's lock works.
      lock( this ) {
        if( 0 == m_ProductCount ) {
          m_WaitDeviceEmptyEvent.Reset();
        }
        m_ProductCount++;
      }
    }

    private void RemoveProductCount()
    {
      lock( this ) {
        QEDebug.QE.Verify( m_ProductCount > 0 );
        m_ProductCount--;
        // Setting the event at zero releases a waiting Stop.
        if( 0 == m_ProductCount ) {
          m_WaitDeviceEmptyEvent.Set();
        }
      }
    }

    /// <summary>
    /// Returns false without touching any list if Create fails. A product that is already READY
    /// runs the online and ready hooks and listeners at once; otherwise only the online hook runs,
    /// and DeviceReady does the rest later. Listener calls happen outside the lock.
    /// </summary>
    public bool DeviceOnline( IProduct product )
    {
      QEDebug.QE.Verify( product != null );
      if( product.Create() ) {
        QECommon.PRODUCT_INFO info = product.GetProductInfo();
        lock( this ) {
          QEDebug.QE.Verify( m_ProductList.Count == m_ProductInfoList.Count );
          m_ProductList    .Add( product );
          m_ProductInfoList.Add( info );
          AddProductCount();
        }
        m_pProductListener?.OnProductOnline( product );
        if( info.eStatus == QECommon.DeviceStatus.READY ) {
          OnDeviceOnline( in info );
          OnDeviceReady( in info );
          product.OnReady();
          if( m_ListenerDataMap.TryGetValue( info.ProductType, out IProductListener? pListener ) ) {
            QEDebug.QE.Verify( pListener != null );
            pListener.OnProductReady( product );
          }
          m_pProductListener?.OnProductReady( product );
        }
        else {
          OnDeviceOnline( in info );
        }
        return true;
      }
      return false;
    }

    public void DeviceReady( string deviceID )
    {
      // Finds the entry by device ID, stores READY, then notifies the hook, type listener, product
      // and global listener in that order, all under the lock. An unknown ID falls through to the
      // final Verify.
      lock( this ) {
        for( int i = 0; i < m_ProductInfoList.Count; ++i ) {
          if( m_ProductInfoList[ i ].DeviceID == deviceID ) {
            QECommon.PRODUCT_INFO info = m_ProductInfoList[ i ];
            info.eStatus           = QECommon.DeviceStatus.READY;
            m_ProductInfoList[ i ] = info;
            QEDebug.Log.Info( "[Device] Ready: DeviceID=" + deviceID + " " );
            OnDeviceReady( in info );
            QEDebug.QE.Verify( m_ProductInfoList.Count == m_ProductList.Count );
            if( m_ListenerDataMap.TryGetValue( info.ProductType, out IProductListener? pListener ) ) {
              QEDebug.QE.Verify( pListener != null );
              pListener.OnProductReady( m_ProductList[ i ] );
            }
            m_ProductList[ i ].OnReady();
            m_pProductListener?.OnProductReady( m_ProductList[ i ] );
            return;
          }
        }
      }
      QEDebug.QE.Verify( false );
    }

    public void DeviceNotReady( string deviceID )
    {
      lock( this ) {
        for( int i = 0; i < m_ProductInfoList.Count; ++i ) {
          if( m_ProductInfoList[ i ].DeviceID == deviceID ) {
            QECommon.PRODUCT_INFO info = m_ProductInfoList[ i ];
            info.eStatus           = QECommon.DeviceStatus.ONLINE;
            m_ProductInfoList[ i ] = info;
            QEDebug.Log.Info( "[Device] Not Ready: DeviceID=" + deviceID + " " );
            OnDeviceNotReady( in info );
            QEDebug.QE.Verify( m_ProductInfoList.Count == m_ProductList.Count );
            // Unlike DeviceReady, the listeners hear of the change before the product's own
            // OnNotReady.
            if( m_ListenerDataMap.TryGetValue( info.ProductType, out IProductListener? pListener ) ) {
              QEDebug.QE.Verify( pListener != null );
              pListener.OnProductNotReady( m_ProductList[ i ] );
            }
            m_pProductListener?.OnProductNotReady( m_ProductList[ i ] );
            m_ProductList[ i ].OnNotReady();
            return;
          }
        }
      }
      QEDebug.QE.Verify( false );
    }

    public void DeviceFailed( string deviceID )
    {
      RemoveProduct( deviceID, QECommon.DeviceStatus.FAILED );
    }

    public void DeviceOffline( string deviceID )
    {
      RemoveProduct( deviceID, QECommon.DeviceStatus.OFFLINE );
    }

    /// <summary>
    /// The entry leaves both lists under the lock, while Destroy and the count decrement run
    /// outside it. The decrement follows Destroy, so Stop resumes only after the product is
    /// destroyed. The new status goes to the hook only and is not stored.
    /// </summary>
    private void RemoveProduct( string deviceID, QECommon.DeviceStatus status )
    {
      IProduct? pProduct = null;
      lock( this ) {
        QEDebug.QE.Verify( m_ProductList.Count == m_ProductInfoList.Count );
        for( int i = 0; i < m_ProductInfoList.Count; ++i ) {
          if( m_ProductInfoList[ i ].DeviceID == deviceID ) {
            QECommon.PRODUCT_INFO info = m_ProductInfoList[ i ];
            info.eStatus = status;
            OnDeviceOffline( in info );
            pProduct = m_ProductList[ i ];
            m_pProductListener?.OnProductOffline( pProduct );
            m_ProductList    .RemoveAt( i );
            m_ProductInfoList.RemoveAt( i );
            break;
          }
        }
      }
      QEDebug.QE.Verify( pProduct != null );
      pProduct.Destroy();
      RemoveProductCount();
    }

    public void ProductProfileSyncReady()
    {
      m_ProfileManager.PuductReady();
    }

    public DEVICE_INFO GetDeviceInfo( string deviceID )
    {
      // Returns a default DEVICE_INFO when no product has the ID; FOTAService detects this by a
      // null DevicePath.
      lock( this ) {
        for( int i = 0; i < m_ProductList.Count; ++i ) {
          if( m_ProductList[ i ].GetProductInfo().DeviceID == deviceID ) {
            return m_ProductList[ i ].GetFOTADeviceInfo();
          }
        }
        return default( DEVICE_INFO );
      }
    }

    public List<DEVICE_INFO> GetDeviceInfoList( ushort vid, ushort pid )
    {
      // Matching is left to each product's IsValidDevice. The list may be empty or hold several
      // entries, which FOTAService treats as a conflict.
      lock( this ) {
        List<DEVICE_INFO> deviceInfoList = new List<DEVICE_INFO>();
        foreach( IProduct product in m_ProductList ) {
          if( product.IsValidDevice( vid, pid ) ) {
            deviceInfoList.Add( product.GetFOTADeviceInfo() );
          }
        }
        return deviceInfoList;
      }
    }

    public bool TryNotifyFOTAFinished( string fotaProductName )
    {
      return m_FOTAService.TryFinish( fotaProductName );
    }

    public void SubscribeProduct( string productName, IProductListener deviceListener )
    {
      // Each product type may have only one subscriber; a second subscription fails the Verify.
      QEDebug.QE.Verify( false == m_ListenerDataMap.ContainsKey( productName ) );
      m_ListenerDataMap.Add( productName, deviceListener );
    }

    public void UnsubscribeProduct( string productName )
    {
      if( m_ListenerDataMap.ContainsKey( productName ) ) {
        m_ListenerDataMap.Remove( productName );
      }
    }

    public void DeviceStartUpgrade( string deviceID )
    {
      lock( this ) {
        QEDebug.QE.Verify( m_ProductList.Count == m_ProductInfoList.Count );
        // Only the first product with the ID is told; an unknown ID is ignored without a warning.
        for( int i = 0; i < m_ProductInfoList.Count; ++i ) {
          if( m_ProductInfoList[ i ].DeviceID == deviceID ) {
            m_ProductList[ i ].OnStartProductUpgrade();
            return;
          }
        }
      }
    }

    public void DeviceStopUpgrade( string fotaProductName )
    {
      lock( this ) {
        QEDebug.QE.Verify( m_ProductList.Count == m_ProductInfoList.Count );
        bool bFound = false;
        // Matches by FOTA product type, so every product of that type is told; when none matches,
        // only a warning is logged.
        for( int i = 0; i < m_ProductList.Count; ++i ) {
          if( m_ProductList[ i ].GetFOTAProductType() == fotaProductName ) {
            m_ProductList[ i ].OnStopProductUpgrade();
            bFound = true;
          }
        }
        if( false == bFound ) {
          QEDebug.Log.Warning( "[FOTA] Upgrade finished. Expected product not online, Product=" + fotaProductName );
        }
      }
    }

    protected override QECommon.PRODUCT_INFO[] OnQueryProductList()
    {
      // Returns a copy, so callers can iterate it without holding the lock.
      lock( this ) {
        return m_ProductInfoList.ToArray();
      }
    }

    public ProductProfile RegisterProfile( string productType )
    {
      return m_ProfileManager.RegisterProfile( productType );
    }

    public void UnregisterProfile( string productType )
    {
      m_ProfileManager.UnregisterProfile( productType );
    }

    public bool StartProfile( string productType )
    {
      return m_ProfileManager.StartProfile( productType );
    }

    public void StopProfile( string productType )
    {
      m_ProfileManager.StopProfile( productType );
    }
  }
}
