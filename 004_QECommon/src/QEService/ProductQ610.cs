/*
 * Registers and builds the wireless dongle side of the product named by PRODUCT_NAME. OnRegister
 * binds this vendor/product ID pair and a dongle firmware chip config to that name with the
 * product manager. OnStart and OnStop create and destroy the USB product for the same IDs, and
 * NewProduct tags each detected device as a dongle and wraps it in the nested Product. Product's
 * constructor builds separate sound-effect services for render and capture, gives each to its own
 * audio-effect chain, and applies the whole feature list in one call. The wireless-connection
 * feature is kept in a field, so FOTA completion can be gated on the link and its completion
 * callback can refresh HID commands and signal profile sync.
 */
using QECommon;
using QECommon.Feature;
using QEQFP;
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
using static QEService.Feature.PowerFeature.AutoPowerOff;
using static QEService.Feature.PowerFeature.Battery;
using static QEService.Feature.QuantumCaptureEqFeature;
using static QEService.Feature.QuantumRenderEqFeature;
using static QEService.Feature.SpatialSoundFeature;
using QEService.Platform.Windows;
using QESE;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AEMicDSPFeature = QEService.Feature.AudioFeature.AEMicDSPFeature;

namespace QEService
{
    /// <summary>
    /// Factory for the dongle; ProductQ610Headset binds its own ID pair under this class's
    /// PRODUCT_NAME, so both factories register under one name.
    /// </summary>
    class ProductQ610 : USBProductFactory
    {
        /// <summary>
        /// Public because ProductQ610Headset uses it both when binding and as the value returned
        /// from its GetFOTAProductType.
        /// </summary>
        public const string PRODUCT_NAME = "Q610";
        private const string PACKAGE_PRODUCT_NAME = "QUANTUM 610";
        private const UInt16 VENDOR_ID = 0x0ECB;
        private const UInt16 PRODUCT_ID = 0x205C;

