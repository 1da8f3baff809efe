/*
 * Registers a family of USB headsets with a ProductManager. Each model has three factories: a
 * wireless dongle factory, a wired headset factory and a DFU factory. Dongle factories derive from
 * ProductQ360Series. On register they bind their FOTA config, on start they create a device by
 * VID/PID, and NewProduct builds a Product whose constructor assembles one feature list around a
 * shared RCDevice, two SEService chains and a capture session. A connection callback drives FOTA
 * completion, a HID refresh and profile sync, and firmware version changes switch render EQ and
 * gesture support on or off. The headset product's overrides only track a verified HID path for
 * FOTA readiness.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using QEDebug;
using QECommon;
using QECommon.FOTA;
using QECommon.Feature;
using QESE;

using QEService.Feature;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.PowerFeature;
using static QEService.Feature.TelinkEqFeature;
using static QEService.Feature.MicrophoneFeature.Gain;
using static QEService.Feature.QuantumCaptureEqFeature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.Nanoleaf.NanoleafCrossControlFeature;
using static QEService.Feature.SpatialSoundFeature;

using QEService.Platform;
using QEService.Platform.Windows;
using AEMicDSPFeature = QEService.Feature.AudioFeature.AEMicDSPFeature;

namespace QEService
{
    /// <summary>
    /// Holds no state; its empty constructor exists alongside the nested factory and product
    /// classes, which do all the work.
    /// </summary>
    class Q360Series
    {
        public Q360Series() { }

        /// <summary>
        /// Base for the dongle factories. Subclasses supply NewProduct and a FOTA config whose
        /// HardwareIDList must hold exactly one entry, because unbind and start read only index 0.
        /// </summary>
        public abstract class ProductQ360Series : USBProductFactory
        {
            /// <summary>
            /// Set once by the constructor and never replaced. Its ProductName and ChipGroupConfig
            /// drive binding, and its first hardware ID drives unbinding and device creation.
            /// </summary>
            private PRODUCT_FOTA_CONFIG      _productFotaConfig;
            /// <summary>
            /// Maps USB interface numbers to effect GUID pairs: interface 0 is render, with both a
            /// stream and an endpoint effect, and interface 2 is capture, with only the endpoint
            /// effect, which is the same GUID as render's. The values 0 and 2 match the 0u and 2u
            /// passed to the render and capture effect features and to GameDefaultDeviceFeature
            /// below, so keep them in step.
            /// </summary>
            private readonly USB_DEVICE_EFFECT[] AudioEffects =
            [
                new USB_DEVICE_EFFECT
                {
                    MI = 0,
                    AudioType = AudioType.RENDER,
                    Effect = new()
                    {
                        m_pStreamEffect = "{3609DE9C-0BBC-A237-7213-043879A7FCA2}",
                        m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}",
                    }
                },
                new USB_DEVICE_EFFECT
                {
                    MI = 2,
                    AudioType = AudioType.CAPTURE,
                    Effect = new()
                    {
                        m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}",
                    }
                }
            ];

            /// <summary>
            /// Only stores the config; registration and device creation wait for OnRegister and
            /// OnStart.
            /// </summary>
            protected ProductQ360Series(
                ProductManager  manager,
                PRODUCT_FOTA_CONFIG productFotaConfig
                ) : base(manager)
            {
                _productFotaConfig = productFotaConfig;
            }

            /// <summary>
            /// Returns the same array instance on every call, so any caller that changes an entry
            /// changes it for every later caller.
            /// </summary>
            public override USB_DEVICE_EFFECT[] GetAudioEffects() => AudioEffects;

            /// <summary>
            /// Binding passes the whole chip group config, while unbinding passes only the name
            /// plus VID/PID, so the two calls are not symmetric.
            /// </summary>
            public override void OnRegister()
            {
                m_Manager.BindProduct(
                    _productFotaConfig.ProductName,
                    _productFotaConfig.ChipGroupConfig
                    );
            }
            /// <summary>
            /// The Verify guards the index-0 access below. A config with zero or several hardware
            /// IDs fails here instead of silently unbinding only the first.
            /// </summary>
            public override void OnUnregister()
            {
                QE.Verify(_productFotaConfig.ChipGroupConfig.HardwareIDList.Count == 1);

                m_Manager.UnbindProduct(
                    _productFotaConfig.ProductName,
                    _productFotaConfig.ChipGroupConfig.HardwareIDList[0].VID,
                    _productFotaConfig.ChipGroupConfig.HardwareIDList[0].PID
                    );
            }

            /// <summary>
            /// Returns Create's result for the single configured VID/PID, so a config with two IDs
            /// would still start only one device, which the Verify rules out.
            /// </summary>
            protected override bool OnStart()
            {
                QE.Verify(_productFotaConfig.ChipGroupConfig.HardwareIDList.Count == 1);

                return Create(
                    _productFotaConfig.ChipGroupConfig.HardwareIDList[0].VID,
                    _productFotaConfig.ChipGroupConfig.HardwareIDList[0].PID
                    );
            }
            /// <summary>
            /// Tears down whatever Create set up in OnStart.
            /// </summary>
            protected override void OnStop()
            {
                Destroy();
            }

            /// <summary>
            /// Base for every dongle product. Its constructor wires all shared features in one
            /// ApplyFeatureList call, and model subclasses may add more afterwards with further
            /// calls.
            /// </summary>
            protected abstract class Product : HIDV1CommandVerifyProduct
            {
                /// <summary>
                /// Report length handed to both the render EQ service and the Bluetooth feature, so
                /// both size their HID buffers the same way.
                /// </summary>
                private const int HID_LENGTH = 65;

                /// <summary>
                /// The data scale spans -6 to 6 (12 units) and the device scale spans 0 to 48 (48
                /// units). The render EQ service receives both ranges and does the conversion
                /// between them.
                /// </summary>
                private static readonly EQUALIZER_SCALER EQUALIZER_SCALER_INFO = new()
                {
                    MinDataScale = -6,
                    MaxDataScale = 6,
                    MinDeviceScale = 0,
                    MaxDeviceScale = 48,
                };
                /// <summary>
                /// Three noise gate thresholds spaced 6 dB apart (-40, -34, -28) pair with
                /// reductions of 40, 60 and 80. These values go only to AEMicDSPFeature, together
                /// with the literal 7.
                /// </summary>
                private static readonly MIC_DSP MIC_DSP_INFO = new()
                {
                    NoiseGateLow = -40.0f,
                    NoiseGateMid = -34.0f,
                    NoiseGateHigh = -28.0f,
                    ReductionLow = 40.0f,
                    ReductionMid = 60.0f,
                    ReductionHigh = 80.0f,
                    NoiseGateBaseDB = 30.0f,
                };

                /// <summary>
                /// Assigned in the constructor only after OnConnectionChanged exists, because that
                /// callback is passed in. It is protected so the X-series product can hand
                /// IsConnected to its host notifier.
                /// </summary>
                protected readonly QEService.Feature.MiscFeature.WirelessConnection.HIDV1            m_WirelessConnection;
                /// <summary>
                /// Created first in the constructor, because most features and the wireless device
                /// feature take it as a dependency.
                /// </summary>
                protected readonly RCDevice                            m_RCDevice;

                /// <summary>
                /// Both dials default to no action. The static array is shared by every product
                /// instance and given to the gesture feature as its default set.
                /// </summary>
                protected static readonly GESTURE_CONTROL_ITEM[] DEFAULT_GESTURE_VALUE =
                [
                    new()
                    {
                        eControl = GestureControlType.DIAL_1,
                        eAction = GestureActionType.NONE
                    },
                    new()
                    {
                        eControl = GestureControlType.DIAL_2,
                        eAction = GestureActionType.NONE
                    },
                ];

                /// <summary>
                /// The file names, footstep config, two version thresholds and RC category are what
                /// set the models apart; everything else is built the same way for each model.
                /// </summary>
                public Product(
                    USB_PRODUCT_BASE_INFO   baseInfo,
                    string                  hx3DEqFile,
                    string                  aeLimiterFile,
                    string                  footstepConfig,
                    int                     minVersionToSupportGesture,
                    int                     minVersionToSupportRenderEQ,
                    RCCategoryID            rcCategoryID
                    ): base(baseInfo)
                {
                    // Must be built before any feature that takes m_RCDevice. The features below
                    // rely on it not being null.
                    m_RCDevice = new RCDevice(m_BaseInfo.Device, m_MessageOwner, rcCategoryID, m_RCManager);

                    // Render and capture each get their own SEService. Every render-chain feature
                    // below shares spatialSoundSERender, and every capture-chain feature shares
                    // spatialSoundSECapture.
                    SEService spatialSoundSERender = new SEService();
                    SEService spatialSoundSECapture = new SEService();

                    // Used only as an argument to TalvitraX; nothing else holds a reference to it.
                    var hx3DSpatialEffect = new Hx3DSpatialEffect();

                    // Built here but added to the feature list only inside the render audio effect
                    // chain, next to the other SEService render features.
                    TalvitraX hx3d = new(
                        m_Profile,
                        m_MessageOwner,
                        m_RCDevice,
                        m_IPC,
                        hx3DSpatialEffect,
                        spatialSoundSERender,
                        hx3DEqFile);

                    // Render EQ talks to the device over HID. It also receives the render EQ
                    // version threshold here, and later gets every firmware version change through
                    // OnFirmwareVersionChanged.
                    QEService.Feature.TelinkEqFeature.Service renderEqFeature =
                        new(
                            m_IPC,
                            m_HID,
                            m_Profile,
                            m_MessageOwner,
                            m_RCDevice,
                            EQUALIZER_SCALER_INFO,
                            EqDefaultPresets.Q360_SERIES_DEFAULT_RENDER_EQ_PRESETS,
                            EqDefaultPresets.Q360_SERIES_DEFAULT_RENDER_EQ_PRESET,
                            EqDefaultPresets.Q360_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS,
                            HID_LENGTH,
                            minVersionToSupportRenderEQ
                            );
                    
                    
                    // Capture EQ works through the capture SEService rather than HID, and is the
                    // first child of the capture audio effect chain.
                    QEService.Feature.QuantumCaptureEqFeature.Service quantumCaptureFeature =
                        new(
                            m_IPC,
                            m_Profile,
                            m_MessageOwner,
                            m_RCDevice,
                            spatialSoundSECapture,
                            EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS,
                            EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET);

                    // Both support flags start without a value. They are set only from
                    // OnFirmwareVersionChanged, so they reflect nothing until a firmware version
                    // is reported.
                    SupportRenderEqualizer supportRenderEqualizer = new SupportRenderEqualizer(m_IPC);
                    SupportGesture supportGesture = new SupportGesture(m_IPC);


                    // The pre-reset hook runs OnFactoryReset, so the software-side EQ and profile
                    // state is cleared as part of the device factory reset.
                    FactoryReset.HIDV1      factoryReset =
                        new(
                            m_IPC,
                            m_HID
                            )
                        {
                            OnPreFactoryReset = OnFactoryReset,
                        };
                    // Resets both EQ services before restoring the profile's factory settings;
                    // reordering these calls changes which step runs last.
                    void OnFactoryReset()
                    {
                        renderEqFeature.Reset();
                        quantumCaptureFeature.Reset();
                        m_Profile.RestoreFactorySetting();
                    }

                    // One capture session object is shared by microphone state,
                    // CaptureDeviceFeature, SystemGain and AEMicDSPFeature, so they all see the
                    // same capture session.
                    CaptureSessionFeature captureSessionFeature = new CaptureSessionFeature();

                    // Read-only over HID; the product does not write microphone state through this
                    // feature.
                    QEService.Feature.MicrophoneFeature.State.ReadOnly.HIDV1 microphoneState =
                        new(
                            m_IPC,
                            m_HID,
                            captureSessionFeature,
                            m_RCDevice,
                            true    // mute in this product is corresponding to boom position
                            );

                    // Passed both to the wireless connection and, separately, into the feature
                    // list, so it is a dependency and a registered feature at the same time.
                    SystemPowerWakupMonitor powerEventMonitor =
                        new(
                            m_BaseInfo.Service,
                            m_HID
                            );
                    // Runs when the wireless connection reports a change. Only a byte that
                    // BYTE.Convert turns into true triggers work; a false value does nothing here.
                    void OnConnectionChanged(in byte connection)
                    {
                        // This check backs the null-forgiving operator used for
                        // ProductProfileSyncReady further down.
                        QE.Verify(m_BaseInfo.ProductManager != null);

                        if (BYTE.Convert(connection))
                        {
                            // FOTA completion is attempted before the delay and the HID refresh;
                            // the override below returns false unless HID is open and the link
                            // reports connected.
                            TryNotifyFOTAFinished();

                            //
                            // HX-27017 [Q360X Wired]-[FW]-Doesn't respond firmware state when pc enters sleep mode
                            //
                            // When notifying the "HID device ready" to software by device, 
                            // the device will sometimes reboot immediately (known issue).
                            // we have to wait for slient 50 or 100 ms before we can read
                            // the hid value from devcie.
                            //
                            Task.Delay(100).Wait();

                            // Runs only after the 100 ms Wait above, which blocks the thread that
                            // delivers this callback for the whole delay.
                            RefreshHIDCommand();

                            // Profile sync is signalled last, after the HID state has been
                            // refreshed.
                            m_BaseInfo.ProductManager!.ProductProfileSyncReady();
                        }
                    }
                    // Compares the version's MaxVersion against both thresholds. For example, on
                    // Q360 a MaxVersion below FWVersionConvert.GetVersion(3, 6, 5) notifies
                    // gesture as unsupported, and with XB's gesture threshold of 0 any
                    // non-negative MaxVersion notifies it as supported.
                    void OnFirmwareVersionChanged(in FIRMWARE_VERSION version)
                    {
                        supportRenderEqualizer.Notify(version.MaxVersion() >= minVersionToSupportRenderEQ);
                        supportGesture.Notify(version.MaxVersion() >= minVersionToSupportGesture);
                        renderEqFeature.OnFirmwareVersionChanged(in version);
                    }

                    // The readonly field is assigned here because its constructor needs
                    // OnConnectionChanged. It must exist before the feature list, which both lists
                    // it and passes it to RCWirelessDeviceCreateFeature.
                    m_WirelessConnection =
                        new(
                            m_IPC,
                            m_HID,
                            m_MessageOwner,
                            powerEventMonitor,
                            OnConnectionChanged
                            );

                    // Render effects are grouped under one RenderAudioEffectFeature on interface
                    // 0u and capture effects under one CaptureAudioEffectFeature on 2u, each
                    // sharing its own SEService. The firmware version feature receives 0 and
                    // OnFirmwareVersionChanged.
                    IFeature[] commonFeatures =
                    [
                        new RCWirelessDeviceCreateFeature(
                            m_RCManager,
                            m_RCDevice,
                            GetProductInfo(),
                            m_WirelessConnection
                            ),
                        new QEService.Feature.CardLayoutFeature.Service(
                            m_IPC,
                            m_Profile,
                            m_MessageOwner,
                            CardLayoutOrder.Q360_SERIES_DEFAULT_CARD_LAYOUT_ORDER,
                            CardLayoutOrderType.V1,
                            true
                            ),
                        microphoneState,

                        new QEService.Feature.MicrophoneFeature.GameChatBalance.ReadOnly.HIDV1(
                            m_IPC,
                            m_HID
                            ),
                        new QEService.Feature.MicrophoneFeature.SideTone.HIDV1(
                            m_IPC,
                            m_HID,
                            m_Profile,
                            m_MessageOwner,
                            m_RCDevice
                            ),
                        new AutoPowerOff.HIDV1(
                            m_IPC,
                            m_HID,
                            m_Profile,
                            m_MessageOwner
                            ),
                        new Battery.HIDV1(
                            m_IPC,
                            m_HID,
                            m_RCDevice
                            ),
                        // work around to refresh battery state when host cannot hear the pushed data.
                        new FunctionAvailable(
                            m_IPC
                            ),
                        new QEService.Feature.MiscFeature.FirmwareVersion.HIDV1(
                            m_IPC,
                            m_HID,
                            m_RCDevice,
                            0,
                            OnFirmwareVersionChanged
                            ),
                        new Bluetooth.HIDV1(
                            m_IPC,
                            m_HID,
                            HID_LENGTH
                            ),
                        new HIDV1GestureControl360Feature(
                            m_Profile,
                            m_MessageOwner,
                            m_IPC,
                            m_HID,
                            DEFAULT_GESTURE_VALUE
                            ),
                        supportRenderEqualizer,
                        supportGesture,
                        factoryReset,
                        renderEqFeature,
                        powerEventMonitor,
                        m_WirelessConnection,

                        new RenderAudioEffectFeature(
                            spatialSoundSERender,
                            m_BaseInfo.ProductManager.GetIPCService(),
                            0u,
                            [
                                new RenderAudioSpectrumFeature(
                                    m_IPC,
                                    spatialSoundSERender),
                                hx3d,
                                new RenderAEFootStepFeature(
                                    m_Profile,
                                    m_MessageOwner,
                                    m_IPC,
                                    spatialSoundSERender,
                                    m_FootstepManager,
                                    footstepConfig,
                                    m_BaseInfo.ProductType
                                ),
                                new RenderAELimiterFeature(
                                    spatialSoundSERender,
                                    aeLimiterFile),
                                new Controler(
                                    m_BaseInfo.Service.CrossControlManager,
                                    spatialSoundSERender
                                ),
                                new RenderStreamDumpFeature(
                                    m_IPC,
                                    spatialSoundSERender
                                ),
                                new RenderPlaybackSessionFeature(
                                    IsStartedUpgrade
                                ),
                                new GameRenderDevicePathFeature(
                                    m_IPC,
                                    m_RCDevice
                                    ),
                            ]
                        ),
                        new CaptureAudioEffectFeature(
                            spatialSoundSECapture,
                            m_BaseInfo.ProductManager.GetIPCService(),
                            2u,
                            [
                                quantumCaptureFeature,
                                new CaptureDeviceFeature(captureSessionFeature),
                                new SystemGain(
                                        m_Profile,
                                        m_MessageOwner,
                                        m_RCDevice,
                                        captureSessionFeature
                                        ),
                                new AEMicDSPFeature(
                                    m_Profile,
                                    m_MessageOwner,
                                    m_IPC,
                                    spatialSoundSECapture,
                                    captureSessionFeature,
                                    7,
                                    MIC_DSP_INFO),
                                new CaptureStreamDumpFeature(
                                    m_IPC,
                                    spatialSoundSECapture
                                ),
                                new CaptureDevicePathFeature(
                                    m_IPC
                                    )
                            ]
                        ),
                        new GameDefaultDeviceFeature(
                            2u
                            ),
                    ];
                    // Applies the base list first; model and X-series constructors run after this
                    // and add their own lists with more ApplyFeatureList calls.
                    ApplyFeatureList(commonFeatures);
                }

                /// <summary>
                /// Short-circuits: the base notification runs only when HID is open and the link is
                /// connected; otherwise the method returns false without calling it.
                /// </summary>
                protected override bool TryNotifyFOTAFinished()
                {
                    bool handled =
                        m_HID.IsOpened() &&
                        m_WirelessConnection.IsConnected() &&
                        base.TryNotifyFOTAFinished();
                    return handled;
                }
            }
        }

        /// <summary>
        /// Wired headset factory built on RawUSBProductFactory. It follows the same bind, unbind,
        /// create and destroy pattern as the dongle base, and also keeps a product type string.
        /// </summary>
        public class ProductQ360SeriesHeadset : RawUSBProductFactory
        {
            /// <summary>
            /// Written into the base info by NewProduct; it differs from the FOTA product name, for
            /// example "Q360Headset" versus "Q360".
            /// </summary>
            private string                  _productType;
            /// <summary>
            /// As in the dongle base, its single hardware ID supplies the VID/PID for unbinding,
            /// creation and the base info.
            /// </summary>
            private PRODUCT_FOTA_CONFIG     _productFotaConfig;

            /// <summary>
            /// Stores both values only; nothing touches the manager until OnRegister.
            /// </summary>
            public ProductQ360SeriesHeadset(
                ProductManager  manager,
                string          productType,
                PRODUCT_FOTA_CONFIG productFotaConfig
                ) : base(manager)
            {
                _productType = productType;
                _productFotaConfig = productFotaConfig;
            }

            /// <summary>
            /// Binds with the full chip group config, the same as the dongle factory.
            /// </summary>
            public override void OnRegister()
            {
                m_Manager.BindProduct(
                    _productFotaConfig.ProductName,
                    _productFotaConfig.ChipGroupConfig
                    );
            }
            /// <summary>
            /// Unbinds by name plus the single VID/PID; the Verify protects the index-0 access.
            /// </summary>
            public override void OnUnregister()
            {
                QE.Verify(_productFotaConfig.ChipGroupConfig.HardwareIDList.Count == 1);

                m_Manager.UnbindProduct(
                    _productFotaConfig.ProductName,
                    _productFotaConfig.ChipGroupConfig.HardwareIDList[0].VID,
                    _productFotaConfig.ChipGroupConfig.HardwareIDList[0].PID
                    );
            }

            /// <summary>
            /// Creates the device for the one configured VID/PID and returns whether that
            /// succeeded.
            /// </summary>
            protected override bool OnStart()
            {
                QE.Verify(_productFotaConfig.ChipGroupConfig.HardwareIDList.Count == 1);

                return Create(
                    _productFotaConfig.ChipGroupConfig.HardwareIDList[0].VID,
                    _productFotaConfig.ChipGroupConfig.HardwareIDList[0].PID
                    );
            }
            /// <summary>
            /// Releases what OnStart created.
            /// </summary>
            protected override void OnStop()
            {
                Destroy();
            }

            /// <summary>
            /// Fills the info with the product type, VID/PID, USB connection and WIRED type, then
            /// passes the FOTA product name, not the product type, to the product. For Q360Headset
            /// the info gets "Q360Headset" and the product gets "Q360".
            /// </summary>
            protected override BaseProduct NewProduct(
                USB_PRODUCT_BASE_INFO   info
                )
            {
                QE.Verify(_productFotaConfig.ChipGroupConfig.HardwareIDList.Count == 1);
                info.SetData(
                    _productType,
                    _productFotaConfig.ChipGroupConfig.HardwareIDList[0].VID,
                    _productFotaConfig.ChipGroupConfig.HardwareIDList[0].PID,
                    DeviceConnectType.USB,
                    (uint)USBConnectType.WIRED
                    );

                return new Product(info, _productFotaConfig.ProductName);
            }

            /// <summary>
            /// Its shown overrides only track which HID path has been verified, and mark the device
            /// ready or not ready for FOTA.
            /// </summary>
            protected class Product : RawHIDV1Product
            {
                /// <summary>
                /// Holds the fotaProductName constructor argument, which GetFOTAProductType
                /// returns.
                /// </summary>
                private string          _productType;

                public Product(
                    USB_PRODUCT_BASE_INFO   baseInfo,
                    string                  fotaProductName
                    ) : base(baseInfo)
                {
                    _productType = fotaProductName;
                }

                public override string GetFOTAProductType() => _productType;

                /// <summary>
                /// Calls the base first, then opens the HID device only long enough to verify it. A
                /// failed Open does nothing further, and a failed Verify closes the device without
                /// recording a path or signalling readiness.
                /// </summary>
                protected override void OnHIDDeviceConnected(
                    string hidDeviceID,
                    uint mediaInterface,
                    ushort usagePage,
                    ushort usage)
                {
                    base.OnHIDDeviceConnected(hidDeviceID, mediaInterface, usagePage, usage);

                    // The HID object must exist and be closed on entry; the Close below keeps the
                    // second condition true for the next connection.
                    QE.Verify(m_HID != null);
                    QE.Verify(!m_HID.IsOpened());

                    if (m_HID.Open(hidDeviceID))
                    {
                        if (m_HID.Verify())
                        {
                            // The path is recorded only after a successful Verify, so the
                            // disconnect handler reacts only to a verified device.
                            m_DevicePath = hidDeviceID;

                            FOTADeviceReady();
                        }

                        // Runs whether or not Verify passed, so the handle is never held open
                        // between events.
                        m_HID.Close();
                    }
                }
                
                /// <summary>
                /// Calls the base first, then clears readiness only when the departing ID equals
                /// the recorded path; disconnects of other HID IDs are ignored.
                /// </summary>
                protected override void OnHIDDeviceDisconnected(string hidDeviceID)
                {
                    base.OnHIDDeviceDisconnected(hidDeviceID);

                    if (m_DevicePath == hidDeviceID)
                    {
                        // Cleared before FOTADeviceNotReady, so a repeated disconnect for the same
                        // ID no longer matches.
                        m_DevicePath = string.Empty;

                        FOTADeviceNotReady(hidDeviceID);
                    }
                }
            }
        }
        /// <summary>
        /// Adds nothing at the factory level; all of its extra behaviour is in its nested Product.
        /// </summary>
        public abstract class ProductQ360XSeries : ProductQ360Series
        {
            protected ProductQ360XSeries(
                ProductManager  manager,
                PRODUCT_FOTA_CONFIG productFotaConfig
                ) : base(manager, productFotaConfig)
            {

            }
            /// <summary>
            /// Declared with new, so it hides the base nested Product; X and XB model products
            /// derive from this one.
            /// </summary>
            protected new class Product : ProductQ360Series.Product
            {
                /// <summary>
                /// Sends the firmware-upgrade-success notification to the host application after
                /// FOTA completion is handled.
                /// </summary>
                protected readonly QEService.Feature.MiscFeature.HostApplicationNotify.HIDV1          m_HostApplicationNotify;

                public Product(
                    USB_PRODUCT_BASE_INFO   baseInfo,
                    string                  hx3DEqFile,
                    string                  aeLimiterFile,
                    string                  footstepConfig,
                    int                     minVersionToSupportGesture,
                    int                     minVersionToSupportRenderEQ,
                    RCCategoryID            rcCategoryID
                    ): base(
                        baseInfo,
                        hx3DEqFile,
                        aeLimiterFile,
                        footstepConfig,
                        minVersionToSupportGesture,
                        minVersionToSupportRenderEQ,
                        rcCategoryID
                        )
                {
                    // IsConnected is passed as a method group. This works because the base
                    // constructor has already assigned m_WirelessConnection before this body runs.
                    m_HostApplicationNotify =
                        new(
                            m_IPC,
                            m_HID,
                            m_WirelessConnection.IsConnected,
                            HostApplicationNotification.FIRMWARE_UPGRADE_SUCCESS
                            );

                    // Applied after the base feature list, so the notifier is registered last.
                    IFeature[] featuresQ360XSeries =
                    [
                        m_HostApplicationNotify,
                    ];
                    ApplyFeatureList(featuresQ360XSeries);
                }

                /// <summary>
                /// Calls the base check first, which needs an open HID and a connected link. The
                /// host notification is tried only when the base reports the FOTA completion as
                /// handled, and that result is returned unchanged.
                /// </summary>
                protected override bool TryNotifyFOTAFinished()
                {
                    bool handled = base.TryNotifyFOTAFinished();
                    if (handled)
                    {
                        m_HostApplicationNotify.TryNotify();
                    }
                    return handled;
                }
            }
        }
        /// <summary>
        /// Q360 dongle model. It is the only model here whose Product adds DeviceColor on top of
        /// the shared features.
        /// </summary>
        public class Q360 : ProductQ360Series
        {
            /// <summary>
            /// Holds one hardware ID, as the factory Verify calls require, and one wireless TX chip
            /// config with value 100. The DFU ID 8470 is the same value as Q360DFU.PRODUCT_ID.
            /// </summary>
            private static readonly PRODUCT_FOTA_CONFIG FOTA_CONFIG = new()
            {
                ProductName = "Q360",
                ChipGroupConfig = new()
                {
                    HardwareIDList = new List<VID_PID>(1)
                    {
                        new(3787, 8469)
                    },
                    HardwareIDInDfu = new(3787, 8470),
                    ChipGroupType = ChipGroupType.CHIP_DONGLE,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = "QUANTUM 360",
                    ChipConfigs =
                    [
                        new(
                            QEQFP.FirmwareTypeValue.USB_WIRELESS_TX,
                            100,
                            "q360_dongle_tlnk",
                            "bin"
                        ),
                    ]         
                },
            };
            /// <summary>
            /// The render spatial EQ file and limiter file are model-specific. Gesture needs
            /// firmware 3.6.5 and render EQ needs 2.3.2, in the three-part form passed to
            /// FWVersionConvert.GetVersion.
            /// </summary>
            private static readonly string HX3D_PATH = UtilPath.GetHX3DPath("EqConfig-Q360.xml");
            private const            string AE_LIMITER_FILE = "QELimiter-Q360.xml";
            private static readonly  int    MIN_VERSION_TO_SUPPORT_GESTURE     = FWVersionConvert.GetVersion(3, 6, 5);
            private static readonly  int    MIN_VERSION_TO_SUPPORT_RENDER_EQ   = FWVersionConvert.GetVersion(2, 3, 2);

            public Q360(ProductManager manager) : base(manager, FOTA_CONFIG) { }

            /// <summary>
            /// The literal VID/PID repeat the FOTA_CONFIG hardware ID, so the two must be changed
            /// together. The device is typed as a dongle with a wireless TX connection.
            /// </summary>
            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                info.SetData(
                    "Q360",
                    3787,
                    8469,
                    DeviceConnectType.DONGLE,
                    (uint)USBConnectType.WIRELESS_TX
                    );

                return new Product(info);
            }
            /// <summary>
            /// Passes this model's files, footstep config, thresholds and RC category into the
            /// shared constructor.
            /// </summary>
            protected class Product : ProductQ360Series.Product
            {
                public Product(USB_PRODUCT_BASE_INFO baseInfo)
                    : base(
                        baseInfo,
                        HX3D_PATH,
                        AE_LIMITER_FILE,
                        ProductAEFootStepConfig.Q360,
                        MIN_VERSION_TO_SUPPORT_GESTURE,
                        MIN_VERSION_TO_SUPPORT_RENDER_EQ,
                        RCCategoryID.QUANTUM_360
                    )
                {
                    // Added after the base list, so device color is registered after the shared
                    // features.
                    IFeature[] featuresQ360Series =
                    [
                        new DeviceColor.HIDV1(
                            m_IPC,
                            m_HID,
                            m_RCDevice
                        ),
                    ];
                    ApplyFeatureList(featuresQ360Series);
                }
            }
        }
        /// <summary>
        /// Wired headset factory for Q360; it differs from the other headset factories only in its
        /// type string and FOTA config.
        /// </summary>
        public class Q360Headset : ProductQ360SeriesHeadset
        {
            private const string PRODUCT_TYPE = "Q360Headset";
            /// <summary>
            /// Shares ProductName "Q360" with the dongle config but has its own hardware ID, its
            /// own DFU ID (8468, the same value as Q360HeadsetDFU.PRODUCT_ID) and a USB_WIRED chip
            /// config.
            /// </summary>
            private static readonly PRODUCT_FOTA_CONFIG FOTA_CONFIG = new()
            {
                ProductName = "Q360",
                ChipGroupConfig = new()
                {
                    HardwareIDList = new List<VID_PID>(1)
                    {
                        new(3787, 8467)
                    },
                    HardwareIDInDfu = new(3787, 8468),
                    ChipGroupType = ChipGroupType.CHIP_HEADSET,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = "QUANTUM 360",
                    ChipConfigs =
                    [
                        new(
                            QEQFP.FirmwareTypeValue.USB_WIRED,
                            100,
                            "q360_headset_tlnk",
                            "bin"
                        ),
                    ]         
                },
            };

            /// <summary>
            /// Passes PRODUCT_TYPE as the info type; FOTA_CONFIG.ProductName becomes the FOTA
            /// product name.
            /// </summary>
            public Q360Headset(ProductManager manager) : base(manager, PRODUCT_TYPE, FOTA_CONFIG) { }
        }
        /// <summary>
        /// Q360P dongle model; it uses the shared feature list with no extra features.
        /// </summary>
        public class Q360P : ProductQ360Series
        {
            /// <summary>
            /// Single hardware ID and single wireless TX chip config. The DFU ID 8365 is the same
            /// value as Q360PDFU.PRODUCT_ID.
            /// </summary>
            private static readonly PRODUCT_FOTA_CONFIG FOTA_CONFIG = new()
            {
                ProductName = "Q360P",
                ChipGroupConfig = new()
                {
                    HardwareIDList = new List<VID_PID>(1)
                    {
                        new(3787, 8363)
                    },
                    HardwareIDInDfu = new(3787, 8365),
                    ChipGroupType = ChipGroupType.CHIP_DONGLE,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = "QUANTUM 360P",
                    ChipConfigs =
                    [
                        new(
                            QEQFP.FirmwareTypeValue.USB_WIRELESS_TX,
                            100,
                            "q360p_dongle_tlnk",
                            "bin"
                        ),
                    ]         
                },
            };
            /// <summary>
            /// Model-specific EQ and limiter files, with the same 3.6.5 and 2.3.2 thresholds as
            /// Q360.
            /// </summary>
            private static readonly string HX3D_PATH = UtilPath.GetHX3DPath("EqConfig-Q360P.xml");
            private const            string AE_LIMITER_FILE = "QELimiter-Q360P.xml";
            private static readonly  int    MIN_VERSION_TO_SUPPORT_GESTURE     = FWVersionConvert.GetVersion(3, 6, 5);
            private static readonly  int    MIN_VERSION_TO_SUPPORT_RENDER_EQ   = FWVersionConvert.GetVersion(2, 3, 2);

            public Q360P(ProductManager manager) : base(manager, FOTA_CONFIG) { }

            /// <summary>
            /// The VID/PID literals must match the FOTA_CONFIG hardware ID.
            /// </summary>
            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                info.SetData(
                    "Q360P",
                    3787,
                    8363,
                    DeviceConnectType.DONGLE,
                    (uint)USBConnectType.WIRELESS_TX
                    );

                return new Product(info);
            }
            /// <summary>
            /// Its constructor body is empty, so the model gets exactly the features from the
            /// shared base.
            /// </summary>
            protected class Product : ProductQ360Series.Product
            {
                public Product(USB_PRODUCT_BASE_INFO baseInfo)
                    : base(
                        baseInfo,
                        HX3D_PATH,
                        AE_LIMITER_FILE,
                        ProductAEFootStepConfig.Q360P,
                        MIN_VERSION_TO_SUPPORT_GESTURE,
                        MIN_VERSION_TO_SUPPORT_RENDER_EQ,
                        RCCategoryID.QUANTUM_360P
                    ) { }
            }
        }
        /// <summary>
        /// Wired headset factory for Q360P.
        /// </summary>
        public class Q360PHeadset : ProductQ360SeriesHeadset
        {
            private const string PRODUCT_TYPE = "Q360PHeadset";
            /// <summary>
            /// The DFU ID 8366 is the same value as Q360PHeadsetDFU.PRODUCT_ID.
            /// </summary>
            private static readonly PRODUCT_FOTA_CONFIG FOTA_CONFIG = new()
            {
                ProductName = "Q360P",
                ChipGroupConfig = new()
                {
                    HardwareIDList = new List<VID_PID>(1)
                    {
                        new(3787, 8364)
                    },
                    HardwareIDInDfu = new(3787, 8366),
                    ChipGroupType = ChipGroupType.CHIP_HEADSET,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = "QUANTUM 360P",
                    ChipConfigs =
                    [
                        new(
                            QEQFP.FirmwareTypeValue.USB_WIRED,
                            100,
                            "q360p_headset_tlnk",
                            "bin"
                        ),
                    ]         
                },
            };

            /// <summary>
            /// The product type "Q360PHeadset" goes into the info, while "Q360P" serves as the FOTA
            /// name.
            /// </summary>
            public Q360PHeadset(ProductManager manager) : base(manager, PRODUCT_TYPE, FOTA_CONFIG) { }
        }
        /// <summary>
        /// Q360X dongle model; it derives from the X-series base, so it gets the host application
        /// notifier.
        /// </summary>
        public class Q360X : ProductQ360XSeries
        {
            /// <summary>
            /// Unlike the Q360 and Q360P dongles, it lists two chip configs, a wireless TX chip and
            /// a dongle MCU, each with 50 where single-chip configs use 100. The DFU ID 8359
            /// matches Q360XDFU.PRODUCT_ID.
            /// </summary>
            private static readonly PRODUCT_FOTA_CONFIG FOTA_CONFIG = new()
            {
                ProductName = "Q360X",
                ChipGroupConfig = new()
                {
                    HardwareIDList = new List<VID_PID>(1)
                    {
                        new(3787, 8357)
                    },
                    HardwareIDInDfu = new(3787, 8359),
                    ChipGroupType = ChipGroupType.CHIP_DONGLE,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = "QUANTUM 360X",
                    ChipConfigs =
                    [
                        new(
                            QEQFP.FirmwareTypeValue.USB_WIRELESS_TX,
                            50,
                            "q360x_dongle_tlnk",
                            "bin"
                        ),
                        new(
                            QEQFP.FirmwareTypeValue.DONGLE_MCU,
                            50,
                            "q360x_dongle_xbox_tlnk",
                            "bin"
                        )
                    ]         
                },
            };
            /// <summary>
            /// Uses its own EQ and limiter files with the same 3.6.5 and 2.3.2 thresholds.
            /// </summary>
            private static readonly string HX3D_PATH = UtilPath.GetHX3DPath("EqConfig-Q360X.xml");
            private const            string AE_LIMITER_FILE = "QELimiter-Q360X.xml";
            private static readonly  int    MIN_VERSION_TO_SUPPORT_GESTURE     = FWVersionConvert.GetVersion(3, 6, 5);
            private static readonly  int    MIN_VERSION_TO_SUPPORT_RENDER_EQ   = FWVersionConvert.GetVersion(2, 3, 2);

            public Q360X(ProductManager manager) : base(manager, FOTA_CONFIG) { }

            /// <summary>
            /// The VID/PID literals repeat the FOTA_CONFIG hardware ID.
            /// </summary>
            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                info.SetData(
                    "Q360X",
                    3787,
                    8357,
                    DeviceConnectType.DONGLE,
                    (uint)USBConnectType.WIRELESS_TX
                    );

                return new Product(info);
            }

            /// <summary>
            /// Derives from the X-series Product, so the host notifier is applied after the shared
            /// list.
            /// </summary>
            protected class Product : ProductQ360XSeries.Product
            {
                public Product(USB_PRODUCT_BASE_INFO baseInfo)
                    : base(
                        baseInfo,
                        HX3D_PATH,
                        AE_LIMITER_FILE,
                        ProductAEFootStepConfig.Q360X,
                        MIN_VERSION_TO_SUPPORT_GESTURE,
                        MIN_VERSION_TO_SUPPORT_RENDER_EQ,
                        RCCategoryID.QUANTUM_360X
                    ) { }
            }
        }
        /// <summary>
        /// Wired headset factory for Q360X.
        /// </summary>
        public class Q360XHeadset : ProductQ360SeriesHeadset
        {
            private const string PRODUCT_TYPE = "Q360XHeadset";
            /// <summary>
            /// Single USB_WIRED chip config with 100. The DFU ID 8360 matches
            /// Q360XHeadsetDFU.PRODUCT_ID.
            /// </summary>
            private static readonly PRODUCT_FOTA_CONFIG FOTA_CONFIG = new()
            {
                ProductName = "Q360X",
                ChipGroupConfig = new()
                {
                    HardwareIDList = new List<VID_PID>(1)
                    {
                        new(3787, 8358)
                    },
                    HardwareIDInDfu = new(3787, 8360),
                    ChipGroupType = ChipGroupType.CHIP_HEADSET,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = "QUANTUM 360X",
                    ChipConfigs =
                    [
                        new(
                            QEQFP.FirmwareTypeValue.USB_WIRED,
                            100,
                            "q360x_headset_tlnk",
                            "bin"
                        ),
                    ]         
                },
            };

            /// <summary>
            /// The type is "Q360XHeadset" and the FOTA name is "Q360X".
            /// </summary>
            public Q360XHeadset(ProductManager manager) : base(manager, PRODUCT_TYPE, FOTA_CONFIG) { }
        }
        /// <summary>
        /// Q360XB dongle model on the X-series base. It reuses the Q360X spatial EQ file but has
        /// its own limiter file.
        /// </summary>
        public class Q360XB : ProductQ360XSeries
        {
            /// <summary>
            /// Two chip configs with 50 each, like Q360X. The DFU ID 8516 matches
            /// Q360XBDFU.PRODUCT_ID.
            /// </summary>
            private static readonly PRODUCT_FOTA_CONFIG FOTA_CONFIG = new()
            {
                ProductName = "Q360XB",
                ChipGroupConfig = new()
                {
                    HardwareIDList = new List<VID_PID>(1)
                    {
                        new(3787, 8514)
                    },
                    HardwareIDInDfu = new(3787, 8516),
                    ChipGroupType = ChipGroupType.CHIP_DONGLE,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = "QUANTUM 360XB",
                    ChipConfigs =
                    [
                        new(
                            QEQFP.FirmwareTypeValue.USB_WIRELESS_TX,
                            50,
                            "q360xb_dongle_tlnk",
                            "bin"
                        ),
                        new(
                            QEQFP.FirmwareTypeValue.DONGLE_MCU,
                            50,
                            "q360xb_dongle_xbox_tlnk",
                            "bin"
                        )
                    ]         
                },
            };
            /// <summary>
            /// Points at EqConfig-Q360X.xml rather than a file of its own, so changing that file
            /// affects both the X and XB models.
            /// </summary>
            private static readonly string HX3D_PATH = UtilPath.GetHX3DPath("EqConfig-Q360X.xml");
            private const            string AE_LIMITER_FILE = "QELimiter-Q360XB.xml";
            /// <summary>
            /// A threshold of 0 makes OnFirmwareVersionChanged report gesture as supported for any
            /// non-negative MaxVersion.
            /// </summary>
            private static readonly  int    MIN_VERSION_TO_SUPPORT_GESTURE     = 0;
            private static readonly  int    MIN_VERSION_TO_SUPPORT_RENDER_EQ   = FWVersionConvert.GetVersion(2, 3, 2);

            public Q360XB(
                ProductManager manager
            ) : base(
                manager,
                FOTA_CONFIG
            ) { }

            /// <summary>
            /// The VID/PID literals repeat the FOTA_CONFIG hardware ID.
            /// </summary>
            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                info.SetData(
                    "Q360XB",
                    3787,
                    8514,
                    DeviceConnectType.DONGLE,
                    (uint)USBConnectType.WIRELESS_TX
                    );

                return new Product(info);
            }

            /// <summary>
            /// Passes XB's files, its footstep config and its RC category into the X-series
            /// constructor.
            /// </summary>
            protected class Product : ProductQ360XSeries.Product
            {
                public Product(
                    USB_PRODUCT_BASE_INFO baseInfo
                    ) : base(
                        baseInfo,
                        HX3D_PATH,
                        AE_LIMITER_FILE,
                        ProductAEFootStepConfig.Q360XB,
                        MIN_VERSION_TO_SUPPORT_GESTURE,
                        MIN_VERSION_TO_SUPPORT_RENDER_EQ,
                        RCCategoryID.QUANTUM_360XB
                        ) { }
            }
        }
        /// <summary>
        /// Wired headset factory for Q360XB.
        /// </summary>
        public class Q360XBHeadset : ProductQ360SeriesHeadset
        {
            private const string PRODUCT_TYPE = "Q360XBHeadset";
            /// <summary>
            /// The DFU ID 8518 matches Q360XBHeadsetDFU.PRODUCT_ID.
            /// </summary>
            private static readonly PRODUCT_FOTA_CONFIG FOTA_CONFIG = new()
            {
                ProductName = "Q360XB",
                ChipGroupConfig = new()
                {
                    HardwareIDList = new List<VID_PID>(1)
                    {
                        new(3787, 8517)
                    },
                    HardwareIDInDfu = new(3787, 8518),
                    ChipGroupType = ChipGroupType.CHIP_HEADSET,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = "QUANTUM 360XB",
                    ChipConfigs =
                    [
                        new(
                            QEQFP.FirmwareTypeValue.USB_WIRED,
                            100,
                            "q360xb_headset_tlnk",
                            "bin"
                            ),
                    ]
                },
            };

            /// <summary>
            /// The type is "Q360XBHeadset" and the FOTA name is "Q360XB".
            /// </summary>
            public Q360XBHeadset(ProductManager manager) : base(manager, PRODUCT_TYPE, FOTA_CONFIG) { }
        }

        /// <summary>
        /// DFU factories pass a DFU product name, the FOTA product name, VID/PID and a connection
        /// type to DFUProductFactory. Dongle DFUs use DONGLE and headset DFUs use USB.
        /// </summary>
        public class Q360DFU : DFUProductFactory
        {
            private const string PRODUCT_NAME = "Q360DFU";
            /// <summary>
            /// 0x0ECB is the same value as the decimal 3787 used as the VID in the FOTA configs.
            /// </summary>
            public const ushort VENDOR_ID = 0x0ECB;
            /// <summary>
            /// Equals the HardwareIDInDfu PID in Q360's dongle FOTA config.
            /// </summary>
            public const ushort PRODUCT_ID = 8470;
            /// <summary>
            /// The second string must equal the matching FOTA config's ProductName, here "Q360".
            /// </summary>
            public Q360DFU(ProductManager manager) : base(manager,
                PRODUCT_NAME,
                "Q360",
                VENDOR_ID,
                PRODUCT_ID,
                DeviceConnectType.DONGLE
                ) { }
        }
        /// <summary>
        /// DFU factory for the Q360 wired headset; the connection type is USB rather than DONGLE.
        /// </summary>
        public class Q360HeadsetDFU : DFUProductFactory
        {
            private const string PRODUCT_NAME = "Q360HeadsetDFU";
            public const ushort VENDOR_ID = 0x0ECB;
            /// <summary>
            /// Equals HardwareIDInDfu in Q360Headset's FOTA config.
            /// </summary>
            public const ushort PRODUCT_ID = 8468;
            public Q360HeadsetDFU(ProductManager manager) : base(manager,
                PRODUCT_NAME,
                "Q360",
                VENDOR_ID,
                PRODUCT_ID,
                DeviceConnectType.USB
                ) { }
        }
        /// <summary>
        /// DFU factory for the Q360P dongle, tied to the FOTA name "Q360P".
        /// </summary>
        public class Q360PDFU : DFUProductFactory
        {
            private const string PRODUCT_NAME = "Q360PDFU";
            public const ushort VENDOR_ID = 0x0ECB;
            /// <summary>
            /// Equals HardwareIDInDfu in Q360P's FOTA config.
            /// </summary>
            public const ushort PRODUCT_ID = 8365;
            public Q360PDFU(ProductManager manager) : base(manager,
                PRODUCT_NAME,
                "Q360P",
                VENDOR_ID,
                PRODUCT_ID,
                DeviceConnectType.DONGLE
                ) { }
        }
        /// <summary>
        /// DFU factory for the Q360P wired headset.
        /// </summary>
        public class Q360PHeadsetDFU : DFUProductFactory
        {
            private const string PRODUCT_NAME = "Q360PHeadsetDFU";
            public const ushort VENDOR_ID = 0x0ECB;
            /// <summary>
            /// Equals HardwareIDInDfu in Q360PHeadset's FOTA config.
            /// </summary>
            public const ushort PRODUCT_ID = 8366;
            public Q360PHeadsetDFU(ProductManager manager) : base(manager,
                PRODUCT_NAME,
                "Q360P",
                VENDOR_ID,
                PRODUCT_ID,
                DeviceConnectType.USB
                ) { }
        }
        /// <summary>
        /// DFU factory for the Q360X dongle.
        /// </summary>
        public class Q360XDFU : DFUProductFactory
        {
            private const string PRODUCT_NAME = "Q360XDFU";
            public const ushort VENDOR_ID = 0x0ECB;
            /// <summary>
            /// Equals HardwareIDInDfu in Q360X's FOTA config.
            /// </summary>
            public const ushort PRODUCT_ID = 8359;
            public Q360XDFU(ProductManager manager) : base(manager,
                PRODUCT_NAME,
                "Q360X",
                VENDOR_ID,
                PRODUCT_ID,
                DeviceConnectType.DONGLE
                ) { }
        }
        /// <summary>
        /// DFU factory for the Q360X wired headset.
        /// </summary>
        public class Q360XHeadsetDFU : DFUProductFactory
        {
            private const string PRODUCT_NAME = "Q360XHeadsetDFU";
            public const ushort VENDOR_ID = 0x0ECB;
            /// <summary>
            /// Equals HardwareIDInDfu in Q360XHeadset's FOTA config.
            /// </summary>
            public const ushort PRODUCT_ID = 8360;
            public Q360XHeadsetDFU(ProductManager manager) : base(manager,
                PRODUCT_NAME,
                "Q360X",
                VENDOR_ID,
                PRODUCT_ID,
                DeviceConnectType.USB
                ) { }
        }
        /// <summary>
        /// DFU factory for the Q360XB dongle.
        /// </summary>
        public class Q360XBDFU : DFUProductFactory
        {
            private const string PRODUCT_NAME = "Q360XBDFU";
            public const ushort VENDOR_ID = 0x0ECB;
            /// <summary>
            /// Equals HardwareIDInDfu in Q360XB's FOTA config.
            /// </summary>
            public const ushort PRODUCT_ID = 8516;
            public Q360XBDFU(ProductManager manager) : base(manager,
                PRODUCT_NAME,
                "Q360XB",
                VENDOR_ID,
                PRODUCT_ID,
                DeviceConnectType.DONGLE
                ) { }
        }
        /// <summary>
        /// DFU factory for the Q360XB wired headset.
        /// </summary>
        public class Q360XBHeadsetDFU : DFUProductFactory
        {
            private const string PRODUCT_NAME = "Q360XBHeadsetDFU";
            public const ushort VENDOR_ID = 0x0ECB;
            /// <summary>
            /// Equals HardwareIDInDfu in Q360XBHeadset's FOTA config.
            /// </summary>
            public const ushort PRODUCT_ID = 8518;
            public Q360XBHeadsetDFU(ProductManager manager) : base(manager,
                PRODUCT_NAME,
                "Q360XB",
                VENDOR_ID,
                PRODUCT_ID,
                DeviceConnectType.USB
                ) { }
        }
    }
}
