/*
 * Builds the device factories and runtime products for a family of wireless headsets. Each model
 * appears as three USB identities: a dongle, the headset itself and a calibration device. The
 * dongle product assembles the full feature set in ProductQ910.Product. The headset product only
 * tracks the HID interface used for firmware update. The calibration product records its audio
 * endpoint paths and opens its HID interface. When calibration mode is turned on, the dongle
 * product subscribes to the calibration product by name, and once that product is ready it passes
 * the calibration product's render and capture paths to two calibration properties; turning the
 * mode off unsubscribes and stops calibration.
 */
#define QE_DEBUG_L1

using System.Collections.Generic;

namespace QEService
{
    internal partial class Q910Series
    {
        public Q910Series()
        {
        }


        public abstract partial class ProductQ910 : USBProductFactory
        {
            private const string RENDER_PATH_SUFFIX = "RENDER";
            private const string CAPTURE_PATH_SUFFIX = "CAPTURE";
            /// <summary>
            /// Handed to the lighting service as its send interval in milliseconds.
            /// </summary>
            protected const uint LIGHT_SEND_INTERVAL_MS = 30u;


            /// <summary>
            /// Audio effect registrations per media interface. MI 0 is the render endpoint, with
            /// both stream and endpoint effects. MI 2 is the capture endpoint, with only an
            /// endpoint effect; its stream effect is left unset. These MI values equal the 0u and
            /// 2u given to the render and capture effect features in Product's constructor.
            /// </summary>
            private readonly QEService.Platform.Windows.USB_DEVICE_EFFECT[] AudioEffects = new QEService.Platform.Windows.USB_DEVICE_EFFECT[]
            {
              new QEService.Platform.Windows.USB_DEVICE_EFFECT
              {
                  MI = 0,
                  AudioType = QEService.Platform.Windows.AudioType.RENDER,
                  Effect = new QEService.Platform.Windows.Effect
                  {
                      m_pStreamEffect = "{3609DE9C-0BBC-A237-7213-043879A7FCA2}",
                      m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}"
                  }
              },
              new QEService.Platform.Windows.USB_DEVICE_EFFECT
              {
                  MI = 2,
                  AudioType = QEService.Platform.Windows.AudioType.CAPTURE,
                  Effect = new QEService.Platform.Windows.Effect
                  {
                      m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}"
                  }
              }
            };


            protected ProductQ910(ProductManager manager) : base(manager)
            {
            }


            /// <summary>
            /// Returns the shared AudioEffects array itself, not a copy.
            /// </summary>
            public override QEService.Platform.Windows.USB_DEVICE_EFFECT[] GetAudioEffects()
            {
                return AudioEffects;
            }
            

            /// <summary>
            /// The factory keeps no state of its own, so stopping only calls Destroy.
            /// </summary>
            protected override void OnStop()
            {
                Destroy();
            }


            protected abstract partial class Product : USBProductFactory.HIDV1UsagePageVerifyProduct, IProductListener
            {
                /// <summary>
                /// Set only in OnProductReady. Cleared by OnProductNotReady or by calibration mode
                /// OFF. StopCalibration is sent only while it is true.
                /// </summary>
                private bool m_bIsCalibrating;
                /// <summary>
                /// Calibration product handed over in OnProductReady. Set to null when the mode
                /// goes OFF during calibration. OnProductNotReady leaves it in place and still
                /// reads its paths.
                /// </summary>
                private Q910Series.ProductQ910Calibration.Product m_pCalibrationProduct;
                /// <summary>
                /// Kept as a field, as well as being in the feature list, so the listener callbacks
                /// can mark it Ready or NotReady with the calibration product's capture path.
                /// </summary>
                protected readonly QEService.Feature.AudioFeature.CalibrationCaptureDevice m_CalibrationCaptureDeviceProp;
                /// <summary>
                /// Same role as the capture property, for the calibration product's render path.
                /// </summary>
                protected readonly QEService.Feature.AudioFeature.CalibrationRenderDevice m_CalibrationRenderDeviceProp;
                /// <summary>
                /// Kept as a field so TryNotifyFOTAFinished and derived constructors can query
                /// IsConnected on the same instance that is in the feature list.
                /// </summary>
                protected readonly QEService.Feature.MiscFeature.WirelessConnection.HIDV1 m_WirelessConnection;
                /// <summary>
                /// Name used to subscribe to and unsubscribe from the calibration product. The Q910
                /// dongle passes Q910Calibration, the same string the Q910Calibration factory sets
                /// as its product type.
                /// </summary>
                private readonly string m_CalibrationProductName;


