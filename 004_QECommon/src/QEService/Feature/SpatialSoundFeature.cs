/*
 * Connects spatial-sound settings across three sides: profile storage (the ...Prof objects), IPC
 * properties (the ...Prop.Service objects), and, where present, an audio effect and the
 * remote-control device model in RCDevice. In most feature classes, a change from the profile is
 * forwarded to IPC and a change from IPC is stored in the profile. Each side then pushes the value
 * into the effect, but only while the effect reports IsCreated. Values changed while no audio
 * device is connected are therefore applied when OnAudioDeviceConnected creates the effect or
 * re-applies the stored values. Register must run before callbacks can arrive, and
 * OnProfileStarted republishes the stored values. The static converters map between the common
 * enums and the RC enums, falling back to OFF or PRECISE for unlisted values.
 */
using static FeatureRoute.FRBSControlFeature;
using QECommon;
using QECommon.Feature;
using QEService;
using QESE;
using System;
using System.IO;

namespace QEService.Feature
{
    /// <summary>
    /// Holds no state of its own; it groups the enum converters, the shelf-filter delegate and the
    /// nested feature classes, which all work with a shared set of profile, IPC and effect types.
    /// </summary>
    internal class SpatialSoundFeature
    {
        /// <summary>
        /// Common-to-RC mapping used whenever the active mode is written into the RC device model.
        /// A value outside the four listed cases falls through to SPATIAL_SOUND_OFF, so it reads as
        /// off on the RC side instead of throwing.
        /// </summary>
        public static RCSpatialSoundType GetSpatialSoundType(in QECommon.SpatialSoundType type)
        {
            switch (type)
            {
                case QECommon.SpatialSoundType.SPATIAL_SOUND_OFF:
                    return RCSpatialSoundType.SPATIAL_SOUND_OFF;
                case QECommon.SpatialSoundType.SPATIAL_SOUND_STATIC:
                    return RCSpatialSoundType.SPATIAL_SOUND_STATIC;
                case QECommon.SpatialSoundType.SPATIAL_SOUND_DYNAMIC:
                    return RCSpatialSoundType.SPATIAL_SOUND_DYNAMIC;
                case QECommon.SpatialSoundType.SPATIAL_SOUND_DTS:
                    return RCSpatialSoundType.SPATIAL_SOUND_DTS;
            }
            return RCSpatialSoundType.SPATIAL_SOUND_OFF;
        }

        /// <summary>
        /// RC-to-common mapping used by the remote-change handlers after they cast the incoming int
        /// to byte and then to RCSpatialSoundType. Any value not matching the four cases yields
        /// SPATIAL_SOUND_OFF, so an unexpected remote value switches spatial sound off rather than
        /// failing.
        /// </summary>
        public static QECommon.SpatialSoundType GetSpatialSoundType(in RCSpatialSoundType type)
        {
            switch (type)
            {
                case RCSpatialSoundType.SPATIAL_SOUND_OFF:
                    return QECommon.SpatialSoundType.SPATIAL_SOUND_OFF;
                case RCSpatialSoundType.SPATIAL_SOUND_STATIC:
                    return QECommon.SpatialSoundType.SPATIAL_SOUND_STATIC;
                case RCSpatialSoundType.SPATIAL_SOUND_DYNAMIC:
                    return QECommon.SpatialSoundType.SPATIAL_SOUND_DYNAMIC;
                case RCSpatialSoundType.SPATIAL_SOUND_DTS:
                    return QECommon.SpatialSoundType.SPATIAL_SOUND_DTS;
            }
            return QECommon.SpatialSoundType.SPATIAL_SOUND_OFF;
        }

        /// <summary>
        /// RC-to-common room mapping used by the RC room-size handlers; an unlisted value becomes
        /// PRECISE, the same fallback as the reverse overload.
        /// </summary>
        public static QECommon.RoomType GetRoomType(in RCRoomType type)
        {
            switch (type)
            {
                case RCRoomType.PRECISE:
                    return QECommon.RoomType.PRECISE;
                case RCRoomType.BALANCED:
                    return QECommon.RoomType.BALANCED;
                case RCRoomType.IMMERSE:
                    return QECommon.RoomType.IMMERSE;
            }
            return QECommon.RoomType.PRECISE;
        }

        /// <summary>
        /// Common-to-RC room mapping used to fill and update the RC RoomSize value; unlisted values
        /// become RCRoomType.PRECISE.
        /// </summary>
        public static RCRoomType GetRoomType(in QECommon.RoomType type)
        {
            switch (type)
            {
                case QECommon.RoomType.PRECISE:
                    return RCRoomType.PRECISE;
                case QECommon.RoomType.BALANCED:
                    return RCRoomType.BALANCED;
                case QECommon.RoomType.IMMERSE:
                    return RCRoomType.IMMERSE;
            }
            return RCRoomType.PRECISE;
        }

        /// <summary>
        /// Keeps three settings (spatial sound type, head size data and room type) as profile
        /// entries mirrored to IPC properties, and applies them to the Hx3DSpatialEffect passed in
        /// by the caller. Through the FRBS base, which is constructed with RENDER_SPATIAL_SWITCH,
        /// it also handles route actions that step the mode through OFF, STATIC and DYNAMIC. Those
        /// actions either commit at once or hold a pending value in m_DelayActionValue until
        /// OnDelayAction commits it.
        /// </summary>
        public class TalvitraX : FRBSProvider.FRBSFeature, IAudioFeature, IProductFeature, IFeature
        {
            /// <summary>
            /// Raised with the committed type from the profile, IPC, RC-remote and
            /// SyncWithBSControl paths. The HXSpatialSoundType setter and FactoryReset do not raise
            /// it themselves.
            /// </summary>
            public SetResp<QECommon.HX_SPATIAL_SOUND_TYPE> OnSpatialSoundTypeChanged;
            /// <summary>
            /// Raised by OnBSActiveModeChanged for every computed step, including steps that leave
            /// the mode unchanged. In the non-loop path this happens before the value is stored,
            /// because storing waits for OnDelayAction.
            /// </summary>
            public SetResp<QECommon.HX_SPATIAL_SOUND_TYPE> OnBSCrossSpatialSoundChanged;

            #region Construct
            /// <summary>
            /// Only stores dependencies and builds the profile and IPC wrappers; no callback can
            /// fire until Register. With bSupportDTS false, effect creation uses the no-DTS
            /// conversion and GetSpatialFlags leaves out DTS; bSupportHeadTracker only adds the
            /// HEAD_TRACKER flag.
            /// </summary>
            public TalvitraX(
                IProfile profile, 
                MessageOwner messageOwner, 
                RCDevice rcDevice, 
                ServiceIPC ipc, 
                Hx3DSpatialEffect effect, 
                SEService service, 
                string sysEqFile, 
                OnShelfFilterChanged pSelfFilter = null,
                bool bSupportDTS = false, 
                bool bSupportHeadTracker = false,
                FRBSProvider pBSProvider = null) : base(BSControlFeature.RENDER_SPATIAL_SWITCH, pBSProvider)
            {
                m_Profile = profile;
                m_MessageOwner = messageOwner;
                m_RcDevice = rcDevice;
                m_Ipc = ipc;
                m_Effect = effect;
                m_Se = service;
                m_SysEqFile = sysEqFile;
                m_pShelfFilter = pSelfFilter;
                m_bSupportDTS = bSupportDTS;
                m_bSupportHeadTracker = bSupportHeadTracker;

                // Each setting has one profile object and one IPC property; the handlers below
                // keep each pair in step by writing to the side that did not originate the change.
                m_SpatialSoundTypeProf = new HXSpatialSoundTypeProf();
                m_HeadSizeProf = new HXHeadSizeDataProf();
                m_RoomTypeProf = new HXRoomTypeProf();
                m_SpatialSoundTypeProp = new HXSpatialSoundTypeProp.Service();
                m_HeadSizeProp = new HXHeadSizeDataProp.Service();
                m_RoomTypeProp = new HXRoomTypeProp.Service();
            }
            #endregion

            #region property
            /// <summary>
            /// Reads the profile copy. Writing runs SetSpatialSoundType, which updates IPC, the
            /// profile, the effect, the overlay listeners, the RC device and the pending route
            /// value, but does not raise OnSpatialSoundTypeChanged.
            /// </summary>
            public QECommon.HX_SPATIAL_SOUND_TYPE HXSpatialSoundType
            {
                get => m_SpatialSoundTypeProf.Get();
                set => SetSpatialSoundType(in value);
            }
            #endregion

            #region interface
            /// <summary>
            /// Registers the profile entries first, each with a default-constructed value and a
            /// change callback tied to m_MessageOwner. It then registers the IPC properties with
            /// their own callbacks and finally the base route registration. It always returns true,
            /// because no result from these calls is checked.
            /// </summary>
            public bool Register()
            {
                m_SpatialSoundTypeProf.Register(m_Profile, new QECommon.HX_SPATIAL_SOUND_TYPE(), OnProfileSpatialSoundTypeChanged, false, m_MessageOwner, true);
                m_HeadSizeProf.Register(m_Profile, new QECommon.HX_HEAD_SIZE_DATA(), OnProfileHeadSizeChanged, false, m_MessageOwner, true);
                m_RoomTypeProf.Register(m_Profile, new HX_ROOM_TYPE(), OnProfileRoomTypeChanged, false, m_MessageOwner, true);

                m_SpatialSoundTypeProp.Register(m_Ipc, default, OnIPCSpatialSoundTypeChanged, new QECommon.HX_SPATIAL_SOUND_TYPE());
                m_HeadSizeProp.Register(m_Ipc, default, OnIPCHeadSizeChanged, new QECommon.HX_HEAD_SIZE_DATA());
                m_RoomTypeProp.Register(m_Ipc, default, OnIPCRoomTypeChanged, new HX_ROOM_TYPE());

                OnFeatureRegister();
                return true;
            }

            /// <summary>
            /// Tears down in grouped order: all IPC properties, then all profile entries, then the
            /// base route registration. The RC SpatialSoundInfo is left to OnProfileStopped.
            /// </summary>
            public void Unregister()
            {
                m_HeadSizeProp.Unregister(m_Ipc);
                m_RoomTypeProp.Unregister(m_Ipc);
                m_SpatialSoundTypeProp.Unregister(m_Ipc);

                m_HeadSizeProf.Unregister();
                m_RoomTypeProf.Unregister();
                m_SpatialSoundTypeProf.Unregister();
                OnFeatureUnregister();
            }

