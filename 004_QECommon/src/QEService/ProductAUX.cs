/*
 * Builds the product object for an auxiliary (AUX) device and runs its bind and unbind cycle. The
 * nested Product sets up the render and capture effect chains, EQ and microphone features, and the
 * RC device feature. Bind requests come from IPC (OnAuxBind) or from profile changes
 * (OnProfileStarted, OnProfileBindStatusChanged), and each one calls BindAUX. The OnBindSuccess
 * and OnBindFailure overrides then write the result into m_AUXBindStatusV2Prof, which holds the
 * single stored bind status. On success they also start audio features for the returned render and
 * capture IDs, apply a per-device-type special EQ and activate the RC device. Unbinding reverses
 * this and clears m_RenderDeviceID and m_CaptureDeviceID, the state shared by the bind, unbind and
 * stop paths.
 */
#define QE_DEBUG_L1

using QECommon;
using QEDebug;
using QESE;

namespace QEService
{
    /// <summary>
    /// AUX Product Class
    /// </summary>
    internal class ProductAUX : AUXProductFactory
    {
        // Product Name Define for Config File
        private const string PRODUCT_NAME = "AUX_DEVICE";

        // Constructor
        public ProductAUX(ProductManager manager): base(manager)
        {
        }
        
        #region Inner Class: AUX Audio Product

        /// <summary>
        /// Factory hook that creates one Product per device. It passes the factory's m_Listener as
        /// the listener handle, and the Product later hands that handle to every BindAUX call.
        /// </summary>
        protected override BaseProduct NewProduct(string hardWareID, IntPtr hDevice)
        {
            return new Product(m_Manager, hardWareID, m_Listener, hDevice);
        }

        /// <summary>
        /// Also serves AUXBindStatusProp reads over IPC. It answers them from the profile-backed V2
        /// status, so IPC clients and the profile see the same value.
        /// </summary>
        private class Product : BaseProduct, IPropService<AUXBindStatusProp, AUX_BIND>
        {
            private readonly Feature.AudioFeature.GameRenderDevicePathFeature  m_RenderDevicePathFeature;
            private readonly Feature.AudioFeature.CaptureDevicePathFeature m_CaptureDevicePathFeature;
            /// <summary>
            /// Kept as a field, not just placed in the feature list, because SetSpecialEq pushes
            /// per-device EQ curves into it after a bind.
            /// </summary>
            private readonly Feature.QuantumRenderEqFeature.Service m_RenderEqFeature;
            /// <summary>
            /// Kept as a field because every bind, rebind, unbind, failure, profile stop and
            /// destroy path calls Activate or Deactivate on it.
            /// </summary>
            private readonly Feature.MiscFeature.RCDeviceCreateAndActivateFeature m_RCDeviceCreateAndActivateFeature;

            /// <summary>
            /// Listener handle from the factory, passed unchanged to BindAUX in OnProfileStarted,
            /// OnProfileBindStatusChanged and OnAuxBind.
            /// </summary>
            protected readonly IntPtr m_hListener;

            /// <summary>
            /// A non-empty ID means StartAudioFeature has run for that endpoint. StopAudioFeature()
            /// resets it to empty, so a second stop does nothing.
            /// </summary>
            private string m_CaptureDeviceID = string.Empty;
            private string m_RenderDeviceID = string.Empty;

            #region Property Wrapper

            /// <summary>
            /// Property wrappers are registered in OnCreate and unregistered in OnDestroy, so they
            /// are live only between those two calls.
            /// </summary>
            protected readonly AUXBindReqProp.Service m_AUXBindReqProp = new();
            protected readonly AUXBindResProp.Service m_AUXBindResProp = new();
            protected readonly AUXUnbindReqProp.Service m_AUXUnbindReqProp = new();
            protected readonly AUXBindStatusProp.Service m_AUXBindStatusProp = new();
            /// <summary>
            /// Stored bind status (Type, bBind, Color). OnAuxBind writes the requested device here
            /// before binding, and OnBindSuccess reads Type and Color back from it.
            /// </summary>
            protected readonly AUXBindStatusV2Prof m_AUXBindStatusV2Prof = new();
            protected readonly AUXInfoUpdateProp.Service m_AUXInfoUpdateProp = new();

