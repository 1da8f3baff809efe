/*
 * Registers one USB microphone product with the product manager and, for each connected unit,
 * builds a Product whose constructor creates, wires and applies its feature objects. The factory
 * side starts and stops the device lookup by vendor and product ID, binds a firmware-update chip
 * configuration on register, and removes it on unregister with the same name and IDs. Inside
 * Product, one cross-control provider, one RC device, one capture session and one capture effect
 * service are created once and shared by many features. Callbacks and events link mute, side tone,
 * gain and metering before the whole set is handed to ApplyFeatureList.
 */
using static FeatureRoute.FRBSControlFeature;
using QECommon;
using QECommon.Feature;
using QECommon.FOTA;
using QEService.Feature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.Brightness;
using static QEService.Feature.MicrophoneFeature;
using static QEService.Feature.MicrophoneFeature.Gain;
using static QEService.Feature.MicrophoneFeature.PolarPattern;
using static QEService.Feature.MicrophoneFeature.SideTone;
using static QEService.Feature.MicrophoneFeature.State.ReadWrite;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.QuantumCaptureEqFeature;
using QEService.Platform.Windows;
using AEMicDSPFeature = QEService.Feature.AudioFeature.AEMicDSPFeature;
using PolarPattern = QEService.Feature.MicrophoneFeature.PolarPattern;
using Brightness = QEService.Feature.Brightness;

namespace QEService;