            /// <summary>
            /// Writes only when the current mode is not OFF, so resetting an already-off feature
            /// stores nothing. The new value is built from a default struct with the old mode in
            /// ePrev; for example, STATIC becomes {eCur OFF, ePrev STATIC}. Head size and room type
            /// are not reset here.
            /// </summary>
            public void FactoryReset()
            {
                QECommon.HX_SPATIAL_SOUND_TYPE cur = m_SpatialSoundTypeProf.Get();
                if (cur.eCur != SpatialSoundType.SPATIAL_SOUND_OFF)
                {
                    QECommon.HX_SPATIAL_SOUND_TYPE def = new QECommon.HX_SPATIAL_SOUND_TYPE();
                    def.eCur = QECommon.SpatialSoundType.SPATIAL_SOUND_OFF;
                    def.ePrev = cur.eCur;
                    m_SpatialSoundTypeProf.Set(in def);
                }
            }

            /// <summary>
            /// Builds the effect from the IPC copy of the spatial type (converted with or without
            /// DTS depending on m_bSupportDTS), the profile copies of head size and room type, and
            /// m_SysEqFile as the plugin path. If creation fails it logs and returns false, and
            /// later Invalidate calls skip the effect because of their IsCreated checks.
            /// </summary>
            public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
            {
                HXSpatialMode effectType;
                if (m_bSupportDTS)
                    effectType = Hx3DSpatialEffect.ToEffectSpatialSoundType(m_SpatialSoundTypeProp.Get().eCur);
                else
                    effectType = Hx3DSpatialEffect.ToEffectSpatialSoundTypeNoDTS(m_SpatialSoundTypeProp.Get().eCur);

                QESE.HX_SPATIAL_INFO info = new QESE.HX_SPATIAL_INFO
                {
                    PluginPath = m_SysEqFile,
                    HXType = effectType,
                    HeadSize = m_HeadSizeProf.Get(),
                    RoomType = m_RoomTypeProf.Get(),
                };

                if (!m_Effect.Create(m_Se, info))
                {
                    QEDebug.Log.Error(" Register HxSpatial fail.");
                    return false;
                }

                // Re-sends all three profile values and re-evaluates the shelf filter once the
                // effect exists, so values changed while it was absent are not lost.
                InvalidateEffect();
                return true;
            }
            /// <summary>
            /// Settings changed after this still reach the profile, IPC and RC device; only the
            /// effect calls are guarded by IsCreated.
            /// </summary>
            public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
            {
                m_Effect.Destory();
            }
            /// <summary>
            /// Republishes the profile values to IPC and re-applies them to the effect, then
            /// rebuilds the RC SpatialSoundInfo. Each RC value gets its starting value, a
            /// local-change handler on the RC device and, except AvailableModes, a remote-change
            /// handler routed back into this class.
            /// </summary>
            public void OnProfileStarted()
            {
                m_SpatialSoundTypeProp.Notify(m_SpatialSoundTypeProf.Get());
                m_HeadSizeProp.Notify(m_HeadSizeProf.Get());
                m_RoomTypeProp.Notify(m_RoomTypeProf.Get());

                InvalidateEffect();

                // Replaces any existing SpatialSoundInfo with a fresh object holding new RoomSize
                // and HeadDiameter values.
                m_RcDevice.DeviceInformation.SpatialSoundInfo = new RCDevice.DeviceInfo.SpatialSound()
                {
                    RoomSize = new RCDevice.DeviceInfo.IntValue(m_RcDevice.GetMessageOwner()),
                    HeadDiameter = new RCDevice.DeviceInfo.IntValue(m_RcDevice.GetMessageOwner())
                };

                // Whether AvailableModes and ActiveMode already exist depends on the SpatialSound
                // constructor, so they are created only when still null.
                if (m_RcDevice.DeviceInformation.SpatialSoundInfo.AvailableModes is null)
                    m_RcDevice.DeviceInformation.SpatialSoundInfo.AvailableModes = new RCDevice.DeviceInfo.IntValue(m_RcDevice.GetMessageOwner());

                // Capability flags are truncated to a byte: OFF and FIXED always, plus DTS and
                // HEAD_TRACKER when the constructor flags allow them.
                m_RcDevice.DeviceInformation.SpatialSoundInfo.AvailableModes.Value = (byte)GetSpatialFlags();
                m_RcDevice.DeviceInformation.SpatialSoundInfo.AvailableModes.OnLocalValueChanged = m_RcDevice.OnLocalSpatialSoundAvailableModesChanged;

                if (m_RcDevice.DeviceInformation.SpatialSoundInfo.ActiveMode is null)
                    m_RcDevice.DeviceInformation.SpatialSoundInfo.ActiveMode = new RCDevice.DeviceInfo.IntValue(m_RcDevice.GetMessageOwner());

                // Stores the RC enum value as a byte; for example, a profile eCur of
                // SPATIAL_SOUND_STATIC becomes RCSpatialSoundType.SPATIAL_SOUND_STATIC.
                m_RcDevice.DeviceInformation.SpatialSoundInfo.ActiveMode.Value = (byte)GetSpatialSoundType(m_SpatialSoundTypeProf.Get().eCur);
                m_RcDevice.DeviceInformation.SpatialSoundInfo.ActiveMode.OnRemoteValueChanged = OnRCActiveModeChanged;
                m_RcDevice.DeviceInformation.SpatialSoundInfo.ActiveMode.OnLocalValueChanged = m_RcDevice.OnLocalSpatialSoundActiveModeChanged;

                // Uses the common-to-RC room overload; an unlisted room type is sent as PRECISE.
                m_RcDevice.DeviceInformation.SpatialSoundInfo.RoomSize.Value = (byte)GetRoomType(m_RoomTypeProf.Get().eRoomType);
                m_RcDevice.DeviceInformation.SpatialSoundInfo.RoomSize.OnRemoteValueChanged = OnRCRoomSizeChanged;
                m_RcDevice.DeviceInformation.SpatialSoundInfo.RoomSize.OnLocalValueChanged = m_RcDevice.OnLocalSpatialSoundRoomSizeChanged;

                // Head size is scaled by DEFAULT_HEAD_SIZE_SCALE and truncated to int, so 15.5
                // becomes 155; OnRCHeadDiameterChanged divides by the same scale. Reads the IPC
                // copy, which OnProfileStarted has just notified from the profile.
                m_RcDevice.DeviceInformation.SpatialSoundInfo.HeadDiameter.Value = (int)(m_HeadSizeProp.Get().HeadSize * DEFAULT_HEAD_SIZE_SCALE);
                m_RcDevice.DeviceInformation.SpatialSoundInfo.HeadDiameter.OnRemoteValueChanged = OnRCHeadDiameterChanged;
                m_RcDevice.DeviceInformation.SpatialSoundInfo.HeadDiameter.OnLocalValueChanged = m_RcDevice.OnLocalSpatialSoundHeadDiameterChanged;
            }

            /// <summary>
            /// Stops any pending delayed route action first, then destroys and clears
            /// SpatialSoundInfo. Afterwards, the null-conditional RC updates in every handler
            /// become no-ops until the next OnProfileStarted.
            /// </summary>
            public void OnProfileStopped()
            {
                StopDelayAction();
                m_RcDevice.DeviceInformation.SpatialSoundInfo?.Destroy();
                m_RcDevice.DeviceInformation.SpatialSoundInfo = null;
            }
            #endregion

            #region private
            /// <summary>
            /// Profile-side change: forwards to IPC rather than back to the profile, applies the
            /// value to the effect and shelf filter, raises the event and reports a local change to
            /// the RC device.
            /// </summary>
            private void OnProfileSpatialSoundTypeChanged(in QECommon.HX_SPATIAL_SOUND_TYPE data)
            {
                m_SpatialSoundTypeProp.Notify(in data);
                InvalidateSpatialSoundType(in data);
                OnSpatialSoundTypeChanged?.Invoke(in data);

                m_RcDevice.DeviceInformation?.SpatialSoundInfo?.ActiveMode?.LocalValueChanged((byte)SpatialSoundFeature.GetSpatialSoundType(in data.eCur));
            }

            /// <summary>
            /// IPC-side counterpart of the profile handler: stores the value in the profile instead
            /// of notifying IPC, so neither handler writes back to its own source.
            /// </summary>
            private void OnIPCSpatialSoundTypeChanged(in QECommon.HX_SPATIAL_SOUND_TYPE data)
            {
                m_SpatialSoundTypeProf.Set(in data);
                InvalidateSpatialSoundType(in data);
                OnSpatialSoundTypeChanged?.Invoke(in data);

                m_RcDevice.DeviceInformation?.SpatialSoundInfo?.ActiveMode?.LocalValueChanged((byte)SpatialSoundFeature.GetSpatialSoundType(in data.eCur));
            }

            /// <summary>
            /// The shelf filter is updated with SPATIAL_FLAG even when the effect is not created.
            /// It is enabled for STATIC or DYNAMIC and disabled for OFF and DTS.
            /// </summary>
            private void InvalidateSpatialSoundType(in QECommon.HX_SPATIAL_SOUND_TYPE data)
            {
                if (m_Effect.IsCreated())
                    m_Effect.SetSpatialSoundType(data.eCur);
                m_pShelfFilter?.Invoke(data.eCur == QECommon.SpatialSoundType.SPATIAL_SOUND_DYNAMIC || data.eCur == QECommon.SpatialSoundType.SPATIAL_SOUND_STATIC, SPATIAL_FLAG);
            }

            /// <summary>
            /// Forwards a profile head-size change to IPC, the effect and the RC HeadDiameter,
            /// scaled by 10.
            /// </summary>
            private void OnProfileHeadSizeChanged(in QECommon.HX_HEAD_SIZE_DATA data)
            {
                m_HeadSizeProp.Notify(in data);
                InvalidateHeadSize(in data);
                m_RcDevice.DeviceInformation?.SpatialSoundInfo?.HeadDiameter?.LocalValueChanged((int)(data.HeadSize * DEFAULT_HEAD_SIZE_SCALE));
            }

