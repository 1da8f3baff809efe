/*
 * Registers one USB headset model with the product manager. The factory opens the device by a
 * fixed vendor and product ID pair and writes the same pair and a name into the base info it
 * receives. It then builds a Product, which creates one RC device and two separate SE units.
 * Product groups the render-side audio features under one effect feature and the capture-side ones
 * under another, next to a few standalone features, and applies the whole list. When the product
 * reports ready, the manager is told that profile sync can go ahead.
 */
using QEService.Feature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.SpatialSoundFeature;
using QEService.Platform.Windows;

using QECommon;
using QESE;
using System.Reflection.Metadata;
using AEMicDSPFeature = QEService.Feature.AudioFeature.AEMicDSPFeature;

namespace QEService
{
    class ProductQ50C : USBProductFactory
    {
        /// <summary>
        /// Two effect bindings: the render endpoint gets both a stream and an endpoint effect, and
        /// the capture endpoint gets only the endpoint effect. Every GetAudioEffects call returns
        /// this same array instance, so callers share it.
        /// </summary>
        private readonly USB_DEVICE_EFFECT[] AudioEffects = new USB_DEVICE_EFFECT[]
        {
                new USB_DEVICE_EFFECT()
                {
                    MI = 0,
                    AudioType = AudioType.RENDER,
                    Effect = new Effect()
                    {
                        m_pStreamEffect = "{3609DE9C-0BBC-A237-7213-043879A7FCA2}",
                        m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}"
                    }
                },
                new USB_DEVICE_EFFECT()
                {
                    MI = 0,// attach to the same device that mi = 0 attached
                    AudioType = AudioType.CAPTURE,
                    Effect = new Effect()
                    {
                        // This effect is required to make the hardwared time stamp
                        // available in the data sent with the input event.
                        m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}"
                    }
                },
        };

        public ProductQ50C(ProductManager manager) : base(manager) { }

        public override USB_DEVICE_EFFECT[] GetAudioEffects()
        {
            return AudioEffects;
        }

        protected override void OnStop()
        {
            Destroy();
        }

        /// <summary>
        /// Returns whatever Create reports. This is the same ID pair that NewProduct writes through
        /// SetData, so change both together.
        /// </summary>
        protected override bool OnStart()
        {
            // windows device manager -> device -> hid -> VID
            return Create(0xECB, 0x2112);
        }

        /// <summary>
        /// SetData runs before new Product(info), so the Product constructor sees this name and
        /// these IDs on the info it is given.
        /// </summary>
        protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
        {
            info.SetData("Q50C", 0xECB, 0x2112, DeviceConnectType.USB, 2u);
            return new Product(info);
        }
        #region Audio
        /// <summary>
        /// Gate levels rise in 6 dB steps (-62, -56, -50) and reduction in steps of 20 (40, 60,
        /// 80). The table is handed to the capture-side AEMicDSPFeature below.
        /// </summary>
        private static readonly MIC_DSP MIC_DSP_INFO = new MIC_DSP()
        {
            /// <summary>
            /// 降噪門檻 
            /// </summary>
            NoiseGateLow = -62.0f,
            NoiseGateMid = -56.0f,
            NoiseGateHigh = -50.0f,

            /// <summary>
            /// 降噪強度
            /// </summary>
            ReductionLow = 40.0f,
            ReductionMid = 60.0f,
            ReductionHigh = 80.0f,
            NoiseGateBaseDB = 0
        };

        #endregion
        protected class Product : USBProductFactory.HIDV1Product
        {
            public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
            {
                // One RC device is shared by every feature below that takes rcDevice, so all of
                // them report under QUANTUM_50C.
                var rcDevice = new RCDevice(m_BaseInfo.Device, m_MessageOwner, RCCategoryID.QUANTUM_50C, m_RCManager);

                // Render and capture get separate SE units: the spatial feature, the render EQ and
                // the render effect chain take renderSEUnit, while the capture EQ and the capture
                // chain take captureSEUnit.
                var renderSEUnit = new SEService();
                var captureSEUnit = new SEService();

                var hx3dSpatialEffect = new Hx3DSpatialEffect();

                var spatialFeature = new TalvitraX(m_Profile, m_MessageOwner, rcDevice, m_IPC, hx3dSpatialEffect, renderSEUnit, UtilPath.GetHX3DPath("EqConfig-Q50C.xml"), null, false, false);
                var renderEqFeature = new QEService.Feature.QuantumRenderEqFeature.Service(m_IPC, m_Profile, m_MessageOwner, rcDevice, renderSEUnit, EqDefaultPresets.Q50C_DEFAULT_RENDER_EQ_PRESETS, EqDefaultPresets.Q50C_DEFAULT_RENDER_EQ_PRESET);
                var quantumCaptureFeature = new QEService.Feature.QuantumCaptureEqFeature.Service(m_IPC, m_Profile, m_MessageOwner, rcDevice, captureSEUnit, EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS, EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET);

                // One capture session object is shared by the capture device, system gain, system
                // mute and mic DSP features.
                var capture = new QECommon.Feature.CaptureSessionFeature();

                // ApplyFeatureList receives the features in this order. The spatial feature and
                // both EQ features are the locals built above, inserted into the list as those
                // same objects.
                QECommon.Feature.IFeature[] features = new QECommon.Feature.IFeature[]
                {
                    new RCDeviceCreateFeature(m_RCManager, rcDevice,GetProductInfo()),
                    new QEService.Feature.CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, QECommon.CardLayoutOrder.Q50C_DEFAULT_CARD_LAYOUT_ORDER, CardLayoutOrderType.V1,true),
                    new QEService.Feature.MicrophoneFeature.SideTone.Software(m_IPC,m_Profile,m_MessageOwner,rcDevice),
                    new RenderAudioEffectFeature(renderSEUnit, m_BaseInfo.ProductManager.GetIPCService(), 0u, new IAudioFeature[]
                    {
                        new RenderAudioSpectrumFeature(m_IPC, renderSEUnit),
                        spatialFeature,
                        renderEqFeature,
                        new RenderAEFootStepFeature(m_Profile, m_MessageOwner,m_IPC,renderSEUnit, m_FootstepManager,ProductAEFootStepConfig.Q50C, m_BaseInfo.ProductType),
                        new RenderAELimiterFeature(renderSEUnit, "QELimiter-Q50C.xml"),
                        new QEService.Feature.Nanoleaf.NanoleafCrossControlFeature.Controler(m_BaseInfo.Service.CrossControlManager, renderSEUnit),
                        new RenderStreamDumpFeature(m_IPC, renderSEUnit),
                        new RenderPlaybackSessionFeature(),
                        new GameRenderDevicePathFeature(m_IPC,rcDevice),
                    }),
                    new CaptureAudioEffectFeature(captureSEUnit, m_BaseInfo.ProductManager.GetIPCService(), 0u, new IAudioFeature[]
                    {
                        quantumCaptureFeature,
                        new CaptureDeviceFeature(capture),
                        new QEService.Feature.MicrophoneFeature.Gain.SystemGain(m_Profile, m_MessageOwner, rcDevice, capture, 100.0f),
                        new QEService.Feature.MicrophoneFeature.State.ReadWrite.SystemMute(m_Profile, m_MessageOwner, rcDevice, capture,false),
                        new AEMicDSPFeature(m_Profile, m_MessageOwner, m_IPC, captureSEUnit, capture,7,MIC_DSP_INFO,false),
                        new CaptureStreamDumpFeature(m_IPC, captureSEUnit),
                        new CaptureDevicePathFeature(m_IPC),
                    }),
                };

                ApplyFeatureList(features);

            }

            /// <summary>
            /// Returns false on every call, whatever the device is.
            /// </summary>
            protected override bool VerifyHID()
            {
                return false;
            }

            /// <summary>
            /// The base ready handling runs first, and only then is the manager told this product's
            /// profile can be synced.
            /// </summary>
            public override void OnReady()
            {
                base.OnReady();
                m_BaseInfo.ProductManager.ProductProfileSyncReady();
            }
        }


    }
}
