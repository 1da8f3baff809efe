/*
 * Defines the Q350 device family for the product manager. ProductQ350 holds the shared effect
 * descriptors and an abstract Product whose constructor builds HID-backed features (microphone
 * state, sidetone, auto power off, battery, firmware version, factory reset, wireless connection)
 * plus render and capture effect chains. Each subclass supplies its render EQ through
 * GetRenderEQFeature: Q350B gives an SEService-based EQ and Q350T a HID-based Telink one. Q350T is
 * split into V1 and V2 factories that differ only in product ID, and together with Q350THeadset it
 * binds firmware update chip configs under the shared Q350T name. ProductQ350Headset tracks the
 * headset's HID path to report update readiness, and the two DFU factories match the update-mode
 * IDs those configs give.
 */
using QECommon;
using QECommon.Feature;
using QECommon.FOTA;
using QEDebug;
using QEIPC;
using QEQFP;
using QEService.Feature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.CardLayoutFeature;
using static QEService.Feature.MicrophoneFeature;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.MiscFeature.FactoryReset;
using static QEService.Feature.MiscFeature.FirmwareVersion;
using static QEService.Feature.MiscFeature.WirelessConnection;
using QEService.Feature.Nanoleaf;
using static QEService.Feature.PowerFeature;
using static QEService.Feature.PowerFeature.AutoPowerOff;
using static QEService.Feature.PowerFeature.Battery;
using static QEService.Feature.QuantumCaptureEqFeature;
using static QEService.Feature.QuantumRenderEqFeature;
using static QEService.Feature.SpatialSoundFeature;
using static QEService.Feature.TelinkEqFeature;
using QEService.Platform.Windows;
using QESE;
using System;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using static QEService.Feature.MicrophoneFeature.State.ReadOnly;
using AEMicDSPFeature = QEService.Feature.AudioFeature.AEMicDSPFeature;

namespace QEService
{
    /// <summary>
    /// Container only; every device factory is a nested class.
    /// </summary>
    internal class Q350Series
    {
        public abstract class ProductQ350 : USBProductFactory
        {
            /// <summary>
            /// Same two descriptors as the Q300: render on interface 0 with stream and endpoint
            /// effects, and capture with the endpoint effect only.
            /// </summary>
            private readonly USB_DEVICE_EFFECT[] AudioEffects = new USB_DEVICE_EFFECT[]
            {
                new USB_DEVICE_EFFECT
                {
                    MI = 0, AudioType = AudioType.RENDER,
                    Effect = new Effect { m_pStreamEffect = "{3609DE9C-0BBC-A237-7213-043879A7FCA2}", m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}" }
                },
                new USB_DEVICE_EFFECT
                {
                    MI = 0, AudioType = AudioType.CAPTURE,
                    Effect = new Effect { m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}" }
                },
            };

            protected ProductQ350(ProductManager manager)
                : base(manager)
            {

            }

            public override USB_DEVICE_EFFECT[] GetAudioEffects()
            {
                return AudioEffects;
            }

            protected override void OnStop()
            {
                Destroy();
            }

            /// <summary>
            /// Base for the Q350 dongle products. Subclasses pass their DSP values, RC category and
            /// HID report length, and supply the render EQ.
            /// </summary>
            protected abstract class Product : HIDV1CommandVerifyProduct
            {
                protected readonly RCDevice m_RCDevice;
                /// <summary>
                /// Created by a field initializer, so it already exists when the base constructor
                /// calls the overridden GetRenderEQFeature.
                /// </summary>
                protected readonly QESE.SEService m_RenderSEService = new();
                private readonly Feature.MiscFeature.WirelessConnection.HIDV1 m_WirelessConnection;

