/*
 * Registers one USB microphone model with the product manager and builds a Product object that
 * connects the device's features to one another. OnStart and OnStop call Create and Destroy with
 * the model's vendor and product IDs. OnRegister binds the normal ID pair, the firmware-update ID
 * pair and the firmware package settings. NewProduct fills in the base info and builds a Product.
 * The Product constructor first creates the objects that many features share: a capture session, a
 * sound-effect service, a remote-control device and a cross-control provider. It then links the
 * features that call each other and passes the full list to ApplyFeatureList. Firmware status
 * reports from the device move the product manager's FOTA state.
 */
using System.Threading.Tasks;
using static FeatureRoute.FRBSControlFeature;
using QECommon;
using QECommon.FOTA;
using QECommon.Feature;
using QEDebug;
using QEService.Feature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.CardLayoutFeature;
using static QEService.Feature.MicrophoneFeature;
using static QEService.Feature.MicrophoneFeature.AudioVoiceBalance;
using static QEService.Feature.MicrophoneFeature.Gain;
using static QEService.Feature.MicrophoneFeature.PolarPattern;
using static QEService.Feature.MicrophoneFeature.SideTone;
using static QEService.Feature.MicrophoneFeature.State;
using static QEService.Feature.MicrophoneLighitngFeature;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.MiscFeature.FactoryReset;
using static QEService.Feature.MiscFeature.FirmwareUpdateStatus;
using static QEService.Feature.MiscFeature.FirmwareVersion;
using static QEService.Feature.QuantumCaptureEqFeature;
using static QEService.Feature.VUMeter;
using QEService;
using QEService.Platform.Windows;
using QESE;
using AEMicDSPFeature = QEService.Feature.AudioFeature.AEMicDSPFeature;
using PolarPattern = QEService.Feature.MicrophoneFeature.PolarPattern;
using Brightness = QEService.Feature.Brightness;

namespace QEService
{
    internal class ProductQStreamStudio : USBProductFactory
    {
        /// <summary>
        /// Used only as the send interval for the lighting service below.
        /// </summary>
        private const uint LIGHT_SEND_INTERVAL_MS = 5;
        private const string PRODUCT_NAME = "QStreamStudio";
        private const string PACKAGE_PRODUCT_NAME = "Q STREAM STUDIO";
        private const ushort VENDOR_ID = 0x0ECB;
        private const ushort PRODUCT_ID = 0x20B0;
        private const int FOTA_MCU_TOTAL_PROGRESS = 100;
        private const int FOTA_MCU_TIMEOUT_MS = 15000;
        private const byte CHAT_INTERFACE = 0x00;

        /// <summary>
        /// Holds one capture-type effect entry on interface 0 (CHAT_INTERFACE). The braced string
        /// is the endpoint effect identifier that GetAudioEffects hands out.
        /// </summary>
        private readonly USB_DEVICE_EFFECT[] AudioEffects =
        [
            new USB_DEVICE_EFFECT()
            {
                MI = CHAT_INTERFACE,
                AudioType = AudioType.CAPTURE,
                Effect = new()
                {
                    m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}"
                },
            },
        ];

        public ProductQStreamStudio(ProductManager manager) : base(manager)
        {
        }

        public override USB_DEVICE_EFFECT[] GetAudioEffects()
        {
            // Returns the field itself rather than a copy, so any change a caller makes to an
            // element is seen by later callers.
            return AudioEffects;
        }

        protected override bool OnStart()
        {
            // Start succeeds or fails with Create. OnRegister binds the same vendor and product
            // IDs.
            return Create(VENDOR_ID, PRODUCT_ID);
        }

        protected override void OnStop()
        {
            Destroy();
        }

        protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
        {
            // Fills the base info before the Product is built from it, so the constructor sees the
            // name, IDs and USB connection type.
            info.SetData(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID, DeviceConnectType.USB, 3);
            return new Product(info);
        }

