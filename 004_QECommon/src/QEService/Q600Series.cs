/*
 * Defines one product factory shared by two hardware revisions that both report the name "Q600"
 * and differ only in product ID. ProductQ600 takes the name and IDs through its constructor,
 * builds its audio effect table per instance, creates and destroys the USB product for that ID
 * pair, and wraps each detected device, tagged as a dongle, in the nested Product. Product sets a
 * HID packet send interval first, then builds render and capture effect chains around two separate
 * sound-effect services, collects every feature into one list and applies it. A
 * wireless-connection callback refreshes HID commands and signals profile sync once the link
 * reports connected.
 */
using QECommon;
using QECommon.Feature;
using QEDebug;
using QEQFP;
using QESE;
using QEService.Feature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.CardLayoutFeature;
using static QEService.Feature.HIDV1LightingFeature;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.MicrophoneFeature;
using static QEService.Feature.MicrophoneFeature.Gain;
using static QEService.Feature.MicrophoneFeature.GameChatBalance;
using static QEService.Feature.MicrophoneFeature.SideTone;
using static QEService.Feature.MicrophoneFeature.State;
using static QEService.Feature.Nanoleaf.NanoleafCrossControlFeature;
using static QEService.Feature.PowerFeature;
using static QEService.Feature.PowerFeature.Battery;
using static QEService.Feature.QuantumCaptureEqFeature;
using static QEService.Feature.QuantumRenderEqFeature;
using static QEService.Feature.SpatialSoundFeature;
using QEService.Platform.Windows;
using System;
using System.Threading.Tasks;
using AEMicDSPFeature = QEService.Feature.AudioFeature.AEMicDSPFeature;

namespace QEService
{
    /// <summary>
    /// Serves only as a container for the abstract factory and its two concrete ID variants.
    /// </summary>
    class Q600Series
    {
        /// <summary>
        /// Service - Product
        /// </summary>
        public abstract class ProductQ600 : USBProductFactory
        {
            /// <summary>
            /// Name and IDs are fixed at construction and read by OnStart and NewProduct, so a
            /// subclass only has to pass them to the base constructor.
            /// </summary>
            private readonly String m_productName;
            private readonly UInt16 m_venderID;
            private readonly UInt16 m_productID;

            private readonly USB_DEVICE_EFFECT[] AudioEffects;

            protected ProductQ600(String productName, UInt16 venderID, UInt16 productID, ProductManager manager) : base(manager)
            {
                m_productName = productName;
                m_venderID = venderID;
                m_productID = productID;

                // Same MI layout as the chains built in Product: MI 0 is render with stream and
                // endpoint effects, and MI 2 is capture with an endpoint effect only; a new array
                // is built for each factory instance.
                AudioEffects = new USB_DEVICE_EFFECT[]{
                    new USB_DEVICE_EFFECT()
                    {
                        MI = 0,
                        AudioType = AudioType.RENDER,
                        Effect = new Effect()
                        {
                            m_pStreamEffect = "{3609DE9C-0BBC-A237-7213-043879A7FCA2}",
                            m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}",
                        },
                    },
                    new USB_DEVICE_EFFECT()
                    {
                        MI = 2,
                        AudioType = AudioType.CAPTURE,
                        Effect = new Effect()
                        {
                            m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}"
                        },
                    }
                };
            }

            public override USB_DEVICE_EFFECT[] GetAudioEffects()
            {
                return AudioEffects;
            }

            protected override bool OnStart()
            {
                // Looks for devices with the ID pair given to the constructor; Create's boolean
                // becomes the start result.
                return Create(m_venderID, m_productID);
            }

            protected override void OnStop()
            {
                Destroy();
            }

            /// <summary>
            /// Create Product
            /// </summary>
            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                // Fills the device info from the constructor values before Product's base
                // constructor receives it, so both variants create devices under the shared "Q600"
                // name.
                info.SetData(m_productName, m_venderID, m_productID, DeviceConnectType.DONGLE, 4);

