/*
 * Groups three wireless earbud product factories, TWS, TWSCN and TWSAir, on top of the abstract
 * ProductQTWS. The base supplies a fixed audio-effect list, stop behaviour and an abstract Product
 * that builds the whole feature set. Each concrete factory sets its name and IDs, registers a
 * two-chip FOTA group, creates products for its VID/PID and builds a nested Product. That nested
 * Product only passes its own EQ config path, limiter file, footstep config, RC category and
 * ambient-sound flags to the shared constructor. The shared constructor builds separate render and
 * capture effect chains, each around its own SEService instance, and wires the wireless reconnect
 * callback and the factory-reset order. TWSAir also replaces the ANC state validator.
 */
using QECommon;
using QECommon.FOTA;
using QECommon.Feature;
using QEPlatform = QEService.Platform;
using QEService.Feature;
using static QEService.Feature.AmbientSoundControlFeature;
using static QEService.Feature.AirohaEqFeature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.CardLayoutFeature;
using static QEService.Feature.TalvitraSPECV2CaptureEqFeature;
using static QEService.Feature.MicrophoneFeature;
using static QEService.Feature.MicrophoneFeature.Gain;
using static QEService.Feature.MicrophoneFeature.SideTone;
using static QEService.Feature.MicrophoneFeature.State.ReadOnly;
using static QEService.Feature.MicrophoneFeature.State.ReadWrite;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.MiscFeature.Bluetooth;
using static QEService.Feature.MiscFeature.Brightness;
using static QEService.Feature.MiscFeature.FactoryReset;
using static QEService.Feature.MiscFeature.FindMyDevice;
using static QEService.Feature.MiscFeature.FirmwareVersion;
using static QEService.Feature.MiscFeature.NoiseSuppression;
using static QEService.Feature.MiscFeature.WirelessConnection;
using static QEService.Feature.Nanoleaf.NanoleafCrossControlFeature;
using static QEService.Feature.PowerFeature;
using static QEService.Feature.PowerFeature.AutoPowerOff;
using static QEService.Feature.PowerFeature.Battery;
using static QEService.Feature.QuantumCaptureEqFeature;
using static QEService.Feature.SpatialSoundFeature;
using QEService.Platform.Windows;
using Bool = System.Boolean;
using AEMicDSPFeature = QEService.Feature.AudioFeature.AEMicDSPFeature;

namespace QEService
{
    /// <summary>
    /// Serves only as a container for the abstract base and the three product factories nested
    /// inside it.
    /// </summary>
    class QTWSSeries
    {
        public abstract class ProductQTWS : USBProductFactory
        {
            /// <summary>
            /// Two effect entries, both on interface MI 0. The render entry carries a stream effect
            /// and an endpoint effect, while the capture entry carries only an endpoint effect. All
            /// three subclasses inherit this list unchanged.
            /// </summary>
            private readonly USB_DEVICE_EFFECT[] AudioEffects =
            [
                new()
                {
                    MI = 0,
                    AudioType = AudioType.RENDER,
                    Effect = new()
                    {
                        m_pStreamEffect = "{3609DE9C-0BBC-A237-7213-043879A7FCA2}",
                        m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}"
                    }
                },

                new()
                {
                    MI = 0,
                    AudioType = AudioType.CAPTURE,
                    Effect = new ()
                    {
                        m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}"
                    }
                }
            ];

            /// <summary>
            /// Protected, so only the nested product factories can construct it.
            /// </summary>
            protected ProductQTWS(ProductManager manager) : base(manager) { }

            /// <summary>
            /// Returns the field itself rather than a new array, so any change a caller makes to it
            /// shows up in later calls on the same factory.
            /// </summary>
            public override USB_DEVICE_EFFECT[] GetAudioEffects()
            {
                return AudioEffects;
            }

            /// <summary>
            /// Stopping only destroys what Create set up. Start remains defined by each subclass
            /// with its own VID/PID.
            /// </summary>
            protected override void OnStop()
            {
                Destroy();
            }

