/*
 * Keeps a client-side list of product objects in step with device events that arrive over IPC.
 * Factories registered per product type build and create an IProduct when a device comes online or
 * appears in a full product list. Devices that go offline, fail or drop out of the list go through
 * DeleteProduct, which passes the product to OnProductDestroy. The delete completes in
 * OnProductDeleted, at once by default or later from a subclass, and it can re-create the product
 * if the device came back in the meantime. Start must come before any product handling, and every
 * change to the list holds lock(this).
 */
using System;
using System.Collections.Generic;
using QEDebug;
using QEIPC;
using static QECommon.ProductManagement;

namespace QECommon
{
    public class ClientProductManager : BaseListener
    {
        /// <summary>
        /// Each entry is a struct, so its flags can't be set in place inside the List; every update
        /// assigns a new item to the same index. bDestroying marks a destroy that has begun but not
        /// finished. bCreationNeeded marks that the device came online again meanwhile, so
        /// OnProductDeleted re-creates the product instead of removing it.
        /// </summary>
        protected struct PRODUCT_ITEM
        {
            public readonly IProduct Product;
            public bool bDestroying;
            public bool bCreationNeeded;
            public PRODUCT_ITEM( IProduct product ) { Product = product; bDestroying = false; bCreationNeeded = false; }
        }
        protected QEIPC.Client m_pIPCClient = null;
        protected SortedList<string, BaseProductFactory> m_FactoryList = new SortedList<string, BaseProductFactory>();
        protected List<PRODUCT_ITEM> m_ProductList = new List<PRODUCT_ITEM>();
        protected ClientIPC m_IPC = new ClientIPC();

        /// <summary>
        /// A type may be registered only once, as Verify checks; devices of an unregistered type
        /// are logged and skipped in NewProduct.
        /// </summary>
        public void Register( string productType, BaseProductFactory factory )
        {
            QE.Verify( !m_FactoryList.ContainsKey( productType ) );
            m_FactoryList[productType] = factory;
        }

        public void Unregister( string productType )
        {
            m_FactoryList.Remove( productType );
        }

        /// <summary>
        /// Needs a non-null client, no earlier successful Start and an empty list. If subscribing
        /// fails, the channel is stopped and the client cleared again, so a later Start passes the
        /// same checks.
        /// </summary>
        public bool Start(QEIPC.Client ipcClient)
        {
            QE.Verify(ipcClient != null);
            QE.Verify(m_pIPCClient == null);
            QE.Verify(m_ProductList.Count == 0);

            if (!m_IPC.Start(ipcClient, "QE_PRODUCT_MANAGEMENT"))
            {
                return false;
            }

            m_pIPCClient = ipcClient;
            if (!Subscribe(m_IPC))
            {
                m_IPC.Stop();
                m_pIPCClient = null;
                return false;
            }

            return true;
        }

        public void Stop()
        {
            // A null client means Start never succeeded or Stop already ran, so the channel must
            // be down and the list empty.
            if (m_pIPCClient != null)
            {
                QE.Verify(m_IPC.IsStarted());
                Unsubscribe(m_IPC);
                m_IPC.Stop();

                lock (this)
                {
                    // The increment i--, ++i leaves i at 0, so each pass handles the first entry.
                    // DeleteProduct returns true when that entry has already left the list;
                    // otherwise it is removed here, even if its destroy is still pending. Either
                    // way the list shrinks by one per pass, so three items take three passes.
                    for (int i = 0; i < m_ProductList.Count; i--, ++i)
                    {
                        if (!DeleteProduct(i))
                        {
                            m_ProductList.RemoveAt(i);
                        }
                    }
                }
                m_pIPCClient = null;
            }
            else
            {
                QE.Verify(!m_IPC.IsStarted());
                QE.Verify(m_ProductList.Count == 0);
            }
        }

        public QEIPC.Client GetIPCClient()
        {
            QE.Verify(m_pIPCClient != null);
            return m_pIPCClient;
        }

        /// <summary>
        /// Returns null, with a log, when no factory matches the type or when Create fails. Only a
        /// created product is added, and OnProductCreate runs under the same lock as the add.
        /// </summary>
        protected IProduct NewProduct( in PRODUCT_INFO info )
        {
            QE.Verify( m_pIPCClient != null );
            if ( !m_FactoryList.TryGetValue( info.ProductType, out BaseProductFactory factory ) )
            {
                Log.Warning( $"Product not support - online! {info.ProductType}: {info.DeviceID}" );
                return null;
            }

            IProduct product = factory.NewProduct( in info );
            QE.Verify( product.GetProductType() == info.ProductType );
            if (product.Create( m_pIPCClient ))
            {
                lock( this )
                {
                    m_ProductList.Add( new PRODUCT_ITEM( product ) );
                    OnProductCreate( product );
                }
                return product;
            }
            else
            {
                Log.Error( $"Product create failed! {info.ProductType}: {info.DeviceID}" );
                return null;
            }
        }

