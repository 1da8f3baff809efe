/*
 * Routes dial input from a base-station cross-control to one of two modes and relays provider and
 * product changes to an overlay listener. The constructor builds a Service and a Controler that
 * are wired back to this manager. Register brings them up and then the Classic and Radial mode
 * objects, and Unregister tears everything down in reverse order. A control-mode change enables
 * one mode's overlay notifications and selects which mode OnAction dispatches to. Classic maps
 * each control type straight to a feature controller, while Radial runs a select-then-configure
 * state machine. Product status changes are queued under a lock until the product is reported
 * ready, then replayed to the overlay.
 */
#define QE_DEBUG_L1
using QECommon;
using QECommon.Feature;
using QECommon.Macro;
using QEDebug;
using System;
using System.Collections.Generic;
using System.Text;
using CrossControl;
using static CrossControl.BSCrossControlFeature;
using Timer = System.Timers.Timer;

namespace QEService.Feature
{
    /// <summary>
    /// Most callbacks arrive through the explicitly implemented interfaces at the end of the class
    /// and are forwarded to the methods below. The outer lock guards only the ready flag and the
    /// queued product statuses; each mode object has its own lock.
    /// </summary>
    class BSControlActionManager : IBSCrossControlListened, IFeature, IBSProviderPropertyChanged
    {
        readonly Service m_BSControlService;
        readonly Controler m_Controler;

        readonly Classic m_ClassicMode;
        readonly Radial m_RadialMode;

        /// <summary>
        /// Starts as CLASSIC and changes only inside OnControlModeChanged, when a different mode
        /// arrives. OnAction reads it without a lock to pick the handler.
        /// </summary>
        BSControlMode m_CurMode;

        /// <summary>
        /// Null until SetHIDAction is called; the null-conditional invokes make a missing callback
        /// a silent no-op.
        /// </summary>
        Action<BSConrolType, BSControlFeature>? m_pHIDAction;

        private readonly IOverlayControlPropertyListened m_OverlayListener;

        private readonly object m_Lock = new object();

        /// <summary>
        /// Holds online statuses reported before the product is ready; it is only touched under
        /// m_Lock.
        /// </summary>
        private readonly List<PRODUCT_STATUS> m_ProductStatusList = new List<PRODUCT_STATUS>();

        /// <summary>
        /// Set when a status reaches the overlay while ready, and cleared by the next radial
        /// OnAction, which refreshes the radial page once first. It is volatile because OnAction
        /// reads it outside m_Lock.
        /// </summary>
        private volatile bool m_bNotifiedProductStatus;

        // 当前/创建 HID 的产品类型，用来区分是否应该发送 m_pHIDAction
        private readonly string m_ProductType;

        /// <summary>
        /// Only builds the parts: nothing is registered, and the radial reset timer does not exist
        /// until Register runs. Both mode objects share the overlay listener passed here.
        /// </summary>
        public BSControlActionManager(CrossControlManager manager,
            ServiceIPC ipc,
            IProfile profile,
            MessageOwner messageOwner,
            IOverlayControlPropertyListened overlayListener,
             string productType)
        {
            m_OverlayListener = overlayListener;

            m_BSControlService = new Service(profile, messageOwner, ipc, this);

            m_Controler = new Controler(manager, this);

            m_ClassicMode = new Classic(overlayListener);
            m_RadialMode = new Radial(overlayListener);

            m_CurMode = BSControlMode.CLASSIC;

            m_ProductType = productType;
        }

        /// <summary>
        /// Returns false when the service or the controller fails to register. A controller failure
        /// also unregisters the already registered service, so no half-registered state remains.
        /// Mode registration returns no result, so it cannot make this fail.
        /// </summary>
        public bool Register()
        {
            if (!m_BSControlService.Register())
            {
                return false;
            }

            if (!m_Controler.Register())
            {
                m_BSControlService.Unregister();
                return false;
            }

            m_ClassicMode.Register();
            m_RadialMode.Register();

            return true;
        }

        /// <summary>
        /// Runs in the reverse order of Register.
        /// </summary>
        public void Unregister()
        {
            m_RadialMode.Unregister();
            m_ClassicMode.Unregister();

            m_Controler.Unregister();
            m_BSControlService.Unregister();
        }

        public void SetHIDAction(Action<BSConrolType, BSControlFeature>? action)
        {
            m_pHIDAction = action;
        }