        /// <summary>
        /// Endpoint effects returned by GetAudioEffects: interface MI 0 is the render endpoint with
        /// both a stream and an endpoint effect, and MI 2 is the capture endpoint with an endpoint
        /// effect only. These MI numbers match the 0u and 2u passed to the render and capture
        /// effect features in Product.
        /// </summary>
        private readonly USB_DEVICE_EFFECT[] AudioEffects = new USB_DEVICE_EFFECT[]{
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

        public ProductQ610(ProductManager manager) : base(manager) { }

        public override USB_DEVICE_EFFECT[] GetAudioEffects()
        {
            return AudioEffects;
        }

        public override void OnRegister()
        {
            // The hardware ID list holds only this dongle's ID pair, and the single chip config
            // selects the wireless TX firmware type with image name "q610_tx" and extension "bin".
            m_Manager.BindProduct(PRODUCT_NAME, new FOTA_CHIP_GROUP_CONFIG()
            {
                HardwareIDList = new List<VID_PID>
                {
                    new VID_PID(VENDOR_ID, PRODUCT_ID)
                },
                ChipGroupType = QECommon.FOTA.ChipGroupType.CHIP_DONGLE,
                eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                PacketProductName = PACKAGE_PRODUCT_NAME,
                ChipConfigs = new CHIP_CONFIG[]
                {
                    new CHIP_CONFIG(FirmwareTypeValue.USB_WIRELESS_TX, 100, "q610_tx", "bin")
                }
            });
        }

        public override void OnUnregister()
        {
            // Passes the same name and ID pair that OnRegister bound.
            m_Manager.UnbindProduct(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID);
        }

        protected override bool OnStart()
        {
            // Looks for devices with this vendor/product ID pair; the boolean from Create becomes
            // OnStart's result, and Destroy in OnStop undoes it.
            return Create(VENDOR_ID, PRODUCT_ID);
        }

        protected override void OnStop()
        {
            Destroy();
        }

        /// <summary>
        /// Product新規生成処理
        /// </summary>
        protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
        {
            // Fills the device info with the name, IDs and DONGLE connect type before Product's
            // base constructor receives it.
            info.SetData(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID, DeviceConnectType.DONGLE, 4);
            return new Product(info);
        }

        /// <summary>
        /// Per-device object; its base receives usage page 0xFF13, the same value the headset
        /// factory watches for its command HID path.
        /// </summary>
        private class Product : HIDV1UsagePageVerifyProduct
        {
            /// <summary>
            /// LightのHID IN/OUT Send間隔[ms]
            /// </summary>
            private const uint LIGHT_SEND_INTERVAL_MS = 5u;

            /// <summary>
            /// Kept as a field, unlike the other features, because TryNotifyFOTAFinished queries
            /// its connection state after construction.
            /// </summary>
            private readonly WirelessConnection.HIDV1 m_WirelessConnection;

            public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, 0xFF13)
            {
                // --------------------------------------------------
                // Feature生成
                // --------------------------------------------------

                var rcDevice = new RCDevice(m_BaseInfo.Device, m_MessageOwner, RCCategoryID.QUANTUM_610, m_RCManager);
                // Two separate SEService instances: seRenderService is shared by every
                // render-chain feature that takes a service, and seCaptureService by the capture
                // EQ, mic DSP and capture dump features, so features on one chain act on the same
                // service.
                var seRenderService = new SEService();
                var seCaptureService = new SEService();
                // Used only by TalvitraX below.
                var rawSEService = new QESE.HX3DAndDTSEffect();

                bool forceDisableVoiceBoxOption = true; // 実装されないので固定でoff
                var talvitraXFeature = new TalvitraX(
                    m_Profile,
                    m_MessageOwner,
                    rcDevice,
                    m_IPC,
                    rawSEService,
                    seRenderService,
                    UtilPath.GetHX3DPath("EqConfig-Q610.xml"),
                    null,
                    forceDisableVoiceBoxOption
                );

                // Render EQ, lighting and card layout use Q610-specific default presets, while the
                // capture EQ below uses the generic QUANTUM capture presets.
                var renderEqFeature = new QuantumRenderEqFeature.Service(
                    m_IPC,
                    m_Profile,
                    m_MessageOwner,
                    rcDevice,
                    seRenderService,
                    EqDefaultPresets.Q610_DEFAULT_RENDER_EQ_PRESETS,
                    EqDefaultPresets.Q610_DEFAULT_RENDER_EQ_PRESET
                );

                var quantumCaptureFeature = new QuantumCaptureEqFeature.Service(
                    m_IPC,
                    m_Profile,
                    m_MessageOwner,
                    rcDevice,
                    seCaptureService,
                    productSpecificEqDefaultPresets: EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS,
                    productSpecificDefaultPreset: EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET
                );

                var lighting = new HIDV1LightingFeature.Service(
                    m_IPC,
                    m_HID,
                    m_Profile,
                    m_MessageOwner,
                    rcDevice,
                    LightDefaultPresets.Q610_DEFAULT_LIGHTING_PRESETS,
                    LightDefaultPresets.Q610_DEFAULT_LIGHTING_PRESET,
                    LIGHT_SEND_INTERVAL_MS,
                    true,
                    true // Lightingにマスターがいないので有効化
                );

                // The pre-reset callback captures renderEqFeature, quantumCaptureFeature and
                // lighting, so they must be created above it; it resets the three features first
                // and restores the profile's factory settings last.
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
                // captureSessionFeature is handed to this read-only mic state feature and to the
                // capture chain's device, gain and mic DSP features, so all of them share one
                // instance.
                var microphoneStateFrature = new QEService.Feature.MicrophoneFeature.State.ReadOnly.HIDV1(m_IPC, m_HID, captureSessionFeature, rcDevice, true);

                // --------------------------------------------------
                // HIDV1以外のFeature生成
                // --------------------------------------------------

                var powerWakupMonitorFeature = new SystemPowerWakupMonitor(m_BaseInfo.Service, m_HID);

                // Built before the features array because RCWirelessDeviceCreateFeature takes it
                // as an argument and it is also listed in the array; ConnectionCompleted is its
                // callback and the power wake-up monitor is passed in as a dependency.
                m_WirelessConnection = new WirelessConnection.HIDV1(
                    m_IPC,
                    m_HID,
                    m_MessageOwner,
                    powerWakupMonitorFeature,
                    ConnectionCompleted
                );

                // Collects every top-level feature, including the ones built above, for a single
                // ApplyFeatureList call; the render and capture sub-features sit inside their
                // chain objects instead of appearing here directly.
                IFeature[] features = {
                    new RCWirelessDeviceCreateFeature(m_RCManager, rcDevice, GetProductInfo(), m_WirelessConnection),
                    new CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, CardLayoutOrder.Q610_DEFAULT_CARD_LAYOUT_ORDER, CardLayoutOrderType.V1, true),
                    microphoneStateFrature,
                    new GameChatBalance.ReadOnly.HIDV1(m_IPC, m_HID),
                    new SideTone.HIDV1(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice),
                    new AutoPowerOff.HIDV1(m_IPC, m_HID, m_Profile, m_MessageOwner),
                    new QEService.Feature.PowerFeature.Battery.HIDV1(m_IPC, m_HID, rcDevice),
                    new QEService.Feature.MiscFeature.FunctionAvailable(m_IPC),
                    new QEService.Feature.MiscFeature.FirmwareVersion.HIDV1(m_IPC, m_HID, rcDevice),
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
                                ProductAEFootStepConfig.Q610,
                                m_BaseInfo.ProductType
                            ),
                            new RenderAELimiterFeature(
                                seRenderService,
                                "QELimiter-Q610.xml"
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

            /// <summary>
            /// Returns false without calling the base while the HID is closed or the wireless link
            /// is not connected; only with both up does the base implementation decide.
            /// </summary>
            protected override bool TryNotifyFOTAFinished()
            {
                // Q610(Tx-Rx以外も含める場合、それぞれのIsReady判定やそれぞれのPath初期化待ち待機対応は必須)
                if (!m_HID.IsOpened() || !m_WirelessConnection.IsConnected())
                {
                    return false;
                }

                return base.TryNotifyFOTAFinished();
            }

            // USB-C対応前です:ソフトウェアの仕様(異常ではない)
            // Caputureの場合、バッテリー駆動で発生する0.5乗算は入らないので
            // フラット近似値になるように調整する。
            // mV/dB計算式:v = 44.1 + 0.4 * db として、フラットの近似値になるように
            // 頑張ります。
            // なお、双方とも同じ
            // Q610のバッテリー駆動の0.5乗算は無くなりました(Q/X600の問題は別物であましたの同じ対策ではありません)
            private readonly static MIC_DSP MIC_DSP_INFO = new MIC_DSP()
            {
                NoiseGateLow = -54,
                NoiseGateMid = -48,
                NoiseGateHigh = -42,
                ReductionLow = 40,
                ReductionMid = 60,
                ReductionHigh = 80,
                NoiseGateBaseDB = 0.0f
            };

            /// <summary>
            /// Callback from the wireless connection feature. When BYTE.Convert treats the byte as
            /// false nothing happens; on true it attempts the FOTA completion notice, blocks this
            /// thread for 100 ms, refreshes HID commands and finally tells the product manager that
            /// profile sync can proceed.
            /// </summary>
            private void ConnectionCompleted(in byte connection)
            {
                QEDebug.QE.Verify(m_BaseInfo.ProductManager != null);

                if (BYTE.Convert(connection))
                {
                    // Its result is ignored; it runs before the delay, so the gate in
                    // TryNotifyFOTAFinished sees the connection state at callback time.
                    TryNotifyFOTAFinished();
                    // 本体ConnectのタイミングがQ610なのでその対策
                    Task.Delay(100).GetAwaiter().GetResult();
                    // RefreshHIDCommand runs before ProductProfileSyncReady, so profile sync is
                    // signalled only after the HID commands have been refreshed.
                    RefreshHIDCommand();
                    m_BaseInfo.ProductManager.ProductProfileSyncReady();
                }
            }
        }
    }
}