        /// <summary>
        /// Returns true only when the entry left the list during this call, as the default
        /// OnProductDestroy does by calling OnProductDeleted at once; otherwise the entry stays
        /// until OnProductDeleted is called. Callers walking the list step back one index on true.
        /// The lock is reentrant, so the nested OnProductDeleted can take it again on this thread.
        /// </summary>
        protected bool DeleteProduct( int index )
        {
            lock ( this )
            {
                QE.Verify( index < m_ProductList.Count );

                // NOTE: async deleting...
                if (m_ProductList[index].bDestroying)
                {
                    m_ProductList[index] = new PRODUCT_ITEM( m_ProductList[index].Product ) { bCreationNeeded = false, bDestroying = true };
                    return false;
                }

                QE.Verify( !m_ProductList[index].bCreationNeeded );
                m_ProductList[index] = new PRODUCT_ITEM( m_ProductList[index].Product ) { bDestroying = true };
                // Counting before the callback lets a removal made inside it show up as a shorter
                // list.
                int count = m_ProductList.Count;
                OnProductDestroy( m_ProductList[index].Product );
                return count != m_ProductList.Count;
            }
        }

        /// <summary>
        /// Destroy is called first, and then the entry, which must already be marked destroying, is
        /// looked up. Without a re-create request the entry is removed. With one, the same product
        /// object is created again and a fresh item clears both flags; if that Create fails, the
        /// entry stays as it is. A product that is not in the list is only destroyed.
        /// </summary>
        protected void OnProductDeleted( IProduct product )
        {
            product.Destroy();
            lock ( this )
            {
                for ( int i = 0; i < m_ProductList.Count; ++i )
                {
                    if ( m_ProductList[i].Product == product )
                    {
                        QE.Verify( m_ProductList[i].bDestroying );
                        if ( m_ProductList[i].bCreationNeeded )
                        {
                            QE.Verify( m_pIPCClient != null );
                            if ( product.Create( m_pIPCClient ) )
                            {
                                m_ProductList[i] = new PRODUCT_ITEM( product );
                                OnProductCreate( product );
                            }
                            else
                            {
                                PRODUCT_INFO info = product.GetProductInfo();
                                QEDebug.Log.Error( $"Product create failed! " +
                                                   $"ProductType:{product.GetProductType()} " +
                                                   $"PID: {info.ProductID} " +
                                                   $"VID: {info.VendorID}" +
                                                   $"SerialNumber: {info.DeviceSerialNumber}" +
                                                   $"DeviceID: {info.DeviceID}" );
                            }
                            return;
                        }
                        else
                        {
                            m_ProductList.RemoveAt( i );
                            return;
                        }
                    }
                }
            }
        }

        protected virtual void OnProductCreate( IProduct product ) { }

        /// <summary>
        /// An override that does not call OnProductDeleted defers the removal, and DeleteProduct
        /// then returns false.
        /// </summary>
        protected virtual void OnProductDestroy(IProduct product)
        {
            OnProductDeleted( product );
        }

        /// <summary>
        /// A known device is not built twice; if its product is being destroyed, the entry is
        /// flagged so that OnProductDeleted re-creates it. An unknown device gets a new product,
        /// still under the lock.
        /// </summary>
        protected override void OnProductOnline( in PRODUCT_INFO info )
        {
            Log.Info( $"Product online: {info.ProductType}: {info.DeviceID}" );
            lock ( this )
            {
                for ( int i = 0; i < m_ProductList.Count; ++i )
                {
                    QE.Verify( m_ProductList[i].Product != null );
                    if ( m_ProductList[i].Product.GetDeviceID() == info.DeviceID )
                    {
                        if ( m_ProductList[i].bDestroying )
                        {
                            m_ProductList[i] = new PRODUCT_ITEM( m_ProductList[i].Product ) { bDestroying = true, bCreationNeeded = true };
                        }
                        return;
                    }
                }

                NewProduct( in info );
            }
        }

