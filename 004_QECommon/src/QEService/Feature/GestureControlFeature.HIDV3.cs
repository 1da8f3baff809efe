/*
 * Connects a device's gesture controls and base station knob to the service side.
 * HIDV3GestureControlFeature gives each configured gesture control its own device service. It
 * pushes action assignments to those services from the stored profile list and from requests that
 * arrive through the feature service. It also reports the current item of every control back
 * through that feature service. HIDV3BaseStationControlFeature turns raw press, release and rotate
 * reports into press, short press, long press, rotate and press-and-rotate events, timing long
 * presses with a one-shot timer. Both features expect Register, then OnHIDOpened and OnHIDClosed
 * around each device session, and Unregister last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using QECommon;
using QECommon.Feature;
using QEDebug;
using FeatureRoute;
using static FeatureRoute.FRBSControlFeature;

namespace QEService.Feature
{
    /// <summary>
    /// The empty default bodies let an implementing feature skip these notifications unless it
    /// needs them.
    /// </summary>
    public interface IProductFeature : IFeature
    {
        public void OnProductReady()
        {
        }

        public void OnProductNotReady()
        {
        }
    }

    public interface IAudioFeature : IProductFeature, IFeature
    {
        bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture);
        void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture);

        /// <summary>
        /// Unless an implementer overrides it, a feature reports no child features through this
        /// empty array.
        /// </summary>
        public IAudioFeature[] GetChildFeatureList() => Array.Empty<IAudioFeature>();
    }

    public class HIDV3GestureControlFeature : IHIDFeature, IProductFeature
    {
        private readonly ServiceIPC             m_IPC;
        private readonly HIDV3Device            m_HID;
        private readonly IProfile               m_Profile;
        /// <summary>
        /// Handed to the profile list at Register as its default contents.
        /// </summary>
        private readonly GESTURE_CONTROL_ITEM[] m_DefaultValue;
        private readonly MessageOwner           m_MessageOwner;
        /// <summary>
        /// Optional and may be null; it is called only for the dial and button action kinds listed
        /// in OnControlItemChanged.
        /// </summary>
        private OnControlItemChangedAction      m_pOnControlItemChangedAction;

        private readonly GestureControlListProf      m_GestureControlListProf = new GestureControlListProf();
        protected GestureControlFeatureService       m_FeatureService = new GestureControlFeatureService();
        /// <summary>
        /// Holds one service per control given to the constructor. A control listed twice keeps
        /// only the service created last, because the indexer overwrites the earlier entry.
        /// </summary>
        private Dictionary<GestureControlType, IHIDV3GestureControlService> m_HidServiceDic = new Dictionary<GestureControlType, IHIDV3GestureControlService>(); 

        /// <summary>
        /// Dial and button controls get an unmanaged service bound to their own property type. The
        /// base station sequential control gets a managed service that starts from an 8-byte raw
        /// data buffer. Any other control fails the Verify and leaves the result null.
        /// </summary>
        private static IHIDV3GestureControlService CreateService(GestureControlType eControl)
        {
            IHIDV3GestureControlService pService = null;
            switch (eControl)
            {
                case GestureControlType.DIAL_1:
                    pService = new HIDV3GestureControlUnmanagedService<HIDV3Dial1Prop,HIDV3Dial1Prop.Service>(eControl);
                    break;
                case GestureControlType.DIAL_2:
                    pService = new HIDV3GestureControlUnmanagedService<HIDV3Dial2Prop, HIDV3Dial2Prop.Service>(eControl);
                    break;
                case GestureControlType.BUTTON_SHORT_PRESS:
                    pService = new HIDV3GestureControlUnmanagedService<HIDV3Button1ShortPressProp, HIDV3Button1ShortPressProp.Service>(eControl);
                    break;
                case GestureControlType.BUTTON_LONG_PRESS:
                    pService = new HIDV3GestureControlUnmanagedService<HIDV3Button1LongPressProp, HIDV3Button1LongPressProp.Service>(eControl);
                    break;
                case GestureControlType.BUTTON_DOUBLE_PRESS:
                    pService = new HIDV3GestureControlUnmanagedService<HIDV3Button1DoublePressProp, HIDV3Button1DoublePressProp.Service>(eControl);
                    break;
                case GestureControlType.BUTTON2_SHORT_PRESS:
                    pService = new HIDV3GestureControlUnmanagedService<HIDV3Button2ShortPressProp, HIDV3Button2ShortPressProp.Service>(eControl);
                    break;
                case GestureControlType.BUTTON2_LONG_PRESS:
                    pService = new HIDV3GestureControlUnmanagedService<HIDV3Button2LongPressProp, HIDV3Button2LongPressProp.Service>(eControl);
                    break;
                case GestureControlType.BUTTON2_DOUBLE_PRESS:
                    pService = new HIDV3GestureControlUnmanagedService<HIDV3Button2DoublePressProp, HIDV3Button2DoublePressProp.Service>(eControl);
                    break;
                case GestureControlType.BASE_STATION_SEQUENTIAL_FEATURE:
                    pService = new HIDV3GestureControlManagedService<HIDV3BaseStationSequentialFeatureListProp, HIDV3BaseStationSequentialFeatureListProp.Service>(eControl, new HIDV3_FEATURE_RAW_DATA(new byte[8]));
                    break;

                default:
                    QE.Verify(false, $"CreateServer error, control:{eControl}");
                    break;
            }

            QE.Verify(pService != null);
            return pService;
        }

        /// <summary>
        /// Fails the Verify on an empty control list, builds a service for each listed control and
        /// skips any null result. It then calls ServerRefresh with no item, so the feature service
        /// first receives the GetItem value of every service.
        /// </summary>
        public HIDV3GestureControlFeature(ServiceIPC serviceIPC, HIDV3Device device, IProfile profile, MessageOwner messageOwner, GestureControlType[] controlList, GESTURE_CONTROL_ITEM[] defaultValue, OnControlItemChangedAction pAction = null)
        {
            m_IPC                   = serviceIPC;
            m_HID                   = device;
            m_Profile               = profile;
            m_MessageOwner          = messageOwner;
            m_DefaultValue          = defaultValue;
            m_pOnControlItemChangedAction = pAction;

            QE.Verify(controlList.Length > 0);
            foreach (var control in controlList)
            {
                var server = CreateService(control);
                if (server != null)
                    m_HidServiceDic[control] = server;
            }
            ServerRefresh();
        }

        /// <summary>
        /// Registered with the feature service in Register as the handler for incoming items. It
        /// applies the item's action and raw data to the matching control's service. A control with
        /// no service fails the Verify, is logged and leaves every service unchanged.
        /// </summary>
        protected void SetGestureControlItem(GESTURE_CONTROL_ITEM item)
        {
            IHIDV3GestureControlService server = null;
            if (!m_HidServiceDic.TryGetValue(item.eControl, out server) || server == null)
            {
                QE.Verify(false, $"find control server error, control:{item.eControl}");
                Log.Error($"find control server error, control:{item.eControl}");
                return;
            }

            server.SetAction(item.eAction, item.actionRawData);
        }

        /// <summary>
        /// Registers the feature service first, then the profile list with its defaults and change
        /// callback. Last, each service is given the IPC, the device, that same profile list and
        /// OnControlItemChanged. Always returns true.
        /// </summary>
        public bool Register()
        {
            m_FeatureService.Register(m_IPC, SetGestureControlItem);
            m_GestureControlListProf.Register(m_Profile, in m_DefaultValue, OnProfileControlListChanged, false, m_MessageOwner, true);
            m_HidServiceDic.Values.ToList().ForEach(server => server.Register(m_IPC, m_HID, m_GestureControlListProf, 56576, OnControlItemChanged));
            return true;
        }

        /// <summary>
        /// Unregisters in the reverse order of Register.
        /// </summary>
        public void Unregister()
        {
            // ToList takes a list of the services first and then calls each one in turn.
            m_HidServiceDic.Values.ToList().ForEach(server => server.Unregister(m_IPC, m_HID));
            m_GestureControlListProf.Unregister();
            m_FeatureService.Unregister(m_IPC);
        }

        /// <summary>
        /// The values argument is not used; the method rereads the full list from the profile and
        /// reapplies every entry. For example, if the profile holds DIAL_1 and BUTTON_SHORT_PRESS
        /// but only DIAL_1 has a service, DIAL_1 gets its action and BUTTON_SHORT_PRESS only logs a
        /// warning.
        /// </summary>
        private void OnProfileControlListChanged(in GESTURE_CONTROL_ITEM[] values)
        {
            var items = m_GestureControlListProf.Get();
            for (int index = 0; index < items.Length; ++index)
            {
                IHIDV3GestureControlService service;
                if (m_HidServiceDic.TryGetValue(items[index].eControl, out service))
                {
                    QE.Verify(service != null, $"Service is null, {items[index].eControl}");
                    service.SetAction(items[index].eAction, items[index].actionRawData);
                }
                else
                    Log.Warning($"Not found gesture: {items[index].eControl}");
            }
        }

        /// <summary>
        /// Enables every service when the device opens and always returns true.
        /// </summary>
        public bool OnHIDOpened()
        {
            m_HidServiceDic.Values.ToList().ForEach(server => server.Enable());
            return true;
        }

        /// <summary>
        /// Disables every service when the device closes.
        /// </summary>
        public void OnHIDClosed()
        {
            m_HidServiceDic.Values.ToList().ForEach(server => server.Disable());
        }
       
        public void Refresh()
        {
            m_HidServiceDic.Values.ToList().ForEach(server => server.Refresh());
        }

        protected void OnControlItemChanged(GESTURE_CONTROL_ITEM item)
        {
            // Only these dial and button actions reach the external callback; any other action
            // skips it.
            if (item.eAction == GestureActionType.DIAL_GAME_CHAT_BALANCE ||
                item.eAction == GestureActionType.DIAL_VOLUME ||
                item.eAction == GestureActionType.DIAL_EQ_PRESERT_SELECTION ||
                item.eAction == GestureActionType.DIAL_MIC_VOLUME ||
                item.eAction == GestureActionType.DIAL_CHANGE_VOICE_EFFECT ||
                item.eAction == GestureActionType.DIAL_CHANGE_SIDETONE ||
                item.eAction == GestureActionType.BUTTON_MICROPHONE ||
                item.eAction == GestureActionType.BUTTON_SPATIAL_SOUND ||
                item.eAction == GestureActionType.BUTTON_ANC_AA_OFF)
            {
                m_pOnControlItemChangedAction?.Invoke(item);
            }

            // Every change, whichever action it carries, is reported to the feature service
            // together with the current items of the other controls.
            ServerRefresh(item);
        }

        /// <summary>
        /// Builds one item per service in dictionary order and sends the whole array in one Refresh
        /// call. A passed item replaces GetItem only for its own control. For example, with
        /// services for DIAL_1, DIAL_2 and BUTTON_SHORT_PRESS and an item for DIAL_2, the array
        /// holds DIAL_1's GetItem, the passed item, then BUTTON_SHORT_PRESS's GetItem.
        /// </summary>
        protected void ServerRefresh(GESTURE_CONTROL_ITEM? pItem = null)
        {
            List<GESTURE_CONTROL_ITEM> items = new List<GESTURE_CONTROL_ITEM>();
            foreach (var kvp in m_HidServiceDic)
            {
                if (pItem != null && kvp.Key == pItem.Value.eControl)
                {
                    items.Add(pItem.Value);
                }
                else
                {
                    items.Add(kvp.Value.GetItem());
                }
            }
            m_FeatureService.Refresh(items.ToArray());
        }
    }

    public class HIDV3BaseStationControlFeature : IHIDFeature, IProductFeature
    {
        /// <summary>
        /// The operation property carries the raw knob and button reports and is the only one
        /// registered with a callback. The four properties below hold the action assigned to each
        /// gesture and are written by SetBSOprationType.
        /// </summary>
        private readonly HIDV3BSOperationProp.Service   m_HIDV3BSOperationProp        = new HIDV3BSOperationProp.Service();
        private readonly HIDV3BSRotateProp.Service      m_HIDV3BaseStationRotateProp  = new HIDV3BSRotateProp.Service();
        private readonly HIDV3BSShortPressProp.Service  m_HIDV3BaseStationShortPressProp = new HIDV3BSShortPressProp.Service();
        private readonly HIDV3BSLongPressProp.Service   m_HIDV3BaseStationLongPressProp = new HIDV3BSLongPressProp.Service();
        private readonly HIDV3BSPressAndRotateProp.Service m_HIDV3BaseStationPressAndRotateProp = new HIDV3BSPressAndRotateProp.Service();

        private HIDV3Device                                      m_Device;
        private Action<BSConrolType, int>                        m_pOnBSOperationChanged;
        /// <summary>
        /// One-shot timer started on each press; if it elapses before release, a long press is
        /// reported.
        /// </summary>
        private readonly System.Timers.Timer                     m_WaitLongPressTimer = new System.Timers.Timer();
        private const int                                        LONG_PRESS_DURATION = 2000;
        /// <summary>
        /// True between a press report and the next release report.
        /// </summary>
        private bool                                             m_bPress = false;
        /// <summary>
        /// Set when the knob turns while pressed. It suppresses both the short press on release and
        /// the long press from the timer, and is cleared on release.
        /// </summary>
        private bool                                             m_bPressRotate = false;
        
        public HIDV3BaseStationControlFeature(HIDV3Device device, Action<BSConrolType, int> pOnBSOperationChanged = null)
        {
            m_Device = device;
            m_pOnBSOperationChanged = pOnBSOperationChanged;
            // With AutoReset off, the timer fires once 2000 ms after each Start, and Enabled turns
            // false once it has fired.
            m_WaitLongPressTimer.AutoReset = false;
            m_WaitLongPressTimer.Interval = LONG_PRESS_DURATION;
            m_WaitLongPressTimer.Elapsed += OnTriggerLongPressEvent;
        }

        public bool Register()
        {
            // Only the operation property gets a change callback; the other four are registered
            // without one.
            m_HIDV3BSOperationProp.Register(m_Device, null, 56576, false, 0, OnBSOperationChanged);
            m_HIDV3BaseStationRotateProp.Register(m_Device, null, 56576, false, 0);
            m_HIDV3BaseStationShortPressProp.Register(m_Device, null, 56576, false, 0);
            m_HIDV3BaseStationLongPressProp.Register(m_Device, null, 56576, false, 0);
            m_HIDV3BaseStationPressAndRotateProp.Register(m_Device, null, 56576, false, 0);
            return true;
        }

        /// <summary>
        /// Unregisters in the reverse order of Register. It stops the timer and clears both flags
        /// so the next registration starts from a released knob.
        /// </summary>
        public void Unregister()
        {
            m_HIDV3BaseStationPressAndRotateProp.Unregister();
            m_HIDV3BaseStationLongPressProp.Unregister();
            m_HIDV3BaseStationShortPressProp.Unregister();
            m_HIDV3BaseStationRotateProp.Unregister();
            m_HIDV3BSOperationProp.Unregister(m_Device);
            m_WaitLongPressTimer.Stop();
            m_bPress = false;
            m_bPressRotate = false;
        }

        public bool OnHIDOpened()
        {
            m_HIDV3BSOperationProp.Enable();
            m_HIDV3BaseStationRotateProp.Enable();
            m_HIDV3BaseStationShortPressProp.Enable();
            m_HIDV3BaseStationLongPressProp.Enable();
            m_HIDV3BaseStationPressAndRotateProp.Enable();
            return true;
        }

        /// <summary>
        /// Converts the feature into a device action and writes it as a byte to the property of the
        /// given gesture. Example: BS_ROTATE with RENDER_VOLUME writes DIAL_VOLUME to the rotate
        /// property. An unsupported feature, or BS_NONE or BS_PRESS, writes nothing.
        /// </summary>
        public void SetBSOprationType(BSConrolType type, BSControlFeature feature)
        {
            Log.Info("[BSControl] SetBSOprationType type = " + type.ToString() + ",feature = " + feature.ToString());
            var pAction = GetHIDAction(feature);
            if (pAction == null)
                return;

            switch (type)
            {
                case BSConrolType.BS_SHORT_PRESS:
                    m_HIDV3BaseStationShortPressProp.Set((byte)pAction);
                    break;
                case BSConrolType.BS_LONG_PRESS:
                    m_HIDV3BaseStationLongPressProp.Set((byte)pAction);
                    break;
                case BSConrolType.BS_ROTATE:
                    m_HIDV3BaseStationRotateProp.Set((byte)pAction);
                    break;
                case BSConrolType.BS_PRESS_ROTATE:
                    m_HIDV3BaseStationPressAndRotateProp.Set((byte)pAction);
                    break;
                case BSConrolType.BS_NONE:
                case BSConrolType.BS_PRESS:
                default:
                    Log.Warning($"[BSControl] No need to handle this BSConrolType - {type}");
                    return;
            }
        }

        /// <summary>
        /// NONE maps to HIDV3GestureActionType.NONE and is still written by the caller. The
        /// features listed last, and any other unknown value, return null, so nothing is written
        /// for them.
        /// </summary>
        private HIDV3GestureActionType? GetHIDAction(BSControlFeature feature)
        {
            var pAction = HIDV3GestureActionType.NONE;
            switch (feature)
            {
                case BSControlFeature.RENDER_VOLUME:
                    pAction = HIDV3GestureActionType.DIAL_VOLUME;
                    break;
                case BSControlFeature.RENDER_SPATIAL_SWITCH:
                    pAction = HIDV3GestureActionType.BUTTON_SPATIAL_SOUND;
                    break;
                case BSControlFeature.RENDER_GC_BALANCE:
                    pAction = HIDV3GestureActionType.DIAL_GAME_CHAT_BALANCE;
                    break;
                case BSControlFeature.CAPTURE_MIC_GAIN:
                    pAction = HIDV3GestureActionType.DIAL_MIC_VOLUME;
                    break;
                case BSControlFeature.CAPTURE_MIC_ON_OFF:
                    pAction = HIDV3GestureActionType.BUTTON_MICROPHONE;
                    break;
                case BSControlFeature.AMBIENT_SOUND_SWITCH:
                    pAction = HIDV3GestureActionType.BUTTON_ANC_AA_OFF;
                    break;
                case BSControlFeature.SIDETONE_CONTROL:
                    pAction = HIDV3GestureActionType.DIAL_CHANGE_SIDETONE;
                    break;
                case BSControlFeature.NONE:
                    pAction = HIDV3GestureActionType.NONE;
                    break;
                case BSControlFeature.MACRO_CONTROL:
                case BSControlFeature.FOOTSTEP_SWITCH:
                case BSControlFeature.CAPTURE_EQ_SWITCH:
                case BSControlFeature.AUDIO_VOICE_MONITOR:
                case BSControlFeature.POLAR_PATTERN:
                case BSControlFeature.MUTE_KEY_L_R_EXCHANGE:
                default:
                    Log.Warning($"[BSControl] No need to handle this BSControlFeature - {feature}");
                    return null;
            }
            return pAction;
        }

        /// <summary>
        /// Disables in the reverse order of OnHIDOpened. It stops the timer and clears both flags
        /// so a press still held when the device closed does not carry into the next session.
        /// </summary>
        public void OnHIDClosed() 
        {
            m_HIDV3BaseStationPressAndRotateProp.Disable();
            m_HIDV3BaseStationLongPressProp.Disable();
            m_HIDV3BaseStationShortPressProp.Disable();
            m_HIDV3BaseStationRotateProp.Disable();
            m_HIDV3BSOperationProp.Disable();
            m_WaitLongPressTimer.Stop();
            m_bPress = false;
            m_bPressRotate = false;
        }

        /// <summary>
        /// Nothing to refresh here; every value arrives through the operation callback.
        /// </summary>
        public void Refresh()
        {
        }

        /// <summary>
        /// Keeps the press and timer state that tells short press, long press, rotate and
        /// press-and-rotate apart, and forwards each event with ActionInfo as an int.
        /// </summary>
        private void OnBSOperationChanged(in HIDV3_BS_OPERATION_INFO value)
        {
            Log.Info($"[BSControl] OnBSOperationChanged: ActionType={value.ActionType}, RotateType = {value.GetRotateType()}");

            switch (value.ActionType)
            {
                case HIDV3BSOpreationType.BUTTON_PRESS:
                    // A second press without a release is only logged; the state still resets and
                    // the timer restarts from zero.
                    if (m_bPress)
                    {
                        Log.Warning("[BSControl] Receive a invalid press action.");
                    }
                    m_bPress = true;
                    m_WaitLongPressTimer.Start();
                    m_pOnBSOperationChanged?.Invoke(BSConrolType.BS_PRESS, (int)value.ActionInfo);
                    Log.Info("[BSControl] Trigger press action.");
                    break;
                case HIDV3BSOpreationType.BUTTON_RELEASE:
                    if (!m_bPress)
                    {
                        Log.Warning("[BSControl] Receive a invalid release action.");
                    }
                    // Captured before the flags are cleared, because the release decision needs
                    // the rotate state of the press that just ended.
                    bool bPressRotate = m_bPressRotate;
                    m_bPress = false;
                    m_bPressRotate = false;
                    // Enabled still true means the release came before the 2000 ms timer fired.
                    // Example: press at 0 ms and release at 800 ms with no rotation gives
                    // BS_SHORT_PRESS. Release at 2500 ms finds the timer already fired, and the
                    // long press was reported then.
                    if (m_WaitLongPressTimer.Enabled)
                    {
                        m_WaitLongPressTimer.Stop();
                        if (!bPressRotate)
                        {
                            Log.Info("[BSControl] Trigger short press action.");
                            m_pOnBSOperationChanged?.Invoke(BSConrolType.BS_SHORT_PRESS, (int)value.ActionInfo);
                        }
                        else
                        {
                            Log.Info("[BSControl] There is no need to handle press & rotate release.");
                        }
                    }
                    else
                    {
                        Log.Info($"[BSControl] There is no need to handle long press release.");
                    }

                    break;
                case HIDV3BSOpreationType.KNOB_ROTATE:
                    // Turning the knob while pressed counts as press-and-rotate, and the flag set
                    // here silences the later short or long press for this press.
                    if (m_bPress)
                    {
                        m_bPressRotate = true;
                        Log.Info("[BSControl] Trigger press rotate action.");
                        m_pOnBSOperationChanged?.Invoke(BSConrolType.BS_PRESS_ROTATE, (int)value.ActionInfo);
                    }
                    else
                    {
                        Log.Info("[BSControl] Trigger rotate action.");
                        m_pOnBSOperationChanged?.Invoke(BSConrolType.BS_ROTATE, (int)value.ActionInfo);
                    }
                    break;
                default:
                    Log.Warning($"[BSControl] Receive a invalid value.");
                    break;
            }
        }

        /// <summary>
        /// Runs when the one-shot timer fires after a held press. It reports BS_LONG_PRESS with a
        /// value of 0 unless the knob was turned during the press.
        /// </summary>
        private void OnTriggerLongPressEvent(Object source, ElapsedEventArgs e)
        {
            Log.Info("[BSControl] trigger long press event.");
            if (!m_bPressRotate)
            {
                m_pOnBSOperationChanged?.Invoke(BSConrolType.BS_LONG_PRESS, 0);
                Log.Info("[BSControl] Trigger long press action.");
            }
            else
            {
                Log.Info("[BSControl] There is no need to trigger long press after press rotate action.");
            }
        }
    }
}