        public override void OnRegister()
        {
            // Binds the product name to its normal ID pair and to the ID pair declared in the DFU
            // class. One firmware chip config is listed, and both ordinary and DFU updates expect
            // FOTA_WAIT_RECONNECT as their finish state.
            m_Manager.BindProduct(PRODUCT_NAME, new()
            {
                HardwareIDList = new()
                {
                    new(VENDOR_ID, PRODUCT_ID),
                },
                HardwareIDInDfu = new VID_PID(QStreamStudioDFU.VENDOR_ID, QStreamStudioDFU.PRODUCT_ID),
                ChipGroupType = ChipGroupType.CHIP_WIRED_USB,
                eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                PacketProductName = PACKAGE_PRODUCT_NAME,
                ChipConfigs =
                [
                    new CHIP_CONFIG(QEQFP.FirmwareTypeValue.USB_WIRED, 100, "qstreamstudio_cmedia", "bin"),
                ],
                ExpectedFinishState = FOTAState.FOTA_WAIT_RECONNECT,
                ExpectedDFUFinishState = FOTAState.FOTA_WAIT_RECONNECT
            });
        }

        public override void OnUnregister()
        {
            // Unbinds the same name and IDs that OnRegister bound.
            m_Manager.UnbindProduct(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID);
        }

        protected class Product : HIDV1CommandVerifyProduct
        {
            /// <summary>
            /// Created once per Product and passed to most features so that their value changes go
            /// through one provider. The provider is also an entry in the feature list itself.
            /// </summary>
            private readonly FRBSProvider m_BSCrossControlProvider;
            /// <summary>
            /// Report length passed to the voice-balance and HID gain features.
            /// </summary>
            private const int HID_LENGTH = 16;
            /// <summary>
            /// Static, so every Product of this model shares it. The noise-gate levels step by 6
            /// (-48, -42, -36), and the reductions for low, mid and high are 20, 50 and 80.
            /// </summary>
            private static readonly MIC_DSP MIC_DSP_INFO = new()
            {
                NoiseGateLow = -48,
                NoiseGateMid = -42,
                NoiseGateHigh = -36,
                ReductionLow = 20,
                ReductionMid = 50,
                ReductionHigh = 80,
                NoiseGateBaseDB = 8,
            };