            #endregion

            public Product(
                ProductManager productManager,
                string hardWareID,
                IntPtr hListener,
                IntPtr hDevice) : base(
                    productManager, 
                    hardWareID)
            {
                // Stored so later bind calls, which run outside the constructor, can reach the
                // listener.
                m_hListener = hListener;

                // Feature
                var rcDevice = new Feature.RCDevice(
                        hDevice,
                        m_MessageOwner,
                        Feature.RCCategoryID.QUANTUM_AUX,
                        m_RCManager);

                // The single RCDevice built above is shared by the render path feature, the RC
                // activation feature, both EQ services, side tone, spatial sound, gain and mute,
                // so they all act on one device.
                m_RenderDevicePathFeature = new Feature.AudioFeature.GameRenderDevicePathFeature(m_IPC, rcDevice);
                m_CaptureDevicePathFeature = new Feature.AudioFeature.CaptureDevicePathFeature(m_IPC);
                m_RCDeviceCreateAndActivateFeature = new Feature.MiscFeature.RCDeviceCreateAndActivateFeature(
                        m_RCManager,
                        rcDevice);

                // Render and capture each get their own SEService. Every feature in the render
                // chain takes renderSeService and every feature in the capture chain takes
                // captureSeService, so a mix-up would attach a feature to the other chain.
                SEService renderSeService = new SEService();
                SEService captureSeService = new SEService();

                // Render EQ uses the AUX default preset set. The capture EQ below uses the QUANTUM
                // capture presets instead.
                m_RenderEqFeature = new Feature.QuantumRenderEqFeature.Service(
                    m_IPC,
                    m_Profile,
                    m_MessageOwner,
                    rcDevice,
                    renderSeService,
                    EqDefaultPresets.AUX_DEFAULT_RENDER_EQ_PRESETS,
                    EqDefaultPresets.AUX_DEFAULT_RENDER_EQ_PRESET);

                // The capture EQ is only a local, because nothing after construction touches it.
                // It lives solely inside the capture effect feature's list.
                Feature.QuantumCaptureEqFeature.Service captureEq = new Feature.QuantumCaptureEqFeature.Service(
                    m_IPC,
                    m_Profile,
                    m_MessageOwner,
                    rcDevice,
                    captureSeService,
                    EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESETS,
                    EqDefaultPresets.QUANTUM_DEFAULT_CAPTURE_EQ_PRESET);

                // One capture session object is shared by CaptureDeviceFeature, SystemGain,
                // SystemMute and AEMicDSPFeature, so all four work against the same capture
                // session.
                QECommon.Feature.CaptureSessionFeature captureSession = new QECommon.Feature.CaptureSessionFeature();

                // Top-level features come first: RC activation, card layout and side tone. They
                // are followed by two effect features, each wrapping a nested list that runs on
                // its own SEService.
                QECommon.Feature.IFeature[] featureLIst =
                [
                    m_RCDeviceCreateAndActivateFeature,

                    new Feature.CardLayoutFeature.Service(
                        m_IPC,
                        m_Profile,
                        m_MessageOwner,
                        CardLayoutOrder.QAUX_DEFAULT_CARD_LAYOUT_ORDER,
                        CardLayoutOrderType.V2,
                        false),

                    new Feature.MicrophoneFeature.SideTone.Software(
                        m_IPC,
                        m_Profile,
                        m_MessageOwner,
                        rcDevice),

                    // [RENDER]
                    new Feature.AudioFeature.RenderAudioEffectFeature(
                        renderSeService,
                        productManager.GetIPCService(),
                        0,
                        [
                            new Feature.AudioFeature.RenderAudioSpectrumFeature(m_IPC, renderSeService),

                            new Feature.SpatialSoundFeature.AE(
                                m_Profile,
                                m_MessageOwner,
                                rcDevice,
                                m_IPC,
                                renderSeService),

                            m_RenderEqFeature,

                            new Feature.AudioFeature.RenderStreamDumpFeature(m_IPC, renderSeService),

                            m_RenderDevicePathFeature,
                            new Feature.AudioFeature.RenderPlaybackSessionFeature(null, null)
                        ]),

                    // [CAPTURE]
                    new Feature.AudioFeature.CaptureAudioEffectFeature(
                        captureSeService,
                        productManager.GetIPCService(),
                        0,
                        [
                            captureEq,

                            new Feature.AudioFeature.CaptureDeviceFeature(
                                   captureSession,
                                  false),

                            new Feature.MicrophoneFeature.Gain.SystemGain(
                                m_Profile,
                                m_MessageOwner,
                                rcDevice,
                                captureSession,
                                100),

                            new Feature.MicrophoneFeature.State.ReadWrite.SystemMute(
                                 m_Profile,
                                 m_MessageOwner,
                                 rcDevice,
                                 captureSession,
                                 false),

                            new Feature.AudioFeature.AEMicDSPFeature(
                                m_Profile,
                                m_MessageOwner,
                                m_IPC,
                                captureSeService,
                                captureSession,
                                7,
                                m_MicDspInfo,
                                false),

                            new Feature.AudioFeature.CaptureStreamDumpFeature(m_IPC, captureSeService),

                            m_CaptureDevicePathFeature
                        ])
                ];

                // Hands the whole tree to the base class. Nothing here keeps the list, only the
                // fields picked out above.
                ApplyFeatureList(featureLIst);
            }

