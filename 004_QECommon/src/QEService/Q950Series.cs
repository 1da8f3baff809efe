/*
 * Defines the headset product classes for one series and the separate raw-USB calibration product
 * they pair with. ProductQ950Base builds the shared feature set in its constructor and hands it to
 * ApplyFeatureList, and subclasses then apply extra features of their own. When the device's
 * calibration-mode feature reports a start, the headset subscribes to the calibration product by
 * name, and the product manager calls OnProductReady with that product. Its render and capture
 * audio paths are then pushed into the calibration device properties. A stop report, a not-ready
 * callback or destruction of the headset unsubscribes again.
 */
using static FeatureRoute.FRBSControlFeature;
using QECommon;
using QECommon.Feature;
using QEDebug;
using QEService.Feature;
using static QEService.Feature.AirohaEqFeature;
using static QEService.Feature.AirohaExRenderEqFeature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.SpatialSoundFeature;
using System.Collections.Concurrent;
using static QEService.Feature.QuantumCaptureEqFeature;

namespace QEService
{
    class Q950Series
    {

        /// <summary>
        /// Each constant is used twice: the calibration factory stamps it as the product type in
        /// NewProduct, and the headset classes pass it as the name they subscribe to. The two must
        /// match, or OnProductReady is never called.
        /// </summary>
        const string Q950_CALIBRATION_PRODUCT_TYPE = "Q950Calibration";

        const string Q950X_CALIBRATION_PRODUCT_TYPE = "Q950XCalibration";

        public Q950Series()
        {
        }

        /// <summary>
        /// Shared base for the wired and UAC headset variants; it also acts as the IProductListener
        /// for its own calibration product.
        /// </summary>
        public class ProductQ950Base : HIDV3USBProduct, IProductListener
        {
            /// <summary>
            /// Passed to the system microphone gain feature as its rate argument.
            /// </summary>
            protected const ushort MIC_VOLUME_RATE = 100;
            protected const byte MAX_VOLUME_INDEX = 100;
            readonly IOverlayControlPropertyListened m_pIOverlayControlPropertyListened = null;
            readonly IProxyProductListener m_pProxyListener = null;
            protected readonly Feature.AirohaExRenderEqFeature.Service m_AirohaExRenderEqFeature = null;
            readonly CalibrationCaptureDevice m_CalibrationCaptureDeviceProp = null;
            readonly CalibrationRenderDevice m_CalibrationRenderDeviceProp = null;
            /// <summary>
            /// Key used for SubscribeProduct and UnsubscribeProduct; it comes from the subclass and
            /// is one of the two calibration type constants.
            /// </summary>
            readonly string m_CalibrationProductName = null;
            /// <summary>
            /// Set together with m_pCalibrationProduct in OnProductReady; OnCalibrationStateChanged
            /// reads it to decide whether StopCalibration must be called on a stop.
            /// </summary>
            bool m_bIsCalibrating = false;
            ProductQ950Calibration.Product m_pCalibrationProduct = null;
            readonly FRBSProvider m_BSCrossControlProvider = null;
            protected readonly CaptureSessionFeature m_CaptureAudioDevice = null;