            /// <summary>
            /// IPC counterpart of the profile handler: stores the value in the profile instead of
            /// notifying IPC.
            /// </summary>
            private void OnIPCHeadSizeChanged(in QECommon.HX_HEAD_SIZE_DATA data)
            {
                m_HeadSizeProf.Set(in data);
                InvalidateHeadSize(in data);
                m_RcDevice.DeviceInformation?.SpatialSoundInfo?.HeadDiameter?.LocalValueChanged((int)(data.HeadSize * DEFAULT_HEAD_SIZE_SCALE));
            }

            /// <summary>
            /// Effect update only; head size has no shelf-filter or event side effect.
            /// </summary>
            private void InvalidateHeadSize(in QECommon.HX_HEAD_SIZE_DATA data)
            {
                if (m_Effect.IsCreated())
                    m_Effect.SetHeadSizeData(in data);
            }

            /// <summary>
            /// Forwards a profile room change to IPC, the effect and the RC RoomSize, converted to
            /// the RC enum as a byte.
            /// </summary>
            private void OnProfileRoomTypeChanged(in HX_ROOM_TYPE data)
            {
                m_RoomTypeProp.Notify(in data);
                InvalidateRoomType(in data);
                m_RcDevice.DeviceInformation?.SpatialSoundInfo?.RoomSize?.LocalValueChanged((byte)GetRoomType(in data.eRoomType));
            }

            /// <summary>
            /// IPC counterpart of the profile handler: stores the value in the profile instead of
            /// notifying IPC.
            /// </summary>
            private void OnIPCRoomTypeChanged(in HX_ROOM_TYPE data)
            {
                m_RoomTypeProf.Set(in data);
                InvalidateRoomType(in data);
                m_RcDevice.DeviceInformation?.SpatialSoundInfo?.RoomSize?.LocalValueChanged((byte)GetRoomType(in data.eRoomType));
            }

            private void InvalidateRoomType(in HX_ROOM_TYPE data)
            {
                if (m_Effect.IsCreated())
                    m_Effect.SetRoomType(in data.eRoomType);
            }

            /// <summary>
            /// Re-applies all three profile values in one call; it is used after effect creation
            /// and at profile start.
            /// </summary>
            private void InvalidateEffect()
            {
                InvalidateSpatialSoundType(m_SpatialSoundTypeProf.Get());
                InvalidateHeadSize(m_HeadSizeProf.Get());
                InvalidateRoomType(m_RoomTypeProf.Get());
            }

            /// <summary>
            /// Local setter path: notifies IPC, stores the value in the profile and applies it,
            /// then tells the overlay listeners the device-side mode. That mode uses the provider
            /// type from the base and the mode converted by HIDV3_SPATIAL_SOUND_MODE. The value is
            /// also pushed to the RC device and recorded as the pending value, so a delayed commit
            /// that is already running will store this value.
            /// </summary>
            private void SetSpatialSoundType(in QECommon.HX_SPATIAL_SOUND_TYPE type)
            {
                m_SpatialSoundTypeProp.Notify(in type);
                m_SpatialSoundTypeProf.Set(in type);
                InvalidateSpatialSoundType(in type);

                SPATIAL_SOUND_MODE currentSpaticalSoundMode = new SPATIAL_SOUND_MODE()
                {
                    ProviderType = m_ProviderType,
                    Mode = QECommon.HIDV3_SPATIAL_SOUND_MODE.ConvertToDeviceSptailSoundType(type).Mode
                };

                // m_NotifyListeners is inherited and locked while iterating, so each listener runs
                // while holding that lock; a listener that waits on another thread needing the
                // same lock would stall this call.
                lock (m_NotifyListeners)
                {
                    foreach (IOverlayControlPropertyListened listener in m_NotifyListeners)
                        listener.OnSptaialSoundModeChanged(currentSpaticalSoundMode);
                }

                m_RcDevice.DeviceInformation?.SpatialSoundInfo?.ActiveMode?.LocalValueChanged((byte)GetSpatialSoundType(in type.eCur));
                m_DelayActionValue = type;
            }

            /// <summary>
            /// Runs on m_MessageOwner. With bAction false it only reports the stored mode to the
            /// overlay listeners. With bAction true and a value accepted by IsValidAction: 0 steps
            /// NEXT with wrap-around and commits at once, a negative value steps PREVIOUS and a
            /// positive one NEXT. Non-zero steps do not wrap and are left pending for
            /// OnDelayAction.
            /// </summary>
            public override void OnFeatureRouteAction(int value, bool bAction)
            {
                m_MessageOwner.AsyncExecute(
                    () =>
                    {
                        if (!bAction)
                        {
                            SPATIAL_SOUND_MODE currentSpaticalSoundMode = new SPATIAL_SOUND_MODE()
                            {
                                ProviderType = m_ProviderType,
                                Mode = QECommon.HIDV3_SPATIAL_SOUND_MODE.ConvertToDeviceSptailSoundType(m_SpatialSoundTypeProf.Get()).Mode
                            };
                            lock (m_NotifyListeners)
                            {
                                foreach (IOverlayControlPropertyListened listener in m_NotifyListeners)
                                    listener.OnSptaialSoundModeChanged(in currentSpaticalSoundMode);
                            }

                            return;
                        }

                        if (IsValidAction(value))
                        {
                            bool bLoop = value == 0;
                            // A zero value also maps to NEXT, so the loop path always advances
                            // forward and wraps from DYNAMIC to OFF.
                            BSFeatureSwitch eSwitch = value < 0 ? BSFeatureSwitch.PREVIOUS : BSFeatureSwitch.NEXT;

                            if (bLoop)
                            {
                                OnBSActiveModeChanged(eSwitch, HXSpatialSoundType, true);
                                return;
                            }

                            // Starting from the pending value lets repeated actions accumulate.
                            // For example, with STATIC stored and two quick positive actions, the
                            // first moves to DYNAMIC and the second, with the delay still running,
                            // starts from DYNAMIC and stays there without wrapping.
                            QECommon.HX_SPATIAL_SOUND_TYPE cur = IsDelayRunning() ? m_DelayActionValue : HXSpatialSoundType;

                            ResetDelayAction();

                            OnBSActiveModeChanged(eSwitch, cur, false);
                        }
                    });
            }

            /// <summary>
            /// Reports the stored mode, not the pending one, to the overlay listeners, then calls
            /// the base OnActionProcessing with 0.
            /// </summary>
            protected override void OnActionTimeout()
            {
                SPATIAL_SOUND_MODE currentSpaticalSoundMode = new SPATIAL_SOUND_MODE()
                {
                    ProviderType = m_ProviderType,
                    Mode = QECommon.HIDV3_SPATIAL_SOUND_MODE.ConvertToDeviceSptailSoundType(m_SpatialSoundTypeProf.Get()).Mode
                };
                lock (m_NotifyListeners)
                {
                    foreach (IOverlayControlPropertyListened listener in m_NotifyListeners)
                        listener.OnSptaialSoundModeChanged(in currentSpaticalSoundMode);
                }

                OnActionProcessing(0);
            }

            /// <summary>
            /// Handles a remote change from the RC device. It starts from the IPC copy, moves eCur
            /// into ePrev and converts the byte-cast value, with unknown values becoming OFF. It
            /// does not report back to the RC ActiveMode, and it overwrites the pending route value
            /// so a running delay commits this choice.
            /// </summary>
            private void OnRCActiveModeChanged(in int value)
            {
                QECommon.HX_SPATIAL_SOUND_TYPE data = m_SpatialSoundTypeProp.Get();
                data.ePrev = data.eCur;
                data.eCur = SpatialSoundFeature.GetSpatialSoundType((RCSpatialSoundType)(byte)value);
                m_SpatialSoundTypeProp.Notify(in data);
                m_SpatialSoundTypeProf.Set(in data);
                OnSpatialSoundTypeChanged?.Invoke(in data);
                InvalidateSpatialSoundType(in data);
                m_DelayActionValue = data;
            }

            /// <summary>
            /// Computes the next mode in the order OFF, STATIC, DYNAMIC. With bLoop the ends wrap
            /// (NEXT from DYNAMIC to OFF, PREVIOUS from OFF to DYNAMIC); without it they stay put.
            /// DTS is not in the cycle, so a DTS current value is returned unchanged. ePrev changes
            /// only when eCur changes.
            /// </summary>
            private void OnBSActiveModeChanged(BSFeatureSwitch type, QECommon.HX_SPATIAL_SOUND_TYPE cur, bool bLoop)
            {
                QECommon.HX_SPATIAL_SOUND_TYPE data = cur;
                switch (cur.eCur)
                {
                    case QECommon.SpatialSoundType.SPATIAL_SOUND_OFF:
                        switch (type)
                        {
                            case BSFeatureSwitch.PREVIOUS:
                                if (bLoop)
                                {
                                    data.eCur = QECommon.SpatialSoundType.SPATIAL_SOUND_DYNAMIC;
                                    data.ePrev = cur.eCur;
                                }
                                break;

                            case BSFeatureSwitch.NEXT:
                                data.eCur = QECommon.SpatialSoundType.SPATIAL_SOUND_STATIC;
                                data.ePrev = cur.eCur;
                                break;
                        }
                        break;

                    case QECommon.SpatialSoundType.SPATIAL_SOUND_STATIC:
                        switch (type)
                        {
                            case BSFeatureSwitch.PREVIOUS:
                                data.eCur = QECommon.SpatialSoundType.SPATIAL_SOUND_OFF;
                                data.ePrev = cur.eCur;
                                break;

                            case BSFeatureSwitch.NEXT:
                                data.eCur = QECommon.SpatialSoundType.SPATIAL_SOUND_DYNAMIC;
                                data.ePrev = cur.eCur;
                                break;
                        }
                        break;

                    case QECommon.SpatialSoundType.SPATIAL_SOUND_DYNAMIC:
                        switch (type)
                        {
                            case BSFeatureSwitch.PREVIOUS:
                                data.eCur = QECommon.SpatialSoundType.SPATIAL_SOUND_STATIC;
                                data.ePrev = cur.eCur;
                                break;

                            case BSFeatureSwitch.NEXT:
                                if (bLoop)
                                {
                                    data.eCur = QECommon.SpatialSoundType.SPATIAL_SOUND_OFF;
                                    data.ePrev = cur.eCur;
                                }
                                break;
                        }
                        break;
                }

                // Raised before any commit, including for unchanged results at an end or for DTS.
                OnBSCrossSpatialSoundChanged?.Invoke(in data);

                // The loop path commits through SyncWithBSControl at once. Otherwise the overlay
                // listeners are told only when the result differs from the pending value, which
                // avoids repeated reports while pressing at an end.
                if (bLoop)
                    SyncWithBSControl(in data);
                else if (m_DelayActionValue != data)
                {
                    lock (m_NotifyListeners)
                    {
                        SPATIAL_SOUND_MODE currentSpaticalSoundMode = new SPATIAL_SOUND_MODE()
                        {
                            ProviderType = m_ProviderType,
                            Mode = QECommon.HIDV3_SPATIAL_SOUND_MODE.ConvertToDeviceSptailSoundType(data).Mode
                        };

                        foreach (IOverlayControlPropertyListened listener in m_NotifyListeners)
                            listener.OnSptaialSoundModeChanged(in currentSpaticalSoundMode);
                    }
                }

                // Set on both paths, so after a loop commit the pending value already equals the
                // committed one.
                m_DelayActionValue = data;
            }

