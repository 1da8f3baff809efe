/*
 * Defines a headset family whose shared abstract base builds one fixed feature set: HID V3 device
 * controls, render and capture EQ services, and two audio-effect chains, each on its own SE
 * session. The base constructor registers this set through ApplyFeatureList. Each of the two
 * intermediate classes then registers a few more features, and each decides when to refresh HID
 * command state and tell the product manager that profile sync is ready. The wireless variant does
 * this when its connection callback reports a connection, and the UAC variant does it when the HID
 * device opens. The four leaf classes only choose config file names, the footstep config and the
 * RC category. Factory reset runs a hook that resets both EQ services and then restores the
 * profile's factory settings.
 */
using QEService.Feature;
using static QEService.Feature.AirohaExRenderEqFeature;
using QEService.Feature.Nanoleaf;
using static QEService.Feature.AmbientSoundControlFeature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.CardLayoutFeature;
using static QEService.Feature.MicrophoneFeature;
using static QEService.Feature.MicrophoneFeature.Availability;
using static QEService.Feature.MicrophoneFeature.SideTone;
using static QEService.Feature.MicrophoneFeature.State.ReadWrite;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.MiscFeature.DeviceColor;
using static QEService.Feature.MiscFeature.DeviceName;
using static QEService.Feature.MiscFeature.FactoryReset;
using static QEService.Feature.MiscFeature.FirmwareVersion;
using static QEService.Feature.MiscFeature.MTU;
using static QEService.Feature.MiscFeature.WirelessConnection;
using static QEService.Feature.PowerFeature;
using static QEService.Feature.PowerFeature.AutoPowerOff;
using static QEService.Feature.PowerFeature.Battery;
using static QEService.Feature.MicrophoneFeature.GameChatBalance.ReadOnly;
using static QEService.Feature.HIDV3SerialNumberFeature;
using QECommon;
using QECommon.Feature;
using QESE;
using AEMicDSPFeature = QEService.Feature.AudioFeature.AEMicDSPFeature;

namespace QEService
{
    internal class Q650Series
    {
        public abstract class ProductQ650Base : HIDV3USBProduct
        {
            /// <summary>
            /// These are the two dials handed to the gesture control feature, together with
            /// DEFAULT_GESTURE_VALUE.
            /// </summary>
            protected static readonly GestureControlType[] GESTURE_CONTROL_TYPE_LIST =
            [
                GestureControlType.DIAL_1,
                GestureControlType.DIAL_2,
            ];

            /// <summary>
            /// Default mapping that gives each dial in GESTURE_CONTROL_TYPE_LIST the NONE action,
            /// one entry per dial.
            /// </summary>
            private static readonly GESTURE_CONTROL_ITEM[] DEFAULT_GESTURE_VALUE =
            [
                new()
                {
                    eControl = GestureControlType.DIAL_1,
                    eAction = GestureActionType.NONE,
                },
                new()
                {
                    eControl = GestureControlType.DIAL_2,
                    eAction = GestureActionType.NONE,
                }
            ];

            /// <summary>
            /// This is one capture-device object shared by CaptureDeviceFeature, SystemGain and
            /// AEMicDSPFeature in the capture chain, so all three work on the same instance.
            /// </summary>
            private readonly CaptureSessionFeature m_CaptureAudioDevice = new();

            /// <summary>
            /// Kept as a field, not a local, because the factory-reset hook calls Reset on it after
            /// the constructor's locals would be out of reach, and it is also a member of the
            /// feature list.
            /// </summary>
            protected readonly QEService.Feature.AirohaExRenderEqFeature.Service m_AirohaExRenderEqFeature;

            /// <summary>
            /// This is the shared RC device handed to most features here. Derived constructors also
            /// pass it to their RC device-create feature.
            /// </summary>
            protected readonly QEService.Feature.RCDevice m_RCDevice;

