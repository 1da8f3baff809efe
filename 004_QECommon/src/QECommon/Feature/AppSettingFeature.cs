/*
 * Bridges two app settings, a language code and an always-show-lighting-card flag, between a
 * service side and a client side over IPC property objects. The Service registers handlers on
 * ServiceIPC and forwards incoming language codes to a caller delegate. It also saves the
 * lighting-card byte to a profile, reports it as a bool, and republishes the saved byte from
 * OnProfileStart. The Client subscribes to the lighting-card property and forwards its changes to
 * a callback. It sends language codes at once but holds lighting-card writes back behind a
 * one-shot 200 ms timer. Each side expects Register before use and Unregister before the object is
 * collected.
 */
using System;

namespace QECommon.Feature
{
    class AppSettingFeature
    {
        public class  Service
        {
            public delegate void OnLanguageCodeDelegate(in string languageCode);
        
            public void Register(IProfile profile, ServiceIPC serviceIPC, OnLanguageCodeDelegate notify, Action<bool> alwaysShowLightingCardChanged)
            {
                // Register may run only once per unregistered instance; the assertion fails if a
                // language delegate is already held.
                QEDebug.QE.Verify(m_pLanguageCodeDelegate == null);
                m_pLanguageCodeDelegate = notify;
                m_pAlwaysShowLightingCardChanged = alwaysShowLightingCardChanged;
                m_APPLanguageCodeProp.Register(serviceIPC, OnAPPLanguageCodeChanged);
                {
                    // Zero is passed as the initial byte to both the profile entry and the IPC
                    // property, so false is the starting lighting-card value.
                    byte v = 0;
                    m_AlwaysShowLightingCardProf.Register(profile, in v);
                    m_AlwaysShowLightingCardProp.Register(serviceIPC, OnAlwaysShowLightingCardChanged, null, in v);
                }
            }
        
            public void Unregister(ServiceIPC serviceIPC)
            {
                // Lighting-card registrations are released unconditionally, but the language
                // registration is released only while a delegate is held, since Register is what
                // sets it.
                m_AlwaysShowLightingCardProp.Unregister(serviceIPC);
                m_AlwaysShowLightingCardProf.Unregister();
                
                if (m_pLanguageCodeDelegate != null)
                {
                    m_pLanguageCodeDelegate = null;
                    m_APPLanguageCodeProp.Unregister(serviceIPC);
                }
            }

            /// <summary>
            /// Reads the saved byte and publishes it through the property, so the profile value
            /// replaces the zero given at Register.
            /// </summary>
            public void OnProfileStart()
            {
                byte v = m_AlwaysShowLightingCardProf.Get();
                m_AlwaysShowLightingCardProp.Notify(in v);
            }

            private void OnAPPLanguageCodeChanged(in STRING value)
            {
                // Language changes are only expected between Register and Unregister, while the
                // delegate is set.
                QEDebug.QE.Verify(m_pLanguageCodeDelegate != null);
                m_pLanguageCodeDelegate.Invoke(in value.Name);
            }
        
            private readonly APPLanguageCodeProp.Service m_APPLanguageCodeProp = new ();

            private readonly AlwaysShowLightingCardProp.Service m_AlwaysShowLightingCardProp = new();
            private readonly AlwaysShowLightingCardProf m_AlwaysShowLightingCardProf = new();

            private void OnAlwaysShowLightingCardChanged(in byte value)
            {
                // The profile is written only when the value differs, which skips a redundant Set;
                // the callback still runs on every change, with the byte converted to bool.
                if (value != m_AlwaysShowLightingCardProf.Get())
                {
                    m_AlwaysShowLightingCardProf.Set(in value);
                }
                m_pAlwaysShowLightingCardChanged?.Invoke(BYTE.Convert(value));
            }

            private OnLanguageCodeDelegate? m_pLanguageCodeDelegate;
            private Action<bool>? m_pAlwaysShowLightingCardChanged;
        }

        public class Client : IPropListened<AlwaysShowLightingCardProp, byte>
        {
            /// <summary>
            /// A lighting-card write is sent only after this many milliseconds pass with no newer
            /// SetAlwaysShowLightingCard call.
            /// </summary>
            private const int ALWAYS_SHOW_LIGHTING_CARD_DELAY_MS = 200;
            
            ~Client()
            {
                // Asserts that Unregister ran before the object was collected.
                QEDebug.QE.Verify(m_pIPC == null);
            }
            