            /// <summary>
            /// Handles a remote room change: it writes to IPC, the profile and the effect but not
            /// back to RC, and an unlisted value becomes PRECISE.
            /// </summary>
            private void OnRCRoomSizeChanged(in int value)
            {
                QECommon.HX_ROOM_TYPE data = m_RoomTypeProp.Get();
                data.eRoomType = SpatialSoundFeature.GetRoomType((RCRoomType)(byte)value);
                m_RoomTypeProp.Notify(in data);
                m_RoomTypeProf.Set(in data);
                InvalidateRoomType(in data);
            }

            /// <summary>
            /// Reverses the ×10 scaling. The int is divided by a float constant, so 155 becomes
            /// 15.5 rather than 15.
            /// </summary>
            private void OnRCHeadDiameterChanged(in int value)
            {
                QECommon.HX_HEAD_SIZE_DATA data = m_HeadSizeProp.Get();
                data.HeadSize = value / DEFAULT_HEAD_SIZE_SCALE;
                m_HeadSizeProp.Notify(in data);
                m_HeadSizeProf.Set(in data);
                InvalidateHeadSize(in data);
            }

            /// <summary>
            /// Always includes OFF and FIXED; DTS and HEAD_TRACKER depend on the constructor flags.
            /// For example, DTS support without a head tracker gives OFF|FIXED|DTS.
            /// </summary>
            private RCSpatialFlags GetSpatialFlags()
            {
                RCSpatialFlags flags = RCSpatialFlags.OFF | RCSpatialFlags.FIXED;
                if (m_bSupportDTS)
                    flags = flags | RCSpatialFlags.DTS;

                if (m_bSupportHeadTracker)
                    flags = flags | RCSpatialFlags.HEAD_TRACKER;

                return flags;
            }

            /// <summary>
            /// Commits the pending value on m_MessageOwner, the same owner that route actions use.
            /// </summary>
            protected override void OnDelayAction()
            {
                m_MessageOwner.AsyncExecute(
                    () =>
                    {
                        SyncWithBSControl(in m_DelayActionValue);
                    });
            }

            /// <summary>
            /// Full commit to IPC, the profile, the effect, the event, the RC ActiveMode and the
            /// overlay listeners; it does not change the pending value.
            /// </summary>
            private void SyncWithBSControl(in QECommon.HX_SPATIAL_SOUND_TYPE type)
            {
                m_SpatialSoundTypeProp.Notify(in type);
                m_SpatialSoundTypeProf.Set(in type);
                InvalidateSpatialSoundType(in type);
                OnSpatialSoundTypeChanged?.Invoke(in type);

                m_RcDevice.DeviceInformation?.SpatialSoundInfo?.ActiveMode?.LocalValueChanged((byte)GetSpatialSoundType(in type.eCur));
                SPATIAL_SOUND_MODE currentSpaticalSoundMode = new SPATIAL_SOUND_MODE()
                {
                    ProviderType = m_ProviderType,
                    Mode = QECommon.HIDV3_SPATIAL_SOUND_MODE.ConvertToDeviceSptailSoundType(type).Mode
                };

                lock (m_NotifyListeners)
                {
                    foreach (IOverlayControlPropertyListened listener in m_NotifyListeners)
                        listener.OnSptaialSoundModeChanged(in currentSpaticalSoundMode);
                }
            }
            #endregion

            #region constant
            private const BSControlFeature FEATURE_ID = BSControlFeature.RENDER_SPATIAL_SWITCH;

            /// <summary>
            /// Identifies this feature in shelf-filter calls; Calibration passes 2, so the receiver
            /// can tell the two callers apart.
            /// </summary>
            private const int SPATIAL_FLAG = 1;
            /// <summary>
            /// Scale shared by both directions of the RC head-diameter conversion.
            /// </summary>
            private const float DEFAULT_HEAD_SIZE_SCALE = 10f;
            #endregion

            #region fileld
            private QECommon.IProfile m_Profile;
            private MessageOwner m_MessageOwner;
            private RCDevice m_RcDevice;
            private ServiceIPC m_Ipc;
            private QESE.Hx3DSpatialEffect m_Effect;
            private SEService m_Se;
            private string m_SysEqFile;
            private OnShelfFilterChanged m_pShelfFilter;

            private HXSpatialSoundTypeProf m_SpatialSoundTypeProf;
            private HXHeadSizeDataProf m_HeadSizeProf;
            private HXRoomTypeProf m_RoomTypeProf;
            private HXSpatialSoundTypeProp.Service m_SpatialSoundTypeProp;
            private HXHeadSizeDataProp.Service m_HeadSizeProp;
            private HXRoomTypeProp.Service m_RoomTypeProp;

            private bool m_bSupportDTS;
            private bool m_bSupportHeadTracker;

            /// <summary>
            /// Pending mode for the delayed route commit, also overwritten by the setter and the RC
            /// remote handler; starts as a default struct.
            /// </summary>
            private QECommon.HX_SPATIAL_SOUND_TYPE m_DelayActionValue;
            #endregion
        }

        /// <summary>
        /// Simpler variant with a spatial sound type and a scene type applied to its own
        /// AESpatialEffect. It has no head size, route actions or events. Unlike TalvitraX it
        /// builds the RC SpatialSoundInfo in Register and destroys it in Unregister, exposing the
        /// scene type as RC RoomSize.
        /// </summary>
        public class AE : IAudioFeature, IProductFeature, IFeature
        {
            #region Construct
            public AE(
                IProfile profile, 
                MessageOwner messageOwner, 
                RCDevice rcDevice, 
                ServiceIPC ipc, 
                SEService service)
            {
                m_Profile = profile;
                m_MessageOwner = messageOwner;
                m_RcDevice = rcDevice;
                m_Ipc = ipc;
                m_Se = service;

                m_SceneTypeProp = new AESceneTypeProp.Service();
                m_SpatialSoundTypeProp = new AESpatialSoundTypeProp.Service();
                m_SceneTypeProf = new AERSceneTypeProf();
                m_SpatialSoundTypeProf = new AESpatialSoundTypeProf();
                // The effect is created and owned by this instance, while TalvitraX and
                // Calibration receive theirs from the caller.
                m_Effect = new AESpatialEffect();
            }
            #endregion
            #region interface
            public bool Register()
            {
                m_SpatialSoundTypeProf.Register(
                    m_Profile, new AE_SPATIAL_SOUND_TYPE(),
                    OnProfileSpatialSoundTypeChanged,
                    false, m_MessageOwner, true);

                m_SpatialSoundTypeProp.Register(
                    m_Ipc, default,
                    OnIPCSpatialSoundTypeChanged, new AE_SPATIAL_SOUND_TYPE());

                // The profile default for the scene is BALANCED, while the IPC default is a
                // default-constructed struct; OnProfileStarted republishes the profile value over
                // it.
                m_SceneTypeProf.Register(
                    m_Profile, new AE_SCENE_TYPE() { eType = QECommon.RoomType.BALANCED },
                    OnProfileSceneTypeChanged,
                    false, m_MessageOwner, true);

                m_SceneTypeProp.Register(
                    m_Ipc, default,
                    OnIPCSceneTypeChanged, new AE_SCENE_TYPE());

                // Sets up the RC model at registration time; only RoomSize is created here besides
                // AvailableModes and ActiveMode.
                m_RcDevice.DeviceInformation.SpatialSoundInfo = new RCDevice.DeviceInfo.SpatialSound()
                {
                    RoomSize = new RCDevice.DeviceInfo.IntValue(m_RcDevice.GetMessageOwner())
                    // AE Spatial Sound doesn't have head tracker / head size
                };

                if (m_RcDevice.DeviceInformation.SpatialSoundInfo.AvailableModes == null)
                    m_RcDevice.DeviceInformation.SpatialSoundInfo.AvailableModes = new RCDevice.DeviceInfo.IntValue(m_RcDevice.GetMessageOwner());

                // Advertises only OFF and FIXED, cast to int where TalvitraX casts to byte.
                m_RcDevice.DeviceInformation.SpatialSoundInfo.AvailableModes.Value = (int)(RCSpatialFlags.OFF | RCSpatialFlags.FIXED);
                m_RcDevice.DeviceInformation.SpatialSoundInfo.AvailableModes.OnLocalValueChanged = m_RcDevice.OnLocalSpatialSoundAvailableModesChanged;

                if (m_RcDevice.DeviceInformation.SpatialSoundInfo.ActiveMode == null)
                    m_RcDevice.DeviceInformation.SpatialSoundInfo.ActiveMode = new RCDevice.DeviceInfo.IntValue(m_RcDevice.GetMessageOwner());

                m_RcDevice.DeviceInformation.SpatialSoundInfo.ActiveMode.Value = (byte)GetSpatialSoundType(m_SpatialSoundTypeProf.Get().eCur);
                m_RcDevice.DeviceInformation.SpatialSoundInfo.ActiveMode.OnRemoteValueChanged = OnRCActiveModeChanged;
                m_RcDevice.DeviceInformation.SpatialSoundInfo.ActiveMode.OnLocalValueChanged = m_RcDevice.OnLocalSpatialSoundActiveModeChanged;

                m_RcDevice.DeviceInformation.SpatialSoundInfo.RoomSize.Value = (byte)GetRoomType(m_SceneTypeProf.Get().eType);
                m_RcDevice.DeviceInformation.SpatialSoundInfo.RoomSize.OnRemoteValueChanged = OnRCRoomSizeChanged;
                m_RcDevice.DeviceInformation.SpatialSoundInfo.RoomSize.OnLocalValueChanged = m_RcDevice.OnLocalSpatialSoundRoomSizeChanged;
                return true;
            }