            /// <summary>
            /// Registers the IPC bind and unbind requests with their handlers, and the bind
            /// response and info-update properties. It also registers the status property served by
            /// this object's IPropService members and the profile status. That status defaults to
            /// unbound, UNKNOWN_DEVICE, Color 0, and OnProfileBindStatusChanged is called on
            /// changes. It always returns true.
            /// </summary>
            protected override bool OnCreate()
            {
                m_AUXBindReqProp.Register(m_IPC, OnAuxBind);
                m_AUXBindResProp.Register(m_IPC);
                m_AUXUnbindReqProp.Register(m_IPC, OnAUXUnbind);
                m_AUXBindStatusProp.Register(m_IPC, this);
                m_AUXBindStatusV2Prof.Register(m_Profile, new AUX_BIND
                {
                    Type = AuxDeviceType.UNKNOWN_DEVICE,
                    bBind = false,
                    Color = 0
                }, OnProfileBindStatusChanged);

                m_AUXInfoUpdateProp.Register(m_IPC);

                return true;
            }

            /// <summary>
            /// Brings the device in line with the stored status when a profile starts, but only in
            /// one direction. If the profile says bound and the device is not, it binds. The
            /// opposite mismatch is left as is here.
            /// </summary>
            protected override void OnProfileStarted()
            {
                bool IsProfileBind = m_AUXBindStatusV2Prof.Get().bBind;
                bool IsAUXBound = this.IsAUXBound();

                if (IsProfileBind && !IsAUXBound)
                {
                    BindAUX(m_hListener, m_Info.DeviceID);
                }
            }

            /// <summary>
            /// Deactivates the RC device, unbinds non-persistently (false) and stops audio, but
            /// only when bound. Unlike OnAUXUnbind, it never writes m_AUXBindStatusV2Prof, so the
            /// stored status survives for the next OnProfileStarted.
            /// </summary>
            protected override void OnProfileStopped()
            {
                if (IsAUXBound())
                {
                    m_RCDeviceCreateAndActivateFeature.Deactivate();
                    UnbindAUX(false);
                    StopAudioFeature();
                }
            }