                /// <summary>
                /// Builds every feature of the dongle product and applies them as one list; the
                /// base is given usage page 0xFF13. Shared objects are created first: one RC device
                /// used by most features, and one render and one capture effect service. Each
                /// service is shared by the spatial sound, EQ and effect features on that path.
                /// </summary>
                protected Product( USB_PRODUCT_BASE_INFO baseInfo,
                                   string calibrationProductName,
                                   string hx3DEQName,
                                   string aeLimiterFile,
                                   string footstepConfig,
                                   QECommon.LIGHTING_PRESET_DATA[] defaultPresets,
                                   int minVersionToSupportGesture,
                                   QEService.Feature.RCCategoryID rcCategoryID,
                                   bool bSupportDTS )
                    : base( baseInfo, 0xFF13 )
                {
                    m_CalibrationProductName = calibrationProductName;
                    // Created before any feature so the wireless connection feature can be given
                    // OnWirelessConnectionChanged, which reaches back to this product through the
                    // product field.
                    ProductContext productContext = new ProductContext
                    {
                        bSupportDTS = bSupportDTS,
                        product = this,
                        minVersionToSupportGesture = minVersionToSupportGesture
                    };
                    QEService.Feature.RCDevice rcDevice = new QEService.Feature.RCDevice( m_BaseInfo.Device, m_MessageOwner, rcCategoryID, m_RCManager );
                    QESE.SEService renderService = new QESE.SEService();
                    QESE.SEService captureService = new QESE.SEService();
                    QESE.Hx3DSpatialEffect hx3d = new QESE.Hx3DSpatialEffect();

                    // Collects the features whose callbacks must reach each other. Its handlers
                    // read these fields, so every field is filled in here before any handler is
                    // attached.
                    FeatureContext featureContext = new FeatureContext
                    {
                        productContext = productContext,
                        surroundSound = new QEService.Feature.SpatialSoundFeature.SurroundSound.HIDV1( m_IPC, m_HID ),
                        talvitraXSpatialSound = new QEService.Feature.SpatialSoundFeature.TalvitraX( m_Profile, m_MessageOwner, rcDevice, m_IPC, hx3d, renderService, hx3DEQName, null, bSupportDTS ),
                        airohaEqFeature = new QEService.Feature.AirohaEqFeature.Service( m_BaseInfo.VendorID, m_BaseInfo.ProductID, m_Info.DeviceSerialNumber, m_HID,
                                                                                         m_IPC, m_Profile, m_MessageOwner, rcDevice,
                                                                                         QECommon.EqDefaultPresets.Q910_SERIES_DEFAULT_RENDER_EQ_PRESETS,
                                                                                         QECommon.EqDefaultPresets.Q910_SERIES_DEFAULT_RENDER_EQ_PRESET,
                                                                                         QECommon.EqDefaultPresets.Q910_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS ),
                        quantumCaptureFeature = new QEService.Feature.QuantumCaptureEqFeature.Service( m_IPC, m_Profile, m_MessageOwner, rcDevice, captureService,
                                                                                                      QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS,
                                                                                                      QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET ),
                        lighting = new QEService.Feature.HIDV1LightingFeature.Service( m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice, defaultPresets,
                                                                                      QECommon.LightDefaultPresets.Q910_SERIES_DEFAULT_LIGHTING_PRESET,
                                                                                      LIGHT_SEND_INTERVAL_MS ),
                        supportGesture = new QEService.Feature.MiscFeature.SupportGesture( m_IPC )
                    };
                    // Attached after the initializer because the handlers are instance methods of
                    // the context being built. These two lines link surround sound and spatial
                    // sound type in both directions.
                    featureContext.surroundSound.OnSurroundSoundChanged = featureContext.OnSurroundSoundChanged;
                    featureContext.talvitraXSpatialSound.OnSpatialSoundTypeChanged = featureContext.OnHXSpatialSoundTypeChanged;

                    m_CalibrationCaptureDeviceProp = new QEService.Feature.AudioFeature.CalibrationCaptureDevice( m_IPC );
                    m_CalibrationRenderDeviceProp = new QEService.Feature.AudioFeature.CalibrationRenderDevice( m_IPC );
                    // One capture session feature is shared by the microphone state, capture
                    // device, system gain and mic DSP features.
                    QECommon.Feature.CaptureSessionFeature captureSessionFeature = new QECommon.Feature.CaptureSessionFeature();
                    // The wake monitor goes to the wireless connection feature and is also placed
                    // in the feature list itself.
                    QEService.Feature.PowerFeature.SystemPowerWakupMonitor wakupMonitor = new QEService.Feature.PowerFeature.SystemPowerWakupMonitor( m_BaseInfo.Service, m_HID );
                    // Must exist before featureList, because the RC wireless device create feature
                    // takes it as an argument.
                    m_WirelessConnection = new QEService.Feature.MiscFeature.WirelessConnection.HIDV1( m_IPC, m_HID, m_MessageOwner, wakupMonitor, productContext.OnWirelessConnectionChanged );

                    // Instances held in FeatureContext or in fields are reused here rather than
                    // created again, so the callbacks wired above act on the very instances that
                    // get applied. The render and capture effect features each wrap their own
                    // sub-feature list.
                    QECommon.Feature.IFeature[] featureList = new QECommon.Feature.IFeature[]
                    {
                        new QEService.Feature.MiscFeature.RCWirelessDeviceCreateFeature( m_RCManager, rcDevice, GetProductInfo(), m_WirelessConnection ),
                        new QEService.Feature.CardLayoutFeature.Service( m_IPC, m_Profile, m_MessageOwner, QECommon.CardLayoutOrder.Q910_SERIES_DEFAULT_CARD_LAYOUT_ORDER, QECommon.CardLayoutOrderType.V1, true ),
                        new QEService.Feature.MicrophoneFeature.State.ReadOnly.HIDV1( m_IPC, m_HID, captureSessionFeature, rcDevice, true ),
                        new QEService.Feature.MicrophoneFeature.GameChatBalance.ReadOnly.HIDV1( m_IPC, m_HID ),
                        new QEService.Feature.MicrophoneFeature.SideTone.HIDV1( m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice ),
                        new QEService.Feature.PowerFeature.AutoPowerOff.HIDV1( m_IPC, m_HID, m_Profile, m_MessageOwner ),
                        new QEService.Feature.PowerFeature.Battery.HIDV1( m_IPC, m_HID, rcDevice ),
                        new QEService.Feature.MiscFeature.FunctionAvailable( m_IPC ),
                        new QEService.Feature.MiscFeature.FirmwareVersion.HIDV1( m_IPC, m_HID, rcDevice, 0, featureContext.OnFirmwareVersionChanged ),
                        new QEService.Feature.MiscFeature.Bluetooth.HIDV1( m_IPC, m_HID ),
                        new QEService.Feature.MiscFeature.FactoryReset.HIDV1( m_IPC, m_HID ) { OnPreFactoryReset = featureContext.OnRestoreFactorySetting },
                        new QEService.Feature.HIDV1GestureControlFeature( m_Profile, m_MessageOwner, m_IPC, m_HID, DEFAULT_GESTURE_VALUE ),
                        new QEService.Feature.SpatialSoundFeature.CalibrationMode.HIDV1( m_IPC, m_HID, OnSetCalibrationMode ),
                        new QEService.Feature.SpatialSoundFeature.CalibrationState.HIDV1( m_IPC, m_HID ),
                        m_CalibrationCaptureDeviceProp,
                        m_CalibrationRenderDeviceProp,
                        featureContext.supportGesture,
                        featureContext.surroundSound,
                        featureContext.airohaEqFeature,
                        featureContext.lighting,
                        wakupMonitor,
                        m_WirelessConnection,
                        new QEService.Feature.AudioFeature.RenderAudioEffectFeature( renderService, m_BaseInfo.ProductManager.GetIPCService(), 0u, new QEService.Feature.IAudioFeature[]
                        {
                            new QEService.Feature.AudioFeature.RenderAudioSpectrumFeature( m_IPC, renderService ),
                            featureContext.talvitraXSpatialSound,
                            new QEService.Feature.AudioFeature.RenderAEFootStepFeature( m_Profile, m_MessageOwner, m_IPC, renderService, m_FootstepManager, footstepConfig, m_BaseInfo.ProductType ),
                            new QEService.Feature.AudioFeature.RenderAELimiterFeature( renderService, aeLimiterFile ),
                            new QEService.Feature.Nanoleaf.NanoleafCrossControlFeature.Controler( m_BaseInfo.Service.CrossControlManager, renderService ),
                            new QEService.Feature.AudioFeature.RenderStreamDumpFeature( m_IPC, renderService ),
                            new QEService.Feature.AudioFeature.RenderPlaybackSessionFeature( IsStartedUpgrade ),
                            new QEService.Feature.AudioFeature.GameRenderDevicePathFeature( m_IPC, rcDevice )
                        } ),
                        new QEService.Feature.AudioFeature.CaptureAudioEffectFeature( captureService, m_BaseInfo.ProductManager.GetIPCService(), 2u, new QEService.Feature.IAudioFeature[]
                        {
                            featureContext.quantumCaptureFeature,
                            new QEService.Feature.AudioFeature.CaptureDeviceFeature( captureSessionFeature ),
                            new QEService.Feature.MicrophoneFeature.Gain.SystemGain( m_Profile, m_MessageOwner, rcDevice, captureSessionFeature ),
                            new QEService.Feature.AudioFeature.AEMicDSPFeature( m_Profile, m_MessageOwner, m_IPC, captureService, captureSessionFeature, 7 ),
                            new QEService.Feature.AudioFeature.CaptureStreamDumpFeature( m_IPC, captureService ),
                            new QEService.Feature.AudioFeature.CaptureDevicePathFeature( m_IPC )
                        } ),
                        new QEService.Feature.AudioFeature.GameDefaultDeviceFeature( 2u )
                    };
                    // Applies the base list; derived constructors run after this and may apply
                    // further features.
                    ApplyFeatureList( featureList );
                }