                public Product(USB_PRODUCT_BASE_INFO baseInfo, MIC_DSP dsp, RCCategoryID rcCategoryID, int hidLength = 0)
                    : base(baseInfo)
                {
                    // Must be assigned before GetRenderEQFeature is called a few lines down, since
                    // both overrides pass m_RCDevice to the EQ they build.
                    m_RCDevice = new RCDevice(m_BaseInfo.Device, m_MessageOwner, rcCategoryID, m_RCManager);
                    SEService captureSEService = new SEService();
                    Hx3DSpatialEffect spatialEffect = new();
                    TalvitraX hx3DSpatialSound = new(m_Profile, m_MessageOwner, m_RCDevice, m_IPC, spatialEffect, m_RenderSEService, UtilPath.GetHX3DPath("EqConfig-Q350.xml"));
                    // This is a virtual call from the constructor. The subclass override runs
                    // before the subclass constructor body, so it can rely only on base fields and
                    // static data.
                    IEQFeature renderEqFeature = GetRenderEQFeature();
                    Feature.QuantumCaptureEqFeature.Service quantumCaptureFeature = new(m_IPC, m_Profile, m_MessageOwner, m_RCDevice, captureSEService, EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS, EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET);

                    // The pre-reset hook clears both EQ features and then restores the profile's
                    // factory settings.
                    Feature.MiscFeature.FactoryReset.HIDV1 factoryReset = new(m_IPC, m_HID)
                    {
                        OnPreFactoryReset = () =>
                        {
                            renderEqFeature.Reset();
                            quantumCaptureFeature.Reset();
                            m_Profile.RestoreFactorySetting();
                        }
                    };
                    CaptureSessionFeature captureSessionFeature = new();
                    // hidLength defaults to 0 and is passed unchanged to each HID feature built
                    // here except factory reset.
                    Feature.MicrophoneFeature.State.ReadOnly.HIDV1 readOnly = new(m_IPC, m_HID, captureSessionFeature, m_RCDevice, true, hidLength);
                    Feature.PowerFeature.SystemPowerWakupMonitor systemPowerWakupMonitor = new(m_BaseInfo.Service, m_HID);
                    // Connection changes arrive at OnWirelessConnectionChanged. The same wake
                    // monitor instance given here is also registered in the feature list.
                    m_WirelessConnection = new(m_IPC, m_HID, m_MessageOwner, systemPowerWakupMonitor, OnWirelessConnectionChanged, hidLength);

                    // renderEqFeature ends up in exactly one slot: at the top level when it is not
                    // an IAudioFeature, or inside the render chain when it is, with an
                    // AudioEmptyFeature filling the other slot. RenderPlaybackSessionFeature here
                    // receives IsStartedUpgrade as its first argument.
                    IFeature[] featuers = [
                        new RCWirelessDeviceCreateFeature(m_RCManager,m_RCDevice,GetProductInfo(),m_WirelessConnection),
                        new Feature.CardLayoutFeature.Service(m_IPC, m_Profile, m_MessageOwner, in CardLayoutOrder.Q350_SERIES_DEFAULT_CARD_LAYOUT_ORDER, CardLayoutOrderType.V1,true),
                        readOnly,
                        new Feature.MicrophoneFeature.SideTone.HIDV1(m_IPC, m_HID, m_Profile, m_MessageOwner, m_RCDevice, hidLength),
                        new Feature.PowerFeature.AutoPowerOff.HIDV1(m_IPC, m_HID, m_Profile, m_MessageOwner, hidLength),
                        new Feature.PowerFeature.Battery.HIDV1(m_IPC, m_HID, m_RCDevice, hidLength),
                        
                        new Feature.MiscFeature.FunctionAvailable(m_IPC, null, null, 0),
                        new Feature.MiscFeature.FirmwareVersion.HIDV1(m_IPC, m_HID,m_RCDevice,hidLength, OnFirmwareVersionChanged),

                        factoryReset,
                        systemPowerWakupMonitor,
                        m_WirelessConnection,

                        renderEqFeature is not IAudioFeature? renderEqFeature : new AudioEmptyFeature(),

                        new RenderAudioEffectFeature(m_RenderSEService, m_BaseInfo.ProductManager.GetIPCService(), 0,
                        [
                            new RenderAudioSpectrumFeature(m_IPC, m_RenderSEService),
                            hx3DSpatialSound,
                            renderEqFeature is IAudioFeature v ?v : new AudioEmptyFeature(),

                            new RenderAEFootStepFeature(m_Profile, (m_MessageOwner), m_IPC, m_RenderSEService, m_FootstepManager, ProductAEFootStepConfig.Q350,m_BaseInfo.ProductType),
                            new RenderAELimiterFeature(m_RenderSEService, "QELimiter-Q350.xml"),
                            new Feature.Nanoleaf.NanoleafCrossControlFeature.Controler(m_BaseInfo.Service.CrossControlManager, m_RenderSEService),
                            
                            new RenderStreamDumpFeature(m_IPC,m_RenderSEService),
                            new RenderPlaybackSessionFeature(IsStartedUpgrade, null),
                            new GameRenderDevicePathFeature(m_IPC, m_RCDevice),

                        ]),
                        new CaptureAudioEffectFeature(captureSEService,m_BaseInfo.ProductManager.GetIPCService(),0,[
                            quantumCaptureFeature,

                            new CaptureDeviceFeature(captureSessionFeature,false),
                            new Feature.MicrophoneFeature.Gain.SystemGain(m_Profile,m_MessageOwner,m_RCDevice,captureSessionFeature,100),
                            new AEMicDSPFeature(m_Profile, m_MessageOwner, m_IPC, captureSEService,captureSessionFeature, 7, dsp, false),

                            new CaptureStreamDumpFeature(m_IPC,captureSEService),
                            new CaptureDevicePathFeature(m_IPC),

                        ])
                        ];

                    // Registers the base feature list; Q350T's constructor adds its own feature in
                    // a second call afterwards.
                    ApplyFeatureList(featuers);
                }
                /// <summary>
                /// Called once from the constructor above; the feature it returns is also reset by
                /// the factory-reset hook.
                /// </summary>
                protected abstract IEQFeature GetRenderEQFeature();