            public ProductQ950Base(USB_PRODUCT_BASE_INFO baseInfo, string calibrationProductName, string hx3DEQFile, string aeLimiterFile,
                string footstepConfig, RCCategoryID rcCategoryID, IOverlayControlPropertyListened overlayControlPropertyListened,
                IProxyProductListener pProxyListener) : base(baseInfo)
            {
                m_CalibrationProductName = calibrationProductName;
                m_pIOverlayControlPropertyListened = overlayControlPropertyListened;
                m_pProxyListener = pProxyListener;
                // The provider type is looked up from the product type. This one instance is
                // shared by the render EQ, sidetone, battery, TalvitraX, playback-session and gain
                // features, and it is also registered as a feature itself.
                m_BSCrossControlProvider = new FRBSProvider(BSControlProviderMap.GetProviderType(baseInfo.ProductType), baseInfo.Service.CrossControlManager);

                var renderSession = new QESE.SEService();
                var captureSession = new QESE.SEService();
                var hx3d = new QESE.Hx3DSpatialEffect();
                // One remote-control device is shared by every feature that takes rcDevice, so
                // they all report under the same category ID.
                var rcDevice = new RCDevice(m_BaseInfo.Device, m_MessageOwner, rcCategoryID, m_RCManager);
                m_CaptureAudioDevice = new CaptureSessionFeature();
                m_CalibrationCaptureDeviceProp = new CalibrationCaptureDevice(m_IPC);
                m_CalibrationRenderDeviceProp = new CalibrationRenderDevice(m_IPC);

                // The EQ feature calls back into this class through OnEQPresetSelectionChanged and
                // runs every EQ value through ValidatorEQData.
                m_AirohaExRenderEqFeature = new Feature.AirohaExRenderEqFeature.Service(
                    m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice,
                    EqDefaultPresets.Q950_SERIES_DEFAULT_RENDER_EQ_CATEGORY_IDS, EqDefaultPresets.Q950_SERIES_DEFAULT_RENDER_EQ_PRESETS,
                    EqDefaultPresets.Q950_SERIES_DEFAULT_RENDER_EQ_PRESET, OnEQPresetSelectionChanged, ValidatorEQData, true, m_BSCrossControlProvider);

                // The capture EQ runs on captureSession, the same session later given to
                // CaptureAudioEffectFeature and the mic DSP feature.
                var quantumCaptureFeature = new QEService.Feature.QuantumCaptureEqFeature.Service(
                    m_IPC, m_Profile, m_MessageOwner, rcDevice, captureSession,
                    EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS, EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET, null);

                var sidetoneState = new QEService.Feature.MicrophoneFeature.SideTone.HIDV3(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice, m_BSCrossControlProvider);
                // hx3d is shared with TalvitraX below, so head-tracking data and spatial rendering
                // act on the same effect object.
                var headTrackingData = new HeadTrackingData.HIDV3(m_Profile, m_MessageOwner, m_IPC, m_HID, default, hx3d);
                var recenterConfirm = new Recenter.Confirm(m_IPC, m_Profile);
                var audioSignalDetect = new AudioSignalDetect.HIDV3(m_IPC, m_HID);
                var spatialSoundMode = new SurroundSound.HIDV3(m_IPC, m_HID);
                var talvitraX = new TalvitraX(m_Profile, m_MessageOwner, rcDevice, m_IPC, hx3d, renderSession, hx3DEQFile, null, false, true, m_BSCrossControlProvider);
                // Keeps the device's surround mode in step with the spatial sound type chosen in
                // software. The type is converted to the device enum before it is written through
                // spatialSoundMode.
                talvitraX.OnSpatialSoundTypeChanged = (in HX_SPATIAL_SOUND_TYPE type) =>
                    spatialSoundMode.SpatialSoundMode = HIDV3_SPATIAL_SOUND_MODE.ConvertToDeviceSptailSoundType(type);

                // Before the device reset runs, both EQ features are reset and only then is the
                // profile restored to factory settings, so values written back by the EQ resets
                // are overwritten.
                var factoryReset = new FactoryReset.HIDV3(m_IPC, m_HID)
                {
                    OnPreFactoryReset = () =>
                    {
                        m_AirohaExRenderEqFeature.Reset();
                        quantumCaptureFeature.Reset();
                        m_Profile.RestoreFactorySetting();
                    }
                };

                // Features are wired through delegates rather than looked up. Mic availability
                // notifies sidetone, the refresh feature calls audioSignalDetect.Execute, and
                // Recenter calls into headTrackingData and recenterConfirm. The nested arrays are
                // the sub-features of the render and capture effect sessions.
                IFeature[] features =
                [
                    m_BSCrossControlProvider,
                    new QEService.Feature.CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, in CardLayoutOrder.Q950_SERIES_DEFAULT_CARD_LAYOUT_ORDER, CardLayoutOrderType.V1, true),
                    sidetoneState,
                    new QEService.Feature.MicrophoneFeature.Availability.HIDV3(m_IPC, m_HID, rcDevice, [sidetoneState.OnAvailabilityChanged]),
                    new QEService.Feature.MicrophoneFeature.State.ReadWrite.HIDV3(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice),
                    new QEService.Feature.MicrophoneFeature.GameChatBalance.ReadOnly.HIDV3(m_IPC, m_HID),
                    new QEService.Feature.PowerFeature.AutoPowerOff.HIDV3(m_IPC, m_HID, m_Profile, m_MessageOwner),
                    new QEService.Feature.PowerFeature.Battery.HIDV3Left(m_IPC, m_HID, rcDevice, OnBatteryChanged, m_BSCrossControlProvider),
                    new FunctionAvailable(m_IPC),
                    new DeviceColor.HIDV3(m_IPC, m_HID, rcDevice),
                    new DeviceName.HIDV3(m_IPC, m_HID),
                    new MTU.HIDV3(m_IPC, m_HID, m_HID.UpdateMTUSize),
                    new QEService.Feature.MiscFeature.ProductID.HIDV3(m_IPC, m_HID),
                    new FirmwareVersion.HIDV3(m_IPC, m_HID, rcDevice),
                    new FullFirmwareVersion.HIDV3(m_IPC, m_HID),
                    new Bluetooth.HIDV3(m_IPC, m_HID),
                    new QEService.Feature.HIDV3SerialNumberFeature.Service(m_IPC, m_HID, rcDevice, null, HIDV3Device.DIRECT),
                    new QEService.Feature.HIDV3GestureControlFeature(m_IPC, m_HID, m_Profile, m_MessageOwner, GESTURE_CONTROL_TYPE_LIST, DEFAULT_GESTURE_VALUE),
                    new SpatialSoundFeature.CalibrationMode.HIDV3(m_IPC, m_HID, OnCalibrationStateChanged),
                    audioSignalDetect,
                    spatialSoundMode,
                    new AudioSignalDetect.Refresh(m_IPC, audioSignalDetect.Execute),
                    headTrackingData,
                    recenterConfirm,
                    new Recenter.HIDV3(m_IPC, m_HID, headTrackingData.Recenter, recenterConfirm.ConfirmRecenter),
                    m_CalibrationCaptureDeviceProp,
                    m_CalibrationRenderDeviceProp,
                    factoryReset,
                    m_AirohaExRenderEqFeature,
                    new RenderAudioEffectFeature(renderSession, m_BaseInfo.ProductManager.GetIPCService(), 0,
                        [
                            new RenderAudioSpectrumFeature(m_IPC, renderSession),
                            talvitraX,
                            new RenderAEFootStepFeature(m_Profile, m_MessageOwner, m_IPC, renderSession, m_FootstepManager, footstepConfig, m_BaseInfo.ProductType),
                            new RenderAELimiterFeature(renderSession, aeLimiterFile),
                            new QEService.Feature.Nanoleaf.NanoleafCrossControlFeature.Controler(m_BaseInfo.Service.CrossControlManager, renderSession),
                            new RenderStreamDumpFeature(m_IPC, renderSession),
                            new RenderPlaybackSessionFeature(IsStartedUpgrade, m_BSCrossControlProvider),
                            new GameRenderDevicePathFeature(m_IPC, rcDevice),
                        ]),
                    new CaptureAudioEffectFeature(captureSession, m_BaseInfo.ProductManager.GetIPCService(), 2,
                        [
                            quantumCaptureFeature,
                            new CaptureDeviceFeature(m_CaptureAudioDevice, false),
                            new QEService.Feature.MicrophoneFeature.Gain.SystemGain(m_Profile, m_MessageOwner, rcDevice, m_CaptureAudioDevice, MIC_VOLUME_RATE, null, m_BSCrossControlProvider),
                            new AudioFeature.AEMicDSPFeature(m_Profile, m_MessageOwner, m_IPC, captureSession, m_CaptureAudioDevice, 7),
                            new CaptureStreamDumpFeature(m_IPC, captureSession),
                            new CaptureDevicePathFeature(m_IPC),
                        ]),
                    new GameDefaultDeviceFeature(2),
                ];
                // Runs inside the base constructor, so these features are applied before any
                // subclass constructor adds its own.
                ApplyFeatureList(features);
            }