            /// <summary>
            /// Builds every shared feature in dependency order: the RC device first, then the EQ
            /// and microphone services that take it, then the list that references them. The list
            /// is applied last. Derived constructors run after this one, so their extra features
            /// are applied after these.
            /// </summary>
            public ProductQ650Base(USB_PRODUCT_BASE_INFO baseInfo, string hx3DEQFile, string aeLimiterFile, string footstepConfig, ushort identifier, RCCategoryID rcCategoryID) : base(baseInfo)
            {
                m_HID.EnableSplitPacketDelay(false);
                // Render and capture get separate sessions. The render session is shared by every
                // child of the render effect chain, and the capture session by the capture EQ and
                // mic DSP children.
                var renderSession = new SEService();
                var captureSession = new SEService();

                // Must exist before the EQ, microphone and battery features below, since each
                // takes it as a constructor argument.
                m_RCDevice = new QEService.Feature.RCDevice(m_BaseInfo.Device, m_MessageOwner, rcCategoryID, m_RCManager);

                // ValidatorEQData is passed as the data validator, so every EQ data value this
                // service hands to it comes back with its sample rate forced to 48000.
                m_AirohaExRenderEqFeature = new QEService.Feature.AirohaExRenderEqFeature.Service(
                    m_IPC, m_HID, m_Profile, m_MessageOwner, m_RCDevice,
                        QECommon.EqDefaultPresets.Q650_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS, QECommon.EqDefaultPresets.Q650_SERIES_DEFAULT_RENDER_EQ_PRESETS,
                        QECommon.EqDefaultPresets.Q650_SERIES_DEFAULT_RENDER_EQ_PRESET, null, ValidatorEQData);

                // Held in a local because it is used twice: the factory-reset hook resets it, and
                // it is also a child of the capture effect chain below.
                var quantumCaptureFeature = new QEService.Feature.QuantumCaptureEqFeature.Service(
                    m_IPC,  m_Profile, m_MessageOwner, m_RCDevice, captureSession,
                    QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS,
                    QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET, null);

                var microphoneState = new QEService.Feature.MicrophoneFeature.State.ReadWrite.HIDV3(m_IPC, m_HID, m_Profile, m_MessageOwner, m_RCDevice);

                // Held in a local so the availability feature below can be given its
                // OnAvailabilityChanged handler in the callback array, as well as being registered
                // itself.
                var sidetoneState = new QEService.Feature.MicrophoneFeature.SideTone.HIDV3(m_IPC, m_HID, m_Profile, m_MessageOwner, m_RCDevice);

                // Before the device reset runs, the hook resets the render EQ and the capture EQ,
                // then restores the profile's factory settings, in that order.
                var factoryReset = new QEService.Feature.MiscFeature.FactoryReset.HIDV3(m_IPC, m_HID)
                {
                    OnPreFactoryReset = () =>
                    {
                        m_AirohaExRenderEqFeature.Reset();
                        quantumCaptureFeature.Reset();
                        m_Profile.RestoreFactorySetting();
                    }
                };

                // The array is only a vehicle for ApplyFeatureList. Features nested inside
                // RenderAudioEffectFeature and CaptureAudioEffectFeature are passed to those
                // chains, not listed at top level. The chains are given 0 and 2 as their numeric
                // arguments.
                IFeature[] _  =
                [
                    new QEService.Feature.CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, in QECommon.CardLayoutOrder.Q650_SERIES_DEFAULT_CARD_LAYOUT_ORDER, QECommon.CardLayoutOrderType.V1, true),

                    sidetoneState,

                    new QEService.Feature.MicrophoneFeature.Availability.HIDV3(m_IPC, m_HID, m_RCDevice, [sidetoneState.OnAvailabilityChanged]),

                    microphoneState,
                    new QEService.Feature.MicrophoneFeature.GameChatBalance.ReadOnly.HIDV3(m_IPC, m_HID),
                    new QEService.Feature.PowerFeature.AutoPowerOff.HIDV3(m_IPC, m_HID, m_Profile, m_MessageOwner),
                    new QEService.Feature.PowerFeature.Battery.HIDV3Left(m_IPC, m_HID, m_RCDevice),

                    new QEService.Feature.MiscFeature.FunctionAvailable(m_IPC),
                    new QEService.Feature.MiscFeature.DeviceColor.HIDV3(m_IPC, m_HID, m_RCDevice),
                    new QEService.Feature.MiscFeature.DeviceName.HIDV3(m_IPC, m_HID),
                    new QEService.Feature.MiscFeature.MTU.HIDV3(m_IPC, m_HID, m_HID.UpdateMTUSize),
                    new QEService.Feature.MiscFeature.ProductID.HIDV3(m_IPC, m_HID),
                    new QEService.Feature.MiscFeature.FirmwareVersion.HIDV3(m_IPC, m_HID, m_RCDevice),
                    new QEService.Feature.MiscFeature.FullFirmwareVersion.HIDV3(m_IPC, m_HID),
                    new QEService.Feature.MiscFeature.Bluetooth.HIDV3(m_IPC, m_HID),

                    new QEService.Feature.MiscFeature.Heartbeat.HIDV3(m_IPC, m_HID),
                    new QEService.Feature.HIDV3SerialNumberFeature.Service(m_IPC, m_HID, m_RCDevice,
                        null, HIDV3Device.DIRECT),
                    factoryReset,
                    m_AirohaExRenderEqFeature,

                    new QEService.Feature.HIDV3GestureControlFeature(m_IPC, m_HID, m_Profile, m_MessageOwner, GESTURE_CONTROL_TYPE_LIST,
                        DEFAULT_GESTURE_VALUE),

                    new RenderAudioEffectFeature(renderSession, m_BaseInfo.ProductManager.GetIPCService(), 0,
                            [
                                new RenderAudioSpectrumFeature(m_IPC, renderSession),

                                new QEService.Feature.SpatialSoundFeature.TalvitraX(m_Profile, m_MessageOwner, m_RCDevice, m_IPC,
                                    new Hx3DSpatialEffect(), renderSession, hx3DEQFile),

                                new RenderAEFootStepFeature(m_Profile, m_MessageOwner, m_IPC, renderSession, m_FootstepManager, footstepConfig, m_BaseInfo.ProductType),

                                new RenderAELimiterFeature(renderSession, aeLimiterFile),

                                new NanoleafCrossControlFeature.Controler(m_BaseInfo.Service.CrossControlManager, renderSession),

                                new RenderStreamDumpFeature(m_IPC, renderSession),

                                new RenderPlaybackSessionFeature(IsStartedUpgrade),

                                new GameRenderDevicePathFeature(m_IPC, m_RCDevice),
                            ]),

                    new CaptureAudioEffectFeature(captureSession, m_BaseInfo.ProductManager.GetIPCService(), 2,
                            [
                                quantumCaptureFeature,

                                new CaptureDeviceFeature(m_CaptureAudioDevice, false),

                                new QEService.Feature.MicrophoneFeature.Gain.SystemGain(m_Profile, m_MessageOwner, m_RCDevice, m_CaptureAudioDevice, 100),

                                new AEMicDSPFeature(m_Profile, m_MessageOwner, m_IPC, captureSession, m_CaptureAudioDevice,
                                    7, MIC_DSP_INFO,
                                    false //new design, remove effect state policy.
                                ),

                                new CaptureStreamDumpFeature(m_IPC, captureSession),
                                new CaptureDevicePathFeature(m_IPC),
                        ]),
                    new GameDefaultDeviceFeature(2),
                ];
                // Applies the shared list. The Q650Product and Q650UACProduct constructors call
                // this again with their own lists once this constructor returns.
                ApplyFeatureList(_);
            }

