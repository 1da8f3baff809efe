/*
 * Carries audio spectrum data from an effect in the service to clients. The Service creates the
 * AESpectrumEffect disabled. When a client sets the enable property, the Service turns the effect
 * and a notify timer on or off together. Effect callbacks fold each spectrum into a peak per bin
 * under a lock, and each timer tick publishes that peak through the spectrum property and zeroes
 * it. The Client binds its listener to the spectrum property and sends enable requests, which are
 * dropped until Register has supplied an IPC.
 */
using System;
using QESE;

namespace QECommon.Feature;

class AudioSpectrumFeature
{
    public class Client
    {
        public Client(IAudioSpectrumListened listened)
        {
            m_Listened = listened;
            m_AESpkSpectrumProp = new AESpkSpectrumProp.Client();
            m_IsEffectEnableProp = new SpectrumEffectEnableProp.Client();
        }

        public void Register(ClientIPC ipc)
        {
            // Only one IPC is held at a time, so Unregister must run before Register is called
            // again.
            QEDebug.QE.Verify(m_pIPC == null);
            m_pIPC = ipc;

            // The listener is bound before the property registers and is unbound only after it
            // unregisters.
            m_AESpkSpectrumProp.Bind(m_Listened.OnAudioSpectrumChanged);
            m_AESpkSpectrumProp.Register(ipc);
        }

        public void Unregister()
        {
            // Does nothing when no IPC is held, so a second Unregister returns at once.
            if (m_pIPC != null)
            {
                m_AESpkSpectrumProp.Unregister(m_pIPC);
                m_AESpkSpectrumProp.Unbind();
                m_pIPC = null;
            }
        }

        public void EnableEffect(bool bEnable)
        {
            // Without a registered IPC the enable request is dropped, not queued.
            if (m_pIPC != null)
            {
                m_IsEffectEnableProp.Set(m_pIPC, BYTE.Convert(bEnable));
            }
        }

        private readonly IAudioSpectrumListened m_Listened;

        private readonly AESpkSpectrumProp.Client m_AESpkSpectrumProp;
        private readonly SpectrumEffectEnableProp.Client m_IsEffectEnableProp;
        private ClientIPC? m_pIPC;
    }

    public class Service
    {
        public Service()
        {
            // The effect and the timer share the interval constant; System.Timers.Timer counts in
            // milliseconds, so the timer ticks every 50 ms once started.
            m_AESpectrumEffect = new AESpectrumEffect(OnSpectrumChanged, NOTIFY_INTERVAL);
            m_NotifyTimer.Interval = NOTIFY_INTERVAL;
            m_NotifyTimer.Elapsed += OnNotify;
        }

        public void Register(ServiceIPC ipc)
        {
            // Properties must be registered and unregistered while the effect is not created, that
            // is before Start or after Stop.
            QEDebug.QE.Verify(!m_AESpectrumEffect.IsCreated());

            m_AESpkSpectrumProp.Register(ipc);
            m_IsEffectEnableProp.Register(ipc, OnEffectEnableChanged);
        }

        public void Unregister(ServiceIPC ipc)
        {
            QEDebug.QE.Verify(!m_AESpectrumEffect.IsCreated());

            m_IsEffectEnableProp.Unregister(ipc);
            m_AESpkSpectrumProp.Unregister();
        }

        public bool Start(SEService service)
        {
            if (!m_AESpectrumEffect.Create(service))
            {
                return false;
            }

            // The effect starts disabled; only an enable request from a client turns it and the
            // timer on.
            m_AESpectrumEffect.Enable(false);
            return true;
        }
        public void Stop()
        {
            // The timer is stopped before the effect is destroyed, whatever the last enable
            // request was.
            m_NotifyTimer.Stop();
            m_AESpectrumEffect.Destory();
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so it takes the same lock as OnSpectrumChanged.
        /// </summary>
        private void OnNotify(object? sender, System.Timers.ElapsedEventArgs e)
        {
            lock (this)
            {
                // A tick with no new data since the last publish sends nothing.
                if (m_bReceived)
                {
                    // Publishes the per-bin peak gathered since the last tick, then clears it so
                    // the next window starts from zero.
                    m_AESpkSpectrumProp.Set(m_Spectrum);

                    for(int i = 0; i < m_Spectrum.Datas.Length; ++i)
                    {
                        m_Spectrum.Datas[i] = 0;
                    }

                    m_bReceived = false;
                }
            }
        }

        private void OnSpectrumChanged(in AUDIO_SPECTRUM spectrum)
        {
            lock (this)
            {
                m_bReceived = true;
                // Keeps the largest value per bin: bin values 3, then 7, then 5 between two ticks
                // publish 7. The loop indexes the incoming Datas by m_Spectrum's length.
                for (int i = 0; i < m_Spectrum.Datas.Length; ++i)
                {
                    if(m_Spectrum.Datas[i] < spectrum.Datas[i])
                    {
                        m_Spectrum.Datas[i] = spectrum.Datas[i];
                    }
                }
            }
        }

        private void OnEffectEnableChanged(in byte value)
        {
            // Requests that arrive before Start or after Stop are ignored and not kept for later.
            if (m_AESpectrumEffect.IsCreated())
            {
                bool bEnable = BYTE.Convert(value);
                if (bEnable)
                {
                    m_NotifyTimer.Start();
                }
                else
                {
                    m_NotifyTimer.Stop();
                }
                m_AESpectrumEffect.Enable(BYTE.Convert(value));
            }
        }

        private readonly AESpectrumEffect m_AESpectrumEffect;

        private readonly AESpkSpectrumProp.Service m_AESpkSpectrumProp = new AESpkSpectrumProp.Service();
        private readonly SpectrumEffectEnableProp.Service m_IsEffectEnableProp = new SpectrumEffectEnableProp.Service();
        /// <summary>
        /// Holds the peak accumulator; both the effect callback and the timer reach it only under
        /// lock(this).
        /// </summary>
        private readonly AUDIO_SPECTRUM m_Spectrum = new AUDIO_SPECTRUM();
        private readonly System.Timers.Timer m_NotifyTimer = new System.Timers.Timer();
        private bool m_bReceived = false;

        const int NOTIFY_INTERVAL = 50;
    }
}