            /// <summary>
            /// Destroys and clears the RC info before unregistering the properties, so later
            /// handler calls skip their RC updates.
            /// </summary>
            public void Unregister()
            {
                m_RcDevice.DeviceInformation.SpatialSoundInfo?.Destroy();
                m_RcDevice.DeviceInformation.SpatialSoundInfo = null;

                m_SceneTypeProp.Unregister(m_Ipc);
                m_SceneTypeProf.Unregister();
                m_SpatialSoundTypeProp.Unregister(m_Ipc);
                m_SpatialSoundTypeProf.Unregister();
            }

            /// <summary>
            /// Creates the effect and applies the IPC copies of both settings directly; a failure
            /// is logged and returns false, leaving later Invalidate calls to skip the effect.
            /// </summary>
            public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
            {
                if (!m_Effect.Create(m_Se))
                {
                    QEDebug.Log.Error(" Register AESpatial fail.");
                    return false;
                }

                m_Effect.SetSpatialMode(AE_SPATIAL_SOUND_TYPE.ToAESpatialMode(m_SpatialSoundTypeProp.Get().eCur));
                m_Effect.SetAudioScene(AE_SCENE_TYPE.ToAEAudioScene(m_SceneTypeProp.Get().eType));
                return true;
            }
            public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
            {
                m_Effect.Destory();
            }

            /// <summary>
            /// Republishes the profile values to IPC, re-applies them, and reports the RC values as
            /// local changes. This is a no-op for RC if Unregister has already cleared the info.
            /// </summary>
            public void OnProfileStarted()
            {
                m_SpatialSoundTypeProp.Notify(m_SpatialSoundTypeProf.Get());
                m_SceneTypeProp.Notify(m_SceneTypeProf.Get());

                InvalidateEffect();

                m_RcDevice.DeviceInformation?.SpatialSoundInfo?.AvailableModes?.LocalValueChanged((byte)(RCSpatialFlags.OFF | RCSpatialFlags.FIXED));
                m_RcDevice.DeviceInformation?.SpatialSoundInfo?.ActiveMode?.LocalValueChanged((byte)GetSpatialSoundType(m_SpatialSoundTypeProf.Get().eCur));
                m_RcDevice.DeviceInformation?.SpatialSoundInfo?.RoomSize?.LocalValueChanged((byte)GetRoomType(m_SceneTypeProf.Get().eType));
            }
            #endregion

            #region private
            /// <summary>
            /// Profile-side change forwarded to IPC, the effect and the RC ActiveMode; there is no
            /// event, unlike TalvitraX.
            /// </summary>
            private void OnProfileSpatialSoundTypeChanged(in AE_SPATIAL_SOUND_TYPE data)
            {
                m_SpatialSoundTypeProp.Notify(in data);
                InvalidateSpatialSoundType(in data);
                m_RcDevice.DeviceInformation?.SpatialSoundInfo?.ActiveMode?.LocalValueChanged((byte)GetSpatialSoundType(in data.eCur));
            }
            /// <summary>
            /// IPC counterpart of the profile handler: stores the value in the profile instead of
            /// notifying IPC.
            /// </summary>
            private void OnIPCSpatialSoundTypeChanged(in AE_SPATIAL_SOUND_TYPE data)
            {
                m_SpatialSoundTypeProf.Set(in data);
                InvalidateSpatialSoundType(in data);
                m_RcDevice.DeviceInformation?.SpatialSoundInfo?.ActiveMode?.LocalValueChanged((byte)GetSpatialSoundType(in data.eCur));
            }

            private void InvalidateSpatialSoundType(in AE_SPATIAL_SOUND_TYPE data)
            {
                if (m_Effect.IsCreated())
                    m_Effect.SetSpatialMode(AE_SPATIAL_SOUND_TYPE.ToAESpatialMode(data.eCur));
            }

            /// <summary>
            /// Scene changes are reported to RC through the room-type converter, since the scene is
            /// stored as a RoomType.
            /// </summary>
            private void OnProfileSceneTypeChanged(in AE_SCENE_TYPE data)
            {
                m_SceneTypeProp.Notify(in data);
                InvalidateSceneType(in data);
                m_RcDevice.DeviceInformation?.SpatialSoundInfo?.RoomSize?.LocalValueChanged((byte)GetRoomType(in data.eType));
            }

            private void OnIPCSceneTypeChanged(in AE_SCENE_TYPE data)
            {
                m_SceneTypeProf.Set(in data);
                InvalidateSceneType(in data);
                m_RcDevice.DeviceInformation?.SpatialSoundInfo?.RoomSize?.LocalValueChanged((byte)GetRoomType(in data.eType));
            }

            private void InvalidateSceneType(in AE_SCENE_TYPE data)
            {
                if (m_Effect.IsCreated())
                    m_Effect.SetAudioScene(AE_SCENE_TYPE.ToAEAudioScene(data.eType));
            }

            private void InvalidateEffect()
            {
                InvalidateSpatialSoundType(m_SpatialSoundTypeProf.Get());
                InvalidateSceneType(m_SceneTypeProf.Get());
            }

            /// <summary>
            /// Handles a remote mode change as TalvitraX does (ePrev keeps the old mode, unknown
            /// values become OFF), but with no event and no RC echo.
            /// </summary>
            private void OnRCActiveModeChanged(in int value)
            {
                AE_SPATIAL_SOUND_TYPE data = m_SpatialSoundTypeProp.Get();
                data.ePrev = data.eCur;
                data.eCur = SpatialSoundFeature.GetSpatialSoundType((RCSpatialSoundType)(byte)value);
                m_SpatialSoundTypeProp.Notify(in data);
                m_SpatialSoundTypeProf.Set(in data);
                InvalidateSpatialSoundType(in data);
            }

            /// <summary>
            /// Handles a remote room change: an unlisted value becomes PRECISE and is stored as the
            /// scene type.
            /// </summary>
            private void OnRCRoomSizeChanged(in int value)
            {
                AE_SCENE_TYPE data = m_SceneTypeProp.Get();
                data.eType = SpatialSoundFeature.GetRoomType((RCRoomType)(byte)value);
                m_SceneTypeProp.Notify(in data);
                m_SceneTypeProf.Set(in data);
                InvalidateSceneType(in data);
            }
            #endregion
            #region fields
            private IProfile m_Profile;
            private MessageOwner m_MessageOwner;
            private RCDevice m_RcDevice;
            private ServiceIPC m_Ipc;
            private SEService m_Se;

            private readonly AESceneTypeProp.Service m_SceneTypeProp;
            private readonly AESpatialSoundTypeProp.Service m_SpatialSoundTypeProp;
            private readonly AERSceneTypeProf m_SceneTypeProf;
            private readonly AESpatialSoundTypeProf m_SpatialSoundTypeProf;
            private readonly AESpatialEffect m_Effect;
            #endregion
        }

        /// <summary>
        /// Manages a calibration usage switch and a calibration file path, applying the file bytes
        /// and the switch to the Hx3DSpatialEffect passed in. The switch reaches the effect only
        /// while the last file read succeeded. The shelf filter, flagged 2, follows the switch on
        /// every usage update.
        /// </summary>
        public class Calibration : IAudioFeature, IProductFeature, IFeature
        {
            private const int CALIBRATION_USAGE_FLAG = 2;

            #region Construct
            public Calibration(
                IProfile profile, 
                MessageOwner messageOwner, 
                ServiceIPC ipc,
                Hx3DSpatialEffect effect,
                OnShelfFilterChanged pSelfFilter = null)
            {
                m_Profile = profile;
                m_MessageOwner = messageOwner;
                m_Ipc = ipc;
                m_Effect = effect;
                m_pShelfFilter = pSelfFilter;

                m_HXCalibrationUsageProp = new HXCalibrationUsageProp.Service();
                m_HXCalibrationFileProp = new HXCalibrationFileProp.Service();
                m_HXCalibrationUsageProf = new HXCalibrationUsageProf();
                m_HXCalibrationFileProf = new HXCalibrationFileProf();
            }
            #endregion

            #region interface
            public bool Register()
            {
                // The default file name is the empty string, which ReadCalibrationData rejects
                // because File.Exists returns false for it.
                m_HXCalibrationUsageProf.Register(m_Profile, new HX_CALIBRATION_USAGE(), OnProfileCalibrationUsageChanged, true, m_MessageOwner, true);
                m_HXCalibrationFileProf.Register(m_Profile, new HX_CALIBRATION_FILE() { fileName = string.Empty }, OnProfileCalibrationFileChanged, true, m_MessageOwner, true);

                m_HXCalibrationUsageProp.Register(m_Ipc, default, OnIPCCalibrationUsageChanged, new HX_CALIBRATION_USAGE());
                m_HXCalibrationFileProp.Register(m_Ipc, default, OnIPCCalibrationFileChanged, new HX_CALIBRATION_FILE() { fileName = string.Empty });

                return true;
            }

            public void Unregister()
            {
                m_HXCalibrationFileProp.Unregister(m_Ipc);
                m_HXCalibrationUsageProp.Unregister(m_Ipc);

                m_HXCalibrationFileProf.Unregister();
                m_HXCalibrationUsageProf.Unregister();
            }

            /// <summary>
            /// Usage is applied before the file. The first call uses the validity left by the
            /// previous read; reading the file then refreshes validity and re-applies usage, so the
            /// final effect state matches the file just read.
            /// </summary>
            public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
            {
                InvalidateCalibrationUsage(m_HXCalibrationUsageProf.Get());
                InvalidateCalibrationFile(m_HXCalibrationFileProf.Get());
                return true;
            }
            /// <summary>
            /// Nothing to release; the effect comes from the caller and is not destroyed here.
            /// </summary>
            public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
            {
            }

