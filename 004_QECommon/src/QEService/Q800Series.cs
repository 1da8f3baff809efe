/*
 * Registers a dongle-connected headset with the firmware-update manager and creates or destroys
 * its USB device by vendor and product ID. Each connected device is built as a HID V1 product with
 * its own feature set. The outer factory's lifecycle goes OnRegister, which binds a FOTA chip
 * group, then OnStart and Create, then NewProduct for each device, then OnStop and OnUnregister.
 * The nested Product wires HID V1 controls, lighting, render and capture EQ, and two audio-effect
 * chains, then registers them with ApplyFeatureList. When its wireless-connection callback reports
 * a connection, it waits 500 ms, refreshes HID commands and signals profile sync ready. The two
 * leaf classes share a name and vendor ID and differ only in product ID.
 */
using QECommon;
using QECommon.Feature;

using QEDebug;

using QEQFP;
using QEService.Feature;
using QEService.Feature.Nanoleaf;
using static QEService.Feature.AmbientSoundControlFeature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.CardLayoutFeature;
using static QEService.Feature.HIDV1LightingFeature;
using static QEService.Feature.MicrophoneFeature;
using static QEService.Feature.MicrophoneFeature.SideTone;
using static QEService.Feature.MicrophoneFeature.State;
using static QEService.Feature.MicrophoneFeature.State.ReadOnly;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.MiscFeature.FactoryReset;
using static QEService.Feature.MiscFeature.FirmwareVersion;
using static QEService.Feature.MiscFeature.WirelessConnection;
using static QEService.Feature.PowerFeature;
using static QEService.Feature.PowerFeature.Battery;
using static QEService.Feature.QuantumCaptureEqFeature;
using static QEService.Feature.QuantumRenderEqFeature;
using static QEService.Feature.SpatialSoundFeature;

using QEService.Platform.Windows;

using QESE;


using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using QECommon.FOTA;
using AEMicDSPFeature = QEService.Feature.AudioFeature.AEMicDSPFeature;

namespace QEService
{
    internal class Q800Series
    {
        /// <summary>
        /// Each override forwards the stored name, vendor ID and product ID to the manager or to
        /// the base Create helper. Instances differ only by those three values.
        /// </summary>
        public abstract class ProductQ800 : USBProductFactory
        {
            private readonly string m_productName;
            private readonly ushort m_venderID;
            private readonly ushort m_productID;

            /// <summary>
            /// This name is written into the FOTA chip group built in OnRegister.
            /// </summary>
            private const string PACKAGE_PRODUCT_NAME = "QUANTUM 800";
            private const ushort HID_AVAILABLE_USEAGE_PAGE = 0xFF00;

