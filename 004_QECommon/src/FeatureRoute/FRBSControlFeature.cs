/*
 * Routes base-station control events to feature providers and keeps the control configuration in
 * step between a profile, an IPC service and its clients. Each FRBSProvider holds per-feature
 * FRBSFeature objects and reports itself to FRBSController. The controller passes each provider's
 * features to the FRBSProductController for that provider type, and from there to one
 * FRBSFeatureController per feature. A feature controller treats the last feature provider added
 * as the top one: actions and the overlay listener go to it, and readiness is reported to the
 * owner when every added provider is available. Service loads the settings from the profile and
 * publishes them over IPC, and Client subscribes to and sets the same properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QECommon;
using QEDebug;
using QEService;
using static QEService.FRBSSoftwareProviderFeature;
using System.Timers;

namespace FeatureRoute
{
    /// <summary>
    /// Outer container that groups the enums, interfaces, provider and controller hierarchy, and
    /// the Service/Client pair for base-station control; it has no instance state of its own.
    /// </summary>
    public class FRBSControlFeature
    {
        // Q950/Q950X BaseStation default profile values
        public static QECommon.CLASSIC_ITEM_CONFIG GetBSControlUserProfileDefaultValue(string productName, FRBSControlFeature.BSConrolType type)
        {
            // Fallback result: enabled, but with no provider and no feature. It is returned for
            // long press, press-rotate, unknown control types and unknown product names.
            QECommon.CLASSIC_ITEM_CONFIG defConfig = new QECommon.CLASSIC_ITEM_CONFIG
            {
                Enable = 1,
                Feature = new QECommon.FEATURE_SELECTION
                {
                    ProviderType = FRBSControlFeature.BSControlProviderType.TYPE_EMPTY,
                    FeatureID = FRBSControlFeature.BSControlFeature.NONE
                }
            };

            // Only BS_PRESS and BS_ROTATE get product-specific defaults. BS_SHORT_PRESS and
            // BS_NONE are not cases here, so they reach the default branch, log a warning and get
            // defConfig.
            switch (type)
            {
                // Example: ("Q950XBaseStation", BS_PRESS) returns TYPE_Q950X with
                // CAPTURE_MIC_ON_OFF. Any other product string logs a warning and falls through to
                // defConfig.
                case FRBSControlFeature.BSConrolType.BS_PRESS:
                    {
                        switch (productName)
                        {
                            // nameof yields the enum member's name as text, so productName must
                            // equal "Q950BaseStation" exactly, with the same case, for this branch
                            // to match.
                            case nameof(QECommon.ProductId.Q950BaseStation):
                                {
                                    // Q950/Q950X Base Station - Mic Mute by default in Basestation press event
                                    return new QECommon.CLASSIC_ITEM_CONFIG
                                    {
                                        Enable = 1,
                                        Feature = new QECommon.FEATURE_SELECTION
                                        {
                                            ProviderType = FRBSControlFeature.BSControlProviderType.TYPE_Q950,
                                            FeatureID = FRBSControlFeature.BSControlFeature.CAPTURE_MIC_ON_OFF
                                        }
                                    };
                                }
                            // Same mapping as the Q950 branch, but the provider type is
                            // TYPE_Q950X, so the action routes to the Q950X product controller.
                            case nameof(QECommon.ProductId.Q950XBaseStation):
                                {
                                    // Q950/Q950X Base Station - Mic Mute by default in Basestation press event
                                    return new QECommon.CLASSIC_ITEM_CONFIG
                                    {
                                        Enable = 1,
                                        Feature = new QECommon.FEATURE_SELECTION
                                        {
                                            ProviderType = FRBSControlFeature.BSControlProviderType.TYPE_Q950X,
                                            FeatureID = FRBSControlFeature.BSControlFeature.CAPTURE_MIC_ON_OFF
                                        }
                                    };
                                }
                            // An unrecognised product is not an error: it is only logged, and the
                            // break leads to the defConfig return below.
                            default:
                                {
                                    QEDebug.Log.Warning("Invalid productName :" + productName);
                                }
                                break;
                        }
                    }
                    // Reached only from the default branch of the inner switch, because both
                    // product cases return earlier.
                    return defConfig;
                // Long press has no product-specific default, so both base stations get the empty
                // feature here.
                case FRBSControlFeature.BSConrolType.BS_LONG_PRESS:
                    {
                        // Q950/Q950X Base Station - No Action by default in Basestation long press event
                        return defConfig;
                    }
                // Rotation defaults to render volume on the matching base-station provider type;
                // other products get defConfig after a warning.
                case FRBSControlFeature.BSConrolType.BS_ROTATE:
                    {
                        switch (productName)
                        {
                            case nameof(QECommon.ProductId.Q950BaseStation):
                                {
                                    // Q950/Q950X Base Station - Render Volume by default in Basestation rotate event
                                    return new QECommon.CLASSIC_ITEM_CONFIG
                                    {
                                        Enable = 1,
                                        Feature = new QECommon.FEATURE_SELECTION
                                        {
                                            ProviderType = FRBSControlFeature.BSControlProviderType.TYPE_Q950,
                                            FeatureID = FRBSControlFeature.BSControlFeature.RENDER_VOLUME
                                        }
                                    };
                                }
                            case nameof(QECommon.ProductId.Q950XBaseStation):
                                {
                                    // Q950/Q950X Base Station - Render Volume by default in Basestation rotate event
                                    return new QECommon.CLASSIC_ITEM_CONFIG
                                    {
                                        Enable = 1,
                                        Feature = new QECommon.FEATURE_SELECTION
                                        {
                                            ProviderType = FRBSControlFeature.BSControlProviderType.TYPE_Q950X,
                                            FeatureID = FRBSControlFeature.BSControlFeature.RENDER_VOLUME
                                        }
                                    };
                                }
                            // As with press, an unknown product name logs a warning and then
                            // breaks out to the defConfig return.
                            default:
                                {
                                    QEDebug.Log.Warning("Invalid productName :" + productName);
                                }
                                break;
                        }
                    }
                    // Reached only when productName matched neither base-station name.
                    return defConfig;
                // Press-rotate returns the empty feature here. Service.Register instead seeds the
                // profile with TYPE_Q950 RENDER_GC_BALANCE for this slot.
                case FRBSControlFeature.BSConrolType.BS_PRESS_ROTATE:
                    {
                        // Q950/Q950X Base Station - No Action by default in Basestation press rotate event
                        return defConfig;
                    }
                // Any other value, including BS_SHORT_PRESS, BS_NONE or a combination of flags,
                // ends here.
                default:
                    {
                        QEDebug.Log.Warning($"Invalid BsControlType :{type}");
                        break;
                    }
            }

            // Reached only after the outer default branch; every other path has already returned.
            return defConfig;
        }
        //
        //  Feature Route
        //
        public delegate void OnFeatureChangedDelegate(in FRBSControlFeature.BSControlFeature feature, bool bRegister);
        public delegate void OnActionDelegate(Int32 value);

        /// <summary>
        /// Each member is a single bit: BS_PRESS=1, BS_SHORT_PRESS=2, BS_LONG_PRESS=4, BS_ROTATE=8,
        /// BS_PRESS_ROTATE=16. Callers in this file switch on exact values, so a combined value
        /// matches none of their cases.
        /// </summary>
        [Flags]
        public enum BSConrolType : UInt32
        {
            // @brief Macro type can only have PRESS event link to action
            // Otherwise should be SHORT_PRESS,LONG_PRESS,ROTATE
            BS_NONE = 0,                     /*!< Control None           */
            /// <summary>
            /// Service reports a press configuration under BS_PRESS when its provider is TYPE_MACRO
            /// and under BS_SHORT_PRESS otherwise. Client.SetClassicItem accepts only BS_PRESS for
            /// the press slot.
            /// </summary>
            BS_PRESS = 1 << 0,              /*!< Mic Mute Button Press      */
            // @brief BS supported enum
            BS_SHORT_PRESS = 1 << 1,        /*!< Mic Mute Button Press      */
            BS_LONG_PRESS = 1 << 2,         /*!< Mic Mute Button Hold On/Off    */
            BS_ROTATE = 1 << 3,             /*!< Render Volume Rotate       */
            /// <summary>
            /// Sent to listeners for the press-rotate profile slot;
            /// GetBSControlUserProfileDefaultValue gives it the empty feature.
            /// </summary>
            BS_PRESS_ROTATE = 1 << 4,       /*!< Mic Mute + Render Volume Rotate    */
        }
        /// <summary>
        /// Bit values 1 and 2. Service sets the mode property to CLASSIC by default, and
        /// FRBSFeatureController.Action copies the mode into each overlay notification.
        /// </summary>
        [Flags]
        public enum BSControlMode : UInt32
        {
            CLASSIC = 1 << 0,              /*!< Classic control mode      */
            RADIAL = 1 << 1              /*!< Radial control mode      */
        }

        // single switch Feature
        public enum BSFeatureSwitch
        {
            /// <summary>
            /// Direction selector for switch-style features. PREVIOUS is 0 and NEXT is 1.
            /// </summary>
            PREVIOUS,
            NEXT,
            /// <summary>
            /// Alias with the same value as PREVIOUS, so comparisons and switches treat the two
            /// names as one value.
            /// </summary>
            PREV = PREVIOUS
        }

        /// <summary>
        /// It's the features in overlay that are related to backend features.
        /// </summary>
        public enum BSControlFeature : UInt32
        {
            /// <summary>
            /// The values are grouped by tens: 10 macro, 20s media, 30s render, 40s capture, 50s
            /// other audio, 100s basic actions and 110s system actions. The numbers are stored in
            /// profiles and used as sorted-dictionary keys, so changing one alters what stored
            /// settings resolve to.
            /// </summary>
            NONE = 0,               //* No feature    
            MACRO_CONTROL = 10,     // * MACRO_CONTROL
            MEDIA_PLAY_PAUSE = 20,   // * MEDIA_PLAY_PAUSE
            MEDIA_PREVIOUS_NEXT = 21,// * MEDIA_PREVIOUS_NEXT
            MEDIA_PREVIOUS = 22,     // * MEDIA_PREVIOUS
            MEDIA_NEXT = 23,         // * MEDIA_NEXT
            RENDER_VOLUME = 30,         // * RENDER_VOLUME
            RENDER_SPATIAL_SWITCH = 31, // * RENDER_SPATIAL_SWITCH
            RENDER_GC_BALANCE = 32,     // * RENDER_GC_BALANCE
            RENDER_EQ_SWITCH = 33,      // * RENDER_EQ_SWITCH
            CAPTURE_MIC_GAIN = 40,      // * CAPTURE_MIC_GAIN
            CAPTURE_MIC_ON_OFF = 41,    // * CAPTURE_MIC_ON_OFF
            CAPTURE_EQ_SWITCH = 42,     // * CAPTURE_EQ_SWITCH
            AMBIENT_SOUND_SWITCH = 50,   // * AMBIENT_SOUND_SWITCH
            SIDETONE_CONTROL = 51,       // * SIDETONE_CONTROL
            AUDIO_VOICE_MONITOR = 52,    // * AUDIO_VOICE_MONITOR
            POLAR_PATTERN = 53,          // * AUDIO_POLAR_PATTERN
            FOOTSTEP_SWITCH = 54,        // * FOOTSTEP_SWITCH
            MUTE_KEY_L_R_EXCHANGE = 55,  // * MUTE_KEY_L_R_EXCHANGE

            // Basic Action feature route
            BASIC_LAUNCH_APP = 100,
            BASIC_OPEN_URL = 101,
            BASIC_HOTKEY = 102,
            BASIC_MOUSE_EVENT = 103,
            BASIC_KEY_EVENT = 104,

            // System Feature route
            SYSTEM_MOUSE_SCROLL = 110,
            SYSTEM_SCREENSHOT = 111,
            SYSTEM_XBOX_GAMEBAR = 112,
            SYSTEM_SEARCH = 113,

            /// <summary>
            /// One past SYSTEM_SEARCH (113), so it can serve as an exclusive upper bound for
            /// feature IDs.
            /// </summary>
            FEATURE_MAX = 114       // * Feature Max
        }
        /// <summary>
        /// TYPE_EMPTY through TYPE_OBS have names in BSControlProviderMap. FRBSController maps ten
        /// of these types to product controllers; TYPE_OBS, TYPE_IP and the UBB types have no
        /// product controller.
        /// </summary>
        public enum BSControlProviderType : UInt32
        {
            TYPE_EMPTY = 0, //* No Provider             
            TYPE_MACRO = 1,
            TYPE_MEDIA = 2,         // * It's music, video, camera control provider
            TYPE_Q950 = 3,          // * It's Q950 provider
            TYPE_Q950X = 4,           // * It's Q950X provider
            TYPE_QSTREAM = 5,         // * It's QStream provider
            TYPE_QSTREAM_TALK = 6,    // * It's QStream Talk provider
            TYPE_QSTREAM_STUDIO = 7,  // * It's QStream Studio provider
            TYPE_BASIC = 8,  // * It's Basic action provider
            TYPE_SYSTEM = 9,  // * It's System provider
            TYPE_OBS = 10,            // * It's OBS Studio provider
            /// <summary>
            /// Has no name constant in BSControlProviderMap, so GetProviderName returns NAME_EMPTY
            /// for it.
            /// </summary>
            TYPE_IP = 11,             // * Providers that the overlay names (menu, error tips)
            /// <summary>
            /// The UBB types, like TYPE_IP, have neither a name constant nor a product controller
            /// in FRBSController.
            /// </summary>
            TYPE_UBBDIRECT_H40 = 12,
            TYPE_UBBDIRECT_K200 = 13,
            TYPE_UBBRECEIVER_M101 = 14,
            TYPE_UBBRECEIVER_M102 = 15,
            TYPE_UBBRECEIVER_M103 = 16,
        }
        // Basic Control Provider Map
        public class BSControlProviderMap
        {
            /// <summary>
            /// NAME_EMPTY is only the fallback result of GetProviderName; it is not a case in
            /// GetProviderType.
            /// </summary>
            public const string NAME_EMPTY = "";
            public const string NAME_MACRO = "Macro";
            public const string NAME_MEDIA = "Media";
            public const string NAME_Q950 = "Q950";
            public const string NAME_Q950X = "Q950X";
            public const string NAME_QSTREAM = "QStream";
            public const string NAME_QSTREAM_TALK = "QStreamTalk";
            public const string NAME_QSTREAM_STUDIO = "QStreamStudio";
            public const string NAME_BASIC = "Basic";
            public const string NAME_SYSTEM = "System";
            public const string NAME_OBS = "OBS";
            /// <summary>
            /// Converts a provider type to its name string. Only the ten types TYPE_MACRO through
            /// TYPE_OBS have names; every other value, including TYPE_EMPTY, returns NAME_EMPTY.
            /// </summary>
            public static string GetProviderName(FRBSControlFeature.BSControlProviderType type)
            {
                // For the ten named types, GetProviderType(GetProviderName(t)) gives back t. The
                // named constants must stay distinct for that round trip to hold.
                switch (type)
                {
                    case FRBSControlFeature.BSControlProviderType.TYPE_MACRO: return NAME_MACRO;
                    case FRBSControlFeature.BSControlProviderType.TYPE_MEDIA: return NAME_MEDIA;
                    case FRBSControlFeature.BSControlProviderType.TYPE_Q950: return NAME_Q950;
                    case FRBSControlFeature.BSControlProviderType.TYPE_Q950X: return NAME_Q950X;
                    case FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM: return NAME_QSTREAM;
                    case FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_TALK: return NAME_QSTREAM_TALK;
                    case FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_STUDIO: return NAME_QSTREAM_STUDIO;
                    case FRBSControlFeature.BSControlProviderType.TYPE_BASIC: return NAME_BASIC;
                    case FRBSControlFeature.BSControlProviderType.TYPE_SYSTEM: return NAME_SYSTEM;
                    case FRBSControlFeature.BSControlProviderType.TYPE_OBS: return NAME_OBS;
                    default: return NAME_EMPTY;
                }
            }
            /// <summary>
            /// Inverse of GetProviderName. The string match is exact and case-sensitive, so "q950"
            /// or any unknown text yields TYPE_EMPTY.
            /// </summary>
            public static FRBSControlFeature.BSControlProviderType GetProviderType(string name)
            {
                // "Q950" and "Q950X" are separate cases matched on the whole string, so neither
                // can match the other.
                switch (name)
                {
                    case NAME_MACRO: return FRBSControlFeature.BSControlProviderType.TYPE_MACRO;
                    case NAME_MEDIA: return FRBSControlFeature.BSControlProviderType.TYPE_MEDIA;
                    case NAME_Q950: return FRBSControlFeature.BSControlProviderType.TYPE_Q950;
                    case NAME_Q950X: return FRBSControlFeature.BSControlProviderType.TYPE_Q950X;
                    case NAME_QSTREAM: return FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM;
                    case NAME_QSTREAM_TALK: return FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_TALK;
                    case NAME_QSTREAM_STUDIO: return FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_STUDIO;
                    case NAME_BASIC: return FRBSControlFeature.BSControlProviderType.TYPE_BASIC;
                    case NAME_SYSTEM: return FRBSControlFeature.BSControlProviderType.TYPE_SYSTEM;
                    case NAME_OBS: return FRBSControlFeature.BSControlProviderType.TYPE_OBS;
                    default: break;
                }

                // Default result for null, unknown or NAME_EMPTY input.
                return FRBSControlFeature.BSControlProviderType.TYPE_EMPTY;
            }
        }

        /// <summary>
        /// Contract for one feature inside a provider. Controllers call OnFeatureRouteAction on the
        /// top provider, attach the overlay listener to it, and watch IsAvailable through the
        /// registered callback.
        /// </summary>
        public interface IFRBSFeatureProvider
        {
            /// <summary>
            /// bAction comes in false when the controller finds the feature unavailable. The
            /// implementation decides whether it still updates state without acting.
            /// </summary>
            void OnFeatureRouteAction(Int32 value, bool bAction = true);
            void OnRegisterOverlayNotify(QECommon.Feature.IOverlayControlPropertyListened listener);
            void OnUnregisterOverlayNotify(QECommon.Feature.IOverlayControlPropertyListened listener);
            FRBSControlFeature.BSControlFeature GetFeatureType();

            // Feature availability (Q950 Microphone plugged/unplugged, Music Player playing/stopped)
            bool IsAvailable();
            /// <summary>
            /// FRBSFeatureController registers OnProviderAvailabilityChanged here when a provider
            /// comes online and removes it when the provider goes offline.
            /// </summary>
            void RegisterAvailabilityChangedCallback(Action<FRBSControlFeature.IFRBSFeatureProvider> onChanged);
            void UnregisterAvailabilityChangedCallback(Action<FRBSControlFeature.IFRBSFeatureProvider> onChanged);
        }
        /// <summary>
        /// A product-level provider. FRBSController reads its type to pick the product controller,
        /// its feature list to attach features, and its value and color for status reports.
        /// </summary>
        public interface IFRBSProvider : IFRProvider
        {
            /// <summary>
            /// Used as the key into FRBSController.m_ProductControlers, so it must be one of the
            /// ten types that dictionary holds.
            /// </summary>
            FRBSControlFeature.BSControlProviderType GetProviderType();

            // For Overlay UI to query/request all features
            SortedList<FRBSControlFeature.BSControlFeature, FRBSControlFeature.IFRBSFeatureProvider> GetFeatures();

            // Volume
            float GetValue();
            /// <summary>
            /// Current color ID last reported through OnColorChanged; FRBSProvider starts it at 0.
            /// </summary>
            byte GetColor();
        }
        // Call When FRBSProvider online or offline or feature availability change
        public interface IFRBSProviderPropertyChanged
        {
            //
            // Notify Overlay Control status when device is online
            //
            void OnProviderStatusChanged(in QECommon.BS_PROVIDERS value);
            /// <summary>
            /// Sent only for physical product controllers that have at least one feature with an
            /// overlay listener; Online is 1 on arrival and 0 on departure.
            /// </summary>
            void OnPhysicalProductStatusChanged(in QECommon.PRODUCT_STATUS value);

            // @brief Common Control supported event
            void OnPhysicalProductVolumeChanged(in QECommon.PRODUCT_VOLUME value);
            // @brief Common Control supported event
            void OnPhysicalProductColorChanged(in QECommon.PRODUCT_COLOR value);

            // software feature availability
            void OnFeatureAvailabilityChanged(in QECommon.PRODUCT_FEATURE_STATE value);
        }
        /// <summary>
        /// Private callback set through which an FRBSProvider tells a controller about its
        /// lifecycle and value changes. FRBSProvider casts each controller it is given to this
        /// interface.
        /// </summary>
        private interface IFRBSControler : IFRController
        {
            void OnProviderOnline(FRBSControlFeature.IFRBSProvider provider);
            void OnProviderOffline(FRBSControlFeature.IFRBSProvider provider);
            void OnProviderValueChanged(FRBSControlFeature.IFRBSProvider provider);
            void OnProviderColorChanged(FRBSControlFeature.IFRBSProvider provider);
        }

        /// <summary>
        /// Bridges the framework's FRController base to the private IFRBSControler interface.
        /// Subclasses must implement the four provider callbacks.
        /// </summary>
        public abstract class FRBSBaseController : FRController, FRBSControlFeature.IFRBSControler
        {
            protected FRBSBaseController() { }

            public abstract void OnProviderOnline(FRBSControlFeature.IFRBSProvider provider);
            public abstract void OnProviderOffline(FRBSControlFeature.IFRBSProvider provider);
            public abstract void OnProviderValueChanged(FRBSControlFeature.IFRBSProvider provider);
            public abstract void OnProviderColorChanged(FRBSControlFeature.IFRBSProvider provider);
        }
        //
        //  Provider of BSSoftware
        //
        public class FRBSProvider : FRProvider, FRBSControlFeature.IFRBSProvider, QEService.Feature.IProductFeature
        {
            // For Overlay UI to request specific FRBSFeatureProvider
            private FRBSControlFeature.BSControlProviderType m_ProviderType;

            /// <summary>
            /// Registers with the manager under TYPE_BS_CONTROL, the same route type
            /// FRBSController.Register uses, so the two are paired by that type.
            /// </summary>
            public FRBSProvider(FRBSControlFeature.BSControlProviderType providerType, FeatureRouteManager manager)
                : base(manager, FeatureRouteType.TYPE_BS_CONTROL)
            {
                m_ProviderType = providerType;
            }

            /// <summary>
            /// Stores the new volume, then tells every connected controller. Controllers read the
            /// value back through GetValue, so the store must come first.
            /// </summary>
            public void OnValueChanged(float value)
            {
                // Written outside m_Lock; only the controller loop below holds the lock.
                m_Value = value;

                // notify all cross controler, volume changed
                lock (m_Lock)
                {
                    // Controllers are called while m_Lock is held, so a callback that re-enters
                    // this provider from another thread would wait. Callbacks on this same thread
                    // can re-enter, because the lock is reentrant.
                    foreach (var controler in m_BSCrossControler)
                    {
                        controler.OnProviderValueChanged(this);
                    }
                }
            }
            /// <summary>
            /// Stores the color ID, then reports it to each connected controller, which reads it
            /// back through GetColor.
            /// </summary>
            public void OnColorChanged(byte value)
            {
                m_Color = value;

                // notify all cross controler, if color changed
                lock (m_Lock)
                {
                    foreach (var controler in m_BSCrossControler)
                    {
                        controler.OnProviderColorChanged(this);
                    }
                }
            }

            /// <summary>
            /// Base implementation accepts registration with no work; subclasses override it to do
            /// their own setup.
            /// </summary>
            public virtual bool Register()
            {
                return true;
            }
            public virtual void Unregister() { }

            /// <summary>
            /// Called when the product becomes ready; it subscribes through the base FRProvider.
            /// </summary>
            public void OnProductReady()
            {
                Subscribe();
            }
            /// <summary>
            /// Tears down in this order: unsubscribe, report offline to every connected controller,
            /// then empty the list. A later OnControlerChanged(false) then finds nothing to remove.
            /// </summary>
            public void OnProductNotReady()
            {
                // Subscribe and Unsubscribe come from the FRProvider base class.
                Unsubscribe();

                // notify all cross controler, online status
                lock (m_Lock)
                {
                    foreach (var controler in m_BSCrossControler)
                    {
                        controler.OnProviderOffline(this);
                    }
                    // Clearing inside the lock stops later value or color changes from reaching
                    // controllers that were already told this provider is offline.
                    m_BSCrossControler.Clear();
                }
            }

            // notify all cross controler, online status
            override protected void OnControlerChanged(IFRController controler, bool bOnline)
            {
                // The cast throws InvalidCastException if the controller does not implement
                // IFRBSControler. Only route types whose controllers derive from
                // FRBSBaseController can be handled here.
                var pbscontoler = (FRBSControlFeature.IFRBSControler)controler;
                // A controller coming online learns of this provider at once. A controller going
                // offline is only removed and is not sent OnProviderOffline.
                if (bOnline)
                {
                    // Called before the controller joins the list, so it gets the online notice
                    // before it can receive any value or color notice.
                    pbscontoler.OnProviderOnline(this);

                    lock (m_Lock)
                    {
                        m_BSCrossControler.Add(pbscontoler);
                    }
                }
                else
                {
                    // List.Remove does nothing if the controller is absent, for example after
                    // OnProductNotReady has already cleared the list.
                    lock (m_Lock)
                    {
                        m_BSCrossControler.Remove(pbscontoler);
                    }
                }
            }

            /// <summary>
            /// FRBSFeature.OnFeatureRegister calls this to file itself by feature ID. Features must
            /// be added before the provider is reported online, or product controllers will not see
            /// them.
            /// </summary>
            public void OnFeatureRegister(FRBSControlFeature.IFRBSFeatureProvider feature)
            {
                lock (m_Lock)
                {
                    // SortedList.Add throws ArgumentException on a duplicate key, so each feature
                    // ID can be registered once per provider until it is unregistered.
                    m_Features.Add(feature.GetFeatureType(), feature);
                }
            }
            /// <summary>
            /// Removes by feature ID; an absent ID is ignored.
            /// </summary>
            public void OnFeatureUnregister(FRBSControlFeature.IFRBSFeatureProvider feature)
            {
                lock (m_Lock)
                {
                    m_Features.Remove(feature.GetFeatureType());
                }
            }


            // ********************** FRBSProvider Implementation **********************
            public FRBSControlFeature.BSControlProviderType GetProviderType()
            {
                // Set once in the constructor and never changed.
                return m_ProviderType;
            }
            /// <summary>
            /// Returns the live sorted list, not a copy. Product controllers iterate it without
            /// taking m_Lock.
            /// </summary>
            public SortedList<FRBSControlFeature.BSControlFeature, FRBSControlFeature.IFRBSFeatureProvider> GetFeatures()
            {
                // Entries are ordered by the numeric BSControlFeature value.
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

            // ******************************* FRBSProvider Instace Begin ****************
            // Callback from FRBSProvider (BSSoftware/BSUI)
            private readonly List<FRBSControlFeature.IFRBSControler> m_BSCrossControler = new List<FRBSControlFeature.IFRBSControler>();

            //! No  registered feature, should be Q950X/Q50/QHID/Under BS Provider 
            private readonly SortedList<FRBSControlFeature.BSControlFeature, FRBSControlFeature.IFRBSFeatureProvider> m_Features = new SortedList<FRBSControlFeature.BSControlFeature, FRBSControlFeature.IFRBSFeatureProvider>();
            /// <summary>
            /// Guards m_BSCrossControler and m_Features.
            /// </summary>
            private readonly object m_Lock = new object();
            /// <summary>
            /// Sentinel that GetValue returns until the first OnValueChanged.
            /// </summary>
            private const float INVALID_VALUE = -1.0f;
            /// <summary>
            /// Reported values are expected in the range 0 to 1, with -1 meaning no value yet.
            /// FRBSController forwards the value unchanged in status and volume reports.
            /// </summary>
            private float m_Value = INVALID_VALUE;  // * Default is no reply and value size is 0 ~ 1 
            /// <summary>
            /// Color ID starts at 0 until OnColorChanged is called.
            /// </summary>
            private byte m_Color = 0;

            // ******************************* FRBSProvider Instace End   ****************
            public abstract class FRBSFeature : FRBSControlFeature.IFRBSFeatureProvider
            {
                /// <summary>
                /// Owning provider; it may be null. Every use is null-checked, and with a null
                /// owner the feature registers nowhere and sends no overlay notifications.
                /// </summary>
                protected readonly FRBSControlFeature.FRBSProvider m_pBSProvider;
                /// <summary>
                /// Captured from the provider at construction; TYPE_EMPTY when there is no
                /// provider.
                /// </summary>
                protected FRBSControlFeature.BSControlProviderType m_ProviderType;
                /// <summary>
                /// Key under which the feature is filed in the provider's m_Features; set only in
                /// the constructor.
                /// </summary>
                protected readonly BSControlFeature m_FeatureID;
                // Mic feature becomes unavailable when Q950 Microphone is unplugged
                protected bool m_bAvailable;
                /// <summary>
                /// Overlay listeners attached by FRBSFeatureController through the top-provider
                /// logic. The list itself is the lock object.
                /// </summary>
                protected readonly List<QECommon.Feature.IOverlayControlPropertyListened> m_NotifyListeners;

                // ==================================Rotation handling parameters==================================
                // Rotation handling - trigger action after 2count  
                private const int ROTATION_THRESHOLD = 2;
                // Reset count if no rotation event occurs
                private readonly System.Object m_RotationLock = new Object();
                /// <summary>
                /// One-shot timer of ROTATION_DEBOUNCE_MS; if it elapses, a partly counted rotation
                /// is dropped.
                /// </summary>
                private System.Timers.Timer? m_pRotationDebounceTimer;
                /// <summary>
                /// 1000 ms: a rotation step must follow within this window, or the count resets to
                /// 0.
                /// </summary>
                const int ROTATION_DEBOUNCE_MS = 1000;
                /// <summary>
                /// One-shot timer of ROTATION_DELAY_MS; subclasses control it through
                /// ResetDelayAction, StopDelayAction and IsDelayRunning.
                /// </summary>
                private System.Timers.Timer? m_pRotationDelayTimer;
                // Timeout duration for a complete rotation pattern (state machine timeout)
                const int ROTATION_DELAY_MS = 400;
                /// <summary>
                /// Signed running total of rotation steps. Its sign is the current direction, and
                /// it goes back to 0 when the threshold is hit, on a completion event, or on
                /// debounce timeout.
                /// </summary>
                private int m_RotationCount = 0;
                // ==================================Rotation handling parameters==================================

                // Callback action when availability changes
                private Action<FRBSControlFeature.IFRBSFeatureProvider>? m_pOnAvailabilityChanged;

                /// <summary>
                /// Subclasses perform the feature's effect. bAction is false when the controller
                /// found the feature unavailable.
                /// </summary>
                public abstract void OnFeatureRouteAction(Int32 value, bool bAction);

                /// <summary>
                /// Starts available with no listeners. Timers are created later, in
                /// OnFeatureRegister, not here.
                /// </summary>
                protected FRBSFeature(FRBSControlFeature.BSControlFeature id, FRBSControlFeature.FRBSProvider pProvider)
                {
                    m_pBSProvider = pProvider;
                    // With a null provider this falls back to TYPE_EMPTY instead of throwing.
                    m_ProviderType = pProvider?.GetProviderType() ?? FRBSControlFeature.BSControlProviderType.TYPE_EMPTY;
                    m_FeatureID = id;
                    m_bAvailable = true;
                    m_NotifyListeners = new List<QECommon.Feature.IOverlayControlPropertyListened>();
                }
                /// <summary>
                /// Creates both timers and then files the feature with its provider. The timers
                /// therefore exist before any controller can find this feature through the
                /// provider's feature list.
                /// </summary>
                protected virtual void OnFeatureRegister()
                {
                    // ==================================Initial rotation timer==================================
                    // Initialize rotation debounce timer
                    QEDebug.QE.Verify(m_pRotationDebounceTimer == null, "Rotation debounce timer should be initialized only once.");
                    // QE.Verify flags a second call without an OnFeatureUnregister in between,
                    // because the debounce timer is already set.
                    m_pRotationDebounceTimer = new System.Timers.Timer
                    {
                        Interval = ROTATION_DEBOUNCE_MS,
                        AutoReset = false // Ensure it does not auto-reset
                    };
                    // Elapsed is raised on a thread-pool thread, which is why the handlers take
                    // m_RotationLock.
                    m_pRotationDebounceTimer.Elapsed += OnRotationResetTimeout;
                    // Initialize rotation Delay action timer
                    // to ensure that the action is not triggered too frequently
                    m_pRotationDelayTimer = new System.Timers.Timer
                    {
                        Interval = ROTATION_DELAY_MS,
                        AutoReset = false // Ensure it does not auto-reset
                    };
                    // With AutoReset false, each Start gives exactly one OnDelayAction call unless
                    // the timer is stopped first.
                    m_pRotationDelayTimer.Elapsed += OnRotationDelayTimeout;

                    // ==================================Register to manager(Register feature to their owner)==================================
                    m_pBSProvider?.OnFeatureRegister(this);
                }
                /// <summary>
                /// Reverses OnFeatureRegister. Each timer is stopped, detached and disposed, and
                /// its field is nulled, so a later OnFeatureRegister passes its check and creates
                /// fresh timers.
                /// </summary>
                protected virtual void OnFeatureUnregister()
                {
                    // The null check lets this run safely even if OnFeatureRegister never ran.
                    if (m_pRotationDebounceTimer != null)
                    {
                        m_pRotationDebounceTimer.Stop();
                        m_pRotationDebounceTimer.Elapsed -= OnRotationResetTimeout;
                        m_pRotationDebounceTimer.Dispose();
                        m_pRotationDebounceTimer = null;
                    }
                    // After this the delay helpers do nothing, because they use null-conditional
                    // calls.
                    if (m_pRotationDelayTimer != null)
                    {
                        m_pRotationDelayTimer.Stop();
                        m_pRotationDelayTimer.Elapsed -= OnRotationDelayTimeout;
                        m_pRotationDelayTimer.Dispose();
                        m_pRotationDelayTimer = null;
                    }

                    // ==================================UnRegister from manager(UnRegister feature to their owner)==================================
                    m_pBSProvider?.OnFeatureUnregister(this);
                }

                // IFRBSFeatureProvider implementation
                public FRBSControlFeature.BSControlFeature GetFeatureType() { return m_FeatureID; }
                /// <summary>
                /// Virtual so subclasses can add side effects. Duplicate adds are kept as separate
                /// entries and will each be notified.
                /// </summary>
                public virtual void OnRegisterOverlayNotify(QECommon.Feature.IOverlayControlPropertyListened listener)
                {
                    lock (m_NotifyListeners)
                    {
                        m_NotifyListeners.Add(listener);
                    }
                }
                /// <summary>
                /// Removes one matching entry; absent listeners are ignored.
                /// </summary>
                public virtual void OnUnregisterOverlayNotify(QECommon.Feature.IOverlayControlPropertyListened listener)
                {
                    lock (m_NotifyListeners)
                    {
                        m_NotifyListeners.Remove(listener);
                    }
                }

                /// <summary>
                /// Filters rotation steps so that one action fires per ROTATION_THRESHOLD steps in
                /// the same direction. Example: +1 gives count 1, returns false and restarts the 1
                /// s debounce. A further +1 gives count 2, which reaches the threshold, so the
                /// count resets to 0 and the call returns true. A +1 followed by -1 restarts the
                /// count at -1 and returns false. A single +3 gives count 3 and returns true at
                /// once.
                /// </summary>
                public virtual bool IsValidAction(Int32 value)
                {
                    // rotation complete event(0), reset count and timer, and send the action immediately
                    lock (m_RotationLock)
                    {
                        // Value 0 marks the end of a rotation. It clears the count and both timers
                        // and always reports a valid action.
                        if (value == 0)
                        {
                            m_RotationCount = 0;
                            m_pRotationDebounceTimer?.Stop();
                            m_pRotationDelayTimer?.Stop();
                            // Returned without touching the overlay, unlike intermediate steps.
                            return true; // Action is valid after reset
                        }

                        // Stop and reset the timer on every rotation event
                        m_pRotationDebounceTimer?.Stop();
                        // rotation count
                        if (m_RotationCount != 0 && ((m_RotationCount > 0) != (value > 0)))
                        {
                            // On a direction change the old partial count is dropped and the new
                            // step starts the count. Example: count 1, value -1 gives count -1,
                            // not 0.
                            m_RotationCount = value; // Reset count if direction changes
                        }
                        else
                        {
                            // A count of 0 counts as either direction, so the first step always
                            // lands here.
                            m_RotationCount += value;
                        }

                        // Trigger action if rotation count reaches threshold
                        if (Math.Abs(m_RotationCount) < ROTATION_THRESHOLD)
                        {
                            // Start debounce timer to reset count if no further rotation occurs
                            m_pRotationDebounceTimer?.Start();

                            // No action needed for intermediate rotation
                            OnActionProcessing(m_RotationCount);
                            // Intermediate steps report the partial count to overlay listeners
                            // through OnActionProcessing and return false, so the caller does not
                            // act.
                            return false;
                        }

                        // The count resets before returning true, so the next action again needs
                        // ROTATION_THRESHOLD steps. The debounce timer stays stopped until the
                        // next intermediate step.
                        m_RotationCount = 0;
                        return true; // Threshold reached, action is valid
                    }
                }

                // action
                protected virtual void OnActionProcessing(Int32 value)
                {
                    // Without an owning provider no overlay notification is sent.
                    if (m_pBSProvider != null)
                    {
                        // Takes the provider type live from the owning provider, not from the
                        // cached m_ProviderType.
                        QECommon.FEATURE_SELECTION _FEATURE_SELECTION = new QECommon.FEATURE_SELECTION
                        {
                            ProviderType = m_pBSProvider.GetProviderType(),
                            Feature = m_FeatureID,
                            Value = value
                        };
                        // Listeners are called while the list lock is held, so listener callbacks
                        // must not block on another thread that registers listeners.
                        lock (m_NotifyListeners)
                        {
                            foreach (var listener in m_NotifyListeners)
                            {
                                listener.OnFeaturePointerChanged(in _FEATURE_SELECTION);
                            }
                        }
                    }
                }

                /// <summary>
                /// Hook run after a debounce timeout has cleared the count. It runs on a timer
                /// thread and outside m_RotationLock.
                /// </summary>
                protected virtual void OnActionTimeout()
                {
                    //* default do nothing
                }
                /// <summary>
                /// Hook run when the delay timer elapses, on a timer thread.
                /// </summary>
                protected virtual void OnDelayAction() { }

                // Rotation handling
                // If reset timeout occurs, reset the rotation count and stop the debounce timer
                private void OnRotationResetTimeout(object? sender, ElapsedEventArgs e)
                {
                    // Clears only the count. The timer is one-shot, so nothing needs stopping.
                    lock (m_RotationLock)
                    {
                        m_RotationCount = 0; // Reset count if timeout
                    }
                    // Called after the lock is released, so overrides can call IsValidAction
                    // without contention from this handler.
                    OnActionTimeout();
                }
                /// <summary>
                /// Forwards the one-shot delay expiry to the subclass hook.
                /// </summary>
                private void OnRotationDelayTimeout(object? sender, ElapsedEventArgs e)
                {
                    OnDelayAction();
                }
                /// <summary>
                /// Cancels a pending OnDelayAction; does nothing if registration has not created
                /// the timer.
                /// </summary>
                protected void StopDelayAction()
                {
                    m_pRotationDelayTimer?.Stop();
                }
                /// <summary>
                /// Stop followed by Start restarts the full 400 ms window. Repeated calls inside
                /// the window keep pushing OnDelayAction back, so it fires once, 400 ms after the
                /// last call.
                /// </summary>
                protected void ResetDelayAction()
                {
                    m_pRotationDelayTimer?.Stop();
                    m_pRotationDelayTimer?.Start();
                }
                /// <summary>
                /// True from Start until the one-shot fires or is stopped. With AutoReset false the
                /// timer clears Enabled itself when it elapses.
                /// </summary>
                protected bool IsDelayRunning()
                {
                    return m_pRotationDelayTimer != null && m_pRotationDelayTimer.Enabled;
                }

                // IFRBSFeatureProvider implementation
                public virtual bool IsAvailable()
                {
                    // Virtual so a subclass can compute availability. SetAvailable only updates
                    // this stored flag.
                    return m_bAvailable;
                }

                /// <summary>
                /// Fires the callbacks only on a real change, so calling it twice with the same
                /// value produces one notification.
                /// </summary>
                protected void SetAvailable(bool bAvailable)
                {
                    if (m_bAvailable == bAvailable) return;

                    // The flag is updated before the callback, so handlers that call IsAvailable
                    // see the new state.
                    m_bAvailable = bAvailable;
                    // Callback to notify availability change
                    m_pOnAvailabilityChanged?.Invoke(this);
                }
                /// <summary>
                /// Multicast: each registration adds one more invocation, and registering the same
                /// handler twice makes it run twice.
                /// </summary>
                public void RegisterAvailabilityChangedCallback(Action<FRBSControlFeature.IFRBSFeatureProvider> onChanged)
                {
                    m_pOnAvailabilityChanged += onChanged;
                }
                /// <summary>
                /// Removes one matching registration; a handler not registered is ignored.
                /// </summary>
                public void UnregisterAvailabilityChangedCallback(Action<FRBSControlFeature.IFRBSFeatureProvider> onChanged)
                {
                    m_pOnAvailabilityChanged -= onChanged;
                }

            }
        }
        // **************************  ALL Controller *********************************
        public class FRBSController : FRBSControlFeature.FRBSBaseController
        {
            /// <summary>
            /// Manager used for route registration in Register and Unregister.
            /// </summary>
            private FeatureRouteManager m_Manager;
            /// <summary>
            /// Receives every status, volume, color and availability report that this controller
            /// and its feature controllers produce.
            /// </summary>
            private FRBSControlFeature.IFRBSProviderPropertyChanged m_Owner;
            // Each provider type has a specific controller implementation
            private readonly Dictionary<FRBSControlFeature.BSControlProviderType, FRBSControlFeature.FRBSController.FRBSProductController> m_ProductControlers;
            /// <summary>
            /// Builds one product controller for each of ten provider types. Both Q950 types share
            /// the FRBSQ950Controller class, but each gets its own instance. Types not listed here
            /// make the indexer lookups in this class throw KeyNotFoundException.
            /// </summary>
            public FRBSController(FeatureRouteManager manager, FRBSControlFeature.IFRBSProviderPropertyChanged owner)
            {
                // Must be assigned before the dictionary is built, because the Q950 and QStream
                // product controllers capture m_Owner.
                m_Manager = manager;
                m_Owner = owner;
                // ******* Construct all FRBSProductController of different provider types *******
                m_ProductControlers = new Dictionary<FRBSControlFeature.BSControlProviderType, FRBSControlFeature.FRBSController.FRBSProductController> {
                    // TYPE_Q950
                    {FRBSControlFeature.BSControlProviderType.TYPE_Q950, 
                        new FRBSControlFeature.FRBSController.FRBSQ950Controller(FRBSControlFeature.BSControlProviderType.TYPE_Q950,m_Owner)},
                    // TYPE_Q950X
                    {FRBSControlFeature.BSControlProviderType.TYPE_Q950X, 
                        new FRBSControlFeature.FRBSController.FRBSQ950Controller(FRBSControlFeature.BSControlProviderType.TYPE_Q950X,m_Owner)},
                    // TYPE_QSTREAM
                    {FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM, 
                        new FRBSControlFeature.FRBSController.FRBSQStreamController(FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM,m_Owner)},
                    // TYPE_QSTREAM_TALK
                    {FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_TALK, 
                        new FRBSControlFeature.FRBSController.FRBSQStreamTalkController(FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_TALK,m_Owner)},
                    // TYPE_QSTREAM_STUDIO
                    {FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_STUDIO, 
                        new FRBSControlFeature.FRBSController.FRBSQStreamStudioController(FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_STUDIO,m_Owner)},
                    // TYPE_MACRO
                    {FRBSControlFeature.BSControlProviderType.TYPE_MACRO, 
                        new FRBSControlFeature.FRBSController.FRBSMacroController()},
                    // TYPE_MEDIA
                    {FRBSControlFeature.BSControlProviderType.TYPE_MEDIA, 
                        new FRBSControlFeature.FRBSController.FRBSMediaController()},
                    // TYPE_BASIC
                    {FRBSControlFeature.BSControlProviderType.TYPE_BASIC, 
                        new FRBSControlFeature.FRBSController.FRBSBasicController()},
                    // TYPE_SYSTEM
                    {FRBSControlFeature.BSControlProviderType.TYPE_SYSTEM, 
                        new FRBSControlFeature.FRBSController.FRBSSystemController()},
                    // TYPE_EMPTY
                    {FRBSControlFeature.BSControlProviderType.TYPE_EMPTY, 
                        new FRBSControlFeature.FRBSController.FRBSEmptyController()}
                };
            }

            /// <summary>
            /// Registers the route first. If that fails the method returns false without creating
            /// any product controller, so Unregister should not be paired with a failed Register.
            /// </summary>
            public bool Register()
            {
                {
                    // Copied to a local because RegisterControler takes the type by in reference.
                    FeatureRouteType _type = FeatureRouteType.TYPE_BS_CONTROL;
                    // The same route type as FRBSProvider, which lets providers find this
                    // controller.
                    if (!RegisterControler(in _type, m_Manager))
                    {
                        Log.Error("Failed to register BS FRBSController");
                        return false;
                    }
                }
                // Create
                foreach (var provider in m_ProductControlers)
                {
                    // OnCreate is a no-op in every product controller defined here.
                    provider.Value.OnCreate();
                }
                return true;
            }
            /// <summary>
            /// Reverse of Register: product controllers first take all their features offline, then
            /// the route is removed.
            /// </summary>
            public void Unregister()
            {
                // OnDestroy takes every feature of every recorded provider offline but does not
                // empty the product controller's provider list.
                foreach (var provider in m_ProductControlers)
                {
                    provider.Value.OnDestroy();
                }
                {
                    FeatureRouteType _type = FeatureRouteType.TYPE_BS_CONTROL;
                    // The route is removed after the product controllers have cleaned up.
                    UnregisterControler(in _type, m_Manager);
                }
            }

            // ********************** FRBSController Implementation **********************
            // Get all BS feature default controler by product type
            public FRBSControlFeature.FRBSController.FRBSFeatureController GetFeatureControler(
                FRBSControlFeature.BSControlProviderType providerType, FRBSControlFeature.BSControlFeature featureType)
            {
                // Throws KeyNotFoundException for an unmapped provider type, and the product
                // controller's own indexer throws for a feature it does not define. Example:
                // (TYPE_MEDIA, RENDER_VOLUME) throws.
                return m_ProductControlers[providerType].GetFeatureControler(featureType);
            }
            // ******************* IFRBSControler implementation ****************
            public override void OnProviderOnline(FRBSControlFeature.IFRBSProvider provider)
            {
                // Increase - Online Count of Feature Controlers
                m_ProductControlers[provider.GetProviderType()].OnProviderOnline(provider);

                // Notify BSUI status
                var providerStatus = new QECommon.BS_PROVIDERS { Providers = m_ProductControlers.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.IsOnline) };
                // The snapshot is built after the product controller has added the provider, so
                // this type already shows as online. It covers all ten mapped types, not only the
                // one that changed.
                m_Owner.OnProviderStatusChanged(in providerStatus);

                // Notify BSUI status and values for physical products (e.g. Q950 BaseStation)
                if (m_ProductControlers[provider.GetProviderType()].IsPhysical && m_ProductControlers[provider.GetProviderType()].IsAssigned)
                {
                    // Only physical product controllers with at least one assigned feature report
                    // here; software providers such as macro or media never do.
                    var status = new QECommon.PRODUCT_STATUS
                    {
                        ProviderType = provider.GetProviderType(),
                        Online = 1,
                        Volume = provider.GetValue(),
                        ColorID = provider.GetColor()
                    };
                    // Carries the provider's current volume and color, so a freshly online base
                    // station reports -1 until it has sent a value.
                    m_Owner.OnPhysicalProductStatusChanged(in status);
                }
            }
            public override void OnProviderOffline(FRBSControlFeature.IFRBSProvider provider)
            {
                // Decrease - Online Count of Feature Controlers
                m_ProductControlers[provider.GetProviderType()].OnProviderOffline(provider);

                // Notify BSUI status
                var providerStatus = new QECommon.BS_PROVIDERS { Providers = m_ProductControlers.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.IsOnline) };
                // Built after the provider is removed, so this type shows offline unless another
                // provider of the same type remains.
                m_Owner.OnProviderStatusChanged(in providerStatus);

                // Notify BSUI status and values for physical products (e.g. Q950 BaseStation)
                if (m_ProductControlers[provider.GetProviderType()].IsPhysical && m_ProductControlers[provider.GetProviderType()].IsAssigned)
                {
                    // Same gate as the online case; Online is 0, and the last known volume and
                    // color are still sent.
                    var status = new QECommon.PRODUCT_STATUS
                    {
                        ProviderType = provider.GetProviderType(),
                        Online = 0,
                        Volume = provider.GetValue(),
                        ColorID = provider.GetColor()
                    };
                    m_Owner.OnPhysicalProductStatusChanged(in status);
                }
            }

            /// <summary>
            /// Volume changes from non-physical providers are dropped. Unlike status reports, this
            /// one does not require an assigned feature.
            /// </summary>
            public override void OnProviderValueChanged(FRBSControlFeature.IFRBSProvider provider)
            {
                // Notify BSUI provider volume changed (For Physical products only)
                if (m_ProductControlers[provider.GetProviderType()].IsPhysical)
                {
                    // Volume is forwarded as the provider reports it, including the -1 sentinel.
                    var status = new QECommon.PRODUCT_VOLUME
                    {
                        ProviderType = provider.GetProviderType(),
                        Volume = provider.GetValue()
                    };
                    m_Owner.OnPhysicalProductVolumeChanged(in status);
                }
            }
            /// <summary>
            /// Unlike the volume report, the color report has no physical or assigned check, so
            /// every provider type's color change reaches the owner.
            /// </summary>
            public override void OnProviderColorChanged(FRBSControlFeature.IFRBSProvider provider)
            {
                // Notify BSUI provider color changed event
                var status = new QECommon.PRODUCT_COLOR
                {
                    ProviderType = provider.GetProviderType(),
                    Value = provider.GetColor()
                };
                // Sent on every call, even if the color is unchanged.
                m_Owner.OnPhysicalProductColorChanged(in status);
            }
            //***************** Category of Controlers Instance Begin ***************
            // Feature controller is used to handle default features of one provider type
            // Macro -> Media -> Basic -> QStreamStudio,QStreamTalk,QStream -> Q950X -> Q950
            public class FRBSFeatureController
            {
                // @brief record for management
                private readonly FRBSControlFeature.IFRBSProviderPropertyChanged m_pOwner;
                /// <summary>
                /// Ordered stack of feature providers for this feature; the last entry is the top
                /// provider. The list also serves as the lock for all controller state.
                /// </summary>
                protected readonly List<FRBSControlFeature.IFRBSFeatureProvider> m_Providers = new List<FRBSControlFeature.IFRBSFeatureProvider>();
                ///
                /// @brief FRController pre-defined controler
                private QECommon.OVERLAY_PAGE_SHOW m_OverlaySel;
                /// <summary>
                /// Readiness report sent to the owner. Ready is 1 only when at least one provider
                /// is present and all of them are available.
                /// </summary>
                private QECommon.PRODUCT_FEATURE_STATE m_State;

                // BSUI would use IOverlayControlPropertyListened to listen feature changed events
                private QECommon.Feature.IOverlayControlPropertyListened? m_pOverlayListener;

                // Owner (BSSoftware or others) to receive online status changes, Register count to support multiple listeners
                private int m_OwnerCount;

                // @brief FRBS internal pre-defined settings
                protected bool m_bEnableLister; // TRUE: Allow UI listen UI state change, FALSE: only BS manages the UI while the mouse is moving over the button
                /// <summary>
                /// Parameterless form used by no subclass here. It leaves the provider type and
                /// feature at their defaults, which the Action check treats as unroutable.
                /// </summary>
                public FRBSFeatureController()
                {
                    m_OverlaySel = new QECommon.OVERLAY_PAGE_SHOW();
                    // Starts ready, so the first provider to come online produces a change only if
                    // it is unavailable.
                    m_State.FeatureState.Ready = 1;
                }
                /// <summary>
                /// Form without an owner, used by the software feature controllers. Availability
                /// changes are still tracked but go nowhere, because m_pOwner stays null.
                /// </summary>
                public FRBSFeatureController(FRBSControlFeature.BSControlProviderType providerType, FRBSControlFeature.BSControlFeature featureID)
                {
                    // PageMode CONFIG is fixed here. Action changes only OperationMode and Mode.
                    m_OverlaySel = new QECommon.OVERLAY_PAGE_SHOW() { ProviderType = providerType, Feature = featureID, PageMode = QECommon.PageShowMode.CONFIG };
                    {
                        QECommon.PRODUCT_FEATURE_STATE _state = new QECommon.PRODUCT_FEATURE_STATE();
                        _state.ProviderType = providerType;
                        _state.FeatureState.Feature = featureID;
                        _state.FeatureState.Ready = 1;
                        m_State = _state;
                    }
                }
                /// <summary>
                /// Form used by the physical product controllers; the owner receives
                /// OnFeatureAvailabilityChanged.
                /// </summary>
                public FRBSFeatureController(FRBSControlFeature.BSControlProviderType providerType, FRBSControlFeature.IFRBSProviderPropertyChanged owner, FRBSControlFeature.BSControlFeature featureID)
                {
                    m_OverlaySel = new QECommon.OVERLAY_PAGE_SHOW() { ProviderType = providerType, Feature = featureID, PageMode = QECommon.PageShowMode.CONFIG };
                    // Apart from storing the owner, this matches the two-argument constructor.
                    m_pOwner = owner;
                    {
                        QECommon.PRODUCT_FEATURE_STATE _state = new QECommon.PRODUCT_FEATURE_STATE();
                        _state.ProviderType = providerType;
                        _state.FeatureState.Feature = featureID;
                        _state.FeatureState.Ready = 1;
                        m_State = _state;
                    }
                }

                /// <summary>
                /// The new provider becomes the top one. The overlay listener is detached from the
                /// old top, the provider is appended, and the listener is attached to it. Readiness
                /// is then recomputed, and the owner is told only if it changed.
                /// </summary>
                public void OnFeatureOnline(FRBSControlFeature.IFRBSFeatureProvider provider)
                {
                    QEDebug.Log.Info($"OnFeatureOnline :{provider.GetFeatureType()}");

                    // The flags are computed under the lock but the owner is notified after it is
                    // released, so owner callbacks do not run inside m_Providers.
                    bool bChanged = false;
                    bool bReady = false;

                    // RegisterMessageNotify and UnregisterMessageNotify lock the same object
                    // again; this works because Monitor locks are reentrant on one thread.
                    lock (m_Providers)
                    {
                        // Must run before the Add; afterwards the old top is no longer last and
                        // could not be found to detach.
                        if (m_pOverlayListener != null)
                        {
                            UnregisterMessageNotify(m_pOverlayListener);    // this would unregister from the current top provider
                        }
                        // No duplicate check: adding the same provider twice puts two entries on
                        // the stack.
                        m_Providers.Add(provider);

                        // Listen for availability changes
                        provider.RegisterAvailabilityChangedCallback(OnProviderAvailabilityChanged);

                        // Attaches the listener to the provider just added, because it is now
                        // last.
                        if (m_pOverlayListener != null)
                        {
                            RegisterMessageNotify(m_pOverlayListener);      // register to new top provider
                        }

                        // Judge whether to notify availability change
                        bReady = m_Providers.Count > 0 && m_Providers.All(p => p.IsAvailable());
                        // Example: two providers where one reports unavailable gives bReady false,
                        // so Ready changes from 1 to 0 and the owner is notified.
                        if (QECommon.BYTE.Convert(m_State.FeatureState.Ready) != bReady)
                        {
                            // m_State is passed by in reference to the owner, so the owner sees
                            // this updated copy.
                            m_State.FeatureState.Ready = QECommon.BYTE.Convert(bReady);
                            bChanged = true;
                        }
                    }

                    // Notify availability change
                    if (bChanged) m_pOwner?.OnFeatureAvailabilityChanged(in m_State);
                }
                /// <summary>
                /// Mirror of OnFeatureOnline. The listener is detached from the current top, the
                /// provider is removed, and the listener is attached to whatever is now last.
                /// </summary>
                public void OnFeatureOffline(FRBSControlFeature.IFRBSFeatureProvider provider)
                {
                    QEDebug.Log.Info($"OnFeatureOffline :{provider.GetFeatureType()}");

                    bool bChanged = false;
                    bool bReady = false;

                    // All changes to m_Providers happen under this lock.
                    lock (m_Providers)
                    {
                        // If the departing provider is the top one, this detaches the listener
                        // from it before removal.
                        if (m_pOverlayListener != null)
                        {
                            UnregisterMessageNotify(m_pOverlayListener);    // this would unregister from the current top provider
                        }

                        // Removed before the list change, so a late availability callback from
                        // this provider no longer reaches this controller.
                        provider.UnregisterAvailabilityChangedCallback(OnProviderAvailabilityChanged);
                        // Removes the first matching entry; a provider not in the list leaves the
                        // stack unchanged.
                        m_Providers.Remove(provider);

                        if (m_pOverlayListener != null)
                        {
                            RegisterMessageNotify(m_pOverlayListener);      // register to new top provider
                        }

                        // Judge whether to notify availability change
                        bReady = m_Providers.Count > 0 && m_Providers.All(p => p.IsAvailable());
                        // With no providers left bReady is false, so losing the last provider
                        // reports not ready if it was ready before.
                        if (QECommon.BYTE.Convert(m_State.FeatureState.Ready) != bReady)
                        {
                            m_State.FeatureState.Ready = QECommon.BYTE.Convert(bReady);
                            bChanged = true;
                        }
                    }

                    // Notify availability change
                    if (bChanged) m_pOwner?.OnFeatureAvailabilityChanged(in m_State);
                }

                // Request to start/stop for a specific feature
                public virtual void Action(Int32 value, QECommon.MACRO_ITEM? pContent = null, FRBSControlFeature.BSControlMode mode = FRBSControlFeature.BSControlMode.CLASSIC, Int32 WheelModeIndex = 0, bool bAction = true)
                {
                    // notify the listener, feature is only notified when the top provider supports it
                    lock (m_Providers)
                    {
                        // Overlay updates are skipped for a controller with no provider type or no
                        // feature, such as the EmptyFeatureController for NONE. The provider
                        // action below still runs.
                        if (m_OverlaySel.ProviderType != BSControlProviderType.TYPE_EMPTY && m_OverlaySel.Feature != BSControlFeature.NONE)
                        {
                            // Value 0 maps to Release and any other value, including negative
                            // rotation steps, maps to Press.
                            m_OverlaySel.OperationMode = value == 0 ? QECommon.OverlayOperationMode.Release : QECommon.OverlayOperationMode.Press;
                            m_OverlaySel.Mode = mode;
                            // With no listener assigned, the overlay is not told anything but the
                            // provider still receives the action.
                            if (m_pOverlayListener != null)
                            {
                                // When no provider is online, the overlay is told the product is
                                // offline instead of receiving a page change.
                                if (IsOnline)
                                {
                                    // Software subclasses return false here, so their overlay
                                    // updates go through their own Action overrides instead.
                                    if (this.IsPhysicalFeature)
                                    {
                                        QEDebug.Log.Info($"Notify Overlay : ProviderType={m_OverlaySel.ProviderType}, Feature={m_OverlaySel.Feature}, OperationMode={m_OverlaySel.OperationMode}, Mode={m_OverlaySel.Mode}");
                                        m_pOverlayListener.OnPageShowChanged(in m_OverlaySel);
                                    }
                                }
                                else
                                {
                                    // Only ProviderType and Online are set; the other status
                                    // fields keep their default values.
                                    m_pOverlayListener.OnProductStatusChanged(new QECommon.PRODUCT_STATUS { ProviderType = m_OverlaySel.ProviderType, Online = 0 });
                                }
                            }
                        }

                        // With no provider nothing is executed and the call returns silently.
                        if (m_Providers.Count > 0)
                        {
                            // isAvailable is false when Q950 Microphone was unplugged, just for FEATURE control
                            m_Providers[m_Providers.Count - 1].OnFeatureRouteAction(value, bAction && IsAvailable);
                        }
                    }
                }

                // register a listener for overlay control
                public virtual void RegisterNotify(QECommon.Feature.IOverlayControlPropertyListened listener)
                {
                    // Reference-counted. Only the first caller's listener is stored and attached
                    // to the top provider; later calls only raise the count, even with a different
                    // listener.
                    lock (m_Providers)
                    {
                        // A listener registered while no provider exists is stored but attached to
                        // nothing. It is attached when OnFeatureOnline next runs.
                        if (m_OwnerCount == 0)  // not set yet, set once only
                        {
                            RegisterMessageNotify(listener);
                            m_pOverlayListener = listener;
                        }

                        // Matched by decrements in UnregisterNotify; the listener is released only
                        // when the count returns to 0.
                        m_OwnerCount++;
                    }
                }

                // ignore any feature override, just one listener
                public virtual void UnregisterNotify(QECommon.Feature.IOverlayControlPropertyListened listener)
                {
                    // Extra calls when the count is already 0 do nothing.
                    lock (m_Providers)
                    {
                        // Calls before the last one only lower the count and leave the stored
                        // listener attached.
                        if (m_OwnerCount > 0)
                        {
                            m_OwnerCount--;
                            // The listener passed to this final call is the one detached from the
                            // top provider, and the stored reference is cleared.
                            if (m_OwnerCount == 0)
                            {
                                UnregisterMessageNotify(listener);
                                m_pOverlayListener = null;
                            }
                        }
                    }
                }

                // register a listener for overlay control
                public void RegisterMessageNotify(QECommon.Feature.IOverlayControlPropertyListened listener)
                {
                    // Attaches the listener only to the top provider; lower providers never
                    // receive overlay notifications.
                    lock (m_Providers)
                    {
                        // With an empty stack this does nothing, so a listener registered early
                        // stays unattached until a provider arrives.
                        if (m_Providers.Count > 0)
                        {
                            m_Providers[m_Providers.Count - 1].OnRegisterOverlayNotify(listener);
                        }
                    }
                }
                /// <summary>
                /// Detaches from the current top provider only. Callers must call it before the top
                /// changes.
                /// </summary>
                public void UnregisterMessageNotify(QECommon.Feature.IOverlayControlPropertyListened listener)
                {
                    lock (m_Providers)
                    {
                        if (m_Providers.Count > 0)
                        {
                            m_Providers[m_Providers.Count - 1].OnUnregisterOverlayNotify(listener);
                        }
                    }
                }

                /// <summary>
                /// Both values come from the overlay selection set in the constructor.
                /// </summary>
                public BSControlProviderType ProviderType => m_OverlaySel.ProviderType;
                public BSControlFeature FeatureID => m_OverlaySel.Feature;
                /// <summary>
                /// Online means at least one feature provider is on the stack, regardless of
                /// whether it is available.
                /// </summary>
                public bool IsOnline
                {
                    get
                    {
                        // Locked so the count is read consistently with the Add and Remove calls
                        // in OnFeatureOnline and OnFeatureOffline.
                        lock (m_Providers)
                        {
                            // The provider is online only if at least one Feature Provider is registered
                            return m_Providers.Count > 0;
                        }
                    }
                }
                // the top provider is offline, still online can be back when provider becomes back
                public virtual bool IsAvailable => m_State.FeatureState.Ready == 1;
                // add overlay control access detect (Mic Basic control is not physical feature)
                public virtual bool IsPhysicalFeature => true;
                // no overlay ui must be physical and no connection from MicStatus module
                public bool IsAssigned => m_pOverlayListener != null;
                /// <summary>
                /// Gives subclasses access to the assigned listener; null until RegisterNotify has
                /// been called.
                /// </summary>
                protected QECommon.Feature.IOverlayControlPropertyListened? OverlayControl => m_pOverlayListener;

                // Availability Changed Handler
                private void OnProviderAvailabilityChanged(FRBSControlFeature.IFRBSFeatureProvider provider)
                {
                    // Called through each provider's availability callback, possibly on that
                    // provider's thread. It recomputes readiness across the whole stack, not only
                    // for the provider that changed.
                    bool bChanged = false;
                    bool bReady = false;
                    // The lock keeps the All() scan consistent with concurrent online and offline
                    // changes.
                    lock (m_Providers)
                    {
                        // Judge whether to notify availability change
                        bReady = m_Providers.Count > 0 && m_Providers.All(p => p.IsAvailable());
                        if (QECommon.BYTE.Convert(m_State.FeatureState.Ready) != bReady)
                        {
                            m_State.FeatureState.Ready = QECommon.BYTE.Convert(bReady);
                            bChanged = true;
                        }
                    }

                    // Notify availability change
                    if (bChanged) m_pOwner?.OnFeatureAvailabilityChanged(in m_State);
                }
            }
            /// @brief Macro Controler, Overlay will use notify listener and send the macro to the Macro Provider
            public class MacroFeatureControler : FRBSController.FRBSFeatureController
            {
                /// <summary>
                /// Name of the macro to play when an action carries no content; empty means none is
                /// selected.
                /// </summary>
                private string m_MacroSelection = string.Empty;
                /// <summary>
                /// No owner is passed, so availability changes for the macro feature are not
                /// reported.
                /// </summary>
                public MacroFeatureControler() : base(BSControlProviderType.TYPE_MACRO, BSControlFeature.MACRO_CONTROL)
                {
                }
                /// <summary>
                /// If an earlier selection exists, that macro is stopped on the top provider before
                /// the new selection is stored. When the old selection is empty, nothing is
                /// stopped.
                /// </summary>
                public void SetMacroSelection(string macro)
                {
                    // Stop Macro Play when Macro Selection Changed
                    if (m_MacroSelection != string.Empty)
                    {
                        // The top provider is cast to IFRBSMacroFeatureProvider; a provider that
                        // does not implement it throws InvalidCastException here.
                        lock (m_Providers)
                        {
                            if (m_Providers.Count > 0)
                            {
                                // Macro Player is the last provider (unique)
                                ((QEService.FRBSSoftwareProviderFeature.IFRBSMacroFeatureProvider)m_Providers[m_Providers.Count - 1]).OnMacroStopTriggered(m_MacroSelection);
                            }
                        }
                    }
                    // Stored even when no provider is online, so it takes effect once one arrives.
                    m_MacroSelection = macro;
                }
                /// <summary>
                /// Sends a stop with an empty name to the top provider; what an empty name stops is
                /// decided by the provider.
                /// </summary>
                private void StopRunningMacro()
                {
                    lock (m_Providers)
                    {
                        if (m_Providers.Count > 0)
                        {
                            // Macro Player is the last provider (unique)
                            ((QEService.FRBSSoftwareProviderFeature.IFRBSMacroFeatureProvider)m_Providers[m_Providers.Count - 1]).OnMacroStopTriggered(string.Empty);
                        }
                    }
                }
                /// <summary>
                /// Content takes priority: a non-empty pContent name is played and the stored
                /// selection is ignored. Without content, the stored selection plays if set;
                /// otherwise nothing happens. value, mode, wheel index and bAction are not used.
                /// </summary>
                public override void Action(Int32 value, QECommon.MACRO_ITEM? pContent = null, FRBSControlFeature.BSControlMode mode = FRBSControlFeature.BSControlMode.CLASSIC, Int32 WheelModeIndex = 0, bool bAction = true)
                {
                    // notify the feature to handle, feature is only notified when the top provider supports it
                    lock (m_Providers)
                    {
                        // Unlike the base Action, nothing is sent to the overlay and availability
                        // is not checked.
                        if (m_Providers.Count > 0)
                        {
                            // Macro Player is the last provider (unique)
                            var macroProvider = (QEService.FRBSSoftwareProviderFeature.IFRBSMacroFeatureProvider)m_Providers[m_Providers.Count - 1];

                            // TriggerMacro(if content defined, or selected), Release all done in MacroPlayer
                            if (pContent.HasValue && pContent.Value.Name.Length > 0)
                            {
                                // Return skips the stored-selection fallback, so exactly one macro
                                // is triggered per call.
                                macroProvider.OnMacroTriggered(pContent.Value.Name);
                                return;
                            }

                            // Empty content and an empty selection together trigger nothing.
                            if (m_MacroSelection != string.Empty)
                            {
                                macroProvider.OnMacroTriggered(m_MacroSelection);
                            }
                        }
                        else
                        {
                            // Logged rather than thrown, so a press with no macro provider online
                            // is dropped.
                            QEDebug.Log.Error("MacroFeatureControler.Action called with no available provider");
                        }
                    }
                }

                // register a listener for overlay control
                public override void RegisterNotify(QECommon.Feature.IOverlayControlPropertyListened listener)
                {
                    // Adds nothing to the base behaviour.
                    base.RegisterNotify(listener);
                }
                /// <summary>
                /// Every unregister stops running macros, even one that only lowers the reference
                /// count.
                /// </summary>
                public override void UnregisterNotify(QECommon.Feature.IOverlayControlPropertyListened listener)
                {
                    base.UnregisterNotify(listener);
                    // Runs after the base release, so the stop reaches whichever provider is then
                    // on top.
                    StopRunningMacro();
                }
                /// <summary>
                /// False keeps the base Action's page notification from firing for this controller.
                /// </summary>
                public override bool IsPhysicalFeature => false;
            };
            /// @brief Basic Feature Controler, Overlay will use notify listener and send the action content to the provider
            public class BasicFeatureControler : FRBSController.FRBSFeatureController
            {
                /// <summary>
                /// Defaults to TYPE_BASIC; SystemFeatureController passes TYPE_SYSTEM through the
                /// same constructor.
                /// </summary>
                public BasicFeatureControler(FRBSControlFeature.BSControlFeature feature, FRBSControlFeature.BSControlProviderType type = FRBSControlFeature.BSControlProviderType.TYPE_BASIC)
                    : base(type, feature)
                {
                }
                /// <summary>
                /// pContent has no default in this override. A call through a base-class reference
                /// without pContent uses the base default of null, so it logs an error and returns.
                /// </summary>
                public override void Action(Int32 value, QECommon.MACRO_ITEM? pContent, FRBSControlFeature.BSControlMode mode = FRBSControlFeature.BSControlMode.CLASSIC, Int32 WheelModeIndex = 0, bool bAction = true)
                {
                    // Content is required because the provider needs the action item to execute.
                    if (!pContent.HasValue)
                    {
                        QEDebug.Log.Error("BasicFeatureControler.Action called with null pContent");
                        return;
                    }

                    // notify the feature to handle, feature is only notified when the top provider supports it
                    lock (m_Providers)
                    {
                        // With no provider the call is dropped silently, with no log entry.
                        if (m_Providers.Count > 0)
                        {
                            // Basic Software is the last provider (unique)
                            var provider = (QEService.FRBSSoftwareProviderFeature.IFRBSSoftwareFeatureProvider)m_Providers[m_Providers.Count - 1];
                            // The top provider is cast to IFRBSSoftwareFeatureProvider, and an
                            // incompatible provider throws InvalidCastException. bAction and
                            // availability are not checked.
                            provider.OnAction(pContent.Value, value);

                            // For Overlay keep listening action on content (Menu highlight), start/release
                            OverlayControl?.OnFeatureExcuteChanged(new QECommon.FEATURE_EXCUTE { ProviderType = this.ProviderType, Feature = this.FeatureID, ID = pContent.Value.Name, WheelIndex = WheelModeIndex });
                        }
                    }
                }
                /// <summary>
                /// False matches the other software controllers; the overlay is updated through
                /// OnFeatureExcuteChanged instead.
                /// </summary>
                public override bool IsPhysicalFeature => false;
            }
            /// @brief Special Feature Controler, Overlay will use notify listener, but don't need to send the feature to provider
            public class SpecialFeatureController : FRBSController.FRBSFeatureController
            {
                /// <summary>
                /// Used for software features that carry no content; the caller chooses the
                /// provider type.
                /// </summary>
                public SpecialFeatureController(FRBSControlFeature.BSControlFeature feature, FRBSControlFeature.BSControlProviderType type)
                    : base(type, feature)
                {
                }
                /// <summary>
                /// Passes value and bAction straight to the top provider, without the availability
                /// gate the base Action applies, then reports an EXCUTE event to the overlay.
                /// </summary>
                public override void Action(Int32 value, QECommon.MACRO_ITEM? pContent, FRBSControlFeature.BSControlMode mode = FRBSControlFeature.BSControlMode.CLASSIC, Int32 WheelModeIndex = 0, bool bAction = true)
                {
                    // notify the feature to handle, feature is only notified when the top provider supports it
                    lock (m_Providers)
                    {
                        // No provider means neither the provider nor the overlay is told anything.
                        if (m_Providers.Count > 0)
                        {
                            // Basic Software is the last provider (unique)
                            var provider = m_Providers[m_Providers.Count - 1];
                            // Uses the generic IFRBSFeatureProvider interface, so no cast is
                            // needed.
                            provider.OnFeatureRouteAction(value, bAction);

                            // For Overlay keep listening action on content (Menu highlight), start/release
                            OverlayControl?.OnFeatureExcuteChanged(new QECommon.FEATURE_EXCUTE { ProviderType = this.ProviderType, Feature = this.FeatureID, ID = string.Empty, ExcuteFlag = QECommon.FeatureExcute.EXCUTE, WheelIndex = WheelModeIndex });
                        }
                    }
                }

                /// <summary>
                /// Keeps the base physical-only page notification from firing.
                /// </summary>
                public override bool IsPhysicalFeature => false;
            }
            /// @brief Media Feature Controler, Overlay will use notify listener, but don't need to send the action content to the provider
            public class MediaFeatureControler : FRBSController.SpecialFeatureController
            {
                /// <summary>
                /// Fixes the provider type to TYPE_MEDIA; it otherwise behaves like
                /// SpecialFeatureController.
                /// </summary>
                public MediaFeatureControler(FRBSControlFeature.BSControlFeature feature)
                    : base(feature, FRBSControlFeature.BSControlProviderType.TYPE_MEDIA)
                {
                }
            }
            /// @brief Empty Feature Controler, never available
            public class EmptyFeatureController : FRBSController.SpecialFeatureController
            {
                /// <summary>
                /// Used for the NONE feature of the empty provider type, which the Action overlay
                /// check already skips.
                /// </summary>
                public EmptyFeatureController(FRBSControlFeature.BSControlFeature feature)
                    : base(feature, FRBSControlFeature.BSControlProviderType.TYPE_EMPTY)
                {
                }

                /// <summary>
                /// Always false, whatever m_State holds. A provider on this stack therefore still
                /// receives actions through the special Action path.
                /// </summary>
                public override bool IsAvailable => false;
            }
            /// @brief System Feature Controler, Overlay will use notify listener and send the action content to the provider
            public class SystemFeatureController : FRBSController.BasicFeatureControler
            {
                /// <summary>
                /// Same content-driven action as BasicFeatureControler, but routed under
                /// TYPE_SYSTEM.
                /// </summary>
                public SystemFeatureController(FRBSControlFeature.BSControlFeature feature)
                    : base(feature, FRBSControlFeature.BSControlProviderType.TYPE_SYSTEM)
                {
                }
            }

            //***************** Controler of Product on ProviderType Instance Begin ***************
            public abstract class FRBSProductController
            {
                /// <summary>
                /// Providers of this type that are currently online. IsOnline is derived from its
                /// count.
                /// </summary>
                protected readonly List<FRBSControlFeature.IFRBSProvider> m_Providers = new List<FRBSControlFeature.IFRBSProvider>();

                // Online Or Offline Count is zero, means no provider is available
                protected abstract SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> FeatureControlers { get; }

                /// <summary>
                /// Subclasses fill their own feature map in their constructors.
                /// </summary>
                protected FRBSProductController() { }

                // ******* FRBSProductController Online/Offline Implementation *******
                public virtual void OnProviderOnline(FRBSControlFeature.IFRBSProvider provider)
                {
                    // The hash code is logged to tell apart providers of the same type.
                    QEDebug.Log.Info($"OnProviderOnline {provider.GetProviderType()} - {provider.GetHashCode()}");


                    // Try to find a feature provider with matching feature
                    // Add new Provider into FRBSControlFeature.FRBSFeatureController
                    foreach (var kvp in provider.GetFeatures())
                    {
                        // Provider features with no controller for this product type are skipped;
                        // a Q950 provider's MEDIA_NEXT feature, for example, is ignored.
                        if (FeatureControlers.TryGetValue(kvp.Key, out var foundControler))
                        {
                            foundControler?.OnFeatureOnline(kvp.Value);
                        }
                    }
                    // Added after its features have come online, so the provider counts as online
                    // only once its features are attached.
                    m_Providers.Add(provider);
                }
                /// <summary>
                /// Removes the provider before taking its features offline, the reverse of the
                /// online order. Removing a provider that was never added leaves the list
                /// unchanged, but its features are still sent offline.
                /// </summary>
                public virtual void OnProviderOffline(FRBSControlFeature.IFRBSProvider provider)
                {
                    QEDebug.Log.Info($"OnProviderOffline {provider.GetProviderType()} - {provider.GetHashCode()}");

                    // Remove Provider from FRBSControlFeature.FRBSFeatureController
                    m_Providers.Remove(provider);
                    // Reads the provider's feature list as it is now. Features added or removed
                    // since it came online are not matched against what was attached.
                    foreach (var kvp in provider.GetFeatures())
                    {
                        if (FeatureControlers.TryGetValue(kvp.Key, out var foundControler))
                        {
                            foundControler?.OnFeatureOffline(kvp.Value);
                        }
                    }
                }

                /// <summary>
                /// Throws KeyNotFoundException if this product type does not define the feature.
                /// </summary>
                public virtual FRBSControlFeature.FRBSController.FRBSFeatureController GetFeatureControler(FRBSControlFeature.BSControlFeature featureType)
                {
                    // Returns the shared controller instance; there is one per feature per product
                    // type.
                    return FeatureControlers[featureType];
                }

                /// <summary>
                /// Not locked; it reads the current list count.
                /// </summary>
                public bool IsOnline => m_Providers.Count > 0;
                /// <summary>
                /// Only the Q950 and QStream-family controllers override this to true, which
                /// enables status and volume reports to the owner.
                /// </summary>
                public virtual bool IsPhysical => false;
                /// <summary>
                /// True if any feature controller of this product has an overlay listener stored.
                /// </summary>
                public virtual bool IsAssigned => FeatureControlers.Values.Any(fc => fc.IsAssigned);

                // ************************* FRBSController Life Cycle ********************
                public virtual void OnCreate() { }
                /// <summary>
                /// Takes every recorded provider's features offline but leaves m_Providers
                /// populated, so IsOnline can still be true afterwards.
                /// </summary>
                public virtual void OnDestroy()
                {
                    // When destruct, do OnOffline for all feature providers
                    foreach (var provider in m_Providers)
                    {
                        // The same matching rule as OnProviderOffline: features without a
                        // controller are skipped.
                        foreach (var kvp in provider.GetFeatures())
                        {
                            if (FeatureControlers.TryGetValue(kvp.Key, out var foundControler))
                            {
                                foundControler?.OnFeatureOffline(kvp.Value);
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Serves both TYPE_Q950 and TYPE_Q950X; the provider type passed in is stamped into
            /// each feature controller's overlay selection and state.
            /// </summary>
            private class FRBSQ950Controller : FRBSControlFeature.FRBSController.FRBSProductController
            {
                // ***************************  Provider Event Begin ***************

                private SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> m_FeatureControlers;
                /// <summary>
                /// Backs the abstract map with a private field filled once in the constructor.
                /// </summary>
                protected override SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> FeatureControlers { get => m_FeatureControlers; }

                /// <summary>
                /// Each feature controller receives the owner, so availability changes for these
                /// features are reported.
                /// </summary>
                public FRBSQ950Controller(FRBSControlFeature.BSControlProviderType providerType, FRBSControlFeature.IFRBSProviderPropertyChanged owner)
                {
                    // Nine features. Rotation and press defaults elsewhere point to RENDER_VOLUME,
                    // CAPTURE_MIC_ON_OFF and RENDER_GC_BALANCE, which are all present here.
                    m_FeatureControlers = new SortedDictionary<BSControlFeature, FRBSFeatureController> {
                        {BSControlFeature.RENDER_VOLUME, new FRBSFeatureController(providerType,owner,BSControlFeature.RENDER_VOLUME) },
                        {BSControlFeature.CAPTURE_MIC_ON_OFF, new FRBSFeatureController(providerType,owner,BSControlFeature.CAPTURE_MIC_ON_OFF) },
                        {BSControlFeature.RENDER_SPATIAL_SWITCH, new FRBSFeatureController(providerType,owner,BSControlFeature.RENDER_SPATIAL_SWITCH) },
                        {BSControlFeature.AMBIENT_SOUND_SWITCH, new FRBSFeatureController(providerType,owner,BSControlFeature.AMBIENT_SOUND_SWITCH) },
                        {BSControlFeature.RENDER_GC_BALANCE, new FRBSFeatureController(providerType,owner,BSControlFeature.RENDER_GC_BALANCE) },
                        {BSControlFeature.RENDER_EQ_SWITCH, new FRBSFeatureController(providerType,owner,BSControlFeature.RENDER_EQ_SWITCH) },
                        {BSControlFeature.CAPTURE_MIC_GAIN, new FRBSFeatureController(providerType,owner,BSControlFeature.CAPTURE_MIC_GAIN) },
                        {BSControlFeature.SIDETONE_CONTROL, new FRBSFeatureController(providerType,owner,BSControlFeature.SIDETONE_CONTROL) },
                        {BSControlFeature.FOOTSTEP_SWITCH, new FRBSFeatureController(providerType,owner,BSControlFeature.FOOTSTEP_SWITCH) },
                    };
                }
                // ********************** FRBSQ950Controller Implementation **********************
                public override bool IsPhysical => true;
            }
            /// <summary>
            /// Feature set for TYPE_QSTREAM: five capture-side features, including POLAR_PATTERN.
            /// </summary>
            private class FRBSQStreamController : FRBSControlFeature.FRBSController.FRBSProductController
            {
                // ***************************  Provider Event Begin ***************

                private SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> m_FeatureControlers;
                protected override SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> FeatureControlers { get => m_FeatureControlers; }

                /// <summary>
                /// Like the Q950 controller, each feature controller is given the owner so its
                /// readiness is reported.
                /// </summary>
                public FRBSQStreamController(FRBSControlFeature.BSControlProviderType providerType, FRBSControlFeature.IFRBSProviderPropertyChanged owner)
                {
                    // Features a provider offers outside these five keys are ignored when it comes
                    // online.
                    m_FeatureControlers = new SortedDictionary<BSControlFeature, FRBSFeatureController> {
                        {BSControlFeature.CAPTURE_MIC_ON_OFF, new FRBSFeatureController(providerType,owner,BSControlFeature.CAPTURE_MIC_ON_OFF)},
                        {BSControlFeature.CAPTURE_MIC_GAIN, new FRBSFeatureController(providerType,owner,BSControlFeature.CAPTURE_MIC_GAIN)},
                        {BSControlFeature.SIDETONE_CONTROL, new FRBSFeatureController(providerType,owner,BSControlFeature.SIDETONE_CONTROL)},
                        {BSControlFeature.CAPTURE_EQ_SWITCH, new FRBSFeatureController(providerType,owner,BSControlFeature.CAPTURE_EQ_SWITCH)},
                        {BSControlFeature.POLAR_PATTERN, new FRBSFeatureController(providerType,owner,BSControlFeature.POLAR_PATTERN)},
                    };
                }
                /// <summary>
                /// Physical, so online, offline and volume changes are reported to the owner.
                /// </summary>
                public override bool IsPhysical => true;
            }
            /// <summary>
            /// TYPE_QSTREAM_TALK gets four features and no POLAR_PATTERN.
            /// </summary>
            private class FRBSQStreamTalkController : FRBSControlFeature.FRBSController.FRBSProductController
            {
                // ***************************  Provider Event Begin ***************

                private SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> m_FeatureControlers;
                protected override SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> FeatureControlers { get => m_FeatureControlers; }

                /// <summary>
                /// Same construction pattern as the other physical product controllers.
                /// </summary>
                public FRBSQStreamTalkController(FRBSControlFeature.BSControlProviderType providerType, FRBSControlFeature.IFRBSProviderPropertyChanged owner)
                {
                    m_FeatureControlers = new SortedDictionary<BSControlFeature, FRBSFeatureController> {
                        {BSControlFeature.CAPTURE_MIC_ON_OFF, new FRBSFeatureController(providerType,owner,BSControlFeature.CAPTURE_MIC_ON_OFF)},
                        {BSControlFeature.CAPTURE_MIC_GAIN, new FRBSFeatureController(providerType,owner,BSControlFeature.CAPTURE_MIC_GAIN)},
                        {BSControlFeature.SIDETONE_CONTROL, new FRBSFeatureController(providerType,owner,BSControlFeature.SIDETONE_CONTROL)},
                        {BSControlFeature.CAPTURE_EQ_SWITCH, new FRBSFeatureController(providerType,owner,BSControlFeature.CAPTURE_EQ_SWITCH)},
                    };
                }
                /// <summary>
                /// Physical like the other QStream controllers.
                /// </summary>
                public override bool IsPhysical => true;
            }
            /// <summary>
            /// TYPE_QSTREAM_STUDIO gets the QStream set plus AUDIO_VOICE_MONITOR.
            /// </summary>
            private class FRBSQStreamStudioController : FRBSControlFeature.FRBSController.FRBSProductController
            {
                // ***************************  Provider Event Begin ***************

                private SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> m_FeatureControlers;
                protected override SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> FeatureControlers { get => m_FeatureControlers; }

                /// <summary>
                /// Six feature controllers, all reporting to the owner.
                /// </summary>
                public FRBSQStreamStudioController(FRBSControlFeature.BSControlProviderType providerType, FRBSControlFeature.IFRBSProviderPropertyChanged owner)
                {
                    m_FeatureControlers = new SortedDictionary<BSControlFeature, FRBSFeatureController> {
                        {BSControlFeature.CAPTURE_MIC_ON_OFF, new FRBSFeatureController(providerType,owner,BSControlFeature.CAPTURE_MIC_ON_OFF)},
                        {BSControlFeature.CAPTURE_MIC_GAIN, new FRBSFeatureController(providerType,owner,BSControlFeature.CAPTURE_MIC_GAIN)},
                        {BSControlFeature.SIDETONE_CONTROL, new FRBSFeatureController(providerType,owner,BSControlFeature.SIDETONE_CONTROL)},
                        {BSControlFeature.CAPTURE_EQ_SWITCH, new FRBSFeatureController(providerType,owner,BSControlFeature.CAPTURE_EQ_SWITCH)},
                        {BSControlFeature.POLAR_PATTERN, new FRBSFeatureController(providerType,owner,BSControlFeature.POLAR_PATTERN)},
                        {BSControlFeature.AUDIO_VOICE_MONITOR, new FRBSFeatureController(providerType,owner,BSControlFeature.AUDIO_VOICE_MONITOR)},
                    };
                }
                /// <summary>
                /// Physical, so status and volume reach the owner.
                /// </summary>
                public override bool IsPhysical => true;
            }

            /// <summary>
            /// Not physical, so macro providers never produce status or volume reports.
            /// </summary>
            private class FRBSMacroController : FRBSControlFeature.FRBSController.FRBSProductController
            {
                // ***************************  Provider Event Begin ***************
                // 10x = Macro Click

                private SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> m_FeatureControlers;
                protected override SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> FeatureControlers { get => m_FeatureControlers; }

                // ********************** FRBSMacroController Implementation **********************
                public FRBSMacroController()
                {
                    // A single feature. The macro feature controller expects its top provider to
                    // implement IFRBSMacroFeatureProvider.
                    m_FeatureControlers = new SortedDictionary<BSControlFeature, FRBSFeatureController> {
                        {BSControlFeature.MACRO_CONTROL,new MacroFeatureControler() }};
                }
            }
            /// <summary>
            /// Not physical; its four media feature controllers report to no owner.
            /// </summary>
            private class FRBSMediaController : FRBSControlFeature.FRBSController.FRBSProductController
            {
                // ***************************  Provider Event Begin ***************
                // 20x = Media Related

                private SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> m_FeatureControlers;
                protected override SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> FeatureControlers { get => m_FeatureControlers; }

                // ********************** FRBSMediaController Implementation **********************
                public FRBSMediaController()
                {
                    // All four use MediaFeatureControler, so actions pass straight to the top
                    // provider without the availability gate.
                    m_FeatureControlers = new SortedDictionary<BSControlFeature, FRBSFeatureController> {
                        {BSControlFeature.MEDIA_PLAY_PAUSE,new MediaFeatureControler(BSControlFeature.MEDIA_PLAY_PAUSE) },
                        {BSControlFeature.MEDIA_PREVIOUS_NEXT,new MediaFeatureControler(BSControlFeature.MEDIA_PREVIOUS_NEXT) },
                        {BSControlFeature.MEDIA_PREVIOUS,new MediaFeatureControler(BSControlFeature.MEDIA_PREVIOUS) },
                        {BSControlFeature.MEDIA_NEXT,new MediaFeatureControler(BSControlFeature.MEDIA_NEXT) },
                   };
                }
            }

            /// <summary>
            /// Not physical. BASIC_MOUSE_EVENT and BASIC_KEY_EVENT exist in the enum but get no
            /// controller here, so GetFeatureControler throws for them.
            /// </summary>
            private class FRBSBasicController : FRBSControlFeature.FRBSController.FRBSProductController
            {
                // ***************************  Provider Event Begin ***************
                // 10x = Basic Action Related

                private SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> m_FeatureControlers;
                protected override SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> FeatureControlers { get => m_FeatureControlers; }

                // ********************** FRBSBasicController Implementation **********************
                public FRBSBasicController()
                {
                    // Each entry requires MACRO_ITEM content on Action and casts its provider to
                    // IFRBSSoftwareFeatureProvider.
                    m_FeatureControlers = new SortedDictionary<BSControlFeature, FRBSFeatureController> {
                        {BSControlFeature.BASIC_LAUNCH_APP,new BasicFeatureControler(BSControlFeature.BASIC_LAUNCH_APP)},
                        {BSControlFeature.BASIC_OPEN_URL,new BasicFeatureControler(BSControlFeature.BASIC_OPEN_URL)},
                        {BSControlFeature.BASIC_HOTKEY,new BasicFeatureControler(BSControlFeature.BASIC_HOTKEY)},
                    };
                }
            }
            /// <summary>
            /// Not physical; it covers the four system features 110 to 113.
            /// </summary>
            private class FRBSSystemController : FRBSControlFeature.FRBSController.FRBSProductController
            {
                // ***************************  Provider Event Begin ***************
                // 110 = System Mouse Scroll
                // 111 = System Screenshot
                // 112 = System Xbox Game Bar
                // 113 = System search

                private SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> m_FeatureControlers;
                protected override SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> FeatureControlers { get => m_FeatureControlers; }

                // ********************** FRBSSystemController Implementation **********************
                public FRBSSystemController()
                {
                    // System controllers inherit the content requirement from
                    // BasicFeatureControler.
                    m_FeatureControlers = new SortedDictionary<BSControlFeature, FRBSFeatureController> {
                        {BSControlFeature.SYSTEM_MOUSE_SCROLL,new SystemFeatureController(BSControlFeature.SYSTEM_MOUSE_SCROLL)},
                        {BSControlFeature.SYSTEM_SCREENSHOT,new SystemFeatureController(BSControlFeature.SYSTEM_SCREENSHOT)},
                        {BSControlFeature.SYSTEM_XBOX_GAMEBAR,new SystemFeatureController(BSControlFeature.SYSTEM_XBOX_GAMEBAR)},
                        {BSControlFeature.SYSTEM_SEARCH,new SystemFeatureController(BSControlFeature.SYSTEM_SEARCH)},
                   };
                }
            }

            /// <summary>
            /// Holds the single NONE feature, so lookups for an unassigned slot (TYPE_EMPTY, NONE)
            /// resolve without throwing.
            /// </summary>
            private class FRBSEmptyController : FRBSControlFeature.FRBSController.FRBSProductController
            {
                // ***************************  Provider Event Begin ***************
                // 00x = Other Action Related

                private SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> m_FeatureControlers;
                protected override SortedDictionary<FRBSControlFeature.BSControlFeature, FRBSControlFeature.FRBSController.FRBSFeatureController> FeatureControlers { get => m_FeatureControlers; }

                // ********************** FRBSEmptyController Implementation **********************
                public FRBSEmptyController()
                {
                    // Its controller reports IsAvailable as false and skips overlay page updates.
                    m_FeatureControlers = new SortedDictionary<BSControlFeature, FRBSFeatureController> { { BSControlFeature.NONE, new EmptyFeatureController(BSControlFeature.NONE) }, };
                }
            }
        }

        /// <summary>
        /// Receiver used by both Service and Client. The last four members have empty default
        /// bodies, so implementers may leave them out.
        /// </summary>
        public interface IBSFeatureRouteListened
        {
            /// <summary>
            /// Receives the control mode from the profile, from IPC sets on the service side, or
            /// from subscriptions on the client side.
            /// </summary>
            void OnControlModeChanged(in QECommon.CONTROL_MODE value);
            void OnClassicItemChanged(in QECommon.CLASSIC_ITEM value);
            void OnRadialItemsChanged(in QECommon.RADIAL_ITEMS value);
            void OnClassicMacroSelectionChanged(in QECommon.STRING value);
            /// <summary>
            /// Default bodies drop these notifications unless the implementer overrides them.
            /// </summary>
            void OnIsClassicFirstChanged(in Byte value) { }
            void OnIsRadialFirstChanged(in Byte value) { }
            void OnIsMacroFirstChanged(in Byte value) { }
            void OnProviderStatusChanged(in QECommon.BS_PROVIDERS value) { }
        }
        /// <summary>
        /// Server side of the configuration. Each setting has a profile store (…Prof) and an IPC
        /// property (…Prop.Service). Profile changes go to both the listener and IPC clients; IPC
        /// changes go only to the listener.
        /// </summary>
        public class Service : QECommon.Feature.IFeature,
            QECommon.IPropListened<QECommon.BSControlModeProp, QECommon.CONTROL_MODE>,
            QECommon.IPropListened<QECommon.BSClassicPressProp, QECommon.CLASSIC_ITEM_CONFIG>,
            QECommon.IPropListened<QECommon.BSClassicLongPressProp, QECommon.CLASSIC_ITEM_CONFIG>,
            QECommon.IPropListened<QECommon.BSClassicRotateProp, QECommon.CLASSIC_ITEM_CONFIG>,
            QECommon.IPropListened<QECommon.BSClassicPressRotateProp, QECommon.CLASSIC_ITEM_CONFIG>,
            QECommon.IPropListened<QECommon.BSRadialItemsProp, QECommon.RADIAL_ITEMS>,
            QECommon.IPropListened<QECommon.BSClassicMacroSelectionProp, QECommon.STRING>,
            // Provider status does not need to be listened, because it is updated by the service itself
            QECommon.IPropListened<QECommon.BSIsClassicFirstProp, Byte>,
            QECommon.IPropListened<QECommon.BSIsRadialFirstProp, Byte>,
            QECommon.IPropListened<QECommon.BSIsMacroFirstProp, Byte>
        {
            /// <summary>
            /// Profile shared by all stores; set once in the constructor.
            /// </summary>
            private QECommon.IProfile m_Profile;
            private QECommon.MessageOwner m_MessageOwner;
            private QECommon.ServiceIPC m_ServiceIPC;
            /// <summary>
            /// Receives every setting change from both the profile and IPC paths.
            /// </summary>
            private FRBSControlFeature.IBSFeatureRouteListened m_Listener;
            // Profile(s)
            private readonly QECommon.BSControlModeProf m_ControlModeProf;
            private readonly QECommon.BSClassicPressProf m_ClassicPressProf;
            private readonly QECommon.BSClassicLongPressProf m_ClassicLongPressProf;
            private readonly QECommon.BSClassicRotateProf m_ClassicRotateProf;
            private readonly QECommon.BSClassicPressRotateProf m_ClassicPressRotateProf;
            private readonly QECommon.BSRadialItemsProf m_RadialItemsProf;
            private readonly QECommon.BSClassicMacroSelectionProf m_ClassiMacroSelectionProf;
            private readonly QECommon.BSIsClassicFirstProf m_IsClassicFirstProf;
            private readonly QECommon.BSIsRadialFirstProf m_IsRadialFirstProf;
            private readonly QECommon.BSIsMacroFirstProf m_IsMacroFirstProf;
            // Widget(s)
            private readonly QECommon.BSControlModeProp.Service m_ModeProp;
            private readonly QECommon.BSClassicPressProp.Service m_ClassicPressProp;
            private readonly QECommon.BSClassicLongPressProp.Service m_ClassicLongPressProp;
            private readonly QECommon.BSClassicRotateProp.Service m_ClassicRotateProp;
            private readonly QECommon.BSClassicPressRotateProp.Service m_ClassicPressRotateProp;
            private readonly QECommon.BSRadialItemsProp.Service m_RadialItemsProp;
            private readonly QECommon.BSClassicMacroSelectionProp.Service m_ClassiMacroSelectionProp;
            /// <summary>
            /// Has no profile store: provider status is published only through SetProviderStatus.
            /// </summary>
            private readonly QECommon.BSProviderStatusProp.Service m_ProviderStatusProp;
            private readonly QECommon.BSIsClassicFirstProp.Service m_IsClassicFirstProp;
            private readonly QECommon.BSIsRadialFirstProp.Service m_IsRadialFirstProp;
            private readonly QECommon.BSIsMacroFirstProp.Service m_IsMacroFirstProp;

            /// <summary>
            /// Only creates the objects; nothing is connected until Register, and OnProfileStarted
            /// pushes the initial values.
            /// </summary>
            public Service(
                QECommon.IProfile profile, QECommon.MessageOwner messageOwner, QECommon.ServiceIPC ipc, FRBSControlFeature.IBSFeatureRouteListened listener)
            {
                m_Profile = profile;
                m_MessageOwner = messageOwner;
                m_ServiceIPC = ipc;
                m_Listener = listener;

                // profile
                m_ControlModeProf = new QECommon.BSControlModeProf();
                m_ClassicPressProf = new QECommon.BSClassicPressProf();
                m_ClassicLongPressProf = new QECommon.BSClassicLongPressProf();
                m_ClassicRotateProf = new QECommon.BSClassicRotateProf();
                m_ClassicPressRotateProf = new QECommon.BSClassicPressRotateProf();
                m_RadialItemsProf = new QECommon.BSRadialItemsProf();
                m_ClassiMacroSelectionProf = new QECommon.BSClassicMacroSelectionProf();
                m_IsClassicFirstProf = new QECommon.BSIsClassicFirstProf();
                m_IsRadialFirstProf = new QECommon.BSIsRadialFirstProf();
                m_IsMacroFirstProf = new QECommon.BSIsMacroFirstProf();

                // Widget
                m_ModeProp = new QECommon.BSControlModeProp.Service();
                m_ClassicPressProp = new QECommon.BSClassicPressProp.Service();
                m_ClassicLongPressProp = new QECommon.BSClassicLongPressProp.Service();
                m_ClassicRotateProp = new QECommon.BSClassicRotateProp.Service();
                m_ClassicPressRotateProp = new QECommon.BSClassicPressRotateProp.Service();
                m_RadialItemsProp = new QECommon.BSRadialItemsProp.Service();
                m_ClassiMacroSelectionProp = new QECommon.BSClassicMacroSelectionProp.Service();
                m_ProviderStatusProp = new QECommon.BSProviderStatusProp.Service();
                m_IsClassicFirstProp = new QECommon.BSIsClassicFirstProp.Service();
                m_IsRadialFirstProp = new QECommon.BSIsRadialFirstProp.Service();
                m_IsMacroFirstProp = new QECommon.BSIsMacroFirstProp.Service();
            }

            // ******* IFeature Implementation *******
            public bool Register()
            {
                // Default Action Config
                QECommon.CLASSIC_ITEM_CONFIG m_DefaultPressConfig = new QECommon.CLASSIC_ITEM_CONFIG
                {
                    Enable = 1,
                    Feature = new QECommon.FEATURE_SELECTION
                    {
                        ProviderType = FRBSControlFeature.BSControlProviderType.TYPE_Q950,
                        FeatureID = FRBSControlFeature.BSControlFeature.CAPTURE_MIC_ON_OFF
                    }
                };

                // Long press defaults to the empty feature, the same as
                // GetBSControlUserProfileDefaultValue.
                QECommon.CLASSIC_ITEM_CONFIG m_DefaultLongPressConfig = new QECommon.CLASSIC_ITEM_CONFIG
                {
                    Enable = 1,
                    Feature = new QECommon.FEATURE_SELECTION
                    {
                        ProviderType = FRBSControlFeature.BSControlProviderType.TYPE_EMPTY,
                        FeatureID = FRBSControlFeature.BSControlFeature.NONE
                    }
                };

                // Rotate defaults to Q950 render volume, hard-coded to TYPE_Q950 whatever the
                // product.
                QECommon.CLASSIC_ITEM_CONFIG m_DefaultRotateConfig = new QECommon.CLASSIC_ITEM_CONFIG
                {
                    Enable = 1,
                    Feature = new QECommon.FEATURE_SELECTION
                    {
                        ProviderType = FRBSControlFeature.BSControlProviderType.TYPE_Q950,
                        FeatureID = FRBSControlFeature.BSControlFeature.RENDER_VOLUME
                    }
                };
                // Press-rotate defaults to Q950 GC balance in the profile.
                QECommon.CLASSIC_ITEM_CONFIG m_DefaultPressRotateConfig = new QECommon.CLASSIC_ITEM_CONFIG
                {
                    Enable = 1,
                    Feature = new QECommon.FEATURE_SELECTION
                    {
                        ProviderType = FRBSControlFeature.BSControlProviderType.TYPE_Q950,
                        FeatureID = FRBSControlFeature.BSControlFeature.RENDER_GC_BALANCE
                    }
                };

                // profile
                m_ControlModeProf.Register(m_Profile,
                    new QECommon.CONTROL_MODE { }, OnProfileControlModeChanged, false, m_MessageOwner, true);
                // The same default objects are also passed to the matching IPC properties below,
                // so both layers start from the same values.
                m_ClassicPressProf.Register(m_Profile,
                    m_DefaultPressConfig, OnProfileClassicPressChanged, false, m_MessageOwner, true);
                m_ClassicLongPressProf.Register(m_Profile,
                    m_DefaultLongPressConfig, OnProfileClassicLongPressChanged, false, m_MessageOwner, true);
                m_ClassicRotateProf.Register(m_Profile,
                    m_DefaultRotateConfig, OnProfileClassicRotateChanged, false, m_MessageOwner, true);
                m_ClassicPressRotateProf.Register(m_Profile,
                    m_DefaultPressRotateConfig, OnProfileClassicPressRotateChanged, false, m_MessageOwner, true);
                m_ClassiMacroSelectionProf.Register(m_Profile,
                    new QECommon.STRING { }, OnProfilClassicMacroSelectionChanged, false, m_MessageOwner, true);
                m_RadialItemsProf.Register(m_Profile,
                    new QECommon.RADIAL_ITEMS { }, OnProfilRadialItemsChanged, false, m_MessageOwner, true);

                // The three priority flags default to 1.
                m_IsClassicFirstProf.Register(m_Profile,
                    1, OnProfilIsClassicFirstChanged, false, m_MessageOwner, true);
                m_IsRadialFirstProf.Register(m_Profile,
                    1, OnProfilIsRadialFirstChanged, false, m_MessageOwner, true);
                m_IsMacroFirstProf.Register(m_Profile,
                    1, OnProfilIsMacroFirstChanged, false, m_MessageOwner, true);


                // The mode property starts at CLASSIC, while the profile store was registered with
                // an empty CONTROL_MODE.
                m_ModeProp.Register(m_ServiceIPC, m_ControlModeProf, this, null, null, new QECommon.CONTROL_MODE { Mode = BSControlMode.CLASSIC });
                m_ClassicPressProp.Register(m_ServiceIPC, m_ClassicPressProf, this, null, null, m_DefaultPressConfig);
                m_ClassicLongPressProp.Register(m_ServiceIPC, m_ClassicLongPressProf, this, null, null, m_DefaultLongPressConfig);
                m_ClassicRotateProp.Register(m_ServiceIPC, m_ClassicRotateProf, this, null, null, m_DefaultRotateConfig);
                m_ClassicPressRotateProp.Register(m_ServiceIPC, m_ClassicPressRotateProf, this, null, null, m_DefaultPressRotateConfig);
                m_ClassiMacroSelectionProp.Register(m_ServiceIPC, m_ClassiMacroSelectionProf, this, null, null, new QECommon.STRING { });
                m_RadialItemsProp.Register(m_ServiceIPC, m_RadialItemsProf, this, null, null, default(QECommon.RADIAL_ITEMS));

                // Registered without a profile store or a listener, starting from an empty
                // provider map.
                m_ProviderStatusProp.Register(m_ServiceIPC, null, new QECommon.BS_PROVIDERS { });

                // The three flag properties default to 1, matching their profile stores.
                m_IsClassicFirstProp.Register(m_ServiceIPC, m_IsClassicFirstProf, this, null, null, 1);
                m_IsRadialFirstProp.Register(m_ServiceIPC, m_IsRadialFirstProf, this, null, null, 1);
                m_IsMacroFirstProp.Register(m_ServiceIPC, m_IsMacroFirstProf, this, null, null, 1);
                // Always returns true; the individual Register calls give back nothing that is
                // checked here.
                return true;
            }
            /// <summary>
            /// IPC properties are unregistered before the profile stores, so clients are cut off
            /// before persistence is released.
            /// </summary>
            public void Unregister()
            {
                // Algorithm
                m_IsMacroFirstProp.Unregister(m_ServiceIPC);
                // Flag properties first, then status, action configs and finally mode.
                m_IsRadialFirstProp.Unregister(m_ServiceIPC);
                m_IsClassicFirstProp.Unregister(m_ServiceIPC);
                // Status
                m_ProviderStatusProp.Unregister(m_ServiceIPC);
                // Action config
                m_RadialItemsProp.Unregister(m_ServiceIPC);
                m_ClassiMacroSelectionProp.Unregister(m_ServiceIPC);
                m_ClassicPressRotateProp.Unregister(m_ServiceIPC);
                m_ClassicRotateProp.Unregister(m_ServiceIPC);
                m_ClassicLongPressProp.Unregister(m_ServiceIPC);
                m_ClassicPressProp.Unregister(m_ServiceIPC);
                // Mode
                m_ModeProp.Unregister(m_ServiceIPC);

                // Algorithm
                m_IsMacroFirstProf.Unregister();
                // Profile stores are released in the same group order as the properties.
                m_IsRadialFirstProf.Unregister();
                m_IsClassicFirstProf.Unregister();
                // Action config
                m_RadialItemsProf.Unregister();
                m_ClassiMacroSelectionProf.Unregister();
                m_ClassicPressRotateProf.Unregister();
                m_ClassicRotateProf.Unregister();
                m_ClassicLongPressProf.Unregister();
                m_ClassicPressProf.Unregister();
                // Mode
                m_ControlModeProf.Unregister();
            }
            /// <summary>
            /// Replays every stored profile value through the profile handlers, so the listener and
            /// IPC clients get the full starting state. Mode goes first, then action configs, then
            /// the priority flags.
            /// </summary>
            public void OnProfileStarted()
            {
                // Mode
                var mode = m_ControlModeProf.Get(); OnProfileControlModeChanged(in mode);
                // Action config
                var classicPress = m_ClassicPressProf.Get(); OnProfileClassicPressChanged(in classicPress);
                // Each handler tells the listener and then notifies IPC, exactly as for a live
                // profile change.
                var classicLongPress = m_ClassicLongPressProf.Get(); OnProfileClassicLongPressChanged(in classicLongPress);
                var classicRotate = m_ClassicRotateProf.Get(); OnProfileClassicRotateChanged(in classicRotate);
                var classicPressRotate = m_ClassicPressRotateProf.Get(); OnProfileClassicPressRotateChanged(in classicPressRotate);
                var classicMacroSelection = m_ClassiMacroSelectionProf.Get(); OnProfilClassicMacroSelectionChanged(in classicMacroSelection);
                var radialItems = m_RadialItemsProf.Get(); OnProfilRadialItemsChanged(in radialItems);
                // Algorithm
                var classicFirst = m_IsClassicFirstProf.Get(); OnProfilIsClassicFirstChanged(in classicFirst);
                // Reads the current stored value of each flag, which may differ from the
                // registered default of 1.
                var radialFirst = m_IsRadialFirstProf.Get(); OnProfilIsRadialFirstChanged(in radialFirst);
                var macroFirst = m_IsMacroFirstProf.Get(); OnProfilIsMacroFirstChanged(in macroFirst);
            }

            /// <summary>
            /// Publishes a provider snapshot to IPC clients; the service's own listener is not
            /// called.
            /// </summary>
            public void SetProviderStatus(in QECommon.BS_PROVIDERS providers)
            {
                // Clients receive it through their BSProviderStatusProp subscription and pass it
                // on to OnProviderStatusChanged.
                m_ProviderStatusProp.Notify(in providers);
            }

            #region ========= Profile Events(Begin) ========
            /// <summary>
            /// The profile path informs the local listener first, then mirrors the value to IPC
            /// clients.
            /// </summary>
            private void OnProfileControlModeChanged(in QECommon.CONTROL_MODE value)
            {
                QEDebug.Log.Info($"OnProfileControlModeChanged: Mode={value.Mode}");
                // The listener gets the value before clients do.
                m_Listener.OnControlModeChanged(in value);
                // Notify publishes the new value to IPC subscribers.
                m_ModeProp.Notify(in value);
            }
            /// <summary>
            /// The press slot is reported as BS_PRESS for macro providers and BS_SHORT_PRESS for
            /// every other provider, in one notification. The IPC path also disables the other
            /// slot; this path does not.
            /// </summary>
            private void OnProfileClassicPressChanged(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                QEDebug.Log.Info($"OnProfileClassicPressChanged: ProviderType={value.Feature.ProviderType}, FeatureID={value.Feature.FeatureID}");
                // Example: ProviderType TYPE_MACRO reports BS_PRESS; TYPE_Q950 with
                // CAPTURE_MIC_ON_OFF reports BS_SHORT_PRESS.
                if (value.Feature.ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_MACRO)
                {
                    m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_PRESS, value));
                }
                else
                {
                    // Any provider other than macro, including TYPE_EMPTY, is treated as a short
                    // press.
                    m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_SHORT_PRESS, value));
                }

                // IPC clients receive the raw config; the Client always maps it to BS_PRESS.
                m_ClassicPressProp.Notify(in value);
            }
            /// <summary>
            /// Long press passes through unchanged under BS_LONG_PRESS, then goes to IPC.
            /// </summary>
            private void OnProfileClassicLongPressChanged(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                QEDebug.Log.Info($"OnProfileClassicLongPressChanged: ProviderType={value.Feature.ProviderType}, FeatureID={value.Feature.FeatureID}");
                m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_LONG_PRESS, value));
                m_ClassicLongPressProp.Notify(in value);
            }
            /// <summary>
            /// Rotate maps to BS_ROTATE, then goes to IPC.
            /// </summary>
            private void OnProfileClassicRotateChanged(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                QEDebug.Log.Info($"OnProfileClassicRotateChanged: ProviderType={value.Feature.ProviderType}, FeatureID={value.Feature.FeatureID}");
                m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_ROTATE, value));
                m_ClassicRotateProp.Notify(in value);
            }
            /// <summary>
            /// Press-rotate maps to BS_PRESS_ROTATE, then goes to IPC.
            /// </summary>
            private void OnProfileClassicPressRotateChanged(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                QEDebug.Log.Info($"OnProfileClassicPressRotateChanged: ProviderType={value.Feature.ProviderType}, FeatureID={value.Feature.FeatureID}");
                m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_PRESS_ROTATE, value));
                m_ClassicPressRotateProp.Notify(in value);
            }
            /// <summary>
            /// Logs the count, so value.Features must not be null.
            /// </summary>
            private void OnProfilRadialItemsChanged(in QECommon.RADIAL_ITEMS value)
            {
                QEDebug.Log.Info($"OnProfilRadialItemsChanged: Count={value.Features.Count}");
                m_Listener.OnRadialItemsChanged(in value);
                m_RadialItemsProp.Notify(in value);
            }
            /// <summary>
            /// Forwards the macro name to the listener, then to IPC.
            /// </summary>
            private void OnProfilClassicMacroSelectionChanged(in QECommon.STRING value)
            {
                QEDebug.Log.Info($"OnProfilClassicMacroSelectionChanged: Value={value}");
                m_Listener.OnClassicMacroSelectionChanged(in value);
                m_ClassiMacroSelectionProp.Notify(in value);
            }
            /// <summary>
            /// The three flag handlers forward the byte unchanged, with no logging.
            /// </summary>
            private void OnProfilIsClassicFirstChanged(in Byte value)
            {
                m_Listener.OnIsClassicFirstChanged(in value);
                m_IsClassicFirstProp.Notify(in value);
            }
            private void OnProfilIsRadialFirstChanged(in Byte value)
            {
                m_Listener.OnIsRadialFirstChanged(in value);
                m_IsRadialFirstProp.Notify(in value);
            }
            private void OnProfilIsMacroFirstChanged(in Byte value)
            {
                m_Listener.OnIsMacroFirstChanged(in value);
                m_IsMacroFirstProp.Notify(in value);
            }
            #endregion ========= Profile Events(End) ========

            #region ========= Property Events(Begin) ========
            /// <summary>
            /// IPC-side changes reach only the local listener; they are not re-published by this
            /// handler.
            /// </summary>
            void QECommon.IPropListened<QECommon.BSControlModeProp, QECommon.CONTROL_MODE>.OnChanged(in QECommon.CONTROL_MODE value)
            {
                m_Listener.OnControlModeChanged(in value);
            }
            /// <summary>
            /// A press set over IPC first disables the slot it is not using, then sends the new
            /// config to the slot that matches the provider. Exactly one of BS_PRESS and
            /// BS_SHORT_PRESS is enabled afterwards.
            /// </summary>
            void
                QECommon.IPropListened<QECommon.BSClassicPressProp, QECommon.CLASSIC_ITEM_CONFIG>.OnChanged(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                QEDebug.Log.Info($"OnClassicPressChanged: ProviderType={value.Feature.ProviderType}, FeatureID={value.Feature.FeatureID}");
                // Macro configs go to BS_PRESS, and BS_SHORT_PRESS is cleared to the disabled
                // empty feature beforehand.
                if (value.Feature.ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_MACRO)
                {
                    // Turn off Short Press first, then On Press
                    m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_SHORT_PRESS, new QECommon.CLASSIC_ITEM_CONFIG
                    {
                        Enable = 0,
                        Feature = new QECommon.FEATURE_SELECTION
                        {
                            ProviderType = FRBSControlFeature.BSControlProviderType.TYPE_EMPTY,
                            FeatureID = FRBSControlFeature.BSControlFeature.NONE
                        }
                    }));
                    // The disabled short-press item is sent first, so the listener never has both
                    // press slots enabled at once.
                    m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_PRESS, value));
                }
                else
                {
                    // Turn off Press first, then On Short Press
                    m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_PRESS, new QECommon.CLASSIC_ITEM_CONFIG
                    {
                        Enable = 0,
                        Feature = new QECommon.FEATURE_SELECTION
                        {
                            ProviderType = FRBSControlFeature.BSControlProviderType.TYPE_EMPTY,
                            FeatureID = FRBSControlFeature.BSControlFeature.NONE
                        }
                    }));
                    // For non-macro providers the press slot is cleared before the short-press
                    // slot is filled.
                    m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_SHORT_PRESS, value));
                }
            }
            /// <summary>
            /// Long press set over IPC is forwarded unchanged under BS_LONG_PRESS.
            /// </summary>
            void QECommon.IPropListened<QECommon.BSClassicLongPressProp, QECommon.CLASSIC_ITEM_CONFIG>.OnChanged(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                QEDebug.Log.Info($"BSClassicLongPress: ProviderType={value.Feature.ProviderType}, FeatureID={value.Feature.FeatureID}");
                m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_LONG_PRESS, value));
            }
            /// <summary>
            /// Rotate set over IPC is forwarded under BS_ROTATE.
            /// </summary>
            void QECommon.IPropListened<QECommon.BSClassicRotateProp, QECommon.CLASSIC_ITEM_CONFIG>.OnChanged(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                QEDebug.Log.Info($"OnBSClassicRotateChanged: ProviderType={value.Feature.ProviderType}, FeatureID={value.Feature.FeatureID}");
                m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_ROTATE, value));
            }
            /// <summary>
            /// Press-rotate set over IPC is forwarded under BS_PRESS_ROTATE.
            /// </summary>
            void QECommon.IPropListened<QECommon.BSClassicPressRotateProp, QECommon.CLASSIC_ITEM_CONFIG>.OnChanged(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                QEDebug.Log.Info($"OnBSClassicPressRotateChanged: ProviderType={value.Feature.ProviderType}, FeatureID={value.Feature.FeatureID}");
                m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_PRESS_ROTATE, value));
            }
            /// <summary>
            /// Logs the feature count, which requires value.Features to be non-null.
            /// </summary>
            void QECommon.IPropListened<QECommon.BSRadialItemsProp, QECommon.RADIAL_ITEMS>.OnChanged(in QECommon.RADIAL_ITEMS value)
            {
                QEDebug.Log.Info($"OnBSRadialItemsChanged: Count={value.Features.Count}");
                m_Listener.OnRadialItemsChanged(in value);
            }
            /// <summary>
            /// Flag changes from IPC are forwarded without logging.
            /// </summary>
            void QECommon.IPropListened<QECommon.BSIsClassicFirstProp, Byte>.OnChanged(in Byte value)
            {
                m_Listener.OnIsClassicFirstChanged(in value);
            }
            /// <summary>
            /// Forwards the selected macro name to the listener.
            /// </summary>
            void QECommon.IPropListened<QECommon.BSClassicMacroSelectionProp, QECommon.STRING>.OnChanged(in QECommon.STRING value)
            {
                QEDebug.Log.Info($"OnBSClassicMacroSelectionChanged: Value={value}");
                m_Listener.OnClassicMacroSelectionChanged(in value);
            }
            void QECommon.IPropListened<QECommon.BSIsRadialFirstProp, Byte>.OnChanged(in Byte value)
            {
                m_Listener.OnIsRadialFirstChanged(in value);
            }
            void QECommon.IPropListened<QECommon.BSIsMacroFirstProp, Byte>.OnChanged(in Byte value)
            {
                m_Listener.OnIsMacroFirstChanged(in value);
            }
            #endregion ========= Property Events(End) ========
        }

        /// <summary>
        /// Client side of the same properties. It subscribes to all eleven service properties,
        /// including provider status, forwards each change to its listener, and writes settings
        /// back through IPC.
        /// </summary>
        public class Client :
            QECommon.IPropListened<QECommon.BSControlModeProp, QECommon.CONTROL_MODE>,
            QECommon.IPropListened<QECommon.BSClassicPressProp, QECommon.CLASSIC_ITEM_CONFIG>,
            QECommon.IPropListened<QECommon.BSClassicLongPressProp, QECommon.CLASSIC_ITEM_CONFIG>,
            QECommon.IPropListened<QECommon.BSClassicRotateProp, QECommon.CLASSIC_ITEM_CONFIG>,
            QECommon.IPropListened<QECommon.BSClassicPressRotateProp, QECommon.CLASSIC_ITEM_CONFIG>,
            QECommon.IPropListened<QECommon.BSRadialItemsProp, QECommon.RADIAL_ITEMS>,
            QECommon.IPropListened<QECommon.BSClassicMacroSelectionProp, QECommon.STRING>,
            QECommon.IPropListened<QECommon.BSProviderStatusProp, QECommon.BS_PROVIDERS>,
            QECommon.IPropListened<QECommon.BSIsClassicFirstProp, Byte>,
            QECommon.IPropListened<QECommon.BSIsRadialFirstProp, Byte>,
            QECommon.IPropListened<QECommon.BSIsMacroFirstProp, Byte>
        {
            /// <summary>
            /// Receives every subscribed change, mapped to the listener's interface methods.
            /// </summary>
            private FRBSControlFeature.IBSFeatureRouteListened m_Listener;
            private readonly QECommon.BSControlModeProp.Client m_ModeProp;
            private readonly QECommon.BSClassicPressProp.Client m_ClassicPressProp;
            private readonly QECommon.BSClassicLongPressProp.Client m_ClassicLongPressProp;
            private readonly QECommon.BSClassicRotateProp.Client m_ClassicRotateProp;
            private readonly QECommon.BSClassicPressRotateProp.Client m_SClassicPressRotateProp;
            private readonly QECommon.BSRadialItemsProp.Client m_RadialItemsProp;
            private readonly QECommon.BSClassicMacroSelectionProp.Client m_ClassiMacroSelectionProp;
            private readonly QECommon.BSProviderStatusProp.Client m_ProviderStatusProp;
            private readonly QECommon.BSIsClassicFirstProp.Client m_IsClassicFirstProp;
            private readonly QECommon.BSIsRadialFirstProp.Client m_IsRadialFirstProp;
            private readonly QECommon.BSIsMacroFirstProp.Client m_IsMacroFirstProp;
            /// <summary>
            /// Null before Register and after Unregister. Every setter checks it and does nothing
            /// while it is null.
            /// </summary>
            private QECommon.ClientIPC? m_pClientIPC;

            /// <summary>
            /// Only creates the property clients; nothing is subscribed until Register.
            /// </summary>
            public Client(FRBSControlFeature.IBSFeatureRouteListened listener)
            {
                m_Listener = listener;

                m_ModeProp = new QECommon.BSControlModeProp.Client();
                m_ClassicPressProp = new QECommon.BSClassicPressProp.Client();
                m_ClassicLongPressProp = new QECommon.BSClassicLongPressProp.Client();
                m_ClassicRotateProp = new QECommon.BSClassicRotateProp.Client();
                m_SClassicPressRotateProp = new QECommon.BSClassicPressRotateProp.Client();
                m_RadialItemsProp = new QECommon.BSRadialItemsProp.Client();
                m_ClassiMacroSelectionProp = new QECommon.BSClassicMacroSelectionProp.Client();
                m_ProviderStatusProp = new QECommon.BSProviderStatusProp.Client();
                m_IsClassicFirstProp = new QECommon.BSIsClassicFirstProp.Client();
                m_IsRadialFirstProp = new QECommon.BSIsRadialFirstProp.Client();
                m_IsMacroFirstProp = new QECommon.BSIsMacroFirstProp.Client();
            }

            // Register to server
            public void Register(QECommon.ClientIPC ipc)
            {
                // no multiple register
                QEDebug.QE.Verify(m_pClientIPC == null);
                // Stored before subscribing, because each Subscribe call uses it.
                m_pClientIPC = ipc;

                // Each subscription routes changes back through this object's explicit OnChanged
                // implementations.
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
            /// <summary>
            /// Unsubscribes all eleven properties and clears the IPC reference. A second call does
            /// nothing, and Register may then be called again.
            /// </summary>
            public void Unregister()
            {
                // Without a prior Register there is nothing to unsubscribe.
                if (m_pClientIPC != null)
                {
                    // Algorithm
                    m_IsMacroFirstProp.Unsubscribe(m_pClientIPC);
                    m_IsRadialFirstProp.Unsubscribe(m_pClientIPC);
                    m_IsClassicFirstProp.Unsubscribe(m_pClientIPC);
                    // Mode
                    m_ModeProp.Unsubscribe(m_pClientIPC);
                    // Action config
                    m_ClassicPressProp.Unsubscribe(m_pClientIPC);
                    m_ClassicLongPressProp.Unsubscribe(m_pClientIPC);
                    m_ClassicRotateProp.Unsubscribe(m_pClientIPC);
                    m_SClassicPressRotateProp.Unsubscribe(m_pClientIPC);
                    m_RadialItemsProp.Unsubscribe(m_pClientIPC);
                    m_ClassiMacroSelectionProp.Unsubscribe(m_pClientIPC);
                    m_ProviderStatusProp.Unsubscribe(m_pClientIPC);

                    // Cleared last, so the setters stop sending only after every subscription is
                    // gone.
                    m_pClientIPC = null;
                }
            }

            /// <summary>
            /// Sends the mode to the service, whose IPC handler passes it to its listener.
            /// </summary>
            public void SetControlMode(in QECommon.CONTROL_MODE value)
            {
                // Before Register or after Unregister the value is discarded without error.
                if (m_pClientIPC != null)
                {
                    m_ModeProp.Set(m_pClientIPC, value);
                }
            }
            /// <summary>
            /// Sends the config to the matching service property. On the service, a press config is
            /// then split into BS_PRESS or BS_SHORT_PRESS by provider type.
            /// </summary>
            public void SetClassicItem(in QECommon.CLASSIC_ITEM value)
            {
                // Matches exact flag values only, so combined flags fall to the default branch.
                switch (value.ControlType)
                {
                    case FRBSControlFeature.BSConrolType.BS_PRESS: SetClassicPress(in value.Config); break;
                    case FRBSControlFeature.BSConrolType.BS_LONG_PRESS: SetClassicLongPress(in value.Config); break;
                    case FRBSControlFeature.BSConrolType.BS_ROTATE: SetClassicRotate(in value.Config); break;
                    case FRBSControlFeature.BSConrolType.BS_PRESS_ROTATE: SetClassicPressRotate(in value.Config); break;
                    // BS_SHORT_PRESS and BS_NONE land here and are logged, not sent; press changes
                    // must use BS_PRESS.
                    default:
                        QEDebug.Log.Error($"Unsupported control type {value.ControlType} for classic item.");
                        break;
                }
            }
            /// <summary>
            /// Sets the macro name the service will forward to its listener.
            /// </summary>
            public void SetMacroSelection(QECommon.STRING value)
            {
                if (m_pClientIPC != null)
                {
                    m_ClassiMacroSelectionProp.Set(m_pClientIPC, value);
                }
            }

            /// <summary>
            /// Sends the whole radial item set to the service.
            /// </summary>
            public void SetRadialItems(in QECommon.RADIAL_ITEMS value)
            {
                if (m_pClientIPC != null)
                {
                    m_RadialItemsProp.Set(m_pClientIPC, value);
                }
            }
            /// <summary>
            /// The four config setters are private and reached only through SetClassicItem's
            /// dispatch.
            /// </summary>
            private void SetClassicPress(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                if (m_pClientIPC != null)
                {
                    m_ClassicPressProp.Set(m_pClientIPC, value);
                }
            }
            private void SetClassicLongPress(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                if (m_pClientIPC != null)
                {
                    m_ClassicLongPressProp.Set(m_pClientIPC, value);
                }
            }
            private void SetClassicRotate(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                if (m_pClientIPC != null)
                {
                    m_ClassicRotateProp.Set(m_pClientIPC, value);
                }
            }
            private void SetClassicPressRotate(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                if (m_pClientIPC != null)
                {
                    m_SClassicPressRotateProp.Set(m_pClientIPC, value);
                }
            }
            // Algorithm configs
            public void SetIsClassicFirst(Byte value)
            {
                if (m_pClientIPC != null)
                {
                    m_IsClassicFirstProp.Set(m_pClientIPC, value);
                }
            }
            public void SetIsRadialFirst(Byte value)
            {
                if (m_pClientIPC != null)
                {
                    m_IsRadialFirstProp.Set(m_pClientIPC, value);
                }
            }
            public void SetIsMacroFirst(Byte value)
            {
                if (m_pClientIPC != null)
                {
                    m_IsMacroFirstProp.Set(m_pClientIPC, value);
                }
            }

            /// <summary>
            /// Each OnChanged forwards the pushed value to the listener without transforming it.
            /// </summary>
            void QECommon.IPropListened<QECommon.BSControlModeProp, QECommon.CONTROL_MODE>.OnChanged(in QECommon.CONTROL_MODE value)
            {
                m_Listener.OnControlModeChanged(in value);
            }
            /// <summary>
            /// The service's press property holds one config, and the client always reports it as
            /// BS_PRESS, whatever the provider type.
            /// </summary>
            void QECommon.IPropListened<QECommon.BSClassicPressProp, QECommon.CLASSIC_ITEM_CONFIG>.OnChanged(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_PRESS, value));
            }
            void QECommon.IPropListened<QECommon.BSClassicLongPressProp, QECommon.CLASSIC_ITEM_CONFIG>.OnChanged(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_LONG_PRESS, value));
            }
            void QECommon.IPropListened<QECommon.BSClassicRotateProp, QECommon.CLASSIC_ITEM_CONFIG>.OnChanged(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_ROTATE, value));
            }
            void QECommon.IPropListened<QECommon.BSClassicPressRotateProp, QECommon.CLASSIC_ITEM_CONFIG>.OnChanged(in QECommon.CLASSIC_ITEM_CONFIG value)
            {
                m_Listener.OnClassicItemChanged(new QECommon.CLASSIC_ITEM(FRBSControlFeature.BSConrolType.BS_PRESS_ROTATE, value));
            }
            void QECommon.IPropListened<QECommon.BSRadialItemsProp, QECommon.RADIAL_ITEMS>.OnChanged(in QECommon.RADIAL_ITEMS value)
            {
                m_Listener.OnRadialItemsChanged(in value);
            }
            void QECommon.IPropListened<QECommon.BSClassicMacroSelectionProp, QECommon.STRING>.OnChanged(in QECommon.STRING value)
            {
                m_Listener.OnClassicMacroSelectionChanged(in value);
            }
            /// <summary>
            /// Provider status reaches client listeners only through this subscription; the service
            /// publishes it with SetProviderStatus.
            /// </summary>
            void QECommon.IPropListened<QECommon.BSProviderStatusProp, QECommon.BS_PROVIDERS>.OnChanged(in QECommon.BS_PROVIDERS value)
            {
                m_Listener.OnProviderStatusChanged(in value);
            }
            void QECommon.IPropListened<QECommon.BSIsClassicFirstProp, Byte>.OnChanged(in Byte value)
            {
                m_Listener.OnIsClassicFirstChanged(in value);
            }
            void QECommon.IPropListened<QECommon.BSIsRadialFirstProp, Byte>.OnChanged(in Byte value)
            {
                m_Listener.OnIsRadialFirstChanged(in value);
            }
            void QECommon.IPropListened<QECommon.BSIsMacroFirstProp, Byte>.OnChanged(in Byte value)
            {
                m_Listener.OnIsMacroFirstChanged(in value);
            }
        }

    }
}
