/*
 * Builds the feature sets for two headset models, Q520 and Q520X, each in a wireless and a UAC
 * variant. ProductQ520Base creates the RC device, the Airoha render EQ, the HIDV3 control
 * features, gesture control and the render/capture audio-effect chains, using per-model file names
 * and the RC category, and applies that list. The wireless variant then adds wireless RC creation,
 * a power-wakeup monitor and a wireless-connection feature, and refreshes HID state when a
 * connection comes up. The UAC variant adds plain RC creation and refreshes once the HID device
 * opens. In both, the refresh is followed by telling the manager that profile sync can start.
 */
using QECommon;
using QESE;
using QEService.Feature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.SpatialSoundFeature;
using QEService.Platform.Windows;
using AEMicDSPFeature = QEService.Feature.AudioFeature.AEMicDSPFeature;

namespace QEService
{
    // MRD SEAI-520
    class Q520Series
    {
        #region Audio
        /// <summary>
        /// Gate levels (-54/-48/-42) sit between the Q50C and Q400 tables. This one table serves
        /// every product class below through the base class's AEMicDSPFeature.
        /// </summary>
        private static readonly MIC_DSP MIC_DSP_INFO = new MIC_DSP()
        {
            /// <summary>
            /// 降噪門檻 
            /// </summary>
            NoiseGateLow = -54.0f,
            NoiseGateMid = -48.0f,
            NoiseGateHigh = -42.0f,

            /// <summary>
            /// 降噪強度
            /// </summary>
            ReductionLow = 40.0f,
            ReductionMid = 60.0f,
            ReductionHigh = 80.0f,
            NoiseGateBaseDB = 0
        };
        #endregion

        #region HID
        /// <summary>
        /// The two dials handled by the gesture feature. DEFAULT_GESTURE_VALUE holds one entry per
        /// dial, in the same order, each set to no action.
        /// </summary>
        protected static readonly GestureControlType[] GESTURE_CONTROL_TYPE_LIST = new[]
        {
        GestureControlType.DIAL_1,
        GestureControlType.DIAL_2
    };

        private static readonly GESTURE_CONTROL_ITEM[] DEFAULT_GESTURE_VALUE = new GESTURE_CONTROL_ITEM[]
        {
            new GESTURE_CONTROL_ITEM() {
                eControl = GestureControlType.DIAL_1,
                eAction = GestureActionType.NONE
            },
            new GESTURE_CONTROL_ITEM() {
                eControl = GestureControlType.DIAL_2,
                eAction = GestureActionType.NONE
            },
        };
        #endregion
        /// <summary>
        /// Its constructor applies the shared feature list. Derived constructors run after it and
        /// apply their own list in a second ApplyFeatureList call.
        /// </summary>
        public abstract class ProductQ520Base : HIDV3USBProduct
        {
            /// <summary>
            /// Held as a field so that the feature list and the factory-reset callback use the same
            /// instance.
            /// </summary>
            protected readonly QEService.Feature.AirohaExRenderEqFeature.Service m_AirohaExRenderEqFeature;
            /// <summary>
            /// Protected so that derived constructors can hand this same RC device to their
            /// RC-create feature.
            /// </summary>
            protected RCDevice m_RCDevice;

            /// <summary>
            /// One capture session, shared by the capture device, system gain and mic DSP features.
            /// </summary>
            private readonly QECommon.Feature.CaptureSessionFeature m_CaptureAudioDevice = new QECommon.Feature.CaptureSessionFeature();