        /// <summary>
        /// Fetches the controller for the macro control feature and sets its selection by name. The
        /// explicit cast throws InvalidCastException if that controller is of another type.
        /// </summary>
        public void OnClassicMacroSelectionChanged(in STRING value)
        {
            Controler.MacroFeatureControler macroControler =
                (Controler.MacroFeatureControler)m_Controler.GetFeatureControler(BSControlProviderType.TYPE_MACRO,
                    BSControlFeature.MACRO_CONTROL);
            macroControler.SetMacroSelection(value.Name);
        }

        /// <summary>
        /// Both modes are disabled first, which unregisters their overlay notifications, and only
        /// the requested one is enabled again. A mode value other than CLASSIC or RADIAL therefore
        /// leaves neither mode notifying, and OnAction then ignores input.
        /// </summary>
        public void OnControlModeChanged(in CONTROL_MODE value)
        {
            m_RadialMode.Disable();
            m_ClassicMode.Disable();

            switch (value.Mode)
            {
                case BSControlMode.CLASSIC:
                    m_ClassicMode.Enable();
                    break;
                case BSControlMode.RADIAL:
                    m_RadialMode.Enable();
                    // Radial state goes back to NONE only when switching in from another mode;
                    // re-sending RADIAL keeps the current selection or configuration step.
                    if (m_CurMode != value.Mode)
                    {
                        m_RadialMode.ResetState();
                    }

                    break;
            }

            // The overlay hears of a mode change only when the mode really differs, so re-applying
            // the same mode just re-registers notifications.
            if (m_CurMode != value.Mode) 
            {
                m_OverlayListener.OnControlModeChanged(in value);
                m_CurMode = value.Mode;
            }
        }

        /// <summary>
        /// The ready flag is set before replay, so each replayed status goes straight to the
        /// overlay instead of being queued again. That path never touches the list, so the foreach
        /// is not invalidated, and the nested lock in OnPhysicalProductStatusChanged is re-entrant
        /// on the same thread.
        /// </summary>
        public void OnProductReady()
        {
            lock (m_Lock)
            {
                Log.Info(" OnProductReady ");
                m_bReady = true;
                if (m_ProductStatusList.Count > 0)
                {
                    foreach (PRODUCT_STATUS status in m_ProductStatusList)
                    {
                        OnPhysicalProductStatusChanged(in status);
                    }
                    m_ProductStatusList.Clear();
                }
            }
        }

        /// <summary>
        /// Drops any queued statuses so they are not replayed after a later OnProductReady.
        /// </summary>
        public void OnProductNotReady()
        {
            lock (m_Lock)
            {
                Log.Info(" OnProductNotReady ");
                m_ProductStatusList.Clear();
                m_bReady = false;
            }
        }

        /// <summary>
        /// Re-applies the current mode first, which disables both modes and re-enables the active
        /// one without notifying the overlay of a mode change. It then passes the provider list to
        /// the service and finally to the overlay.
        /// </summary>
        void OnProviderStatusChanged(in BS_PROVIDERS value)
        {
            CONTROL_MODE controlMode = new()
            {
                Mode = m_CurMode,
            };

            OnControlModeChanged(in controlMode);

            m_BSControlService.SetProviderStatus(in value);
            m_OverlayListener.OnBSProvidersChanged(in value);
        }

        /// <summary>
        /// Before the product is ready, online statuses are queued and an offline status removes
        /// queued entries for that provider; OnProductReady replays every queued entry.
        /// </summary>
        void OnPhysicalProductStatusChanged(in PRODUCT_STATUS value)
        {
            lock (m_Lock)
            {
                Log.Info($" OnPhysicalProductStatusChanged , Ready = {m_bReady} ProviderType: {value.ProviderType} Online: {BYTE.Convert(value.Online)}");

                if (m_bReady)
                {
                    m_OverlayListener.OnProductStatusChanged(in value);
                    // Makes the next radial OnAction call Refresh, so the open radial page
                    // reflects the new status.
                    m_bNotifiedProductStatus = true;
                }
                else
                {
                    // Only an Online value of 1 counts as online; any other value is handled as
                    // offline. Example: online A, online B, offline A leaves only B to replay,
                    // while two online A reports are both kept and both replayed.
                    if (value.Online == 1) // online
                    {
                        m_ProductStatusList.Add(value);
                    }
                    else // offline
                    {
                        // Copied to a local because an in parameter cannot be captured by the
                        // lambda.
                        BSControlProviderType offlineProvider = value.ProviderType;
                        m_ProductStatusList.RemoveAll(s => s.ProviderType == offlineProvider);
                    }
                }
            }
        }

