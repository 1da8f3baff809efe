/*
 * Holds the shared factory and product logic for proxy devices. The factory opens the device with
 * 3787 and the product id it was given, and exposes a fixed pair of audio effect entries. Its
 * Product owns an inner USBProduct that subclasses create on demand. OnConnectionStateChanged
 * creates it, attaches it to the same device and replays the listed HID and audio interfaces; on
 * disconnect it detaches them and drops it. While the inner product exists, each later HID or
 * audio arrival or removal is forwarded to it alongside the base handling.
 */
namespace QEService.ProxyProduct;

internal abstract class HIDV3ProxyProduct : USBProductFactory
{
    readonly ushort m_ProductID;
    /// <summary>
    /// Built once in the constructor, so GetAudioEffects hands out this same array instance on
    /// every call.
    /// </summary>
    readonly QEService.Platform.Windows.USB_DEVICE_EFFECT[] AudioEffects;

    protected HIDV3ProxyProduct(ProductManager manager, ushort productID) : base(manager)
    {
        m_ProductID = productID;

        AudioEffects =
        [
            new QEService.Platform.Windows.USB_DEVICE_EFFECT()
            {
                // Two entries. MI 0 is a render endpoint with both a stream and an endpoint
                // effect. MI 2 is a capture endpoint with only the endpoint effect, which is the
                // same string as in the first entry.
                MI = 0,
                AudioType = QEService.Platform.Windows.AudioType.RENDER,
                Effect = new QEService.Platform.Windows.Effect()
                {
                    m_pStreamEffect = "{3609DE9C-0BBC-A237-7213-043879A7FCA2}",
                    m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}"
                }
            },
            new QEService.Platform.Windows.USB_DEVICE_EFFECT()
            {
                MI = 2,
                AudioType = QEService.Platform.Windows.AudioType.CAPTURE,
                Effect = new QEService.Platform.Windows.Effect()
                {
                    m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}"
                }
            }
        ];
    }
    public override QEService.Platform.Windows.USB_DEVICE_EFFECT[] GetAudioEffects()
    {
        return AudioEffects;
    }
    protected override bool OnStart()
    {
        // Opens the device with 3787 and the id the concrete subclass passed, for example 8589 for
        // Q520.
        return Create(3787, m_ProductID);
    }
    protected override void OnStop()
    {
        Destroy();
    }

    public abstract class Product : HIDV3Product
    {
        /// <summary>
        /// Null until a connected report succeeds, and again after a disconnected report or a
        /// failed DeviceConnected. Every forwarding call below uses ?. so it does nothing in that
        /// state.
        /// </summary>
        protected USBProduct? m_pProxyProduct = null;
        protected readonly QEService.Feature.PowerFeature.SystemPowerWakupMonitor m_SystemPowerWakupMonitor;

        protected abstract USBProduct CreateProxyProduct();

        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
            // Created before any subclass constructor body runs, so subclasses can hand it to
            // their own features.
            m_SystemPowerWakupMonitor = new QEService.Feature.PowerFeature.SystemPowerWakupMonitor(m_BaseInfo.Service,m_HID);

            QECommon.Feature.IFeature[] features =
            [
                m_SystemPowerWakupMonitor
            ];

            ApplyFeatureList(features);
        }

        protected bool OnConnectionStateChanged(bool bConnected)
        {
            if (bConnected)
            {
                // A repeated connected report while the inner product exists changes nothing and
                // still returns true.
                if (m_pProxyProduct == null)
                {
                    QEDebug.QE.Verify(m_BaseInfo.Service != null);
                    QEDebug.QE.Verify(m_BaseInfo.Device != nint.Zero);

                    m_pProxyProduct = CreateProxyProduct();
                    // If the inner product cannot attach to the device, it is discarded and false
                    // is returned. The next connected report then tries again with a fresh
                    // instance.
                    if (!m_pProxyProduct.DeviceConnected(m_BaseInfo.ProductManager, m_BaseInfo.Service!, m_BaseInfo.Device))
                    {
                        m_pProxyProduct = null;
                        return false;
                    }

                    // Replays every entry of the HID list and then the audio list, so interfaces
                    // that appeared before the connection was reported still reach the inner
                    // product.
                    foreach (var hidDeviceInfo in m_HIDDeviceInfoList)
                    {
                        m_pProxyProduct.HIDDeviceConnected(hidDeviceInfo.Key, hidDeviceInfo.Value.MediaInterface, hidDeviceInfo.Value.UsagePage, hidDeviceInfo.Value.Usage);
                    }

                    foreach (var audioDeviceInfo in m_AudioDeviceInfoList)
                    {
                        m_pProxyProduct.AudioDeviceConnected(audioDeviceInfo.Key, audioDeviceInfo.Value.MediaInterface, audioDeviceInfo.Value.bCapture);
                    }
                }
            }
            else
            {
                // A disconnected report with no inner product does nothing and returns true.
                if (m_pProxyProduct != null)
                {
                    // Tears down in reverse order of setup: audio, then HID, then the device
                    // itself, and only then drops the reference.
                    foreach (var audioDeviceInfo in m_AudioDeviceInfoList)
                    {
                        m_pProxyProduct.AudioDeviceDisconnected(audioDeviceInfo.Key, audioDeviceInfo.Value.bCapture);
                    }

                    foreach (var hidDeviceInfo in m_HIDDeviceInfoList)
                    {
                        m_pProxyProduct.HIDDeviceDisconnected(hidDeviceInfo.Key);
                    }

                    m_pProxyProduct.DeviceDisconnected();
                    m_pProxyProduct = null;
                }
            }

            return true;
        }


        protected override void OnHIDDeviceConnected(string hidDeviceID, uint mediaInterface, ushort usagePage, ushort usage)
        {
            // The base handler runs first; the call is then forwarded if an inner product exists.
            base.OnHIDDeviceConnected(hidDeviceID, mediaInterface, usagePage, usage);
            m_pProxyProduct?.HIDDeviceConnected(hidDeviceID, mediaInterface, usagePage, usage);
        }

        protected override void OnHIDDeviceDisconnected(string hidDeviceID)
        {
            // Removal is forwarded before the base handler runs, the mirror of the connect order.
            m_pProxyProduct?.HIDDeviceDisconnected(hidDeviceID);
            base.OnHIDDeviceDisconnected(hidDeviceID);
        }

        protected override void OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            // Unlike the HID path, audio arrivals reach the inner product before the base handler.
            m_pProxyProduct?.AudioDeviceConnected(audioDeviceID, mediaInterface, bCapture);
            base.OnAudioDeviceConnected(audioDeviceID, mediaInterface, bCapture);
        }

        protected override void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            m_pProxyProduct?.AudioDeviceDisconnected(audioDeviceID, bCapture);
            base.OnAudioDeviceDisconnected(audioDeviceID, bCapture);
        }
    }
}