            /// <summary>
            /// Two entries, MI 0 for render and MI 2 for capture. The capture entry sets only an
            /// endpoint effect, so its stream effect is left unset.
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
                        m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}",
                    }
                },
                new()
                {
                    MI = 2,
                    AudioType = AudioType.CAPTURE,
                    Effect = new()
                    {
                        m_pEndpointEffect = "{3D640EF5-6952-3BE3-9ED4-D2D20BC847B3}",
                    }
                },
            ];

            protected ProductQ800(string productName, ushort venderID, ushort productID, ProductManager manager): base(manager)
            {
                m_productName = productName;
                m_venderID = venderID;
                m_productID = productID;
            }

            /// <summary>
            /// Returns the field's array itself on every call, not a copy.
            /// </summary>
            public override USB_DEVICE_EFFECT[] GetAudioEffects()
                =>AudioEffects;

            /// <summary>
            /// Builds a chip group that holds exactly one VID/PID pair, the one this instance was
            /// constructed with, marks it as a dongle with a legacy processor, and gives it one
            /// chip config for the USB wireless TX firmware. It then binds that group under the
            /// product name.
            /// </summary>
            public override void OnRegister()
            {
                var chipGroup = new FOTA_CHIP_GROUP_CONFIG
                {
                    HardwareIDList = new List<VID_PID>(1) { new VID_PID(m_venderID, m_productID) },
                    ChipGroupType = ChipGroupType.CHIP_DONGLE,
                    eProcessorType = ProcessorType.PROCESSOR_LEGACY,
                    PacketProductName = PACKAGE_PRODUCT_NAME,
                    ChipConfigs =
                    [
                        new(FirmwareTypeValue.USB_WIRELESS_TX, 100, "q800_tx", "bin"),
                    ],
                };
                // Q800 and Q800_V2 both pass "Q800", so both bind under the same name with
                // different product IDs.
                m_Manager.BindProduct(m_productName, chipGroup);
            }

            /// <summary>
            /// Unbinds with name, vendor and product ID together, which tells the two Q800 variants
            /// apart even though they share a name.
            /// </summary>
            public override void OnUnregister() => m_Manager.UnbindProduct(m_productName, m_venderID, m_productID);

            protected override bool OnStart() => Create(m_venderID, m_productID);

            protected override void OnStop() => Destroy();

            /// <summary>
            /// Stamps the base info with this factory's name and IDs and the DONGLE connect type
            /// before the product is built, so the Product constructor sees filled-in data.
            /// </summary>
            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                info.SetData(m_productName, m_venderID, m_productID, QECommon.DeviceConnectType.DONGLE, 4);
                return new Product(info);
            }

            /// <summary>
            /// Per-device product. Everything is wired in its constructor, and afterwards only the
            /// wireless-connection callback runs.
            /// </summary>
            private class Product : HIDV1CommandVerifyProduct
            {
                private const ushort SEND_PACKET_INTERVAL_MS = 10;
                private const uint LIGHT_SEND_INTERVAL_MS = 20;

                private readonly QEService.Feature.MiscFeature.WirelessConnection.HIDV1 m_WirelessConnection;

                public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
                {
                    // The packet interval is set on the HID channel before any feature that uses
                    // it is created.
                    m_HID.UpdateSendPacketInterval(SEND_PACKET_INTERVAL_MS);

                    var rcDevice = new QEService.Feature.RCDevice(m_BaseInfo.Device, m_MessageOwner, RCCategoryID.QUANTUM_800, m_RCManager);

                    var renderSession = new SEService();
                    var captureSession = new SEService();

                    // This effect object is given only to the spatial EQ feature on the next line,
                    // which sits in the render chain.
                    var renderEQEffect = new HX3DAndDTSEffect();

                    // EQ
                    var irAvailable = true;
                    var hxEQEffect = new TalvitraX(
                        m_Profile, m_MessageOwner, rcDevice, m_IPC,
                        renderEQEffect, renderSession, QECommon.UtilPath.GetHX3DPath("EqConfig-Q800.xml"),
                        null, irAvailable, false);

                    // Held in a local because the factory-reset hook resets it, and it is also a
                    // child of the render chain.
                    var renderEqFeature = new QEService.Feature.QuantumRenderEqFeature.Service(
                        m_IPC, m_Profile, m_MessageOwner, rcDevice, renderSession,
                        QECommon.EqDefaultPresets.Q800_SERIES_DEFAULT_RENDER_EQ_PRESETS, QECommon.EqDefaultPresets.Q800_SERIES_DEFAULT_RENDER_EQ_PRESET);
                    
                    var quantumCaptureFeature = new QEService.Feature.QuantumCaptureEqFeature.Service(
                        m_IPC, m_Profile, m_MessageOwner, rcDevice, captureSession,
                        QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS, QECommon.EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET);

                    // Lighting is sent at LIGHT_SEND_INTERVAL_MS, which is 20 ms, separately from
                    // the 10 ms packet interval set above. It is reset by the factory-reset hook
                    // too.
                    var lighting = new QEService.Feature.HIDV1LightingFeature.Service(m_IPC, m_HID, m_Profile, m_MessageOwner,
                        rcDevice,
                        QECommon.LightDefaultPresets.Q800_SERIES_DEFAULT_LIGHTING_PRESETS,
                        QECommon.LightDefaultPresets.Q800_SERIES_DEFAULT_LIGHTING_PRESET, LIGHT_SEND_INTERVAL_MS,
                        true, false);

                    // Before the device reset runs, the hook resets render EQ, capture EQ and
                    // lighting, then restores the profile's factory settings.
                    var factoryReset = new QEService.Feature.MiscFeature.FactoryReset.HIDV1(m_IPC, m_HID)
                    {
                        OnPreFactoryReset = () =>
                        {
                            renderEqFeature.Reset();
                            quantumCaptureFeature.Reset();
                            lighting.Reset();
                            m_Profile.RestoreFactorySetting();
                        }
                    };

                    // One capture-session object shared by the read-only microphone state, the
                    // capture device, the system gain and the mic DSP features.
                    var captureSessionInfo = new QECommon.Feature.CaptureSessionFeature();
                    var microphoneState = new QEService.Feature.MicrophoneFeature.State.ReadOnly.HIDV1(m_IPC, m_HID, captureSessionInfo, rcDevice, true, 0);


                    var systemPowerWakupFeature = new SystemPowerWakupMonitor(m_BaseInfo.Service, m_HID);

                    // Stored in a field and passed into the RC wireless device-create feature, so
                    // the RC device follows this connection's changes.
                    m_WirelessConnection = new QEService.Feature.MiscFeature.WirelessConnection.HIDV1(
                        m_IPC, m_HID,
                        m_MessageOwner, systemPowerWakupFeature,
                        OnWirelessConnectionChanged,
                        0);

                    // The array is only passed to ApplyFeatureList. The render and capture chain
                    // features receive their child lists rather than listing those children at top
                    // level.
                    IFeature[] _ =
                    [
                        new QEService.Feature.MiscFeature.RCWirelessDeviceCreateFeature(m_RCManager, rcDevice, GetProductInfo(), m_WirelessConnection),

                        new QEService.Feature.CardLayoutFeature.Service(
                            m_IPC, m_Profile, m_MessageOwner,
                            QECommon.CardLayoutOrder.Q800_SERIES_DEFAULT_CARD_LAYOUT_ORDER,
                            QECommon.CardLayoutOrderType.V1, true),

                        microphoneState,
                        new QEService.Feature.MicrophoneFeature.GameChatBalance.ReadOnly.HIDV1(m_IPC, m_HID),
                        new QEService.Feature.MicrophoneFeature.SideTone.HIDV1(m_IPC, m_HID, m_Profile, m_MessageOwner, rcDevice),

                        new QEService.Feature.PowerFeature.Battery.HIDV1(m_IPC, m_HID, rcDevice),

                        new QEService.Feature.MiscFeature.FunctionAvailable(m_IPC),

                        new QEService.Feature.MiscFeature.FirmwareVersion.HIDV1(m_IPC, m_HID, rcDevice),

                        new QEService.Feature.MiscFeature.Bluetooth.HIDV1(m_IPC, m_HID),

                        factoryReset,

                        lighting,
                        systemPowerWakupFeature,
                        m_WirelessConnection,

                        new QEService.Feature.AmbientSoundControlFeature.HIDV1(
                            m_Profile,
                            m_MessageOwner,
                            rcDevice,
                            m_IPC,
                            m_HID, (AmbientSoundControlFlags)10, 0, default, ANC_STATE.Validate),

                        new RenderAudioEffectFeature(renderSession, m_BaseInfo.ProductManager.GetIPCService(), 0,
                            [
                                new QEService.Feature.AudioFeature.RenderAudioSpectrumFeature(m_IPC, renderSession),

                                hxEQEffect,

                                renderEqFeature,

                                new RenderAEFootStepFeature(
                                    m_Profile, m_MessageOwner, m_IPC, renderSession,
                                    m_FootstepManager, ProductAEFootStepConfig.Q800, m_BaseInfo.ProductType
                                ),

                                new RenderAELimiterFeature(renderSession, "QELimiter-Q800.xml"),

                                new NanoleafCrossControlFeature.Controler(m_BaseInfo.Service.CrossControlManager, renderSession),

                                new RenderStreamDumpFeature(m_IPC, renderSession),

                                new RenderPlaybackSessionFeature(IsStartedUpgrade),

                                new GameRenderDevicePathFeature(m_IPC, rcDevice),
                            ]),

                        new CaptureAudioEffectFeature(captureSession, m_BaseInfo.ProductManager.GetIPCService(), 2,
                            [
                                quantumCaptureFeature,

                                new CaptureDeviceFeature(captureSessionInfo, false),

                                new QEService.Feature.MicrophoneFeature.Gain.SystemGain(m_Profile, m_MessageOwner, rcDevice, captureSessionInfo),

                                new AEMicDSPFeature(
                                    m_Profile, m_MessageOwner, m_IPC, captureSession, captureSessionInfo,
                                    5, default,
                                    true // old design.
                                ),

                                new CaptureStreamDumpFeature(m_IPC, captureSession),
                                new CaptureDevicePathFeature(m_IPC),
                            ]),

                        new GameDefaultDeviceFeature(2),
                    ];
                    ApplyFeatureList(_);
                }

                /// <summary>
                /// Runs only when the byte converts to true. It then blocks the calling thread for
                /// 500 ms through GetAwaiter().GetResult(), refreshes HID commands, and only after
                /// that signals sync ready.
                /// </summary>
                private void OnWirelessConnectionChanged(in byte connection)
                {
                    // The sync-ready call at the end dereferences ProductManager, so it is checked
                    // here, before any waiting.
                    QE.Verify(m_BaseInfo.ProductManager != null);
                    if (BYTE.Convert(connection))
                    {
                        // custom EQ 在添加在 RKF 时，底层 APP 需要有一定的时间来处理接收到的数据并写入.
                        // 连接成功，先延时一段时间，等待底层 APP 处理数据，再回复 custom EQ.
                        Task.Delay(500).GetAwaiter().GetResult();
                        // 連線成功更新，需要刷新一次 cache.
                        RefreshHIDCommand();

                        //通知 RC 的 Product Sync Ready
                        m_BaseInfo.ProductManager.ProductProfileSyncReady();   
                    }
                }
            }
        }

        /// <summary>
        /// Product ID 0x1F47.
        /// </summary>
        public class Q800: ProductQ800
        {
            public Q800(ProductManager manager): base("Q800", 0x0ECB, 0x1F47, manager) { }
        }

        /// <summary>
        /// Same name and vendor ID as Q800, with product ID 0x203E, so both variants register and
        /// bind as "Q800".
        /// </summary>
        public class Q800_V2: ProductQ800
        {
            public Q800_V2(ProductManager manager): base("Q800", 0x0ECB, 0x203E, manager) { }
        }
    }
}