        void OnPhysicalProductVolumeChanged(in PRODUCT_VOLUME value)
        {
            m_OverlayListener.OnProductVolumeChanged(in value);
        }

        void OnPhysicalProductColorChanged(in PRODUCT_COLOR value)
        {
            m_OverlayListener.OnProductColorChanged(in value);
        }

        /// <summary>
        /// The overlay gets the new items first. The radial list is then rebuilt, with overlay
        /// notifications registered only when radial is the current mode.
        /// </summary>
        public void OnRadialItemsChanged(in RADIAL_ITEMS value)
        {
            m_OverlayListener.OnRadialItemsChanged(in value);
            m_RadialMode.SetAction(m_Controler, value, m_CurMode == BSControlMode.RADIAL);
        }

        public void OnClassicItemChanged(in CLASSIC_ITEM value)
        {
            // The provider is resolved from the product type on every call; an unrecognised
            // product logs a warning and yields TYPE_EMPTY.
            BSControlProviderType currentProvider = GetCurrentProductProviderType(m_ProductType);
            // BS PRESS兼容处理
            if (value.Config.Feature.ProviderType == BSControlProviderType.TYPE_EMPTY && BYTE.Convert(value.Config.Enable))
            {
                // An enabled item with an empty provider is sent to the HID callback as NONE.
                m_pHIDAction?.Invoke(value.ControlType, BSControlFeature.NONE);
            }
            else if (value.Config.Feature.ProviderType == currentProvider && BYTE.Convert(value.Config.Enable))
            {
                // An enabled item whose provider matches this product sends its feature ID.
                // Example: with product type Q950BaseStation, an enabled TYPE_Q950X item reaches
                // neither branch and causes no HID call.
                m_pHIDAction?.Invoke(value.ControlType, value.Config.Feature.FeatureID);
            }
            // Classic mode stores every item except BS_NONE, whichever HID branch ran; disabled
            // items clear their slot.
            if (value.ControlType != BSConrolType.BS_NONE)
            {
                m_ClassicMode.SetAction(m_Controler, value);
            }
        }

        /// <summary>
        /// Dispatches by the current mode; any other mode drops the input.
        /// </summary>
        public void OnAction(BSConrolType actionType, int value)
        {
            switch (m_CurMode)
            {
                case BSControlMode.CLASSIC:
                    m_ClassicMode.OnAction(actionType, value);
                    break;
                case BSControlMode.RADIAL:
                    // A product status reached the overlay since the last action, so the radial
                    // page is refreshed once before this input is applied.
                    if (m_bNotifiedProductStatus)
                    {
                        m_RadialMode.Refresh();
                        m_bNotifiedProductStatus = false;
                    }
                    m_RadialMode.OnAction(actionType, value);
                    break;
            }
        }

        /// <summary>
        /// Returns radial mode to NONE while keeping the selected index, so the next action other
        /// than BS_NONE or BS_PRESS reopens the selection page on the same feature.
        /// </summary>
        public void OnOverlayHide()
        {
            m_RadialMode.ResetState();
        }

        public void OnProfileStarted()
        {
            m_BSControlService.OnProfileStarted();
        }

        /// <summary>
        /// Register and Unregister default to doing nothing; only Radial overrides them, to create
        /// and dispose its reset timer.
        /// </summary>
        private abstract class BaseMode
        {
            protected readonly IOverlayControlPropertyListened m_OverlayListener;
            protected BaseMode(IOverlayControlPropertyListened listener)
            {
                m_OverlayListener = listener;
            }

            public virtual void Register()
            {
            }

            public virtual void Unregister()
            {
            }

            public abstract void OnAction(BSConrolType actionType, int value);
        }

        /// <summary>
        /// Maps each classic control type to the feature controller it triggers, or to null when
        /// unassigned. Its lock keeps SetAction, OnAction, Enable and Disable from interleaving.
        /// </summary>
        private class Classic : BaseMode
        {
            private readonly object m_Lock;

            SortedList<BSConrolType, Controler.FeatureControler?> m_ActionList;

            /// <summary>
            /// True from construction, so items set before the first OnControlModeChanged register
            /// their notifications at once.
            /// </summary>
            private bool m_bEnabled = true;

