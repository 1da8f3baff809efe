/*
 * Describes the Q300 USB audio device to the product manager. The factory supplies render and
 * capture effect descriptors, opens the device by vendor ID 0x0ECB and product ID 0x1F52, and
 * turns each found device's base info into a nested Product. That Product's constructor builds one
 * RCDevice and two SEService instances and hands them to its features. It groups render features
 * and capture features under their own effect containers and registers everything in one
 * ApplyFeatureList call. OnReady runs the base steps before telling the product manager that
 * profile sync can start.
 */
using QECommon;
using QECommon.Feature;
using QEDebug;
using QEIPC;
using QEQFP;
using QEService.Feature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.CardLayoutFeature;
using static QEService.Feature.MicrophoneFeature;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.MiscFeature.FactoryReset;
using static QEService.Feature.MiscFeature.FirmwareVersion;
using static QEService.Feature.MiscFeature.WirelessConnection;
using QEService.Feature.Nanoleaf;
using static QEService.Feature.PowerFeature;
using static QEService.Feature.PowerFeature.AutoPowerOff;
using static QEService.Feature.PowerFeature.Battery;
using static QEService.Feature.QuantumCaptureEqFeature;
using static QEService.Feature.QuantumRenderEqFeature;
using static QEService.Feature.SpatialSoundFeature;
using static QEService.Feature.TelinkEqFeature;
using QEService.Platform.Windows;
using QESE;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Diagnostics.CodeAnalysis;
using static QEService.Feature.MicrophoneFeature.State.ReadOnly;
using AEMicDSPFeature = QEService.Feature.AudioFeature.AEMicDSPFeature;

namespace QEService
{
    internal class ProductQ300 : USBProductFactory
    {
        /// <summary>
        /// Both entries target interface 0. The render entry names a stream effect and an endpoint
        /// effect, while the capture entry names only the endpoint effect, which is the same ID as
        /// the render one.
        /// </summary>
        private readonly USB_DEVICE_EFFECT[] AudioEffects = new USB_DEVICE_EFFECT[]
        {
            new USB_DEVICE_EFFECT
            {
                MI = 0, AudioType = AudioType.RENDER,
                Effect = new Effect { m_pStreamEffect = "{3609DE9C-0BBC-A237-7213-043879A7FCA2}", m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}" }
            },
            new USB_DEVICE_EFFECT
            {
                MI = 0, AudioType = AudioType.CAPTURE,
                Effect = new Effect { m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}" }
            },
        };

        public ProductQ300(ProductManager manager)
            : base(manager)
        {

        }

        public override USB_DEVICE_EFFECT[] GetAudioEffects()
        {
            // Returns the field itself rather than a copy, so any change a caller makes to the
            // array is seen by later calls.
            return AudioEffects;
        }

        protected override void OnStop()
        {
            // Releases what Create set up in OnStart.
            Destroy();
        }

        protected override bool OnStart()
        {
            // These IDs must stay equal to the ones written by SetData in NewProduct.
            return Create(0x0ECB, 0x1F52);
        }

        protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
        {
            // Stamps the name, IDs, USB connection type and the value 2 into the info before the
            // Product is constructed from it.
            info.SetData("Q300", 0x0ECB, 0x1F52, DeviceConnectType.USB, 2);
            return new Product(info);
        }

        protected class Product : HIDV1Product
        {
            /// <summary>
            /// Shared by every Product instance. Noise gate levels step by 6 from low to high (-68,
            /// -62, -56) and reductions step by 20 (40, 60, 80); the set is handed to
            /// AEMicDSPFeature.
            /// </summary>
            private static readonly MIC_DSP MIC_DSP_INFO = new()
            {
                NoiseGateLow = -68,
                NoiseGateMid = -62,
                NoiseGateHigh = -56,
                ReductionLow = 40,
                ReductionMid = 60,
                ReductionHigh = 80,
                NoiseGateBaseDB = -2
            };