            public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
            {
                // Built first because most of the features below take it as a constructor
                // argument.
                m_BSCrossControlProvider = new FRBSProvider(BSControlProviderMap.GetProviderType(baseInfo.ProductType),
                    baseInfo.Service.CrossControlManager);
                SEService se = new SEService();
                // One remote-control device is shared by the EQ, lighting, voice balance, state,
                // gain, polar pattern, version, brightness and render-path features, and it is
                // also passed to RCDeviceCreateFeature.
                RCDevice rcDevice = new RCDevice(m_BaseInfo.Device, m_MessageOwner, RCCategoryID.QUANTUM_STREAM_STUDIO, m_RCManager);

                // Its status callback is OnFirmwareUpdateStatusChanged. The instance is kept in a
                // local because the availability callback reads it later.
                FirmwareUpdateStatus.HIDV1 firmwareUpdateStatus = new FirmwareUpdateStatus.HIDV1(
                    m_HID, OnFirmwareUpdateStatusChanged);
                QuantumCaptureEqFeature.Service quantumCaptureFeature = new QuantumCaptureEqFeature.Service(
                    m_IPC, m_Profile, m_MessageOwner, rcDevice, se,
                    EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS,
                    EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET,
                    m_BSCrossControlProvider);
                // One capture session object is shared by voice balance, state, system gain, mic
                // DSP, the capture device feature and the HID gain callback.
                CaptureSessionFeature captureAudioDevice = new CaptureSessionFeature();
                RenderSessionFeature renderAudioDevice = new RenderSessionFeature();
                MicrophoneLighitngFeature.Service lighting = new MicrophoneLighitngFeature.Service(
                    m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice,
                    LightDefaultPresets.QSTUDIO_DEFAULT_LIGHTING_PRESETS,
                    LightDefaultPresets.QSTUDIO_DEFAULT_LIGHTING_PRESET, LIGHT_SEND_INTERVAL_MS);
                // The reset lambda resets the EQ, then lighting, then the profile's factory
                // settings. It captures locals created above, so those locals must exist before
                // this line.
                FactoryReset.HIDV1 factoryReset = new FactoryReset.HIDV1(m_IPC, m_HID)
                {
                    OnPreFactoryReset = () =>
                    {
                        quantumCaptureFeature.Reset();
                        lighting.Reset();
                        m_Profile.RestoreFactorySetting();
                    }
                };
                // Reads its monitor colors from the lighting service, which is why lighting is
                // built first.
                AudioVoiceBalance.HIDV1 audioVoiceBalance = new AudioVoiceBalance.HIDV1(
                    m_Profile, m_MessageOwner, rcDevice, m_IPC, m_HID,
                    captureAudioDevice, lighting.GetAudioVoiceMonitorColors,
                    HID_LENGTH, defaultValue: 8,
                    crossControlProvider: m_BSCrossControlProvider);
                // Links the two features in the other direction: lighting color changes are pushed
                // into voice balance. This could not be set when lighting was constructed, because
                // voice balance did not exist yet.
                lighting.pAudioVoiceMonitorColorChanged = audioVoiceBalance.OnMicAudioVoiceMonitorColorsChanged;

                // Side tone starts off. This model has no separate side-tone feature in its list.
                bool bDefaultSideTone = false;
                State.ReadWrite.HIDV1 state = new State.ReadWrite.HIDV1(m_Profile, m_MessageOwner, rcDevice, m_IPC, m_HID,
                    captureAudioDevice, bDefaultSideTone, crossControlProvider: m_BSCrossControlProvider);
                // Gain takes state's association handler as its reset callback, so state must be
                // built first. The next line subscribes gain to state's ResetGain event, so the
                // two are linked both ways.
                SystemGain gain = new SystemGain(m_Profile, m_MessageOwner, rcDevice, captureAudioDevice, 88.0f,
                    crossControlProvider: m_BSCrossControlProvider, onResetGainCallback: state.OnAssociationChanged);
                state.ResetGain += gain.OnResetGain;

                // Every feature of the product, passed once to ApplyFeatureList. The locals
                // created above appear here alongside features built inline.
                IFeature[] features =
                [
                    new RCDeviceCreateFeature(m_RCManager, rcDevice, GetProductInfo()),
                    new CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, CardLayoutOrder.QSTREAM_STUDIO_DEFAULT_CARD_LAYOUT_ORDER, CardLayoutOrderType.V1),
                    firmwareUpdateStatus,
                    state,
                    audioVoiceBalance,
                    new PolarPattern.HIDV1(m_Profile, m_MessageOwner, rcDevice, m_IPC, m_HID, Flag.ALL, m_BSCrossControlProvider),
                    new FirmwareVersion.HIDV1(m_IPC, m_HID, rcDevice),
                    factoryReset,
                    lighting,
                    new VUMeter.HIDV1(m_Profile, m_MessageOwner, m_IPC, m_HID),
                    new Brightness.HIDV1(m_Profile, m_MessageOwner, rcDevice, m_IPC, m_HID),
                    new RenderAudioDeviceFeature(0,
                        new GameRenderDevicePathFeature(m_IPC, rcDevice),
                        new RenderDeviceFeature(renderAudioDevice),
                        new RenderVolumeFeature(renderAudioDevice, m_BSCrossControlProvider.OnValueChanged)
                    ),
                    new CaptureAudioEffectFeature(se, m_BaseInfo.ProductManager.GetIPCService(),
                        0, 
                        quantumCaptureFeature,
                        new CaptureDeviceFeature(captureAudioDevice),
                        gain,
                        new AEMicDSPFeature(m_Profile, m_MessageOwner, m_IPC, se, captureAudioDevice, 7,
                                            MIC_DSP_INFO),
                        new CaptureStreamDumpFeature(m_IPC, se),
                        new CaptureDevicePathFeature(m_IPC)
                    ),
                    new Gain.HIDV1(m_IPC, m_HID, HID_LENGTH, (in MICROPHONE_GAIN_DATA data) =>
                    {
                        // A gain change reported over HID is applied as a volume in dB on the
                        // shared capture session.
                        captureAudioDevice.SetVolumeDB(data.CurrDb);
                    }),
                    new FunctionAvailable(m_IPC, m_MessageOwner, (in bool bAvailable) =>
                    {
                        // A false notification does nothing.
                        if (bAvailable)
                        {
                            TryNotifyFOTAFinished();
                            // Blocks the calling thread for 600 ms and then reads the latest
                            // firmware status. While that status is UPDATE_IN_PROGRESS, the HID
                            // refresh and the profile sync are skipped.
                            Task.Delay(600).GetAwaiter().GetResult();
                            if (firmwareUpdateStatus.Get().eStatusCode != FirmwareStatusCode.UPDATE_IN_PROGRESS)
                            {
                                RefreshHIDCommand();
                                m_BaseInfo.ProductManager.ProductProfileSyncReady();
                            }
                        }

                    }),
                    m_BSCrossControlProvider,
                ];
                ApplyFeatureList(features);
            }