            /// <summary>
            /// Calls the profile handlers directly, so a stored empty file name at start also runs
            /// the deletion branch.
            /// </summary>
            public void OnProfileStarted()
            {
                OnProfileCalibrationUsageChanged(m_HXCalibrationUsageProf.Get());
                OnProfileCalibrationFileChanged(m_HXCalibrationFileProf.Get());
            }
            #endregion

            #region private
            private void OnProfileCalibrationUsageChanged(in HX_CALIBRATION_USAGE data)
            {
                m_HXCalibrationUsageProp.Notify(in data);
                InvalidateCalibrationUsage(in data);
            }

            /// <summary>
            /// The IPC path stores, applies and then notifies IPC again, unlike the TalvitraX IPC
            /// handlers, which never notify IPC.
            /// </summary>
            private void OnIPCCalibrationUsageChanged(in HX_CALIBRATION_USAGE data)
            {
                QEDebug.Log.Info($"[Calibration] Usage: {data.eUsage}, effect created: {m_Effect.IsCreated()}");
                m_HXCalibrationUsageProf.Set(in data);
                InvalidateCalibrationUsage(in data);
                m_HXCalibrationUsageProp.Notify(in data);
            }

            /// <summary>
            /// Without a valid file the effect keeps its current usage, but the shelf filter still
            /// follows the requested switch: enabled only for HM_CALIBRATION_ON.
            /// </summary>
            private void InvalidateCalibrationUsage(in HX_CALIBRATION_USAGE data)
            {
                if (m_Effect.IsCreated() && m_bValidCalibrationFile)
                    m_Effect.SetCalibrationUsage(data.eUsage);

                m_pShelfFilter?.Invoke(data.eUsage == QECommon.HXCalibrationUsage.HM_CALIBRATION_ON, CALIBRATION_USAGE_FLAG);
            }

            /// <summary>
            /// An empty file name means the calibration was cleared. The file named by the IPC copy
            /// (the previous name, read before Notify replaces it) is deleted if it exists. A
            /// failed delete is only logged, and processing continues.
            /// </summary>
            private void OnProfileCalibrationFileChanged(in QECommon.HX_CALIBRATION_FILE data)
            {
                if (data.fileName.Length == 0)
                {
                    string name = m_HXCalibrationFileProp.Get().fileName;
                    if (File.Exists(name))
                    {
                        try
                        {
                            File.Delete(name);
                        }
                        catch (Exception ex)
                        {
                            QEDebug.Log.Warning("Delete calibration file fail. " + ex.Message);
                        }
                    }
                }

                m_HXCalibrationFileProp.Notify(in data);
                InvalidateCalibrationFile(in data);
            }

            private void OnIPCCalibrationFileChanged(in QECommon.HX_CALIBRATION_FILE data)
            {
                QEDebug.Log.Info($"[Calibration] File created: {data.fileName}, effect created: {m_Effect.IsCreated()}");
                m_HXCalibrationFileProf.Set(in data);
                InvalidateCalibrationFile(in data);
                m_HXCalibrationFileProp.Notify(in data);
            }

            /// <summary>
            /// Reads the file on every call, even when the effect is not created, and records the
            /// result for InvalidateCalibrationUsage. With a created effect, a valid file sends the
            /// data and then the stored usage. An invalid file forces usage off and the shelf
            /// filter off without changing the stored usage setting.
            /// </summary>
            private void InvalidateCalibrationFile(in HX_CALIBRATION_FILE data)
            {
                HX_CALIBRATION_DATA calData;
                m_bValidCalibrationFile = ReadCalibrationData(data.fileName, out calData);

                if (m_Effect.IsCreated())
                {
                    if (m_bValidCalibrationFile)
                    {
                        m_Effect.SetCalibrationData(in calData);
                        m_Effect.SetCalibrationUsage(m_HXCalibrationUsageProf.Get().eUsage);
                        m_pShelfFilter?.Invoke(m_HXCalibrationUsageProf.Get().eUsage == QECommon.HXCalibrationUsage.HM_CALIBRATION_ON, CALIBRATION_USAGE_FLAG);
                    }
                    else
                    {
                        QEDebug.Log.Warning("[Calibration] file cannot access: " + data.fileName + ", disable calibration.");
                        m_Effect.SetCalibrationUsage(HXCalibrationUsage.HM_CALIBRATION_OFF);
                        m_pShelfFilter?.Invoke(false, CALIBRATION_USAGE_FLAG);
                    }
                }
            }

            /// <summary>
            /// Accepts only an existing file of exactly 64 × 1024 = 65536 bytes and returns all its
            /// bytes in calData.data. A missing file, any other size or an exception returns false,
            /// with calData still the fresh default struct.
            /// </summary>
            private static bool ReadCalibrationData(string path, out HX_CALIBRATION_DATA calData)
            {
                calData = new HX_CALIBRATION_DATA();
                if (!File.Exists(path))
                {
                    QEDebug.Log.Error("[Calibration] ReadCalibrationData: File not found!");
                    return false;
                }

                try
                {
                    FileInfo info = new FileInfo(path);
                    // For example, a 65535-byte or 65537-byte file is rejected before it is
                    // opened.
                    if (info == null || info.Length != 64 * 1024)
                    {
                        QEDebug.Log.Error("[Calibration] ReadCalibrationData: Wrong file size!");
                        return false;
                    }

                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader binReader = new BinaryReader(fs))
                        {
                            calData.data = binReader.ReadBytes((Int32)info.Length);
                            if (calData.data != null)
                                return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    QEDebug.Log.Error("[Calibration] ReadCalibrationData Exception: " + ex.Message);
                }

                return false;
            }

            private IProfile m_Profile;
            private MessageOwner m_MessageOwner;
            private ServiceIPC m_Ipc;
            private Hx3DSpatialEffect m_Effect;
            private OnShelfFilterChanged m_pShelfFilter;

            private readonly HXCalibrationUsageProp.Service m_HXCalibrationUsageProp;
            private readonly HXCalibrationFileProp.Service m_HXCalibrationFileProp;
            private readonly HXCalibrationUsageProf m_HXCalibrationUsageProf;
            private readonly HXCalibrationFileProf m_HXCalibrationFileProf;
            private bool m_bValidCalibrationFile;
            #endregion
        }
        /// <summary>
        /// Groups the recenter features: a persisted confirmation flag and two HID command bridges.
        /// </summary>
        public class Recenter
        {
            /// <summary>
            /// Persists a recenter-confirmed integer in the profile and exposes it on IPC. The IPC
            /// property is registered with the profile object and with this instance as listener,
            /// and OnChanged writes IPC changes back to the profile.
            /// </summary>
            public class Confirm : IFeature, IPropListened<RecenterConfirmedProp, System.Int32>
            {
                public Confirm(ServiceIPC ipc, IProfile profile)
                {
                    m_Ipc = ipc;
                    m_Profile = profile;

                    m_RecenterConfirmedProf = new RecenterConfirmedProf();
                    m_RecenterConfirmedProp = new RecenterConfirmedProp.Service();
                }

                #region interface
                public bool Register()
                {
                    // Registers with a default of 0, no change callback and no message owner, so
                    // profile changes reach IPC only when OnProfileStarted notifies.
                    m_RecenterConfirmedProf.Register(m_Profile, 0, null, true, null, true);
                    m_RecenterConfirmedProp.Register(m_Ipc, m_RecenterConfirmedProf, this, null, null, 0);
                    return true;
                }

                public void Unregister()
                {
                    m_RecenterConfirmedProp.Unregister(m_Ipc);
                    m_RecenterConfirmedProf.Unregister();
                }

                public void OnProfileStarted()
                {
                    m_RecenterConfirmedProp.Notify(m_RecenterConfirmedProf.Get());
                }
                #endregion

                #region Public
                /// <summary>
                /// Publishes 1 on IPC; this method writes nothing to the profile directly.
                /// </summary>
                public void ConfirmRecenter()
                {
                    m_RecenterConfirmedProp.Notify(1);
                }
                #endregion

                #region IPropListened<RecenterConfirmedProp, int>
                void IPropListened<RecenterConfirmedProp, System.Int32>.OnChanged(in System.Int32 value)
                {
                    m_RecenterConfirmedProf.Set(in value);
                }
                #endregion

                #region fields
                private ServiceIPC m_Ipc;
                private IProfile m_Profile;

                private readonly RecenterConfirmedProf m_RecenterConfirmedProf;
                private readonly RecenterConfirmedProp.Service m_RecenterConfirmedProp;
                #endregion
            }

            /// <summary>
            /// Bridges an IPC recenter command to the recenter action, and a device recenter report
            /// to an acknowledgement property plus the optional confirm action. The command
            /// property is enabled only between OnHIDOpened and OnHIDClosed.
            /// </summary>
            public class HIDV1 : IHIDFeature, IProductFeature, IFeature, ICommandListened<RecenterProp>
            {
                #region Construct
                public HIDV1(ServiceIPC ipc, HIDV1Device hid, Action recenter, Action pConfirmRecenter = null)
                {
                    m_Ipc = ipc;
                    m_Hid = hid;
                    m_HandlerRecenter = recenter;
                    m_HandlerConfirmRecenter = pConfirmRecenter;

                    m_RecenterProp = new RecenterProp.Service();
                    m_RecenterAckProp = new RecenterAckProp.Service();
                }
                #endregion

                #region interface IFeature
                public bool Register()
                {
                    m_RecenterAckProp.Register(m_Ipc);
                    // Passes this instance as the command listener, so OnExecute below receives
                    // IPC recenter commands, and OnRecentered receives device reports.
                    m_RecenterProp.Register(m_Ipc, this, m_Hid, OnRecentered, 0);
                    return true;
                }

                public void Unregister()
                {
                    m_RecenterProp.Unregister(m_Ipc, m_Hid);
                    m_RecenterAckProp.Unregister();
                }

                #endregion

                #region IHIDFeature
                public bool OnHIDOpened()
                {
                    m_RecenterProp.Enable();
                    return true;
                }

                public void OnHIDClosed()
                {
                    m_RecenterProp.Disable();
                }