                protected override bool TryNotifyFOTAFinished()
                {
                    // Short-circuits: the base notification is attempted only while the HID handle
                    // is open and the wireless link reports connected, and otherwise the method
                    // returns false without calling it.
                    return m_HID.IsOpened() && m_WirelessConnection.IsConnected() && base.TryNotifyFOTAFinished();
                }

                /// <summary>
                /// Hook for subclasses, handed to the firmware version feature; it does nothing
                /// here and Q350T overrides it.
                /// </summary>
                protected virtual void OnFirmwareVersionChanged(in FIRMWARE_VERSION version) { }
                private void OnWirelessConnectionChanged(in byte connection)
                {
                    // Checks that the product manager exists before it is used below.
                    QE.Verify(m_BaseInfo.ProductManager != null);

                    // Only a connected state triggers the steps below; a disconnect is ignored
                    // here.
                    if (BYTE.Convert(connection))
                    {                        
                        TryNotifyFOTAFinished();
                        // Blocks this thread for about 100 ms between the FOTA notification and
                        // the HID command refresh.
                        Task.Delay(100).GetAwaiter().GetResult();
                        RefreshHIDCommand();                        
                        // Profile sync is signalled only after the HID commands have been
                        // refreshed.
                        m_BaseInfo.ProductManager.ProductProfileSyncReady();
                    }
                }
            }
        }

        /// <summary>
        /// Factory for the headset plugged in by USB. Its Product only tracks the HID path to
        /// report firmware update readiness and the FOTA product type.
        /// </summary>
        public abstract class ProductQ350Headset : RawUSBProductFactory
        {
            protected ProductQ350Headset(ProductManager manager)
                : base(manager)
            {

            }

            protected override void OnStop()
            {
                Destroy();
            }

            protected class Product : RawHIDV1Product
            {
                /// <summary>
                /// Returned by GetFOTAProductType. Q350THeadset passes Q350T.PRODUCT_NAME so that
                /// it matches the bound chip group name.
                /// </summary>
                private readonly string FOTA_PRODUCT_NAME;
                public Product(USB_PRODUCT_BASE_INFO baseInfo, string fotaProductName)
                    : base(baseInfo)
                {
                    FOTA_PRODUCT_NAME = fotaProductName;
                }