                return new Product(info);
            }

            /// <summary>
            /// Unlike the Product in ProductQ610, which passes a usage page to its base, this one
            /// derives from the command-verifying base and passes only the device info.
            /// </summary>
            private class Product : HIDV1CommandVerifyProduct
            {
                /// <summary>
                /// Packet向け送信間隔[ms]
                /// </summary>
                private const UInt16 SEND_PACKET_INTERVAL_MS = 10;

                /// <summary>
                /// LightのHID IN/OUT Send間隔[ms]
                /// </summary>
                private const UInt32 LIGHT_SEND_INTERVAL_MS = 20u;

                private readonly WirelessConnection.HIDV1 m_WirelessConnection;

                public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
                {
                    // Runs before any feature is created, so the interval is already set on m_HID
                    // when the features below receive it.
                    m_HID.UpdateSendPacketInterval(SEND_PACKET_INTERVAL_MS);

                    // --------------------------------------------------
                    // Feature生成
                    // --------------------------------------------------

                    var rcDevice = new RCDevice(m_BaseInfo.Device, m_MessageOwner, RCCategoryID.QUANTUM_600, m_RCManager);
                    // Two separate SEService instances: seRenderService is shared by the
                    // render-chain features and seCaptureService by the capture EQ, mic DSP and
                    // capture dump features, so features on one chain act on the same service.
                    var seRenderService = new SEService();
                    var seCaptureService = new SEService();
                    // Used only by TalvitraX below.
                    var rawSEService = new QESE.HX3DAndDTSEffect();

                    bool forceDisableVoiceBoxOption = true; // 実装されないので固定でoff
                    // Reads its EQ config file for this series from the HX3D path; the voice box
                    // option is forced off through the flag above.
                    var talvitraXFeature = new TalvitraX(
                        m_Profile,
                        m_MessageOwner,
                        rcDevice,
                        m_IPC,
                        rawSEService,
                        seRenderService,
                        UtilPath.GetHX3DPath("EqConfig-Q600.xml"),
                        null,
                        forceDisableVoiceBoxOption
                    );

                    var renderEqFeature = new QuantumRenderEqFeature.Service(
                        m_IPC,
                        m_Profile,
                        m_MessageOwner,
                        rcDevice,
                        seRenderService,
                        EqDefaultPresets.Q600_SERIES_DEFAULT_RENDER_EQ_PRESETS,
                        EqDefaultPresets.Q600_SERIES_DEFAULT_RENDER_EQ_PRESET
                    );

                    // Capture EQ uses the generic QUANTUM capture presets, while render EQ,
                    // lighting and card layout use Q600-series presets.
                    var quantumCaptureFeature = new QuantumCaptureEqFeature.Service(
                        m_IPC,
                        m_Profile,
                        m_MessageOwner,
                        rcDevice,
                        seCaptureService,
                        productSpecificEqDefaultPresets: EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS,
                        productSpecificDefaultPreset: EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET
                    );

                    // The 20 ms lighting send interval is a separate setting from the 10 ms packet
                    // interval already applied to m_HID.
                    var lighting = new HIDV1LightingFeature.Service(
                        m_IPC,
                        m_HID,
                        m_Profile,
                        m_MessageOwner,
                        rcDevice,
                        LightDefaultPresets.Q600_SERIES_DEFAULT_LIGHTING_PRESETS,
                        LightDefaultPresets.Q600_SERIES_DEFAULT_LIGHTING_PRESET,
                        LIGHT_SEND_INTERVAL_MS,
                        true,
                        true // Lightingにマスターがいないので有効化
                    );

                    // The callback captures renderEqFeature, quantumCaptureFeature and lighting,
                    // so they must exist before it; it resets those three features first and
                    // restores the profile's factory settings last.
                    var factoryReset = new FactoryReset.HIDV1(m_IPC, m_HID)
                    {
                        OnPreFactoryReset = () =>
                        {
                            renderEqFeature.Reset();
                            quantumCaptureFeature.Reset();
                            lighting.Reset();
                            m_Profile.RestoreFactorySetting();
                        }
                    };

                    // --------------------------------------------------
                    // HIDV1読み取り専用Feature生成
                    // --------------------------------------------------

                    var captureSessionFeature = new CaptureSessionFeature();
                    // The same captureSessionFeature goes to this read-only mic state feature and
                    // to the capture chain's device, gain and mic DSP features.
                    var microphoneStateFrature = new QEService.Feature.MicrophoneFeature.State.ReadOnly.HIDV1(m_IPC, m_HID, captureSessionFeature, rcDevice, true);

                    // --------------------------------------------------
                    // HIDV1以外のFeature生成
                    // --------------------------------------------------

                    var powerWakupMonitorFeature = new SystemPowerWakupMonitor(m_BaseInfo.Service, m_HID);

                    // Created before the features array because RCWirelessDeviceCreateFeature
                    // takes it and the array lists it; ConnectionCompleted is its callback.
                    m_WirelessConnection = new WirelessConnection.HIDV1(
                        m_IPC,
                        m_HID,
                        m_MessageOwner,
                        powerWakupMonitorFeature,
                        ConnectionCompleted
                    );

                    // Compared with the ProductQ610 list, this one adds Bluetooth.HIDV1 and has no
                    // AutoPowerOff feature. Render runs on MI 0, capture on MI 2, and the default
                    // game device is set to MI 2.
                    IFeature[] features = {
                        new RCWirelessDeviceCreateFeature(m_RCManager, rcDevice, GetProductInfo(), m_WirelessConnection),
                        new CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, CardLayoutOrder.Q600_SERIES_DEFAULT_CARD_LAYOUT_ORDER, CardLayoutOrderType.V1, true),
                        microphoneStateFrature,
                        new GameChatBalance.ReadOnly.HIDV1(m_IPC, m_HID),
                        new SideTone.HIDV1(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice),
                        new QEService.Feature.PowerFeature.Battery.HIDV1(m_IPC, m_HID, rcDevice),
                        new QEService.Feature.MiscFeature.FunctionAvailable(m_IPC),
                        new FirmwareVersion.HIDV1(m_IPC, m_HID, rcDevice),
                        new Bluetooth.HIDV1(m_IPC, m_HID),
                        factoryReset,
                        lighting,
                        powerWakupMonitorFeature,
                        m_WirelessConnection,
                        new RenderAudioEffectFeature( // [Renderデバイス]
                            seRenderService,
                            m_BaseInfo.ProductManager.GetIPCService(),
                            0u /* MI0 */,
                            new IAudioFeature[] {
                                new RenderAudioSpectrumFeature(
                                    m_IPC,
                                    seRenderService
                                ),
                                talvitraXFeature,
                                renderEqFeature,
                                new RenderAEFootStepFeature(
                                    m_Profile,
                                    m_MessageOwner,
                                    m_IPC,
                                    seRenderService,
                                    m_FootstepManager,
                                    ProductAEFootStepConfig.Q600,
                                    m_BaseInfo.ProductType
                                ),
                                new RenderAELimiterFeature(
                                    seRenderService,
                                    "QELimiter-Q600.xml"
                                ),
                                new Controler(
                                    m_BaseInfo.Service.CrossControlManager,
                                    seRenderService
                                ),
                                new RenderStreamDumpFeature(
                                    m_IPC,
                                    seRenderService
                                ),
                                new RenderPlaybackSessionFeature(IsStartedUpgrade),
                                new GameRenderDevicePathFeature(m_IPC, rcDevice)
                            }
                        ),
                        new CaptureAudioEffectFeature( // [Captureデバイス]
                            seCaptureService,
                            m_BaseInfo.ProductManager.GetIPCService(),
                            2u /* MI2 */,
                            new IAudioFeature[] {
                                quantumCaptureFeature,
                                new CaptureDeviceFeature(captureSessionFeature, false),
                                new SystemGain(
                                    m_Profile,
                                    m_MessageOwner,
                                    rcDevice,
                                    captureSessionFeature
                                ),
                                new AEMicDSPFeature(
                                    m_Profile,
                                    m_MessageOwner,
                                    m_IPC,
                                    seCaptureService,
                                    captureSessionFeature,
                                    7,
                                    MIC_DSP_INFO,
                                    false
                                ),
                                new CaptureStreamDumpFeature(
                                    m_IPC,
                                    seCaptureService
                                ),
                                new CaptureDevicePathFeature(m_IPC)
                            }
                        ),
                        new GameDefaultDeviceFeature(2u /* MI2 */)
                    };

                    ApplyFeatureList(features);
                }

                // Caputureの場合、バッテリー駆動で発生する0.5乗算は入らないので
                // フラット近似値になるように調整する。
                // mV/dB計算式:v = 44.1 + 0.4 * db として、フラットの近似値になるように
                // 頑張ります。
                // なお、双方とも同じ

                private readonly static MIC_DSP MIC_DSP_INFO = new MIC_DSP()
                {
                    NoiseGateLow = -50,
                    NoiseGateMid = -44,
                    NoiseGateHigh = -38,
                    ReductionLow = 60,
                    ReductionMid = 80,
                    ReductionHigh = 100,
                    NoiseGateBaseDB = 6.0f // USBドングル時のバッテリー駆動状態の-6db対策
                };

                /// <summary>
                /// Unlike ProductQ610's callback, this one makes no FOTA completion attempt. When
                /// BYTE.Convert treats the byte as true, it blocks this thread for 100 ms,
                /// refreshes HID commands and then signals profile sync, in that order.
                /// </summary>
                private void ConnectionCompleted(in byte connection)
                {
                    QEDebug.QE.Verify(m_BaseInfo.ProductManager != null);

                    if (BYTE.Convert(connection))
                    {
                        // 本体ConnectのタイミングがQ600とX600で異なるので対策
                        Task.Delay(100).GetAwaiter().GetResult();
                        RefreshHIDCommand();
                        m_BaseInfo.ProductManager.ProductProfileSyncReady();
                    }
                }
            }
        }

        /// <summary>
        /// 型定義
        /// </summary>
        public class Q600 : ProductQ600
        {
            /// <summary>
            /// Both variants pass the same vendor ID and the "Q600" name and differ only in product
            /// ID, so either revision yields the same product name.
            /// </summary>
            public Q600(ProductManager manager) : base("Q600", 0x0ECB, 0x1F46, manager){}
        }

        /// <summary>
        /// 型定義
        /// </summary>
        public class Q600_V2 : ProductQ600
        {
            /// <summary>
            /// Second revision: only the product ID differs from Q600.
            /// </summary>
            public Q600_V2(ProductManager manager) : base("Q600", 0x0ECB, 0x203C, manager){}
        }
    }
}
