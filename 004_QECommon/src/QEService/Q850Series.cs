/*
 * Defines a headset family that shares one feature set and can pair with a separate calibration
 * device. ProductQ850Base builds the common features around shared render and capture sessions and
 * one remote-control device. It also acts as an IProductListener: when the headset reports that
 * calibration has started, it subscribes to the calibration product type, and the manager's ready
 * and not-ready callbacks then pass that product's render and capture paths to two calibration
 * properties. ProductQ850Calibration is a configurable raw-HID factory whose Product records its
 * audio endpoint paths and reports HID and audio readiness for calibration. Q850Product adds
 * wireless-link and gesture features, Q850UACProduct adds a wired remote-control creation feature
 * and gestures, and the small classes at the end fix the config files, IDs and category.
 */
using System.Buffers;
using System.Collections.Generic;

using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Runtime.CompilerServices;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.IO.Compression;

using QEDebug;
using QECommon;
using QECommon.FOTA;
using QECommon.Feature;
using QEService.Feature;
using QEService.Platform.Windows;

namespace QEService
{
    partial class Q850Series
    {
        /// <summary>
        /// Used both as the calibration factory's product type and as the key the headset products
        /// subscribe to, so the two sides must match.
        /// </summary>
        private const string Q850_CALIBRATION_PRODUCT_TYPE = "Q850Calibration";

        public partial class ProductQ850Base : HIDV3USBProduct, IProductListener
        {
            /// <summary>
            /// Passed to the system microphone gain feature as its rate.
            /// </summary>
            protected const ushort MIC_VOLUME_RATE = 100;
            protected const byte MAX_VOLUME_INDEX = 100;

            /// <summary>
            /// Shared remote-control device; protected so subclasses can hand it to their creation
            /// features.
            /// </summary>
            protected readonly QEService.Feature.RCDevice m_RCDevice;
            /// <summary>
            /// Capture session object linking the capture device, system gain and mic DSP features.
            /// </summary>
            protected readonly QECommon.Feature.CaptureSessionFeature m_CaptureAudioDevice;
            /// <summary>
            /// Kept as a field because OnProfileStarted initializes its first preset and the
            /// factory-reset callback resets it.
            /// </summary>
            protected readonly QEService.Feature.AirohaExRenderEqFeature.Service m_AirohaExRenderEqFeature;

            /// <summary>
            /// Receive the calibration product's capture and render paths in OnProductReady and
            /// release them in OnProductNotReady.
            /// </summary>
            private readonly QEService.Feature.AudioFeature.CalibrationCaptureDevice m_CalibrationCaptureDeviceProp;
            private readonly QEService.Feature.AudioFeature.CalibrationRenderDevice m_CalibrationRenderDeviceProp;
            /// <summary>
            /// Product type subscribed to on calibration start and unsubscribed on stop, not-ready
            /// and destroy.
            /// </summary>
            private readonly string m_CalibrationProductName;

            /// <summary>
            /// True from OnProductReady until OnProductNotReady or a calibration stop;
            /// m_pCalibrationProduct is asserted non-null whenever the stop path finds it true.
            /// </summary>
            private bool m_bIsCalibrating;
            private ProductQ850Calibration.Product m_pCalibrationProduct;