            /// <summary>
            /// Builds a new value instead of editing the input. It copies calibration, both total
            /// gains and the timestamp, and always sets SampleRate to 48000. For example, an input
            /// with SampleRate 44100 comes out as 48000 with the other copied fields unchanged. Any
            /// field not named here keeps its default value.
            /// </summary>
            private AIROHA_EQ_EX_DATA ValidatorEQData(in AIROHA_EQ_EX_DATA value)
            {
                return new AIROHA_EQ_EX_DATA
                {
                    Calibration = value.Calibration,
                    SampleRate = 48000,  // use fix value
                    LeftTotalGain = value.LeftTotalGain,
                    RightTotalGain = value.RightTotalGain,
                    LastTimestamp = value.LastTimestamp,
                };
            }

            /// <summary>
            /// A protected wrapper so the derived classes can trigger RefreshHIDCommand after a
            /// connection.
            /// </summary>
            protected void Refresh() => RefreshHIDCommand();


            /// <summary>
            /// Fixed mic DSP settings for the AEMicDSPFeature in the capture chain. There are three
            /// noise-gate levels, 6 apart from -54 up to -42, each paired with a reduction of 40,
            /// 60 and 80 respectively, and a base of 0.
            /// </summary>
            private static readonly QEService.Feature.MIC_DSP MIC_DSP_INFO = new()
            {
                NoiseGateLow = -54.0f,
                NoiseGateMid = -48.0f,
                NoiseGateHigh = -42.0f,
                ReductionLow = 40.0f,
                ReductionMid = 60.0f,
                ReductionHigh = 80.0f,
                NoiseGateBaseDB = 0.0f,
            };
        }