        /// <summary>
        /// Only the first product with a matching device ID is deleted. With no match, the log
        /// tells a supported type whose product is already gone apart from an unsupported type.
        /// </summary>
        protected override void OnProductOffline( in PRODUCT_INFO info )
        {
            Log.Info( $"Product offline: {info.ProductType}: {info.DeviceID}" );
            lock ( this )
            {
                for ( int i = 0; i < m_ProductList.Count; ++i )
                {
                    IProduct product = m_ProductList[i].Product;
                    QE.Verify( product != null );

                    if ( product.GetDeviceID() == info.DeviceID )
                    {
                        bool bRet = DeleteProduct( i );
                        Log.Info( $"Product DeleteProduct completed: {info.ProductType}: {info.DeviceID}, ret:{bRet}" );
                        return;
                    }
                }
            }

            if ( m_FactoryList.ContainsKey(info.ProductType))
            {
                QEDebug.Log.Info("Product destroied already! " + info.ProductType + ": " + info.DeviceID);
            }
            else
            {
                Log.Warning($"Product not support - offline! {info.ProductType}: {info.DeviceID}");
            }
        }

        /// <summary>
        /// Repeated ready events are ignored, as are devices that have no product.
        /// </summary>
        protected override void OnProductReady( in PRODUCT_INFO info )
        {
            lock ( this )
            {
                for ( int i = 0; i < m_ProductList.Count; ++i )
                {
                    IProduct product = m_ProductList[i].Product;
                    QE.Verify( product != null );

                    if ( product.GetDeviceID() == info.DeviceID )
                    {
                        if ( !product.IsReady() )
                        {
                            product.OnReady();
                        }
                        return;
                    }
                }
            }
        }

        protected override void OnProductNotReady( in PRODUCT_INFO info )
        {
            lock ( this )
            {
                for ( int i = 0; i < m_ProductList.Count; ++i )
                {
                    IProduct product = m_ProductList[i].Product;
                    QE.Verify( product != null );

                    if ( product.GetDeviceID() == info.DeviceID )
                    {
                        product.OnNotReady();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Reconciles the list with a full snapshot, of which only the first validCount entries
        /// count. Each product is matched by device ID: FAILED or no match deletes it, ONLINE calls
        /// OnNotReady on a ready product, and READY readies it. Unmatched snapshot entries are then
        /// built. Example: with products A and B and a snapshot of B READY and C ONLINE (validCount
        /// 2), A is deleted, B gets OnReady if not ready, and C is created and left not ready.
        /// </summary>
        protected override void OnProductList( PRODUCT_INFO[] deviceList, uint validCount )
        {
            QE.Verify( deviceList != null );
            QE.Verify( deviceList.Length >= validCount );
            Log.Info( $"Product list count={validCount}" );

            bool[] isFoundFlags = new bool[validCount];
            for ( int i = 0; i < isFoundFlags.Length; ++i )
            {
                isFoundFlags[i] = false;
            }

            lock ( this )
            {
                for ( int i = 0; i < m_ProductList.Count; ++i )
                {
                    IProduct product = m_ProductList[i].Product;
                    QE.Verify( product != null );

                    string deviceID = product.GetDeviceID();
                    int foundIndex;
                    for ( foundIndex = 0; foundIndex < validCount; ++foundIndex )
                    {
                        if ( deviceList[foundIndex].DeviceID == deviceID )
                        {
                            isFoundFlags[foundIndex] = true;
                            break;
                        }
                    }

                    if ( foundIndex < validCount )
                    {
                        QE.Verify( product.GetProductType() == deviceList[foundIndex].ProductType );
                        switch ( deviceList[foundIndex].eStatus )
                        {
                            case DeviceStatus.FAILED:
                                // After a removal the next product moves into index i, so stepping
                                // back visits that index again.
                                if ( DeleteProduct( i ) )
                                {
                                    --i;
                                }
                                break;
                            case DeviceStatus.ONLINE:
                                if ( product.IsReady() )
                                {
                                    product.OnNotReady();
                                }
                                break;
                            case DeviceStatus.READY:
                                if ( !product.IsReady() )
                                {
                                    product.OnReady();
                                }
                                break;
                            default:
                                QE.Verify( false );
                                break;
                        }
                    }
                    else
                    {
                        if ( DeleteProduct( i ) )
                        {
                            --i;
                        }
                    }
                }

                for ( int i = 0; i < isFoundFlags.Length; ++i )
                {
                    if ( !isFoundFlags[i] )
                    {
                        // NewProduct returns null for an unsupported type or a failed Create, in
                        // which case nothing is readied.
                        IProduct product = NewProduct( deviceList[i] );
                        if ( product != null && deviceList[i].eStatus == DeviceStatus.READY )
                        {
                            product.OnReady();
                        }
                    }
                }
            }
        }
    }
}