            public ProductQ850Base(USB_PRODUCT_BASE_INFO baseInfo, string calibrationProductName,
                string hx3DEQFile, string aeLimiterFile, string footstepConfig, RCCategoryID rcCategoryID) : base(baseInfo)
            {
                m_CalibrationProductName = calibrationProductName;
                // renderSession backs every render-chain sub-feature and captureSession every
                // capture-chain one.
                var renderSession = new QESE.SEService();
                var captureSession = new QESE.SEService();

                m_RCDevice = new QEService.Feature.RCDevice(m_BaseInfo.Device, m_MessageOwner, rcCategoryID, m_RCManager);
                m_CaptureAudioDevice = new QECommon.Feature.CaptureSessionFeature();
                m_CalibrationCaptureDeviceProp = new QEService.Feature.AudioFeature.CalibrationCaptureDevice(m_IPC);
                m_CalibrationRenderDeviceProp = new QEService.Feature.AudioFeature.CalibrationRenderDevice(m_IPC);

                // OnEQPresetSelectionChanged is virtual so subclasses can react to preset changes;
                // ValidatorEQData reshapes incoming EQ data before it is used.
                m_AirohaExRenderEqFeature = new QEService.Feature.AirohaExRenderEqFeature.Service(
                    m_IPC, m_HID, m_Profile, m_MessageOwner, m_RCDevice,
                    EqDefaultPresets.Q850_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS, EqDefaultPresets.Q850_SERIES_DEFAULT_RENDER_EQ_PRESETS,
                    EqDefaultPresets.Q850_SERIES_DEFAULT_RENDER_EQ_PRESET, OnEQPresetSelectionChanged, ValidatorEQData);

                var quantumCaptureFeature = new QEService.Feature.QuantumCaptureEqFeature.Service(
                    m_IPC, m_Profile, m_MessageOwner, m_RCDevice, captureSession,
                    EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS, EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET, null);

                // Created separately so its OnAvailabilityChanged handler can be passed to the
                // microphone availability feature below.
                var sidetoneState = new QEService.Feature.MicrophoneFeature.SideTone.HIDV3(m_IPC, m_HID, m_Profile, m_MessageOwner, m_RCDevice);
                // The Refresh feature further down wraps this detector's Execute method.
                var audioSignalDetect = new QEService.Feature.SpatialSoundFeature.AudioSignalDetect.HIDV3(m_IPC, m_HID);

                // Reset order is render EQ, then capture EQ, then the profile's factory settings.
                var factoryReset = new QEService.Feature.MiscFeature.FactoryReset.HIDV3(m_IPC, m_HID)
                {
                    OnPreFactoryReset = () =>
                    {
                        m_AirohaExRenderEqFeature.Reset();
                        quantumCaptureFeature.Reset();
                        m_Profile.RestoreFactorySetting();
                    }
                };

                // The CalibrationMode feature routes calibration start and stop reports to
                // OnCalibrationStateChanged.
                IFeature[] features =
                [
                    new QEService.Feature.CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, in CardLayoutOrder.Q850_SERIES_DEFAULT_CARD_LAYOUT_ORDER, CardLayoutOrderType.V1, true),
                    sidetoneState,
                    new QEService.Feature.MicrophoneFeature.Availability.HIDV3(m_IPC, m_HID, m_RCDevice, [sidetoneState.OnAvailabilityChanged]),
                    new QEService.Feature.MicrophoneFeature.State.ReadWrite.HIDV3(m_IPC, m_HID, m_Profile, m_MessageOwner, m_RCDevice),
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
                    new QEService.Feature.HIDV3SerialNumberFeature.Service(m_IPC, m_HID, m_RCDevice, null, HIDV3Device.DIRECT),
                    new QEService.Feature.SpatialSoundFeature.CalibrationMode.HIDV3(m_IPC, m_HID, OnCalibrationStateChanged),
                    audioSignalDetect,
                    new QEService.Feature.SpatialSoundFeature.AudioSignalDetect.Refresh(m_IPC, audioSignalDetect.Execute),
                    m_CalibrationCaptureDeviceProp,
                    m_CalibrationRenderDeviceProp,
                    factoryReset,
                    m_AirohaExRenderEqFeature,
                    new QEService.Feature.AudioFeature.RenderAudioEffectFeature(renderSession, m_BaseInfo.ProductManager.GetIPCService(), 0,
                        [
                            new QEService.Feature.AudioFeature.RenderAudioSpectrumFeature(m_IPC, renderSession),
                            new QEService.Feature.SpatialSoundFeature.TalvitraX(m_Profile, m_MessageOwner, m_RCDevice, m_IPC,
                                new QESE.Hx3DSpatialEffect(), renderSession, hx3DEQFile),
                            new QEService.Feature.AudioFeature.RenderAEFootStepFeature(m_Profile, m_MessageOwner, m_IPC, renderSession, m_FootstepManager, footstepConfig, m_BaseInfo.ProductType),
                            new QEService.Feature.AudioFeature.RenderAELimiterFeature(renderSession, aeLimiterFile),
                            new QEService.Feature.Nanoleaf.NanoleafCrossControlFeature.Controler(m_BaseInfo.Service.CrossControlManager, renderSession),
                            new QEService.Feature.AudioFeature.RenderStreamDumpFeature(m_IPC, renderSession),
                            new QEService.Feature.AudioFeature.RenderPlaybackSessionFeature(IsStartedUpgrade),
                            new QEService.Feature.AudioFeature.GameRenderDevicePathFeature(m_IPC, m_RCDevice),
                        ]),
                    new QEService.Feature.AudioFeature.CaptureAudioEffectFeature(captureSession, m_BaseInfo.ProductManager.GetIPCService(), 2,
                        [
                            quantumCaptureFeature,
                            new QEService.Feature.AudioFeature.CaptureDeviceFeature(m_CaptureAudioDevice, false),
                            new QEService.Feature.MicrophoneFeature.Gain.SystemGain(m_Profile, m_MessageOwner, m_RCDevice, m_CaptureAudioDevice, MIC_VOLUME_RATE),
                            new QEService.Feature.AudioFeature.AEMicDSPFeature(m_Profile, m_MessageOwner, m_IPC, captureSession, m_CaptureAudioDevice, 7),
                            new QEService.Feature.AudioFeature.CaptureStreamDumpFeature(m_IPC, captureSession),
                            new QEService.Feature.AudioFeature.CaptureDevicePathFeature(m_IPC),
                        ]),
                    new QEService.Feature.AudioFeature.GameDefaultDeviceFeature(2),
                ];
                // Applies the shared set; subclass constructors run after this and call
                // ApplyFeatureList again with their own extra features.
                ApplyFeatureList(features);
            }