            public ProductQ520Base(USB_PRODUCT_BASE_INFO baseInfo, string hx3DEQFile, string aeLimiterFile, string footstepConfig, ushort identifier,RCCategoryID rcCategoryID) : base(baseInfo)
            {
                // Split packet delay is switched off on the HID object before any feature that
                // takes m_HID is constructed.
                m_HID.EnableSplitPacketDelay(false);

                m_RCDevice = new RCDevice(m_BaseInfo.Device, m_MessageOwner, rcCategoryID, m_RCManager);
                var renderSEUnit = new SEService();
                var captureSEUnit = new SEService();


                // ValidatorEQData below is handed in as this feature's validator delegate.
                m_AirohaExRenderEqFeature = new QEService.Feature.AirohaExRenderEqFeature.Service(m_IPC, m_HID, m_Profile, m_MessageOwner, m_RCDevice, EqDefaultPresets.Q520_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS,
                    EqDefaultPresets.Q520_SERIES_DEFAULT_RENDER_EQ_PRESETS, EqDefaultPresets.Q520_SERIES_DEFAULT_RENDER_EQ_PRESET,
                    null, ValidatorEQData, false);

                var quantumCaptureFeature = new QEService.Feature.QuantumCaptureEqFeature.Service(m_IPC, m_Profile, m_MessageOwner, m_RCDevice, captureSEUnit, EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS, EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET);

                var sideToneFeature = new QEService.Feature.MicrophoneFeature.SideTone.HIDV3(m_IPC, m_HID, m_Profile, m_MessageOwner, m_RCDevice);

                // The availability feature is given the side-tone feature's OnAvailabilityChanged,
                // so the side-tone feature has to be built first.
                var availabilityFeature = new QEService.Feature.MicrophoneFeature.Availability.HIDV3(m_IPC, m_HID, m_RCDevice, new[]
                {
                    new QECommon.SetResp<HIDV3_STATE>(sideToneFeature.OnAvailabilityChanged)
                });

                // The callback resets the Airoha render EQ and the capture EQ, then restores the
                // profile. Unlike Q400, there is no lighting feature to reset.
                var factoryResetFeature = new QEService.Feature.MiscFeature.FactoryReset.HIDV3(m_IPC, m_HID)
                {
                    OnPreFactoryReset = () =>
                    {
                        m_AirohaExRenderEqFeature.Reset();
                        quantumCaptureFeature.Reset();
                        m_Profile.RestoreFactorySetting();
                    }
                };

                // Applied in this order. Creation of the RC device is not in this list; each
                // derived class adds its own creation feature.
                QECommon.Feature.IFeature[] features = new QECommon.Feature.IFeature[]
                {
                    new QEService.Feature.CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, QECommon.CardLayoutOrder.Q520_SERIES_DEFAULT_CARD_LAYOUT_ORDER, CardLayoutOrderType.V1,true),
                    sideToneFeature,
                    availabilityFeature,
                    new QEService.Feature.MicrophoneFeature.State.ReadWrite.HIDV3(m_IPC, m_HID, m_Profile, m_MessageOwner, m_RCDevice),
                    new QEService.Feature.MicrophoneFeature.GameChatBalance.ReadOnly.HIDV3(m_IPC, m_HID),
                    new QEService.Feature.PowerFeature.AutoPowerOff.HIDV3(m_IPC, m_HID, m_Profile, m_MessageOwner),
                    new QEService.Feature.PowerFeature.Battery.HIDV3Left(m_IPC, m_HID, m_RCDevice),
                    new FunctionAvailable(m_IPC),
                    new QEService.Feature.MiscFeature.DeviceColor.HIDV3(m_IPC, m_HID, m_RCDevice),
                    new QEService.Feature.MiscFeature.DeviceName.HIDV3(m_IPC, m_HID),
                    new QEService.Feature.MiscFeature.MTU.HIDV3(m_IPC, m_HID, m_HID.UpdateMTUSize),
                    new QEService.Feature.MiscFeature.ProductID.HIDV3(m_IPC, m_HID),
                    new QEService.Feature.MiscFeature.FirmwareVersion.HIDV3(m_IPC, m_HID, m_RCDevice),
                    new QEService.Feature.MiscFeature.FullFirmwareVersion.HIDV3(m_IPC, m_HID),
                    new QEService.Feature.MiscFeature.Bluetooth.HIDV3(m_IPC, m_HID),
                    new QEService.Feature.MiscFeature.Heartbeat.HIDV3(m_IPC, m_HID),
                    new QEService.Feature.HIDV3SerialNumberFeature.Service(m_IPC, m_HID, m_RCDevice, null, HIDV3Device.DIRECT),

                    factoryResetFeature,

                    m_AirohaExRenderEqFeature,

                    new HIDV3GestureControlFeature(m_IPC, m_HID, m_Profile, m_MessageOwner, GESTURE_CONTROL_TYPE_LIST, DEFAULT_GESTURE_VALUE),

                    new RenderAudioEffectFeature(renderSEUnit, m_BaseInfo.ProductManager.GetIPCService(), 0u, new IAudioFeature[]
                    {
                        new RenderAudioSpectrumFeature(m_IPC, renderSEUnit),
                        new TalvitraX(m_Profile, m_MessageOwner, m_RCDevice, m_IPC, new Hx3DSpatialEffect(), renderSEUnit, hx3DEQFile, null, false, false),
                        new RenderAEFootStepFeature(m_Profile, m_MessageOwner,m_IPC,renderSEUnit, m_FootstepManager, footstepConfig, m_BaseInfo.ProductType),
                        new RenderAELimiterFeature(renderSEUnit, aeLimiterFile),new QEService.Feature.Nanoleaf.NanoleafCrossControlFeature.Controler(m_BaseInfo.Service.CrossControlManager, renderSEUnit), new RenderStreamDumpFeature(m_IPC, renderSEUnit),
                        new RenderPlaybackSessionFeature(IsStartedUpgrade),
                        new GameRenderDevicePathFeature(m_IPC,m_RCDevice),
                    }),

                    new CaptureAudioEffectFeature(captureSEUnit, m_BaseInfo.ProductManager.GetIPCService(), 2u, new IAudioFeature[]
                    {
                        quantumCaptureFeature,
                        new CaptureDeviceFeature(m_CaptureAudioDevice),
                        new QEService.Feature.MicrophoneFeature.Gain.SystemGain(m_Profile, m_MessageOwner, m_RCDevice, m_CaptureAudioDevice, 100.0f),
                        new AEMicDSPFeature(m_Profile, m_MessageOwner, m_IPC, captureSEUnit, m_CaptureAudioDevice,7,MIC_DSP_INFO,false),
                        new CaptureStreamDumpFeature(m_IPC, captureSEUnit),
                        new CaptureDevicePathFeature(m_IPC),
                    }),

                    new GameDefaultDeviceFeature(2u),
                };