            protected override void OnDestroy()
            {
                // Drops any pending calibration subscription before base teardown, so the manager
                // cannot call back into a destroyed product.
                m_BaseInfo.ProductManager.UnsubscribeProduct(m_CalibrationProductName);
                base.OnDestroy();
            }

            protected override void OnProfileStarted()
            {
                base.OnProfileStarted();

                // EQ preset data is initialised only after the base has started the profile it
                // reads from.
                m_AirohaExRenderEqFeature.InitEQPresetData();
            }

            protected override bool OnHIDDeviceOpened()
            {
                // If the base fails to open the device, the refresh and the sync notice are both
                // skipped.
                if (!base.OnHIDDeviceOpened())
                {
                    return false;
                }

                RefreshHIDCommand();

                // Tells the manager this product's profile can be synced, but only after the HID
                // commands have been refreshed.
                m_BaseInfo.ProductManager.ProductProfileSyncReady();

                return true;
            }

            /// <summary>
            /// Called by the calibration-mode feature. A start registers this object as listener
            /// for the calibration product. Any other status unsubscribes and, if a calibration
            /// product had become ready, stops it and forgets it.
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

                    // A stop can arrive before the calibration product ever became ready; then
                    // there is nothing to stop.
                    if (m_bIsCalibrating)
                    {
                        QE.Verify(m_pCalibrationProduct != null);
                        m_bIsCalibrating = false;
                        m_pCalibrationProduct.StopCalibration();
                        m_pCalibrationProduct = null;
                    }
                }
            }

            /// <summary>
            /// The proxy listener is told the paired product is ready only after base readiness
            /// completes. On not-ready, it is told before base teardown.
            /// </summary>
            public override void OnReady() 
            {
                base.OnReady();
                m_pProxyListener?.OnPairedProductReady(true);
            }
            public override void OnNotReady() 
            {
                m_pProxyListener?.OnPairedProductReady(false);
                base.OnNotReady();
            }

            /// <summary>
            /// Manager callback after a subscription. It keeps the calibration product and
            /// publishes its current render and capture paths; a path is an empty string if that
            /// audio device has not connected yet.
            /// </summary>
            public void OnProductReady(IProduct product)
            {
                // Only the calibration product type is expected here, because the only
                // subscription made uses the calibration name.
                QE.Verify(product is ProductQ950Calibration.Product);

                m_pCalibrationProduct = (ProductQ950Calibration.Product)product;
                m_bIsCalibrating = true;

                m_CalibrationRenderDeviceProp.Ready(m_pCalibrationProduct.GetRenderDevicePath());
                m_CalibrationCaptureDeviceProp.Ready(m_pCalibrationProduct.GetCaptureDevicePath());
            }

            /// <summary>
            /// Manager callback when the calibration product goes away. It withdraws the published
            /// paths and ends the subscription.
            /// </summary>
            public void OnProductNotReady(IProduct product)
            {
                // Must be the same product that was delivered by OnProductReady.
                QE.Verify(product == m_pCalibrationProduct);

                m_bIsCalibrating = false;

                m_CalibrationRenderDeviceProp.NotReady(m_pCalibrationProduct.GetRenderDevicePath());
                m_CalibrationCaptureDeviceProp.NotReady(m_pCalibrationProduct.GetCaptureDevicePath());

                m_BaseInfo.ProductManager.UnsubscribeProduct(m_CalibrationProductName);
            }

            /// <summary>
            /// Eight controls, in the same order as DEFAULT_GESTURE_VALUE; both are passed to the
            /// gesture control feature.
            /// </summary>
            protected readonly static QECommon.GestureControlType[] GESTURE_CONTROL_TYPE_LIST = [
                GestureControlType.DIAL_1,
                GestureControlType.DIAL_2,
                GestureControlType.BUTTON_SHORT_PRESS,
                GestureControlType.BUTTON_LONG_PRESS,
                GestureControlType.BUTTON_DOUBLE_PRESS,
                GestureControlType.BUTTON2_SHORT_PRESS,
                GestureControlType.BUTTON2_LONG_PRESS,
                GestureControlType.BUTTON2_DOUBLE_PRESS
                ];

            /// <summary>
            /// The default assigns no action to every control in GESTURE_CONTROL_TYPE_LIST.
            /// </summary>
            protected readonly static GESTURE_CONTROL_ITEM[] DEFAULT_GESTURE_VALUE = [
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.DIAL_1, eAction = GestureActionType.NONE },
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.DIAL_2, eAction = GestureActionType.NONE },
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.BUTTON_SHORT_PRESS, eAction = GestureActionType.NONE },
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.BUTTON_LONG_PRESS, eAction = GestureActionType.NONE },
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.BUTTON_DOUBLE_PRESS, eAction = GestureActionType.NONE },
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.BUTTON2_SHORT_PRESS, eAction = GestureActionType.NONE },
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.BUTTON2_LONG_PRESS, eAction = GestureActionType.NONE },
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.BUTTON2_DOUBLE_PRESS, eAction = GestureActionType.NONE }
                ];


            /// <summary>
            /// Battery changes are forwarded to the overlay and the proxy listener; either may be
            /// null, as in the UAC variants.
            /// </summary>
            void OnBatteryChanged(BSControlProviderType providerType, HIDV3_DEVICE_BATTERY_STATUS value)
            {
                m_pIOverlayControlPropertyListened?.OnBatteryLevelChanged(providerType, value);
                m_pProxyListener?.OnPairedProductBatteryChanged(value);
            }

            /// <summary>
            /// Empty hook for EQ preset selection from a gesture; a subclass may override it.
            /// </summary>
            protected virtual void OnEQPresetSelectionChanged(GESTURE_ROTATE_INFO value)
            {
            }

            /// <summary>
            /// Rebuilds the EQ data from calibration, both total gains and the timestamp, and
            /// forces the sample rate. For example, data carrying 44100 comes back with 48000, and
            /// any field not copied here takes its default value.
            /// </summary>
            private AIROHA_EQ_EX_DATA ValidatorEQData(in AIROHA_EQ_EX_DATA value)
            {
                return new AIROHA_EQ_EX_DATA
                {
                    Calibration = value.Calibration,
                    SampleRate = 48000u,
                    LeftTotalGain = value.LeftTotalGain,
                    RightTotalGain = value.RightTotalGain,
                    LastTimestamp = value.LastTimestamp
                };
            }
        }
        /// <summary>
        /// Factory that creates the raw USB calibration product for one vendor and product ID pair.
        /// </summary>
        public class ProductQ950Calibration:RawUSBProductFactory
        {
            readonly string m_ProductType = null;
            readonly ushort m_VendorID = 0;
            readonly ushort m_ProductID = 0;
            public ProductQ950Calibration(ProductManager manager, string productType, ushort vendorID, ushort productID) :
                base(manager)
            {
                m_ProductType = productType;
                m_VendorID = vendorID;
                m_ProductID = productID;
            }

            protected override bool OnStart()
            {
                // The result of Create is returned as the start result.
                return Create(m_VendorID, m_ProductID);
            }
            protected override void OnStop()
            {
                Destroy();
            }

            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                // Fills in the product type and IDs before construction, so the product carries
                // the type the headset subscribes to.
                info.SetData(m_ProductType, m_VendorID, m_ProductID, DeviceConnectType.USB, 3);
                return new Product(info);
            }

            /// <summary>
            /// Tracks one HID device and at most one capture and one render audio device; it
            /// reports each to the calibration hooks as they come and go.
            /// </summary>
            public class Product : RawHIDV3Product
            {
                /// <summary>
                /// An empty string means no device of that direction is connected; the
                /// verifications in the audio handlers rely on this.
                /// </summary>
                string m_CaptureDevicePath = string.Empty;
                string m_RenderDevicePath = string.Empty;
                public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
                {
                }

                protected override void OnHIDDeviceConnected(string hidDeviceID, uint mediaInterface, ushort usagePage, ushort usage)
                {
                    base.OnHIDDeviceConnected(hidDeviceID, mediaInterface, usagePage, usage);

                    // Only a HID interface with an accepted usage page is opened and announced as
                    // the calibration device.
                    if (IsValidHIDDevice(usagePage))
                    {
                        OpenHIDDevice(hidDeviceID);
                        CalibrationDeviceReady(in m_HID);
                    }
                }

                protected override void OnHIDDeviceDisconnected(string hidDeviceID)
                {
                    // Only the HID device this product opened is torn down; notices for other
                    // interfaces go straight to the base.
                    if (m_DevicePath == hidDeviceID)
                    {
                        // Reported unready before the handle is closed.
                        CalibrationDeviceUnready();
                        CloseHIDDevice(hidDeviceID);
                    }

                    base.OnHIDDeviceDisconnected(hidDeviceID);
                }

                protected override void OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
                {
                    if (bCapture)
                    {
                        // Only one capture device is expected at a time; a second connect without
                        // a disconnect fails this check.
                        QE.Verify(m_CaptureDevicePath == String.Empty);
                        m_CaptureDevicePath = audioDeviceID;
                    }
                    else
                    {
                        QE.Verify(m_RenderDevicePath == String.Empty);
                        m_RenderDevicePath = audioDeviceID;
                    }
                    // Announced only after the path is stored, so the getters already return it.
                    CalibrationAudioDeviceReady(audioDeviceID, bCapture);

                    base.OnAudioDeviceConnected(audioDeviceID, mediaInterface, bCapture);
                }

                protected override void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
                {
                    // Here the base runs first, the reverse of the connect order, and the path is
                    // cleared last.
                    base.OnAudioDeviceDisconnected(audioDeviceID, bCapture);

                    CalibrationAudioDeviceUnready(audioDeviceID, bCapture);

                    if (bCapture)
                    {
                        QE.Verify(m_CaptureDevicePath != String.Empty);
                        m_CaptureDevicePath = String.Empty;
                    }
                    else
                    {
                        QE.Verify(m_RenderDevicePath != String.Empty);
                        m_RenderDevicePath = String.Empty;
                    }
                }
                public void StopCalibration()
                {
                }
                /// <summary>
                /// The getters return an empty string when no device of that direction is
                /// connected.
                /// </summary>
                public string GetCaptureDevicePath() => m_CaptureDevicePath;
                public string GetRenderDevicePath() => m_RenderDevicePath;
            }
        }
        /// <summary>
        /// Adds a paired-identity property, which starts with empty dongle and headset IDs, to the
        /// shared base.
        /// </summary>
        public abstract class Q950Product : ProductQ950Base
        {
            readonly PairdIdentify m_PairedInfoNotifyProp = null;
            public Q950Product(USB_PRODUCT_BASE_INFO baseInfo, string calibrationProductName, string hx3DName, string aeLimiterPath, string footstepConfig, RCCategoryID rcCategoryID, QECommon.Feature.IOverlayControlPropertyListened overlayControlPropertyListened, IProxyProductListener pProxyListener = null) :
                base(baseInfo, calibrationProductName, hx3DName, aeLimiterPath, footstepConfig, rcCategoryID, overlayControlPropertyListened, pProxyListener)
            {
                m_PairedInfoNotifyProp = new PairdIdentify(m_IPC, new() { DongleDeviceID = "", HeadsetDeviceID = "" });
                var features = new IFeature[]
                {
                    m_PairedInfoNotifyProp
                };
                // Applied after the base constructor's feature list.
                ApplyFeatureList(features);
            }

            /// <summary>
            /// Pushes new pairing IDs through the paired-identity property.
            /// </summary>
            public void NotifyPairedInfo(PAIRED_IDENTIFY_INFO info)
            {
                m_PairedInfoNotifyProp.Notify(in info);
            }
        }

        /// <summary>
        /// Variant without overlay or proxy listeners: both are passed as null, so battery and
        /// readiness forwarding do nothing. It adds a heartbeat feature.
        /// </summary>
        public class Q950UACProduct : ProductQ950Base
        {
            public Q950UACProduct(USB_PRODUCT_BASE_INFO baseInfo, string calibrationProductName, string hx3DEQName, string aeLimiterPath, string footstepConfig, RCCategoryID rcCategoryID) :
                base(baseInfo, calibrationProductName, hx3DEQName, aeLimiterPath, footstepConfig, rcCategoryID, null, null)
            {
                var features = new IFeature[]
                {
                    new Heartbeat.HIDV3(m_IPC, m_HID)
                };
                ApplyFeatureList(features);
            }
        }

        public class Q950Calibration : ProductQ950Calibration
        {
            /// <summary>
            /// The shared type name plus fixed vendor and product IDs; Q950XCalibration differs
            /// only in the type name and product ID.
            /// </summary>
            public Q950Calibration(ProductManager manager) : base(manager, Q950_CALIBRATION_PRODUCT_TYPE, 3787, 8489)
            {
            }
        }

        public class Q950XCalibration : ProductQ950Calibration
        {
            public Q950XCalibration(ProductManager manager) : base(manager, Q950X_CALIBRATION_PRODUCT_TYPE, 3787, 8513)
            {
            }
        }


        /// <summary>
        /// Q950 and Q950UAC pass the same calibration type, EQ and limiter files, footstep config
        /// and category; the X variants differ only in these arguments.
        /// </summary>
        public class Q950 : Q950Product
        {
            public Q950(USB_PRODUCT_BASE_INFO baseInfo, QECommon.Feature.IOverlayControlPropertyListened overlayControlPropertyListened, IProxyProductListener pProxyListener = null) :
                base(baseInfo, Q950_CALIBRATION_PRODUCT_TYPE, "EqConfig-Q950.xml", "QELimiter-Q950.xml", ProductAEFootStepConfig.Q950, RCCategoryID.QUANTUM_950, overlayControlPropertyListened, pProxyListener)
            {

            }
        }

        public class Q950UAC : Q950UACProduct
        {
            public Q950UAC(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, Q950_CALIBRATION_PRODUCT_TYPE, "EqConfig-Q950.xml", "QELimiter-Q950.xml", ProductAEFootStepConfig.Q950, RCCategoryID.QUANTUM_950)
            {

            }
        }

        public class Q950X : Q950Product
        {
            public Q950X(USB_PRODUCT_BASE_INFO baseInfo, QECommon.Feature.IOverlayControlPropertyListened overlayControlPropertyListened, IProxyProductListener pProxyListener = null) :
                base(baseInfo, Q950X_CALIBRATION_PRODUCT_TYPE, "EqConfig-Q950X.xml", "QELimiter-Q950X.xml", ProductAEFootStepConfig.Q950X, RCCategoryID.QUANTUM_950X, overlayControlPropertyListened, pProxyListener)
            {

            }
        }

        public class Q950XUAC : Q950UACProduct
        {
            public Q950XUAC(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, Q950X_CALIBRATION_PRODUCT_TYPE, "EqConfig-Q950X.xml", "QELimiter-Q950X.xml", ProductAEFootStepConfig.Q950X, RCCategoryID.QUANTUM_950X)
            {

            }
        }

    }
}
