/*
 * Defines a shared factory base for three USB headset variants that differ only in name,
 * vendor/product IDs and RC category, which each subclass passes to the ProductQ400 constructor.
 * The factory opens the device with those IDs, writes them into the base info, and builds a
 * Product. Product wires HID-driven features (microphone state, game/chat balance, side tone,
 * firmware version, lighting, factory reset) next to render and capture audio-effect chains that
 * run on two SE units. The render EQ, capture EQ and lighting features are shared between the
 * feature list and the factory-reset callback. Profile sync is signalled only after
 * FunctionAvailable reports availability and HID commands have been re-issued.
 */
using QECommon;
using QESE;
using QEService.Feature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.SpatialSoundFeature;
using QEService.Platform.Windows;
using System.Linq;
using AEMicDSPFeature = QEService.Feature.AudioFeature.AEMicDSPFeature;

namespace QEService
{
    // MRD SEAI-520
    class Q400Series
    {
        public abstract class ProductQ400 : USBProductFactory
        {
            /// <summary>
            /// These four fields are set once by the constructor from the subclass's arguments.
            /// OnStart reads the name and IDs, and NewProduct reads all four.
            /// </summary>
            private string m_ProductName;
            private ushort m_VenderID;
            private ushort m_ProductID;
            private RCCategoryID rcCategoryID;