            /// <summary>
            /// Drops any calibration subscription before base teardown so the manager stops calling
            /// back into this object.
            /// </summary>
            protected override void OnDestroy()
            {
                m_BaseInfo.ProductManager.UnsubscribeProduct(m_CalibrationProductName);
                base.OnDestroy();
            }

            /// <summary>
            /// Base profile start runs first so profile data exists before the first EQ preset is
            /// set up.
            /// </summary>
            protected override void OnProfileStarted()
            {
                base.OnProfileStarted();

                // init the first EQ preset
                m_AirohaExRenderEqFeature.InitEQPresetData();
            }

            /// <summary>
            /// A false from the base open returns at once with no refresh or sync. On success, HID
            /// commands are refreshed before the sync signal, the same order used on wireless
            /// link-up.
            /// </summary>
            protected override bool OnHIDDeviceOpened()
            {
                if (!base.OnHIDDeviceOpened())
                {
                    return false;
                }

                RefreshHIDCommand();

                // After receiving sync signal, the client will reget capability list from server.
                // Server also sends capability list from server to client.
                m_BaseInfo.ProductManager.ProductProfileSyncReady();
                return true;
            }

            /// <summary>
            /// On start, subscribes to the calibration type with this object as listener, and
            /// OnProductReady follows once that product is ready. On stop, unsubscribes and, if a
            /// calibration product is still marked active, clears the state and calls its
            /// StopCalibration.
            /// </summary>
            void OnCalibrationStateChanged(in HIDV3_OPERATION_STATUS status)
            {
                if (status.Start)
                {
                    m_BaseInfo.ProductManager.SubscribeProduct(m_CalibrationProductName, this);
                }
                else
                {
                    m_BaseInfo.ProductManager.UnsubscribeProduct(m_CalibrationProductName);

                    // calibration product may become unready after its BaseInfo.Device reports invalid,
                    // and m_bIsCalibrating is still true because it has not invoked IProductListener(this).OnProductNotReady yet
                    if (m_bIsCalibrating)
                    {
                        // Being in the calibrating state means OnProductReady has stored a
                        // product.
                        QE.Verify(m_pCalibrationProduct != null);

                        m_bIsCalibrating = false;
                        m_pCalibrationProduct.StopCalibration();
                        m_pCalibrationProduct = null;
                    }
                }
            }

            /// <summary>
            /// Called by the manager for the subscribed type; asserts the concrete type, stores it,
            /// and publishes its render and capture paths to the calibration properties.
            /// </summary>
            public void OnProductReady(IProduct product)
            {
                QE.Verify(product is ProductQ850Calibration.Product);

                m_pCalibrationProduct = (ProductQ850Calibration.Product)product;
                m_bIsCalibrating = true;

                m_CalibrationRenderDeviceProp.Ready(m_pCalibrationProduct.GetRenderDevicePath());
                m_CalibrationCaptureDeviceProp.Ready(m_pCalibrationProduct.GetCaptureDevicePath());
            }