                public override string GetFOTAProductType()
                {
                    return FOTA_PRODUCT_NAME;
                }

                protected override void OnHIDDeviceConnected(string hidDeviceID, uint mediaInterface, ushort usagePage, ushort usage)
                {
                    base.OnHIDDeviceConnected(hidDeviceID, mediaInterface, usagePage, usage);

                    // Expects the HID object to exist and not to be open yet.
                    QE.Verify(m_HID != null);
                    QE.Verify(!m_HID.IsOpened());

                    // The device is opened only to check it. The path is recorded and readiness is
                    // signalled only when Verify succeeds, and after a successful open the handle
                    // is closed either way.
                    if (m_HID.Open(hidDeviceID))
                    {
                        if (m_HID.Verify())
                        {
                            m_DevicePath = hidDeviceID;
                            FOTADeviceReady();
                        }
                        m_HID.Close();
                    }
                }

                protected override void OnHIDDeviceDisconnected(string hidDeviceID)
                {
                    base.OnHIDDeviceDisconnected(hidDeviceID);

                    // Only removal of the recorded path clears it, so other HID interfaces
                    // disconnecting leave readiness untouched.
                    if (m_DevicePath == hidDeviceID)
                    {
                        m_DevicePath = string.Empty;
                        FOTADeviceNotReady(hidDeviceID);
                    }
                }
            }
        }

        public class Q350B : ProductQ350
        {
            private const string PRODUCT_NAME = "Q350B";

            private const ushort VENDOR_ID = 0x0ECB;
            private const ushort PRODUCT_ID = 0x2047;
            /// <summary>
            /// Gate levels step by 6 (-62, -56, -50) and reductions by 20 (60, 80, 100), with a
            /// base of 0.
            /// </summary>
            private static readonly MIC_DSP MIC_DSP_INFO = new()
            {
                NoiseGateLow = -62,
                NoiseGateMid = -56,
                NoiseGateHigh = -50,
                ReductionLow = 60,
                ReductionMid = 80,
                ReductionHigh = 100,
                NoiseGateBaseDB = 0
            };

            /// <summary>
            /// Passed as hidLength to the HID features of this product; Q350T leaves it at the
            /// default 0.
            /// </summary>
            private const int Q350BES_HID_LENGTH = 64;

            protected class Product : ProductQ350.Product
            {
                public Product(USB_PRODUCT_BASE_INFO baseInfo)
                    : base(baseInfo, MIC_DSP_INFO, RCCategoryID.QUANTUM_350B,Q350BES_HID_LENGTH)
                {

                }

                protected override IEQFeature GetRenderEQFeature()
                {
                    // Uses the Q350B-specific preset list but the series-wide default preset, and
                    // runs on the render SEService.
                    return new Feature.QuantumRenderEqFeature.Service(m_IPC, m_Profile, m_MessageOwner, m_RCDevice, m_RenderSEService, EqDefaultPresets.Q350B_DEFAULT_RENDER_EQ_PRESETS, EqDefaultPresets.Q350_SERIES_DEFAULT_RENDER_EQ_PRESET);
                }
            }

            public Q350B(ProductManager manager)
                : base(manager)
            {

            }

            protected override bool OnStart()
            {
                return Create(VENDOR_ID, PRODUCT_ID);
            }

            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                // Dongle connection with the value 3; Q350T sets the same type and value.
                info.SetData(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID, DeviceConnectType.DONGLE, 3);
                return new Product(info);
            }
        }

        /// <summary>
        /// Abstract so that each hardware revision subclass supplies its own vendor and product ID;
        /// everything else, including the FOTA binding, is shared.
        /// </summary>
        public abstract class Q350T : ProductQ350
        {
            private readonly ushort VENDOR_ID;
            private readonly ushort PRODUCT_ID;
            public const string PRODUCT_NAME = "Q350T";
            private const string PACKAGE_PRODUCT_NAME = "QUANTUM 350T";

