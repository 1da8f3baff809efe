/*
 * Defines a family of USB headset products that differ only in name, product ID, RC category and
 * whether device lighting is set up. The abstract ProductQOne factory stores these values from its
 * primary constructor, starts and stops the device lookup with them, and passes the category and
 * lighting flag on to each Product it builds. The Product constructor declares several features
 * first so that local functions can capture them, then creates them and hands one feature list to
 * ApplyFeatureList. The local functions sync head tracking with spatial sound, reset EQ and
 * lighting before a factory reset, and forward ANC state to the render EQ shelf filter. The three
 * nested subclasses at the end fix the per-model arguments.
 */
using QECommon;
using QECommon.Feature;
using QEService.Feature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.Brightness;
using static QEService.Feature.MicrophoneFeature.Gain;
using static QEService.Feature.MicrophoneFeature.PolarPattern;
using static QEService.Feature.MicrophoneFeature.SideTone;
using static QEService.Feature.MicrophoneFeature.State.ReadWrite;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.QuantumCaptureEqFeature;
using static QEService.Feature.QuantumRenderEqFeature;
using static QEService.Feature.SpatialSoundFeature;
using QEService.Platform.Windows;
using AEMicDSPFeature = QEService.Feature.AudioFeature.AEMicDSPFeature;
using Brightness = QEService.Feature.Brightness;

namespace QEService;

internal class QOneSeries
{
    public QOneSeries()
    {
    }

