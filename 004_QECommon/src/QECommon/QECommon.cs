/*
 * Holds the shared client-side product plumbing. BYTE maps between byte flags and bool, and
 * ProductData wraps one IProduct. BaseProductFactory lets a subclass register itself with a
 * ClientProductManager under a product-type string and build products from a PRODUCT_INFO. Its
 * nested BaseProductForClient keeps per-device state: a private ClientIPC, ready and online flags,
 * a version string and optional ProductData. Create starts the IPC under the device ID and then
 * runs the OnProductCreate hook. Destroy runs OnProductDestroy before stopping the IPC.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.Json;
using QEIPC;



namespace QECommon
{
    public static class BYTE
    {
        public const byte FALSE = 0;
        public const byte TRUE = 1;

        /// <summary>
        /// Only the exact value 1 maps to true, so any other nonzero byte, such as 2, yields false.
        /// </summary>
        public static bool Convert(this byte value)
        {
            return value == TRUE;
        }

        public static byte Convert(bool value)
        {
            return value ? TRUE : FALSE;
        }
    };

    public class ProductData(IProduct product)
    {
        private readonly IProduct m_Product = product;

        public IProduct GetProduct()
        {
            return m_Product;
        }
    };

    public abstract class BaseProductFactory
    {
        /// <summary>
        /// Hands this factory to the manager under productType after QE.Verify checks that the
        /// manager is not null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void Register(ClientProductManager manager, string productType)
        {
            QEDebug.QE.Verify(manager != null);
            manager.Register(productType, this);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void Unregister(ClientProductManager manager, string productType)
        {
            QEDebug.QE.Verify(manager != null);
            manager.Unregister(productType);
        }

        /// <summary>
        /// Each concrete factory builds its product from info, which is passed as a read-only
        /// reference.
        /// </summary>
        public abstract IProduct NewProduct(in PRODUCT_INFO info);

        public abstract class BaseProductForClient : IProduct
        {
            /// <summary>
            /// Each product owns one ClientIPC, created in the constructor but started only by
            /// Create.
            /// </summary>
            protected readonly ClientIPC m_IPC;
            /// <summary>
            /// Create and OnNotReady clear this flag, Destroy clears it too, and only OnReady sets
            /// it. As a volatile field, its writes are seen by reads on other threads.
            /// </summary>
            protected volatile bool m_bReady;
            /// <summary>
            /// Stays null until SetProductData stores it, and it can be stored only once.
            /// </summary>
            protected ProductData? m_pData;
            protected PRODUCT_INFO m_ProductInfo;
            protected string m_Version;
            /// <summary>
            /// Changed only through OnDeviceOnline and OnDeviceOffline, so subclasses report
            /// connectivity through those hooks.
            /// </summary>
            private volatile bool m_bDeviceOnline;

            protected BaseProductForClient(in PRODUCT_INFO info)
            {
                m_IPC = new ClientIPC();
                m_ProductInfo = info;
                m_Version = "";
            }

            public virtual string GetDeviceModelName()
            {
                return null;
            }

            /// <summary>
            /// When the IPC fails to start, this logs and returns false without running
            /// OnProductCreate. When the hook fails, the IPC is stopped again, so a failed Create
            /// leaves no started channel.
            /// </summary>
            public bool Create(QEIPC.Client ipcClient)
            {
                if (!m_IPC.Start(ipcClient, m_ProductInfo.DeviceID))
                {
                    QEDebug.Log.Error($"Client IPC start failed. {m_ProductInfo.DeviceID}");
                    return false;
                }

                // Clears the ready flag before the hook so that a later OnReady passes its
                // not-ready check.
                m_bReady = false;

                if (!OnProductCreate())
                {
                    m_IPC.Stop();
                    return false;
                }

                return true;
            }

            /// <summary>
            /// The hook runs while the IPC is still started, so a subclass can still use the
            /// channel during teardown.
            /// </summary>
            public void Destroy()
            {
                OnProductDestroy();
                m_IPC.Stop();
                m_bReady = false;
            }

            public string GetDeviceID()
            {
                return m_ProductInfo.DeviceID;
            }

            public PRODUCT_INFO GetProductInfo()
            {
                return m_ProductInfo;
            }

            public bool IsReady()
            {
                return m_bReady;
            }

            public bool IsDeviceOnline()
            {
                return m_bDeviceOnline;
            }

            public abstract string GetProductType();

            public virtual void OnReady()
            {
                // A second OnReady without an OnNotReady in between trips this verification.
                QEDebug.QE.Verify(!m_bReady);
                m_bReady = true;
                QEDebug.Log.Info($"Product is ready. {GetProductType()}: {m_ProductInfo.DeviceID}");
            }

            /// <summary>
            /// There is no precondition, so repeated calls only log again.
            /// </summary>
            public virtual void OnNotReady()
            {
                m_bReady = false;
                QEDebug.Log.Info($"Product is not ready. {GetProductType()}: {m_ProductInfo.DeviceID}");
            }

            public virtual string GetVersion()
            {
                return m_Version;
            }

            public virtual bool HasDeviceVersion()
            {
                return true;
            }

            protected virtual bool OnProductCreate()
            {
                return true;
            }

            protected virtual void OnProductDestroy()
            {
                QEDebug.QE.Verify(m_ProductInfo.DeviceID != null);
            }

            /// <summary>
            /// This is an explicit interface implementation, reachable only through an IProduct
            /// reference. It verifies that Create has started the IPC.
            /// </summary>
            ClientIPC IProduct.GetIPC()
            {
                QEDebug.QE.Verify(m_IPC.IsStarted());
                return m_IPC;
            }

            public ProductData GetProductData()
            {
                QEDebug.QE.Verify(m_pData != null);
                return m_pData;
            }

            protected void SetProductData(ProductData data)
            {
                // A second call trips this verification, because the data is meant to be assigned
                // once.
                QEDebug.QE.Verify(m_pData == null);
                m_pData = data;
            }

            public virtual void OnUpgradeStarted()
            {
                QEDebug.Log.Info($"Product upgrade is started. {GetProductType()}: {m_ProductInfo.DeviceID}");
            }

            public virtual void OnUpgradeCompleted()
            {
                QEDebug.Log.Info($"Product upgrade is completed. {GetProductType()}: {m_ProductInfo.DeviceID}");
            }

            /// <summary>
            /// Logs the new value and then stores it as the value GetVersion returns.
            /// </summary>
            protected virtual void UpdateVersion(string version)
            {
                QEDebug.Log.Info($"UpdateVersion. {GetProductType()}: {m_ProductInfo.DeviceID}: {version}");
                m_Version = version;
            }

            protected virtual void OnDeviceOnline()
            {
                m_bDeviceOnline = true;
                QEDebug.Log.Info($"Product device online. {GetProductType()}: {m_ProductInfo.DeviceID}");
            }

            protected virtual void OnDeviceOffline()
            {
                m_bDeviceOnline = false;
                QEDebug.Log.Info($"Product device offline. {GetProductType()}: {m_ProductInfo.DeviceID}");
            }
        }
    }
}