internal class ProductQStream : USBProductFactory
{
    /// <summary>
    /// One capture endpoint effect on interface MI 0. GetAudioEffects returns this same array
    /// instance on every call rather than a new one.
    /// </summary>
    private readonly USB_DEVICE_EFFECT[] AudioEffects =
        [
                new()
                {
                    MI = 0,
                    AudioType = AudioType.CAPTURE,
                    Effect = new()
                    {
                        m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}"
                    }
                }
        ];


    /// <summary>
    /// Passed to the microphone lighting service as its send interval.
    /// </summary>
    private const uint LIGHT_SEND_INTERVAL_MS = 5;
    /// <summary>
    /// Used by NewProduct, OnRegister and OnUnregister, so the same name ties the device info to
    /// its firmware-update binding; changing it in only one place would break the unbind.
    /// </summary>
    private const string PRODUCT_NAME = "QStream";
    /// <summary>
    /// Given to the firmware-update config as PacketProductName, which is separate from
    /// PRODUCT_NAME.
    /// </summary>
    private const string PACKAGE_PRODUCT_NAME = "QUANTUM STREAM";
    /// <summary>
    /// VENDOR_ID and PRODUCT_ID are reused for device lookup, device info, the firmware hardware ID
    /// list and unbinding, so they must stay in step.
    /// </summary>
    private const ushort VENDOR_ID = 0x0ECB;
    private const ushort PRODUCT_ID = 0x205F;
    /// <summary>
    /// Interface index passed to the firmware version feature.
    /// </summary>
    private const byte CHAT_INTERFACE = 0;

    public ProductQStream(ProductManager manager) : base(manager)
    {
    }

    public override USB_DEVICE_EFFECT[] GetAudioEffects() => AudioEffects;

    protected override bool OnStart()
    {
        // The start result is whatever Create reports for this vendor and product ID pair.
        return Create(VENDOR_ID, PRODUCT_ID);
    }

    protected override void OnStop()
    {
        Destroy();
    }

    protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
    {
        // Fills in name, IDs, connection type and the value 3u before the info is handed to the
        // Product constructor, which reads baseInfo.
        info.SetData(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID, QECommon.DeviceConnectType.USB, 3u);
        return new Product(info);
    }

    public override void OnRegister()
    {
        // Binds a firmware-update configuration with a single hardware ID and a single chip
        // config; ExpectedFinishState is FOTA_WAIT_RECONNECT.
        m_Manager.BindProduct(
            PRODUCT_NAME,
            new FOTA_CHIP_GROUP_CONFIG()
            {
                HardwareIDList = [new VID_PID(VENDOR_ID, PRODUCT_ID),],
                ChipGroupType = ChipGroupType.CHIP_WIRED_USB,
                eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                PacketProductName = PACKAGE_PRODUCT_NAME,
                ChipConfigs =
                [
                    new(QEQFP.FirmwareTypeValue.USB_WIRED,100, "qstream_cmedia", "bin"),
                ],
                ExpectedFinishState = FOTAState.FOTA_WAIT_RECONNECT
            });
    }
    public override void OnUnregister()
    {
        // Undoes the binding made in OnRegister, keyed by the same name and IDs.
        m_Manager.UnbindProduct(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID);
    }

    protected class Product : HIDV1CommandVerifyProduct
    {
        /// <summary>
        /// Handed to FunctionAvailable at the end of the feature list. Only a true value does
        /// anything: it first tries to report a finished firmware update, then refreshes the HID
        /// command, and last tells the product manager that profile sync can start. A false value
        /// is ignored.
        /// </summary>
        private void OnHealthCheckChanged_Feature(in bool bAvailable)
        {
            if (bAvailable)
            {
                TryNotifyFOTAFinished();
                RefreshHIDCommand();
                m_BaseInfo.ProductManager.ProductProfileSyncReady();
            }
        }

        /// <summary>
        /// Built in the constructor and shared with the capture EQ, side tone, mic state, polar
        /// pattern, system gain and render volume features; the provider is also added to the
        /// feature list itself.
        /// </summary>
        private readonly FeatureRoute.FRBSControlFeature.FRBSProvider m_BSCrossControlProvider;

        /// <summary>
        /// Static, so every Product instance shares these values. The noise gate thresholds rise
        /// from -48 to -42 to -36 dB and pair in order with reductions of 20, 50 and 80.
        /// </summary>
        private static readonly MIC_DSP MIC_DSP_INFO = new()
        {
            NoiseGateLow = -48f,
            NoiseGateMid = -42f,
            NoiseGateHigh = -36f,
            ReductionLow = 20f,
            ReductionMid = 50f,
            ReductionHigh = 80f,
            NoiseGateBaseDB = 8.0f
        };

        public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
        {
            // Passed as the report length to Gain.HIDV1 further down.
            const int HID_LENGTH = 16;

            // The provider type is looked up from baseInfo.ProductType, so this relies on the info
            // filled in NewProduct.
            m_BSCrossControlProvider = new FRBSProvider(BSControlProviderMap.GetProviderType(baseInfo.ProductType), baseInfo.Service.CrossControlManager);
            var rcDevice = new RCDevice(m_BaseInfo.Device, m_MessageOwner, RCCategoryID.QUANTUM_STREAM, m_RCManager);

            // This single effect service is shared by the capture EQ, the mic DSP, the stream dump
            // and the CaptureAudioEffectFeature that groups them.
            var catpureAudioEffect = new QESE.SEService();
            var quantumCaptureFeature = new QuantumCaptureEqFeature.Service(m_IPC,
                                                                            m_Profile,
                                                                            m_MessageOwner,
                                                                            rcDevice,
                                                                            catpureAudioEffect,
                                                                            EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS,
                                                                            EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET,
                                                                            provider: m_BSCrossControlProvider);

            // This capture session is shared by level sync, mic state, system gain, the capture
            // device feature, the mic DSP and the HID gain callback, so all of them act on one
            // capture device.
            var captureAudioDevice = new CaptureSessionFeature();

            var renderSessionFeature = new RenderSessionFeature();
            var lighting = new Feature.MicrophoneLighitngFeature.Service(m_IPC,
                                                     m_HID,
                                                     m_Profile,
                                                     m_MessageOwner,
                                                     rcDevice,
                                                     LightDefaultPresets.QSTREAM_DEFAULT_LIGHTING_PRESETS,
                                                     LightDefaultPresets.QSTREAM_DEFAULT_LIGHTING_PRESET,
                                                     LIGHT_SEND_INTERVAL_MS);

            var micLevelVisualization = new VUMeter.MicLevelVisualization(m_HID);
            var systemLevelSync = new MicrophoneFeature.SystemLevelSync(captureAudioDevice, micLevelVisualization.SetMicLevel);
            // The VU meter only toggles level sync: an ON state enables it, and any other state
            // disables it.
            VUMeter.Software vuMeterFeature = new(m_Profile, m_MessageOwner, m_IPC, (in VUMETER_STATE state) => systemLevelSync.SyncAction(state.eValue == VUMeterState.ON));
            // The pre-reset hook is the local OnResetDataReset defined at the end of the
            // constructor.
            var factoryReset = new QEService.Feature.MiscFeature.FactoryReset.HIDV1(m_IPC, m_HID) { OnPreFactoryReset = OnResetDataReset };
            // Passed by value, so later changes to this local do not reach micState.
            var bMicStateFlag = false;

            // Created before micState because micState takes sideTone.OnMicMuteStatusChanged as a
            // callback.
            var sideTone = new Feature.MicrophoneFeature.SideTone.HIDV1(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice, 0, m_BSCrossControlProvider);
            var micState = new Feature.MicrophoneFeature.State.ReadWrite.HIDV1(m_Profile,
                                                                               m_MessageOwner,
                                                                               rcDevice,
                                                                               m_IPC,
                                                                               m_HID,
                                                                               captureAudioDevice,
                                                                               bMicStateFlag,
                                                                               0,
                                                                               sideTone.OnMicMuteStatusChanged,
                                                                               m_BSCrossControlProvider);
            // Takes micState.OnAssociationChanged, so micState must already exist here.
            var systemGain = new QEService.Feature.MicrophoneFeature.Gain.SystemGain(m_Profile, m_MessageOwner, rcDevice, captureAudioDevice, 88f, null, m_BSCrossControlProvider, false, micState.OnAssociationChanged);
            // These subscriptions push mute changes and gain resets from micState into system
            // gain, and push side tone enable and association changes into micState. Subscribing
            // later than ApplyFeatureList could miss the first changes.
            micState.OnStateChanged += systemGain.OnMuteChanged;
            micState.ResetGain += systemGain.OnResetGain;
            sideTone.OnSideToneEnabledChanged += micState.OnSideToneEnabledChanged;
            sideTone.AssociationChanged += micState.OnAssociationChanged;

            const bool vd3_bBypassAEMicDSPEQ = false;

            // The list order is the order the features are handed over. Capture-side features that
            // depend on the effect service are nested as children of CaptureAudioEffectFeature,
            // and render features as children of RenderAudioDeviceFeature.
            ApplyFeatureList([
                new MiscFeature.RCDeviceCreateFeature(m_RCManager, rcDevice, GetProductInfo()),
                new CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, CardLayoutOrder.QSTREAM_DEFAULT_CARD_LAYOUT_ORDER, CardLayoutOrderType.V1, false),

                micState,
                sideTone,
                new PolarPattern.HIDV1(m_Profile, m_MessageOwner, rcDevice, m_IPC, m_HID, Flag.CARDIOID | Flag.OMNIDIRECTIONAL, m_BSCrossControlProvider),

                new FirmwareVersion.HIDV1(m_IPC, m_HID, rcDevice, CHAT_INTERFACE),
                factoryReset,
                lighting,
                micLevelVisualization,
                new VUMeter.FirstSwitchVUMeter(m_Profile, m_MessageOwner, m_IPC),
                vuMeterFeature,
                new Brightness.HIDV1(m_Profile, m_MessageOwner, rcDevice, m_IPC, m_HID),
                systemLevelSync,

                new AudioFeature.RenderAudioDeviceFeature(0,
                [
                    new GameRenderDevicePathFeature(m_IPC, rcDevice),
                    new RenderDeviceFeature(renderSessionFeature, false),
                    new RenderVolumeFeature(renderSessionFeature, m_BSCrossControlProvider.OnValueChanged),
                ]),

                new CaptureAudioEffectFeature(
                    catpureAudioEffect,
                    ipcService: m_BaseInfo.ProductManager.GetIPCService(),
                    0,
                    [
                        quantumCaptureFeature,
                        new CaptureDeviceFeature(captureAudioDevice, true),
                        systemGain,
                        new AEMicDSPFeature(m_Profile,
                                            m_MessageOwner,
                                            m_IPC,
                                            catpureAudioEffect,
                                            captureAudioDevice,
                                            7,
                                            MIC_DSP_INFO,
                                            vd3_bBypassAEMicDSPEQ,
                                            null),
                        new CaptureStreamDumpFeature(m_IPC, catpureAudioEffect),
                        new CaptureDevicePathFeature(m_IPC),
                    ]),

                new Gain.HIDV1(m_IPC, m_HID, HID_LENGTH, (in MICROPHONE_GAIN_DATA data)
                    => captureAudioDevice.SetVolumeDB(data.CurrDb)),

                new MiscFeature.FunctionAvailable(m_IPC, m_MessageOwner, OnHealthCheckChanged_Feature),
                m_BSCrossControlProvider,
                ]);

            // Local function used as the factory reset hook. It clears the capture EQ and lighting
            // first, then restores the profile's factory settings.
            void OnResetDataReset()
            {
                quantumCaptureFeature.Reset();
                lighting.Reset();
                m_Profile.RestoreFactorySetting();
            }
        }
    }
}