                ApplyFeatureList(features);
            }

            /// <summary>
            /// Rebuilds the EQ data instead of passing it through. Calibration, both total gains
            /// and the timestamp are copied, SampleRate is always set to 48000, and fields not
            /// named here are not copied. For example, an input with SampleRate 44100 comes back
            /// with 48000 and the same gains.
            /// </summary>
            private QECommon.AIROHA_EQ_EX_DATA ValidatorEQData(in QECommon.AIROHA_EQ_EX_DATA value)
            {
                return new QECommon.AIROHA_EQ_EX_DATA()
                {
                    Calibration = value.Calibration,
                    SampleRate = 48000,
                    LeftTotalGain = value.LeftTotalGain,
                    RightTotalGain = value.RightTotalGain,
                    LastTimestamp = value.LastTimestamp
                };
            }

            /// <summary>
            /// Protected wrapper that lets derived classes call RefreshHIDCommand after a
            /// connection comes up or the device opens.
            /// </summary>
            protected void Refresh()
            {
                RefreshHIDCommand();
            }


        }

        /// <summary>
        /// Adds wireless handling on top of the base list; the identifier passed to the base is
        /// HIDV3Device.DIRECT.
        /// </summary>
        public class Q520Product : ProductQ520Base
        {           
            public Q520Product(USB_PRODUCT_BASE_INFO baseInfo, string hx3DEQFile, string aeLimiterFile, string footstepConfig,RCCategoryID rcCategoryID) 
                : base(baseInfo, hx3DEQFile, aeLimiterFile, footstepConfig, HIDV3Device.DIRECT,rcCategoryID) 
            {
                // The wakeup monitor is passed by reference to the wireless-connection feature,
                // and that feature is in turn passed to RCWirelessDeviceCreateFeature, so both are
                // built before the list.
                var systemPowerWakeupMonitor = new QEService.Feature.PowerFeature.SystemPowerWakupMonitor(m_BaseInfo.Service, m_HID);
                var wirelessConnectionFeature = new QEService.Feature.MiscFeature.WirelessConnection.HIDV3(m_IPC, m_HID, m_MessageOwner, systemPowerWakeupMonitor, OnWirelessConnectionChanged);
                
                QECommon.Feature.IFeature[] features = new QECommon.Feature.IFeature[]
                {
                    new RCWirelessDeviceCreateFeature(m_RCManager, m_RCDevice, GetProductInfo(), wirelessConnectionFeature),
                    systemPowerWakeupMonitor,
                    wirelessConnectionFeature,
                    
                };
                ApplyFeatureList(features);
            }