            /// <summary>
            /// Releases the properties using the stored product's paths, then unsubscribes; the
            /// next calibration start subscribes again. The product reference itself is left in
            /// place.
            /// </summary>
            public void OnProductNotReady(IProduct product)
            {
                QE.Verify(product == m_pCalibrationProduct);

                m_bIsCalibrating = false;

                m_CalibrationRenderDeviceProp.NotReady(m_pCalibrationProduct.GetRenderDevicePath());
                m_CalibrationCaptureDeviceProp.NotReady(m_pCalibrationProduct.GetCaptureDevicePath());
                m_BaseInfo.ProductManager.UnsubscribeProduct(m_CalibrationProductName);
            }

            /// <summary>
            /// Hook for subclasses; the base version does nothing.
            /// </summary>
            protected virtual void OnEQPresetSelectionChanged(GESTURE_ROTATE_INFO value)
            {
            }

            /// <summary>
            /// Copies the calibration data, per-side gains and timestamp from the input but forces
            /// SampleRate to 48000; any other fields of the input are left at their default values
            /// in the result.
            /// </summary>
            private AIROHA_EQ_EX_DATA ValidatorEQData(in AIROHA_EQ_EX_DATA value)
            {
                return new AIROHA_EQ_EX_DATA()
                {
                    Calibration = value.Calibration,

                    SampleRate = 48000,
                    LeftTotalGain = value.LeftTotalGain,
                    RightTotalGain = value.RightTotalGain,
                    LastTimestamp = value.LastTimestamp
                };
            }

            /// <summary>
            /// Controls handed to the gesture feature by both subclasses; DEFAULT_GESTURE_VALUE
            /// lists the same eight controls in the same order.
            /// </summary>
            protected static readonly QECommon.GestureControlType[] GESTURE_CONTROL_TYPE_LIST = new QECommon.GestureControlType[]
            {
                GestureControlType.DIAL_1,
                GestureControlType.DIAL_2,
                GestureControlType.BUTTON_SHORT_PRESS,
                GestureControlType.BUTTON_LONG_PRESS,
                GestureControlType.BUTTON_DOUBLE_PRESS,
                GestureControlType.BUTTON2_SHORT_PRESS,
                GestureControlType.BUTTON2_LONG_PRESS,
                GestureControlType.BUTTON2_DOUBLE_PRESS
            };

            /// <summary>
            /// Default mapping: each of the eight controls set to action NONE.
            /// </summary>
            protected static readonly GESTURE_CONTROL_ITEM[] DEFAULT_GESTURE_VALUE = new GESTURE_CONTROL_ITEM[]
            {
                new GESTURE_CONTROL_ITEM()
                {
                    eControl = GestureControlType.DIAL_1,
                    eAction = GestureActionType.NONE
                },
                new GESTURE_CONTROL_ITEM()
                {
                    eControl = GestureControlType.DIAL_2,
                    eAction = GestureActionType.NONE
                },
                new GESTURE_CONTROL_ITEM()
                {
                    eControl = GestureControlType.BUTTON_SHORT_PRESS,
                    eAction = GestureActionType.NONE
                },
                new GESTURE_CONTROL_ITEM()
                {
                    eControl = GestureControlType.BUTTON_LONG_PRESS,
                    eAction = GestureActionType.NONE
                },
                new GESTURE_CONTROL_ITEM()
                {
                    eControl = GestureControlType.BUTTON_DOUBLE_PRESS,
                    eAction = GestureActionType.NONE
                },
                new GESTURE_CONTROL_ITEM()
                {
                    eControl = GestureControlType.BUTTON2_SHORT_PRESS,
                    eAction = GestureActionType.NONE
                },
                new GESTURE_CONTROL_ITEM()
                {
                    eControl = GestureControlType.BUTTON2_LONG_PRESS,
                    eAction = GestureActionType.NONE
                },
                new GESTURE_CONTROL_ITEM()
                {
                    eControl = GestureControlType.BUTTON2_DOUBLE_PRESS,
                    eAction = GestureActionType.NONE
                }
            };

        }