            public Product(USB_PRODUCT_BASE_INFO baseInfo)
                : base(baseInfo)
            {
                // One RCDevice is shared by the EQ, spatial sound, gain, mute, sidetone and
                // device-path features below.
                RCDevice rcDevice = new(m_BaseInfo.Device, m_MessageOwner, RCCategoryID.QUANTUM_300, m_RCManager);
                SEService seService = new();
                // Render and capture chains each get their own SEService: seService feeds only
                // render features and captureSEService only capture features.
                SEService captureSEService = new SEService();
                Hx3DSpatialEffect spatialEffect = new();
                // Spatial sound works on the render SEService and reads its settings from
                // EqConfig-Q300.xml, resolved through UtilPath.GetHX3DPath.
                TalvitraX hx3DSpatialSound = new(m_Profile, m_MessageOwner, rcDevice, m_IPC, spatialEffect, seService, UtilPath.GetHX3DPath("EqConfig-Q300.xml"));
                // Render EQ uses Q300 presets, while capture EQ below uses the shared QUANTUM
                // capture presets.
                Feature.QuantumRenderEqFeature.Service qe2RenderEq = new(m_IPC, m_Profile, m_MessageOwner, rcDevice, seService, EqDefaultPresets.Q300_DEFAULT_RENDER_EQ_PRESETS, EqDefaultPresets.Q300_DEFAULT_RENDER_EQ_PRESET);
                Feature.QuantumCaptureEqFeature.Service qe2CaptureFeature = new(m_IPC, m_Profile, m_MessageOwner, rcDevice, captureSEService, EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS, EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET);
                // One session object is shared by CaptureDeviceFeature, SystemGain, SystemMute and
                // AEMicDSPFeature.
                CaptureSessionFeature captureSessionFeature = new();

                // Features nested inside RenderAudioEffectFeature and CaptureAudioEffectFeature
                // work on their container's SEService; the rest sit at the top level.
                IFeature[] featuers = [
                    new RCDeviceCreateFeature(m_RCManager, rcDevice,GetProductInfo()),
                    new Feature.CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, in CardLayoutOrder.Q300_DEFAULT_CARD_LAYOUT_ORDER, CardLayoutOrderType.V1,true),
                    new RenderAudioEffectFeature(seService, m_BaseInfo.ProductManager.GetIPCService(),0, [                       
                        new RenderAudioSpectrumFeature(m_IPC, seService),
                        hx3DSpatialSound,
                        qe2RenderEq,

                        new RenderAEFootStepFeature(m_Profile, (m_MessageOwner), m_IPC, seService, m_FootstepManager,ProductAEFootStepConfig.Q300,m_BaseInfo.ProductType),
                        new RenderAELimiterFeature(seService,"QELimiter-Q300.xml"),
                        new Feature.Nanoleaf.NanoleafCrossControlFeature.Controler(m_BaseInfo.Service.CrossControlManager,seService),

                        new RenderStreamDumpFeature(m_IPC,seService),
                        new RenderPlaybackSessionFeature(null,null),
                        new GameRenderDevicePathFeature(m_IPC, rcDevice),

                    ]),
                    new CaptureAudioEffectFeature(captureSEService,m_BaseInfo.ProductManager.GetIPCService(),0,[
                        qe2CaptureFeature,

                        new CaptureDeviceFeature(captureSessionFeature,false),
                        new Feature.MicrophoneFeature.Gain.SystemGain(m_Profile,m_MessageOwner,rcDevice,captureSessionFeature,100),
                        new Feature.MicrophoneFeature.State.ReadWrite.SystemMute(m_Profile,m_MessageOwner,rcDevice, captureSessionFeature,false),
                        new AEMicDSPFeature(m_Profile, m_MessageOwner, m_IPC, captureSEService,captureSessionFeature, 7, MIC_DSP_INFO, false),

                        new CaptureStreamDumpFeature(m_IPC,captureSEService),
                        new CaptureDevicePathFeature(m_IPC),

                    ]),
                    new Feature.MicrophoneFeature.SideTone.Software(m_IPC, m_Profile, m_MessageOwner, rcDevice)
                    ];

                // Registers the whole list in one call, after every feature and shared object has
                // been constructed.
                ApplyFeatureList(featuers);
            }

            protected override bool VerifyHID()
            {
                // Returns false whatever the device state.
                return false;
            }

            public override void OnReady()
            {
                // Base ready handling runs first; only then is the product manager told that
                // profile sync can begin.
                base.OnReady();
                m_BaseInfo.ProductManager.ProductProfileSyncReady();
            }
        }
    }
}