            #region Product
            /// <summary>
            /// Holds all feature wiring for the series; subclasses only choose the constructor
            /// arguments. The constant passed to the base is fixed for all three products.
            /// </summary>
            protected abstract class Product : HIDV1UsagePageVerifyProduct
            {
                /// <summary>
                /// Stored as a field, not a local, because TryNotifyFOTAFinished checks its
                /// IsConnected state after construction.
                /// </summary>
                protected readonly WirelessConnection.HIDV1 m_WirelessConnection;

                /// <summary>
                /// Each per-product argument reaches exactly one consumer. hx3DEqPath goes to the
                /// spatial sound feature, aeLimiterFile to the limiter, footstepConfig to the
                /// footstep feature, rcCategoryID to the RC device and supportedASCFlags to the
                /// ambient sound control feature.
                /// </summary>
                public Product(
                    USB_PRODUCT_BASE_INFO baseInfo,
                    String hx3DEqPath,
                    String aeLimiterFile,
                    String footstepConfig,
                    RCCategoryID rcCategoryID,
                    AmbientSoundControlFlags supportedASCFlags)
                    : base(baseInfo, 0xFF13)
                {
                    // Built before the other features because the EQ, spatial, side-tone, battery,
                    // ambient-sound and gain features all take it as a constructor argument.
                    var rcDevice = new RCDevice(
                            m_BaseInfo.Device,
                            m_MessageOwner,
                            rcCategoryID,
                            m_RCManager);

                    // The render and capture chains each get their own SEService. renderHX is
                    // shared by the spatial, spectrum, footstep, limiter, cross-control and
                    // stream-dump features and by RenderAudioEffectFeature. captureHX is shared by
                    // the quantum capture EQ, mic DSP and capture dump features and by
                    // CaptureAudioEffectFeature.
                    var renderHX = new QESE.SEService();
                    var captureHX = new QESE.SEService();
                    // This spatial effect config is used only by the spatial sound feature built
                    // next.
                    var hx3DConfig = new QESE.Hx3DSpatialEffect();

                    var spatialSoundFeature = new TalvitraX(m_Profile,
                                                        m_MessageOwner,
                                                        rcDevice,
                                                        m_IPC,
                                                        hx3DConfig,
                                                        renderHX,
                                                        hx3DEqPath);

                    // The render EQ is keyed by the device's VID, PID and serial number. It is
                    // kept in a local because the factory-reset hook resets it and the battery
                    // status callback forwards each status update to it.
                    var renderEqFeature = new QEService.Feature.AirohaEqFeature.Service(
                        baseInfo.VendorID,
                        baseInfo.ProductID,
                        m_Info.DeviceSerialNumber,
                        m_HID,
                        m_IPC,
                        m_Profile,
                        m_MessageOwner,
                        rcDevice,
                        EqDefaultPresets.QTWS_SERIES_DEFAULT_RENDER_EQ_PRESETS,
                        EqDefaultPresets.QTWS_SERIES_DEFAULT_RENDER_EQ_PRESET,
                        EqDefaultPresets.QTWS_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS);

                    // Kept in a local so that the factory-reset hook can reset it and the same
                    // instance can head the capture effect chain.
                    var quantumCaptureFeature = new QuantumCaptureEqFeature.Service(
                                                        m_IPC,
                                                        m_Profile,
                                                        m_MessageOwner,
                                                        rcDevice,
                                                        captureHX,
                                                        EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS,
                                                        EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET);

                    // Before the device factory reset, the render EQ is reset first, then the
                    // capture EQ, and only then the profile's factory settings. This returns the
                    // in-memory EQ state and the stored profile to defaults together.
                    var factoryResetFeature = new QEService.Feature.MiscFeature.FactoryReset.HIDV1(
                        m_IPC,
                        m_HID)
                    {
                        OnPreFactoryReset = () =>
                        {
                            renderEqFeature.Reset();
                            quantumCaptureFeature.Reset();
                            m_Profile.RestoreFactorySetting();
                        }
                    };

                    // One capture session is shared by the read-only mic state feature,
                    // CaptureDeviceFeature, SystemGain and AEMicDSPFeature, so state reported by
                    // the device and gain/DSP changes all act on the same session.
                    var captureAudioDevice = new CaptureSessionFeature();
                    // Built ahead of the list and given the capture session, so the mic state it
                    // reads from HID can reach that shared session.
                    var captureStateChanged = new QEService.Feature.MicrophoneFeature.State.ReadOnly.HIDV1(
                        m_IPC,
                        m_HID,
                        captureAudioDevice,
                        rcDevice,
                        true);

                    // Passed to the wireless connection and also placed in the feature list as a
                    // feature of its own.
                    SystemPowerWakupMonitor powerWakupMonitor = new SystemPowerWakupMonitor(m_BaseInfo.Service, m_HID);

                    // Uses the same reconnect sequence as ProductQStreamWireless. On a connection
                    // byte that BYTE.Convert turns into true, it tries the FOTA completion notice,
                    // blocks 100 ms, refreshes HID commands and then signals profile sync. Any
                    // other value does nothing.
                    m_WirelessConnection = new WirelessConnection.HIDV1(
                        m_IPC,
                        m_HID,
                        m_MessageOwner,
                        powerWakupMonitor,
                        (in byte connection) =>
                        {
                            // The product manager is dereferenced at the end of the true branch,
                            // so its presence is asserted first.
                            QEDebug.QE.Verify(m_BaseInfo.ProductManager != null);

                            if (BYTE.Convert(connection))
                            {
                                // The result is ignored. Through the override below, this call
                                // does nothing unless HID is open and the wireless link reports
                                // connected.
                                TryNotifyFOTAFinished();
                                // 600 拆插，pid/vid為1120 會誤判然後卡住，再連線前阻塞等待
                                Task.Delay(100).GetAwaiter().GetResult();
                                // The HID refresh runs before the profile-sync signal, so sync is
                                // only announced after the commands are refreshed.
                                RefreshHIDCommand();
                                m_BaseInfo.ProductManager.ProductProfileSyncReady();
                            }
                        });

                    // Besides the standalone features, two nested groups are built. The render
                    // group runs over renderHX: spectrum, spatial, footstep, limiter,
                    // cross-control, stream dump, playback session gated by IsStartedUpgrade, and
                    // device path. The capture group runs over captureHX: quantum EQ, capture
                    // device, system gain at 100, mic DSP, stream dump, and device path. Ambient
                    // sound control receives ANCStateValidate as its validator, so the subclass
                    // override is the one that runs.
                    IFeature[] features = [
                        new RCWirelessDeviceCreateFeature(
                            m_RCManager,
                            rcDevice,
                            GetProductInfo(),
                            m_WirelessConnection),
                        new CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, CardLayoutOrder.QTWS_SERIES_DEFAULT_CARD_LAYOUT_ORDER, CardLayoutOrderType.V1, true),
                        renderEqFeature,
                        captureStateChanged,
                        new SideTone.HIDV1(
                                    m_IPC,
                                    m_HID,
                                    m_Profile,
                                    m_MessageOwner,
                                    rcDevice),
                        new AutoPowerOff.HIDV1(
                            m_IPC,
                            m_HID,
                            m_Profile,
                            m_MessageOwner),
						new QEService.Feature.PowerFeature.Battery.HIDV1Status(m_IPC, m_HID, rcDevice, ((in BATTERY_STATUS_DATA data) => renderEqFeature.OnBatteryStatusChanged(data))),
                        new QEService.Feature.MiscFeature.FunctionAvailable(m_IPC),
                        new FirmwareVersion.HIDV1(m_IPC, m_HID, rcDevice),
                        new Bluetooth.HIDV1(m_IPC, m_HID),
                            new FindMyDevice.HIDV1(m_IPC, m_HID),
                        factoryResetFeature,
                            powerWakupMonitor,
						m_WirelessConnection,
						new AmbientSoundControlFeature.HIDV1(
							m_Profile,
							m_MessageOwner,
							rcDevice,
							m_IPC,
							m_HID,
							supportedASCFlags,
							pDeviceValidator: (in ANC_STATE state) => ANCStateValidate(in state)),
						new RenderAudioEffectFeature(
							                renderHX,
                            m_BaseInfo.ProductManager.GetIPCService(),
                            0u,
							[
                            new RenderAudioSpectrumFeature(
                                m_IPC,
                                renderHX),
							spatialSoundFeature,
							
							new RenderAEFootStepFeature(
								m_Profile,
								m_MessageOwner,
								m_IPC,
								renderHX,
								m_FootstepManager,
								footstepConfig,
								m_BaseInfo.ProductType),
							new RenderAELimiterFeature(
								renderHX,
								aeLimiterFile),
							new Controler(
								m_BaseInfo.Service.CrossControlManager,
								renderHX),
							new RenderStreamDumpFeature(
								m_IPC,
								renderHX),
							
							new RenderPlaybackSessionFeature(
                                IsStartedUpgrade),
	                        new GameRenderDevicePathFeature(m_IPC, rcDevice)
							]),
							
						new CaptureAudioEffectFeature(
							captureHX,
                            m_BaseInfo.ProductManager.GetIPCService(),
                            0u,
							[
							quantumCaptureFeature,
                            new CaptureDeviceFeature(
								captureAudioDevice,
								false),
							new SystemGain(
								m_Profile,
								m_MessageOwner,
								rcDevice,
								captureAudioDevice,
								100.0f
								),

							new AEMicDSPFeature(
								m_Profile,
								m_MessageOwner,
								m_IPC,
								captureHX,
								captureAudioDevice,
								7,
								default(QEService.Feature.MIC_DSP),
								false),
							new CaptureStreamDumpFeature(
								m_IPC,
								captureHX),
							new CaptureDevicePathFeature(m_IPC)
							])
                    ];