                public void Refresh()
                {

                }
                #endregion
                #region private
                /// <summary>
                /// Stores the reported byte as the acknowledgement, then calls the confirm action
                /// when one was given.
                /// </summary>
                private void OnRecentered(in byte value)
                {
                    m_RecenterAckProp.Set(value);

                    if (m_HandlerConfirmRecenter is not null)
                        m_HandlerConfirmRecenter();
                }
                #endregion

                #region ICommandListened
                /// <summary>
                /// The recenter action is called without a null check, so the constructor's
                /// recenter argument must not be null.
                /// </summary>
                void ICommandListened<RecenterProp>.OnExecute()
                {
                    m_HandlerRecenter();
                }
                #endregion

                #region private
                private ServiceIPC m_Ipc;
                private Action m_HandlerRecenter;
                private Action m_HandlerConfirmRecenter;
                private readonly RecenterProp.Service m_RecenterProp;
                private readonly RecenterAckProp.Service m_RecenterAckProp;
                private HIDV1Device m_Hid;
                #endregion
            }

            /// <summary>
            /// Uses a single HIDV3 property for device reports. A report calls the recenter action
            /// itself and then the optional confirm action.
            /// </summary>
            public class HIDV3 : IHIDFeature, IProductFeature, IFeature, ICommandListened<RecenterProp>
            {
                #region Construct
                public HIDV3(ServiceIPC ipc, HIDV3Device hid, Action recenter, Action pConfirmRecenter = null)
                {
                    m_Ipc = ipc;
                    m_Hid = hid;
                    m_HandlerRecenter = recenter;
                    m_HandlerConfirmRecenter = pConfirmRecenter;

                    m_HIDV3SpatialSoundRecenterProp = new HIDV3SpatialSoundRecenterProp.Service();
                }
                #endregion

                #region interface IFeature
                public bool Register()
                {
                    // 56576 is the same constant passed by the other HIDV3 registrations in this
                    // file.
                    m_HIDV3SpatialSoundRecenterProp.Register(
                        m_Ipc,
                        m_Hid,
                        null,
                        56576,
                        false,
                        0,
                        OnHIDRecentered,
                        null,
                        null);

                    return true;
                }

                public void Unregister()
                {
                    m_HIDV3SpatialSoundRecenterProp.Unregister(m_Ipc, m_Hid);
                }
                #endregion

                #region IHIDFeature
                public bool OnHIDOpened()
                {
                    m_HIDV3SpatialSoundRecenterProp.Enable();
                    return true;
                }

                public void OnHIDClosed()
                {
                    m_HIDV3SpatialSoundRecenterProp.Disable();
                }

                public void Refresh()
                {

                }
                #endregion

                #region private
                /// <summary>
                /// The status value is not inspected; any report triggers the recenter and confirm
                /// actions.
                /// </summary>
                private void OnHIDRecentered(in HIDV3_OPERATION_STATUS value)
                {
                    m_HandlerRecenter();

                    if (m_HandlerConfirmRecenter is not null)
                        m_HandlerConfirmRecenter();
                }
                #endregion

                #region ICommandListened
                /// <summary>
                /// Like HIDV1, the recenter action is called without a null check.
                /// </summary>
                void ICommandListened<RecenterProp>.OnExecute()
                {
                    m_HandlerRecenter();
                }
                #endregion

                #region private
                private ServiceIPC m_Ipc;
                private Action m_HandlerRecenter;
                private Action m_HandlerConfirmRecenter;
                private readonly HIDV3SpatialSoundRecenterProp.Service m_HIDV3SpatialSoundRecenterProp;
                private HIDV3Device m_Hid;
                #endregion
            }
        }

        /// <summary>
        /// bEnable switches a shelf-filter request on or off, and flag tells the receiver which
        /// feature asks: 1 from TalvitraX spatial sound, 2 from Calibration.
        /// </summary>
        public delegate void OnShelfFilterChanged(bool bEnable, int flag);

        /// <summary>
        /// Two near-identical classes that feed head-tracking samples from an HID device into the
        /// Hx3DSpatialEffect passed in. The two constants are passed unchanged to the property
        /// service registration.
        /// </summary>
        public class HeadTrackingData
        {
            private const byte WAIT_SENSOR_DATA_MAX_COUNT = 3;
            private const byte HEAD_TRACKING_DATA_LOG_INTERVAL = 10;

            public class HIDV1 : IFeature, IPropListened<HIDV1HeadTrackingDataProp, HEAD_TRACKING_DATA>, ILogOutputListener
            {
                #region Construct
                public HIDV1(
                    IProfile profile, 
                    MessageOwner messageOwner,
                    ServiceIPC ipc, 
                    HIDV1Device hid, 
                    HEAD_TRACKING_DATA correctiveRotation,
                    Hx3DSpatialEffect effect)
                {
                    m_Profile = profile;
                    m_MessageOwner = messageOwner;
                    m_Ipc = ipc;
                    m_Hid = hid;
                    m_CorrectiveRotation = correctiveRotation;
                    m_Effect = effect;

                    m_HeadTrackingDataProp = new HIDV1HeadTrackingDataProp.Service();
                }
                #endregion

                #region interface IFeature
                public bool Register()
                {
                    // Passes this instance both as the data listener and as the log-output
                    // listener, along with the corrective rotation given to the constructor.
                    m_HeadTrackingDataProp.Register(
                        m_Ipc, WAIT_SENSOR_DATA_MAX_COUNT, in m_CorrectiveRotation, m_Profile, m_MessageOwner, m_Hid, this, HEAD_TRACKING_DATA_LOG_INTERVAL, null, null, this);
                    return true;
                }

                public void Unregister()
                {
                    m_HeadTrackingDataProp.Unregister(m_Ipc, m_Hid);
                }

                public void OnProfileStarted()
                {
                    // Resource loading is left to the property service and happens only when the
                    // profile starts.
                    m_HeadTrackingDataProp.LoadResource();
                }
                #endregion

                #region public
                /// <summary>
                /// Recentering is delegated to the property service; the Recenter command classes
                /// call it through their recenter action.
                /// </summary>
                public void Recenter()
                {
                    m_HeadTrackingDataProp.Recenter();
                }
                #endregion
                #region IPropListened<HIDV1HeadTrackingDataProp, HEAD_TRACKING_DATA>
                /// <summary>
                /// Samples are dropped while the effect is not created; nothing is buffered here.
                /// </summary>
                void IPropListened<HIDV1HeadTrackingDataProp, HEAD_TRACKING_DATA>.OnChanged(in HEAD_TRACKING_DATA value)
                {
                    if (m_Effect.IsCreated())
                        m_Effect.SetHeadTrackingData(in value);
                }
                #endregion

                #region ILogOutputListener
                /// <summary>
                /// Log requests are delegated to the property service's corrected-data output.
                /// </summary>
                void ILogOutputListener.OutputLog()
                {
                    m_HeadTrackingDataProp.OutputCorrectData();
                }
                #endregion

                #region private
                private IProfile m_Profile;
                private MessageOwner m_MessageOwner;
                private ServiceIPC m_Ipc;
                private HIDV1Device m_Hid;
                private HEAD_TRACKING_DATA m_CorrectiveRotation;
                private Hx3DSpatialEffect m_Effect;
                private readonly HIDV1HeadTrackingDataProp.Service m_HeadTrackingDataProp;
                #endregion
            }

            /// <summary>
            /// Same role as HIDV1 for HIDV3 devices; the registration differs in argument order and
            /// adds the shared 56576 constant.
            /// </summary>
            public class HIDV3 : IFeature, IPropListened<HIDV3HeadTrackingDataProp, HEAD_TRACKING_DATA>, ILogOutputListener
            {
                #region Construct
                public HIDV3(
                    IProfile profile, 
                    MessageOwner messageOwner,
                    ServiceIPC ipc, 
                    HIDV3Device hid, 
                    HEAD_TRACKING_DATA correctiveRotation,
                    Hx3DSpatialEffect effect)
                {
                    m_Profile = profile;
                    m_MessageOwner = messageOwner;
                    m_Ipc = ipc;
                    m_Hid = hid;
                    m_CorrectiveRotation = correctiveRotation;
                    m_Effect = effect;

                    m_HeadtrackingDataProp = new HIDV3HeadTrackingDataProp.Service();
                }
                #endregion

                #region interface IFeature
                public bool Register()
                {
                    m_HeadtrackingDataProp.Register(
                        m_Ipc, WAIT_SENSOR_DATA_MAX_COUNT, in m_CorrectiveRotation, m_Profile, m_MessageOwner, m_Hid, this, null, null, 56576, HEAD_TRACKING_DATA_LOG_INTERVAL, this);
                    return true;
                }

                public void Unregister()
                {
                    m_HeadtrackingDataProp.Unregister(m_Ipc, m_Hid);
                }

                public void OnProfileStarted()
                {
                    m_HeadtrackingDataProp.LoadResource();
                }
                #endregion

                #region public
                public void Recenter()
                {
                    m_HeadtrackingDataProp.Recenter();
                }
                #endregion

                #region IPropListened<HIDV3HeadTrackingDataProp, HEAD_TRACKING_DATA>
                /// <summary>
                /// As in HIDV1, samples arriving before effect creation are discarded.
                /// </summary>
                void IPropListened<HIDV3HeadTrackingDataProp, HEAD_TRACKING_DATA>.OnChanged(in HEAD_TRACKING_DATA value)
                {
                    if (m_Effect.IsCreated())
                        m_Effect.SetHeadTrackingData(in value);
                }
                #endregion

                #region ILogOutputListener
                void ILogOutputListener.OutputLog()
                {
                    m_HeadtrackingDataProp.OutputCorrectData();
                }
                #endregion

                #region private
                private IProfile m_Profile;
                private MessageOwner m_MessageOwner;
                private ServiceIPC m_Ipc;
                private HIDV3Device m_Hid;
                private HEAD_TRACKING_DATA m_CorrectiveRotation;
                private Hx3DSpatialEffect m_Effect;
                private readonly HIDV3HeadTrackingDataProp.Service m_HeadtrackingDataProp;
                #endregion
            }
        }

        /// <summary>
        /// Exposes the head tracker state byte from an HIDV1 device; both IPC-side and HID-side
        /// changes raise OnHeadTrackerStateChanged.
        /// </summary>
        public class HeadTrackerState
        {
            public class HIDV1 : IHIDFeature, IProductFeature, IFeature
            {
                #region Construct
                public HIDV1(
                    ServiceIPC ipc,
                    HIDV1Device hid)
                {
                    m_Ipc = ipc;
                    m_Hid = hid;

                    m_HeadTrackerStateProp = new HeadTrackerStateProp.Service();
                }