            public Classic(IOverlayControlPropertyListened listener) : base(listener)
            {
                m_Lock = new object();

                m_ActionList = new SortedList<BSConrolType, Controler.FeatureControler?>();

                // The five slots are seeded because the indexer reads in SetAction and OnAction
                // throw KeyNotFoundException for a missing key, so only these types can be looked
                // up.
                m_ActionList.Add(BSConrolType.BS_PRESS, null);
                m_ActionList.Add(BSConrolType.BS_SHORT_PRESS, null);
                m_ActionList.Add(BSConrolType.BS_LONG_PRESS, null);
                m_ActionList.Add(BSConrolType.BS_ROTATE, null);
                m_ActionList.Add(BSConrolType.BS_PRESS_ROTATE, null);
            }

            public void SetAction(Controler controler, CLASSIC_ITEM value)
            {
                if (value.ControlType == BSConrolType.BS_NONE)
                {
                    return;
                }
                lock (m_Lock)
                {
                    // Only an Enable value of exactly 1 assigns a controller; any other value
                    // clears the slot.
                    if (value.Config.Enable == 1)
                    {
                        // The old controller is unregistered before replacement, so the listener
                        // is not left attached to a controller that no longer owns this slot.
                        m_ActionList[value.ControlType]?.UnregisterNotify(m_OverlayListener);
                        Controler.FeatureControler featureControler = controler.GetFeatureControler(
                            value.Config.Feature.ProviderType, value.Config.Feature.FeatureID);
                        // While the mode is disabled, the new controller is stored without
                        // notifications, and Enable registers it later.
                        if (m_bEnabled)
                        {
                            featureControler.RegisterNotify(m_OverlayListener);
                        }
                        m_ActionList[value.ControlType] = featureControler;
                    }
                    else
                    {
                        m_ActionList[value.ControlType]?.UnregisterNotify(m_OverlayListener);
                        m_ActionList[value.ControlType] = null;
                    }
                }
            }

            public override void OnAction(BSConrolType actionType, int value)
            {
                lock (m_Lock)
                {
                    Controler.FeatureControler? featureControler = m_ActionList[actionType];
                    // An unassigned slot ignores the input.
                    if (featureControler == null)
                    {
                        return;
                    }
                    featureControler.Action(value, BSControlMode.CLASSIC, true);
                }
            }

            /// <summary>
            /// Registers every assigned controller. OnControlModeChanged always calls Disable
            /// first, so registrations come in matched pairs.
            /// </summary>
            public void Enable()
            {
                lock (m_Lock)
                {
                    m_bEnabled = true;
                    foreach (KeyValuePair<BSConrolType, Controler.FeatureControler?> pair in m_ActionList)
                    {
                        pair.Value?.RegisterNotify(m_OverlayListener);
                    }
                }
            }

            /// <summary>
            /// Unregisters every assigned controller but keeps the assignments, so a later Enable
            /// restores them.
            /// </summary>
            public void Disable()
            {
                lock (m_Lock)
                {
                    m_bEnabled = false;
                    foreach (KeyValuePair<BSConrolType, Controler.FeatureControler?> pair in m_ActionList)
                    {
                        pair.Value?.UnregisterNotify(m_OverlayListener);
                    }
                }
            }
        }

        /// <summary>
        /// Runs a three-state machine over an ordered feature list. The first qualifying action
        /// opens the selection page, rotation steps through features, a press enters configuration
        /// of the selected one, and a press there returns to selection.
        /// </summary>
        private class Radial : BaseMode
        {
            /// <summary>
            /// Accumulated rotation of this size in one direction moves the selection by exactly
            /// one item, however large a single step is.
            /// </summary>
            private const int ROTATION_THRESHOLD = 3;

            /// <summary>
            /// After this many milliseconds without an action, a partial rotation in selection is
            /// discarded.
            /// </summary>
            private const int ROTATION_RESET_TIMEOUT_MS = 1000;

            private readonly object m_Lock = new object();

            /// <summary>
            /// Feature IDs paired with their controllers, in the order received;
            /// m_CurrentFeatureIndex indexes into this list.
            /// </summary>
            private readonly List<(BSControlFeature feature, Controler.FeatureControler featureControler)> m_ActionList = new();

            private Timer? m_pRotationResetTimer; // 解决用户正常旋动，属性页显示小于2条线的问题

            private RADIAL_STATE m_CurtentState;