            protected override void OnHIDDeviceDisconnected(string hidDeviceID)
            {
                // A HID disconnect while the MCU update runs turns the FOTA state into an error
                // before base handling runs.
                if (m_BaseInfo.ProductManager.GetFOTAState() == FOTAState.FOTA_UPDATING_MCU)
                {
                    m_BaseInfo.ProductManager.UpdateStatus(FOTAState.FOTA_ERROR);
                }
                base.OnHIDDeviceDisconnected(hidDeviceID);
            }

            private void OnFirmwareUpdateStatusChanged(in FIRMWARE_UPDATE_STATUS value)
            {
                // Status reports are ignored once IsStartedUpgrade() returns true.
                if (IsStartedUpgrade())
                {
                    return;
                }

                switch (value.eStatusCode)
                {
                    case FirmwareStatusCode.UPDATE_IN_PROGRESS:
                        // Moves to FOTA_UPDATING_MCU only on the first in-progress report, so
                        // repeated reports do not enter the state again.
                        if (m_BaseInfo.ProductManager.GetFOTAState() != FOTAState.FOTA_UPDATING_MCU)
                        {
                            m_BaseInfo.ProductManager.UpdateStatus(FOTAState.FOTA_UPDATING_MCU, VENDOR_ID, PRODUCT_ID, PRODUCT_NAME);
                        }
                        // During an update, the error-code field carries the progress. For
                        // example, a report with eErrorCode 40 sets the progress to 40 of 100.
                        m_BaseInfo.ProductManager.UpdateMCUFOTAProgress((byte)value.eErrorCode);
                        break;
                    case FirmwareStatusCode.UPDATE_FAILED:
                        m_BaseInfo.ProductManager.UpdateStatus(FOTAState.FOTA_ERROR);
                        break;
                    case FirmwareStatusCode.UPDATE_DONE:
                        // UPDATE_DONE only counts if an MCU update was in progress. In that case,
                        // progress is set to 100, the state becomes finished and the HID commands
                        // are refreshed.
                        if (m_BaseInfo.ProductManager.GetFOTAState() == FOTAState.FOTA_UPDATING_MCU)
                        {
                            m_BaseInfo.ProductManager.UpdateMCUFOTAProgress(FOTA_MCU_TOTAL_PROGRESS);
                            m_BaseInfo.ProductManager.UpdateStatus(FOTAState.FOTA_UPDATE_MCU_FINISHED);
                            RefreshHIDCommand();
                        }

                        break;
                    // Idle and pending reports change no state.
                    case FirmwareStatusCode.IDLE:
                    case FirmwareStatusCode.PENDING:
                        break;
                    default:
                        // Any other status code reaches QE.Verify(false) and leaves the FOTA state
                        // unchanged.
                        QE.Verify(false);
                        break;
                }
            }
        }
    }
}