    /// <summary>
    /// bInitDeviceLighting defaults to true; only QOne_V2 below passes false.
    /// </summary>
    public abstract class ProductQOne(
        string productName,
        ushort venderID,
        ushort productID,
        ProductManager manager,
        RCCategoryID rcCategoryID,
        bool bInitDeviceLighting = true
        ) : QEService.USBProductFactory(manager)
    {
        /// <summary>
        /// These fields keep the primary constructor arguments for use in OnStart and NewProduct.
        /// </summary>
        private string m_ProductName = productName;
        private ushort m_venderID = venderID;
        private ushort m_productID = productID;
        private RCCategoryID m_RCCategoryID = rcCategoryID;
        private bool m_bInitDeviceLighting = bInitDeviceLighting;

        /// <summary>
        /// Two effects: a render entry on interface MI 0 with both stream and endpoint effects, and
        /// a capture entry on MI 2 with only an endpoint effect. The same array is returned on
        /// every call.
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
                MI = 2,
                AudioType = AudioType.CAPTURE,
                Effect = new()
                {
                    m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}"
                }
            },
        ];

        public override USB_DEVICE_EFFECT[] GetAudioEffects() => AudioEffects;

        protected override void OnStop()
        {
            Destroy();
        }

        protected override bool OnStart()
        {
            return Create(m_venderID, m_productID);
        }

        protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
        {
            // Same shape as the info setup in ProductQStream, but this passes 4u and the per-model
            // name and IDs before the info reaches Product.
            info.SetData(m_ProductName, m_venderID, m_productID, QECommon.DeviceConnectType.USB, 4u);
            return new Product(info, m_RCCategoryID, m_bInitDeviceLighting);
        }

        protected class Product : HIDV1CommandVerifyProduct
        {
            /// <summary>
            /// Passed with the ANC check to the render EQ's shelf filter in OnGameEqIndexChanged.
            /// </summary>
            private const int ANC_STATE_FLAG = 4;
            /// <summary>
            /// Report length for Gain.HIDV1.
            /// </summary>
            private const int HID_LENGTH = 64;
            private const uint LIGHT_SEND_INTERVAL_MS = 5;

            /// <summary>
            /// Only a true value does anything: it refreshes the HID command and then signals that
            /// profile sync can start.
            /// </summary>
            private void OnHealthCheckChanged_Feature(in bool bAvailable)
            {
                if (bAvailable)
                {
                    RefreshHIDCommand();
                    m_BaseInfo.ProductManager.ProductProfileSyncReady();
                }
            }

            public Product(
                USB_PRODUCT_BASE_INFO baseInfo,
                RCCategoryID rcCategoryID,
                bool bInitDeviceLighting = true
                ) : base(baseInfo)
            {

                // These are declared before the local functions so those functions can capture
                // them. Each is assigned later in the constructor; renderEqFeature starts as null!
                // only to satisfy nullable checks until its assignment.
                HeadTrackerState.HIDV1 headtrackingState;
                TalvitraX talvitraXSpatialSound;
                QuantumRenderEqFeature.Service renderEqFeature = null!;
                QuantumCaptureEqFeature.Service quantumCaptureFeature;
                // This stays null when bInitDeviceLighting is false.
                HIDV1LightingFeature.Service? lighting = null;

                // Sets the head tracker on exactly when the current spatial sound type is dynamic.
                void OnDynamicAllow(in HX_SPATIAL_SOUND_TYPE type)
                {
                    headtrackingState.HeadTrackerState = BYTE.Convert(type.eCur == SpatialSoundType.SPATIAL_SOUND_DYNAMIC);
                }

                // Keeps the spatial sound type in step with a head tracker state byte. If the
                // tracker flag already matches whether the current type is dynamic, there is
                // nothing to change. Otherwise it swaps in or out of dynamic while remembering the
                // earlier type. Example: with current type X (not dynamic), turning on gives
                // prev=X and cur=DYNAMIC; turning off then reads prev X, sets prev=DYNAMIC and
                // restores cur=X. If prev was already dynamic, cur falls back to OFF.
                void OnHeadTracker(in byte state)
                {
                    var spatialInfo = talvitraXSpatialSound.HXSpatialSoundType;
                    var bHeadTracker = BYTE.Convert(state);
                    // This is true when the tracker flag and whether the current type is dynamic
                    // are equal, which means no transition is needed.
                    if (!(bHeadTracker ^ (spatialInfo.eCur == SpatialSoundType.SPATIAL_SOUND_DYNAMIC)))
                    {
                        return;
                    }

                    // The old prev is captured before either branch overwrites ePrev, because the
                    // off branch needs it to restore the type.
                    var PrevSpatialSound = spatialInfo.ePrev;
                    if (bHeadTracker)
                    {
                        spatialInfo.ePrev = spatialInfo.eCur;
                        spatialInfo.eCur = SpatialSoundType.SPATIAL_SOUND_DYNAMIC;
                    }
                    else
                    {
                        spatialInfo.ePrev = SpatialSoundType.SPATIAL_SOUND_DYNAMIC;
                        if (PrevSpatialSound != SpatialSoundType.SPATIAL_SOUND_DYNAMIC)
                        {
                            spatialInfo.eCur = PrevSpatialSound;
                        }
                        else
                        {
                            spatialInfo.eCur = SpatialSoundType.SPATIAL_SOUND_OFF;
                        }
                    }

                    // The changed value is written back through the property so the spatial sound
                    // feature sees it.
                    talvitraXSpatialSound.HXSpatialSoundType = spatialInfo;
                }

                // Factory reset hook. It needs renderEqFeature and quantumCaptureFeature to have
                // been assigned. Lighting is skipped when it was never created.
                void OnResetDataReset()
                {
                    renderEqFeature.Reset();
                    quantumCaptureFeature.Reset();
                    lighting?.Reset();

                    m_Profile.RestoreFactorySetting();
                }

                // Turns the shelf filter on when the ANC state is ANC and off otherwise, tagged
                // with ANC_STATE_FLAG.
                void OnGameEqIndexChanged(in ANC_STATE state)
                {
                    renderEqFeature.OnShelfFilterChanged(state.Get() == ANCState.ANC, ANC_STATE_FLAG);
                }

                // Gets its own RCDevice and no effect service (null), unlike the capture EQ in
                // ProductQStream.
                quantumCaptureFeature = new QuantumCaptureEqFeature.Service(m_IPC, m_Profile, m_MessageOwner, new RCDevice(m_BaseInfo.Device, m_MessageOwner, rcCategoryID, m_RCManager), null, QECommon.EqDefaultPresets.QUANTUM_ONE_DEFAULT_MIC_EQ_PRESETS, QECommon.EqDefaultPresets.QUANTUM_ONE_DEFAULT_MIC_EQ_PRESET);
                FactoryReset.HIDV1 factoryReset = new(m_IPC, m_HID) { OnPreFactoryReset = OnResetDataReset };

                var captureAudioDevice = new CaptureSessionFeature();
                var bypassEQ = false;
                // The first three points match the NoiseGate and Reduction pairs in the MIC_DSP
                // passed to AEMicDSPFeature below; the list is given to that same feature.
                List<XYCoordinates> xyCoordinates =
                [
                    new XYCoordinates(-48.0f, 20f), // Min dB, minimum Reduction amount
                    new XYCoordinates(-42.0f, 50f), // Medium dB, medium Reduction amount
                    new XYCoordinates(-36.0f, 80f), // Max dB, maximum Reduction amount
                    new XYCoordinates(8.0f, 0.0f)   // Y-intercept 8.0, 0.0 (no Reduction amount)
                ];

                // QOne_V2 passes false, so for it lighting is null and OnResetDataReset skips it.
                lighting = bInitDeviceLighting ?  new(
                    m_IPC,
                    m_HID,
                    m_Profile,
                    m_MessageOwner,
                    new RCDevice(m_BaseInfo.Device, m_MessageOwner, rcCategoryID, m_RCManager),
                    Luminescence.Type.QUANTUM_ONE,
                    new int[] { 1, 0, 0, 0 }) : null;

                // The level visualization is created inline and reached only through this
                // SetMicLevel delegate.
                var systemLevelSync = new MicrophoneFeature.SystemLevelSync(captureAudioDevice, new VUMeter.MicLevelVisualization(m_HID).SetMicLevel);
                // This RCDevice is the one shared by most features and by rcDeviceCreateFeature.
                var rcDevice = new RCDevice(m_BaseInfo.Device, m_MessageOwner, rcCategoryID, m_RCManager);

                var renderSessionFeature = new RenderSessionFeature();
                // Uses the same render session as the render device and volume features in the
                // next statement.
                renderEqFeature = new(m_IPC, m_Profile, m_MessageOwner, rcDevice, renderSessionFeature, EqDefaultPresets.QUANTUM_ONE_DEFAULT_RENDER_EQ_PRESETS, EqDefaultPresets.QUANTUM_ONE_DEFAULT_RENDER_EQ_PRESET);
                var renderAudioDeviceFeature = new RenderAudioDeviceFeature(0,
                    [
                        new GameRenderDevicePathFeature(m_IPC, rcDevice),
                        new RenderDeviceFeature(renderSessionFeature, false),
                        new RenderVolumeFeature(renderSessionFeature),
                    ]);

                // This one object is used three ways: as the captureSessionFeature argument, as a
                // child of the effect feature, and as the effect source for AEMicDSPFeature.
                var captureAudioDeviceFeature = new CaptureAudioDeviceFeature(0,
                    [
                        new CaptureDeviceFeature(captureAudioDevice, true),
                        new CaptureStreamDumpFeature(m_IPC),
                        new CaptureDevicePathFeature(m_IPC)
                    ]);

                var rcDeviceCreateFeature = new MiscFeature.RCDeviceCreateFeature(m_RCManager, rcDevice, GetProductInfo());

                // An ON state enables mic level sync; any other state disables it.
                QEService.Feature.VUMeter.Software vuMeter = new(m_Profile, m_MessageOwner, m_IPC, (in VUMETER_STATE state) => systemLevelSync.SyncAction(state.eValue == VUMeterState.ON));

                // Both are assigned here, after the local functions that read them and before they
                // enter the feature list.
                headtrackingState = new(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice);
                talvitraXSpatialSound = new(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice);

                // The order of this list is the order the features are handed over. Capture
                // processing features are grouped as children of CaptureAudioEffectFeature.
                ApplyFeatureList([
                    rcDeviceCreateFeature,
                    new CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, CardLayoutOrder.QUANTUM_ONE_CARD_LAYOUT_ORDER, Product_Config.CardLayoutOrderType, false),
                    new Mute.HIDV1(m_Profile, m_MessageOwner, rcDevice, m_IPC, m_HID, captureAudioDevice, false, 0, null),
                    new SystemGain(m_Profile, m_MessageOwner, rcDevice, captureAudioDevice, Gain.QUANTUMONE_RANGE_VALUES.MAX, null),
                    new Gain.HIDV1(m_IPC, m_HID, HID_LENGTH),

                    new UpLink.HIDV1(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice),
                    new SidetoneFeature.HIDV1(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice, 0),
                    new VUMeter.FirstSwitchVUMeter(m_Profile, m_MessageOwner, m_IPC),
                    vuMeter,
                    new Screen.HIDV1(m_Profile, m_MessageOwner, rcDevice, m_IPC, m_HID),
                    new PolarPattern.HIDV1(m_Profile, m_MessageOwner, rcDevice, m_IPC, m_HID, Flag.MULTI_PATTERNS),
                    new NoiseSuppress.HIDV1(m_Profile, m_MessageOwner, rcDevice, m_IPC, m_HID, State.ON),

                    headtrackingState,
                    new HX2Feature.HIDV1(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice, AEC.Type.DEEP_NEURAL_NETWORK),
                    new HXSoundSettings.HIDV1(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice, HXSoundSettings.SliderType.SLIDER_3BANDS),
                    new AEHeadPhoneEqFeature.Service(m_IPC, m_Profile, m_MessageOwner, rcDevice, null, EqDefaultPresets.QUANTUM_ONE_DEFAULT_HEADPHONE_EQ_PRESETS, EqDefaultPresets.QUANTUM_ONE_DEFAULT_HEADPHONE_EQ_PRESET),
                    talvitraXSpatialSound,

                    lighting,
                    new VolumeDynamicRangeFeature.HIDV1(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice),
                    new HIDV1.SmartGain.Service(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice),

                    new MicrophoneFeature.State.HIDV1(m_Profile, m_MessageOwner, rcDevice, m_IPC, m_HID, 0),
                    new FirmwareVersion.HIDV1(m_IPC, m_HID, rcDevice, 0),
                    new BatteryLevel.LevelHIDV1(m_Profile, m_IPC, m_HID, 0),
                    new BatteryLevel.UsageShortTimeHIDV1(m_Profile, m_IPC, m_HID, 0),

                    new MonitorValueFeature.Core.Provider(new MonitorType_USB(0)),

                    factoryReset,
                    new SamplingRate.HIDV1(m_IPC, m_HID, rcDevice, 0, SAMPLING_FREQ),
                    new Brightness.HIDV1(m_Profile, m_MessageOwner, rcDevice, m_IPC, m_HID),

                    systemLevelSync,

                    renderAudioDeviceFeature,

                    new CaptureAudioEffectFeature(
                        captureSessionFeature: captureAudioDeviceFeature,
                        ipcService: m_BaseInfo.ProductManager.GetIPCService(),
                        childs:
                        [
                            quantumCaptureFeature,
                            captureAudioDeviceFeature,
                            new CaptureDeviceVolumeJitterFeature(m_IPC, captureAudioDevice),
                            new VoicePodDsp.HIDV1(m_Profile, m_MessageOwner, rcDevice, m_IPC, m_HID, new VoicePodDsp.HIDV1.State(VoicePodDsp.HIDV1.State.Values.ON, VoicePodDsp.HIDV1.State.Values.AUTO_EQ)),
                            new AEMicDSPFeature(m_Profile, m_MessageOwner, m_IPC,
                                                captureAudioDeviceFeature,
                                                captureAudioDevice,
                                                captureAudioDevice.GetSupportedFrequencyMax(),
                                                new MIC_DSP
                                                {
                                                    NoiseGateLow = -48.0f,
                                                    NoiseGateMid = -42f,
                                                    NoiseGateHigh = -36f,
                                                    ReductionLow = 20f,
                                                    ReductionMid = 50f,
                                                    ReductionHigh = 80f,
                                                    NoiseGateBaseDB = 8.0f,
                                                }, bypassEQ, xyCoordinates),
                            new AEHIDV1DSPAlgorithmFeature(m_Profile, m_MessageOwner, rcDevice, m_IPC, m_HID),
                            new CaptureStreamDumpFeature(m_IPC),
                            new CaptureDevicePathFeature(m_IPC)
                        ]),
                    new FunctionAvailable(m_IPC, m_MessageOwner, OnHealthCheckChanged_Feature)
                ]);
            }
        }
    }

    /// <summary>
    /// QOne and QOne_V2 share the name "QOne" and vendor ID 3787 (0x0ECB, as in ProductQStream).
    /// They differ in product ID, and QOne_V2 disables device lighting.
    /// </summary>
    public class QOne(ProductManager manager) : QOneSeries.ProductQOne("QOne", 3787, 8008, manager, RCCategoryID.QUANTUM_ONE)
    {
    }

    public class QOne_V2(ProductManager manager) : QOneSeries.ProductQOne("QOne", 3787, 8250, manager, RCCategoryID.QUANTUM_ONE, false)
    {
    }

    /// <summary>
    /// Uses its own name and RC category, and keeps lighting at the default of true.
    /// </summary>
    public class QOne_P1(ProductManager manager) : QOneSeries.ProductQOne("QOne_P1", 3787, 8386, manager, RCCategoryID.QUANTUM_ONEP1)
    {
    }
}