            /// <summary>
            /// Unlike the Q50C table, capture is bound on MI 2. The same number appears as 2u for
            /// the capture effect feature and GameDefaultDeviceFeature below.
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
                    MI = 2,
                    AudioType = AudioType.CAPTURE,
                    Effect = new Effect()
                    {
                        // This effect is required to make the hardwared time stamp
                        // available in the data sent with the input event.
                        m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}"
                    }
                },
            };

            /// <summary>
            /// Protected, so it is reached only through the derived classes at the bottom of this
            /// file. rcCategoryID is kept only to hand to Product in NewProduct.
            /// </summary>
            protected ProductQ400(string productName, ushort venderID, ushort productID, ProductManager manager, RCCategoryID rcCategoryID) : base(manager)
            {
                m_ProductName = productName;
                m_VenderID = venderID;
                m_ProductID = productID;
                this.rcCategoryID = rcCategoryID;
            }

            public override USB_DEVICE_EFFECT[] GetAudioEffects()
            {
                return AudioEffects;
            }

            protected override void OnStop()
            {
                Destroy();
            }

            /// <summary>
            /// Opens with the IDs given by the subclass; Q400B, for example, passes 0xECB and
            /// 0x20EE.
            /// </summary>
            protected override bool OnStart()
            {
                // windows device manager -> device -> hid -> VID
                return Create(m_VenderID, m_ProductID);
            }

            /// <summary>
            /// SetData receives the same name and IDs that OnStart uses. This is why Q400 and
            /// Q400_V2 both report the name Q400 while differing in product ID.
            /// </summary>
            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                info.SetData(m_ProductName, m_VenderID, m_ProductID, DeviceConnectType.USB, 4u);
                return new Product(info, rcCategoryID);
            }

            protected class Product : USBProductFactory.HIDV1CommandVerifyProduct
            {
                // HID_LENGTH is 65 in the hidraw report descriptor from hidparser,
                // but the first report id is zero, so the length is 64.
                private const int HID_LENGTH = 64;

                private const uint LIGHT_SEND_INTERVAL_MS = 5;

                #region SEAI-520
                /// <summary>
                /// Gates sit 14 dB higher than in the Q50C table (-48/-42/-36 against -62/-56/-50),
                /// with the same reduction steps.
                /// </summary>
                private static readonly MIC_DSP MIC_DSP_INFO = new MIC_DSP()
                {
                    /// <summary>
                    /// 降噪門檻 
                    /// </summary>
                    NoiseGateLow = -48.0f,
                    NoiseGateMid = -42.0f,
                    NoiseGateHigh = -36.0f,

                    /// <summary>
                    /// 降噪強度
                    /// </summary>
                    ReductionLow = 40.0f,
                    ReductionMid = 60.0f,
                    ReductionHigh = 80.0f,

                    //population says number grater than zero but numbering according to SDK < 0
                    NoiseGateBaseDB = 5.0f
            };
                #endregion

                /// <summary>
                /// The category comes from the factory's rcCategoryID. Q400 and Q400_V2 create
                /// their RC device under QUANTUM_400, and Q400B under QUANTUM_400B.
                /// </summary>
                public Product(USB_PRODUCT_BASE_INFO baseInfo, RCCategoryID rcCategoryID) : base(baseInfo)
                {
                    {
                        var rcDevice = new RCDevice(m_BaseInfo.Device, m_MessageOwner, rcCategoryID, m_RCManager);



                        // Despite its name, the local SEService is the render SE unit and SEUnit
                        // is the capture one. Each is handed only to features of its own side.
                        var SEService = new SEService();
                        var SEUnit = new SEService();

                        var config = new HX3DAndDTSEffect();
                        // True here, whereas the Q50C and Q520 constructions of TalvitraX pass
                        // false in this position.
                        var autoDetectAudio = true;
                        var spatialFeature = new TalvitraX(m_Profile,m_MessageOwner, rcDevice, m_IPC, config, SEService, UtilPath.GetHX3DPath("EqConfig-Q400.xml"), null, autoDetectAudio, false);

                        var renderEqFeature = new QEService.Feature.QuantumRenderEqFeature.Service(m_IPC, m_Profile, m_MessageOwner, rcDevice, SEService, EqDefaultPresets.Q400_SERIES_DEFAULT_RENDER_EQ_PRESETS, EqDefaultPresets.Q400_SERIES_DEFAULT_RENDER_EQ_PRESET);
                        var quantumCaptureFeature = new QEService.Feature.QuantumCaptureEqFeature.Service(m_IPC, m_Profile, m_MessageOwner, rcDevice, SEUnit, EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS, EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET);

                        var lighting = new QEService.Feature.HIDV1LightingFeature.Service(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice, LightDefaultPresets.Q400_SERIES_DEFAULT_LIGHTING_PRESETS, LightDefaultPresets.Q400_SERIES_DEFAULT_LIGHTING_PRESET, LIGHT_SEND_INTERVAL_MS);

                        // The reset callback captures the render EQ, capture EQ and lighting
                        // locals and resets them before restoring the profile's factory settings.
                        // Those three must therefore exist before this line.
                        var factoryResetFeature = new QEService.Feature.MiscFeature.FactoryReset.HIDV1(m_IPC, m_HID)
                        {
                            OnPreFactoryReset = () =>
                            {
                                renderEqFeature.Reset();
                                quantumCaptureFeature.Reset();
                                lighting.Reset();
                                m_Profile.RestoreFactorySetting();
                            }
                        };

                        // Shared by the read-only microphone state feature and by the capture
                        // device, system gain and mic DSP features.
                        var capture = new QECommon.Feature.CaptureSessionFeature();
                        // HID_LENGTH (64) goes to every HIDV1 feature here that takes a length:
                        // microphone state, game/chat balance and side tone.
                        var microphoneFeature = new QEService.Feature.MicrophoneFeature.State.ReadOnly.HIDV1(m_IPC, m_HID, capture, rcDevice, true, HID_LENGTH);

                        // Applied in this order. FunctionAvailable, at the end, receives
                        // OnMadrixAvailable as its callback, which is where profile sync is
                        // started for this product.
                        QECommon.Feature.IFeature[] features = new QECommon.Feature.IFeature[]
                        {
                            new QEService.Feature.MiscFeature.RCDeviceCreateFeature(m_RCManager, rcDevice, GetProductInfo()),
                            new QEService.Feature.CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, QECommon.CardLayoutOrder.Q400_SERIES_DEFAULT_CARD_LAYOUT_ORDER, CardLayoutOrderType.V1, true),
                            microphoneFeature,
                            new QEService.Feature.MicrophoneFeature.GameChatBalance.ReadOnly.HIDV1(m_IPC, m_HID, HID_LENGTH),
                            new QEService.Feature.MicrophoneFeature.SideTone.HIDV1(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice, HID_LENGTH),
                            new QEService.Feature.MiscFeature.FirmwareVersion.HIDV1(m_IPC, m_HID, rcDevice, 0),

                            factoryResetFeature,
                            
                            lighting,

                            new RenderAudioEffectFeature(SEService, m_BaseInfo.ProductManager.GetIPCService(), 0u, new IAudioFeature[]
                            {
                                new RenderAudioSpectrumFeature(m_IPC,SEService),
                                spatialFeature,
                                renderEqFeature,
                                new RenderAEFootStepFeature(m_Profile, m_MessageOwner,m_IPC,SEService, m_FootstepManager,ProductAEFootStepConfig.Q400, m_BaseInfo.ProductType),
                                new RenderAELimiterFeature(SEService, "QELimiter-Q400.xml"),
                                new QEService.Feature.Nanoleaf.NanoleafCrossControlFeature.Controler(m_BaseInfo.Service.CrossControlManager, SEService),
                                new RenderStreamDumpFeature(m_IPC, SEService),
                                new RenderPlaybackSessionFeature(),
                                new GameRenderDevicePathFeature(m_IPC, rcDevice),
                            }),
                            
                            new CaptureAudioEffectFeature(SEUnit, m_BaseInfo.ProductManager.GetIPCService(), 2u, new IAudioFeature[]
                            {
                                quantumCaptureFeature,
                                new CaptureDeviceFeature(capture),
                                new QEService.Feature.MicrophoneFeature.Gain.SystemGain(m_Profile, m_MessageOwner, rcDevice, capture, 100.0f),
                                new AEMicDSPFeature(m_Profile, m_MessageOwner, m_IPC, SEUnit, capture, 7, MIC_DSP_INFO, false),
                                
                                new CaptureStreamDumpFeature(m_IPC, SEUnit),
                                new CaptureDevicePathFeature(m_IPC),
                            }),

                            new GameDefaultDeviceFeature(2u),

                            new QEService.Feature.MiscFeature.FunctionAvailable(m_IPC, m_MessageOwner, OnMadrixAvailable)

                        };

                        ApplyFeatureList(features);

                    }

                }

                /// <summary>
                /// Callback from FunctionAvailable. A false value does nothing. A true value issues
                /// the HID refresh and then the sync signal, in that order, so sync starts after
                /// the refresh has been requested.
                /// </summary>
                private void OnMadrixAvailable(in bool bAvailable)
                {
                    if (bAvailable)
                    {
                        RefreshHIDCommand(); //Madrix's capability ready 需要补拉一次各个属性
                        m_BaseInfo.ProductManager.ProductProfileSyncReady();
                    }
                }
            }
        }

        /// <summary>
        /// Same name and category as Q400_V2; only the product ID differs (0x1F4C against 0x2039).
        /// </summary>
        public class Q400 : ProductQ400
        {
            public Q400(ProductManager manager) : base("Q400", 0xECB, 0x1F4C, manager, RCCategoryID.QUANTUM_400) { }
        }
        public class Q400_V2 : ProductQ400
        {
            public Q400_V2(ProductManager manager) : base("Q400", 0xECB, 0x2039, manager, RCCategoryID.QUANTUM_400) { }
        }

        /// <summary>
        /// Has its own name and its own RC category, QUANTUM_400B, as well as its own product ID.
        /// </summary>
        public class Q400B : ProductQ400
        {
            public Q400B(ProductManager manager) : base("Q400B", 0xECB, 0x20EE, manager, RCCategoryID.QUANTUM_400B) {}
        }
    }
}