        /// <summary>
        /// Raw-HID factory parameterized by product type and IDs so one class can serve a
        /// calibration device; Q850Calibration supplies the values.
        /// </summary>
        public class ProductQ850Calibration : RawUSBProductFactory
        {
            string m_ProductType;
            ushort m_VendorID;
            ushort m_ProductID;

            public ProductQ850Calibration(ProductManager manager, string productType, ushort vendorID, ushort productID) : base(manager)
            {
                m_ProductType = productType;
                m_VendorID = vendorID;
                m_ProductID = productID;
            }

            protected override bool OnStart()
            {
                return Create(m_VendorID, m_ProductID);
            }

            protected override void OnStop()
            {
                Destroy();
            }

            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                // The product type set here is the key that the headset products subscribe to.
                info.SetData(m_ProductType, m_VendorID, m_ProductID, DeviceConnectType.USB, 3);
                return new Product(info);
            }

            /// <summary>
            /// Tracks at most one capture and one render endpoint path; an empty string means none
            /// is connected.
            /// </summary>
            public class Product : RawHIDV3Product
            {
                private string m_CaptureDevicePath = string.Empty;
                private string m_RenderDevicePath = string.Empty;

                public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
                {
                }

                /// <summary>
                /// The base runs first; then, for a usage page that IsValidHIDDevice accepts, the
                /// HID device is opened and reported ready for calibration with the opened handle.
                /// </summary>
                protected override void OnHIDDeviceConnected(string hidDeviceID, uint mediaInterface, ushort usagePage, ushort usage)
                {
                    base.OnHIDDeviceConnected(hidDeviceID, mediaInterface, usagePage, usage);

                    // check primary interface is opened
                    if (IsValidHIDDevice(usagePage))
                    {
                        OpenHIDDevice(hidDeviceID);
                        CalibrationDeviceReady(m_HID);
                    }
                }

                /// <summary>
                /// Mirrors the connect order in reverse: readiness is withdrawn and the handle
                /// closed before the base sees the disconnect. Only a disconnect of the stored
                /// device path does this.
                /// </summary>
                protected override void OnHIDDeviceDisconnected(string hidDeviceID)
                {
                    if (m_DevicePath == hidDeviceID)
                    {
                        CalibrationDeviceUnready();
                        CloseHIDDevice(hidDeviceID);
                    }

                    base.OnHIDDeviceDisconnected(hidDeviceID);
                }

                /// <summary>
                /// Asserts that no endpoint of the same direction is already recorded, stores the
                /// path, and reports it before the base handler runs; a second capture endpoint
                /// without a disconnect in between fails the assertion.
                /// </summary>
                protected override void OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
                {
                    if (bCapture)
                    {
                        QE.Verify(m_CaptureDevicePath == string.Empty);
                        m_CaptureDevicePath = audioDeviceID;
                    }
                    else
                    {
                        QE.Verify(m_RenderDevicePath == string.Empty);
                        m_RenderDevicePath = audioDeviceID;
                    }

                    CalibrationAudioDeviceReady(audioDeviceID, bCapture);
                    base.OnAudioDeviceConnected(audioDeviceID, mediaInterface, bCapture);
                }

                /// <summary>
                /// Here the base runs first, then readiness is withdrawn, then the stored path is
                /// cleared after asserting that one was recorded.
                /// </summary>
                protected override void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
                {
                    base.OnAudioDeviceDisconnected(audioDeviceID, bCapture);
                    CalibrationAudioDeviceUnready(audioDeviceID, bCapture);

                    if (bCapture)
                    {
                        QE.Verify(m_CaptureDevicePath != string.Empty);
                        m_CaptureDevicePath = string.Empty;
                    }
                    else
                    {
                        QE.Verify(m_RenderDevicePath != string.Empty);
                        m_RenderDevicePath = string.Empty;
                    }
                }

                public void StopCalibration()
                {

                }

                /// <summary>
                /// Returns an empty string while the matching endpoint is not connected.
                /// </summary>
                public string GetCaptureDevicePath()
                {
                    return m_CaptureDevicePath;
                }