            /// <summary>
            /// Signed sum of rotation steps toward the next selection change; its sign gives the
            /// direction.
            /// </summary>
            private int m_RotationAcc;

            private int m_CurrentFeatureIndex;

            enum RADIAL_STATE
            {
                NONE,
                FEATURE_SELECTION,
                FEATURE_CONFIG
            }

            public Radial(IOverlayControlPropertyListened listener) : base(listener)
            {
            }

            /// <summary>
            /// Raised by the one-shot timer on a thread-pool thread, so it takes the same lock as
            /// OnAction. If selection is showing with a partial rotation, the accumulator is
            /// cleared and the overlay receives the current feature with Value 0.
            /// </summary>
            void OnRotationResetTimeout(object? sender, System.Timers.ElapsedEventArgs e)
            {
                lock (m_Lock)
                {
                    if (m_CurtentState == RADIAL_STATE.FEATURE_SELECTION && m_RotationAcc != 0 && m_ActionList.Count > 0)
                    {
                        m_RotationAcc = 0;
                        FEATURE_SELECTION item = new()
                        {
                            Feature = m_ActionList[m_CurrentFeatureIndex].feature,
                            ProviderType = m_ActionList[m_CurrentFeatureIndex].featureControler.ProviderType,
                            Value = 0,
                        };
                        m_OverlayListener.OnFetureSelectionChanged(in item);

                        Log.Info($"Rotation timeout in RADIAL_STATE.FEATURE_SELECTION, reset RotationAcc to 0, CurrentFeatureIndex:{m_CurrentFeatureIndex}, Feature:{m_ActionList[m_CurrentFeatureIndex].feature}");
                    }
                }
            }

