/*
 * Gathers the software-side control features into five providers (macro, media, basic, system and
 * empty) behind one IFeature, all built on FRBSControlFeature.FRBSProvider and, apart from the
 * empty one, sharing a single MacroService. Registration runs outer to inner. The outer feature
 * registers the providers in a fixed order. Each provider first registers its own feature objects
 * and then registers itself through base.Register, and if a step fails, whatever was already
 * registered is unregistered in reverse. Feature objects turn route actions or interface calls
 * into MacroService calls, and the macro feature also reports start and stop to the listeners in
 * m_NotifyListeners.
 */
using QEMISC;
using FeatureRoute;
using static FeatureRoute.FRBSControlFeature;
using MessagePack;
using QECommon;
using QECommon.Feature;
using QEDebug;
using QEMISC;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace QEService
{
    internal class FRBSSoftwareProviderFeature : IFeature
    {
        /// <summary>
        /// One instance per provider type, created in the constructor and kept for the feature's
        /// whole lifetime, so that Register, Unregister and both product-state callbacks reach the
        /// same objects.
        /// </summary>
        private readonly FRBSMacroProvider m_MacroProvider;
        private readonly FRBSMediaProvider m_MediaProvider;
        private readonly FRBSBasicProvider m_BasicProvider;
        private readonly FRBSSystemProvider m_SystemProvider;
        private readonly FRBSEmptyProvider m_EmptyProvider;
        /// <summary>
        /// The manager and the shared macro service go to every provider, except the empty
        /// provider, which takes only the manager because its feature runs nothing.
        /// </summary>
        public FRBSSoftwareProviderFeature(FeatureRouteManager manager, MacroService macroService)
        {
            m_MacroProvider = new FRBSMacroProvider(manager, macroService);
            m_MediaProvider = new FRBSMediaProvider(manager, macroService);
            m_BasicProvider = new FRBSBasicProvider(manager, macroService);
            m_SystemProvider = new FRBSSystemProvider(manager, macroService);
            m_EmptyProvider = new FRBSEmptyProvider(manager);
        }
        /// <summary>
        /// All-or-nothing registration in the order macro, media, basic, system, empty. When one
        /// provider fails, the providers already registered are unregistered newest first. For
        /// example, if the system provider fails, basic, media and macro are unregistered in that
        /// order. Returns true only when all five succeed.
        /// </summary>
        public bool Register()
        {
            if (!m_MacroProvider.Register()) {
                return false;
            }
            if (!m_MediaProvider.Register()) {
                m_MacroProvider.Unregister();
                return false;
            }
            if (!m_BasicProvider.Register()) {
                m_MediaProvider.Unregister();
                m_MacroProvider.Unregister();
                return false;
            }
            if (!m_SystemProvider.Register()) {
                m_BasicProvider.Unregister();
                m_MediaProvider.Unregister();
                m_MacroProvider.Unregister();
                return false;
            }
            if (!m_EmptyProvider.Register()) {
                m_SystemProvider.Unregister();
                m_BasicProvider.Unregister();
                m_MediaProvider.Unregister();
                m_MacroProvider.Unregister();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unregisters all five providers without checking whether each one was registered, and in
        /// an order that differs from the registration order.
        /// </summary>
        public void Unregister()
        {
            m_SystemProvider.Unregister();
            m_BasicProvider.Unregister();
            m_MacroProvider.Unregister();
            m_MediaProvider.Unregister();
            m_EmptyProvider.Unregister();
        }

        /// <summary>
        /// Forwards the ready signal to each provider in registration order. OnProductNotReady
        /// below uses a different order, with the empty provider first and the macro provider last.
        /// </summary>
        public void OnProductReady()
        {
            m_MacroProvider.OnProductReady();
            m_MediaProvider.OnProductReady();
            m_BasicProvider.OnProductReady();
            m_SystemProvider.OnProductReady();
            m_EmptyProvider.OnProductReady();
        }

        public void OnProductNotReady()
        {
            m_EmptyProvider.OnProductNotReady();
            m_MediaProvider.OnProductNotReady();
            m_BasicProvider.OnProductNotReady();
            m_SystemProvider.OnProductNotReady();
            m_MacroProvider.OnProductNotReady();
        }

        /// <summary>
        /// Provider of type TYPE_MACRO that owns a single macro feature.
        /// </summary>
        private class FRBSMacroProvider : FRBSControlFeature.FRBSProvider
        {
            private readonly FRBSFeatureMacro m_MacroFeature;
            public FRBSMacroProvider(FeatureRouteManager manager, MacroService macroService) : base(BSControlProviderType.TYPE_MACRO, manager)
            {
                m_MacroFeature = new FRBSFeatureMacro(this, macroService);
            }

            /// <summary>
            /// The feature attaches to this provider before the provider registers itself. If base
            /// registration fails, the feature is detached again, so no feature stays attached to
            /// an unregistered provider.
            /// </summary>
            public override bool Register()
            {
                m_MacroFeature.Register();
                if (!base.Register()) {
                    m_MacroFeature.Unregister();
                    return false;
                }
                return true;
            }
            /// <summary>
            /// Undoes Register in reverse: the provider unregisters first, then its feature
            /// detaches.
            /// </summary>
            public override void Unregister()
            {
                base.Unregister();
                m_MacroFeature.Unregister();
            }
            /// <summary>
            /// Runs named macros through the macro service and reports each start and stop to the
            /// listeners held in the inherited m_NotifyListeners collection.
            /// </summary>
            private class FRBSFeatureMacro : FRBSFeatureSoftwareBase, IFRBSMacroFeatureProvider
            {
                private const BSControlFeature FEATURE_ID = BSControlFeature.MACRO_CONTROL;
                private MacroService m_MacroService;

                public FRBSFeatureMacro(FRBSProvider provider, MacroService macroService) : base(provider, BSControlFeature.MACRO_CONTROL)
                {
                    m_MacroService = macroService;
                }

                public override void Register()
                {
                    OnFeatureRegister();
                }

                public override void Unregister()
                {
                    m_MacroService.StopMacro(string.Empty);
                    OnFeatureUnregister();
                }
                /// <summary>
                /// Behaves as a toggle for loop macros. If loop macro "A" is running and "A" is
                /// triggered again, "A" is stopped and the method returns without restarting it or
                /// notifying anyone. If any other macro is running, it is stopped and name starts.
                /// A non-loop macro triggered while it is already running is stopped and then
                /// started again. A null result from MacroRunning means nothing is running, so no
                /// stop happens.
                /// </summary>
                public void OnMacroTriggered(string name)
                {
                    bool bLoopMacro = IsLoopMacroItem(name);
                    string runningMacro = m_MacroService.MacroRunning();
                    if (runningMacro != null) {
                        m_MacroService.StopMacro(runningMacro);
                        if (bLoopMacro && runningMacro == name) {
                            return;
                        }
                    }

                    // run macro
                    m_MacroService.ExecuteMacro(name, OnMacroStoped);

                    // Iterates while holding a lock on the listener collection, the same lock
                    // OnMacroStoped takes. Each listener receives its own FEATURE_EXCUTE instance.
                    lock (m_NotifyListeners) {
                        foreach (var listener in m_NotifyListeners) {
                            // ExcuteFlag is the numeric cast of 1 for a loop macro and 0
                            // otherwise. WheelIndex is always 0 for macros.
                            FEATURE_EXCUTE info = new FEATURE_EXCUTE()
                            {
                                ProviderType = m_ProviderType,
                                Feature = m_FeatureID,
                                ExcuteFlag = (FeatureExcute)(bLoopMacro ? 1 : 0),
                                ID = name,
                                WheelIndex = 0
                            };
                            listener.OnFeatureExcuteChanged(info);
                        }
                    }
                }
                /// <summary>
                /// Forwards the stop request only. Listeners are notified of it through
                /// OnMacroStoped, and only if the service calls that callback.
                /// </summary>
                public void OnMacroStopTriggered(string name)
                {
                    m_MacroService.StopMacro(name);
                }

                public bool IsLoopMacroItem(string name)
                {
                    return m_MacroService.IsLoopMacroItem(name);
                }


                /// <summary>
                /// Callback passed to ExecuteMacro. Under the listener lock it sends a STOP
                /// notification carrying the macro name to every listener.
                /// </summary>
                private void OnMacroStoped(string name)
                {
                    lock (m_NotifyListeners) {
                        foreach (var listener in m_NotifyListeners) {
                            FEATURE_EXCUTE info = new FEATURE_EXCUTE()
                            {
                                ProviderType = m_ProviderType,
                                Feature = m_FeatureID,
                                ExcuteFlag = FeatureExcute.STOP,
                                ID = name,
                                WheelIndex = 0
                            };
                            listener.OnFeatureExcuteChanged(info);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Provider of type TYPE_MEDIA. Its four features each translate a route action into a
        /// MacroService.MediaControl call.
        /// </summary>
        private class FRBSMediaProvider : FRBSControlFeature.FRBSProvider
        {
            private readonly FRBSPlayPauseFeature m_PlayPauseFeature;
            private readonly FRBSPreviousNextFeature m_PreviousNextFeature;
            private readonly FRBSMediaPreviousFeature m_PreviousFeature;
            private readonly FRBSMediaNextFeature m_NextFeature;
            public FRBSMediaProvider(FeatureRouteManager manager, MacroService macroService) : base(BSControlProviderType.TYPE_MEDIA, manager)
            {
                m_PlayPauseFeature = new FRBSPlayPauseFeature(this, macroService);
                m_PreviousNextFeature = new FRBSPreviousNextFeature(this, macroService);
                m_PreviousFeature = new FRBSMediaPreviousFeature(this, macroService);
                m_NextFeature = new FRBSMediaNextFeature(this, macroService);
            }
            /// <summary>
            /// Same pattern as the other providers: all four features attach first, and all are
            /// detached in reverse if base registration fails.
            /// </summary>
            public override bool Register()
            {
                m_PlayPauseFeature.Register();
                m_PreviousNextFeature.Register();
                m_PreviousFeature.Register();
                m_NextFeature.Register();
                if (!base.Register()) {
                    m_NextFeature.Unregister();
                    m_PreviousFeature.Unregister();
                    m_PreviousNextFeature.Unregister();
                    m_PlayPauseFeature.Unregister();
                    return false;
                }
                return true;
            }
            public override void Unregister()
            {
                base.Unregister();
                m_NextFeature.Unregister();
                m_PreviousFeature.Unregister();
                m_PreviousNextFeature.Unregister();
                m_PlayPauseFeature.Unregister();
            }
            /// <summary>
            /// Sends play/pause whenever bAction is true, ignoring value.
            /// </summary>
            private class FRBSPlayPauseFeature : FRBSFeatureSoftwareBase
            {
                private const BSControlFeature FEATURE_ID = BSControlFeature.MEDIA_PLAY_PAUSE;
                private readonly MacroService m_MacroService;
                public FRBSPlayPauseFeature(FRBSProvider provider, MacroService macroService) : base(provider, BSControlFeature.MEDIA_PLAY_PAUSE)
                {
                    m_MacroService = macroService;
                }

                public override void Register()
                {
                    OnFeatureRegister();
                }

                public override void Unregister()
                {
                    OnFeatureUnregister();
                }

                public override void OnFeatureRouteAction(int value, bool bAction)
                {
                    if (bAction) {
                        m_MacroService.MediaControl(MacroActionType.MEDIA_PLAY_PAUSE);
                    }
                }
            }
            /// <summary>
            /// A single route control whose sign chooses the direction, throttled so that at most
            /// one media step is sent per debounce window.
            /// </summary>
            private class FRBSPreviousNextFeature : FRBSFeatureSoftwareBase
            {
                private const BSControlFeature FEATURE_ID = BSControlFeature.MEDIA_PREVIOUS_NEXT;
                private readonly MacroService m_MacroService;

                /// <summary>
                /// Length of the throttle window in milliseconds, measured from the last accepted
                /// action.
                /// </summary>
                private const long DEBOUNCE_MS = 1000;
                /// <summary>
                /// Makes the elapsed-time check and the stopwatch restart one atomic step when
                /// several calls arrive concurrently.
                /// </summary>
                private readonly object m_DebounceLock;
                /// <summary>
                /// Not started until the first accepted action, so IsRunning is false only before
                /// that first action and the first nonzero value always passes.
                /// </summary>
                private readonly Stopwatch m_Stopwatch;
                public FRBSPreviousNextFeature(FRBSProvider provider, MacroService macroService) : base(provider, BSControlFeature.MEDIA_PREVIOUS_NEXT)
                {
                    m_MacroService = macroService;
                    m_DebounceLock = new object();
                    m_Stopwatch = new Stopwatch();
                }

                public override void Register()
                {
                    OnFeatureRegister();
                }

                public override void Unregister()
                {
                    OnFeatureUnregister();
                }

                /// <summary>
                /// A positive value sends next and a negative value sends previous. For example, 3
                /// gives MEDIA_NEXT and -2 gives MEDIA_PREVIOUS. IsValidAction rejects 0.
                /// </summary>
                public override void OnFeatureRouteAction(int value, bool bAction)
                {
                    if (bAction) {
                        if (IsValidAction(value)) {
                            if (value > 0) {
                                m_MacroService.MediaControl(MacroActionType.MEDIA_NEXT);
                            }
                            else {
                                m_MacroService.MediaControl(MacroActionType.MEDIA_PREVIOUS);
                            }
                        }
                    }
                }

                /// <summary>
                /// Overrides the base check with a debounce. For example, a value accepted at t=0
                /// restarts the stopwatch, another at t=400 ms is rejected without restarting it,
                /// and one at t=1000 ms is accepted. Rejected calls do not extend the window, so a
                /// steady stream yields about one action per second. Zero is rejected before the
                /// lock is taken.
                /// </summary>
                public override bool IsValidAction(int value)
                {
                    if (value == 0) {
                        return false;
                    }
                    lock (m_DebounceLock) {
                        if (m_Stopwatch.IsRunning && m_Stopwatch.ElapsedMilliseconds < DEBOUNCE_MS) {
                            return false;
                        }
                        m_Stopwatch.Restart();
                    }
                    return true;
                }
            }
            /// <summary>
            /// Always sends previous when bAction is true, whatever the sign of value.
            /// </summary>
            private class FRBSMediaPreviousFeature : FRBSFeatureSoftwareBase
            {
                private const BSControlFeature FEATURE_ID = BSControlFeature.MEDIA_PREVIOUS;
                private MacroService m_MacroService;
                public FRBSMediaPreviousFeature(FRBSProvider provider, MacroService macroService) : base(provider, BSControlFeature.MEDIA_PREVIOUS)
                {
                    m_MacroService = macroService;
                }
                public override void Register()
                {
                    OnFeatureRegister();
                }
                public override void Unregister()
                {
                    OnFeatureUnregister();
                }
                public override void OnFeatureRouteAction(int value, bool bAction)
                {
                    if (bAction) {
                        m_MacroService.MediaControl(MacroActionType.MEDIA_PREVIOUS);
                    }
                }
            }
            /// <summary>
            /// Always sends next when bAction is true, whatever the sign of value.
            /// </summary>
            private class FRBSMediaNextFeature : FRBSFeatureSoftwareBase
            {
                private const BSControlFeature FEATURE_ID = BSControlFeature.MEDIA_NEXT;
                private readonly MacroService m_MacroService;
                public FRBSMediaNextFeature(FRBSProvider provider, MacroService macroService) : base(provider, BSControlFeature.MEDIA_NEXT)
                {
                    m_MacroService = macroService;
                }
                public override void Register()
                {
                    OnFeatureRegister();
                }
                public override void Unregister()
                {
                    OnFeatureUnregister();
                }
                public override void OnFeatureRouteAction(int value, bool bAction)
                {
                    if (bAction) {
                        m_MacroService.MediaControl(MacroActionType.MEDIA_NEXT);
                    }
                }
            }
        }

        /// <summary>
        /// Provider of type TYPE_BASIC. Its three features differ only in feature ID and run items
        /// through FRBSSoftwareFeature.OnAction.
        /// </summary>
        private class FRBSBasicProvider : FRBSControlFeature.FRBSProvider
        {
            private readonly FRBSLaunchAppFeature m_LaunchAppFeature;
            private readonly FRBSLaunchUrlFeature m_LaunchUrlFeature;
            private readonly FRBSHotkeyFeature m_HotkeyFeature;
            public FRBSBasicProvider(FeatureRouteManager manager, MacroService macroService) : base(BSControlProviderType.TYPE_BASIC, manager)
            {
                m_LaunchAppFeature = new FRBSLaunchAppFeature(this, macroService);
                m_LaunchUrlFeature = new FRBSLaunchUrlFeature(this, macroService);
                m_HotkeyFeature = new FRBSHotkeyFeature(this, macroService);
            }

            /// <summary>
            /// Features attach before the provider registers, and if base registration fails they
            /// are detached in reverse order.
            /// </summary>
            public override bool Register()
            {
                m_LaunchAppFeature.Register();
                m_LaunchUrlFeature.Register();
                m_HotkeyFeature.Register();

                if (!base.Register()) {
                    m_HotkeyFeature.Unregister();
                    m_LaunchUrlFeature.Unregister();
                    m_LaunchAppFeature.Unregister();
                    return false;
                }
                return true;
            }
            public override void Unregister()
            {
                base.Unregister();
                m_HotkeyFeature.Unregister();
                m_LaunchUrlFeature.Unregister();
                m_LaunchAppFeature.Unregister();
            }

            /// <summary>
            /// Adds nothing to FRBSSoftwareFeature except the BASIC_LAUNCH_APP identifier. The URL
            /// and hotkey classes below follow the same pattern with their own IDs.
            /// </summary>
            private class FRBSLaunchAppFeature : FRBSSoftwareFeature
            {
                public FRBSLaunchAppFeature(FRBSProvider provider, MacroService macroService) : base(provider, macroService, BSControlFeature.BASIC_LAUNCH_APP)
                {
                }
            }
            private class FRBSLaunchUrlFeature : FRBSSoftwareFeature
            {
                public FRBSLaunchUrlFeature(FRBSProvider provider, MacroService macroService) : base(provider, macroService, BSControlFeature.BASIC_OPEN_URL)
                {
                }
            }
            private class FRBSHotkeyFeature : FRBSSoftwareFeature
            {
                public FRBSHotkeyFeature(FRBSProvider provider, MacroService macroService) : base(provider, macroService, BSControlFeature.BASIC_HOTKEY)
                {
                }
            }
        }
        /// <summary>
        /// Provider of type TYPE_SYSTEM. Only the mouse-scroll feature changes an item before
        /// running it. The others pass items through unchanged.
        /// </summary>
        private class FRBSSystemProvider : FRBSControlFeature.FRBSProvider
        {
            private readonly FRBSMouseScrollFeature m_MouseScrollFeature;
            private readonly FRBSScreenshotFeature m_ScreenshotFeature;
            private readonly FRBSXboxGameBarFeature m_XboxGameBarFeature;
            private readonly FRBSSearchFeature m_SearchFeature;
            public FRBSSystemProvider(FeatureRouteManager manager, MacroService macroService) : base(BSControlProviderType.TYPE_SYSTEM, manager)
            {
                m_MouseScrollFeature = new FRBSMouseScrollFeature(this, macroService);
                m_ScreenshotFeature = new FRBSScreenshotFeature(this, macroService);
                m_XboxGameBarFeature = new FRBSXboxGameBarFeature(this, macroService);
                m_SearchFeature = new FRBSSearchFeature(this, macroService);
            }

            /// <summary>
            /// Same register-then-rollback pattern as the other providers, with features detached
            /// in reverse if base registration fails.
            /// </summary>
            public override bool Register()
            {
                m_MouseScrollFeature.Register();
                m_ScreenshotFeature.Register();
                m_XboxGameBarFeature.Register();
                m_SearchFeature.Register();
                if (!base.Register()) {
                    m_SearchFeature.Unregister();
                    m_XboxGameBarFeature.Unregister();
                    m_ScreenshotFeature.Unregister();
                    m_MouseScrollFeature.Unregister();
                    return false;
                }
                return true;
            }
            public override void Unregister()
            {
                base.Unregister();
                m_SearchFeature.Unregister();
                m_XboxGameBarFeature.Unregister();
                m_ScreenshotFeature.Unregister();
                m_MouseScrollFeature.Unregister();
            }

            private class FRBSMouseScrollFeature : FRBSSoftwareFeature
            {
                public FRBSMouseScrollFeature(FRBSProvider provider, MacroService macroService) : base(provider, macroService, BSControlFeature.SYSTEM_MOUSE_SCROLL) { }

                /// <summary>
                /// Edits the object returned by item.Clone() rather than item itself. The item is
                /// expected to hold exactly one WHEEL_UP or WHEEL_DOWN action. A negative value
                /// reverses the wheel direction: WHEEL_UP with value -1 becomes WHEEL_DOWN, while a
                /// value of 0 or more keeps the stored direction. value is still passed on to the
                /// base OnAction.
                /// </summary>
                public override void OnAction(in MACRO_ITEM item, int value)
                {
                    MACRO_ITEM newItem = item.Clone();
                    QE.Verify(newItem.ActionList.Count == 1, "Mouse scroll macro item should have exactly one action.");
                    MACRO_ACTION action = newItem.ActionList[0];
                    QE.Verify(action.IntValue == (int)MouseEvent.WHEEL_UP || action.IntValue == (int)MouseEvent.WHEEL_DOWN,
                        "Unsupported macro action type for mouse scroll.");
                    if (value < 0) {
                        action.IntValue = action.IntValue == (int)MouseEvent.WHEEL_UP ? (int)MouseEvent.WHEEL_DOWN : (int)MouseEvent.WHEEL_UP;
                    }
                    // Writes the action back into the list. If MACRO_ACTION is a value type, the
                    // change made to the local copy would otherwise not reach the item.
                    newItem.ActionList[0] = action;
                    base.OnAction(in newItem, value);
                }
            }
            /// <summary>
            /// Adds only the SYSTEM_SCREENSHOT identifier. The Xbox Game Bar and search classes
            /// below do the same with their own IDs.
            /// </summary>
            private class FRBSScreenshotFeature : FRBSSoftwareFeature
            {
                public FRBSScreenshotFeature(FRBSProvider provider, MacroService macroService) : base(provider, macroService, BSControlFeature.SYSTEM_SCREENSHOT)
                {
                }
            }
            private class FRBSXboxGameBarFeature : FRBSSoftwareFeature
            {
                public FRBSXboxGameBarFeature(FRBSProvider provider, MacroService macroService) : base(provider, macroService, BSControlFeature.SYSTEM_XBOX_GAMEBAR)
                {
                }
            }
            private class FRBSSearchFeature : FRBSSoftwareFeature
            {
                public FRBSSearchFeature(FRBSProvider provider, MacroService macroService) : base(provider, macroService, BSControlFeature.SYSTEM_SEARCH)
                {
                }
            }
        }
        /// <summary>
        /// Provider of type TYPE_EMPTY that registers one NONE feature whose handlers do nothing.
        /// </summary>
        private class FRBSEmptyProvider : FRBSControlFeature.FRBSProvider
        {
            private readonly FRBSEmptyFeature m_Feature;
            public FRBSEmptyProvider(FeatureRouteManager manager) : base(BSControlProviderType.TYPE_EMPTY, manager)
            {
                m_Feature = new FRBSEmptyFeature(this);
            }

            /// <summary>
            /// Registers the feature before the provider. If base registration fails, the feature
            /// is detached again.
            /// </summary>
            public override bool Register()
            {
                m_Feature.Register();
                if (!base.Register()) {
                    m_Feature.Unregister();
                    return false;
                }
                return true;
            }
            public override void Unregister()
            {
                base.Unregister();
                m_Feature.Unregister();
            }
            /// <summary>
            /// Derives straight from FRBSFeature rather than FRBSFeatureSoftwareBase, so Register
            /// and Unregister are its own non-virtual methods, and it overrides the overlay
            /// notification hooks to ignore listeners.
            /// </summary>
            private class FRBSEmptyFeature : FRBSControlFeature.FRBSProvider.FRBSFeature
            {
                private const BSControlFeature FEATURE_ID = BSControlFeature.NONE;
                public FRBSEmptyFeature(FRBSProvider provider) : base(BSControlFeature.NONE, provider)
                {
                }

                /// <summary>
                /// OnFeatureRegister here is the FRBSFeature implementation, not the null-checking
                /// override defined in FRBSFeatureSoftwareBase.
                /// </summary>
                public void Register()
                {
                    OnFeatureRegister();
                }

                public void Unregister()
                {
                    OnFeatureUnregister();
                }

                public override void OnFeatureRouteAction(int value, bool bAction)
                {
                    // do nothing
                }

                public override void OnRegisterOverlayNotify(IOverlayControlPropertyListened listener)
                {
                    // do nothing
                }

                public override void OnUnregisterOverlayNotify(IOverlayControlPropertyListened listener)
                {
                    // do nothing
                }
            }
        }

        /// <summary>
        /// Common base for the software features. Subclasses must supply Register and Unregister.
        /// Attach and detach are forwarded to m_pBSProvider and skipped when it is null. Route
        /// actions are ignored by default, so features that work through the provider interfaces
        /// react only to direct calls.
        /// </summary>
        private abstract class FRBSFeatureSoftwareBase : FRBSControlFeature.FRBSProvider.FRBSFeature
        {
            public abstract void Register();
            public abstract void Unregister();
            protected FRBSFeatureSoftwareBase(FRBSProvider provider, BSControlFeature id) : base(id, provider)
            {
            }
            protected override void OnFeatureRegister()
            {
                m_pBSProvider?.OnFeatureRegister(this);
            }
            protected override void OnFeatureUnregister()
            {
                m_pBSProvider?.OnFeatureUnregister(this);
            }
            public override void OnFeatureRouteAction(int value, bool bAction) { }
        }
        /// <summary>
        /// Runs a supplied macro item through MacroService.Action. OnAction is virtual so that a
        /// subclass, such as the mouse-scroll feature, can rewrite the item before it runs.
        /// </summary>
        private class FRBSSoftwareFeature : FRBSFeatureSoftwareBase, IFRBSSoftwareFeatureProvider
        {
            private MacroService m_MacroService;
            public FRBSSoftwareFeature(FRBSProvider provider, MacroService macroService, BSControlFeature id) : base(provider, id)
            {
                m_MacroService = macroService;
            }
            public virtual void OnAction(in MACRO_ITEM item, int value)
            {
                m_MacroService.Action(in item);
            }

            public override void Register()
            {
                OnFeatureRegister();
            }
            public override void Unregister()
            {
                OnFeatureUnregister();
            }
        }

        /// <summary>
        /// Implemented by FRBSFeatureMacro, giving callers name-based start, stop and loop checks.
        /// </summary>
        public interface IFRBSMacroFeatureProvider
        {
            void OnMacroTriggered(string name);
            void OnMacroStopTriggered(string name);
            bool IsLoopMacroItem(string name);

        }
        /// <summary>
        /// Implemented by FRBSSoftwareFeature. The item is passed by read-only reference through
        /// the in modifier.
        /// </summary>
        public interface IFRBSSoftwareFeatureProvider
        {
            void OnAction(in MACRO_ITEM item, int value);
        }
    }
}