            /// <summary>
            /// Deactivates the RC device and stops audio without checking the bind state, then
            /// unregisters every property registered in OnCreate.
            /// </summary>
            protected override void OnDestroy()
            {
                m_RCDeviceCreateAndActivateFeature.Deactivate();

                StopAudioFeature();

                m_AUXInfoUpdateProp.Unregister();

                m_AUXBindReqProp.Unregister(m_IPC);
                m_AUXBindResProp.Unregister();
                m_AUXUnbindReqProp.Unregister(m_IPC);
                m_AUXBindStatusV2Prof.Unregister();
                m_AUXBindStatusProp.Unregister(m_IPC);
            }

            /// <summary>
            /// Returns the name used for this product in the config file.
            /// </summary>
            public override string GetProductType()
            {
                return PRODUCT_NAME;
            }

            /// <summary>
            /// Reacts to a profile-side status change. A bound value while the device is unbound
            /// binds. An unbound value while the device is bound runs the full persistent unbind.
            /// Matching states do nothing. For example, bBind=false with the device bound calls
            /// OnAUXUnbind with 1.
            /// </summary>
            private void OnProfileBindStatusChanged(in AUX_BIND data)
            {
                bool IsAUXBound = this.IsAUXBound();
                if (data.bBind && !IsAUXBound)
                {
                    BindAUX(m_hListener, m_Info.DeviceID);
                }
                else if (!data.bBind && IsAUXBound)
                {
                    // 1 makes OnAUXUnbind pass true to UnbindAUX. Any other byte value would pass
                    // false.
                    byte persistent = 1;
                    OnAUXUnbind(in persistent);
                }

                // Runs on every branch, including no-op ones, so the info-update property always
                // mirrors the latest profile value.
                m_AUXInfoUpdateProp.Set(data);
            }

            /// <summary>
            /// Stops capture first, then render, each only when its ID is set. Clearing each ID
            /// right after its stop means repeated calls, such as OnDestroy after an unbind, do not
            /// stop the same endpoint twice.
            /// </summary>
            private void StopAudioFeature()
            {
                if (!string.IsNullOrEmpty(m_CaptureDeviceID))
                {
                    StopAudioFeature(m_CaptureDeviceID, bCapture: true);
                    m_CaptureDeviceID = string.Empty;
                }

                if (!string.IsNullOrEmpty(m_RenderDeviceID))
                {
                    StopAudioFeature(m_RenderDeviceID, bCapture: false);
                    m_RenderDeviceID = string.Empty;
                }
            }

            /// <summary>
            /// Handles an IPC bind request. Storing the request first matters because OnBindSuccess
            /// builds its status from the stored Type and Color.
            /// </summary>
            private void OnAuxBind(in AUX_BIND auxDevice)
            {
                // Sprint275 1.port PSS flow.
                // PSS will send "AUX_BIND_REQ" Property to notify Server.
                m_AUXBindStatusV2Prof.Set(auxDevice);
                // First bind goes through BindAUX and its success or failure callback. An
                // already-bound device instead switches type in place, without an unbind in
                // between.
                if (!IsAUXBound())
                {
                    BindAUX(m_hListener, m_Info.DeviceID);
                }
                else
                {
                    // switch different AUX device type without bUnBind in middle
                    SetSpecialEq(auxDevice.Type);

                    // Deactivate before Activate, so the RC device is brought up again under the
                    // category of the new type. GetAuxCategory maps that type to the category.
                    m_RCDeviceCreateAndActivateFeature.Deactivate();
                    m_RCDeviceCreateAndActivateFeature.Activate(
                            Feature.RCDevice.GetAuxCategory(auxDevice.Type),
                            auxDevice);
                }
            }