            public override void OnAction(BSConrolType actionType, int value)
            {
                lock (m_Lock)
                {
                    // An empty list ignores all input, which also keeps the index reads below in
                    // range.
                    if (m_ActionList.Count == 0)
                    {
                        return;
                    }

                    // Any action cancels a pending reset; only a nonzero accumulator after
                    // rotation in selection starts the timer again.
                    StopTimer();

                    switch (m_CurtentState)
                    {
                        case RADIAL_STATE.NONE:
                        {
                            // BS_NONE and BS_PRESS do not open the page; any other action opens
                            // it, but its value is not applied.
                            if (actionType == BSConrolType.BS_NONE || actionType == BSConrolType.BS_PRESS)
                            {
                                Log.Warning($"Receive {actionType} in RADIAL_STATE.NONE, ignore.");
                                break;
                            }
                            if (m_CurrentFeatureIndex < 0 || m_CurrentFeatureIndex >= m_ActionList.Count)
                            {
                                Log.Error($"Invalid m_CurrentFeatureIndex: {m_CurrentFeatureIndex}, ActionList.Count: {m_ActionList.Count}");
                                break;
                            }
                            OVERLAY_PAGE_SHOW page = new()
                            {
                                Mode = BSControlMode.RADIAL,
                                ProviderType = m_ActionList[m_CurrentFeatureIndex].featureControler.ProviderType,
                                Feature = m_ActionList[m_CurrentFeatureIndex].feature,
                                OperationMode = OverlayOperationMode.ROTATE,
                                PageMode = PageShowMode.SELECTION,
                            };
                            m_OverlayListener.OnPageShowChanged(in page);
                            // Selection always begins with an empty accumulator.
                            m_RotationAcc = 0;
                            Log.Info($"Enter RADIAL_STATE.FEATURE_SELECTION, CurrentFeatureIndex:{m_CurrentFeatureIndex}, Feature:{m_ActionList[m_CurrentFeatureIndex].feature}, ProviderType:{m_ActionList[m_CurrentFeatureIndex].featureControler.ProviderType}");
                            m_CurtentState = RADIAL_STATE.FEATURE_SELECTION;

                            break;
                        }
                        case RADIAL_STATE.FEATURE_SELECTION:
                        {
                            if (actionType == BSConrolType.BS_ROTATE || actionType == BSConrolType.BS_PRESS_ROTATE)
                            {
                                // A step against the current direction restarts the sum from that
                                // step instead of cancelling it. Example: sum 2 with step -1 gives
                                // -1, not 1.
                                if (m_RotationAcc != 0 && ((m_RotationAcc > 0) != (value > 0)))
                                {
                                    m_RotationAcc = value;
                                }
                                else
                                {
                                    m_RotationAcc += value;
                                }
                                if (m_RotationAcc != 0)
                                {
                                    StartTimer();
                                }

                                // Example with 4 items: sum 1 plus step 2 reaches 3, so the index
                                // moves from 3 to 4 and wraps to 0; from index 0, a sum of -3
                                // wraps to 3. A single step of 7 still moves only one item.
                                if (Math.Abs(m_RotationAcc) >= ROTATION_THRESHOLD)
                                {
                                    m_CurrentFeatureIndex += m_RotationAcc > 0 ? 1 : -1;
                                    if (m_CurrentFeatureIndex < 0)
                                    {
                                        m_CurrentFeatureIndex = m_ActionList.Count - 1;
                                    }
                                    else if (m_CurrentFeatureIndex >= m_ActionList.Count)
                                    {
                                        m_CurrentFeatureIndex = 0;
                                    }
                                    m_RotationAcc = 0;
                                    StopTimer();
                                }

                                // Sent after every rotation with the leftover sum as Value, so the
                                // overlay can show partial progress toward the next item.
                                FEATURE_SELECTION item = new()
                                {
                                    Feature = m_ActionList[m_CurrentFeatureIndex].feature,
                                    ProviderType = m_ActionList[m_CurrentFeatureIndex].featureControler.ProviderType,
                                    Value = m_RotationAcc,
                                };
                                m_OverlayListener.OnFetureSelectionChanged(in item);
                                Log.Info($"Rotate in RADIAL_STATE.FEATURE_SELECTION, RotationAcc:{m_RotationAcc}, CurrentFeatureIndex:{m_CurrentFeatureIndex}, Feature:{m_ActionList[m_CurrentFeatureIndex].feature}");
                            }
                            else if (actionType == BSConrolType.BS_SHORT_PRESS || actionType == BSConrolType.BS_LONG_PRESS)
                            {
                                // Configuration opens only when the selected controller is both
                                // online and available. Otherwise the overlay is told the feature
                                // is invalid, and selection stays.
                                if (m_ActionList[m_CurrentFeatureIndex].featureControler.IsOnline && m_ActionList[m_CurrentFeatureIndex].featureControler.IsAvailable)
                                {
                                    // The press value is passed on with the flag false, the same
                                    // flag Refresh uses when reopening configuration.
                                    m_ActionList[m_CurrentFeatureIndex].featureControler.Action(value, BSControlMode.RADIAL, false);
                                    m_CurtentState = RADIAL_STATE.FEATURE_CONFIG;
                                    m_RotationAcc = 0;
                                    Log.Info($"Enter RADIAL_STATE.FEATURE_CONFIG, CurrentFeatureIndex:{m_CurrentFeatureIndex}, Feature:{m_ActionList[m_CurrentFeatureIndex].feature}");
                                }
                                else
                                {
                                    Log.Info($"Try Enter Invalid RADIAL_STATE.FEATURE_CONFIG, CurrentFeatureIndex:{m_CurrentFeatureIndex}, Feature:{m_ActionList[m_CurrentFeatureIndex].feature}");
                                    m_OverlayListener.OnInvalidFeatureChanged(new FEATURE_SELECTION() { ProviderType = m_ActionList[m_CurrentFeatureIndex].featureControler.ProviderType, Feature = m_ActionList[m_CurrentFeatureIndex].feature });
                                }
                            }
                            break;
                        }
                        case RADIAL_STATE.FEATURE_CONFIG:
                        {
                            if (actionType == BSConrolType.BS_ROTATE || actionType == BSConrolType.BS_PRESS_ROTATE)
                            {
                                // In configuration, every rotation goes to the selected controller
                                // with the flag true, and the selection does not move.
                                m_ActionList[m_CurrentFeatureIndex].featureControler.Action(value, BSControlMode.RADIAL, true);
                                Log.Info($"Rotate in RADIAL_STATE.FEATURE_CONFIG, CurrentFeatureIndex:{m_CurrentFeatureIndex}, Feature:{m_ActionList[m_CurrentFeatureIndex].feature}");
                            }
                            else if (actionType == BSConrolType.BS_SHORT_PRESS || actionType == BSConrolType.BS_LONG_PRESS)
                            {
                                // A press leaves configuration and shows the selection page again
                                // on the same index.
                                m_RotationAcc = 0;
                                OVERLAY_PAGE_SHOW item = new()
                                {
                                    Mode = BSControlMode.RADIAL,
                                    ProviderType = m_ActionList[m_CurrentFeatureIndex].featureControler.ProviderType,
                                    Feature = m_ActionList[m_CurrentFeatureIndex].feature,
                                    OperationMode = OverlayOperationMode.ROTATE,
                                    PageMode = PageShowMode.SELECTION,
                                };
                                m_OverlayListener.OnPageShowChanged(in item);
                                Log.Info($"Exit RADIAL_STATE.FEATURE_CONFIG, Show Feature:{m_ActionList[m_CurrentFeatureIndex].feature} on overlay.");
                                m_CurtentState = RADIAL_STATE.FEATURE_SELECTION;
                                Log.Info($"Back to RADIAL_STATE.FEATURE_SELECTION, CurrentFeatureIndex:{m_CurrentFeatureIndex}, Feature:{m_ActionList[m_CurrentFeatureIndex].feature}");
                            }
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Keeps m_CurrentFeatureIndex, so reopening starts on the last selected feature.
            /// </summary>
            public void ResetState()
            {
                lock (m_Lock)
                {
                    StopTimer();
                    m_CurtentState = RADIAL_STATE.NONE;
                    m_RotationAcc = 0;
                }
            }

            /// <summary>
            /// Unregisters every old controller, rebuilds the list from value.Features and always
            /// resets the index to 0. State is reset only when the new list is empty; otherwise an
            /// open selection or configuration step continues on the first new item.
            /// </summary>
            public void SetAction(Controler controler, RADIAL_ITEMS value, bool bActive)
            {
                lock (m_Lock)
                {
                    foreach (var item in m_ActionList)
                    {
                        item.featureControler.UnregisterNotify(m_OverlayListener);
                    }
                    m_ActionList.Clear();
                    foreach (CONTROL_FEATURE item in value.Features)
                    {
                        Controler.FeatureControler featureControler = controler.GetFeatureControler(item.ProviderType, item.FeatureID);
                        // Notifications are registered only when radial is the active mode;
                        // otherwise Enable registers them later.
                        if (bActive)
                        {
                            featureControler.RegisterNotify(m_OverlayListener);
                        }
                        m_ActionList.Add((item.FeatureID, featureControler));
                    }

                    m_CurrentFeatureIndex = 0;
                    if (m_ActionList.Count == 0)
                    {
                        StopTimer();
                        m_CurtentState = RADIAL_STATE.NONE;
                        m_RotationAcc = 0;
                    }
                }
            }
            /// <summary>
            /// Stopping first makes Start begin a full new interval, so each rotation pushes the
            /// reset back. Both timer helpers do nothing while the timer is null, that is before
            /// Register or after Unregister.
            /// </summary>
            private void StartTimer()
            {
                StopTimer();
                m_pRotationResetTimer?.Start();
            }

            private void StopTimer()
            {
                m_pRotationResetTimer?.Stop();
            }

            public void Enable()
            {
                lock (m_Lock)
                {
                    foreach (var item in m_ActionList)
                    {
                        item.featureControler.RegisterNotify(m_OverlayListener);
                    }
                }
            }

            public void Disable()
            {
                lock (m_Lock)
                {
                    foreach (var item in m_ActionList)
                    {
                        item.featureControler.UnregisterNotify(m_OverlayListener);
                    }
                }
            }

            /// <summary>
            /// Called from OnAction after a product status change. In selection the page is
            /// re-sent. In configuration, an online controller is re-entered with Action(1, RADIAL,
            /// false), and an offline one drops back to the selection page. NONE does nothing.
            /// </summary>
            public void Refresh()
            {
                lock (m_Lock)
                {
                    switch (m_CurtentState)
                    {
                        case RADIAL_STATE.FEATURE_SELECTION:
                        {
                            OVERLAY_PAGE_SHOW page = new()
                            {
                                Mode = BSControlMode.RADIAL,
                                ProviderType = m_ActionList[m_CurrentFeatureIndex].featureControler.ProviderType,
                                Feature = m_ActionList[m_CurrentFeatureIndex].feature,
                                OperationMode = OverlayOperationMode.ROTATE,
                                PageMode = PageShowMode.SELECTION,
                            };
                            m_OverlayListener.OnPageShowChanged(in page);
                            break;
                        }
                        case RADIAL_STATE.FEATURE_CONFIG:
                        {
                            if (m_ActionList[m_CurrentFeatureIndex].featureControler.IsOnline)
                            {
                                m_ActionList[m_CurrentFeatureIndex].featureControler.Action(1, BSControlMode.RADIAL, false);
                            }
                            else
                            {
                                m_CurtentState = RADIAL_STATE.FEATURE_SELECTION;
                                OVERLAY_PAGE_SHOW item = new()
                                {
                                    Mode = BSControlMode.RADIAL,
                                    ProviderType = m_ActionList[m_CurrentFeatureIndex].featureControler.ProviderType,
                                    Feature = m_ActionList[m_CurrentFeatureIndex].feature,
                                    OperationMode = OverlayOperationMode.ROTATE,
                                    PageMode = PageShowMode.SELECTION,
                                };
                                m_OverlayListener.OnPageShowChanged(in item);
                            }
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Creates a one-shot timer with AutoReset false, so the timeout fires once per
            /// StartTimer.
            /// </summary>
            public override void Register()
            {
                QE.Verify(m_pRotationResetTimer == null);
                m_pRotationResetTimer = new Timer
                {
                    Interval = ROTATION_RESET_TIMEOUT_MS,
                    AutoReset = false
                };
                m_pRotationResetTimer.Elapsed += OnRotationResetTimeout;
            }

            /// <summary>
            /// Nulling the timer after disposal lets a later Register pass its null check and turns
            /// StartTimer and StopTimer into no-ops.
            /// </summary>
            public override void Unregister()
            {
                if (m_pRotationResetTimer != null)
                {
                    StopTimer();
                    m_pRotationResetTimer.Elapsed -= OnRotationResetTimeout;
                    m_pRotationResetTimer.Dispose();
                    m_pRotationResetTimer = null;
                }
            }
        }

        /// <summary>
        /// The string match is exact and case-sensitive. A null or any other product logs a warning
        /// and returns TYPE_EMPTY, which leaves only the empty-provider HID branch in
        /// OnClassicItemChanged reachable.
        /// </summary>
        public BSControlProviderType GetCurrentProductProviderType(string currentProduct)
        {
            switch (currentProduct)
            {
                case "Q950BaseStation":
                    return BSControlProviderType.TYPE_Q950;

                case "Q950XBaseStation":
                    return BSControlProviderType.TYPE_Q950X;

                default:
                    Log.Warning("Unsupport product type-" + currentProduct);
                    return BSControlProviderType.TYPE_EMPTY;
            }
        }

        #region implement IBSProviderPropertyChanged

        /// <summary>
        /// The explicit implementations below only forward, so interface callers and internal calls
        /// share one path.
        /// </summary>
        void IBSProviderPropertyChanged.OnProviderStatusChanged(in BS_PROVIDERS value)
        {
            OnProviderStatusChanged(in value);
        }

        void IBSProviderPropertyChanged.OnPhysicalProductStatusChanged(in PRODUCT_STATUS value)
        {
            OnPhysicalProductStatusChanged(in value);
        }

        void IBSProviderPropertyChanged.OnPhysicalProductVolumeChanged(in PRODUCT_VOLUME value)
        {
            OnPhysicalProductVolumeChanged(in value);
        }

        void IBSProviderPropertyChanged.OnPhysicalProductColorChanged(in PRODUCT_COLOR value)
        {
            OnPhysicalProductColorChanged(in value);
        }

        /// <summary>
        /// Availability changes skip all local state and go straight to the overlay. Radial reads
        /// IsAvailable from the controller only when a press tries to enter configuration.
        /// </summary>
        void IBSProviderPropertyChanged.OnFeatureAvailabilityChanged(in PRODUCT_FEATURE_STATE value)
        {
            m_OverlayListener.OnFeatureAvailabilityChanged(in value);
        }
        #endregion

        #region implement IBSCrossControlListened

        void IBSCrossControlListened.OnControlModeChanged(in CONTROL_MODE value)
        {
            OnControlModeChanged(in value);
        }

        void IBSCrossControlListened.OnClassicItemChanged(in CLASSIC_ITEM value)
        {
            OnClassicItemChanged(in value);
        }

        void IBSCrossControlListened.OnRadialItemsChanged(in RADIAL_ITEMS value)
        {
            OnRadialItemsChanged(in value);
        }

        void IBSCrossControlListened.OnClassicMacroSelectionChanged(in STRING value)
        {
            OnClassicMacroSelectionChanged(in value);
        }

        #endregion
        /// <summary>
        /// False until OnProductReady; it is read and written only under m_Lock.
        /// </summary>
        private bool m_bReady;
    }
}
