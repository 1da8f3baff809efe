/*
 * Runs one dongle-connected USB product. OnStart asks the USBProductFactory base to create
 * products for a single vendor/product ID pair, and NewProduct stamps each product's base info and
 * builds the nested Product. OnRegister and OnUnregister bind and unbind the product name with the
 * manager, including a firmware-update chip group. The Product constructor creates a few shared
 * objects (an RC device, a capture session, a power wake monitor and the capture EQ service) and
 * passes each to several features before handing the whole list to ApplyFeatureList. Mute changes
 * reported by the device and the wireless reconnect sequence both travel through callbacks defined
 * in that constructor.
 */
using static QEService.Feature.MicrophoneFeature;
using QECommon.Feature;
using QECommon;
using QECommon.FOTA;
using QEService.Feature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.TalvitraSPECV2CaptureEqFeature;
using static QEService.Feature.MicrophoneFeature.Gain;
using static QEService.Feature.MicrophoneFeature.SignalStrength;
using static QEService.Feature.MicrophoneFeature.State.ReadWrite;
using static QEService.Feature.MicrophoneFeature.VoiceSetting;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.MiscFeature.Brightness;
using static QEService.Feature.MiscFeature.FactoryReset;
using static QEService.Feature.MiscFeature.FirmwareVersion;
using static QEService.Feature.MiscFeature.NoiseSuppression;
using static QEService.Feature.PowerFeature;
using static QEService.Feature.PowerFeature.AutoPowerOff;
using static QEService.Feature.PowerFeature.Battery;

namespace QEService
{
    class ProductQStreamWireless : USBProductFactory
    {
        #region Product
        /// <summary>
        /// Product state lives in the features built here, so all wiring between features happens
        /// in this constructor and not in later calls.
        /// </summary>
        private class Product : HIDV2Product
        {
            public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
            {
                // A single capture session object is shared by the voice-setting callback,
                // CaptureDeviceFeature, SystemGain and SystemMute. A mute reported by the device
                // therefore lands on the same session that gain and mute features drive.
                var captureAudioDevice = new CaptureSessionFeature();

                // The RC device is built before the features because most of them take it as a
                // constructor argument; it is also handed to RCWirelessDeviceCreateFeature
                // together with the wireless connection.
                var rcDevice = new RCDevice(
                    m_BaseInfo.Device,
                    m_MessageOwner,
                    RCCategoryID.QUANTUM_STREAM_WIRELESS,
                    m_RCManager);

                // The wake monitor is passed to the wireless connection and is also placed in the
                // feature list itself, so it is applied as a feature as well as used by the
                // connection.
                SystemPowerWakupMonitor powerWakupMonitor = new SystemPowerWakupMonitor(m_BaseInfo.Service, m_HID);

                // Runs when the wireless connection reports a state byte. Only a byte that
                // BYTE.Convert turns into true starts the reconnect sequence; any other value does
                // nothing. The steps run in a fixed order: FOTA completion notice, a blocking 100
                // ms wait on the calling thread, an HID command refresh, and only then the
                // profile-sync signal to the product manager.
                SetResp<byte> setWirelessConnectionResponse = (in byte connection) =>
                {
                    // The product manager is dereferenced a few lines below, so its presence is
                    // asserted before any branch runs.
                    QEDebug.QE.Verify(m_BaseInfo.ProductManager != null);

                    if (BYTE.Convert(connection))
                    {
                        TryNotifyFOTAFinished();
                        // 600 拆插，pid/vid為1120 會誤判然後卡住，再連線前阻塞等待
                        Task.Delay(100).GetAwaiter().GetResult();
                        // HID commands are refreshed before the manager is told profile sync is
                        // ready, which keeps that signal from arriving ahead of the refresh.
                        RefreshHIDCommand();
                        m_BaseInfo.ProductManager.ProductProfileSyncReady();
                    }
                };

                // Kept in a local because it is used twice: as a listed feature, and inside the
                // factory-reset action that calls its Reset.
                var captureEqFeature = new TalvitraSPECV2CaptureEqFeature.Service(
                        m_IPC,
                        m_HID,
                        m_Profile,
                        m_MessageOwner,
                        rcDevice,
                        EqDefaultPresets.QSTREAM_WIRELESS_DEFAULT_CAPTURE_EQ_PRESETS,
                        EqDefaultPresets.QSTREAM_WIRELESS_DEFAULT_CAPTURE_EQ_PRESET);

                // Kept in a local so that the same connection instance goes both to
                // RCWirelessDeviceCreateFeature and into the feature list.
                var wirelessConnection = new WirelessConnection.HIDV2(
                    m_IPC,
                    m_HID,
                    m_MessageOwner,
                    powerWakupMonitor,
                    setWirelessConnectionResponse);

                IFeature[] features = [
                    new RCWirelessDeviceCreateFeature(
                        m_RCManager,
                        rcDevice,
                        GetProductInfo(),
                        wirelessConnection),
                    new CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, CardLayoutOrder.QSTREAM_WIRELESS_DEFAULT_CARD_LAYOUT_ORDER, CardLayoutOrderType.V1, false),
                    new VoiceSetting.HIDV2(m_IPC, m_HID, (in HIDV2_MIC_VOICE_SETTINGS settings) =>
                    {
                        // An INVALID_VALUE report leaves the mute state unchanged. Any other value
                        // mutes unless it is ON; for example, an OFF state gives a = true and
                        // calls SetMute(true), while ON gives SetMute(false).
                        if (settings.eState != HIDV2OpenStatus.INVALID_VALUE)
                        {
                            bool a = settings.eState != HIDV2OpenStatus.ON;
                            captureAudioDevice.SetMute(a);
                        }
                    }),
                    new SignalStrength.HIDV2(m_IPC, m_HID, rcDevice),
                    new QEService.Feature.MiscFeature.FunctionAvailable(m_IPC),
                    new CaptureDevicePathFeature(m_IPC),
                    powerWakupMonitor,
                    wirelessConnection,
                    new FirmwareVersion.HIDV2(m_IPC, m_HID, rcDevice),
                    new FactoryReset.HIDV2(m_IPC, m_HID, new Action(() =>
                    {
                        // The capture EQ is reset before the profile restores its factory
                        // settings, so both the EQ service and the stored profile go back to
                        // defaults.
                        captureEqFeature.Reset();
                        m_Profile.RestoreFactorySetting();
                    })),
                    new QEService.Feature.MiscFeature.Brightness.HIDV2(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice),
                    new QEService.Feature.MiscFeature.NoiseSuppression.HIDV2(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice),
                    new QEService.Feature.PowerFeature.Battery.HIDV2Mic(m_IPC, m_HID, rcDevice),
                    new QEService.Feature.PowerFeature.Battery.HIDV2Case(m_IPC, m_HID, rcDevice),
                    new QEService.Feature.PowerFeature.AutoPowerOff.HIDV2(m_IPC, m_HID, m_Profile, m_MessageOwner),
                    captureEqFeature,
                    new AudioDeviceFeature(
                        0u,
                        true,
                        new IAudioFeature[]{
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
                            new SystemMute(
                                m_Profile,
                                m_MessageOwner,
                                rcDevice,
                                captureAudioDevice,
                                false)
                        })
                ];