            /// <summary>
            /// Handles an IPC unbind request, and also serves as the unbind step of
            /// OnProfileBindStatusChanged. It deactivates the RC device and unbinds, persistent
            /// only when bPersistent is 1. It then resets the stored status to unbound,
            /// UNKNOWN_DEVICE, Color 0, and stops audio.
            /// </summary>
            private void OnAUXUnbind(in byte bPersistent)
            {
                m_RCDeviceCreateAndActivateFeature.Deactivate();
                UnbindAUX(bPersistent == 1);
                // Logged before StopAudioFeature clears the IDs, so the message still shows the
                // endpoints being dropped.
                Log.Info($"Unbind {m_RenderDeviceID} => {m_CaptureDeviceID}");
                AUX_BIND AUXBindStatus = new AUX_BIND()
                {
                    Type = AuxDeviceType.UNKNOWN_DEVICE,
                    bBind = false,
                    Color = 0,
                };

                // Writing the reset status means a later OnGet or OnProfileStarted sees unbound
                // and will not rebind by itself.
                m_AUXBindStatusV2Prof.Set(AUXBindStatus);
                
                StopAudioFeature();
            }

            /// <summary>
            /// Builds a bound status that keeps Type and Color from the stored value, then
            /// publishes it to both the profile and the response property. It starts audio for each
            /// endpoint ID the bind returned and applies the special EQ on the render side. It
            /// activates the RC device last.
            /// </summary>
            protected override void OnBindSuccess(QEAUX.BIND_DEVICE_INFO info)
            {
                // Base handling runs before any status is published.
                base.OnBindSuccess(info);//interface function for product version.

                AUX_BIND AUXBindStatus = new AUX_BIND()
                {
                    Type = m_AUXBindStatusV2Prof.Get().Type,
                    bBind = true,
                    Color = m_AUXBindStatusV2Prof.Get().Color,
                };

                m_AUXBindStatusV2Prof.Set(AUXBindStatus);
                m_AUXBindResProp.Set(AUXBindStatus);

                // A null render ID means no render endpoint. Then no render audio starts and no
                // special EQ is applied.
                if (info.pRenderID != null)
                {
                    QE.Verify(m_ProductManager != null);
                    QE.Verify(info.pRenderID != string.Empty);
                    m_RenderDeviceID = info.pRenderID;
                    StartAudioFeature(info.pRenderID, bCapture: false);
                    // Applied after StartAudioFeature for the render ID, so the curve goes to the
                    // render EQ once render audio has been started.
                    SetSpecialEq(m_AUXBindStatusV2Prof.Get().Type);
                }
                // Capture is handled on its own, so a bind can yield render only, capture only, or
                // both.
                if (info.pCaptureID != null)
                {
                    QE.Verify(m_ProductManager != null);
                    QE.Verify(info.pCaptureID != string.Empty);
                    m_CaptureDeviceID = info.pCaptureID;
                    StartAudioFeature(info.pCaptureID, bCapture: true);
                }
                // Category and bind data come from the same status just published, so the RC
                // device matches what clients read.
                m_RCDeviceCreateAndActivateFeature.Activate(
                        Feature.RCDevice.GetAuxCategory(AUXBindStatus.Type),
                        AUXBindStatus);
            }

            /// <summary>
            /// Deactivates the RC device, runs base handling, then publishes unbound,
            /// UNKNOWN_DEVICE, Color 0 to both the profile and the response property. A client
            /// waiting on the response then sees the failure, and the stored status no longer
            /// claims a device.
            /// </summary>
            protected override void OnBindFailure()
            {
                //Sync status to frontend for notify UI.
                m_RCDeviceCreateAndActivateFeature.Deactivate();

                base.OnBindFailure();

                AUX_BIND AUXBindStatus = new AUX_BIND()
                {
                    Type = AuxDeviceType.UNKNOWN_DEVICE,
                    bBind = false,
                    Color = 0,
                };

                m_AUXBindStatusV2Prof.Set(AUXBindStatus);
                m_AUXBindResProp.Set(AUXBindStatus);
            }

            #region IPropService<AUXBindStatusProp, AUX_BIND>

            /// <summary>
            /// IPC reads of the bind status return the stored profile value, the same one
            /// OnBindSuccess, OnBindFailure and OnAUXUnbind write.
            /// </summary>
            AUX_BIND IPropService<AUXBindStatusProp, AUX_BIND>.OnGet()
            {
                return m_AUXBindStatusV2Prof.Get();
            }

