/*
 * Connects BS devices and software sources to the feature assignments of each BS control (press,
 * long press, rotate, press-rotate) and to a classic or radial control mode. Service reads each
 * assignment from the profile, hands it to a local listener and pushes it over IPC. Client
 * subscribes to the same IPC properties, forwards changes to its own listener and sends edits
 * back. On the backend, Provider holds a device's features and tells each attached controler about
 * online, value and color changes. Controler routes each provider to a per-type ProductControler,
 * whose FeatureControlers track availability, forward actions to the newest provider of a feature,
 * and feed overlay listeners.
 */
#define QE_DEBUG_L1

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QECommon;
using QEService;

using int32_t = System.Int32;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace CrossControl
{
    /// <summary>
    /// Cross Control from Product
    /// </summary>
    public class BSCrossControlFeature
    {
        /// <summary>
        /// 由本地預設化設計的產品
        /// </summary>
        /// <returns>回傳Profile預設值</returns>
        public static CLASSIC_ITEM_CONFIG GetBSControlUserProfileDefaultValue(string productName, BSConrolType type)
        {
            // Builds the profile default for one control slot of one product. This item is the
            // fallback for any product name or control type the switches below do not match. It
            // stays enabled but points at TYPE_EMPTY and NONE, so callers always get a usable
            // config. Unlike the placeholders Service builds for the press split, this one keeps
            // Enable set.
            CLASSIC_ITEM_CONFIG emptyItem = new CLASSIC_ITEM_CONFIG()
                                            {
                                                Enable = (byte)Enabled.ENABLE,
                                                Feature = new BS_FEATURE_INFO()
                                                          {
                                                              ProviderType = BSControlProviderType.TYPE_EMPTY,
                                                              FeatureID = BSControlFeature.NONE,
                                                          },
                                            };

            // Only exact enum values match a case. BS_SHORT_PRESS, BS_NONE and flag combinations
            // such as BS_PRESS | BS_ROTATE all fall to the default arm, which logs a warning and
            // returns emptyItem.
            switch (type)
            {
                //BS_PRESS 預設值為 ON/OFF: Mic On/Off
                case BSConrolType.BS_PRESS:
                    // The product name must equal one of the two literal strings exactly, case
                    // included. A null name matches no case and takes the default arm, where it is
                    // concatenated into the warning text.
                    switch (productName)
                    {
                        // Both product names default BS_PRESS to CAPTURE_MIC_ON_OFF. The only
                        // difference between the two results is the ProviderType, TYPE_Q950 here
                        // and TYPE_Q950X below.
                        case "Q950BaseStation":
                            return new CLASSIC_ITEM_CONFIG()
                                   {
                                       Enable = (byte)Enabled.ENABLE,
                                       Feature = new BS_FEATURE_INFO()
                                                 {
                                                     ProviderType = BSControlProviderType.TYPE_Q950,
                                                     FeatureID    = BSControlFeature.CAPTURE_MIC_ON_OFF,
                                                 },
                                   };

                        case "Q950XBaseStation":
                            return new CLASSIC_ITEM_CONFIG()
                                   {
                                       Enable = (byte)Enabled.ENABLE,
                                       Feature = new BS_FEATURE_INFO()
                                                 {
                                                     ProviderType = BSControlProviderType.TYPE_Q950X,
                                                     FeatureID    = BSControlFeature.CAPTURE_MIC_ON_OFF,
                                                 },
                                   };

                        // Any other name, including one that differs only in case, logs a warning
                        // and gets the empty fallback.
                        default:
                            QEDebug.Log.Warning("Invalid productName :" + productName);
                            return emptyItem;
                    }

                //BS_LONG_PRESS 預設值為 None
                case BSConrolType.BS_LONG_PRESS:
                    // Long press defaults to the empty item for every product name, so there is no
                    // name check and no warning on this path.
                    return emptyItem;

                //BS_ROTATE 預設值為 Volue
                case BSConrolType.BS_ROTATE:
                    // Rotate defaults to RENDER_VOLUME for both known product names, with the same
                    // per-name ProviderType choice as the press case.
                    switch (productName)
                    {
                        case "Q950BaseStation":
                            return new CLASSIC_ITEM_CONFIG()
                                   {
                                       Enable = (byte)Enabled.ENABLE,
                                       Feature = new BS_FEATURE_INFO()
                                                 {
                                                     ProviderType = BSControlProviderType.TYPE_Q950,
                                                     FeatureID    = BSControlFeature.RENDER_VOLUME,
                                                 },
                                   };

                        case "Q950XBaseStation":
                            return new CLASSIC_ITEM_CONFIG()
                                   {
                                       Enable = (byte)Enabled.ENABLE,
                                       Feature = new BS_FEATURE_INFO()
                                                 {
                                                     ProviderType = BSControlProviderType.TYPE_Q950X,
                                                     FeatureID    = BSControlFeature.RENDER_VOLUME,
                                                 },
                                   };

                        default:
                            QEDebug.Log.Warning("Invalid productName :" + productName);
                            return emptyItem;
                    }

                //BS_PRESS_ROTATE 預設值為 GC Balance
                case BSConrolType.BS_PRESS_ROTATE:
                    // Press-rotate defaults to RENDER_GC_BALANCE for both known product names;
                    // unknown names again get the empty item.
                    switch (productName)
                    {
                        case "Q950BaseStation":
                            return new CLASSIC_ITEM_CONFIG()
                                   {
                                       Enable = (byte)Enabled.ENABLE,
                                       Feature = new BS_FEATURE_INFO()
                                                 {
                                                     ProviderType = BSControlProviderType.TYPE_Q950,
                                                     FeatureID    = BSControlFeature.RENDER_GC_BALANCE,
                                                 },
                                   };

                        case "Q950XBaseStation":
                            return new CLASSIC_ITEM_CONFIG()
                                   {
                                       Enable = (byte)Enabled.ENABLE,
                                       Feature = new BS_FEATURE_INFO()
                                                 {
                                                     ProviderType = BSControlProviderType.TYPE_Q950X,
                                                     FeatureID    = BSControlFeature.RENDER_GC_BALANCE,
                                                 },
                                   };

                        default:
                            QEDebug.Log.Warning("Invalid productName :" + productName);
                            return emptyItem;
                    }

                default:
                    // Because BSConrolType is a [Flags] enum, the interpolated value prints
                    // combined flags by name, for example "BS_PRESS, BS_ROTATE".
                    QEDebug.Log.Warning($"Invalid BsControlType :{type}");
                    return emptyItem;
            }
        }

        /*
         * 
         * Common :
         *  定義與前後台共享的 enum, interface
         * 
         */

        /// <summary>
        /// Control Mode
        /// </summary>
        [Flags]
        public enum BSControlMode
        {
            /// <summary>
            /// CLASSIC and RADIAL occupy separate bits, so a single value can hold both. Service
            /// uses CLASSIC as the initial value of the IPC mode property.
            /// </summary>
            CLASSIC = 1 << 0,
            RADIAL  = 1 << 1,
        }

        /// <summary>
        /// Control Type for BS.
        /// </summary>
        [Flags]
        public enum BSConrolType
        {
            /// <summary>
            /// BS_NONE is zero and means no control; every other member is a single bit. Service
            /// and Client act only on single-bit values. BS_SHORT_PRESS has no profile or IPC
            /// property of its own; Service produces it when it splits the press assignment.
            /// </summary>
            BS_NONE         = 0,
            BS_PRESS        = 1 << 0,
            BS_SHORT_PRESS  = 1 << 1,
            BS_LONG_PRESS   = 1 << 2,
            BS_ROTATE       = 1 << 3,
            BS_PRESS_ROTATE = 1 << 4,
        }

        /// <summary>
        /// Basestation Provider type
        /// </summary>
        public enum BSControlProviderType
        {
            /// <summary>
            /// These integers key the ProductControler table in Controler and fill ProviderType in
            /// configs. BSControlProviderMap converts them to and from names. TYPE_EMPTY (0) marks
            /// an unassigned slot.
            /// </summary>
            TYPE_EMPTY           = 0,
            TYPE_MACRO           = 1,
            TYPE_MEDIA           = 2,
            TYPE_Q950            = 3,
            TYPE_Q950X           = 4,
            TYPE_QSTREAM         = 5,
            TYPE_QSTREAM_TALK    = 6,
            TYPE_QSTREAM_STUDIO  = 7,
        }

        /// <summary>
        /// BS Product feature ID.
        /// </summary>
        public enum BSControlFeature
        {
            /// <summary>
            /// IDs are grouped by tens by area: 10 macro, 20s media, 30s render, 40s capture, 50s
            /// other audio controls. NONE (0) is the unassigned feature and keys the only
            /// FeatureControler of EmptyControler.
            /// </summary>
            NONE                   = 0,

            MACRO_CONTROL          = 10,

            MEDIA_PLAY_PAUSE       = 20,
            MEDIA_PREVIOUS_NEXT    = 21,

            RENDER_VOLUME          = 30,
            RENDER_SPATIAL_SWITCH  = 31,
            RENDER_GC_BALANCE      = 32,
            RENDER_EQ_SWITCH       = 33,

            CAPTURE_MIC_GAIN       = 40,
            CAPTURE_MIC_ON_OFF     = 41,
            CAPTURE_EQ_SWITCH      = 42,

            AMBIENT_SOUND_SWITCH   = 50,
            SIDETONE_CONTROL       = 51,
            AUDIO_VOICE_MONITOR    = 52,
            POLAR_PATTERN          = 53,
            /// <summary>
            /// FEATURE_MAX takes the next implicit value, 54, one past POLAR_PATTERN.
            /// </summary>
            FEATURE_MAX,
        };

        /// <summary>
        /// BS Product Control Interface. The delegate class which used by Control node. 
        /// </summary>
        public interface IBSCrossControlListened
        {
            /// <summary>
            /// Both Service and Client call into this interface; every value they get from the
            /// profile or IPC ends up here. The first four members have to be implemented. The last
            /// four have empty default bodies, so an implementer that ignores those properties can
            /// leave them out and the calls do nothing.
            /// </summary>
            public void OnControlModeChanged(in CONTROL_MODE value);

            /// <summary>
            /// Receives a CLASSIC_ITEM that pairs a BSConrolType with its config. One press change
            /// in Service produces two calls, one for BS_PRESS and one for BS_SHORT_PRESS.
            /// </summary>
            public void OnClassicItemChanged(in CLASSIC_ITEM value);

            public void OnRadialItemsChanged(in RADIAL_ITEMS value);

            public void OnClassicMacroSelectionChanged(in STRING value);
            public virtual void OnIsClassicFirstChanged(in byte value) { }
            public virtual void OnIsRadialFirstChanged(in byte   value) { }
            public virtual void OnIsMacroFirstChanged(in byte    value) { }
            /// <summary>
            /// Only Client calls this, from the provider-status IPC property. Service publishes
            /// provider status through SetProviderStatus and does not call its own listener for it.
            /// </summary>
            public virtual void OnProviderStatusChanged(in BS_PROVIDERS value) { }
        }

        /// <summary>
        /// BS Feature service.
        /// </summary>
        public class Service : QECommon.Feature.IFeature
                             , IPropListened<BSControlModeProp, CONTROL_MODE>
                             , IPropListened<BSClassicPressProp, CLASSIC_ITEM_CONFIG>
                             , IPropListened<BSClassicLongPressProp, CLASSIC_ITEM_CONFIG>
                             , IPropListened<BSClassicRotateProp, CLASSIC_ITEM_CONFIG>
                             , IPropListened<BSClassicPressRotateProp, CLASSIC_ITEM_CONFIG>
                             , IPropListened<BSRadialItemsProp, RADIAL_ITEMS>
                             , IPropListened<BSClassicMacroSelectionProp, STRING>
                             , IPropListened<BSIsClassicFirstProp, byte>
                             , IPropListened<BSIsRadialFirstProp, byte>
                             , IPropListened<BSIsMacroFirstProp, byte>
        {
            /// <summary>
            /// Service binds profile storage to IPC. The constructor creates one profile holder
            /// (…Prof) and one IPC property (…Prop.Service) per setting and connects nothing until
            /// Register. Provider status gets a Prop but no Prof, because its value comes in
            /// through SetProviderStatus instead of the profile.
            /// </summary>
            public Service(IProfile profile, MessageOwner messageOwner, ServiceIPC ipc, IBSCrossControlListened listener)
            {
                m_pProfile      = profile;
                m_pMessageOwner = messageOwner;
                m_pServiceIPC   = ipc;
                m_pListener     = listener;

                m_ControlModeProf          = new BSControlModeProf();
                m_ClassicPressProf         = new BSClassicPressProf();
                m_ClassicLongPressProf     = new BSClassicLongPressProf();
                m_ClassicRotateProf        = new BSClassicRotateProf();
                m_ClassicPressRotateProf   = new BSClassicPressRotateProf();
                m_RadialItemsProf          = new BSRadialItemsProf();
                m_ClassiMacroSelectionProf = new BSClassicMacroSelectionProf();
                m_IsClassicFirstProf       = new BSIsClassicFirstProf();
                m_IsRadialFirstProf        = new BSIsRadialFirstProf();
                m_IsMacroFirstProf         = new BSIsMacroFirstProf();

                m_ModeProp               = new BSControlModeProp.Service();
                m_ClassicPressProp       = new BSClassicPressProp.Service();
                m_ClassicLongPressProp   = new BSClassicLongPressProp.Service();
                m_ClassicRotateProp      = new BSClassicRotateProp.Service();
                m_ClassicPressRotateProp = new BSClassicPressRotateProp.Service();
                m_RadialItemsProp        = new BSRadialItemsProp.Service();
                m_ClassiMacroSelectionProp = new BSClassicMacroSelectionProp.Service();
                m_ProviderStatusProp     = new BSProviderStatusProp.Service();
                m_IsClassicFirstProp     = new BSIsClassicFirstProp.Service();
                m_IsRadialFirstProp      = new BSIsRadialFirstProp.Service();
                m_IsMacroFirstProp       = new BSIsMacroFirstProp.Service();
            }

            /// <summary>
            /// Binds the Prof objects that OnProfileStarted later reads, then the IPC properties.
            /// Profile holders are registered before the IPC properties, so each Prop is handed a
            /// Prof that is already registered. The results of the inner Register calls are not
            /// used, and this method returns true in every case.
            /// </summary>
            public bool Register()
            {
                // These four defaults match what GetBSControlUserProfileDefaultValue returns for
                // the TYPE_Q950 product name. A fresh profile therefore starts with mic on/off on
                // press, volume on rotate, GC balance on press-rotate and nothing on long press.
                CLASSIC_ITEM_CONFIG classicPressValue         = new CLASSIC_ITEM_CONFIG()
                                                                {
                                                                    Enable = (byte)Enabled.ENABLE,
                                                                    Feature = new BS_FEATURE_INFO()
                                                                              {
                                                                                  ProviderType = BSControlProviderType.TYPE_Q950,
                                                                                  FeatureID    = BSControlFeature.CAPTURE_MIC_ON_OFF,
                                                                              },
                                                                };
                CLASSIC_ITEM_CONFIG classicEmptyValue         = new CLASSIC_ITEM_CONFIG()
                                                                {
                                                                    Enable = (byte)Enabled.ENABLE,
                                                                    Feature = new BS_FEATURE_INFO()
                                                                              {
                                                                                  ProviderType = BSControlProviderType.TYPE_EMPTY,
                                                                                  FeatureID    = BSControlFeature.NONE,
                                                                              },
                                                                };
                CLASSIC_ITEM_CONFIG classicRotateValue        = new CLASSIC_ITEM_CONFIG()
                                                                {
                                                                    Enable = (byte)Enabled.ENABLE,
                                                                    Feature = new BS_FEATURE_INFO()
                                                                              {
                                                                                  ProviderType = BSControlProviderType.TYPE_Q950,
                                                                                  FeatureID    = BSControlFeature.RENDER_VOLUME,
                                                                              },
                                                                };
                CLASSIC_ITEM_CONFIG classicPressRotateValue   = new CLASSIC_ITEM_CONFIG()
                                                                {
                                                                    Enable = (byte)Enabled.ENABLE,
                                                                    Feature = new BS_FEATURE_INFO()
                                                                              {
                                                                                  ProviderType = BSControlProviderType.TYPE_Q950,
                                                                                  FeatureID    = BSControlFeature.RENDER_GC_BALANCE,
                                                                              },
                                                                };
              
                
                // Each Prof registers with the shared profile, its default value and the handler
                // that runs when the stored value changes. The trailing arguments are the same for
                // every setting.
                m_ControlModeProf.Register(m_pProfile, new CONTROL_MODE(), OnProfileControlModeChanged, false, m_pMessageOwner, true);
                m_ClassicPressProf.Register(m_pProfile, classicPressValue, OnProfileClassicPressChanged, false, m_pMessageOwner, true);
                m_ClassicLongPressProf.Register(m_pProfile, classicEmptyValue, OnProfileClassicLongPressChanged, false, m_pMessageOwner, true);
                m_ClassicRotateProf.Register(m_pProfile, classicRotateValue, OnProfileClassicRotateChanged, false, m_pMessageOwner, true);
                m_ClassicPressRotateProf.Register(m_pProfile, classicPressRotateValue, OnProfileClassicPressRotateChanged, false, m_pMessageOwner, true);
                m_ClassiMacroSelectionProf.Register(m_pProfile, new STRING(), OnProfilClassicMacroSelectionChanged, false, m_pMessageOwner, true);
                m_RadialItemsProf.Register(m_pProfile, new RADIAL_ITEMS(), OnProfilRadialItemsChanged, false, m_pMessageOwner, true);
                // The three "first" flags default to 1 both here and in the IPC properties below.
                m_IsClassicFirstProf.Register(m_pProfile, 1, OnProfilIsClassicFirstChanged, false, m_pMessageOwner, true);
                m_IsRadialFirstProf.Register(m_pProfile, 1, OnProfilIsRadialFirstChanged, false, m_pMessageOwner, true);
                m_IsMacroFirstProf.Register(m_pProfile, 1, OnProfilIsMacroFirstChanged, false, m_pMessageOwner, true);


                // Each IPC property gets the channel, its Prof, this object as the change listener
                // and an initial value. Changes therefore arrive in the explicit IPropListened
                // implementations below. The mode's IPC initial value is CLASSIC, while its
                // profile default is a plain new CONTROL_MODE().
                m_ModeProp.Register(m_pServiceIPC, m_ControlModeProf, this, default, default, new CONTROL_MODE() { Mode = BSControlMode.CLASSIC });
                m_ClassicPressProp.Register(m_pServiceIPC, m_ClassicPressProf, this, default, default, classicPressValue);
                m_ClassicLongPressProp.Register(m_pServiceIPC, m_ClassicLongPressProf, this, default, default, classicEmptyValue);
                m_ClassicRotateProp.Register(m_pServiceIPC, m_ClassicRotateProf, this, default, default, classicRotateValue);
                m_ClassicPressRotateProp.Register(m_pServiceIPC, m_ClassicPressRotateProf, this, default, default, classicPressRotateValue);
                m_ClassiMacroSelectionProp.Register(m_pServiceIPC, m_ClassiMacroSelectionProf, this, default, default, new STRING());
                m_RadialItemsProp.Register(m_pServiceIPC, m_RadialItemsProf, this, default, default, default(RADIAL_ITEMS));
                // Provider status is registered without a Prof and without a listener, only with
                // an empty BS_PROVIDERS that SetProviderStatus later replaces.
                m_ProviderStatusProp.Register(m_pServiceIPC, default, new BS_PROVIDERS());
                m_IsClassicFirstProp.Register(m_pServiceIPC, m_IsClassicFirstProf, this, default, default, 1);
                m_IsRadialFirstProp.Register(m_pServiceIPC, m_IsRadialFirstProf, this, default, default, 1);
                m_IsMacroFirstProp.Register(m_pServiceIPC, m_IsMacroFirstProf, this, default, default, 1);

                return true;
            }

            /// <summary>
            /// Tears down in the reverse order of Register. Every IPC property goes first,
            /// including provider status. The profile holders follow, so no Prop is still
            /// registered while its Prof is being unregistered.
            /// </summary>
            public void Unregister()
            {
                m_IsMacroFirstProp.Unregister(m_pServiceIPC);
                m_IsRadialFirstProp.Unregister(m_pServiceIPC);
                m_IsClassicFirstProp.Unregister(m_pServiceIPC);
                m_ProviderStatusProp.Unregister(m_pServiceIPC);
                m_RadialItemsProp.Unregister(m_pServiceIPC);
                m_ClassiMacroSelectionProp.Unregister(m_pServiceIPC);
                m_ClassicPressRotateProp.Unregister(m_pServiceIPC);
                m_ClassicRotateProp.Unregister(m_pServiceIPC);
                m_ClassicLongPressProp.Unregister(m_pServiceIPC);
                m_ClassicPressProp.Unregister(m_pServiceIPC);
                m_ModeProp.Unregister(m_pServiceIPC);

                m_IsMacroFirstProf.Unregister();
                m_IsRadialFirstProf.Unregister();
                m_IsClassicFirstProf.Unregister();
                m_RadialItemsProf.Unregister();
                m_ClassiMacroSelectionProf.Unregister();
                m_ClassicPressRotateProf.Unregister();
                m_ClassicRotateProf.Unregister();
                m_ClassicLongPressProf.Unregister();
                m_ClassicPressProf.Unregister();
                m_ControlModeProf.Unregister();
            }

            /// <summary>
            /// Replays every stored value through the same handlers used for live profile changes.
            /// The listener and the IPC clients thus start from the profile's current state.
            /// Control mode is sent first and the three "first" flags last.
            /// </summary>
            public void OnProfileStarted()
            {
                CONTROL_MODE controlMode = m_ControlModeProf.Get();
                OnProfileControlModeChanged(controlMode);

                CLASSIC_ITEM_CONFIG classicPress = m_ClassicPressProf.Get();
                OnProfileClassicPressChanged(classicPress);

                CLASSIC_ITEM_CONFIG classicLongPress = m_ClassicLongPressProf.Get();
                OnProfileClassicLongPressChanged(classicLongPress);

                CLASSIC_ITEM_CONFIG classicRotate = m_ClassicRotateProf.Get();
                OnProfileClassicRotateChanged(classicRotate);

                CLASSIC_ITEM_CONFIG classicPressRotate = m_ClassicPressRotateProf.Get();
                OnProfileClassicPressRotateChanged(classicPressRotate);

                STRING classicMacroSelection = m_ClassiMacroSelectionProf.Get();
                OnProfilClassicMacroSelectionChanged(classicMacroSelection);

                RADIAL_ITEMS radialItems = m_RadialItemsProf.Get();
                OnProfilRadialItemsChanged(radialItems);

                byte isClassicFirst = m_IsClassicFirstProf.Get();
                OnProfilIsClassicFirstChanged(isClassicFirst);

                byte isRadialFirst = m_IsRadialFirstProf.Get();
                OnProfilIsRadialFirstChanged(isRadialFirst);

                byte isMacroFirst = m_IsMacroFirstProf.Get();
                OnProfilIsMacroFirstChanged(isMacroFirst);
            }
            /// <summary>
            /// Forwards provider availability to IPC clients only; the local listener is not called
            /// and the profile is not touched.
            /// </summary>
            public void SetProviderStatus(in BS_PROVIDERS providers)
            {
                m_ProviderStatusProp.Notify(providers);
            }

            /*
             * 
             * Profile Changed :
             *  Control(Service) 接收來至 Profile的資料，然後透過 IPC Notify Control(Client)
             * 
             */
            private void OnProfileControlModeChanged(in CONTROL_MODE value)
            {
                // Every profile handler uses the same order: the local listener first, then the
                // IPC Notify. The in-process view therefore changes before remote clients are
                // told.
                m_pListener.OnControlModeChanged(value);
                m_ModeProp.Notify(value);
            }

            private void OnProfileClassicPressChanged(in CLASSIC_ITEM_CONFIG value)
            {
                // Disabled placeholder that clears whichever of the two press slots is not in use
                // for this value.
                CLASSIC_ITEM_CONFIG emptyValue = new CLASSIC_ITEM_CONFIG()
                                                 {
                                                     Enable = (byte)Enabled.DISABLE,
                                                     Feature = new BS_FEATURE_INFO()
                                                               {
                                                                   ProviderType = BSControlProviderType.TYPE_EMPTY,
                                                                   FeatureID    = BSControlFeature.NONE,
                                                               },
                                                 };
                // The single stored press setting drives two listener slots. A TYPE_MACRO value
                // goes to BS_PRESS and BS_SHORT_PRESS is cleared. Any other value, such as a
                // TYPE_Q950 mic on/off, goes to BS_SHORT_PRESS and BS_PRESS is cleared. The
                // clearing call always comes before the assigning call.
                if(value.Feature.ProviderType == BSControlProviderType.TYPE_MACRO)
                {
                    m_pListener.OnClassicItemChanged(new(BSConrolType.BS_SHORT_PRESS, emptyValue));
                    m_pListener.OnClassicItemChanged(new(BSConrolType.BS_PRESS, value));
                }
                else
                {
                    m_pListener.OnClassicItemChanged(new(BSConrolType.BS_PRESS, emptyValue));
                    m_pListener.OnClassicItemChanged(new(BSConrolType.BS_SHORT_PRESS, value));
                }

                // IPC clients get the unsplit value on the press property; Client reports it as
                // BS_PRESS whatever its provider type.
                m_ClassicPressProp.Notify(value);
            }

            private void OnProfileClassicLongPressChanged(in CLASSIC_ITEM_CONFIG value)
            {
                // Long press, rotate and press-rotate need no split: each goes to the listener
                // under its own control type and then out over IPC.
                m_pListener.OnClassicItemChanged(new(BSConrolType.BS_LONG_PRESS, value));
                m_ClassicLongPressProp.Notify(value);
            }

            private void OnProfileClassicRotateChanged(in CLASSIC_ITEM_CONFIG value)
            {
                m_pListener.OnClassicItemChanged(new(BSConrolType.BS_ROTATE, value));
                m_ClassicRotateProp.Notify(value);
            }

            private void OnProfileClassicPressRotateChanged(in CLASSIC_ITEM_CONFIG value)
            {
                m_pListener.OnClassicItemChanged(new(BSConrolType.BS_PRESS_ROTATE, value));
                m_ClassicPressRotateProp.Notify(value);
            }

            private void OnProfilRadialItemsChanged(in RADIAL_ITEMS value)
            {
                // Radial items pass through unchanged, first to the listener and then to IPC.
                m_pListener.OnRadialItemsChanged(value);
                m_RadialItemsProp.Notify(value);
            }

            private void OnProfilClassicMacroSelectionChanged(in STRING value)
            {
                // The macro name is forwarded as the STRING wrapper the profile stores; no
                // validation is done here.
                m_pListener.OnClassicMacroSelectionChanged(value);
                m_ClassiMacroSelectionProp.Notify(value);
            }

            private void OnProfilIsClassicFirstChanged(in byte value)
            {
                // The three "first" flags are plain bytes (profile default 1) forwarded in the
                // same listener-then-IPC order.
                m_pListener.OnIsClassicFirstChanged(value);
                m_IsClassicFirstProp.Notify(value);
            }

            private void OnProfilIsRadialFirstChanged(in byte value)
            {
                m_pListener.OnIsRadialFirstChanged(value);
                m_IsRadialFirstProp.Notify(value);
            }

            private void OnProfilIsMacroFirstChanged(in byte value)
            {
                m_pListener.OnIsMacroFirstChanged(value);
                m_IsMacroFirstProp.Notify(value);
            }

            /*
             * 
             * IPC Changed :
             *  Control(Client) 接收來至 Control(Service)的通知，但不回應
             * 
             */
            void IPropListened<BSControlModeProp, CONTROL_MODE>.OnChanged(in CONTROL_MODE value)
            {
                // Unlike the profile handlers, these IPC handlers only call the local listener.
                // They neither call Notify nor write the profile, so an incoming change is not
                // sent back out from here.
                m_pListener.OnControlModeChanged(value);
            }

            void IPropListened<BSClassicPressProp, CLASSIC_ITEM_CONFIG>.OnChanged(in CLASSIC_ITEM_CONFIG value)
            {
                // Applies the same macro versus short-press split as OnProfileClassicPressChanged,
                // to press values that arrive over IPC. Nothing is re-notified or stored.
                if(value.Feature.ProviderType == BSControlProviderType.TYPE_MACRO)
                {
                    CLASSIC_ITEM_CONFIG emptyValue = new CLASSIC_ITEM_CONFIG()
                                                           {
                                                               Enable = (byte)Enabled.DISABLE,
                                                               Feature = new BS_FEATURE_INFO()
                                                                         {
                                                                             ProviderType = BSControlProviderType.TYPE_EMPTY,
                                                                             FeatureID    = BSControlFeature.NONE,
                                                                         },
                                                           };
                    m_pListener.OnClassicItemChanged(new(BSConrolType.BS_SHORT_PRESS, emptyValue));
                    m_pListener.OnClassicItemChanged(new(BSConrolType.BS_PRESS, value));
                }
                else
                {
                    CLASSIC_ITEM_CONFIG emptyValue = new CLASSIC_ITEM_CONFIG()
                                           {
                                               Enable = (byte)Enabled.DISABLE,
                                               Feature = new BS_FEATURE_INFO()
                                                         {
                                                             ProviderType = BSControlProviderType.TYPE_EMPTY,
                                                             FeatureID    = BSControlFeature.NONE,
                                                         },
                                           };
                    m_pListener.OnClassicItemChanged(new(BSConrolType.BS_PRESS, emptyValue));
                    m_pListener.OnClassicItemChanged(new(BSConrolType.BS_SHORT_PRESS, value));
                }

                
            }

            void IPropListened<BSClassicLongPressProp, CLASSIC_ITEM_CONFIG>.OnChanged(in CLASSIC_ITEM_CONFIG value)
            {
                // Long press, rotate and press-rotate arriving over IPC are forwarded under their
                // own control type with no translation.
                m_pListener.OnClassicItemChanged(new(BSConrolType.BS_LONG_PRESS, value));
            }

            void IPropListened<BSClassicRotateProp, CLASSIC_ITEM_CONFIG>.OnChanged(in CLASSIC_ITEM_CONFIG value)
            {
                m_pListener.OnClassicItemChanged(new(BSConrolType.BS_ROTATE, value));
            }

            void IPropListened<BSClassicPressRotateProp, CLASSIC_ITEM_CONFIG>.OnChanged(in CLASSIC_ITEM_CONFIG value)
            {
                m_pListener.OnClassicItemChanged(new(BSConrolType.BS_PRESS_ROTATE, value));
            }

            void IPropListened<BSRadialItemsProp, RADIAL_ITEMS>.OnChanged(in RADIAL_ITEMS value)
            {
                // Radial items, macro selection and the three flags are forwarded to the listener
                // as received.
                m_pListener.OnRadialItemsChanged(value);
            }

            void IPropListened<BSClassicMacroSelectionProp, STRING>.OnChanged(in STRING value)
            {
                m_pListener.OnClassicMacroSelectionChanged(value);
            }

            void IPropListened<BSIsClassicFirstProp, byte>.OnChanged(in byte value)
            {
                m_pListener.OnIsClassicFirstChanged(value);
            }

            void IPropListened<BSIsRadialFirstProp, byte>.OnChanged(in byte value)
            {
                m_pListener.OnIsRadialFirstChanged(value);
            }

            void IPropListened<BSIsMacroFirstProp, byte>.OnChanged(in byte value)
            {
                m_pListener.OnIsMacroFirstChanged(value);
            }

            /// <summary>
            /// The profile, message owner and IPC channel are used only by Register and Unregister;
            /// the listener receives every change, whether it comes from the profile or from IPC.
            /// </summary>
            private IProfile                 m_pProfile;
            private MessageOwner             m_pMessageOwner;
            private ServiceIPC               m_pServiceIPC;
            private IBSCrossControlListened  m_pListener;

            /*
             * 
             * Profile List :
             *  this service have these Profile
             * 
             */
            private readonly BSControlModeProf          m_ControlModeProf;
            /// <summary>
            /// One profile holder per stored setting; OnProfileStarted reads these and replays
            /// their values.
            /// </summary>
            private readonly BSClassicPressProf         m_ClassicPressProf;
            private readonly BSClassicLongPressProf     m_ClassicLongPressProf;
            private readonly BSClassicRotateProf        m_ClassicRotateProf;
            private readonly BSClassicPressRotateProf   m_ClassicPressRotateProf;
            private readonly BSRadialItemsProf          m_RadialItemsProf;
            private readonly BSClassicMacroSelectionProf m_ClassiMacroSelectionProf;
            private readonly BSIsClassicFirstProf       m_IsClassicFirstProf;
            private readonly BSIsRadialFirstProf        m_IsRadialFirstProf;
            private readonly BSIsMacroFirstProf         m_IsMacroFirstProf;

            /*
             * 
             * Property List :
             *  IPC drequest proterty data, and set message.
             * 
             */
            private readonly BSControlModeProp.Service      m_ModeProp;
            /// <summary>
            /// IPC properties mirror the Prof list one to one, plus m_ProviderStatusProp, which has
            /// no profile counterpart.
            /// </summary>
            private readonly BSClassicPressProp.Service     m_ClassicPressProp;
            private readonly BSClassicLongPressProp.Service m_ClassicLongPressProp;
            private readonly BSClassicRotateProp.Service    m_ClassicRotateProp;
            private readonly BSClassicPressRotateProp.Service     m_ClassicPressRotateProp;
            private readonly BSRadialItemsProp.Service      m_RadialItemsProp;
            private readonly BSClassicMacroSelectionProp.Service m_ClassiMacroSelectionProp;
            private readonly BSProviderStatusProp.Service   m_ProviderStatusProp;
            private readonly BSIsClassicFirstProp.Service   m_IsClassicFirstProp;
            private readonly BSIsRadialFirstProp.Service    m_IsRadialFirstProp;
            private readonly BSIsMacroFirstProp.Service     m_IsMacroFirstProp;

        }

        /// <summary>
        /// BS Product feature class.
        /// </summary>
        public class Client : IPropListened<BSControlModeProp, CONTROL_MODE>
                            , IPropListened<BSClassicPressProp, CLASSIC_ITEM_CONFIG>
                            , IPropListened<BSClassicLongPressProp, CLASSIC_ITEM_CONFIG>
                            , IPropListened<BSClassicRotateProp, CLASSIC_ITEM_CONFIG>
                            , IPropListened<BSClassicPressRotateProp, CLASSIC_ITEM_CONFIG>
                            , IPropListened<BSRadialItemsProp, RADIAL_ITEMS>
                            , IPropListened<BSClassicMacroSelectionProp, STRING>
                            , IPropListened<BSProviderStatusProp, BS_PROVIDERS>
                            , IPropListened<BSIsClassicFirstProp, byte>
                            , IPropListened<BSIsRadialFirstProp, byte>
                            , IPropListened<BSIsMacroFirstProp, byte>
        {
            /// <summary>
            /// Client mirrors Service across IPC. It subscribes to eleven properties, provider
            /// status included, and forwards each change to its listener. Its setters send values
            /// back through the IPC properties and do nothing until Register has supplied a
            /// ClientIPC.
            /// </summary>
            public Client(IBSCrossControlListened listener)
            {
                m_ModeProp               = new BSControlModeProp.Client();
                m_ClassicPressProp       = new BSClassicPressProp.Client();
                m_ClassicLongPressProp   = new BSClassicLongPressProp.Client();
                m_ClassicRotateProp      = new BSClassicRotateProp.Client();
                m_SClassicPressRotateProp = new BSClassicPressRotateProp.Client();
                m_RadialItemsProp        = new BSRadialItemsProp.Client();
                m_ClassiMacroSelectionProp = new BSClassicMacroSelectionProp.Client();
                m_ProviderStatusProp     = new BSProviderStatusProp.Client();
                m_IsClassicFirstProp     = new BSIsClassicFirstProp.Client();
                m_IsRadialFirstProp      = new BSIsRadialFirstProp.Client();
                m_IsMacroFirstProp       = new BSIsMacroFirstProp.Client();

                m_pListener = listener;
            }

            public void Register(ClientIPC ipc)
            {
                // The Verify requires that no channel is held yet, so Register can run only once
                // between Unregister calls.
                QEDebug.QE.Verify(m_pClientIPC == null);
                m_pClientIPC = ipc;
            
                // Passing this as the subscriber routes each property's changes to the matching
                // explicit OnChanged implementation below.
                m_ModeProp.Subscribe(m_pClientIPC, this);
                m_ClassicPressProp.Subscribe(m_pClientIPC, this);
                m_ClassicLongPressProp.Subscribe(m_pClientIPC, this);
                m_ClassicRotateProp.Subscribe(m_pClientIPC, this);
                m_SClassicPressRotateProp.Subscribe(m_pClientIPC, this);
                m_RadialItemsProp.Subscribe(m_pClientIPC, this);
                m_ClassiMacroSelectionProp.Subscribe(m_pClientIPC, this);
                m_ProviderStatusProp.Subscribe(m_pClientIPC, this);
                m_IsClassicFirstProp.Subscribe(m_pClientIPC, this);
                m_IsRadialFirstProp.Subscribe(m_pClientIPC, this);
                m_IsMacroFirstProp.Subscribe(m_pClientIPC, this);
            }

            public void Unregister()
            {
                // Does nothing when not registered. Clearing m_pClientIPC at the end lets Register
                // run again and turns every setter into a no-op until then.
                if(m_pClientIPC != null)
                {
                    m_IsMacroFirstProp.Unsubscribe(m_pClientIPC);
                    m_IsRadialFirstProp.Unsubscribe(m_pClientIPC);
                    m_IsClassicFirstProp.Unsubscribe(m_pClientIPC);
                    m_ModeProp.Unsubscribe(m_pClientIPC);
                    m_ClassicPressProp.Unsubscribe(m_pClientIPC);
                    m_ClassicLongPressProp.Unsubscribe(m_pClientIPC);
                    m_ClassicRotateProp.Unsubscribe(m_pClientIPC);
                    m_SClassicPressRotateProp.Unsubscribe(m_pClientIPC);
                    m_RadialItemsProp.Unsubscribe(m_pClientIPC);
                    m_ClassiMacroSelectionProp.Unsubscribe(m_pClientIPC);
                    m_ProviderStatusProp.Unsubscribe(m_pClientIPC);
                    
                    m_pClientIPC = null;
                }
            }

            /// <summary>
            /// Sends the mode toward the service side. No local state changes here; the listener is
            /// called only from the OnChanged handlers below.
            /// </summary>
            public void SetControlMode(in CONTROL_MODE value)
            {
                if(m_pClientIPC != null)
                {
                    m_ModeProp.Set(m_pClientIPC, value);
                }
            }

            /// <summary>
            /// Routes a classic item to the IPC property for its ControlType. Only BS_PRESS,
            /// BS_LONG_PRESS, BS_ROTATE and BS_PRESS_ROTATE are accepted. BS_SHORT_PRESS, BS_NONE
            /// and flag combinations are logged as errors and dropped. A press config is sent as
            /// BS_PRESS, and the service side splits it by provider type.
            /// </summary>
            public void SetClassicItem(in CLASSIC_ITEM value)
            {
                switch (value.ControlType)
                {
                    case BSConrolType.BS_PRESS:
                    {
                        SetClassicPress(in value.Config);
                        break;
                    }
                    case BSConrolType.BS_LONG_PRESS:
                    {
                        SetClassicLongPress(in value.Config);
                        break;
                    }
                    case BSConrolType.BS_ROTATE:
                    {
                        SetClassicRotate(in value.Config);
                        break;
                    }
                    case BSConrolType.BS_PRESS_ROTATE:
                    {
                        SetClassicPressRotate(in value.Config);
                        break;
                    }
                    default:
                        QEDebug.Log.Error(
                            $"Unsupported control type {value.ControlType} for classic item.");
                        break;
                }
                    
            }

            /// <summary>
            /// Takes the STRING by value, unlike the in-parameters of the other setters. It is sent
            /// unchanged, and the channel check matches every other setter.
            /// </summary>
            public void SetMacroSelection(STRING  value)
            {
                if(m_pClientIPC != null)
                {
                    m_ClassiMacroSelectionProp.Set(m_pClientIPC, value);
                }
            }
            

            public void SetRadialItems(in RADIAL_ITEMS value)
            {
                if(m_pClientIPC != null)
                {
                    m_RadialItemsProp.Set(m_pClientIPC, value);
                }
            }

            /// <summary>
            /// The four per-slot setters stay private so that every classic change goes through the
            /// ControlType dispatch in SetClassicItem.
            /// </summary>
            private void SetClassicPress(in CLASSIC_ITEM_CONFIG value)
            {
                if(m_pClientIPC != null)
                {
                    m_ClassicPressProp.Set(m_pClientIPC, value);
                }
            }

            private void SetClassicLongPress(in CLASSIC_ITEM_CONFIG value)
            {
                if(m_pClientIPC != null)
                {
                    m_ClassicLongPressProp.Set(m_pClientIPC, value);
                }
            }

            private void SetClassicRotate(in CLASSIC_ITEM_CONFIG value)
            {
                if(m_pClientIPC != null)
                {
                    m_ClassicRotateProp.Set(m_pClientIPC, value);
                }
            }

            private void SetClassicPressRotate(in CLASSIC_ITEM_CONFIG value)
            {
                if(m_pClientIPC != null)
                {
                    m_SClassicPressRotateProp.Set(m_pClientIPC, value);
                }
            }

            /// <summary>
            /// The three flag setters send a raw byte. Service uses 1 as the initial value; this
            /// side applies no range check.
            /// </summary>
            public void SetIsClassicFirst(byte value)
            {
                if(m_pClientIPC != null)
                {
                    m_IsClassicFirstProp.Set(m_pClientIPC, value);
                }
            }
            
            public void SetIsRadialFirst(byte value)
            {
                if(m_pClientIPC != null)
                {
                    m_IsRadialFirstProp.Set(m_pClientIPC, value);
                }
            }
            public void SetIsMacroFirst(byte value)
            {
                if(m_pClientIPC != null)
                {
                    m_IsMacroFirstProp.Set(m_pClientIPC, value);
                }
            }

            void IPropListened<BSControlModeProp, CONTROL_MODE>.OnChanged(in CONTROL_MODE value)
            {
                // Client-side handlers turn each IPC property into one listener call.
                m_pListener.OnControlModeChanged(value);
            }

            void IPropListened<BSClassicPressProp, CLASSIC_ITEM_CONFIG>.OnChanged(in CLASSIC_ITEM_CONFIG value)
            {
                // Press is always reported as BS_PRESS here, without the macro versus short-press
                // split that Service applies.
                m_pListener.OnClassicItemChanged(new(BSConrolType.BS_PRESS, value));
            }

            void IPropListened<BSClassicLongPressProp, CLASSIC_ITEM_CONFIG>.OnChanged(in CLASSIC_ITEM_CONFIG value)
            {
                m_pListener.OnClassicItemChanged(new(BSConrolType.BS_LONG_PRESS, value));
            }

            void IPropListened<BSClassicRotateProp, CLASSIC_ITEM_CONFIG>.OnChanged(in CLASSIC_ITEM_CONFIG value)
            {
                m_pListener.OnClassicItemChanged(new(BSConrolType.BS_ROTATE, value));
            }

            void IPropListened<BSClassicPressRotateProp, CLASSIC_ITEM_CONFIG>.OnChanged(in CLASSIC_ITEM_CONFIG value)
            {
                m_pListener.OnClassicItemChanged(new(BSConrolType.BS_PRESS_ROTATE, value));
            }

            void IPropListened<BSRadialItemsProp, RADIAL_ITEMS>.OnChanged(in RADIAL_ITEMS value)
            {
                m_pListener.OnRadialItemsChanged(value);
            }

            void IPropListened<BSClassicMacroSelectionProp, STRING>.OnChanged(in STRING  value)
            {
                m_pListener.OnClassicMacroSelectionChanged(value);
            }

            void IPropListened<BSProviderStatusProp, BS_PROVIDERS>.OnChanged(in BS_PROVIDERS value)
            {
                // Only Client forwards provider status; this is the one listener member that
                // Service never calls.
                m_pListener.OnProviderStatusChanged(value);
            }

            void IPropListened<BSIsClassicFirstProp, byte>.OnChanged(in byte value)
            {
                m_pListener.OnIsClassicFirstChanged(value);
            }
            void IPropListened<BSIsRadialFirstProp, byte>.OnChanged(in byte value)
            {
                m_pListener.OnIsRadialFirstChanged(value);
            }
            void IPropListened<BSIsMacroFirstProp, byte>.OnChanged(in byte value)
            {
                m_pListener.OnIsMacroFirstChanged(value);
            }
            private readonly BSControlModeProp.Client       m_ModeProp;
            private readonly BSClassicPressProp.Client      m_ClassicPressProp;
            private readonly BSClassicLongPressProp.Client  m_ClassicLongPressProp;
            private readonly BSClassicRotateProp.Client     m_ClassicRotateProp;
            private readonly BSClassicPressRotateProp.Client      m_SClassicPressRotateProp;
            private readonly BSRadialItemsProp.Client       m_RadialItemsProp;
            private readonly BSClassicMacroSelectionProp.Client    m_ClassiMacroSelectionProp;
            private readonly BSProviderStatusProp.Client    m_ProviderStatusProp;
            private readonly BSIsClassicFirstProp.Client    m_IsClassicFirstProp;
            private readonly BSIsRadialFirstProp.Client     m_IsRadialFirstProp;
            private readonly BSIsMacroFirstProp.Client      m_IsMacroFirstProp;

            /// <summary>
            /// Set once in the constructor; every OnChanged handler calls it without a null check.
            /// </summary>
            private IBSCrossControlListened m_pListener;

            /// <summary>
            /// Null until Register and again after Unregister; every setter checks it before
            /// touching IPC.
            /// </summary>
            private ClientIPC m_pClientIPC;
        }

        /*
         * 
         * Backend 
         * 
         */

        /// <summary>
        /// BS feature switch : Previous or Next effect.
        /// </summary>
        public enum BSFeatureSwitch
        {
            /// <summary>
            /// Direction selector for previous/next features: PREVIOUS is 0 and NEXT is 1.
            /// </summary>
            PREVIOUS = 0,
            NEXT     = 1,
        }

        /// <summary>
        /// BS Feature interface.
        /// All BS feature need inherited this class.
        /// Using FeatureID to notify controler.
        /// </summary>
        public interface IFeatureProvider
        {
            /// <summary>
            /// 對應 QEControl 之 OnTouch。
            /// </summary>
            /// <param name="value">
            /// -1 : Slider Touch Down.
            /// 0 : Slider Touch Up or long time change.
            /// >0 : Slider is changed right away.
            /// </param>
            /// <param name="bAction">Forcefully trriger validation.</param>
            public void OnCrossControlAction(int value, bool bAction = true);

            /// <summary>
            /// Overlay listeners registered here receive FEATURE_SELECTION updates from
            /// Feature.OnActionProcessing. FeatureControler keeps its listener registered only on
            /// the newest provider of a feature.
            /// </summary>
            public void OnRegisterOverlayNotify(QECommon.Feature.IOverlayControlPropertyListened listener);

            public void OnUnregisterOverlayNotify(QECommon.Feature.IOverlayControlPropertyListened listener);

            /// <summary>
            /// The returned ID is the key under which Provider stores the feature and under which
            /// ProductControler looks up its FeatureControler.
            /// </summary>
            public  BSControlFeature GetFeatureType();
            
            /// <summary>
            /// Availability feeds FeatureControler's Ready state, which holds only while every
            /// provider of that feature is available. The callbacks fire on each change so that
            /// state can be recomputed.
            /// </summary>
            public bool IsAvailable();
            public void RegisterAvailabilityChangedCallback(Action<IFeatureProvider> onChanged);
            public void UnregisterAvailabilityChangedCallback(Action<IFeatureProvider> onChanged);
        }

        /// <summary>
        /// BS provider interface.
        /// All BS device need implement this class.
        /// </summary>
        public interface IBSCrossControlProvider : ICrossControlProvider
        {
            /// <summary>
            /// The provider type selects the ProductControler in Controler. The feature list, value
            /// and color are read when the provider goes online or reports a change.
            /// </summary>
            public BSControlProviderType GetProviderType();

            public SortedList<BSControlFeature, IFeatureProvider> GetFeatures();
            public float GetValue();
            public byte GetColor();
        }

        /// <summary>base station provider.</summary>
        public class Provider : CrossControlProvider
                              , IBSCrossControlProvider
                              , QEService.Feature.IProductFeature
                              , QECommon.Feature.IFeature
        {
            #region Features
            /// <summary>
            /// Feature provider base class.
            /// </summary>
            public abstract class Feature : IFeatureProvider
            {
                /// <summary>
                /// Feature is the base for one feature of a provider. The owning Provider may be
                /// null; then the type is TYPE_EMPTY, and the feature neither registers with a
                /// provider nor notifies overlay listeners. Each feature starts available, with no
                /// listeners and no timers; the timers are created only in OnFeatureRegister.
                /// </summary>
                protected Feature(BSControlFeature id, BSCrossControlFeature.Provider pProvider)
                {
                    m_pBSProvider = pProvider;
                    m_ProviderType = pProvider?.GetProviderType() ?? BSControlProviderType.TYPE_EMPTY;
                    m_FeatureID    = id;

                    m_bAvailable = true;
                    m_NotifyListeners = new();
                    m_RotationLock = new();
                }

                public abstract void OnCrossControlAction(int value, bool bAction);

                /// <summary>
                /// Creates both one-shot timers and then adds this feature to the provider's
                /// feature table. A second call trips the Verify because the debounce timer already
                /// exists. An override has to call the base to get the timers and the registration.
                /// </summary>
                protected virtual void OnFeatureRegister()
                {
                    QEDebug.QE.Verify(m_pRotationDebounceTimer == null, "Rotation debounce timer should be initialized only once.");
                    m_pRotationDebounceTimer = new()
                                               {
                                                   Interval = ROTATION_DEBOUNCE_MS,
                                                   AutoReset = false,
                                               };
                    // AutoReset is false, so each Start gives one Elapsed after the interval.
                    // IsValidAction restarts the timer on each step that stays under the
                    // threshold, so it fires 1000 ms after the last such step.
                    m_pRotationDebounceTimer.Elapsed += OnRotationResetTimeout;

                    m_pRotationDelayTimer = new()
                                               {
                                                   Interval = ROTATION_DELAY_MS,
                                                   AutoReset = false,
                                               };
                    // The base class never starts the 400 ms delay timer. Subclasses drive it
                    // through ResetDelayAction and StopDelayAction and react in OnDelayAction.
                    m_pRotationDelayTimer.Elapsed += OnRotationDelayTimeout;

                    m_pBSProvider?.OnFeatureRegister(this);
                }

                /// <summary>
                /// Stops, unhooks and disposes each timer, then sets it to null so a later
                /// OnFeatureRegister can create fresh ones. The null checks make repeat calls, or a
                /// call with no prior register, skip that work. The provider entry is removed last.
                /// </summary>
                protected virtual void OnFeatureUnregister()
                {
                    if(m_pRotationDebounceTimer != null)
                    {
                        m_pRotationDebounceTimer.Stop();
                        m_pRotationDebounceTimer.Elapsed -= OnRotationResetTimeout;
                        m_pRotationDebounceTimer.Dispose();
                        m_pRotationDebounceTimer = null;
                    }

                    if(m_pRotationDelayTimer != null)
                    {
                        m_pRotationDelayTimer.Stop();
                        m_pRotationDelayTimer.Elapsed -= OnRotationDelayTimeout;
                        m_pRotationDelayTimer.Dispose();
                        m_pRotationDelayTimer = null;
                    }

                    m_pBSProvider?.OnFeatureUnregister(this);
                }

                #region IFeatureProvider interface
                public BSControlFeature GetFeatureType()
                {
                    return m_FeatureID;
                }

                public virtual void OnRegisterOverlayNotify(QECommon.Feature.IOverlayControlPropertyListened listener)
                {
                    // The lock guards against the iteration in OnActionProcessing. List.Add
                    // accepts the same listener twice, and each copy is then called; Remove takes
                    // out one occurrence.
                    lock (m_NotifyListeners)
                    {
                        m_NotifyListeners.Add(listener);
                    }
                }

                public virtual void OnUnregisterOverlayNotify(QECommon.Feature.IOverlayControlPropertyListened listener)
                {
                    lock (m_NotifyListeners)
                    {
                        m_NotifyListeners.Remove(listener);
                    }
                }
                #endregion

                /// <summary>
                /// 檢查輸入值進行校正。
                /// </summary>
                /// <param name="value">
                /// -1：按下觸發。
                /// 0：放開觸發；自檢時也會觸發。
                /// 其他值：校正後檢驗是否有觸發行為。
                /// </param>
                public virtual bool IsValidAction(int value)
                {
                    // 收到放開通知，立即進行處理
                    if (value == 0)
                    {
                        // Release (0) clears the accumulated count and stops both timers. It
                        // always counts as a valid action, even if no step came before.
                        lock (m_RotationLock)
                        {
                            m_RotationCount = 0;
                            m_pRotationDebounceTimer?.Stop();
                            m_pRotationDelayTimer?.Stop();
                        }
                        return true;
                    }
                    // 收到一般通知
                    else
                    {
                        lock (m_RotationLock)
                        {
                            // 借由設定緩衝，來校正因為設備硬體晃動產生的 旋轉正反跳動
                            m_pRotationDebounceTimer?.Stop();
                            // A step opposite to the running direction replaces the count instead
                            // of adding to it. For example, +1 followed by -1 gives -1, not 0, so
                            // hardware jitter cannot cancel itself into a spurious zero.
                            if (m_RotationCount != 0 && ((m_RotationCount > 0) != (value > 0)))
                            {
                                m_RotationCount = value;
                            }
                            else
                            {
                                m_RotationCount += value;
                            }

                            // 介於週期內則觸發延遲等待延遲的時間
                            if (Math.Abs(m_RotationCount) < ROTATION_THRESHOLD)
                            {
                                // Below the threshold of 2, the step is only previewed: the
                                // debounce timer restarts, listeners get the running count and the
                                // method returns false. From 0, +1 gives count 1, a preview of 1
                                // and false. A second +1 gives 2, which clears the count and
                                // returns true. A single step of 3 returns true at once.
                                m_pRotationDebounceTimer?.Start();
                                OnActionProcessing(m_RotationCount);
                            }
                            else
                            {
                                // Reaching the threshold consumes the count, so the next step
                                // starts again from zero and no preview is sent for it.
                                m_RotationCount = 0;
                                return true;
                            }
                        }
                    }

                    return false;
                }
#pragma warning disable CS8604 // Possible null reference argument.
                /// <summary>
                /// Sends the running count as a FEATURE_SELECTION to every overlay listener on this
                /// feature. The provider type is read from the provider at send time, not from
                /// m_ProviderType. Listeners run inside the list lock, so a listener registering
                /// from another thread waits until the loop ends.
                /// </summary>
                protected virtual void OnActionProcessing(int value)
                {
                    if (m_pBSProvider != null)
                    {
                        FEATURE_SELECTION selection = new()
                                                      {
                                                          ProviderType  = m_pBSProvider.GetProviderType(),
                                                          Feature = m_FeatureID,
                                                          Value = value,
                                                      };

                        lock (m_NotifyListeners)
                        {
                            foreach (var v in m_NotifyListeners)
                            {
                                v.OnFeaturePointerChanged(selection);
                            }
                        }
                    }
                }
#pragma warning restore CS8604

                /// <summary>
                /// 連續轉動超過負擔時，執行防卡頓動作
                /// </summary>
                protected virtual void OnActionTimeout()
                {
                }

                /// <summary>
                /// Hook for the 400 ms delay timer; it runs on the timer's thread-pool thread and
                /// is empty by default.
                /// </summary>
                protected virtual void OnDelayAction()
                {
                }

                /// <summary>
                /// Runs on a thread-pool thread once no sub-threshold step has arrived for 1000 ms.
                /// The count is cleared under the rotation lock, and OnActionTimeout is called
                /// after the lock is released.
                /// </summary>
                private void OnRotationResetTimeout(object? sender, ElapsedEventArgs e)
                {
                    lock (m_RotationLock)
                    {
                        m_RotationCount = 0;
                    }
                    OnActionTimeout();
                }

                private void OnRotationDelayTimeout(object? sender, ElapsedEventArgs e)
                {
                    OnDelayAction();
                }

                protected void StopDelayAction()
                {
                    // Cancels a pending delay. Calling it when no delay is running, or before
                    // OnFeatureRegister, does nothing.
                    m_pRotationDelayTimer?.Stop();
                }

                protected void ResetDelayAction()
                {
                    // Stop then Start restarts the full 400 ms, so repeated calls keep pushing
                    // OnDelayAction back until they stop.
                    m_pRotationDelayTimer?.Stop();
                    m_pRotationDelayTimer?.Start();
                }

                protected bool IsDelayRunning()
                {
                    // For a one-shot timer, Enabled stays true from Start until its Elapsed, so
                    // this reports whether a delay is pending. Before OnFeatureRegister it reports
                    // false.
                    if(m_pRotationDelayTimer != null)
                    {
                        return m_pRotationDelayTimer.Enabled;
                    }
                    return false;
                }

                #region Availability Notification
                public virtual bool IsAvailable()
                {
                    return m_bAvailable;
                }

                protected void SetAvailable(bool bAvailable)
                {
                    // Only an actual change invokes the callbacks; setting the same value twice
                    // notifies once.
                    if (m_bAvailable == bAvailable) return;

                    m_bAvailable = bAvailable;
                    m_pOnAvailabilityChanged?.Invoke(this);
                }

                // 讓外部監聽此值變動，以便由上層來更新 Product 的 Activate 行為
                public void RegisterAvailabilityChangedCallback(Action<IFeatureProvider> onChanged)
                {
                    // m_pOnAvailabilityChanged is a multicast delegate, so each registration adds
                    // one invocation. FeatureControler adds one in OnFeatureOnline and removes it
                    // in OnFeatureOffline.
                    m_pOnAvailabilityChanged += onChanged;
                }

                public void UnregisterAvailabilityChangedCallback(Action<IFeatureProvider> onChanged)
                {
                    m_pOnAvailabilityChanged -= onChanged;
                }
                #endregion

                /// <summary>
                /// m_ProviderType is captured once in the constructor; OnActionProcessing asks the
                /// provider again instead of using it.
                /// </summary>
                protected readonly BSCrossControlFeature.Provider      m_pBSProvider;
                protected          BSControlProviderType               m_ProviderType;
                protected readonly BSControlFeature                    m_FeatureID;
                protected          bool                                m_bAvailable;
                protected readonly List<QECommon.Feature.IOverlayControlPropertyListened> m_NotifyListeners;

                /// <summary>
                /// ROTATION_THRESHOLD is the absolute accumulated count at which IsValidAction
                /// reports a valid action.
                /// </summary>
                private const int ROTATION_THRESHOLD = 2;
                private readonly object m_RotationLock;
                private System.Timers.Timer? m_pRotationDebounceTimer;
                private System.Timers.Timer? m_pRotationDelayTimer;
                private int32_t              m_RotationCount;

                /// <summary>
                /// Debounce and delay intervals in milliseconds, used directly as the timers'
                /// Interval.
                /// </summary>
                private const int ROTATION_DEBOUNCE_MS = 1000;
                private const int ROTATION_DELAY_MS = 400;

                Action<IFeatureProvider>? m_pOnAvailabilityChanged;  // Feature 透過此 Callback 通知上層更新 Provider 的 Activate

            }
            #endregion
            /// <summary>
            /// Provider stores the latest value and color and tells each attached controler.
            /// m_Value is written before the lock, and controlers read it back through GetValue
            /// inside the callback.
            /// </summary>
            public void OnValueChanged(float value)
            {
                m_Value = value;
                lock (m_Lock)
                {
                    foreach (var v in m_BSCrossControler)
                    {
                        v.OnProviderValueChanged(this);
                    }
                }
            }

            public void OnColorChanged(byte value)
            {
                // Same pattern as OnValueChanged: store, then call each controler under m_Lock
                // with this provider as the argument.
                m_Color = value;
                lock (m_Lock)
                {
                    foreach (var v in m_BSCrossControler)
                    {
                        v.OnProviderColorChanged(this);
                    }
                }
            }

            /// <summary>
            /// Register and Unregister do nothing here; Register reports success.
            /// </summary>
            public virtual bool Register()
            {
                return true;
            }

            public virtual void Unregister()
            {
            }

            #region IProductFeature interface
            public void OnProductReady()
            {
                // Subscribes when the product becomes ready; the controler list is filled
                // afterwards through OnControlerChanged.
                Subscribe();
            }

            public void OnProductNotReady()
            {
                // Unsubscribes first, then tells each attached controler this provider is offline
                // and empties the list. A controler therefore hears OnProviderOffline once per
                // detach through this path.
                Unsubscribe();

                lock (m_Lock)
                {
                    //製品被離開時，通知Feaure因為產品下線而斷線
                    foreach (var v in m_BSCrossControler)
                    {
                        v.OnProviderOffline(this);
                    }
                    m_BSCrossControler.Clear();
                }
            }
            #endregion

            protected override void OnControlerChanged(ICrossControler controler, bool bOnline)
            {
                // The controler has to implement IBSCrossControler; any other type makes the cast
                // throw InvalidCastException. When a controler goes online it is told first and
                // added after, so it gets no value or color events for this provider before
                // OnProviderOnline. When it goes offline it is only removed from the list; this
                // path sends no OnProviderOffline.
                IBSCrossControler pControler = (IBSCrossControler)controler;
                if (bOnline)
                {
                    //通知Controler自己上線
                    pControler.OnProviderOnline(this);

                    lock (m_Lock)
                    {
                        m_BSCrossControler.Add(pControler);
                    }
                }
                else
                {
                    lock (m_Lock)
                    {
                        m_BSCrossControler.Remove(pControler);
                    }
                }
            }

            public void OnFeatureRegister(IFeatureProvider feature)
            {
                lock (m_Lock)
                {
                    // Features are keyed by ID, so a provider holds at most one feature per ID.
                    // Adding a second feature with the same ID makes SortedList.Add throw
                    // ArgumentException.
                    m_Features.Add(feature.GetFeatureType(), feature);
                }
            }

            public void OnFeatureUnregister(IFeatureProvider feature)
            {
                lock (m_Lock)
                {
                    // Removal goes by ID; an ID that is not present is ignored.
                    m_Features.Remove(feature.GetFeatureType());
                }
            }

            
            public BSControlProviderType GetProviderType()
            {
                return m_ProviderType;
            }

            public SortedList<BSControlFeature, IFeatureProvider> GetFeatures()
            {
                // Returns the live table, not a copy; ProductControler iterates it without taking
                // m_Lock.
                return m_Features;
            }

            public float GetValue()
            {
                return m_Value;
            }

            public byte GetColor()
            {
                return m_Color;
            }

            
            private BSControlProviderType              m_ProviderType;
            /// <summary>
            /// m_BSCrossControler and m_Features share m_Lock for every change and every
            /// notification loop.
            /// </summary>
            private readonly List<IBSCrossControler>           m_BSCrossControler;
            private readonly SortedList<BSControlFeature, IFeatureProvider>  m_Features;
            private readonly object                            m_Lock;

            private const float INVALID_VALUE = -1f;
            private float m_Value;
            private byte m_Color;
        }

        /// <summary>
        /// Private contract that Provider casts each controler to; BSCrossControler is the public
        /// base that implements it.
        /// </summary>
        private interface IBSCrossControler: ICrossControler
        {
            public void OnProviderOnline(IBSCrossControlProvider provider);
            public void OnProviderOffline(IBSCrossControlProvider provider);
            public void OnProviderValueChanged(IBSCrossControlProvider provider);
            public void OnProviderColorChanged(IBSCrossControlProvider provider);
        }

        /// <summary>BS Cross Controler base class.</summary>
        public abstract class BSCrossControler : CrossControler
                                               , IBSCrossControler
        {
            #region IControler interface
            /// <summary>
            /// Subclasses receive the provider itself and read its type, features, value and color
            /// through IBSCrossControlProvider.
            /// </summary>
            public abstract void OnProviderOnline(IBSCrossControlProvider provider);
            public abstract void OnProviderOffline(IBSCrossControlProvider provider);
            public abstract void OnProviderValueChanged(IBSCrossControlProvider provider);
            public abstract void OnProviderColorChanged(IBSCrossControlProvider provider);
            #endregion
        }

        /// <summary>
        /// BS Cross Controler controller.
        /// </summary>
        public class Controler : BSCrossControler
        {
            #region Nested Class
            public class FeatureControler
            {
                /// <summary>
                /// FeatureControler tracks every provider instance that offers one feature of one
                /// product type. The newest provider, last in m_Providers, receives actions and the
                /// overlay listener. Ready holds only while at least one provider is present and
                /// all report available. This parameterless form has no owner, so availability
                /// changes are never reported, and Ready starts enabled.
                /// </summary>
                public FeatureControler()
                {
                    m_OverlaySel = new();

                    m_State     = new();
                    m_State.FeatureState.Ready = (byte)BSIsReady.ENALBE;
                }

                public FeatureControler(BSControlProviderType providerType, IBSProviderPropertyChanged owner, BSControlFeature featureID)
                {
                    // Points the overlay selection at this product type and feature in CONFIG page
                    // mode, so Action has a target to report.
                    m_OverlaySel = new()
                                   {
                                       ProviderType = providerType,
                                       Feature = featureID,
                                       PageMode = PageShowMode.CONFIG
                                   };
                    m_pOwner = owner;

                    m_State = new() 
                              {
                                  ProviderType = providerType,
                                  FeatureState = new() { Feature = featureID, Ready = (byte)BSIsReady.ENALBE }
                              };
                }

                #region IFeatureControler interface
                public void OnFeatureOnline(IFeatureProvider provider)
                {
                    QEDebug.Log.Info($"OnFeatureOnline :{provider.GetFeatureType()}");

                    bool notifyStateChanged = false;
                    bool bAvailable         = false;
                    lock (m_Providers)
                    {
                        // The overlay listener moves with the change: it is unregistered from the
                        // current newest provider, the new provider is appended, and the listener
                        // is registered on what is now newest. With providers [A] and listener L,
                        // adding B leaves L registered on B only.
                        if (m_pOverlayListener != null)
                        {
                            UnregisterMessageNotify(m_pOverlayListener);
                        }

                        m_Providers.Add(provider);
                        // Subscribing here keeps Ready current when a provider's availability
                        // flips later; OnProviderAvailabilityChanged does the recount.
                        provider.RegisterAvailabilityChangedCallback(OnProviderAvailabilityChanged);

                        if (m_pOverlayListener != null)
                        {
                            RegisterMessageNotify(m_pOverlayListener);
                        }

                        // Ready is recomputed over all providers; for example, providers A
                        // available and B unavailable give false. The owner is called after the
                        // lock is released, and only if the value changed.
                        bAvailable = (m_Providers.Count > 0) && (m_Providers.All(p => p.IsAvailable()));
                        if (BYTE.Convert(m_State.FeatureState.Ready) != bAvailable)
                        {
                            m_State.FeatureState.Ready = BYTE.Convert(bAvailable);
                            notifyStateChanged = true;
                        }
                    }

                    if(notifyStateChanged)
                        m_pOwner?.OnFeatureAvailabilityChanged(m_State);
                }

                public void OnFeatureOffline(IFeatureProvider provider)
                {
                    QEDebug.Log.Info($"OnFeatureOffline :{provider.GetFeatureType()}");

                    bool notifyStateChanged = false;
                    bool bAvailable         = false;
                    lock (m_Providers)
                    {
                        if (m_pOverlayListener != null)
                        {
                            UnregisterMessageNotify(m_pOverlayListener);
                        }

                        // Mirror of OnFeatureOnline. The listener leaves the current newest
                        // provider, the provider is unhooked and removed, and the listener goes
                        // back on the new newest provider, if any.
                        provider.UnregisterAvailabilityChangedCallback(OnProviderAvailabilityChanged);
                        m_Providers.Remove(provider);

                        if (m_pOverlayListener != null)
                        {
                            RegisterMessageNotify(m_pOverlayListener);
                        }

                        // With the last provider gone, Count is 0, so Ready drops to false and the
                        // owner is told.
                        bAvailable = (m_Providers.Count > 0) && (m_Providers.All(p => p.IsAvailable()));
                        if (BYTE.Convert(m_State.FeatureState.Ready) != bAvailable)
                        {
                            m_State.FeatureState.Ready = BYTE.Convert(bAvailable);
                            notifyStateChanged = true;
                        }
                    }

                    if (notifyStateChanged)
                        m_pOwner?.OnFeatureAvailabilityChanged(m_State);
                }

                public virtual void Action(int value, BSControlMode mode = BSControlMode.CLASSIC, bool bAction = true)
                {
                    // Reports the start or end of an operation to the overlay, then forwards the
                    // value to the newest provider. A value of 0 marks OPERATION_END and any other
                    // value OPERATION_START. The overlay step is skipped while the selection is
                    // TYPE_EMPTY or NONE, as it is for controlers built without arguments.
                    lock (m_Providers)
                    {
                        if (m_OverlaySel.ProviderType != BSControlProviderType.TYPE_EMPTY &&
                            m_OverlaySel.Feature != BSControlFeature.NONE)
                        {
                            m_OverlaySel.OperationMode = (value == 0) ? OverlayOperationMode.OPERATION_END : OverlayOperationMode.OPERATION_START;
                            m_OverlaySel.Mode          = mode;
                            if (m_pOverlayListener != null)
                            {
                                if (IsOnline)
                                {
                                    QEDebug.Log.Info($"Notify Overlay : ProviderType={m_OverlaySel.ProviderType}, Feature={m_OverlaySel.Feature}, OperationMode={m_OverlaySel.OperationMode}, Mode={m_OverlaySel.Mode}");
                                    m_pOverlayListener.OnPageShowChanged(m_OverlaySel);
                                }
                                else
                                {
                                    // With no provider online the overlay gets an offline product
                                    // status instead of a page show, and the provider step below
                                    // is skipped because the list is empty.
                                    m_pOverlayListener.OnProductStatusChanged(new()
                                                                              {
                                                                                  ProviderType = m_OverlaySel.ProviderType,
                                                                                  Online       = (byte)Enabled.DISABLE
                                                                              });
                                }
                            }
                        }

                        if (m_Providers.Count > 0)
                        {
                            // The provider receives the value in every case. bAction is true only
                            // when the caller asked for it and this feature is Ready.
                            m_Providers[^1].OnCrossControlAction(value, bAction && IsAvailable);
                        }
                    }
                }
                #endregion

                public void RegisterNotify(QECommon.Feature.IOverlayControlPropertyListened listener)
                {
                    // Reference-counted: only the first registrant becomes the listener. A
                    // registers (count 1, listener A), B registers (count 2, still A), B
                    // unregisters (count 1), A unregisters (count 0, A is removed).
                    lock (m_Providers)
                    {
                        if (0 == m_OwnerCount)
                        {
                            RegisterMessageNotify(listener);
                            m_pOverlayListener = listener;
                        }
                        ++m_OwnerCount;
                    }
                }

                public void UnregisterNotify(QECommon.Feature.IOverlayControlPropertyListened listener)
                {
                    lock (m_Providers)
                    {
                        // Extra unregister calls at count 0 are ignored. At zero the held listener
                        // is detached, or the passed one if none is held.
                        if (m_OwnerCount > 0)
                        {
                            --m_OwnerCount;
                            if (0 == m_OwnerCount)
                            {
                                UnregisterMessageNotify(m_pOverlayListener ?? listener);
                                m_pOverlayListener = null;
                            }
                        }
                    }
                }

                public void RegisterMessageNotify(QECommon.Feature.IOverlayControlPropertyListened listener)
                {
                    // Attaches only to the newest provider. With no provider online this does
                    // nothing, and OnFeatureOnline attaches the held listener once a provider
                    // appears.
                    lock (m_Providers)
                    {
                        if (m_Providers.Count > 0)
                        {
                            m_Providers[^1].OnRegisterOverlayNotify(listener);
                        }
                    }
                }

                public void UnregisterMessageNotify(QECommon.Feature.IOverlayControlPropertyListened listener)
                {
                    lock (m_Providers)
                    {
                        // Detaches from the newest provider only, which is the one
                        // RegisterMessageNotify and OnFeatureOnline attach to.
                        if (m_Providers.Count > 0)
                        {
                            m_Providers[^1].OnUnregisterOverlayNotify(listener);
                        }
                    }
                }

                public BSControlProviderType ProviderType
                {
                    // Comes from the overlay selection; it is TYPE_EMPTY for controlers built
                    // without arguments.
                    get { return m_OverlaySel.ProviderType; }
                }

                public bool IsOnline
                {
                    get
                    {
                        // Locks m_Providers; Monitor is re-entrant, so calls from Action, which
                        // already holds the lock, do not block.
                        lock (m_Providers)
                            return m_Providers.Count > 0;
                    }
                }

                public bool IsAvailable
                {
                    // Reads Ready without the lock; it reflects the last recount done under the
                    // lock.
                    get { return m_State.FeatureState.Ready == (byte)BSIsReady.ENALBE; }
                }

                private void OnProviderAvailabilityChanged(IFeatureProvider provider)
                {
                    bool notifyStateChanged = false;
                    bool bAvailable         = false;
                    lock (m_Providers)
                    {
                        // Called from Feature.SetAvailable on any provider of this feature; the
                        // same all-available rule as in OnFeatureOnline decides Ready.
                        bAvailable = (m_Providers.Count > 0) && (m_Providers.All(p => p.IsAvailable()));
                        if (BYTE.Convert(m_State.FeatureState.Ready) != bAvailable)
                        {
                            m_State.FeatureState.Ready = BYTE.Convert(bAvailable);
                            notifyStateChanged = true;
                        }
                    }

                    if (notifyStateChanged)
                        m_pOwner?.OnFeatureAvailabilityChanged(m_State);
                }

                public bool IsAssigned
                {
                    get 
                    {
                        // True while at least one RegisterNotify is outstanding.
                        return m_pOverlayListener != null;
                    }
                }

                private readonly IBSProviderPropertyChanged m_pOwner;
                /// <summary>
                /// m_Providers is also the lock object for this controler's listener, count and
                /// selection state.
                /// </summary>
                protected readonly List<IFeatureProvider> m_Providers = new();

                private OVERLAY_PAGE_SHOW                   m_OverlaySel;

                private PRODUCT_FEATURE_STATE               m_State;
                private QECommon.Feature.IOverlayControlPropertyListened? m_pOverlayListener;
                private int32_t                             m_OwnerCount;
                protected bool                              m_bEnableLister;
            }

            public class MacroFeatureControler : FeatureControler
            {
                /// <summary>
                /// MacroFeatureControler is the macro slot. Instead of overlay updates and value
                /// forwarding, it triggers the selected macro name on the newest provider. That
                /// provider has to implement BSLocalProviderFeature.IMacroProviderFeature, or the
                /// cast throws InvalidCastException.
                /// </summary>
                public MacroFeatureControler()
                {

                }

                public void SetMacroSelection(string macro)
                {
                    // Before a new selection is stored, the previous one, if set, is stopped on
                    // the newest provider. Selecting "X" and then "Y" stops "X" and stores "Y";
                    // the first call after construction stops nothing.
                    if(m_MacroSelection != string.Empty)
                    {
                        lock (m_Providers)
                        {
                            if (m_Providers.Count > 0)
                            {
                                ((BSLocalProviderFeature.IMacroProviderFeature)m_Providers[^1]).OnMacroStopTriggered(m_MacroSelection);
                            }
                        }
                    }
                    m_MacroSelection = macro;
                }

                public override void Action(int value, BSControlMode mode = BSControlMode.CLASSIC, bool bAction = true)
                {
                    // Ignores value, mode and bAction. Each call with a selection set triggers the
                    // macro again, and no overlay is notified.
                    if(m_MacroSelection != string.Empty)
                    {
                        lock (m_Providers)
                        {
                            if (m_Providers.Count > 0)
                            {
                                ((BSLocalProviderFeature.IMacroProviderFeature)m_Providers[^1]).OnMacroTriggered(m_MacroSelection);
                            }
                        }
                    }
                }

                /// <summary>
                /// Starts as string.Empty, which both methods treat as no selection.
                /// </summary>
                private string m_MacroSelection = string.Empty;
            }

            public abstract class ProductControler
            {
                /// <summary>
                /// ProductControler groups the FeatureControlers of one product type and routes
                /// each provider's features to them by feature ID. Features with no matching
                /// FeatureControler are skipped. The provider is added after its features, so
                /// IsOnline turns true only once they are online.
                /// </summary>
                public virtual void OnProviderOnline(IBSCrossControlProvider provider)
                {
                    QEDebug.Log.Info($"OnProviderOnline {provider.GetProviderType()} - {provider.GetHashCode()}");
                    var features = provider.GetFeatures();
                    foreach (var kvp in features)
                    {
                        FeatureControlers.TryGetValue(kvp.Key, out FeatureControler? controler);
                        controler?.OnFeatureOnline(kvp.Value);
                    }

                    m_Providers.Add(provider);
                }

                public virtual void OnProviderOffline(IBSCrossControlProvider provider)
                {
                    QEDebug.Log.Info($"OnProviderOffline {provider.GetProviderType()} - {provider.GetHashCode()}");
                    // Offline runs in the reverse order: the provider is removed first, so
                    // IsOnline is already false when its features go offline.
                    m_Providers.Remove(provider);

                    var features = provider.GetFeatures();
                    foreach (var kvp in features)
                    {
                        FeatureControlers.TryGetValue(kvp.Key, out FeatureControler? controler);
                        controler?.OnFeatureOffline(kvp.Value);
                    }
                }

                public virtual FeatureControler GetFeatureControler(BSControlFeature featureType)
                {
                    // The dictionary indexer throws KeyNotFoundException for an ID the product
                    // does not list, for example MACRO_CONTROL on a Q950Controler.
                    return FeatureControlers[featureType];
                }

                public bool IsOnline
                {
                    get { return m_Providers.Count > 0; }
                }

                public virtual bool IsPhysical
                {
                    // Defaults to false. Controler sends status and volume changes to its owner
                    // only for physical products.
                    get { return false; }
                }

                public virtual void OnCreate()
                {

                }

                public virtual void OnDestroy()
                {
                    // Takes each feature of each tracked provider offline; m_Providers itself is
                    // not changed here.
                    foreach(var v in m_Providers)
                    {
                        var features = v.GetFeatures();
                        foreach (var kvp in features)
                        {
                            FeatureControlers.TryGetValue(kvp.Key, out FeatureControler? controler);
                            controler?.OnFeatureOffline(kvp.Value);
                        }
                    }
                }

                public virtual bool IsAssigned
                {
                    get
                    {
                        // True if any of this product's features currently has an overlay
                        // listener.
                        return FeatureControlers.Values.Any(fc => fc.IsAssigned);
                    }
                }

                protected readonly List<IBSCrossControlProvider> m_Providers = new();

                /// <summary>
                /// Each subclass builds its table once, in its constructor, keyed by feature ID.
                /// </summary>
                protected abstract SortedDictionary<BSControlFeature, FeatureControler> FeatureControlers
                { get; }

            }

            private class Q950Controler : ProductControler
            {
                /// <summary>
                /// Controler uses this class for both TYPE_Q950 and TYPE_Q950X, as separate
                /// instances. It lists eight features that report availability to the owner, and it
                /// counts as physical.
                /// </summary>
                public Q950Controler(BSControlProviderType providerType, IBSProviderPropertyChanged owner):
                    base()
                {
                    SortedDictionary<BSControlFeature, FeatureControler> featureControlers = new();
                    featureControlers.Add(BSControlFeature.RENDER_VOLUME,        new(providerType, owner, BSControlFeature.RENDER_VOLUME));
                    featureControlers.Add(BSControlFeature.CAPTURE_MIC_ON_OFF,   new(providerType, owner, BSControlFeature.CAPTURE_MIC_ON_OFF));
                    featureControlers.Add(BSControlFeature.RENDER_SPATIAL_SWITCH,new (providerType, owner, BSControlFeature.RENDER_SPATIAL_SWITCH));
                    featureControlers.Add(BSControlFeature.AMBIENT_SOUND_SWITCH, new(providerType, owner, BSControlFeature.AMBIENT_SOUND_SWITCH));
                    featureControlers.Add(BSControlFeature.RENDER_GC_BALANCE,    new(providerType, owner, BSControlFeature.RENDER_GC_BALANCE));
                    featureControlers.Add(BSControlFeature.RENDER_EQ_SWITCH,     new(providerType, owner, BSControlFeature.RENDER_EQ_SWITCH));
                    featureControlers.Add(BSControlFeature.CAPTURE_MIC_GAIN,     new(providerType, owner, BSControlFeature.CAPTURE_MIC_GAIN));
                    featureControlers.Add(BSControlFeature.SIDETONE_CONTROL,     new(providerType, owner, BSControlFeature.SIDETONE_CONTROL));

                    m_FeatureControlers = featureControlers;
                }

                protected override SortedDictionary<BSControlFeature, FeatureControler> FeatureControlers
                {
                    get { return m_FeatureControlers; }
                }

                public override bool IsPhysical
                {
                    get { return true; }
                }

                private SortedDictionary<BSControlFeature, FeatureControler> m_FeatureControlers;
            }

            private class QStreamControler : ProductControler
            {
                /// <summary>
                /// Lists five capture and monitoring features, including POLAR_PATTERN, and counts
                /// as physical.
                /// </summary>
                public QStreamControler(BSControlProviderType providerType, IBSProviderPropertyChanged owner) :
                    base()
                {
                    SortedDictionary<BSControlFeature, FeatureControler> featureControlers = new();
                    featureControlers.Add(BSControlFeature.CAPTURE_MIC_ON_OFF,   new(providerType, owner, BSControlFeature.CAPTURE_MIC_ON_OFF));
                    featureControlers.Add(BSControlFeature.CAPTURE_MIC_GAIN, new(providerType, owner, BSControlFeature.CAPTURE_MIC_GAIN));
                    featureControlers.Add(BSControlFeature.SIDETONE_CONTROL,    new(providerType, owner, BSControlFeature.SIDETONE_CONTROL));
                    featureControlers.Add(BSControlFeature.CAPTURE_EQ_SWITCH,    new(providerType, owner, BSControlFeature.CAPTURE_EQ_SWITCH));
                    featureControlers.Add(BSControlFeature.POLAR_PATTERN,        new(providerType, owner, BSControlFeature.POLAR_PATTERN));

                    m_FeatureControlers = featureControlers;
                }

                protected override SortedDictionary<BSControlFeature, FeatureControler> FeatureControlers
                {
                    get { return m_FeatureControlers; }
                }

                public override bool IsPhysical
                {
                    get { return true; }
                }

                private SortedDictionary<BSControlFeature, FeatureControler> m_FeatureControlers;
            }

            private class QStreamTalkControler : ProductControler
            {
                /// <summary>
                /// Same as QStreamControler without POLAR_PATTERN: four features, physical.
                /// </summary>
                public QStreamTalkControler(BSControlProviderType providerType, IBSProviderPropertyChanged owner) :
                    base()
                {
                    SortedDictionary<BSControlFeature, FeatureControler> featureControlers = new();
                    featureControlers.Add(BSControlFeature.CAPTURE_MIC_ON_OFF,   new(providerType, owner, BSControlFeature.CAPTURE_MIC_ON_OFF));
                    featureControlers.Add(BSControlFeature.CAPTURE_MIC_GAIN, new(providerType, owner, BSControlFeature.CAPTURE_MIC_GAIN));
                    featureControlers.Add(BSControlFeature.SIDETONE_CONTROL,    new(providerType, owner, BSControlFeature.SIDETONE_CONTROL));
                    featureControlers.Add(BSControlFeature.CAPTURE_EQ_SWITCH,    new(providerType, owner, BSControlFeature.CAPTURE_EQ_SWITCH));

                    m_FeatureControlers = featureControlers;
                }

                protected override SortedDictionary<BSControlFeature, FeatureControler> FeatureControlers
                {
                    get { return m_FeatureControlers; }
                }

                public override bool IsPhysical
                {
                    get { return true; }
                }

                private SortedDictionary<BSControlFeature, FeatureControler> m_FeatureControlers;
            }

            private class QStreamStudioControler : ProductControler
            {
                /// <summary>
                /// Same as QStreamControler plus AUDIO_VOICE_MONITOR: six features, physical.
                /// </summary>
                public QStreamStudioControler(BSControlProviderType providerType, IBSProviderPropertyChanged owner) :
                    base()
                {
                    SortedDictionary<BSControlFeature, FeatureControler> featureControlers = new();
                    featureControlers.Add(BSControlFeature.CAPTURE_MIC_ON_OFF,   new(providerType, owner, BSControlFeature.CAPTURE_MIC_ON_OFF));
                    featureControlers.Add(BSControlFeature.CAPTURE_MIC_GAIN, new(providerType, owner, BSControlFeature.CAPTURE_MIC_GAIN));
                    featureControlers.Add(BSControlFeature.SIDETONE_CONTROL,    new(providerType, owner, BSControlFeature.SIDETONE_CONTROL));
                    featureControlers.Add(BSControlFeature.CAPTURE_EQ_SWITCH,    new(providerType, owner, BSControlFeature.CAPTURE_EQ_SWITCH));
                    featureControlers.Add(BSControlFeature.POLAR_PATTERN,        new(providerType, owner, BSControlFeature.POLAR_PATTERN));
                    featureControlers.Add(BSControlFeature.AUDIO_VOICE_MONITOR,  new(providerType, owner, BSControlFeature.AUDIO_VOICE_MONITOR));

                    m_FeatureControlers = featureControlers;
                }

                protected override SortedDictionary<BSControlFeature, FeatureControler> FeatureControlers
                {
                    get { return m_FeatureControlers; }
                }

                public override bool IsPhysical
                {
                    get { return true; }
                }

                private SortedDictionary<BSControlFeature, FeatureControler> m_FeatureControlers;
            }

            private class MacroControler : ProductControler
            {
                /// <summary>
                /// Holds one MacroFeatureControler under MACRO_CONTROL; it is not physical, so
                /// Controler sends no status or volume for macro providers.
                /// </summary>
                public MacroControler() :
                    base()
                {
                    SortedDictionary<BSControlFeature, FeatureControler> featureControlers = new();
                    featureControlers.Add(BSControlFeature.MACRO_CONTROL, new MacroFeatureControler());
                    m_FeatureControlers = featureControlers;
                }

                protected override SortedDictionary<BSControlFeature, FeatureControler> FeatureControlers
                {
                    get { return m_FeatureControlers; }
                }

                private SortedDictionary<BSControlFeature, FeatureControler> m_FeatureControlers;
            }

            private class MediaControler : ProductControler
            {
                /// <summary>
                /// Two parameterless FeatureControlers with no owner; media availability changes
                /// are never reported, and the product is not physical.
                /// </summary>
                public MediaControler() :
                    base()
                {
                    SortedDictionary<BSControlFeature, FeatureControler> featureControlers = new();
                    featureControlers.Add(BSControlFeature.MEDIA_PLAY_PAUSE,    new());
                    featureControlers.Add(BSControlFeature.MEDIA_PREVIOUS_NEXT, new());

                    m_FeatureControlers = featureControlers;
                }

                protected override SortedDictionary<BSControlFeature, FeatureControler> FeatureControlers
                {
                    get { return m_FeatureControlers; }
                }

                private SortedDictionary<BSControlFeature, FeatureControler> m_FeatureControlers;
            }

            private class EmptyControler : ProductControler
            {
                /// <summary>
                /// The NONE entry lets lookups for TYPE_EMPTY with feature NONE resolve to a
                /// controler instead of throwing.
                /// </summary>
                public EmptyControler() :
                    base()
                {
                    SortedDictionary<BSControlFeature, FeatureControler> featureControlers = new();
                    featureControlers.Add(BSControlFeature.NONE, new());

                    m_FeatureControlers= featureControlers;
                }

                protected override SortedDictionary<BSControlFeature, FeatureControler> FeatureControlers
                {
                    get { return m_FeatureControlers; }
                }

                private SortedDictionary<BSControlFeature, FeatureControler> m_FeatureControlers;
            }
            #endregion


            /// <summary>
            /// Controler holds one ProductControler for each of the eight BSControlProviderType
            /// values. The indexer lookups below therefore find an entry for every defined type; an
            /// integer cast outside the enum would throw KeyNotFoundException.
            /// </summary>
            public Controler(CrossControlManager manager, IBSProviderPropertyChanged owner):
                base()
            {
                m_pCrossControlManager = manager;
                m_pOwner               = owner;

                Dictionary<BSControlProviderType, ProductControler> v = new Dictionary<BSControlProviderType, ProductControler>();
                v.Add(BSControlProviderType.TYPE_Q950,           new Q950Controler(BSControlProviderType.TYPE_Q950, m_pOwner));
                v.Add(BSControlProviderType.TYPE_Q950X,          new Q950Controler(BSControlProviderType.TYPE_Q950X, m_pOwner));
                v.Add(BSControlProviderType.TYPE_QSTREAM,        new QStreamControler(BSControlProviderType.TYPE_QSTREAM, m_pOwner));
                v.Add(BSControlProviderType.TYPE_QSTREAM_TALK,   new QStreamTalkControler(BSControlProviderType.TYPE_QSTREAM_TALK, m_pOwner));
                v.Add(BSControlProviderType.TYPE_QSTREAM_STUDIO, new QStreamStudioControler(BSControlProviderType.TYPE_QSTREAM_STUDIO, m_pOwner));
                v.Add(BSControlProviderType.TYPE_MACRO,          new MacroControler());
                v.Add(BSControlProviderType.TYPE_MEDIA,          new MediaControler());
                v.Add(BSControlProviderType.TYPE_EMPTY,          new EmptyControler());
                m_ProductControlers = v;

            }

            public bool Register()
            {
                const CrossControlType type = CrossControlType.TYPE_BS_CONTROL;
                // Registration with the manager comes first. If it fails, no ProductControler gets
                // OnCreate and false is returned.
                if (!RegisterControler(type, m_pCrossControlManager))
                {
                    QEDebug.Log.Error("Failed to register BS Controler");
                    return false;
                }

                foreach (var pc in m_ProductControlers)
                {
                    pc.Value.OnCreate();
                }

                return true;
            }

            public void Unregister()
            {
                
                // Features are taken offline before the controler leaves the manager, the reverse
                // of Register.
                foreach (var pc in m_ProductControlers)
                {
                    pc.Value.OnDestroy();
                }
                

                const CrossControlType type = CrossControlType.TYPE_BS_CONTROL;
                UnregisterControler(type, m_pCrossControlManager);
            }

            public FeatureControler GetFeatureControler(BSControlProviderType providerType, BSControlFeature featureType)
            {
                // Two-level lookup; either level throws KeyNotFoundException for a type or feature
                // that is not in the tables.
                return m_ProductControlers[providerType].GetFeatureControler(featureType);
            }

#pragma warning disable CS8602 // Dereference of a possibly null reference.
            #region IBSCrossControler interface
            public override void OnProviderOnline(IBSCrossControlProvider provider)
            {
                BSControlProviderType type = provider.GetProviderType();
                // Routes the provider to the ProductControler for its type, which brings its
                // features online.
                m_ProductControlers[type].OnProviderOnline(provider);

                // Snapshot of which product types have at least one provider. With one TYPE_Q950
                // provider online, the dictionary has eight entries and only TYPE_Q950 is true.
                BS_PROVIDERS subProviders = new()
                                            {
                                                Providers = m_ProductControlers.ToDictionary(kvp => kvp.Key,
                                                                                             kvp => kvp.Value.IsOnline)
                                            };
                m_pOwner.OnProviderStatusChanged(subProviders);

                // Status goes out only for physical products whose features have an overlay
                // listener. It carries the provider's current volume and color.
                if(m_ProductControlers[type].IsPhysical && m_ProductControlers[type].IsAssigned)
                {
                    PRODUCT_STATUS baseStation = new()
                                                 {
                                                     ProviderType = type,
                                                     Online = (byte)Enabled.ENABLE,
                                                     Volume = provider.GetValue(),
                                                     ColorID = provider.GetColor()
                                                 };
                    m_pOwner.OnPhysicalProductStatusChanged(baseStation);
                }
            }
#pragma warning restore

#pragma warning disable CS8602 // Dereference of a possibly null reference.
            public override void OnProviderOffline(IBSCrossControlProvider provider)
            {
                BSControlProviderType type = provider.GetProviderType();
                // Removes the provider first, so the snapshot below already shows its type offline
                // when no other provider of that type remains.
                m_ProductControlers[type].OnProviderOffline(provider);

                BS_PROVIDERS subProviders = new()
                                            {
                                                Providers = m_ProductControlers.ToDictionary(kvp => kvp.Key,
                                                                                             kvp => kvp.Value.IsOnline)
                                            };
                m_pOwner.OnProviderStatusChanged(subProviders);

                // Uses the same condition as the online path; the status is marked DISABLE and
                // still carries the last volume and color.
                if (m_ProductControlers[type].IsPhysical && m_ProductControlers[type].IsAssigned)
                {
                    PRODUCT_STATUS baseStation = new()
                                                 {
                                                     ProviderType = type,
                                                     Online = (byte)Enabled.DISABLE,
                                                     Volume = provider.GetValue(),
                                                     ColorID = provider.GetColor()
                                                 };
                    m_pOwner.OnPhysicalProductStatusChanged(baseStation);
                }
            }
#pragma warning restore

            public override void OnProviderValueChanged(IBSCrossControlProvider provider)
            {
                BSControlProviderType type = provider.GetProviderType();
                // Macro, media and empty providers are not physical, so their value changes are
                // not reported.
                if( m_ProductControlers[type].IsPhysical)
                {
                    PRODUCT_VOLUME pv = new()
                                        {
                                            ProviderType = type,
                                            Volume = provider.GetValue()
                                        };
                    m_pOwner.OnPhysicalProductVolumeChanged(pv);
                }
                
            }

            public override void OnProviderColorChanged(IBSCrossControlProvider provider)
            {
                // Unlike volume, color changes are reported for every provider type, physical or
                // not.
                BSControlProviderType type = provider.GetProviderType();
                PRODUCT_COLOR pc = new()
                                   {
                                       ProviderType = type,
                                       Value = provider.GetColor()
                                   };
                m_pOwner.OnPhysicalProductColorChanged(pc);
            }
            #endregion


            private CrossControlManager              m_pCrossControlManager;
            private IBSProviderPropertyChanged       m_pOwner;
            private readonly Dictionary<BSControlProviderType, ProductControler> m_ProductControlers;


        }

        /// <summary>
        /// Owner of a Controler and of its FeatureControlers; it receives provider-set snapshots,
        /// physical product status, volume and color, and per-feature Ready changes.
        /// </summary>
        public interface IBSProviderPropertyChanged
        {
            public void OnProviderStatusChanged(in BS_PROVIDERS value);
            public void OnPhysicalProductStatusChanged(in PRODUCT_STATUS value);
            public void OnPhysicalProductVolumeChanged(in PRODUCT_VOLUME value);
            public void OnPhysicalProductColorChanged(in PRODUCT_COLOR value);
            public void OnFeatureAvailabilityChanged(in PRODUCT_FEATURE_STATE value);
        }

        /// <summary>
        /// Maps provider types to their names and back.
        /// </summary>
        public class BSControlProviderMap
        {
            /// <summary>
            /// Names for each provider type; TYPE_EMPTY maps to NAME_EMPTY.
            /// </summary>
            public const string NAME_EMPTY          = "";
            public const string NAME_MACRO          = "Macro";
            public const string NAME_MEDIA          = "Media";
            public const string NAME_Q950           = "Q950";
            public const string NAME_Q950X          = "Q950X";
            public const string NAME_QSTREAM        = "QStream";
            public const string NAME_QSTREAM_TALK   = "QStreamTalk";
            public const string NAME_QSTREAM_STUDIO = "QStreamStudio";


            /// <summary>
            /// 透過型態找 Provider 的字串表示法
            /// </summary>
            public static string GetProviderName(BSControlProviderType type)
            {
                // Any type without a name, including an out-of-range integer, maps to NAME_EMPTY.
                return type switch
                {
                    BSControlProviderType.TYPE_MACRO          => NAME_MACRO,
                    BSControlProviderType.TYPE_MEDIA          => NAME_MEDIA,
                    BSControlProviderType.TYPE_Q950           => NAME_Q950,
                    BSControlProviderType.TYPE_Q950X          => NAME_Q950X,
                    BSControlProviderType.TYPE_QSTREAM        => NAME_QSTREAM,
                    BSControlProviderType.TYPE_QSTREAM_TALK   => NAME_QSTREAM_TALK,
                    BSControlProviderType.TYPE_QSTREAM_STUDIO => NAME_QSTREAM_STUDIO,
                    _ => NAME_EMPTY
                };
            }

            public static BSControlProviderType GetProviderType(string name)
            {
                // Matching is exact and case-sensitive. Any other string, NAME_EMPTY included,
                // gives TYPE_EMPTY, so each of the seven named types round-trips through
                // GetProviderName.
                return name switch
                {
                    NAME_MACRO          => BSControlProviderType.TYPE_MACRO,
                    NAME_MEDIA          => BSControlProviderType.TYPE_MEDIA,
                    NAME_Q950           => BSControlProviderType.TYPE_Q950,
                    NAME_Q950X          => BSControlProviderType.TYPE_Q950X,
                    NAME_QSTREAM        => BSControlProviderType.TYPE_QSTREAM,
                    NAME_QSTREAM_TALK   => BSControlProviderType.TYPE_QSTREAM_TALK,
                    NAME_QSTREAM_STUDIO => BSControlProviderType.TYPE_QSTREAM_STUDIO,
                    _ => BSControlProviderType.TYPE_EMPTY
                };
            }
        }

        /// <summary>
        /// Delegate shapes for feature registration changes (the feature and whether it is being
        /// registered) and for raw integer action values.
        /// </summary>
        public delegate void OnFeatureChangedDelegate(in BSControlFeature feature, bool bRegister);
        public delegate void OnActionDelegate(int32_t value);
    }
}
