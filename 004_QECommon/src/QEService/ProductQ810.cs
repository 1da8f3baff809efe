/*
 * Registers one wireless dongle model with the product manager and builds the per-device object
 * that runs it. The factory binds its vendor/product ID pair to a firmware-update chip group on
 * register and unbinds it on unregister. On start it asks the base factory to create devices for
 * that pair, and each match passes through NewProduct, which fills in the base info and constructs
 * the nested Product. Product's constructor wires the EQ, lighting, microphone, power,
 * wireless-link and render/capture effect features around two shared audio sessions and one
 * remote-control device, then hands them to ApplyFeatureList. When the wireless link comes up, a
 * callback tries to finish a pending firmware-update notification, refreshes HID commands and
 * signals that the profile can sync.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.ServiceProcess;

using QEDebug;
using QECommon;
using QECommon.FOTA;
using QECommon.Feature;
using QEService.Feature;
using QEService.Platform.Windows;

namespace QEService
{
    class ProductQ810 : USBProductFactory
    {
        /// <summary>
        /// Shared key under which both this dongle and the headset factory bind their firmware chip
        /// groups; the headset file reads this constant directly, so changing it moves both
        /// registrations.
        /// </summary>
        public const string PRODUCT_NAME = "Q810";

        /// <summary>
        /// Carried into the chip group config as PacketProductName.
        /// </summary>
        const string PACKAGE_PRODUCT_NAME = "QUANTUM 810";

        /// <summary>
        /// OnRegister, OnUnregister, OnStart and NewProduct all use this ID pair, so the four must
        /// stay in agreement.
        /// </summary>
        const ushort VENDOR_ID = 0x0ecb;
        const ushort PRODUCT_ID = 0x2069;

        /// <summary>
        /// Effect registrations handed out by GetAudioEffects: interface 0 (render) gets both a
        /// stream and an endpoint effect, interface 2 (capture) gets only an endpoint effect. These
        /// MI values match the 0x0 and 0x2 passed to the render and capture effect features in
        /// Product.
        /// </summary>
        readonly USB_DEVICE_EFFECT[] AudioEffects = new USB_DEVICE_EFFECT[]
        {
            new USB_DEVICE_EFFECT()
            {
                MI = 0, AudioType = AudioType.RENDER,
                Effect = new Effect()
                {
                    m_pStreamEffect = "{3609DE9C-0BBC-A237-7213-043879A7FCA2}",
                    m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}",
                }
            },

            new USB_DEVICE_EFFECT()
            {
                MI = 2, AudioType = AudioType.CAPTURE,
                Effect = new Effect()
                {
                    m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}",
                }
            },
        };

        public ProductQ810(ProductManager manager) : base(manager)
        {
        }

        /// <summary>
        /// Returns the field itself, so every caller gets the same array reference rather than a
        /// copy.
        /// </summary>
        public override USB_DEVICE_EFFECT[] GetAudioEffects()
        {
            return AudioEffects;
        }

        /// <summary>
        /// Binds one chip group so firmware updates can find the dongle by hardware ID; its single
        /// chip config targets the wireless transmitter firmware type.
        /// </summary>
        public override void OnRegister()
        {
            m_Manager.BindProduct(PRODUCT_NAME, new FOTA_CHIP_GROUP_CONFIG()
            {
                HardwareIDList = [ new VID_PID(VENDOR_ID, PRODUCT_ID) ],
                ChipGroupType = ChipGroupType.CHIP_DONGLE,
                eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                PacketProductName = PACKAGE_PRODUCT_NAME,
                ChipConfigs = new CHIP_CONFIG[]
                {
                    new CHIP_CONFIG(QEQFP.FirmwareTypeValue.USB_WIRELESS_TX, 100, "q810_tx", "bin"),
                },
            });
        }

        /// <summary>
        /// Reverses OnRegister using the same name and ID pair.
        /// </summary>
        public override void OnUnregister()
        {
            m_Manager.UnbindProduct(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID);
        }

        /// <summary>
        /// Passes the base Create result straight back, so a false from Create means the factory
        /// did not start.
        /// </summary>
        protected override bool OnStart()
        {
            return Create(VENDOR_ID, PRODUCT_ID);
        }

        protected override void OnStop()
        {
            Destroy();
        }

        /// <summary>
        /// Called by the base factory for each matched device; the base info is filled with name,
        /// IDs and the dongle connect type before the Product constructor reads it through
        /// m_BaseInfo.
        /// </summary>
        protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
        {
            info.SetData(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID, DeviceConnectType.DONGLE, 4);
            return new Product(info);
        }

        private class Product : HIDV1UsagePageVerifyProduct
        {
            /// <summary>
            /// Millisecond interval handed to the lighting feature.
            /// </summary>
            const uint LIGHT_SEND_INTERVAL_MS = 5;

            /// <summary>
            /// Kept as a field because TryNotifyFOTAFinished checks it; the other features are
            /// locals held only by the feature list or the reset closure.
            /// </summary>
            readonly MiscFeature.WirelessConnection.HIDV1 m_WirelessConnection;

            /// <summary>
            /// 0xFF13 is the usage page given to the verifying base class; the headset factory
            /// checks for the same value.
            /// </summary>
            public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, 0xFF13)
            {
                // One remote-control device object is passed to many of the features below so they
                // report to the same device entry.
                var rcDevice = new RCDevice(m_BaseInfo.Device, m_MessageOwner, RCCategoryID.QUANTUM_810, m_RCManager);
                // qsea backs every sub-feature of the render effect chain and hq every sub-feature
                // of the capture chain; a sub-feature must get the same session as the chain that
                // holds it.
                var qsea = new QESE.SEService();
                var hq = new QESE.SEService();
                var hx3d = new QESE.HX3DAndDTSEffect();
                bool systemFeaturePrioritySupported = true;
                var talvitraXSpatialSound = new SpatialSoundFeature.TalvitraX(m_Profile, m_MessageOwner, rcDevice, m_IPC, hx3d, qsea, UtilPath.GetHX3DPath("EqConfig-Q810.xml"));
                var renderEqFeature = new QuantumRenderEqFeature.Service(m_IPC, m_Profile, m_MessageOwner, rcDevice, qsea, EqDefaultPresets.Q810_DEFAULT_RENDER_EQ_PRESETS, EqDefaultPresets.Q810_DEFAULT_RENDER_EQ_PRESET);

                var quantumCaptureFeature = new QuantumCaptureEqFeature.Service(m_IPC, m_Profile, m_MessageOwner, rcDevice, hq,
                    EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS, EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET);
                var lighting = new HIDV1LightingFeature.Service(m_IPC, m_HID, m_Profile, m_MessageOwner,
                    rcDevice, LightDefaultPresets.Q810_DEFAULT_LIGHTING_PRESETS, LightDefaultPresets.Q810_DEFAULT_LIGHTING_PRESET,
                    LIGHT_SEND_INTERVAL_MS, true, true);

                // The reset callback returns render EQ, capture EQ and lighting to defaults and
                // only then restores the profile's factory settings. It captures the local feature
                // variables, so those must be declared above this point.
                var factoryReset = new MiscFeature.FactoryReset.HIDV1(m_IPC, m_HID)
                {
                    OnPreFactoryReset = () =>
                    {
                        // reset to default eq
                        renderEqFeature.Reset();
                        quantumCaptureFeature.Reset();
                        lighting.Reset();

                        // reset profile data
                        m_Profile.RestoreFactorySetting();
                    }
                };
                // This one capture session object links the read-only mic state, capture device,
                // system gain and mic DSP features, so they all track the same capture device.
                var captureSessionFeature = new CaptureSessionFeature();
                var microphoneFeature = new MicrophoneFeature.State.ReadOnly.HIDV1(m_IPC, m_HID, captureSessionFeature, rcDevice, true, 0);
                var wakupMonitor = new PowerFeature.SystemPowerWakupMonitor(m_BaseInfo.Service, m_HID);
                // Link changes are routed to OnWirelessConnectionChanged; the wake monitor passed
                // in here is also listed as a feature of its own.
                m_WirelessConnection = new MiscFeature.WirelessConnection.HIDV1(m_IPC, m_HID, m_MessageOwner, wakupMonitor, OnWirelessConnectionChanged);

                // Features are handed to ApplyFeatureList in this order; each of the two effect
                // features carries its own nested list of sub-features bound to one audio session.
                List<IFeature> features = [
                    new MiscFeature.RCWirelessDeviceCreateFeature(m_RCManager, rcDevice, GetProductInfo(), m_WirelessConnection),
                    new CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, CardLayoutOrder.Q810_DEFAULT_CARD_LAYOUT_ORDER, CardLayoutOrderType.V1, true),
                    microphoneFeature,
                    new MicrophoneFeature.GameChatBalance.ReadOnly.HIDV1(m_IPC, m_HID, 0),
                    new MicrophoneFeature.SideTone.HIDV1(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice, 0),
                    new PowerFeature.AutoPowerOff.HIDV1(m_IPC, m_HID, m_Profile, m_MessageOwner, 0),
                    new PowerFeature.Battery.HIDV1(m_IPC, m_HID, rcDevice, 0),
                    new MiscFeature.FunctionAvailable(m_IPC),
                    new MiscFeature.FirmwareVersion.HIDV1(m_IPC,m_HID,rcDevice, 0),
                    new MiscFeature.Bluetooth.HIDV1(m_IPC,m_HID, 0),
                    factoryReset,
                    lighting,
                    wakupMonitor,
                    m_WirelessConnection,
                    new AmbientSoundControlFeature.HIDV1(m_Profile, m_MessageOwner, rcDevice, m_IPC, m_HID, AmbientSoundControlFlags.ANC, 0, new ANC_STATE(), ANC_STATE.Validate),
                    new AudioFeature.RenderAudioEffectFeature(qsea, m_BaseInfo.ProductManager.GetIPCService(), 0x0, [
                        new AudioFeature.RenderAudioSpectrumFeature(m_IPC, qsea),
                        talvitraXSpatialSound,
                        renderEqFeature,
                        new AudioFeature.RenderAEFootStepFeature(m_Profile, m_MessageOwner, m_IPC, qsea, m_FootstepManager, ProductAEFootStepConfig.Q810, m_BaseInfo.ProductType),
                        new AudioFeature.RenderAELimiterFeature(qsea, "QELimiter-Q810.xml"),
                        new QEService.Feature.Nanoleaf.NanoleafCrossControlFeature.Controler(m_BaseInfo.Service.CrossControlManager, qsea),
                        new AudioFeature.RenderStreamDumpFeature(m_IPC, qsea),
                        new AudioFeature.RenderPlaybackSessionFeature(IsStartedUpgrade),
                        new AudioFeature.GameRenderDevicePathFeature(m_IPC,rcDevice)
                    ]),
                    new AudioFeature.CaptureAudioEffectFeature(hq, m_BaseInfo.ProductManager.GetIPCService(), 0x2, [
                        quantumCaptureFeature,
                        new AudioFeature.CaptureDeviceFeature(captureSessionFeature, false),
                        new MicrophoneFeature.Gain.SystemGain(m_Profile, m_MessageOwner, rcDevice, captureSessionFeature, 100),
                        new AudioFeature.AEMicDSPFeature(m_Profile, m_MessageOwner, m_IPC, hq, captureSessionFeature, 5, default(MIC_DSP)),
                        new AudioFeature.CaptureStreamDumpFeature(m_IPC, hq),
                        new AudioFeature.CaptureDevicePathFeature(m_IPC)
                    ]),
                    new AudioFeature.GameDefaultDeviceFeature(2)
                ];

                ApplyFeatureList([.. features]);
            }

            /// <summary>
            /// Completion is reported only if the HID handle is open and the wireless link is up;
            /// because of short-circuiting, the base method is not called otherwise.
            /// </summary>
            protected override bool TryNotifyFOTAFinished()
            {
                return m_HID.IsOpened() && m_WirelessConnection.IsConnected() && base.TryNotifyFOTAFinished();
            }

            /// <summary>
            /// Does work only when BYTE.Convert turns the status byte into true; a false result
            /// leaves everything as it is.
            /// </summary>
            void OnWirelessConnectionChanged(in byte connection)
            {
                // The manager is used at the end of the connected path, so its presence is
                // asserted up front.
                QE.Verify(m_BaseInfo.ProductManager != null);

                if (BYTE.Convert(connection))
                {
                    // The result is ignored; the link-up path carries on whether or not completion
                    // was reported.
                    TryNotifyFOTAFinished();

                    // depending on device type, it may not have produce byte to bool instantly,
                    // add 100 ms delay to make sure it has produced the value of feature availability
                    Task.Delay(100).GetAwaiter().GetResult();

                    // the product handles raw hid connection status incorrectly
                    // when it wirelessly bonds again
                    // it responses dirty raw hid data, then reopen hid
                    RefreshHIDCommand();

                    // Runs after the HID refresh so a profile sync reads fresh device state.
                    m_BaseInfo.ProductManager.ProductProfileSyncReady();
                }
            }
        }
    }
}