                #endregion

                #region Public
                public byte HeadTrackerState
                {
                    // The getter and setter go straight to the property service; setting does not
                    // raise the event here.
                    get => m_HeadTrackerStateProp.Get();
                    set => m_HeadTrackerStateProp.Set(value);
                }
                #endregion

                #region interface
                public bool Register()
                {
                    m_HeadTrackerStateProp.Register(
                        m_Ipc, m_Hid, null, OnIPCHeadTrackerStateChanged, 0, 0, null, null, 0, OnHIDHeadTrackerStateChanged, null);
                    return true;
                }

                public void Unregister()
                {
                    m_HeadTrackerStateProp.Unregister(m_Ipc, m_Hid);
                }

                public bool OnHIDOpened()
                {
                    m_HeadTrackerStateProp.Enable();
                    return true;
                }

                public void OnHIDClosed()
                {
                    m_HeadTrackerStateProp.Disable();
                }

                /// <summary>
                /// Re-reads the device state and then raises the event with the current value, even
                /// if it did not change.
                /// </summary>
                public void Refresh()
                {
                    m_HeadTrackerStateProp.Refresh();
                    OnHIDHeadTrackerStateChanged(m_HeadTrackerStateProp.Get());
                }
                #endregion

                #region Handle Event
                private void OnIPCHeadTrackerStateChanged(in byte data)
                {
                    OnHeadTrackerStateChanged?.Invoke(in data);
                }

                private void OnHIDHeadTrackerStateChanged(in byte data)
                {
                    OnHeadTrackerStateChanged?.Invoke(in data);
                }
                #endregion

                #region public
                /// <summary>
                /// Raised for both IPC and HID changes and on every Refresh; the null-conditional
                /// invoke makes it optional.
                /// </summary>
                public QECommon.SetResp<byte> OnHeadTrackerStateChanged;
                #endregion
                #region private
                private ServiceIPC m_Ipc;
                private HIDV1Device m_Hid;

                private readonly HeadTrackerStateProp.Service m_HeadTrackerStateProp;
                #endregion


            }
        }

        public class SurroundSound
        {
            /// <summary>
            /// Exposes the HIDV1 surround sound setting; IPC and HID changes share one internal
            /// handler that raises OnSurroundSoundChanged.
            /// </summary>
            public class HIDV1 : IHIDFeature, IProductFeature, IFeature
            {
                public HIDV1(ServiceIPC ipc, HIDV1Device hid)
                {
                    m_Ipc = ipc;
                    m_Hid = hid;

                    m_SurroundSoundProp = new SurroundSoundProp.Service();
                }

                public SURROUND_SOUND SurroundSound
                {
                    get => m_SurroundSoundProp.Get();
                    set => SetSurroundSound(in value);
                }

                public bool Register()
                {
                    // The same handler is registered for the IPC and HID change slots, so
                    // listeners cannot tell which side changed the value.
                    m_SurroundSoundProp.Register(m_Ipc, m_Hid, null, OnSurroundSoundChangedInternal, new SURROUND_SOUND() { }, 0, null, null, 0, OnSurroundSoundChangedInternal, null);

                    return true;
                }

                public void Unregister()
                {
                    m_SurroundSoundProp.Unregister(m_Ipc, m_Hid);
                }

                public bool OnHIDOpened()
                {
                    m_SurroundSoundProp.Enable();
                    return true;
                }

                public void OnHIDClosed()
                {
                    m_SurroundSoundProp.Disable();
                }

                public void Refresh()
                {
                    m_SurroundSoundProp.Refresh();
                    // Copies the delegate to a local before the null check, so an unsubscribe
                    // between the check and the call cannot cause a null invoke.
                    SetResp<QECommon.SURROUND_SOUND>? listener = OnSurroundSoundChanged;
                    if (listener is not null)
                    {
                        QECommon.SURROUND_SOUND data = m_SurroundSoundProp.Get();
                        listener(in data);
                    }
                }

                /// <summary>
                /// Writing goes only to the property service; the event follows only if the service
                /// reports a change through the registered handler.
                /// </summary>
                private void SetSurroundSound(in SURROUND_SOUND data)
                {
                    m_SurroundSoundProp.Set(in data);
                }

                private void OnSurroundSoundChangedInternal(in SURROUND_SOUND data)
                {
                    OnSurroundSoundChanged?.Invoke(in data);
                }

                public SetResp<QECommon.SURROUND_SOUND> OnSurroundSoundChanged;

                private ServiceIPC m_Ipc;
                private HIDV1Device m_Hid;

                private readonly SurroundSoundProp.Service m_SurroundSoundProp;
            }

            /// <summary>
            /// Write-only spatial sound mode for HIDV3 devices. Device reports pass
            /// HIDV3_SPATIAL_SOUND_MODE.Validator and then raise OnSpatialSoundModeChanged; unlike
            /// HIDV1, Refresh raises nothing itself.
            /// </summary>
            public class HIDV3 : IHIDFeature, IProductFeature, IFeature
            {
                public HIDV3(ServiceIPC ipc, HIDV3Device hid)
                {
                    m_Ipc = ipc;
                    m_Hid = hid;

                    m_HIDV3SpatialSoundModeProp = new HIDV3SpatialSoundModeProp.Service();
                }

                /// <summary>
                /// Setter only; the current mode can be learned only from
                /// OnSpatialSoundModeChanged.
                /// </summary>
                public HIDV3_SPATIAL_SOUND_MODE SpatialSoundMode { set => SetSptialSoundMode(value); }

                public bool Register()
                {
                    m_HIDV3SpatialSoundModeProp.Register(
                        m_Ipc, 
                        m_Hid, 
                        null,
                        null,
                        new HIDV3_SPATIAL_SOUND_MODE(), 
                        56576,
                        false,
                        0,
                        OnHIDSpatialSoundModeChanged,
                        HIDV3_SPATIAL_SOUND_MODE.Validator,
                        null);

                    return true;
                }

                public void Unregister()
                {
                    m_HIDV3SpatialSoundModeProp.Unregister(m_Ipc, m_Hid);
                }

                public bool OnHIDOpened()
                {
                    m_HIDV3SpatialSoundModeProp.Enable();
                    return true;
                }

                public void OnHIDClosed()
                {
                    m_HIDV3SpatialSoundModeProp.Disable();
                }

                public void Refresh()
                {
                    m_HIDV3SpatialSoundModeProp.Refresh();
                }
                
                public void SetSptialSoundMode(in HIDV3_SPATIAL_SOUND_MODE data)
                {
                    m_HIDV3SpatialSoundModeProp.Set(data);
                }
                
                private void OnHIDSpatialSoundModeChanged(in HIDV3_SPATIAL_SOUND_MODE data)
                {
                    OnSpatialSoundModeChanged?.Invoke(in data);
                }

                public SetResp<HIDV3_SPATIAL_SOUND_MODE>? OnSpatialSoundModeChanged;

                private ServiceIPC m_Ipc;
                private HIDV3Device m_Hid;

                private readonly HIDV3SpatialSoundModeProp.Service m_HIDV3SpatialSoundModeProp;
            }
        }

        public class AudioSignalDetect
        {
            public class Refresh : FeatureTemplate.CommandService<AudioSignalDetectRefreshProp, AudioSignalDetectRefreshProp.Service>
            {
                public Refresh(ServiceIPC ipc, QECommon.ExecuteResp listener) : base(ipc, listener)
                {

                }
            }
            /// <summary>
            /// Read-only HIDV3 audio signal detection; the base is given BSControlFeature.NONE, so
            /// it takes no part in route switching.
            /// </summary>
            public class HIDV3 : FeatureTemplate.ReadonlyUnmanagedHIDV3Service<System.Byte, HIDV3AudioSignalDetectProp, HIDV3AudioSignalDetectProp.Service>
            {
                #region Construct
                public HIDV3(ServiceIPC ipc, HIDV3Device hid)
                    : base(ipc, hid, null, null, BSControlFeature.NONE)
                {

                }
                #endregion
                /// <summary>
                /// Empty so the shared Refresh call does nothing here; only Execute asks the
                /// property service to refresh.
                /// </summary>
                public override void Refresh()
                {
                }

                #region public
                /// <summary>
                /// Triggers a single refresh on demand.
                /// </summary>
                public void Execute()
                {
                    m_PropertyService.Refresh();
                }
                #endregion
            }

        }

        /// <summary>
        /// Calibration mode commands for HIDV1 and HIDV3 devices, built entirely on the shared
        /// templates with an optional result listener.
        /// </summary>
        public class CalibrationMode
        {
            public class HIDV1 : FeatureTemplate.HIDV1CommandParameterService<CALIBRATION_MODE, CalibrationModeProp, CalibrationModeProp.Service>
            {
                #region Construct
                public HIDV1(ServiceIPC ipc, HIDV1Device hid, QECommon.ExecuteResp<CALIBRATION_MODE> pListener = null)
                    : base(ipc, hid, pListener)
                {

                }
                #endregion
            }

            public class HIDV3 : FeatureTemplate.WriteOnlyUnmangedHIDV3<HIDV3_OPERATION_STATUS, HIDV3HeadTrackingCalibrationStateProp, HIDV3HeadTrackingCalibrationStateProp.Service>
            {
                #region Construct
                public HIDV3(ServiceIPC ipc, HIDV3Device hid, QECommon.SetResp<HIDV3_OPERATION_STATUS> pListener = null)
                    : base(ipc, hid, pListener)
                {

                }
                #endregion
            }
        }

        /// <summary>
        /// Write-only calibration state byte for HIDV1 devices, built entirely on the shared
        /// template.
        /// </summary>
        public class CalibrationState
        {
            public class HIDV1 : FeatureTemplate.WriteOnlyHIDV1Service<byte, CalibrationStateProp, CalibrationStateProp.Service>
            {
                #region Construct
                public HIDV1(ServiceIPC ipc, HIDV1Device hid)
                    : base(ipc, hid)
                {

                }
                #endregion
            }
        }
    }
}