                    // The feature list takes effect only through this call, after every shared
                    // object above has been created.
                    ApplyFeatureList(features);
                }

                /// <summary>
                /// The checks short-circuit: it returns false without calling the base unless HID
                /// is open and the wireless connection reports connected. Only then is the base
                /// result returned. For example, with HID open but the link down, the base is never
                /// called.
                /// </summary>
                protected override Boolean TryNotifyFOTAFinished()
                {
                    return m_HID.IsOpened() && m_WirelessConnection.IsConnected() && base.TryNotifyFOTAFinished();
                }

                /// <summary>
                /// Default validation for ANC state handed to the ambient sound feature. It is
                /// virtual so that a product without ANC support can substitute its own rule.
                /// </summary>
                protected virtual ANC_STATE ANCStateValidate(in ANC_STATE state)
                {
                    return ANC_STATE.Validate(in state);
                }

                private static readonly EQUALIZER_SCALER EQUALIZER_SCALER_INFO = new()
                {
                    MinDataScale = -6,
                    MaxDataScale = 6,
                    MinDeviceScale = 0,
                    MaxDeviceScale = 48
                };
            }
            #endregion
        }

        /// <summary>
        /// Factory for the TWS product; it supplies its own name and IDs and otherwise inherits all
        /// behaviour from ProductQTWS.
        /// </summary>
        public class TWS : ProductQTWS
        {
            private const string PRODUCT_NAME = "QTWS";
            private const string PACKAGE_PRODUCT_NAME = "QUANTUM TWS";
            private const UInt16 VENDOR_ID = 0x0ECB; // USB VID: 3787
            private const UInt16 PRODUCT_ID = 0x208A;  // USB PID: 8330

            public TWS(ProductManager manager) : base(manager)
            {
            }

            /// <summary>
            /// Registers an earbud chip group with two chip configs under one hardware ID: a
            /// USB_WIRED firmware named "qtws_rx" and a USB_WIRELESS_TX firmware named "qtws_tx".
            /// </summary>
            public override void OnRegister()
            {
                FOTA_CHIP_GROUP_CONFIG config = new()
                {
                    HardwareIDList = [new(VENDOR_ID, PRODUCT_ID)],
                    ChipGroupType = ChipGroupType.CHIP_EARBUDS,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = PACKAGE_PRODUCT_NAME,
                    ChipConfigs = [
                        new(
                            QEQFP.FirmwareTypeValue.USB_WIRED,
                            80,
                            "qtws_rx",
                            "bin"),
                        new(
                            QEQFP.FirmwareTypeValue.USB_WIRELESS_TX,
                            20,
                            "qtws_tx",
                            "bin")
                    ],
                };

                // The name used here must match the one in OnUnregister so that the binding can be
                // removed later.
                m_Manager.BindProduct(PRODUCT_NAME, ref config);
            }

            public override void OnUnregister()
            {
                m_Manager.UnbindProduct(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID);
            }
            protected override Boolean OnStart()
            {
                // Start succeeds only if Create succeeds for this VID/PID.
                return Create(VENDOR_ID, PRODUCT_ID);
            }

            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                // Marks the product as DONGLE-connected with this factory's name and IDs before
                // the nested Product reads the base info.
                info.SetData(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID, DeviceConnectType.DONGLE, 3);

                return new Product(info);
            }

            #region Product
            /// <summary>
            /// Enables all three ambient sound modes, including ANC, so the default ANC validator
            /// applies.
            /// </summary>
            protected class Product : ProductQTWS.Product
            {
                public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(
                    baseInfo,
                    QECommon.UtilPath.GetHX3DPath("EqConfig-TWS.xml"),
                    "QELimiter-QTWS.xml",
                    ProductAEFootStepConfig.QTWS,
                    RCCategoryID.QUANTUM_TWS,
                    AmbientSoundControlFlags.ANC |
                        AmbientSoundControlFlags.AMBIENT_AWARE |
                        AmbientSoundControlFlags.TALK_THROUGH)
                {
                }
            }
            #endregion
        }

        /// <summary>
        /// Matches TWS in its chip group, firmware files, EQ and limiter files, RC category and
        /// ambient flags. It differs in its name, package name, PID and footstep config.
        /// </summary>
        public class TWSCN : ProductQTWS
        {
            private const string PRODUCT_NAME = "QTWSCN";
            private const string PACKAGE_PRODUCT_NAME = "QUANTUM TWSCN";
            private const UInt16 VENDOR_ID = 0x0ECB; // USB VID: 3787
            private const UInt16 PRODUCT_ID = 0x209B;  // USB PID: 8347

            public TWSCN(ProductManager manager) : base(manager)
            {
            }

            /// <summary>
            /// Registers the same two firmware entries as TWS ("qtws_rx" wired, "qtws_tx" wireless
            /// TX), but under this factory's name and PID.
            /// </summary>
            public override void OnRegister()
            {
                FOTA_CHIP_GROUP_CONFIG config = new()
                {
                    HardwareIDList = [new(VENDOR_ID, PRODUCT_ID)],
                    ChipGroupType = ChipGroupType.CHIP_EARBUDS,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = PACKAGE_PRODUCT_NAME,
                    ChipConfigs = [
                        new(
                            QEQFP.FirmwareTypeValue.USB_WIRED,
                            80,
                            "qtws_rx",
                            "bin"),
                        new(
                            QEQFP.FirmwareTypeValue.USB_WIRELESS_TX,
                            20,
                            "qtws_tx",
                            "bin"),
                    ],
                };

                m_Manager.BindProduct(PRODUCT_NAME, ref config);
            }

            public override void OnUnregister()
            {
                m_Manager.UnbindProduct(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID);
            }

            protected override Boolean OnStart()
            {
                return Create(VENDOR_ID, PRODUCT_ID);
            }

            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                // Marks the product as DONGLE-connected with this factory's name and IDs before
                // the nested Product is built.
                info.SetData(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID, DeviceConnectType.DONGLE, 3);

                return new Product(info);
            }

            #region Product
            protected class Product : ProductQTWS.Product
            {
                /// <summary>
                /// Uses the TWS EQ and limiter files and RC category, but its own footstep config.
                /// </summary>
                public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(
                    baseInfo,
                    QECommon.UtilPath.GetHX3DPath("EqConfig-TWS.xml"),
                    "QELimiter-QTWS.xml",
                    ProductAEFootStepConfig.QTWSCN,
                    RCCategoryID.QUANTUM_TWS,
                    AmbientSoundControlFlags.ANC |
                        AmbientSoundControlFlags.AMBIENT_AWARE |
                        AmbientSoundControlFlags.TALK_THROUGH)
                {
                }
            }
            #endregion
        }

        /// <summary>
        /// Differs from TWS in its EQ config file, limiter file, footstep config and RC category,
        /// and its ambient flags leave out ANC. It still registers the "qtws_rx" and "qtws_tx"
        /// firmware files.
        /// </summary>
        public class TWSAir : QTWSSeries.ProductQTWS
        {
            private const string PRODUCT_NAME = "QTWSAir";
            private const string PACKAGE_PRODUCT_NAME = "QUANTUM TWSAIR";
            private const UInt16 VENDOR_ID = 0x0ECB; // USB VID: 3787
            private const UInt16 PRODUCT_ID = 0x20BE;  // USB PID: 8382

            public TWSAir(ProductManager manager) : base(manager)
            {
            }

            public override void OnRegister()
            {
                FOTA_CHIP_GROUP_CONFIG config = new()
                {
                    HardwareIDList = [new(VENDOR_ID, PRODUCT_ID)],
                    ChipGroupType = ChipGroupType.CHIP_EARBUDS,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = PACKAGE_PRODUCT_NAME,
                    ChipConfigs = [
                        new(
                            QEQFP.FirmwareTypeValue.USB_WIRED,
                            80,
                            "qtws_rx",
                            "bin"),
                        new(
                            QEQFP.FirmwareTypeValue.USB_WIRELESS_TX,
                            20,
                            "qtws_tx",
                            "bin"),
                    ],
                };

                m_Manager.BindProduct(PRODUCT_NAME, ref config);
            }

            public override void OnUnregister()
            {
                m_Manager.UnbindProduct(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID);
            }

            protected override Boolean OnStart()
            {
                return Create(VENDOR_ID, PRODUCT_ID);
            }

            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                info.SetData(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID, DeviceConnectType.DONGLE, 3);

                return new Product(info);
            }

            #region Product
            protected class Product : ProductQTWS.Product
            {
                /// <summary>
                /// ANC is left out of the supported flags, which matches the no-ANC validator
                /// below.
                /// </summary>
                public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(
                    baseInfo,
                    QECommon.UtilPath.GetHX3DPath("EqConfig-TWSAir.xml"),
                    "QELimiter-QTWSAir.xml",
                    ProductAEFootStepConfig.QTWSAIR,
                    RCCategoryID.QUANTUM_TWS_AIR,
                    AmbientSoundControlFlags.AMBIENT_AWARE |
                        AmbientSoundControlFlags.TALK_THROUGH)
                {
                }

                /// <summary>
                /// Swaps the ANC validator passed to the ambient sound feature for the variant
                /// named ValidateNoANC, in line with the flags above.
                /// </summary>
                protected override ANC_STATE ANCStateValidate(in ANC_STATE state)
                {
                    return ANC_STATE.ValidateNoANC(in state);
                }
            }
            #endregion
        }
    }
}