            /// <summary>
            /// Direct writes to the status property are refused through QE.Verify(false) and change
            /// nothing. Binding changes go through the bind and unbind request properties.
            /// </summary>
            void IPropService<AUXBindStatusProp, AUX_BIND>.OnSet(in AUX_BIND value)
            {
                QE.Verify(false);
            }
            #endregion

            /// <summary>
            /// Each render EQ table has ten TYPE_PEAK bands at 31, 62, 125, 250, 500, 1000, 2000,
            /// 4000, 8000 and 16000 Hz, all with Q 0.98. Only Gain differs between tables; here,
            /// for example, 500 Hz gets 9 and 125 Hz gets -6.
            /// </summary>
            private static readonly EQUALIZER_PARAMETER[] Q100M2_SERIES_RENDER_EQ =
            [
                new EQUALIZER_PARAMETER { Frequency = 31f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -1f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 62f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 5f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 125f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -6f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 250f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -6f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 500f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 9f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 1000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -3f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 2000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 5f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 4000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -2f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 8000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 16000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f }
            ];

            /// <summary>
            /// Same band layout, with the largest boost at 62 Hz (11).
            /// </summary>
            private static readonly EQUALIZER_PARAMETER[] Q100_SERIES_RENDER_EQ =
            [
                new EQUALIZER_PARAMETER { Frequency = 31f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -2f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 62f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 11f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 125f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -8f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 250f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -4f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 500f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 1f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 1000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 2000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 3f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 4000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 2f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 8000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 2f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 16000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f }
            ];

            /// <summary>
            /// Same band layout, with gains only in the range -3 to 2.
            /// </summary>
            private static readonly EQUALIZER_PARAMETER[] Q50_SERIES_RENDER_EQ =
            [
                new EQUALIZER_PARAMETER { Frequency = 31f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 2f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 62f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 125f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 250f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -3f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 500f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 1000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 2000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 1f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 4000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -3f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 8000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 16000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f }
            ];

            /// <summary>
            /// Same band layout, with the low bands all negative (-5 to -2) and boosts at 500 Hz
            /// and 4000 Hz.
            /// </summary>
            private static readonly EQUALIZER_PARAMETER[] Q200_SERIES_RENDER_EQ =
            [
                new EQUALIZER_PARAMETER { Frequency = 31f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -5f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 62f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -3f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 125f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -4f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 250f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -2f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 500f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 4f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 1000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -3f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 2000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 4000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 4f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 8000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 16000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f }
            ];

            /// <summary>
            /// Same band layout, used for two device types in SetSpecialEq.
            /// </summary>
            private static readonly EQUALIZER_PARAMETER[] Q250_SERIES_RENDER_EQ =
            [
                new EQUALIZER_PARAMETER { Frequency = 31f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 2f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 62f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 125f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -2f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 250f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -1f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 500f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 2f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 1000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 2000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 3f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 4000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 1f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 8000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -3f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 16000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 1f, Q = 0.98f }
            ];

            /// <summary>
            /// Every gain is 0, giving a flat curve. SetSpecialEq falls back to it for
            /// UNKNOWN_DEVICE and for any type it does not list.
            /// </summary>
            private static readonly EQUALIZER_PARAMETER[] DEFAULT_RENDER_EQ =
            [
                new EQUALIZER_PARAMETER { Frequency = 31f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 62f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 125f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 250f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 500f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 1000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 2000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 4000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 8000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 16000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f }
            ];

            /// <summary>
            /// Same band layout, used only for the _120 device type.
            /// </summary>
            private static readonly EQUALIZER_PARAMETER[] Q120_SERIES_RENDER_EQ =
            [
                new EQUALIZER_PARAMETER { Frequency = 31f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 3f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 62f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 2f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 125f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 250f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 1f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 500f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 1f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 1000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 2f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 2000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 2f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 4000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 0f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 8000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = -3f, Q = 0.98f },
                new EQUALIZER_PARAMETER { Frequency = 16000f, BandType = EqualizerBandType.TYPE_PEAK, Gain = 1f, Q = 0.98f }
            ];

