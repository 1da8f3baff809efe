/*
 * Carries overlay control state between two ends of an IPC link. The Service side owns one
 * property service per overlay value, such as volumes, mute, equalizers, battery, feature
 * selection and content page. It turns device-level callbacks into payload structs and publishes
 * them through Notify or Set. The Client side subscribes to, or binds, the matching property
 * clients and forwards every arriving value to one IOverlayControlListened. Both sides must be
 * registered with their IPC object before values flow, and unregistered in roughly the reverse
 * order. The only value going from Client to Service is the overlay-hide flag, which the Service
 * turns into a stored callback.
 */
using System;
using System.Text;
using FeatureRoute;
using QEDebug;
using QECommon;
using QECommon.Feature;
namespace QECommon.Feature
{
    /// <summary>
    /// Holds the paired Service and Client. Each property type used here, for example
    /// OverlayMicVolumeProp, has a nested Service used on one side and a Client used on the other,
    /// and the two classes below keep matching sets of them.
    /// </summary>
    public class OSCControlFeature
    {
        /// <summary>
        /// Publishing end of the overlay control channel. Device callbacks arrive either through
        /// the public On...Changed methods or through the two listener interfaces, whose explicit
        /// members forward to those same methods. The Service also listens to OverlayHideProp as a
        /// byte property so that it learns when the overlay was hidden.
        /// </summary>
        public class Service: IFeature, IOverlayControlPropertyListened, IOverlayControlAmbientSoundControlListened, IPropListened<OverlayHideProp,byte>
        {
            /// <summary>
            /// The constructor only creates the property services and keeps the IPC object. Nothing
            /// is exposed over IPC until Register is called, so a Notify or Set issued before then
            /// reaches property objects that have not yet been registered.
            /// </summary>
            public Service(ServiceIPC ipc)
            {
                // Kept because Register and Unregister both pass this IPC object to every property
                // that takes one.
                ame=ipc;
                m_ContentSelProp=new OverlayContentSelProp.Service();
                m_PageShowProp=new OverlayPageShowProp.Service();
                m_GameChatBalanceProp=new OverlayGameChatBalanceProp.Service();
                m_MicVolumeProp=new OverlayMicVolumeProp.Service();
                m_MicMuteStatusProp=new OverlayMicMuteStatusProp.Service();
                m_RenderMuteStatusProp=new OverlayRenderMuteStatusProp.Service();
                m_SpatialSoundModeProp=new OverlaySpatialSoundModeProp.Service();
                m_RenderVolumeProp=new OverlayRenderVolumeProp.Service();
                m_SidetoneProp=new OverlaySidetoneProp.Service();
                m_EqualizerProp=new OverlayEqualizerProp.Service();
                m_MicEqualizerProp=new OverlayMicEqualizerProp.Service();
                m_ANCProp=new OverlayANCProp.Service();
                m_AAProp=new OverlayAAProp.Service();
                m_TTProp=new OverlayTTProp.Service();
                m_BatteryProp=new OverlayBatteryProp.Service();
                m_AudioVoiceBalanceProp=new OverlayAudioVoiceBalanceProp.Service();
                m_PolarPatternProp=new OverlayPolarPatternProp.Service();
                m_FeatureSelectionProp=new OverlayFeatureSelectionProp.Service();
                m_FeaturePointerProp=new OverlayFeaturePointerProp.Service();
                m_RadialItemsProp=new OverlayRadialItemsProp.Service();
                m_OverlayHideProp=new OverlayHideProp.Service();
                m_ControlModeProp=new OverlayModeProp.Service();
                m_BSProvidersProp=new OverlayBSProvidersProp.Service();
                m_ProductStatusProp=new OverlayProductStatusProp.Service();
                m_InvalidFeatureSelProp=new OverlayInvalidFeatureSelProp.Service();
                m_ProductVolumeProp=new OverlayProductVolumeProp.Service();
                m_ProductColorProp=new OverlayProductColorProp.Service();
                m_FeatureStateProp=new OverlayFeatureStateProp.Service();
                m_FeatureAssociationProp=new OverlayFeatureAssociationProp.Service();
                m_FeatureExcuteSelProp=new OverlayFeatureExcuteSelProp.Service();
                m_PairedProductInfoProp=new OverlayPairedProductInfoProp.Service();
                m_FootstepBoosterProp=new OverlayFootstepBoosterProp.Service();
            }
            /// <summary>
            /// The getter returns the stored flag. The setter publishes a content-page change only
            /// when the value actually flips, so setting the same value twice sends nothing.
            /// </summary>
            public bool WirelessConnected
            {
                get
                {
                    return m_bWirelessConnectted;
                }
                set
                {
                    // Disconnected to connected, for example false then true, switches the overlay
                    // content to the product status page. Because the field starts false, the
                    // first assignment of true also takes this branch.
                    if(m_bWirelessConnectted==false&&value==true)
                    {
                        OVERLAY_CONTENT content=new()
                        {
                            ContentSel=OverlayContentSel.PRODUCT_STATUS,
                        };
                        m_ContentSelProp.Notify(content);
                    }
                    else if(m_bWirelessConnectted&&value==false)
                    {
                        // Connected to disconnected switches the content to the tip view. This
                        // goes through the same content-selection property that
                        // OnContentSelChanged notifies, so whichever call comes last decides the
                        // page shown.
                        OVERLAY_CONTENT content=new()
                        {
                            ContentSel=OverlayContentSel.TIP_VIEW,
                        };
                        m_ContentSelProp.Notify(content);
                    }
                    // The field is assigned after the checks so that the comparisons above see the
                    // previous state and not the new one.
                    m_bWirelessConnectted=value;
                }
            }
            /// <summary>
            /// Registers every property with the IPC object. Call it once after construction and
            /// before any On...Changed call, so the values published later have a registered
            /// property to travel through.
            /// </summary>
            public bool Register()
            {
                // Most properties follow this pattern: no listener, and a default-constructed
                // payload as the initial value that a subscriber sees before the first Notify.
                m_ContentSelProp.Register(ame,null,new OVERLAY_CONTENT());
                m_PageShowProp.Register(ame,null,new OVERLAY_PAGE_SHOW());
                m_GameChatBalanceProp.Register(ame,null,new PRODUCT_VOICE_BALANCE());
                m_MicVolumeProp.Register(ame,null,new PRODUCT_VOLUME());
                m_SpatialSoundModeProp.Register(ame,null,new SPATIAL_SOUND_MODE());
                m_MicMuteStatusProp.Register(ame,null,new PRODUCT_MUTE());
                m_RenderMuteStatusProp.Register(ame,null,new PRODUCT_MUTE());
                m_RenderVolumeProp.Register(ame,null,new PRODUCT_VOLUME());
                m_SidetoneProp.Register(ame,null,new PRODUCT_SIDETONE());
                m_EqualizerProp.Register(ame,null,new OVERLAY_EQUALIZER());
                m_MicEqualizerProp.Register(ame,null,new OVERLAY_EQUALIZER());
                m_ANCProp.Register(ame,null,new PRODUCT_AMBIENT());
                m_AAProp.Register(ame,null,new PRODUCT_AMBIENT());
                m_TTProp.Register(ame,null,new PRODUCT_AMBIENT());
                // The battery starts at byte.MaxValue (255) with IsCharging 0 rather than at the
                // all-default struct. A client that reads before the first battery update
                // therefore gets 255 and not 0 as the percentage.
                m_BatteryProp.Register(ame,null,new BATTERY_STATUS(){BatteryPercentage=byte.MaxValue,IsCharging=0});
                m_AudioVoiceBalanceProp.Register(ame,null,new PRODUCT_VOICE_BALANCE());
                m_PolarPatternProp.Register(ame,null,new PRODUCT_POLAR_PATTERN());
                m_FeatureSelectionProp.Register(ame,null,new FEATURE_SELECTION());
                m_FeaturePointerProp.Register(ame,null,new FEATURE_SELECTION());
                m_RadialItemsProp.Register(ame,null,new RADIAL_ITEMS());
                // The hide property is registered with this object as its listener and with no
                // initial value. It is the one property the Service receives rather than
                // publishes, and its changes arrive at the IPropListened<OverlayHideProp,byte>
                // member below.
                m_OverlayHideProp.Register(ame,this);
                m_ControlModeProp.Register(ame,null,new CONTROL_MODE());
                m_BSProvidersProp.Register(ame,null,new BS_PROVIDERS());
                // The properties registered with only the IPC object are the six updated through
                // Set instead of Notify: product status, invalid feature selection, product
                // volume, product color, feature association and feature execute selection. The
                // Client binds a delegate to these instead of subscribing to them.
                m_ProductStatusProp.Register(ame);
                m_InvalidFeatureSelProp.Register(ame);
                m_ProductVolumeProp.Register(ame);
                m_ProductColorProp.Register(ame);
                // The feature state is registered with an initial value and updated through
                // Notify, unlike the Set-style properties around it.
                m_FeatureStateProp.Register(ame,null,new PRODUCT_FEATURE_STATE());
                m_FeatureAssociationProp.Register(ame);
                m_FeatureExcuteSelProp.Register(ame);
                m_PairedProductInfoProp.Register(ame,null,new PAIRED_PRODUCT_INFO());
                m_FootstepBoosterProp.Register(ame,null,new PRODUCT_FOOTSTEP_BOOSTER());
                // Returns true without inspecting anything the registrations above produced, so a
                // caller cannot learn of a failed registration from this result.
                return true;
            }
            /// <summary>
            /// Releases the properties in close to the reverse of Register's order. The six
            /// Set-style properties are unregistered without the IPC argument, matching their
            /// Register call that took only that object. Call it before dropping the Service so
            /// that the IPC object no longer refers to these properties.
            /// </summary>
            public void Unregister()
            {
                m_FootstepBoosterProp.Unregister(ame);
                m_PairedProductInfoProp.Unregister(ame);
                m_FeatureExcuteSelProp.Unregister();
                m_FeatureStateProp.Unregister(ame);
                m_FeatureAssociationProp.Unregister();
                m_ProductColorProp.Unregister();
                m_ProductVolumeProp.Unregister();
                m_InvalidFeatureSelProp.Unregister();
                m_ProductStatusProp.Unregister();
                m_BSProvidersProp.Unregister(ame);
                m_ControlModeProp.Unregister(ame);
                m_OverlayHideProp.Unregister(ame);
                m_RadialItemsProp.Unregister(ame);
                m_FeaturePointerProp.Unregister(ame);
                m_FeatureSelectionProp.Unregister(ame);
                m_PolarPatternProp.Unregister(ame);
                m_AudioVoiceBalanceProp.Unregister(ame);
                m_BatteryProp.Unregister(ame);
                m_TTProp.Unregister(ame);
                m_AAProp.Unregister(ame);
                m_ANCProp.Unregister(ame);
                m_MicEqualizerProp.Unregister(ame);
                m_EqualizerProp.Unregister(ame);
                m_SidetoneProp.Unregister(ame);
                m_RenderVolumeProp.Unregister(ame);
                m_MicMuteStatusProp.Unregister(ame);
                m_RenderMuteStatusProp.Unregister(ame);
                m_SpatialSoundModeProp.Unregister(ame);
                m_MicVolumeProp.Unregister(ame);
                m_PageShowProp.Unregister(ame);
                m_ContentSelProp.Unregister(ame);
                m_GameChatBalanceProp.Unregister(ame);
            }
            /// <summary>
            /// Stores a single callback for the overlay-hidden event. A later call replaces the
            /// earlier callback instead of adding a second one.
            /// </summary>
            public void RegisterOverlayHiden(Action onOverlayHiden)
            {
                m_pOnOverlayHidenAction=onOverlayHiden;
            }
            /// <summary>
            /// After this, a hide value of 1 still arrives at the hide listener but invokes
            /// nothing.
            /// </summary>
            public void UnregisterOverlayHiden()
            {
                m_pOnOverlayHidenAction=null;
            }
            /// <summary>
            /// The device-facing methods share one shape: they copy the provider type together with
            /// one value into a payload struct and publish it on the matching property. Here the
            /// Level field of the status level becomes the balance value.
            /// </summary>
            public void OnGameChatBalanceChanged(in FRBSControlFeature.BSControlProviderType providerType,in HIDV3_STATUS_LEVEL value)
            {
                PRODUCT_VOICE_BALANCE balance=new()
                {
                    ProviderType=providerType,
                    Value=value.Level,
                };
                m_GameChatBalanceProp.Notify(balance);
            }
            /// <summary>
            /// Mic and speaker mute use the same PRODUCT_MUTE payload. Only bCapture decides which
            /// property carries it, so the Client tells them apart by the property the value came
            /// through, not by its contents.
            /// </summary>
            public void OnDeviceMuteStatusChanged(in FRBSControlFeature.BSControlProviderType providerType,in HIDV3_STATE state,bool bCapture)
            {
                PRODUCT_MUTE mute=new()
                {
                    ProviderType=providerType,
                    Value=BYTE.Convert(state.On),
                };
                // For example, a capture-side mute change with bCapture true goes to the mic mute
                // property, and the same state with bCapture false goes to the render mute
                // property.
                if(bCapture)
                {
                    m_MicMuteStatusProp.Notify(mute);
                }
                else
                {
                    m_RenderMuteStatusProp.Notify(mute);
                }
            }
            /// <summary>
            /// The float volume is passed through as it is, with no clamping or scaling here, so
            /// any range is whatever the caller supplies.
            /// </summary>
            public void OnMicVolumeChanged(in FRBSControlFeature.BSControlProviderType providerType,in float value)
            {
                PRODUCT_VOLUME volume=new()
                {
                    ProviderType=providerType,
                    Volume=value,
                };
                m_MicVolumeProp.Notify(volume);
            }
            /// <summary>
            /// Same payload type and construction as the mic volume, kept apart only by publishing
            /// on the render volume property.
            /// </summary>
            public void OnRenderVolumeChanged(in FRBSControlFeature.BSControlProviderType providerType,in float value)
            {
                PRODUCT_VOLUME volume=new()
                {
                    ProviderType=providerType,
                    Volume=value,
                };
                m_RenderVolumeProp.Notify(volume);
            }
            /// <summary>
            /// Like the game/chat balance, only the Level field of the status level is forwarded.
            /// </summary>
            public void OnSidetoneChanged(in FRBSControlFeature.BSControlProviderType providerType,in HIDV3_STATUS_LEVEL value)
            {
                PRODUCT_SIDETONE sidetone=new()
                {
                    ProviderType=providerType,
                    Value=value.Level,
                };
                m_SidetoneProp.Notify(sidetone);
            }
            /// <summary>
            /// Passes the spatial sound mode through unchanged. The spelling of the method name has
            /// to stay as it is, because the explicit IOverlayControlPropertyListened member
            /// forwards to it by that name.
            /// </summary>
            public void OnSptaialSoundModeChanged(in SPATIAL_SOUND_MODE value)
            {
                m_SpatialSoundModeProp.Notify(value);
            }
            /// <summary>
            /// The main and mic equalizers share the OVERLAY_EQUALIZER type, so the property used,
            /// not the payload, marks which one changed.
            /// </summary>
            public void OnEqualizerChanged(in OVERLAY_EQUALIZER value)
            {
                m_EqualizerProp.Notify(value);
            }
            public void OnMicEqualizerChanged(in OVERLAY_EQUALIZER value)
            {
                m_MicEqualizerProp.Notify(value);
            }
            /// <summary>
            /// For ANC, AA and TT only the Enable field of the status level goes out, converted
            /// through BYTE.Convert, whereas balance and sidetone send Level. A level change with
            /// the same Enable therefore publishes the same value again.
            /// </summary>
            public void OnANCChanged(in FRBSControlFeature.BSControlProviderType providerType,in HIDV3_STATUS_LEVEL value)
            {
                PRODUCT_AMBIENT ambient=new()
                {
                    ProviderType=providerType,
                    Value=BYTE.Convert(value.Enable),
                };
                m_ANCProp.Notify(ambient);
            }
            /// <summary>
            /// Same construction as ANC, published on the AA property.
            /// </summary>
            public void OnAAChanged(in FRBSControlFeature.BSControlProviderType providerType,in HIDV3_STATUS_LEVEL value)
            {
                PRODUCT_AMBIENT ambient=new()
                {
                    ProviderType=providerType,
                    Value=BYTE.Convert(value.Enable),
                };
                m_AAProp.Notify(ambient);
            }
            /// <summary>
            /// Same construction again, published on the TT property.
            /// </summary>
            public void OnTTChanged(in FRBSControlFeature.BSControlProviderType providerType,in HIDV3_STATUS_LEVEL value)
            {
                PRODUCT_AMBIENT ambient=new()
                {
                    ProviderType=providerType,
                    Value=BYTE.Convert(value.Enable),
                };
                m_TTProp.Notify(ambient);
            }
            /// <summary>
            /// Both battery fields come from methods on the device battery status. The charging
            /// flag is converted through BYTE.Convert, and the percentage is copied unchanged.
            /// </summary>
            public void OnBatteryLevelChanged(in FRBSControlFeature.BSControlProviderType providerType,in HIDV3_DEVICE_BATTERY_STATUS value)
            {
                BATTERY_STATUS status=new()
                {
                    ProviderType=providerType,
                    IsCharging=BYTE.Convert(value.IsCharging()),
                    BatteryPercentage=value.BatteryPercentage(),
                };
                m_BatteryProp.Notify(status);
            }
            /// <summary>
            /// Unlike the other balance and level methods, this one takes a byte value by value and
            /// copies it directly into the payload. The payload type is the same one the game/chat
            /// balance uses, on a different property.
            /// </summary>
            public void OnAudioVoiceBalanceChanged(in FRBSControlFeature.BSControlProviderType providerType,byte value)
            {
                PRODUCT_VOICE_BALANCE sidetone=new()
                {
                    ProviderType=providerType,
                    Value=value,
                };
                m_AudioVoiceBalanceProp.Notify(sidetone);
            }
            /// <summary>
            /// The polar pattern enum value is wrapped with its provider type and is not
            /// translated.
            /// </summary>
            public void OnPolarPatternChanged(in FRBSControlFeature.BSControlProviderType providerType,in POLAR_PATTERN value)
            {
                PRODUCT_POLAR_PATTERN pattern=new()
                {
                    ProviderType=providerType,
                    Value=value,
                };
                m_PolarPatternProp.Notify(pattern);
            }
            /// <summary>
            /// Overlay UI state such as the content page, page shown, feature selection, pointer
            /// and radial items is passed through unchanged to the matching property.
            /// </summary>
            public void OnContentSelChanged(in OVERLAY_CONTENT value)
            {
                m_ContentSelProp.Notify(value);
            }
            public void OnPageShowChanged(in OVERLAY_PAGE_SHOW value)
            {
                m_PageShowProp.Notify(value);
            }
            public void OnFetureSelectionChanged(in FEATURE_SELECTION value)
            {
                m_FeatureSelectionProp.Notify(value);
            }
            public void OnFeaturePointerChanged(in FEATURE_SELECTION value)
            {
                m_FeaturePointerProp.Notify(value);
            }
            public void OnRadialItemsChanged(in RADIAL_ITEMS value)
            {
                m_RadialItemsProp.Notify(value);
            }
            /// <summary>
            /// Reacts to the hide flag set by the Client's OverlayHiden. Only the value 1 invokes
            /// the callback, so any other byte is ignored. With no callback stored, the
            /// null-conditional call makes the event a no-op.
            /// </summary>
            void IPropListened<OverlayHideProp,byte>.OnChanged(in byte value)
            {
                if(value==1)
                {
                    m_pOnOverlayHidenAction?.Invoke();
                }
            }
            /// <summary>
            /// Control mode, footstep booster and provider list are passed through unchanged with
            /// Notify.
            /// </summary>
            public void OnControlModeChanged(in CONTROL_MODE value)
            {
                m_ControlModeProp.Notify(value);
            }
            public void OnFootstepBoosterChanged(in PRODUCT_FOOTSTEP_BOOSTER value)
            {
                m_FootstepBoosterProp.Notify(value);
            }
            public void OnBSProvidersChanged(in BS_PROVIDERS value)
            {
                m_BSProvidersProp.Notify(value);
            }
            /// <summary>
            /// These Set-style updates go to the six properties that were registered without an
            /// initial value and that the Client receives through bound delegates.
            /// </summary>
            public void OnProductStatusChanged(in PRODUCT_STATUS value)
            {
                m_ProductStatusProp.Set(value);
            }
            public void OnInvalidFeatureChanged(in FEATURE_SELECTION value)
            {
                m_InvalidFeatureSelProp.Set(value);
            }
            public void OnProductVolumeChanged(in PRODUCT_VOLUME value)
            {
                m_ProductVolumeProp.Set(value);
            }
            public void OnProductColorChanged(in PRODUCT_COLOR value)
            {
                m_ProductColorProp.Set(value);
            }
            /// <summary>
            /// The method name says availability, but the value is published on the feature-state
            /// property, which the Client forwards to OnFeatureAvailabilityChanged.
            /// </summary>
            public void OnFeatureAvailabilityChanged(in PRODUCT_FEATURE_STATE value)
            {
                m_FeatureStateProp.Notify(value);
            }
            public void OnFeatureAssociationChanged(in FEATURE_ASSOCIATION value)
            {
                m_FeatureAssociationProp.Set(value);
            }
            /// <summary>
            /// Writes every field of the execute request to the log before publishing it, so each
            /// request can be followed in the log in the order it was set.
            /// </summary>
            public void OnFeatureExcuteChanged(in FEATURE_EXCUTE value)
            {
                QEDebug.Log.Info($"OnFeatureExcuteChanged: ProviderType={value.ProviderType}, Feature={value.Feature}, WheelIndex={value.WheelIndex}, ExcuteFlag={value.ExcuteFlag}, ID={value.ID}");
                m_FeatureExcuteSelProp.Set(value);
            }
            public void OnPairedProductInfoChanged(in PAIRED_PRODUCT_INFO value)
            {
                m_PairedProductInfoProp.Notify(value);
            }
            /// <summary>
            /// The explicit interface members hold no logic of their own. Each forwards to the
            /// public method of the same name, so a change to a public method also changes what
            /// interface callers get.
            /// </summary>
            void IOverlayControlPropertyListened.OnContentSelChanged(in OVERLAY_CONTENT value)
            {
                this.OnContentSelChanged(value);
            }
            void IOverlayControlPropertyListened.OnPageShowChanged(in OVERLAY_PAGE_SHOW value)
            {
                this.OnPageShowChanged(value);
            }
            /// <summary>
            /// The interface delivers battery updates under the name OnBatteryLevelChanged, and the
            /// public method fills the BATTERY_STATUS payload from them.
            /// </summary>
            void IOverlayControlPropertyListened.OnBatteryLevelChanged(in FRBSControlFeature.BSControlProviderType providerType,in HIDV3_DEVICE_BATTERY_STATUS value)
            {
                this.OnBatteryLevelChanged(providerType,value);
            }
            void IOverlayControlPropertyListened.OnGameChatBalanceChanged(in FRBSControlFeature.BSControlProviderType providerType,in HIDV3_STATUS_LEVEL value)
            {
                this.OnGameChatBalanceChanged(providerType,value);
            }
            /// <summary>
            /// bCapture is forwarded unchanged, so the mic/render routing is decided only in the
            /// public method.
            /// </summary>
            void IOverlayControlPropertyListened.OnDeviceMuteStatusChanged(in FRBSControlFeature.BSControlProviderType providerType,in HIDV3_STATE state,bool bCapture)
            {
                this.OnDeviceMuteStatusChanged(providerType,state,bCapture);
            }
            void IOverlayControlPropertyListened.OnMicVolumeChanged(in FRBSControlFeature.BSControlProviderType providerType,in float value)
            {
                this.OnMicVolumeChanged(providerType,value);
            }
            void IOverlayControlPropertyListened.OnRenderVolumeChanged(in FRBSControlFeature.BSControlProviderType providerType,in float value)
            {
                this.OnRenderVolumeChanged(providerType,value);
            }
            void IOverlayControlPropertyListened.OnSidetoneChanged(in FRBSControlFeature.BSControlProviderType providerType,in HIDV3_STATUS_LEVEL value)
            {
                this.OnSidetoneChanged(providerType,value);
            }
            void IOverlayControlPropertyListened.OnSptaialSoundModeChanged(in SPATIAL_SOUND_MODE value)
            {
                this.OnSptaialSoundModeChanged(value);
            }
            void IOverlayControlPropertyListened.OnEqualizerChanged(in OVERLAY_EQUALIZER value)
            {
                this.OnEqualizerChanged(value);
            }
            void IOverlayControlPropertyListened.OnMicEqualizerChanged(in OVERLAY_EQUALIZER value)
            {
                this.OnMicEqualizerChanged(value);
            }
            void IOverlayControlPropertyListened.OnAudioVoiceBalanceChanged(in FRBSControlFeature.BSControlProviderType providerType,byte value)
            {
                this.OnAudioVoiceBalanceChanged(providerType,value);
            }
            void IOverlayControlPropertyListened.OnPolarPatternChanged(in FRBSControlFeature.BSControlProviderType providerType,in POLAR_PATTERN value)
            {
                this.OnPolarPatternChanged(providerType,value);
            }
            void IOverlayControlPropertyListened.OnFetureSelectionChanged(in FEATURE_SELECTION value)
            {
                this.OnFetureSelectionChanged(value);
            }
            void IOverlayControlPropertyListened.OnFeaturePointerChanged(in FEATURE_SELECTION value)
            {
                this.OnFeaturePointerChanged(value);
            }
            void IOverlayControlPropertyListened.OnRadialItemsChanged(in RADIAL_ITEMS value)
            {
                this.OnRadialItemsChanged(value);
            }
            void IOverlayControlPropertyListened.OnControlModeChanged(in CONTROL_MODE value)
            {
                this.OnControlModeChanged(value);
            }
            void IOverlayControlPropertyListened.OnFootstepBoosterChanged(in PRODUCT_FOOTSTEP_BOOSTER value)
            {
                this.OnFootstepBoosterChanged(value);
            }
            void IOverlayControlPropertyListened.OnBSProvidersChanged(in BS_PROVIDERS value)
            {
                this.OnBSProvidersChanged(value);
            }
            void IOverlayControlPropertyListened.OnProductStatusChanged(in PRODUCT_STATUS value)
            {
                this.OnProductStatusChanged(value);
            }
            void IOverlayControlPropertyListened.OnInvalidFeatureChanged(in FEATURE_SELECTION value)
            {
                this.OnInvalidFeatureChanged(value);
            }
            void IOverlayControlPropertyListened.OnProductVolumeChanged(in PRODUCT_VOLUME value)
            {
                this.OnProductVolumeChanged(value);
            }
            void IOverlayControlPropertyListened.OnProductColorChanged(in PRODUCT_COLOR value)
            {
                this.OnProductColorChanged(value);
            }
            void IOverlayControlPropertyListened.OnFeatureAvailabilityChanged(in PRODUCT_FEATURE_STATE value)
            {
                this.OnFeatureAvailabilityChanged(value);
            }
            void IOverlayControlPropertyListened.OnFeatureAssociationChanged(in FEATURE_ASSOCIATION value)
            {
                this.OnFeatureAssociationChanged(value);
            }
            void IOverlayControlPropertyListened.OnFeatureExcuteChanged(in FEATURE_EXCUTE value)
            {
                this.OnFeatureExcuteChanged(value);
            }
            void IOverlayControlPropertyListened.OnPairedProductInfoChanged(in PAIRED_PRODUCT_INFO value)
            {
                this.OnPairedProductInfoChanged(value);
            }
            /// <summary>
            /// The ambient sound interface is implemented separately from the property interface,
            /// but its members forward to the same public ANC, AA and TT methods.
            /// </summary>
            void IOverlayControlAmbientSoundControlListened.OnANCChanged(in FRBSControlFeature.BSControlProviderType providerType,in HIDV3_STATUS_LEVEL value)
            {
                this.OnANCChanged(providerType,value);
            }
            void IOverlayControlAmbientSoundControlListened.OnAAChanged(in FRBSControlFeature.BSControlProviderType providerType,in HIDV3_STATUS_LEVEL value)
            {
                this.OnAAChanged(providerType,value);
            }
            void IOverlayControlAmbientSoundControlListened.OnTTChanged(in FRBSControlFeature.BSControlProviderType providerType,in HIDV3_STATUS_LEVEL value)
            {
                this.OnTTChanged(providerType,value);
            }
            /// <summary>
            /// The IPC object given to the constructor. It is used only by Register and Unregister.
            /// </summary>
            private ServiceIPC ame;
            /// <summary>
            /// One property service per published value. Each is created in the constructor,
            /// registered in Register and unregistered in Unregister.
            /// </summary>
            private readonly OverlayContentSelProp.Service m_ContentSelProp;
            private readonly OverlayPageShowProp.Service m_PageShowProp;
            private readonly OverlayGameChatBalanceProp.Service m_GameChatBalanceProp;
            private readonly OverlayMicVolumeProp.Service m_MicVolumeProp;
            private readonly OverlayMicMuteStatusProp.Service m_MicMuteStatusProp;
            private readonly OverlayRenderMuteStatusProp.Service m_RenderMuteStatusProp;
            private readonly OverlaySpatialSoundModeProp.Service m_SpatialSoundModeProp;
            private readonly OverlayRenderVolumeProp.Service m_RenderVolumeProp;
            private readonly OverlaySidetoneProp.Service m_SidetoneProp;
            private readonly OverlayEqualizerProp.Service m_EqualizerProp;
            private readonly OverlayMicEqualizerProp.Service m_MicEqualizerProp;
            private readonly OverlayANCProp.Service m_ANCProp;
            private readonly OverlayAAProp.Service m_AAProp;
            private readonly OverlayTTProp.Service m_TTProp;
            private readonly OverlayBatteryProp.Service m_BatteryProp;
            private readonly OverlayAudioVoiceBalanceProp.Service m_AudioVoiceBalanceProp;
            private readonly OverlayPolarPatternProp.Service m_PolarPatternProp;
            private readonly OverlayFeatureSelectionProp.Service m_FeatureSelectionProp;
            private readonly OverlayFeaturePointerProp.Service m_FeaturePointerProp;
            private readonly OverlayRadialItemsProp.Service m_RadialItemsProp;
            /// <summary>
            /// The hide property service. The Service registers itself as its listener instead of
            /// publishing on it.
            /// </summary>
            private readonly OverlayHideProp.Service m_OverlayHideProp;
            private readonly OverlayModeProp.Service m_ControlModeProp;
            private readonly OverlayBSProvidersProp.Service m_BSProvidersProp;
            private readonly OverlayProductStatusProp.Service m_ProductStatusProp;
            private readonly OverlayInvalidFeatureSelProp.Service m_InvalidFeatureSelProp;
            private readonly OverlayProductVolumeProp.Service m_ProductVolumeProp;
            private readonly OverlayProductColorProp.Service m_ProductColorProp;
            private readonly OverlayFeatureStateProp.Service m_FeatureStateProp;
            private readonly OverlayFeatureAssociationProp.Service m_FeatureAssociationProp;
            private readonly OverlayFeatureExcuteSelProp.Service m_FeatureExcuteSelProp;
            private readonly OverlayPairedProductInfoProp.Service m_PairedProductInfoProp;
            private readonly OverlayFootstepBoosterProp.Service m_FootstepBoosterProp;
            /// <summary>
            /// The single hide callback. It is null until RegisterOverlayHiden and again after
            /// UnregisterOverlayHiden.
            /// </summary>
            private Action? m_pOnOverlayHidenAction;
            /// <summary>
            /// Starts false, so the first assignment of true to WirelessConnected counts as a
            /// connect transition.
            /// </summary>
            private bool m_bWirelessConnectted;
        }
        /// <summary>
        /// Receiving end of the channel. It implements one IPropListened per subscribed property
        /// and forwards each value to a single IOverlayControlListened. It also binds delegates for
        /// the Set-style properties and can send the overlay-hidden flag back to the Service.
        /// </summary>
        public class Client: IPropListened<OverlayContentSelProp,OVERLAY_CONTENT>, IPropListened<OverlayGameChatBalanceProp,PRODUCT_VOICE_BALANCE>, IPropListened<OverlayMicVolumeProp,PRODUCT_VOLUME>, IPropListened<OverlaySpatialSoundModeProp,SPATIAL_SOUND_MODE>, IPropListened<OverlayMicMuteStatusProp,PRODUCT_MUTE>, IPropListened<OverlayRenderMuteStatusProp,PRODUCT_MUTE>, IPropListened<OverlayRenderVolumeProp,PRODUCT_VOLUME>, IPropListened<OverlaySidetoneProp,PRODUCT_SIDETONE>, IPropListened<OverlayEqualizerProp,OVERLAY_EQUALIZER>, IPropListened<OverlayMicEqualizerProp,OVERLAY_EQUALIZER>, IPropListened<OverlayANCProp,PRODUCT_AMBIENT>, IPropListened<OverlayAAProp,PRODUCT_AMBIENT>, IPropListened<OverlayBatteryProp,BATTERY_STATUS>, IPropListened<OverlayAudioVoiceBalanceProp,PRODUCT_VOICE_BALANCE>, IPropListened<OverlayPolarPatternProp,PRODUCT_POLAR_PATTERN>, IPropListened<OverlayPageShowProp,OVERLAY_PAGE_SHOW>, IPropListened<OverlayFeatureSelectionProp,FEATURE_SELECTION>, IPropListened<OverlayFeaturePointerProp,FEATURE_SELECTION>, IPropListened<OverlayRadialItemsProp,RADIAL_ITEMS>, IPropListened<OverlayModeProp,CONTROL_MODE>, IPropListened<OverlayBSProvidersProp,BS_PROVIDERS>, IPropListened<OverlayFeatureStateProp,PRODUCT_FEATURE_STATE>, IPropListened<OverlayFeatureAssociationProp,FEATURE_ASSOCIATION>, IPropListened<OverlayPairedProductInfoProp,PAIRED_PRODUCT_INFO>, IPropListened<OverlayFootstepBoosterProp,PRODUCT_FOOTSTEP_BOOSTER>
        {
            /// <summary>
            /// Creates all property clients and stores the listener. No IPC traffic happens until
            /// Register, and the listener must be non-null for the forwarding members and the Bind
            /// calls in Register to work.
            /// </summary>
            public Client(IOverlayControlListened listener)
            {
                m_ContentSelProp=new OverlayContentSelProp.Client();
                m_GameChatBalanceProp=new OverlayGameChatBalanceProp.Client();
                m_MicVolumeProp=new OverlayMicVolumeProp.Client();
                m_MicMuteStatusProp=new OverlayMicMuteStatusProp.Client();
                m_RenderMuteStatusProp=new OverlayRenderMuteStatusProp.Client();
                m_SpatialSoundModeProp=new OverlaySpatialSoundModeProp.Client();
                m_RenderVolumeProp=new OverlayRenderVolumeProp.Client();
                m_SidetoneProp=new OverlaySidetoneProp.Client();
                m_EqualizerProp=new OverlayEqualizerProp.Client();
                m_MicEqualizerProp=new OverlayMicEqualizerProp.Client();
                m_ANCProp=new OverlayANCProp.Client();
                m_AAProp=new OverlayAAProp.Client();
                m_BatteryProp=new OverlayBatteryProp.Client();
                m_AudioVoiceBalanceProp=new OverlayAudioVoiceBalanceProp.Client();
                m_PolarPatternProp=new OverlayPolarPatternProp.Client();
                m_PageShowProp=new OverlayPageShowProp.Client();
                m_FeatureSelectionProp=new OverlayFeatureSelectionProp.Client();
                m_FeaturePointerProp=new OverlayFeaturePointerProp.Client();
                m_RadialItemsProp=new OverlayRadialItemsProp.Client();
                m_OverlayHideProp=new OverlayHideProp.Client();
                m_ControlModeProp=new OverlayModeProp.Client();
                m_BSProvidersProp=new OverlayBSProvidersProp.Client();
                m_ProductStatusProp=new OverlayProductStatusProp.Client();
                m_InvalidFeatureSelProp=new OverlayInvalidFeatureSelProp.Client();
                m_ProductVolumeProp=new OverlayProductVolumeProp.Client();
                m_ProductColorProp=new OverlayProductColorProp.Client();
                m_FeatureStateProp=new OverlayFeatureStateProp.Client();
                m_FeatureAssociationProp=new OverlayFeatureAssociationProp.Client();
                m_FeatureExcuteSelProp=new OverlayFeatureExcuteSelProp.Client();
                m_PairedProductInfoProp=new OverlayPairedProductInfoProp.Client();
                m_FootstepBoosterProp=new OverlayFootstepBoosterProp.Client();
                m_Listener=listener;
            }
            /// <summary>
            /// Connects every property client to the IPC object. Calling Register again before
            /// Unregister breaks the rule checked first, since m_pClientIPC would already be set.
            /// </summary>
            public void Register(ClientIPC ipc)
            {
                // m_pClientIPC doubles as the registered flag. Unregister and OverlayHiden do
                // nothing while it is null.
                QE.Verify(m_pClientIPC==null);
                m_pClientIPC=ipc;
                // Subscribed properties take this object as their listener, so their values arrive
                // in the explicit OnChanged members below, which pass them on to m_Listener.
                m_ContentSelProp.Subscribe(ipc,this);
                m_GameChatBalanceProp.Subscribe(ipc,this);
                m_MicVolumeProp.Subscribe(ipc,this);
                m_SpatialSoundModeProp.Subscribe(ipc,this);
                m_MicMuteStatusProp.Subscribe(ipc,this);
                m_RenderMuteStatusProp.Subscribe(ipc,this);
                m_RenderVolumeProp.Subscribe(ipc,this);
                m_SidetoneProp.Subscribe(ipc,this);
                m_EqualizerProp.Subscribe(ipc,this);
                m_MicEqualizerProp.Subscribe(ipc,this);
                m_ANCProp.Subscribe(ipc,this);
                m_AAProp.Subscribe(ipc,this);
                m_BatteryProp.Subscribe(ipc,this);
                m_AudioVoiceBalanceProp.Subscribe(ipc,this);
                m_PolarPatternProp.Subscribe(ipc,this);
                m_PageShowProp.Subscribe(ipc,this);
                m_FeatureSelectionProp.Subscribe(ipc,this);
                m_FeaturePointerProp.Subscribe(ipc,this);
                m_RadialItemsProp.Subscribe(ipc,this);
                m_ControlModeProp.Subscribe(ipc,this);
                m_BSProvidersProp.Subscribe(ipc,this);
                m_FootstepBoosterProp.Subscribe(ipc,this);
                // Each Set-style property is bound first to a delegate that goes straight to the
                // listener method, skipping this class, and only then registered with the IPC
                // object. The delegate is therefore already in place when the registration
                // completes.
                m_ProductStatusProp.Bind(new ExecuteResp<PRODUCT_STATUS>(m_Listener.OnProductStatusChanged));
                m_ProductStatusProp.Register(ipc);
                m_InvalidFeatureSelProp.Bind(new ExecuteResp<FEATURE_SELECTION>(m_Listener.OnInvalidFeatureChanged));
                m_InvalidFeatureSelProp.Register(ipc);
                m_ProductVolumeProp.Bind(new ExecuteResp<PRODUCT_VOLUME>(m_Listener.OnProductVolumeChanged));
                m_ProductVolumeProp.Register(ipc);
                m_ProductColorProp.Bind(new ExecuteResp<PRODUCT_COLOR>(m_Listener.OnProductColorChanged));
                m_ProductColorProp.Register(ipc);
                m_FeatureAssociationProp.Bind(new ExecuteResp<FEATURE_ASSOCIATION>(m_Listener.OnFeatureAssociationChanged));
                m_FeatureAssociationProp.Register(ipc);
                m_FeatureExcuteSelProp.Bind(new ExecuteResp<FEATURE_EXCUTE>(m_Listener.OnFeatureExcuteChanged));
                m_FeatureExcuteSelProp.Register(ipc);
                // Feature state and paired product info are subscribed after the bound group. They
                // are Notify-style properties on the Service side, so they go through this class's
                // OnChanged members like the others.
                m_FeatureStateProp.Subscribe(ipc,this);
                m_PairedProductInfoProp.Subscribe(ipc,this);
            }
            /// <summary>
            /// Does nothing if Register was never called or Unregister already ran. Otherwise it
            /// releases every property in the reverse of Register's order and then clears the IPC
            /// reference.
            /// </summary>
            public void Unregister()
            {
                if(m_pClientIPC!=null)
                {
                    m_PairedProductInfoProp.Unsubscribe(m_pClientIPC);
                    m_FeatureStateProp.Unsubscribe(m_pClientIPC);
                    // Each bound property is unregistered from the IPC object before its delegate
                    // is unbound, the reverse of Bind then Register.
                    m_FeatureAssociationProp.Unregister(m_pClientIPC);
                    m_FeatureAssociationProp.Unbind();
                    m_FeatureExcuteSelProp.Unregister(m_pClientIPC);
                    m_FeatureExcuteSelProp.Unbind();
                    m_ProductColorProp.Unregister(m_pClientIPC);
                    m_ProductColorProp.Unbind();
                    m_ProductVolumeProp.Unregister(m_pClientIPC);
                    m_ProductVolumeProp.Unbind();
                    m_InvalidFeatureSelProp.Unregister(m_pClientIPC);
                    m_InvalidFeatureSelProp.Unbind();
                    m_ProductStatusProp.Unregister(m_pClientIPC);
                    m_ProductStatusProp.Unbind();
                    m_FootstepBoosterProp.Unsubscribe(m_pClientIPC);
                    m_BSProvidersProp.Unsubscribe(m_pClientIPC);
                    m_ControlModeProp.Unsubscribe(m_pClientIPC);
                    m_RadialItemsProp.Unsubscribe(m_pClientIPC);
                    m_FeaturePointerProp.Unsubscribe(m_pClientIPC);
                    m_FeatureSelectionProp.Unsubscribe(m_pClientIPC);
                    m_PageShowProp.Unsubscribe(m_pClientIPC);
                    m_PolarPatternProp.Unsubscribe(m_pClientIPC);
                    m_AudioVoiceBalanceProp.Unsubscribe(m_pClientIPC);
                    m_BatteryProp.Unsubscribe(m_pClientIPC);
                    m_AAProp.Unsubscribe(m_pClientIPC);
                    m_ANCProp.Unsubscribe(m_pClientIPC);
                    m_MicEqualizerProp.Unsubscribe(m_pClientIPC);
                    m_EqualizerProp.Unsubscribe(m_pClientIPC);
                    m_SidetoneProp.Unsubscribe(m_pClientIPC);
                    m_RenderVolumeProp.Unsubscribe(m_pClientIPC);
                    m_RenderMuteStatusProp.Unsubscribe(m_pClientIPC);
                    m_MicMuteStatusProp.Unsubscribe(m_pClientIPC);
                    m_SpatialSoundModeProp.Unsubscribe(m_pClientIPC);
                    m_MicVolumeProp.Unsubscribe(m_pClientIPC);
                    m_GameChatBalanceProp.Unsubscribe(m_pClientIPC);
                    m_ContentSelProp.Unsubscribe(m_pClientIPC);
                    // Clearing the reference lets a later Register pass its check and makes
                    // OverlayHiden a no-op until then.
                    m_pClientIPC=null;
                }
            }
            /// <summary>
            /// Sends the overlay-hidden flag to the Service, but only while registered. The call is
            /// logged before the value is set.
            /// </summary>
            public void OverlayHiden()
            {
                if(m_pClientIPC!=null)
                {
                    QEDebug.Log.Info("OverlayHiden!");
                    // The value 1 is the only one the Service's hide listener acts on. It then
                    // invokes the callback stored through RegisterOverlayHiden.
                    m_OverlayHideProp.Set(m_pClientIPC,1);
                }
            }
            /// <summary>
            /// Public form of the content-selection handler. The explicit IPropListened member for
            /// the content property forwards here, so both routes reach OnContentSelChanged on the
            /// listener.
            /// </summary>
            public void OnChanged(in OVERLAY_CONTENT value)
            {
                m_Listener.OnContentSelChanged(value);
            }
            /// <summary>
            /// Each explicit member picks the listener method by property type. This matters where
            /// two properties share a payload type, such as mic and render mute or the two
            /// equalizers, because the value alone would not tell them apart.
            /// </summary>
            void IPropListened<OverlayGameChatBalanceProp,PRODUCT_VOICE_BALANCE>.OnChanged(in PRODUCT_VOICE_BALANCE value)
            {
                m_Listener.OnGameChatBalanceChanged(value);
            }
            void IPropListened<OverlayMicVolumeProp,PRODUCT_VOLUME>.OnChanged(in PRODUCT_VOLUME value)
            {
                m_Listener.OnMicVolumeChanged(value);
            }
            void IPropListened<OverlaySpatialSoundModeProp,SPATIAL_SOUND_MODE>.OnChanged(in SPATIAL_SOUND_MODE value)
            {
                m_Listener.OnSpatialSoundModeChanged(value);
            }
            /// <summary>
            /// Mic mute and render mute both carry PRODUCT_MUTE, and they are told apart only by
            /// which interface member receives them.
            /// </summary>
            void IPropListened<OverlayMicMuteStatusProp,PRODUCT_MUTE>.OnChanged(in PRODUCT_MUTE value)
            {
                m_Listener.OnMicMuteStatusChanged(value);
            }
            void IPropListened<OverlayRenderMuteStatusProp,PRODUCT_MUTE>.OnChanged(in PRODUCT_MUTE value)
            {
                m_Listener.OnRenderMuteStatusChanged(value);
            }
            void IPropListened<OverlayFootstepBoosterProp,PRODUCT_FOOTSTEP_BOOSTER>.OnChanged(in PRODUCT_FOOTSTEP_BOOSTER value)
            {
                m_Listener.OnFootstepBoosterChanged(value);
            }
            void IPropListened<OverlayRenderVolumeProp,PRODUCT_VOLUME>.OnChanged(in PRODUCT_VOLUME value)
            {
                m_Listener.OnRenderVolumeChanged(value);
            }
            void IPropListened<OverlaySidetoneProp,PRODUCT_SIDETONE>.OnChanged(in PRODUCT_SIDETONE value)
            {
                m_Listener.OnSidetoneChanged(value);
            }
            void IPropListened<OverlayEqualizerProp,OVERLAY_EQUALIZER>.OnChanged(in OVERLAY_EQUALIZER value)
            {
                m_Listener.OnEqualizerChanged(value);
            }
            void IPropListened<OverlayMicEqualizerProp,OVERLAY_EQUALIZER>.OnChanged(in OVERLAY_EQUALIZER value)
            {
                m_Listener.OnMicEqualizerChanged(value);
            }
            void IPropListened<OverlayANCProp,PRODUCT_AMBIENT>.OnChanged(in PRODUCT_AMBIENT value)
            {
                m_Listener.OnANCChanged(value);
            }
            void IPropListened<OverlayAAProp,PRODUCT_AMBIENT>.OnChanged(in PRODUCT_AMBIENT value)
            {
                m_Listener.OnAAChanged(value);
            }
            /// <summary>
            /// Battery updates reach the listener as OnBatteryStatusChanged, a different name from
            /// the Service's OnBatteryLevelChanged.
            /// </summary>
            void IPropListened<OverlayBatteryProp,BATTERY_STATUS>.OnChanged(in BATTERY_STATUS value)
            {
                m_Listener.OnBatteryStatusChanged(value);
            }
            void IPropListened<OverlayPolarPatternProp,PRODUCT_POLAR_PATTERN>.OnChanged(in PRODUCT_POLAR_PATTERN value)
            {
                m_Listener.OnPolarPatternChanged(value);
            }
            /// <summary>
            /// Shares the PRODUCT_VOICE_BALANCE type with the game/chat balance, and is kept apart
            /// by its property.
            /// </summary>
            void IPropListened<OverlayAudioVoiceBalanceProp,PRODUCT_VOICE_BALANCE>.OnChanged(in PRODUCT_VOICE_BALANCE value)
            {
                m_Listener.OnAudioVoiceBalanceChanged(value);
            }
            void IPropListened<OverlayPageShowProp,OVERLAY_PAGE_SHOW>.OnChanged(in OVERLAY_PAGE_SHOW value)
            {
                m_Listener.OnPageShowChanged(value);
            }
            void IPropListened<OverlayFeatureSelectionProp,FEATURE_SELECTION>.OnChanged(in FEATURE_SELECTION value)
            {
                m_Listener.OnFetureSelectionChanged(value);
            }
            /// <summary>
            /// Feature selection and feature pointer both carry FEATURE_SELECTION and go to
            /// separate listener methods.
            /// </summary>
            void IPropListened<OverlayFeaturePointerProp,FEATURE_SELECTION>.OnChanged(in FEATURE_SELECTION value)
            {
                m_Listener.OnFeaturePointerChanged(value);
            }
            void IPropListened<OverlayRadialItemsProp,RADIAL_ITEMS>.OnChanged(in RADIAL_ITEMS value)
            {
                m_Listener.OnRadialItemsChanged(value);
            }
            void IPropListened<OverlayModeProp,CONTROL_MODE>.OnChanged(in CONTROL_MODE value)
            {
                m_Listener.OnControlModeChanged(value);
            }
            void IPropListened<OverlayBSProvidersProp,BS_PROVIDERS>.OnChanged(in BS_PROVIDERS value)
            {
                m_Listener.OnBSProvidersChanged(value);
            }
            /// <summary>
            /// Values from the feature-state property go to the listener's
            /// OnFeatureAvailabilityChanged.
            /// </summary>
            void IPropListened<OverlayFeatureStateProp,PRODUCT_FEATURE_STATE>.OnChanged(in PRODUCT_FEATURE_STATE value)
            {
                m_Listener.OnFeatureAvailabilityChanged(value);
            }
            void IPropListened<OverlayFeatureAssociationProp,FEATURE_ASSOCIATION>.OnChanged(in FEATURE_ASSOCIATION value)
            {
                m_Listener.OnFeatureAssociationChanged(value);
            }
            void IPropListened<OverlayPairedProductInfoProp,PAIRED_PRODUCT_INFO>.OnChanged(in PAIRED_PRODUCT_INFO value)
            {
                m_Listener.OnPairedProductInfoChanged(value);
            }
            /// <summary>
            /// Forwards to the public OnChanged above instead of calling the listener directly, so
            /// content-selection handling stays in one place.
            /// </summary>
            void IPropListened<OverlayContentSelProp,OVERLAY_CONTENT>.OnChanged(in OVERLAY_CONTENT value)
            {
                this.OnChanged(value);
            }
            /// <summary>
            /// One property client per value. Each is created in the constructor and connected in
            /// Register, either by subscription or by bind and register.
            /// </summary>
            private readonly OverlayContentSelProp.Client m_ContentSelProp;
            private readonly OverlayGameChatBalanceProp.Client m_GameChatBalanceProp;
            private readonly OverlayMicVolumeProp.Client m_MicVolumeProp;
            private readonly OverlayMicMuteStatusProp.Client m_MicMuteStatusProp;
            private readonly OverlayRenderMuteStatusProp.Client m_RenderMuteStatusProp;
            private readonly OverlaySpatialSoundModeProp.Client m_SpatialSoundModeProp;
            private readonly OverlayRenderVolumeProp.Client m_RenderVolumeProp;
            private readonly OverlaySidetoneProp.Client m_SidetoneProp;
            private readonly OverlayEqualizerProp.Client m_EqualizerProp;
            private readonly OverlayMicEqualizerProp.Client m_MicEqualizerProp;
            private readonly OverlayANCProp.Client m_ANCProp;
            private readonly OverlayAAProp.Client m_AAProp;
            private readonly OverlayBatteryProp.Client m_BatteryProp;
            private readonly OverlayAudioVoiceBalanceProp.Client m_AudioVoiceBalanceProp;
            private readonly OverlayPolarPatternProp.Client m_PolarPatternProp;
            private readonly OverlayPageShowProp.Client m_PageShowProp;
            private readonly OverlayFeatureSelectionProp.Client m_FeatureSelectionProp;
            private readonly OverlayFeaturePointerProp.Client m_FeaturePointerProp;
            private readonly OverlayRadialItemsProp.Client m_RadialItemsProp;
            /// <summary>
            /// The hide property client is never subscribed. It is only used to set the hidden flag
            /// in OverlayHiden.
            /// </summary>
            private readonly OverlayHideProp.Client m_OverlayHideProp;
            private readonly OverlayModeProp.Client m_ControlModeProp;
            private readonly OverlayBSProvidersProp.Client m_BSProvidersProp;
            private readonly OverlayProductStatusProp.Client m_ProductStatusProp;
            private readonly OverlayInvalidFeatureSelProp.Client m_InvalidFeatureSelProp;
            private readonly OverlayProductVolumeProp.Client m_ProductVolumeProp;
            private readonly OverlayProductColorProp.Client m_ProductColorProp;
            private readonly OverlayFeatureStateProp.Client m_FeatureStateProp;
            private readonly OverlayFeatureAssociationProp.Client m_FeatureAssociationProp;
            private readonly OverlayFeatureExcuteSelProp.Client m_FeatureExcuteSelProp;
            private readonly OverlayPairedProductInfoProp.Client m_PairedProductInfoProp;
            private readonly OverlayFootstepBoosterProp.Client m_FootstepBoosterProp;
            /// <summary>
            /// The single receiver of every forwarded value. It is fixed at construction and used
            /// both by the OnChanged members and by the delegates bound in Register.
            /// </summary>
            private readonly IOverlayControlListened m_Listener;
            /// <summary>
            /// Set by Register and cleared by Unregister. A non-null value means the property
            /// clients are currently connected.
            /// </summary>
            private ClientIPC? m_pClientIPC;
        }
    }
}