                /// <summary>
                /// Unsubscribes from the calibration product whether or not calibration mode was
                /// on, then runs the base teardown.
                /// </summary>
                protected override void OnDestroy()
                {
                    m_BaseInfo.ProductManager.UnsubscribeProduct( m_CalibrationProductName );
                    base.OnDestroy();
                }


                /// <summary>
                /// Short-circuits: the base notification is tried only when the HID device is open
                /// and the wireless link is up; otherwise it returns false without calling the
                /// base. ProductContext calls it each time the link reports connected.
                /// </summary>
                protected override bool TryNotifyFOTAFinished()
                {
                    return m_HID.IsOpened() && m_WirelessConnection.IsConnected() && base.TryNotifyFOTAFinished();
                }


                /// <summary>
                /// Callback from the calibration mode feature. OFF unsubscribes; if a calibration
                /// product is attached, it also clears the flag, sends StopCalibration and drops
                /// the reference. Any other mode subscribes this product as listener for the
                /// calibration name, which leads to OnProductReady and OnProductNotReady.
                /// </summary>
                private void OnSetCalibrationMode( in QECommon.CALIBRATION_MODE value )
                {
                    if ( value.Get() == QECommon.CalibrationMode.OFF )
                    {
                        m_BaseInfo.ProductManager.UnsubscribeProduct( m_CalibrationProductName );
                        if ( m_bIsCalibrating )
                        {
                            // The flag is only set together with the reference in OnProductReady,
                            // so a null here would break that pairing.
                            QEDebug.QE.Verify( m_pCalibrationProduct != null );
                            m_bIsCalibrating = false;
                            m_pCalibrationProduct.StopCalibration();
                            m_pCalibrationProduct = null;
                        }
                    }
                    else
                    {
                        m_BaseInfo.ProductManager.SubscribeProduct( m_CalibrationProductName, this );
                    }
                }


                /// <summary>
                /// Listener callback for the subscribed calibration product. The product is
                /// asserted to be a calibration product and stored, then its current render and
                /// capture paths go to the calibration properties. A direction with no connected
                /// endpoint yields an empty string.
                /// </summary>
                public void OnProductReady( IProduct product )
                {
                    QEDebug.QE.Verify( product is Q910Series.ProductQ910Calibration.Product );
                    m_pCalibrationProduct = (Q910Series.ProductQ910Calibration.Product)product;
                    m_bIsCalibrating = true;
                    m_CalibrationRenderDeviceProp.Ready( m_pCalibrationProduct.GetRenderDevicePath() );
                    m_CalibrationCaptureDeviceProp.Ready( m_pCalibrationProduct.GetCaptureDevicePath() );
                }


                /// <summary>
                /// Marks both calibration properties not ready, using the product's current paths,
                /// clears the flag and unsubscribes. The reference is kept, so a later OFF sees the
                /// flag false and skips StopCalibration.
                /// </summary>
                public void OnProductNotReady( IProduct product )
                {
                    QEDebug.QE.Verify( product == m_pCalibrationProduct );
                    m_bIsCalibrating = false;
                    m_CalibrationRenderDeviceProp.NotReady( m_pCalibrationProduct.GetRenderDevicePath() );
                    m_CalibrationCaptureDeviceProp.NotReady( m_pCalibrationProduct.GetCaptureDevicePath() );
                    m_BaseInfo.ProductManager.UnsubscribeProduct( m_CalibrationProductName );
                }



                /// <summary>
                /// Default mapping given to the gesture control feature: both dials and both button
                /// press types start with action NONE.
                /// </summary>
                protected static readonly QECommon.GESTURE_CONTROL_ITEM[] DEFAULT_GESTURE_VALUE = new QECommon.GESTURE_CONTROL_ITEM[]
                {
                  new QECommon.GESTURE_CONTROL_ITEM
                  {
                      eControl = QECommon.GestureControlType.DIAL_1,
                      eAction = QECommon.GestureActionType.NONE
                  },
                  new QECommon.GESTURE_CONTROL_ITEM
                  {
                      eControl = QECommon.GestureControlType.DIAL_2,
                      eAction = QECommon.GestureActionType.NONE
                  },
                  new QECommon.GESTURE_CONTROL_ITEM
                  {
                      eControl = QECommon.GestureControlType.BUTTON_SHORT_PRESS,
                      eAction = QECommon.GestureActionType.NONE
                  },
                  new QECommon.GESTURE_CONTROL_ITEM
                  {
                      eControl = QECommon.GestureControlType.BUTTON_LONG_PRESS,
                      eAction = QECommon.GestureActionType.NONE
                  }
                };

                /// <summary>
                /// Per-product settings read by the callbacks, plus the handler for wireless link
                /// changes.
                /// </summary>
                internal sealed class ProductContext
                {
                    public bool bSupportDTS;
                    public Q910Series.ProductQ910.Product product;
                    public int minVersionToSupportGesture;