            /// <summary>
            /// Ranges handed to the Telink EQ: -6 to 6 on the data side and 0 to 48 on the device
            /// side.
            /// </summary>
            private static readonly EQUALIZER_SCALER EQUALIZER_SCALER_INFO = new()
            {
                MinDataScale = -6,
                MaxDataScale = 6,
                MinDeviceScale = 0,
                MaxDeviceScale = 48,
            };
            protected class Product : ProductQ350.Product
            {
                /// <summary>
                /// Differs from Q350B in gate levels (-32, -26, -20) and a base of 30; the
                /// reductions are the same.
                /// </summary>
                private static readonly MIC_DSP MIC_DSP_INFO = new()
                {
                    NoiseGateLow = -32,
                    NoiseGateMid = -26,
                    NoiseGateHigh = -20,
                    ReductionLow = 60,
                    ReductionMid = 80,
                    ReductionHigh = 100,
                    NoiseGateBaseDB = 30
                };

                private readonly Feature.MiscFeature.SupportRenderEqualizer m_SupportRenderEqualizer;                

                public Product(USB_PRODUCT_BASE_INFO baseInfo)
                    : base(baseInfo, MIC_DSP_INFO, RCCategoryID.QUANTUM_350T)
                {
                    // Built after the base constructor has already applied its list, so it is
                    // registered by the second ApplyFeatureList below.
                    m_SupportRenderEqualizer = new Feature.MiscFeature.SupportRenderEqualizer(m_IPC);

                    IFeature[] featuers = [
                        m_SupportRenderEqualizer,
                    ];

                    ApplyFeatureList(featuers);
                }

                protected override IEQFeature GetRenderEQFeature()
                {
                    // This EQ talks to the device over m_HID with the scaler ranges above, rather
                    // than through an SEService.
                    return new Feature.TelinkEqFeature.Service(m_IPC, m_HID, m_Profile, m_MessageOwner, m_RCDevice, EQUALIZER_SCALER_INFO, EqDefaultPresets.Q350T_DEFAULT_RENDER_EQ_PRESETS, EqDefaultPresets.Q350_SERIES_DEFAULT_RENDER_EQ_PRESET, EqDefaultPresets.Q350T_DEFAULT_RENDER_EQ_CATEGORY_IDS);
                }

                protected override void OnFirmwareVersionChanged(in FIRMWARE_VERSION version)
                {
                    // The comparison is strict, so firmware whose MaxVersion equals 1.4.0 reports
                    // the equalizer as unsupported.
                    m_SupportRenderEqualizer.Notify(version.MaxVersion() > FWVersionConvert.GetVersion(1, 4, 0));
                }
            }
            protected Q350T(ProductManager manager, ushort vendorID, ushort productID)
                : base(manager)
            {
                VENDOR_ID = vendorID;
                PRODUCT_ID = productID;
            }

            public override void OnRegister()
            {
                // Binds this revision's hardware ID to the Q350T name with the dongle chip config.
                // The DFU ID 0x206E is the same as Q350TDFU.PRODUCT_ID.
                m_Manager.BindProduct(PRODUCT_NAME, new FOTA_CHIP_GROUP_CONFIG()
                {
                    HardwareIDList = [new VID_PID(VENDOR_ID, PRODUCT_ID)],
                    HardwareIDInDfu = new VID_PID(0x0ECB, 0x206E),
                    ChipGroupType = ChipGroupType.CHIP_DONGLE,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = PACKAGE_PRODUCT_NAME,
                    ChipConfigs = [new CHIP_CONFIG(FirmwareTypeValue.USB_WIRELESS_TX, 100,"q350_dongle_tlnk","bin")]
                });
            }

            public override void OnUnregister()
            {
                // Unbinds with the same name and IDs that OnRegister used.
                m_Manager.UnbindProduct(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID);
            }