            /// <summary>
            /// Only a connected status does anything: HID state is refreshed first, then profile
            /// sync is signalled. A status that is not connected is ignored.
            /// </summary>
            private void OnWirelessConnectionChanged(in HIDV3_CONNECTION_STATUS connection)
            {
                if (connection.IsConnected())
                {
                    Refresh();
                    m_BaseInfo.ProductManager.ProductProfileSyncReady();
                }
            }
        }

        /// <summary>
        /// Wired variant: it has no wireless features and creates the RC device through the plain
        /// RCDeviceCreateFeature.
        /// </summary>
        public class Q520UACProduct : ProductQ520Base
        {
            public Q520UACProduct(USB_PRODUCT_BASE_INFO baseInfo, string hx3DEQFile, string aeLimiterFile,string footstepConfig,RCCategoryID rcCategoryID) 
                : base(baseInfo, hx3DEQFile, aeLimiterFile, footstepConfig, HIDV3Device.DIRECT,rcCategoryID)
            {
                QECommon.Feature.IFeature[] features = new QECommon.Feature.IFeature[]
                {
                    new RCDeviceCreateFeature(m_RCManager, m_RCDevice, GetProductInfo())
                };
                ApplyFeatureList(features);
            }

            /// <summary>
            /// If the base open handling fails, false is returned at once with no refresh and no
            /// sync. Otherwise the refresh runs before the sync signal.
            /// </summary>
            protected override bool OnHIDDeviceOpened()
            {
                if (!base.OnHIDDeviceOpened()) return false;
                Refresh();
                m_BaseInfo.ProductManager.ProductProfileSyncReady();
                return true;
            }
        }

        /// <summary>
        /// Q520 and Q520UAC share the same config files and category, differing only in the
        /// connection variant they extend.
        /// </summary>
        public class Q520 : Q520Product
        {
            public Q520(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, "EqConfig-Q520.xml", "QELimiter-Q520.xml", ProductAEFootStepConfig.Q520,RCCategoryID.QUANTUM_520) { }
        }

        public class Q520UAC : Q520UACProduct
        {
            public Q520UAC(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, "EqConfig-Q520.xml", "QELimiter-Q520.xml", ProductAEFootStepConfig.Q520,RCCategoryID.QUANTUM_520) { }
        }

        /// <summary>
        /// Uses the Q520X EQ config, limiter file and footstep config with the QUANTUM_520X
        /// category, as does Q520XUAC below.
        /// </summary>
        public class Q520X : Q520Product
        {
            public Q520X(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, "EqConfig-Q520X.xml", "QELimiter-Q520X.xml", ProductAEFootStepConfig.Q520X, RCCategoryID.QUANTUM_520X) { }
        }

        public class Q520XUAC : Q520UACProduct
        {
            public Q520XUAC(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, "EqConfig-Q520X.xml", "QELimiter-Q520X.xml", ProductAEFootStepConfig.Q520X,RCCategoryID.QUANTUM_520X) { }
        }
    }
}