                    /// <summary>
                    /// Acts only when the byte converts to connected. It then tries the
                    /// FOTA-finished notification, waits, refreshes HID commands and tells the
                    /// manager that profile sync is ready. A value that converts to false does
                    /// nothing.
                    /// </summary>
                    internal void OnWirelessConnectionChanged(in byte connection)
                    {
                        if (QECommon.BYTE.Convert(connection))
                        {
                            product.TryNotifyFOTAFinished();
                            // Synchronous wait: the calling thread is held for the full 100 ms
                            // before RefreshHIDCommand runs.
                            System.Threading.Tasks.Task.Delay(100).GetAwaiter().GetResult();
                            product.RefreshHIDCommand();
                            product.m_BaseInfo.ProductManager.ProductProfileSyncReady();
                        }
                    }
                }

                /// <summary>
                /// Holds the features that must call into each other and the handlers that connect
                /// them.
                /// </summary>
                internal sealed class FeatureContext
                {
                    public QEService.Feature.SpatialSoundFeature.SurroundSound.HIDV1 surroundSound;
                    public QEService.Feature.SpatialSoundFeature.TalvitraX talvitraXSpatialSound;
                    public QEService.Feature.AirohaEqFeature.Service airohaEqFeature;
                    public QEService.Feature.QuantumCaptureEqFeature.Service quantumCaptureFeature;
                    public QEService.Feature.HIDV1LightingFeature.Service lighting;
                    public QEService.Feature.MiscFeature.SupportGesture supportGesture;
                    public Q910Series.ProductQ910.Product.ProductContext productContext;


                    /// <summary>
                    /// Spatial sound type to surround state. The current surround state becomes the
                    /// previous one, and the new type, converted with bSupportDTS, becomes the
                    /// current one. It writes even when the converted state equals the current one.
                    /// </summary>
                    internal void OnHXSpatialSoundTypeChanged(in QECommon.HX_SPATIAL_SOUND_TYPE type)
                    {
                        QECommon.SURROUND_SOUND val = new QECommon.SURROUND_SOUND
                        {
                            ePreviousState = surroundSound.SurroundSound.eCurrentState,
                            eCurrentState = QECommon.SURROUND_SOUND.ToSurroundType(type.eCur, productContext.bSupportDTS)
                        };
                        surroundSound.SurroundSound = val;
                    }


                    /// <summary>
                    /// Surround state to spatial sound type. The new current state is converted
                    /// with bSupportDTS, and a new type with the old current as previous is written
                    /// only when it differs.
                    /// </summary>
                    internal void OnSurroundSoundChanged(
                        in QECommon.SURROUND_SOUND surroundSound )
                    {
                        QECommon.SpatialSoundType val = QECommon.SURROUND_SOUND.ToSpatialSoundType( surroundSound.eCurrentState, productContext.bSupportDTS );
                        // This check keeps an unchanged value from being written back and forth
                        // between the two linked features.
                        if ( val != talvitraXSpatialSound.HXSpatialSoundType.eCur )
                        {
                            talvitraXSpatialSound.HXSpatialSoundType = new QECommon.HX_SPATIAL_SOUND_TYPE
                            {
                                ePrev = talvitraXSpatialSound.HXSpatialSoundType.eCur,
                                eCur = val
                            };
                        }
                    }


                    /// <summary>
                    /// Installed as OnPreFactoryReset. Resets render EQ, capture EQ and lighting,
                    /// then restores the profile's factory settings.
                    /// </summary>
                    internal void OnRestoreFactorySetting()
                    {
                        airohaEqFeature.Reset();
                        quantumCaptureFeature.Reset();
                        lighting.Reset();
                        productContext.product.m_Profile.RestoreFactorySetting();
                    }