            /// <summary>
            /// Static, so one instance is shared by all Product objects. Here it is only passed to
            /// AEMicDSPFeature in the constructor.
            /// </summary>
            private static readonly Feature.MIC_DSP m_MicDspInfo = new Feature.MIC_DSP()
            {
                NoiseGateLow = -68,
                NoiseGateMid = -62,
                NoiseGateHigh = -56,
                ReductionLow = 40f,
                ReductionMid = 60f,
                ReductionHigh = 80f,
                NoiseGateBaseDB = 30f,
            };

            /// <summary>
            /// Builds an enabled SPECIAL_EQ with PreGain 0, fills its Data from the table chosen by
            /// device type, and pushes it into the render EQ. It is called from OnBindSuccess after
            /// render starts, and from OnAuxBind on an in-place type switch. For example,
            /// DRADETIA_QUANTUM_100P selects Q100_SERIES_RENDER_EQ.
            /// </summary>
            private void SetSpecialEq(AuxDeviceType deviceType)
            {
                SPECIAL_EQ specialEq = new SPECIAL_EQ()
                {
                    bEnable = 1,
                    PreGain = 0.0f,
                };

                // Several device types share one table, as in the 50, 100 and 250/255 groups.
                // Adding a type means adding a case here, or it lands in default.
                switch (deviceType)
                {
                    case AuxDeviceType.DRADETIA_QUANTUM_50:
                    case AuxDeviceType.DRADETIA_QUANTUM_50N:
                    case AuxDeviceType.DRADETIA_QUANTUM_50C:
                        specialEq.Data = new EQUALIZER_DATA(Q50_SERIES_RENDER_EQ);
                        break;
                    case AuxDeviceType.DRADETIA_QUANTUM_100:
                    case AuxDeviceType.DRADETIA_QUANTUM_100P:
                    case AuxDeviceType.DRADETIA_QUANTUM_100X:
                    case AuxDeviceType.DRADETIA_QUANTUM_100N:
                        specialEq.Data = new EQUALIZER_DATA(Q100_SERIES_RENDER_EQ);
                        break;
                    case AuxDeviceType.DRADETIA_QUANTUM_100M2:
                        specialEq.Data = new EQUALIZER_DATA(Q100M2_SERIES_RENDER_EQ);
                        break;
                    case AuxDeviceType.DRADETIA_QUANTUM_120:
                        specialEq.Data = new EQUALIZER_DATA(Q120_SERIES_RENDER_EQ);
                        break;
                    case AuxDeviceType.DRADETIA_QUANTUM_200:
                        specialEq.Data = new EQUALIZER_DATA(Q200_SERIES_RENDER_EQ);
                        break;
                    case AuxDeviceType.DRADETIA_QUANTUM_250:
                    case AuxDeviceType.DRADETIA_QUANTUM_255:
                        specialEq.Data = new EQUALIZER_DATA(Q250_SERIES_RENDER_EQ);
                        break;
                    // Unknown device is an expected case and gets the flat curve without a
                    // verification.
                    case AuxDeviceType.UNKNOWN_DEVICE:
                        specialEq.Data = new EQUALIZER_DATA(DEFAULT_RENDER_EQ);
                        break;
                    // Any type not listed trips QE.Verify and then still gets the flat curve, so
                    // an EQ is always set.
                    default:
                        QE.Verify(false);
                        specialEq.Data = new EQUALIZER_DATA(DEFAULT_RENDER_EQ);
                        break;
                }

                // Only the render EQ receives the special curve. The capture chain is never
                // touched by this method.
                m_RenderEqFeature.SetSpecialEqToEffect(specialEq);
            }
        }

        #endregion
    }
}