        /// <summary>
        /// Wireless variant. It registers a power-wake monitor, a wireless-connection feature and
        /// an RC wireless device-create feature on top of the shared base set.
        /// </summary>
        public class Q650Product: ProductQ650Base
        {
            public Q650Product(USB_PRODUCT_BASE_INFO baseInfo, string hx3DEQFile, string aeLimiterFile, string footstepConfig, RCCategoryID rcCategoryID): base(baseInfo, hx3DEQFile, aeLimiterFile, footstepConfig, HIDV3Device.DIRECT, rcCategoryID)
            {
                // One instance is used twice: it is handed to the wireless connection feature and
                // also registered as a feature itself.
                var systemPowerWakupFeature = new SystemPowerWakupMonitor(m_BaseInfo.Service, m_HID);

                // Reports connection changes to OnWirelessConnectionChanged. The same instance is
                // passed to the RC wireless device-create feature below.
                var wirelessConnection = new QEService.Feature.MiscFeature.WirelessConnection.HIDV3(m_IPC, m_HID,
                    m_MessageOwner, systemPowerWakupFeature, OnWirelessConnectionChanged);

                IFeature[] _ =
                [
                    new QEService.Feature.MiscFeature.RCWirelessDeviceCreateFeature(m_RCManager, m_RCDevice, GetProductInfo(), wirelessConnection),
                    systemPowerWakupFeature,
                    wirelessConnection,
                ];
                ApplyFeatureList(_);
            }

            /// <summary>
            /// Acts only on a connected status. A disconnect passes through without refreshing or
            /// notifying.
            /// </summary>
            private void OnWirelessConnectionChanged(in HIDV3_CONNECTION_STATUS connection)
            {
                // Refreshes the HID command cache first, so the sync-ready notice is sent only
                // after cached state has been reloaded.
                if (connection.IsConnected())
                {
                    // 已配對成功的新手機，第一次連線之後，需要 refresh command.
                    Refresh();
                    //通知 RC 的 Product Sync Ready
                    m_BaseInfo.ProductManager.ProductProfileSyncReady();
                }
            }
        }

        /// <summary>
        /// UAC variant. It has no wireless-connection tracking and treats a successful HID open as
        /// the moment to resync.
        /// </summary>
        public class Q650UACProduct : ProductQ650Base
        {
            public Q650UACProduct(USB_PRODUCT_BASE_INFO baseInfo, string hx3DEQFile, string aeLimiterFile, string footstepConfig, RCCategoryID rcCategoryID)
                : base(baseInfo, hx3DEQFile, aeLimiterFile, footstepConfig, HIDV3Device.DIRECT, rcCategoryID)
            {
                IFeature[] _ =
                [
                    new QEService.Feature.MiscFeature.RCDeviceCreateFeature(m_RCManager, m_RCDevice, GetProductInfo())
                ];
                ApplyFeatureList(_);
            }

            /// <summary>
            /// If the base open fails, it returns false at once and skips both the refresh and the
            /// sync-ready notice. On success it refreshes first and then notifies, the same order
            /// as the wireless callback.
            /// </summary>
            protected override bool OnHIDDeviceOpened()
            {
                if(false == base.OnHIDDeviceOpened())
                {
                    return false;
                }

                // 連線成功更新，需要刷新一次 cache.
                Refresh();
                //通知 RC 的 Product Sync Ready
                m_BaseInfo.ProductManager.ProductProfileSyncReady();
                return true;
            }
        }

        /// <summary>
        /// Q650 and Q650UAC pass identical arguments and differ only in which intermediate base
        /// class they extend.
        /// </summary>
        public class Q650: Q650Product
        {
            public Q650(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, "EqConfig-Q650.xml", "QELimiter-Q650.xml", QECommon.ProductAEFootStepConfig.Q650, RCCategoryID.QUANTUM_650) { }
        }

        public class Q650UAC : Q650UACProduct
        {
            public Q650UAC(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, "EqConfig-Q650.xml", "QELimiter-Q650.xml", QECommon.ProductAEFootStepConfig.Q650, RCCategoryID.QUANTUM_650) { }
        }

        /// <summary>
        /// Same shape as Q650, but with the Q650X EQ and limiter files, the Q650X footstep config
        /// and the QUANTUM_650X category.
        /// </summary>
        public class Q650X: Q650Product
        {
            public Q650X(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, "EqConfig-Q650X.xml", "QELimiter-Q650X.xml", QECommon.ProductAEFootStepConfig.Q650X, RCCategoryID.QUANTUM_650X) { }
        }

        public class Q650XUAC : Q650UACProduct
        {
            public Q650XUAC(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, "EqConfig-Q650X.xml", "QELimiter-Q650X.xml", QECommon.ProductAEFootStepConfig.Q650X, RCCategoryID.QUANTUM_650X) { }
        }
    }
}