                    /// <summary>
                    /// Reports gesture support when MaxVersion is at least the product's minimum.
                    /// Q910XB passes 0, so any MaxVersion of 0 or more reports support; Q910 needs
                    /// at least the value GetVersion(3, 0, 0) returns.
                    /// </summary>
                    internal void OnFirmwareVersionChanged(
                        in QECommon.FIRMWARE_VERSION version)
                    {
                        supportGesture.Notify( version.MaxVersion() >= productContext.minVersionToSupportGesture );
                    }
                }
            }
        }




        /// <summary>
        /// Factory for the headset's own USB identity, used for firmware update. It binds a
        /// three-chip FOTA group under the FOTA product type, which every model subclass sets to
        /// its dongle's product name. The raw HID product it creates only reports when its FOTA
        /// interface appears or goes away.
        /// </summary>
        public class ProductQ910Headset : RawUSBProductFactory
        {
            private string m_ProductType;
            private string m_FOTAProductType;
            private string m_PackageProductName;
            private string m_FOTABinPrefix;
            private ushort m_VendorID;
            private ushort m_ProductID;


            public ProductQ910Headset(
                ProductManager manager,
                string productType,
                string fotaProductType,
                string packageProductName,
                string fotaBinPrefix,
                ushort vid,
                ushort pid ) : base( manager )
            {
                m_ProductType = productType;
                m_FOTAProductType = fotaProductType;
                m_PackageProductName = packageProductName;
                m_FOTABinPrefix = fotaBinPrefix;
                m_VendorID = vid;
                m_ProductID = pid;
            }


            public override void OnRegister()
            {
                // One hardware ID with three chip images, each named from the bin prefix. For
                // prefix q910 the names are q910_mcu, q910_rx_ab1568 and q910_rx_ab1565, all with
                // extension bin.
                m_Manager.BindProduct( m_FOTAProductType, new FOTA_CHIP_GROUP_CONFIG
                {
                    HardwareIDList = new List<VID_PID>( 1 )
                        {
                            new VID_PID( m_VendorID, m_ProductID )
                        },
                    ChipGroupType = QECommon.FOTA.ChipGroupType.CHIP_HEADSET,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = m_PackageProductName,
                    ChipConfigs = new CHIP_CONFIG[]
                      {
                            new CHIP_CONFIG( QEQFP.FirmwareTypeValue.MCU,
                                             30u,
                                             m_FOTABinPrefix + "_mcu",
                                             "bin" ),
                            new CHIP_CONFIG( QEQFP.FirmwareTypeValue.BT,
                                             35u,
                                             m_FOTABinPrefix + "_rx_ab1568",
                                             "bin" ),
                            new CHIP_CONFIG( QEQFP.FirmwareTypeValue.USB_WIRED,
                                             35u,
                                             m_FOTABinPrefix + "_rx_ab1565",
                                             "bin" )
                      }
                } );
            }


            public override void OnUnregister()
            {
                // Unbinds by FOTA type plus vendor and product ID. The dongle factory binds the
                // same name with a different product ID, e.g. 8328 for the Q910 dongle against
                // 8329 here.
                m_Manager.UnbindProduct( m_FOTAProductType, m_VendorID, m_ProductID );
            }
            
            
            protected override bool OnStart()
            {
                return Create( m_VendorID, m_ProductID );
            }
            

            protected override void OnStop()
            {
                Destroy();
            }


            /// <summary>
            /// Fills the base info as a USB device with this model's product type and IDs. The
            /// product keeps the FOTA type and returns it from GetFOTAProductType.
            /// </summary>
            protected override RawUSBProductFactory.BaseProduct NewProduct( USB_PRODUCT_BASE_INFO info )
            {
                info.SetData( m_ProductType,
                              m_VendorID,
                              m_ProductID,
                              QECommon.DeviceConnectType.USB,
                              1u );
                return new Q910Series.ProductQ910Headset.Product( info, m_FOTAProductType );
            }




            protected class Product : RawUSBProductFactory.RawHIDV1Product
            {

                /// <summary>
                /// Returned as the FOTA product type; equals the dongle's product name for each
                /// model.
                /// </summary>
                private string m_FOTAProductName;


                public Product( USB_PRODUCT_BASE_INFO baseInfo, string fotaProductName ) : base( baseInfo )
                {
                    m_FOTAProductName = fotaProductName;
                }


                public override string GetFOTAProductType()
                {
                    return m_FOTAProductName;
                }


                protected override void OnHIDDeviceConnected( string hidDeviceID,
                                                              uint mediaInterface,
                                                              ushort usagePage,
                                                              ushort usage )
                {
                    base.OnHIDDeviceConnected( hidDeviceID,
                                               mediaInterface,
                                               usagePage,
                                               usage );


                    // 65299 is 0xFF13, the usage page the dongle product gives its base. Only that
                    // interface becomes the FOTA device path; other interfaces get just the base
                    // handling.
                    if ( usagePage == 65299 )
                    {
                        m_DevicePath = hidDeviceID;
                        FOTADeviceReady();
                    }
                }


                /// <summary>
                /// Base handling runs first. FOTA is withdrawn only when the disconnected ID is the
                /// stored FOTA path, which is then reset to empty.
                /// </summary>
                protected override void OnHIDDeviceDisconnected( string hidDeviceID )
                {
                    base.OnHIDDeviceDisconnected( hidDeviceID );
                    if ( m_DevicePath == hidDeviceID )
                    {
                        m_DevicePath = string.Empty;
                        FOTADeviceNotReady( hidDeviceID );
                    }
                }
            }
        }


        /// <summary>
        /// Factory for the calibration USB identity. It starts on its own vendor and product ID and
        /// has no FOTA binding.
        /// </summary>
        public class ProductQ910Calibration : RawUSBProductFactory
        {
            private string m_ProductType;
            private ushort m_VendorID;
            private ushort m_ProductID;


            public ProductQ910Calibration(
                ProductManager manager,
                string productType,
                ushort venderID,
                ushort productID )
                : base( manager )
            {
                m_ProductType = productType;
                m_VendorID = venderID;
                m_ProductID = productID;
            }


            protected override bool OnStart()
            {
                return Create( m_VendorID, m_ProductID );
            }


            protected override RawUSBProductFactory.BaseProduct NewProduct( USB_PRODUCT_BASE_INFO info )
            {
                // Registered as USB with the calibration product type, which is the name the
                // dongle product subscribes to.
                info.SetData( m_ProductType,
                              m_VendorID,
                              m_ProductID,
                              QECommon.DeviceConnectType.USB,
                              3u );
                return new Q910Series.ProductQ910Calibration.Product( info );
            }


            protected override void OnStop()
            {
                Destroy();
            }



            /// <summary>
            /// Calibration device product. It tracks one capture and one render audio endpoint path
            /// and opens the 0xFF13 HID interface. The dongle product reads the paths and sends
            /// StopCalibration through it.
            /// </summary>
            public class Product : RawUSBProductFactory.RawHIDV1Product
            {
                /// <summary>
                /// Empty means no endpoint. The audio callbacks assert a slot is empty before
                /// filling it and non-empty before clearing it, so at most one endpoint per
                /// direction is tracked.
                /// </summary>
                private string m_CaptureDevicePath = string.Empty;
                private string m_RenderDevicePath = string.Empty;


                public Product( USB_PRODUCT_BASE_INFO baseInfo ) : base( baseInfo )
                {
                }


                /// <summary>
                /// After base handling, the 65299 (0xFF13) interface is opened and m_HID is passed
                /// to CalibrationDeviceReady.
                /// </summary>
                protected override void OnHIDDeviceConnected(
                    string hidDeviceID,
                    uint mediaInterface,
                    ushort usagePage,
                    ushort usage )
                {
                    base.OnHIDDeviceConnected( hidDeviceID,
                                               mediaInterface,
                                               usagePage,
                                               usage );
                    if ( usagePage == 65299 )
                    {
                        OpenHIDDevice( hidDeviceID );
                        CalibrationDeviceReady( m_HID );
                    }
                }


                /// <summary>
                /// Reverse of connect: for the stored path, report unready, then close the HID
                /// device. Base handling follows for every ID.
                /// </summary>
                protected override void OnHIDDeviceDisconnected( string hidDeviceID )
                {
                    if ( m_DevicePath == hidDeviceID )
                    {
                        CalibrationDeviceUnready();
                        CloseHIDDevice( hidDeviceID );
                    }
                    base.OnHIDDeviceDisconnected( hidDeviceID );
                }


                /// <summary>
                /// The path is stored before the base call. A second endpoint in the same direction
                /// while one is held trips the Verify.
                /// </summary>
                protected override void OnAudioDeviceConnected( string audioDeviceID,
                                                                uint mediaInterface,
                                                                bool bCapture )
                {
                    if ( bCapture )
                    {
                        QEDebug.QE.Verify( m_CaptureDevicePath == string.Empty );
                        m_CaptureDevicePath = audioDeviceID;
                    }
                    else
                    {
                        QEDebug.QE.Verify( m_RenderDevicePath == string.Empty );
                        m_RenderDevicePath = audioDeviceID;
                    }
                    base.OnAudioDeviceConnected( audioDeviceID, mediaInterface, bCapture );
                }


                /// <summary>
                /// Base handling runs first. Then the stored path for that direction is cleared,
                /// whichever ID disconnected.
                /// </summary>
                protected override void OnAudioDeviceDisconnected( string audioDeviceID, bool bCapture )
                {
                    base.OnAudioDeviceDisconnected( audioDeviceID, bCapture );
                    if ( bCapture )
                    {
                        QEDebug.QE.Verify( m_CaptureDevicePath != string.Empty );
                        m_CaptureDevicePath = string.Empty;
                    }
                    else
                    {
                        QEDebug.QE.Verify( m_RenderDevicePath != string.Empty );
                        m_RenderDevicePath = string.Empty;
                    }
                }


                /// <summary>
                /// Sends a calibration mode OFF feature report as message 111 through m_HID. The
                /// length is the whole marshalled message, starting at its header. On failure it
                /// only logs a warning; nothing is returned and nothing is retried.
                /// </summary>
                public void StopCalibration()
                {
                    QECommon.CALIBRATION_MODE mode = default( QECommon.CALIBRATION_MODE );
                    QECommon.CalibrationMode off = QECommon.CalibrationMode.OFF;
                    mode.Set(in off);
                    QECommon.HID_UNMANAGED_MSG<QECommon.CALIBRATION_MODE> message = new QECommon.HID_UNMANAGED_MSG<QECommon.CALIBRATION_MODE>(111, in mode);
                    if ( !m_HID.SendFeatureReport( (uint)System.Runtime.InteropServices.Marshal.SizeOf<QECommon.HID_UNMANAGED_MSG<QECommon.CALIBRATION_MODE>>( message ), in message.Header ) )
                    {
                        QEDebug.Log.Warning( "[HIDV1] [Set    ] 0x6F00 failed." );
                    }
                }


                /// <summary>
                /// Current capture path, or empty if no capture endpoint is connected.
                /// </summary>
                public string GetCaptureDevicePath()
                {
                    return m_CaptureDevicePath;
                }

                
                /// <summary>
                /// Current render path, or empty if no render endpoint is connected.
                /// </summary>
                public string GetRenderDevicePath()
                {
                    return m_RenderDevicePath;
                }
            }
        }




        /// <summary>
        /// Dongle factory for Q910. It binds a one-chip firmware group, starts on its vendor and
        /// product ID, and creates a product with bSupportDTS true and gesture support from
        /// firmware version 3.0.0.
        /// </summary>
        public class Q910 : ProductQ910
        {
            public const string PRODUCT_NAME = "Q910";
            /// <summary>
            /// The dongle product subscribes to this name; it equals the product type set by the
            /// Q910Calibration factory.
            /// </summary>
            public const string CALIBRATION_PRODUCT_NAME = "Q910Calibration";
            public const string PACKAGE_PRODUCT_NAME = "QUANTUM 910";
            private const ushort VENDOR_ID = 3787;
            private const ushort PRODUCT_ID = 8328;
            private const bool SUPPORT_DTS = true;


            public Q910( ProductManager manager ) : base( manager )
            {
            }


            public override void OnRegister()
            {
                // Single-chip FOTA group for the dongle: a USB wireless TX image named q910_tx
                // with extension bin, bound under PRODUCT_NAME.
                m_Manager.BindProduct( PRODUCT_NAME, new FOTA_CHIP_GROUP_CONFIG
                {
                    HardwareIDList = new List<VID_PID>( 1 )
                    {
                        new VID_PID( VENDOR_ID, PRODUCT_ID )
                    },
                    ChipGroupType = QECommon.FOTA.ChipGroupType.CHIP_DONGLE,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = PACKAGE_PRODUCT_NAME,
                    ChipConfigs = new CHIP_CONFIG[]
                      {
                            new CHIP_CONFIG( QEQFP.FirmwareTypeValue.USB_WIRELESS_TX, 100u, "q910_tx", "bin" )
                      }
                } );
            }


            public override void OnUnregister()
            {
                m_Manager.UnbindProduct( PRODUCT_NAME, VENDOR_ID, PRODUCT_ID );
            }


            protected override bool OnStart()
            {
                return Create( VENDOR_ID, PRODUCT_ID );
            }


            protected override USBProductFactory.BaseProduct NewProduct( USB_PRODUCT_BASE_INFO info )
            {
                // Registered as a DONGLE connection with this model's name and IDs.
                info.SetData( PRODUCT_NAME, VENDOR_ID, PRODUCT_ID, QECommon.DeviceConnectType.DONGLE, 4u );
                return new Q910Series.Q910.Product( info );
            }




            protected class Product : ProductQ910.Product
            {
                /// <summary>
                /// Model resources: EQ config and limiter file names, footstep config, lighting
                /// presets, gesture minimum 3.0.0, RC category, and bSupportDTS true.
                /// </summary>
                public Product( USB_PRODUCT_BASE_INFO baseInfo )
                    : base( baseInfo,
                            CALIBRATION_PRODUCT_NAME,
                            QECommon.UtilPath.GetHX3DPath( "EqConfig-Q910.xml" ),
                            "QELimiter-Q910.xml",
                            QECommon.ProductAEFootStepConfig.Q910,
                            QECommon.LightDefaultPresets.Q910_DEFAULT_LIGHTING_PRESETS,
                            QECommon.FWVersionConvert.GetVersion( 3, 0, 0 ),
                            QEService.Feature.RCCategoryID.QUANTUM_910,
                            true )
                {
                }
            }
        }




        /// <summary>
        /// Headset identity of Q910. Its FOTA type Q910 equals the dongle's PRODUCT_NAME; bin
        /// prefix q910, product ID 8329.
        /// </summary>
        public class Q910Headset : ProductQ910Headset
        {
            public Q910Headset(ProductManager manager)
                : base(
                      manager,
                      "Q910Headset",
                      "Q910",
                      "QUANTUM 910",
                      "q910",
                      3787,
                      8329 )
            {
            }
        }


        /// <summary>
        /// Calibration identity of Q910; its product type Q910Calibration is the name the Q910
        /// dongle subscribes to.
        /// </summary>
        public class Q910Calibration : ProductQ910Calibration
        {
            public Q910Calibration( ProductManager manager ) : base( manager, "Q910Calibration", 3787, 8348 )
            {
            }
        }







        /// <summary>
        /// Same shape as Q910 with its own IDs, image name and files. bSupportDTS is false and
        /// gesture support starts at version 0.5.0.
        /// </summary>
        public class Q910P : ProductQ910
        {
            public const string PRODUCT_NAME = "Q910P";
            public const string CALIBRATION_PRODUCT_NAME = "Q910PCalibration";
            public const string PACKAGE_PRODUCT_NAME = "QUANTUM 910P";
            private const ushort VENDOR_ID = 3787;
            private const ushort PRODUCT_ID = 8354;


            public Q910P( ProductManager manager ) : base( manager )
            {
            }


            public override void OnRegister()
            {
                // One-chip dongle group with TX image q910p_tx, bound under PRODUCT_NAME.
                m_Manager.BindProduct( PRODUCT_NAME, new FOTA_CHIP_GROUP_CONFIG
                {
                    HardwareIDList = new List<VID_PID>( 1 )
                      {
                        new VID_PID( VENDOR_ID, PRODUCT_ID )
                      },
                    ChipGroupType = QECommon.FOTA.ChipGroupType.CHIP_DONGLE,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = PACKAGE_PRODUCT_NAME,
                    ChipConfigs = new CHIP_CONFIG[]
                      {
                            new CHIP_CONFIG( QEQFP.FirmwareTypeValue.USB_WIRELESS_TX, 100u, "q910p_tx", "bin" )
                      }
                } );
            }


            public override void OnUnregister()
            {
                m_Manager.UnbindProduct( PRODUCT_NAME, VENDOR_ID, PRODUCT_ID );
            }


            protected override bool OnStart()
            {
                return Create( VENDOR_ID, PRODUCT_ID );
            }


            protected override USBProductFactory.BaseProduct NewProduct( USB_PRODUCT_BASE_INFO info )
            {
                info.SetData( PRODUCT_NAME,
                              VENDOR_ID,
                              PRODUCT_ID,
                              QECommon.DeviceConnectType.DONGLE,
                              4u);
                return new Q910Series.Q910P.Product( info );
            }




            protected class Product : ProductQ910.Product
            {
                public Product( USB_PRODUCT_BASE_INFO baseInfo )
                    : base( baseInfo,
                            CALIBRATION_PRODUCT_NAME,
                            QECommon.UtilPath.GetHX3DPath( "EqConfig-Q910P.xml" ),
                            "QELimiter-Q910P.xml",
                            QECommon.ProductAEFootStepConfig.Q910P,
                            QECommon.LightDefaultPresets.Q910P_DEFAULT_LIGHTING_PRESETS,
                            QECommon.FWVersionConvert.GetVersion( 0, 5, 0 ),
                            QEService.Feature.RCCategoryID.QUANTUM_910P,
                            false )
                {
                }
            }
        }




        /// <summary>
        /// Headset identity of Q910P: FOTA type Q910P, bin prefix q910p, product ID 8355.
        /// </summary>
        public class Q910PHeadset : ProductQ910Headset
        {
            public Q910PHeadset(ProductManager manager)
                : base(
                      manager,
                      "Q910PHeadset",
                      "Q910P",
                      "QUANTUM 910P",
                      "q910p",
                      3787,
                      8355 )
            {
            }
        }


        /// <summary>
        /// Calibration identity of Q910P; its product type matches Q910P's
        /// CALIBRATION_PRODUCT_NAME.
        /// </summary>
        public class Q910PCalibration : ProductQ910Calibration
        {
            public Q910PCalibration( ProductManager manager ) : base(manager, "Q910PCalibration", 3787, 8356 )
            {
            }
        }







        /// <summary>
        /// Shared factory for the X models. It is parameterised by product name, package name, TX
        /// image name and IDs, binds a one-chip dongle group, and leaves NewProduct to each model.
        /// </summary>
        public abstract class Q910XSeries : ProductQ910
        {
            private string m_ProductType;
            private string m_PackageProductName;
            /// <summary>
            /// Used whole as the TX image name, e.g. q910x_tx for Q910X, not as a prefix.
            /// </summary>
            private string m_FOTABinPrefix;
            private ushort m_VendorID;
            private ushort m_ProductID;


            protected Q910XSeries(
                ProductManager manager,
                string productType,
                string packageProductName,
                string fotaBinPrefix,
                ushort vid,
                ushort pid )
                : base(manager)
            {
                m_ProductType = productType;
                m_PackageProductName = packageProductName;
                m_FOTABinPrefix = fotaBinPrefix;
                m_VendorID = vid;
                m_ProductID = pid;
            }


            public override void OnRegister()
            {
                m_Manager.BindProduct( m_ProductType, new FOTA_CHIP_GROUP_CONFIG
                {
                    HardwareIDList = new List<VID_PID>( 1 )
                      {
                        new VID_PID( m_VendorID, m_ProductID )
                      },
                    ChipGroupType = QECommon.FOTA.ChipGroupType.CHIP_DONGLE,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = m_PackageProductName,
                    ChipConfigs = new CHIP_CONFIG[]
                      {
                            new CHIP_CONFIG( QEQFP.FirmwareTypeValue.USB_WIRELESS_TX, 100u, m_FOTABinPrefix, "bin" )
                      }
                } );
            }


            public override void OnUnregister()
            {
                m_Manager.UnbindProduct( m_ProductType, m_VendorID, m_ProductID );
            }
            

            protected override bool OnStart()
            {
                return Create( m_VendorID, m_ProductID );
            }


            /// <summary>
            /// Shared product for the X models. It passes bSupportDTS false to the base and adds a
            /// host application notify feature.
            /// </summary>
            protected class Product : ProductQ910.Product
            {
                protected readonly QEService.Feature.MiscFeature.HostApplicationNotify.HIDV1 m_HostApplicationNotify;


                public Product( USB_PRODUCT_BASE_INFO baseInfo,
                                string calibrationProductName,
                                string hx3DEQName,
                                string aeLimiterFile,
                                string footstepConfig,
                                QECommon.LIGHTING_PRESET_DATA[] defaultPresets,
                                int minVersionToSupportGesture,
                                QEService.Feature.RCCategoryID rcCategoryID )
                    : base( baseInfo,
                            calibrationProductName,
                            hx3DEQName,
                            aeLimiterFile,
                            footstepConfig,
                            defaultPresets,
                            minVersionToSupportGesture,
                            rcCategoryID,
                            false )
                {
                    // The readiness delegate is the wireless connection's IsConnected.
                    // m_WirelessConnection is already set here because the base constructor has
                    // finished.
                    m_HostApplicationNotify = new QEService.Feature.MiscFeature.HostApplicationNotify.HIDV1( m_IPC,
                                                                       m_HID,
                                                                       new QEService.Feature.MiscFeature.HostApplicationNotify.IsHIDDeviceReady( m_WirelessConnection.IsConnected ),
                                                                       QECommon.HostApplicationNotification.FIRMWARE_UPGRADE_SUCCESS );
                    QECommon.Feature.IFeature[] featureList = new QECommon.Feature.IFeature[]
                     {
                       m_HostApplicationNotify
                     };
                    // Second ApplyFeatureList call, made after the base constructor applied its
                    // own list.
                    ApplyFeatureList( featureList );
                }


                /// <summary>
                /// When the base check and notification return true, the host is also notified
                /// through the host application notify feature. ProductContext calls this virtual
                /// method on each reconnect, so this override runs there.
                /// </summary>
                protected override bool TryNotifyFOTAFinished()
                {
                    if ( base.TryNotifyFOTAFinished() )
                    {
                        m_HostApplicationNotify.TryNotify();
                        return true;
                    }
                    return false;
                }
            }
        }


        /// <summary>
        /// X model using Q910XSeries, with TX image q910x_tx.
        /// </summary>
        public class Q910X : Q910XSeries
        {
            public const string PRODUCT_NAME = "Q910X";
            public const string CALIBRATION_PRODUCT_NAME = "Q910XCalibration";
            public const string PACKAGE_PRODUCT_NAME = "QUANTUM 910X";
            private const ushort VENDOR_ID = 3787;
            private const ushort PRODUCT_ID = 8349;


            public Q910X( ProductManager manager )
                : base(
                      manager,
                      PRODUCT_NAME,
                      PACKAGE_PRODUCT_NAME,
                      "q910x_tx",
                      VENDOR_ID,
                      PRODUCT_ID )
            {
            }


            protected override USBProductFactory.BaseProduct NewProduct( USB_PRODUCT_BASE_INFO info )
            {
                info.SetData( PRODUCT_NAME,
                              VENDOR_ID,
                              PRODUCT_ID,
                              QECommon.DeviceConnectType.DONGLE,
                              4u );
                // Registered as a DONGLE. The product gets CALIBRATION_PRODUCT_NAME as its
                // subscription name.
                return new Q910Series.Q910X.Product( info, CALIBRATION_PRODUCT_NAME );
            }




            protected class Product : Q910XSeries.Product
            {
                /// <summary>
                /// Gesture support starts at version 1.9.0.
                /// </summary>
                public Product( USB_PRODUCT_BASE_INFO baseInfo, string calibrationProductName )
                    : base( baseInfo,
                            calibrationProductName,
                            QECommon.UtilPath.GetHX3DPath( "EqConfig-Q910X.xml" ),
                            "QELimiter-Q910X.xml",
                            QECommon.ProductAEFootStepConfig.Q910X,
                            QECommon.LightDefaultPresets.Q910X_DEFAULT_LIGHTING_PRESETS,
                            QECommon.FWVersionConvert.GetVersion( 1, 9, 0 ),
                            QEService.Feature.RCCategoryID.QUANTUM_910X  )
                {


                }
            }
        }




        /// <summary>
        /// Headset identity of Q910X: FOTA type Q910X, bin prefix q910x, product ID 8350.
        /// </summary>
        public class Q910XHeadset : ProductQ910Headset
        {
            public Q910XHeadset( ProductManager manager ) : base(
                manager,
                "Q910XHeadset",
                "Q910X",
                "QUANTUM 910X",
                "q910x",
                3787,
                8350 )
            {
            }
        }


        /// <summary>
        /// Calibration identity of Q910X; its product type matches Q910X's
        /// CALIBRATION_PRODUCT_NAME.
        /// </summary>
        public class Q910XCalibration : ProductQ910Calibration
        {
            public Q910XCalibration( ProductManager manager )
                : base(manager, "Q910XCalibration", 3787, 8351  )
            {
            }
        }







        /// <summary>
        /// X model using Q910XSeries, with TX image q910xb_tx.
        /// </summary>
        public class Q910XB : Q910XSeries
        {
            public const string PRODUCT_NAME = "Q910XB";
            public const string CALIBRATION_PRODUCT_NAME = "Q910XBCalibration";
            public const string PACKAGE_PRODUCT_NAME = "QUANTUM 910XB";
            private const ushort VENDOR_ID = 3787;
            private const ushort PRODUCT_ID = 8519;
            
            
            public Q910XB( ProductManager manager )
                : base(
                      manager,
                      PRODUCT_NAME,
                      PACKAGE_PRODUCT_NAME,
                      "q910xb_tx",
                      VENDOR_ID,
                      PRODUCT_ID )
            {
            }

            
            protected override USBProductFactory.BaseProduct NewProduct( USB_PRODUCT_BASE_INFO info )
            {
                info.SetData( PRODUCT_NAME,
                              VENDOR_ID,
                              PRODUCT_ID,
                              QECommon.DeviceConnectType.DONGLE,
                              4u );
                // Registered as a DONGLE. The product gets CALIBRATION_PRODUCT_NAME as its
                // subscription name.
                return new Q910Series.Q910XB.Product( info, CALIBRATION_PRODUCT_NAME );
            }



            protected class Product : Q910XSeries.Product
            {
                /// <summary>
                /// Uses the Q910X EQ config file with its own limiter, footstep and lighting
                /// settings. The minimum gesture version is 0, so support is reported for any
                /// MaxVersion of 0 or more.
                /// </summary>
                public Product( USB_PRODUCT_BASE_INFO baseInfo, string calibrationProductName )
                    : base( baseInfo,
                            calibrationProductName,
                            QECommon.UtilPath.GetHX3DPath( "EqConfig-Q910X.xml" ),
                            "QELimiter-Q910XB.xml",
                            QECommon.ProductAEFootStepConfig.Q910XB,
                            QECommon.LightDefaultPresets.Q910XB_DEFAULT_LIGHTING_PRESETS,
                            0,
                            QEService.Feature.RCCategoryID.QUANTUM_910XB  )
                {
                }
            }
        }




        /// <summary>
        /// Headset identity of Q910XB: FOTA type Q910XB, bin prefix q910xb, product ID 8521.
        /// </summary>
        public class Q910XBHeadset : ProductQ910Headset
        {
            public Q910XBHeadset( ProductManager manager )
                : base(
                      manager,
                      "Q910XBHeadset",
                      "Q910XB",
                      "QUANTUM 910XB",
                      "q910xb",
                      3787,
                      8521 )
            {
            }
        }


        /// <summary>
        /// Calibration identity of Q910XB; its product type matches Q910XB's
        /// CALIBRATION_PRODUCT_NAME.
        /// </summary>
        public class Q910XBCalibration : ProductQ910Calibration
        {
            public Q910XBCalibration( ProductManager manager )
                : base(manager, "Q910XBCalibration", 3787, 8522 )
            {
            }
        }
    }
}