            public void Register(ClientIPC clientIPC, Action<bool> setAlwaysShowLightingCard)
            {
                QEDebug.QE.Verify(m_pIPC  == null);
                m_pIPC = clientIPC;
                m_pSetAlwaysShowLightingCard = setAlwaysShowLightingCard;
                // AutoReset false makes the timer fire once per Start; SetAlwaysShowLightingCard
                // restarts it for each new value.
                m_pAlwaysShowLightingCardTimer = new System.Timers.Timer(ALWAYS_SHOW_LIGHTING_CARD_DELAY_MS) { AutoReset = false };
                m_pAlwaysShowLightingCardTimer.Elapsed += OnAlwaysShowLightingCardTimerElapsed;
                m_AlwaysShowLightingCardProp.Subscribe(m_pIPC, this);
            }

            public void Unregister()
            {
                if (m_pIPC != null)
                {
                    // The lock stops a timer callback from sending while the timer is torn down.
                    // Clearing the pending flag makes an Elapsed call that was already dispatched
                    // return without sending.
                    lock (m_AlwaysShowLightingCardLock)
                    {
                        if (m_pAlwaysShowLightingCardTimer != null)
                        {
                            m_pAlwaysShowLightingCardTimer.Stop();
                            m_pAlwaysShowLightingCardTimer.Elapsed -= OnAlwaysShowLightingCardTimerElapsed;
                            m_pAlwaysShowLightingCardTimer.Dispose();
                            m_pAlwaysShowLightingCardTimer = null;
                        }
                        m_bPendingAlwaysShowLightingCard = false;
                    }
                    m_AlwaysShowLightingCardProp.Unsubscribe(m_pIPC);
                    m_pSetAlwaysShowLightingCard = null;
                    m_pIPC = null;
                }
            }

            /// <summary>
            /// Sends the language code at once, with no delay, and does nothing when not
            /// registered.
            /// </summary>
            public void Notify(string languageCode)
            {
                if (m_pIPC != null)
                {
                    STRING v = new STRING(languageCode);
                    m_APPLanguageCodeProp.Set(m_pIPC, in v);
                }
            }

            /// <summary>
            /// Each call stores the latest value and restarts the timer. Example: true at 0 ms and
            /// false at 150 ms restart the countdown at 150 ms, so at about 350 ms a single Set
            /// sends false.
            /// </summary>
            public void SetAlwaysShowLightingCard(bool bShow)
            {
                lock (m_AlwaysShowLightingCardLock)
                {
                    if (m_pIPC == null)
                    {
                        QEDebug.Log.Error("m_pIPC is null");
                        return;
                    }
                    m_bAlwaysShowLightingCardValue = bShow;
                    m_bPendingAlwaysShowLightingCard = true;
                    m_pAlwaysShowLightingCardTimer?.Stop();
                    m_pAlwaysShowLightingCardTimer?.Start();
                }
            }

            /// <summary>
            /// Raised on a thread-pool thread. The lock orders it against SetAlwaysShowLightingCard
            /// and Unregister, and the pending flag allows one send per delay cycle.
            /// </summary>
            private void OnAlwaysShowLightingCardTimerElapsed(object? pSender, System.Timers.ElapsedEventArgs e)
            {
                lock (m_AlwaysShowLightingCardLock)
                {
                    if (!m_bPendingAlwaysShowLightingCard || m_pIPC == null)
                    {
                        return;
                    }
                    m_bPendingAlwaysShowLightingCard = false;
                    byte v = BYTE.Convert(m_bAlwaysShowLightingCardValue);
                    m_AlwaysShowLightingCardProp.Set(m_pIPC, in v);
                }
            }

            /// <summary>
            /// Byte changes from the property are converted to bool; after Unregister the callback
            /// is null and changes are dropped.
            /// </summary>
            void IPropListened<AlwaysShowLightingCardProp, byte>.OnChanged(in byte value)
            {
                m_pSetAlwaysShowLightingCard?.Invoke(BYTE.Convert(value));
            }

            private ClientIPC? m_pIPC = null;

            private readonly APPLanguageCodeProp.Client m_APPLanguageCodeProp = new ();
            private readonly AlwaysShowLightingCardProp.Client m_AlwaysShowLightingCardProp = new();
            private Action<bool>? m_pSetAlwaysShowLightingCard;
            private readonly object m_AlwaysShowLightingCardLock = new();
            private System.Timers.Timer? m_pAlwaysShowLightingCardTimer;
            private bool m_bPendingAlwaysShowLightingCard;
            private bool m_bAlwaysShowLightingCardValue;
        }
    }
}