                // The product's features take effect only through this call. The array is complete
                // at this point, so every feature and shared object above must already exist.
                ApplyFeatureList(features);
            }

            /// <summary>
            /// Logs how many upgrade device paths were pending, then clears them. The log is
            /// written first so that it reports the count from before the clear.
            /// </summary>
            protected override void OnStopUpgrade()
            {
                QEDebug.Log.Info($"[FOTA] Stop upgrade. Wait device reconnect, path count={m_UpgradeDevicePath.Count}");
                m_UpgradeDevicePath.Clear();
            }
        }
        #endregion

        /// <summary>
        /// This name is the key for BindProduct and UnbindProduct and is also written into each
        /// product's base info by NewProduct.
        /// </summary>
        private const string PRODUCT_NAME = "QStreamWireless";
        /// <summary>
        /// Used only as the packet product name in the FOTA chip group config.
        /// </summary>
        private const string PACKAGE_PRODUCT_NAME = "QSTREAM WIRELESS";
        private const UInt16 VENDOR_ID = 0x0ECB; // USB VID: 3787
        private const UInt16 PRODUCT_ID = 0x20ED;  // USB PID: 8429
        private const UInt16 CAPTURE_INTERFACE = 1;

        public ProductQStreamWireless(ProductManager manager) : base(manager)
        {
        }

        /// <summary>
        /// Returns whatever Create reports for this vendor/product ID pair; start succeeds only if
        /// that call succeeds.
        /// </summary>
        protected override Boolean OnStart()
        {
            return Create(VENDOR_ID, PRODUCT_ID);
        }

        protected override void OnStop()
        {
            Destroy();
        }

        protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
        {
            // Fills the base info with this factory's name and IDs and marks the connection type
            // as DONGLE before the product is constructed from it.
            info.SetData(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID, DeviceConnectType.DONGLE, 2);

            return new Product(info);
        }

        public override void OnRegister()
        {
            // The chip group lists one hardware ID (this VID/PID) and one chip config of firmware
            // type USB_WIRELESS_TX with file base name "qstream_wireless" and extension "bin".
            FOTA_CHIP_GROUP_CONFIG config = new()
            {
                HardwareIDList = [new(VENDOR_ID, PRODUCT_ID)],
                ChipGroupType = ChipGroupType.CHIP_DONGLE,
                eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                PacketProductName = PACKAGE_PRODUCT_NAME,
                ChipConfigs = [
                        new(
                        	QEQFP.FirmwareTypeValue.USB_WIRELESS_TX,
                        	100,
                        	"qstream_wireless",
                        	"bin"),
                ],
            };

            // The config is passed by reference under PRODUCT_NAME, the same key that OnUnregister
            // uses.
            m_Manager.BindProduct(PRODUCT_NAME, ref config);
        }

        public override void OnUnregister()
        {
            // Unbinds using the name together with the VID/PID pair that OnRegister put into the
            // hardware ID list.
            m_Manager.UnbindProduct(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID);
        }
    }
}