                public string GetRenderDevicePath()
                {
                    return m_RenderDevicePath;
                }
            }
        }

        /// <summary>
        /// Wireless variant: adds a wake monitor, a wireless connection, a remote-control creation
        /// feature tied to that connection, and gestures on top of the base features.
        /// </summary>
        public class Q850Product : ProductQ850Base
        {
            public Q850Product(USB_PRODUCT_BASE_INFO baseInfo, string calibrationProductName,
                string hx3DName, string aeLimiterPath, string footstepConfig, RCCategoryID rcCategoryID) :
                base(baseInfo, calibrationProductName, hx3DName, aeLimiterPath, footstepConfig, rcCategoryID)
            {
                List<IFeature> features = [];

                var wakupMonitor = new PowerFeature.SystemPowerWakupMonitor(m_BaseInfo.Service, m_HID);

                var wirelessConnection = new MiscFeature.WirelessConnection.HIDV3(
                    m_IPC, m_HID, m_MessageOwner, wakupMonitor, OnWirelessConnectionChanged);

                // Applied after the base constructor has already applied the shared list.
                features.AddRange([
                    new MiscFeature.RCWirelessDeviceCreateFeature(m_RCManager, m_RCDevice, GetProductInfo(), wirelessConnection),
                    wakupMonitor,
                    wirelessConnection,
                    new HIDV3GestureControlFeature(m_IPC, m_HID, m_Profile, m_MessageOwner, GESTURE_CONTROL_TYPE_LIST, DEFAULT_GESTURE_VALUE)
                    ]);

                ApplyFeatureList(features.ToArray());
            }

            /// <summary>
            /// On link-up, refreshes HID commands and then signals profile sync; a disconnected
            /// status does nothing here.
            /// </summary>
            private void OnWirelessConnectionChanged(
                in QECommon.HIDV3_CONNECTION_STATUS connection)
            {
                if (connection.IsConnected())
                {
                    RefreshHIDCommand();

                    // After receiving sync signal, the client will reget capability list from server.
                    // Server also sends capability list from server to client.
                    m_BaseInfo.ProductManager.ProductProfileSyncReady();
                }
            }
        }

        /// <summary>
        /// Wired variant: no wireless monitoring, and it uses the plain remote-control creation
        /// feature instead of the wireless one.
        /// </summary>
        public class Q850UACProduct : ProductQ850Base
        {
            public Q850UACProduct(USB_PRODUCT_BASE_INFO baseInfo, string calibrationProductName,
                string hx3DEQName, string aeLimiterPath, string footstepConfig, RCCategoryID rcCategoryID) :
                base(baseInfo, calibrationProductName, hx3DEQName, aeLimiterPath, footstepConfig, rcCategoryID)
            {
                List<IFeature> features = [
                    new MiscFeature.RCDeviceCreateFeature(m_RCManager, m_RCDevice, GetProductInfo()),
                    new HIDV3GestureControlFeature(m_IPC, m_HID, m_Profile, m_MessageOwner, GESTURE_CONTROL_TYPE_LIST, DEFAULT_GESTURE_VALUE)
                    ];

                ApplyFeatureList(features.ToArray());
            }
        }

        public class Q850Calibration : ProductQ850Calibration
        {
            /// <summary>
            /// Vendor and product IDs of the calibration device, paired with the shared calibration
            /// product type.
            /// </summary>
            public Q850Calibration(ProductManager manager) : base(manager, 
                Q850_CALIBRATION_PRODUCT_TYPE, 
                0x0ecb, 
                0x219c)
            {
            }
        }

        /// <summary>
        /// The wireless and wired concrete products differ only in base class; both pass the same
        /// calibration type, EQ config file, limiter file, footstep config and category.
        /// </summary>
        public class Q850 : Q850Product
        {
            public Q850(USB_PRODUCT_BASE_INFO baseInfo) :
                base(baseInfo, Q850_CALIBRATION_PRODUCT_TYPE,
                    "EqConfig-Q850.xml",
                    "QELimiter-Q850.xml",
                    ProductAEFootStepConfig.Q850, RCCategoryID.QUANTUM_850)
            {

            }
        }

        public class Q850UAC : Q850UACProduct
        {
            public Q850UAC(USB_PRODUCT_BASE_INFO baseInfo) :
                base(baseInfo, Q850_CALIBRATION_PRODUCT_TYPE,
                    "EqConfig-Q850.xml",
                    "QELimiter-Q850.xml",
                    ProductAEFootStepConfig.Q850, RCCategoryID.QUANTUM_850)
            {

            }
        }
    }
}