            protected override bool OnStart()
            {
                return Create(VENDOR_ID, PRODUCT_ID);
            }

            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                info.SetData(PRODUCT_NAME, VENDOR_ID, PRODUCT_ID, DeviceConnectType.DONGLE, 3);
                return new Product(info);
            }
        }

        public class Q350THeadset : ProductQ350Headset
        {
            private const string PACKAGE_PRODUCT_NAME = "QUANTUM 350T";
            private const ushort VENDOR_ID = 0x0ECB;
            private const ushort PRODUCT_ID = 0x206C;
            private const string PRODUCT_TYPE = "Q350TelinkHeadset";

            public Q350THeadset(ProductManager manager)
                : base(manager)
            {

            }

            public override void OnRegister()
            {
                // Headset chip group under the same Q350T name as the dongle; its DFU ID 0x206F
                // equals Q350THeadsetDFU.PRODUCT_ID.
                m_Manager.BindProduct(Q350T.PRODUCT_NAME, new FOTA_CHIP_GROUP_CONFIG()
                {
                    HardwareIDList = [new VID_PID(VENDOR_ID, PRODUCT_ID)],
                    HardwareIDInDfu = new VID_PID(0x0ECB, 0x206F),
                    ChipGroupType = ChipGroupType.CHIP_HEADSET,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = PACKAGE_PRODUCT_NAME,
                    ChipConfigs = [new CHIP_CONFIG(FirmwareTypeValue.USB_WIRED, 100, "q350_headset_tlnk", "bin")]
                });
            }

            public override void OnUnregister()
            {
                m_Manager.UnbindProduct(Q350T.PRODUCT_NAME, VENDOR_ID, PRODUCT_ID);
            }

            protected override bool OnStart()
            {
                return Create(VENDOR_ID, PRODUCT_ID);
            }

            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                // The stored product type is Q350TelinkHeadset, while FOTA requests use
                // Q350T.PRODUCT_NAME.
                info.SetData(PRODUCT_TYPE, VENDOR_ID, PRODUCT_ID, DeviceConnectType.USB, 1);
                return new Product(info, Q350T.PRODUCT_NAME);
            }
        }

        /// <summary>
        /// Revisions V1 and V2 differ only in product ID (0x206B and 0x20B2) and share the dongle's
        /// DFU ID.
        /// </summary>
        public class Q350TV1 : Q350T
        {
            private const ushort VENDOR_ID = 0x0ECB;
            private const ushort PRODUCT_ID = 0x206B;
            public Q350TV1(ProductManager manager)
                : base(manager, VENDOR_ID, PRODUCT_ID)
            {
            }
        }

        public class Q350TV2 : Q350T
        {
            private const ushort VENDOR_ID = 0x0ECB;
            private const ushort PRODUCT_ID = 0x20B2;
            public Q350TV2(ProductManager manager)
                : base(manager, VENDOR_ID, PRODUCT_ID)
            {
            }
        }

        /// <summary>
        /// Update-mode factory for the dongle; its IDs must match HardwareIDInDfu in
        /// Q350T.OnRegister.
        /// </summary>
        public class Q350TDFU : DFUProductFactory
        {
            private const string PRODUCT_TYPE = "Q350TelinkDFU";
            public const ushort VENDOR_ID = 0x0ECB;
            public const ushort PRODUCT_ID = 0x206E;
            public Q350TDFU(ProductManager manager)
                : base(manager, PRODUCT_TYPE, Q350T.PRODUCT_NAME, VENDOR_ID, PRODUCT_ID, DeviceConnectType.DONGLE)
            {
            }
        }
        /// <summary>
        /// Update-mode factory for the headset, connected over USB; its IDs must match
        /// HardwareIDInDfu in Q350THeadset.OnRegister.
        /// </summary>
        public class Q350THeadsetDFU : DFUProductFactory
        {
            private const string PRODUCT_TYPE = "Q350TelinkDFUHeadset";
            public const ushort VENDOR_ID = 0x0ECB;
            public const ushort PRODUCT_ID = 0x206F;
            public Q350THeadsetDFU(ProductManager manager)
                : base(manager, PRODUCT_TYPE, Q350T.PRODUCT_NAME, VENDOR_ID, PRODUCT_ID, DeviceConnectType.USB)
            {
            }
        }
    }
}
