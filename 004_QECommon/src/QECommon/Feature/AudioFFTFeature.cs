/*
 * Runs an FFT effect on an SEService and passes each result to an optional AudioFFTChanged
 * callback. Channel selections come from several owners, kept in a dictionary by owner, and the
 * effect gets the bitwise OR of all of them. Removing one owner therefore leaves the other owners'
 * bits in place. Channel types and sensitivity can be set before Start, which applies them to the
 * newly created effect, or after it, when they go straight to the live effect. Register and
 * Unregister do nothing.
 */
using System;
using System.Collections.Generic;
using QESE;

namespace QECommon.Feature;

class AudioFFTFeature
{
    public class Service
    {
        public AudioFFTChanged? OnAudioFFTChanged { get; set; }

        public Service()
            : this(null)
        {
        }

        public Service(AudioFFTChanged? listened)
        {
            OnAudioFFTChanged = listened;
        }

        public void Register(ServiceIPC ipc)
        {
        }

        public void Unregister(ServiceIPC ipc)
        {
        }

        public bool Start(SEService service)
        {
            // The effect is made once and reused on later Starts until Stop sets it to null; it
            // reports through HandleFFTChanged with NOTIFY_INTERVAL, 50.
            m_pFFTEffect ??= new FFTEffect(HandleFFTChanged, NOTIFY_INTERVAL);
            if (!m_pFFTEffect.Create(service))
            {
                return false;
            }

            // With no channels requested, SetChannelTypes is not called, so the effect keeps its
            // own default.
            if (m_ChannelTypes != QESE.FFTChannelType.FFT_CHANNEL_NONE)
            {
                m_pFFTEffect.SetChannelTypes(m_ChannelTypes);
            }
            m_pFFTEffect.SetSensitivity(m_Sensitivity);
            return true;
        }
        public void Stop()
        {
            m_pFFTEffect?.Destory();
            m_pFFTEffect = null;
        }

        public void SetChannelTypes(QESE.FFTChannelType channelTypes)
        {
            // Calls made without an owner share one sentinel key, so each such call replaces the
            // previous one.
            SetChannelTypes(s_DefaultChannelTypesOwner, channelTypes);
        }

        public void SetChannelTypes(object owner, QESE.FFTChannelType channelTypes)
        {
            // NONE removes the owner instead of storing an empty entry; if owner A holds X and
            // owner B holds Y, the effect gets X|Y, and setting A to NONE leaves Y.
            if (channelTypes == QESE.FFTChannelType.FFT_CHANNEL_NONE)
            {
                m_ChannelTypeSubscriptions.Remove(owner);
            }
            else
            {
                m_ChannelTypeSubscriptions[owner] = channelTypes;
            }

            ApplyAggregatedChannelTypes();
        }

        public void RemoveChannelTypes(object owner)
        {
            // An owner that was never stored returns early, so the effect is not sent an unchanged
            // value.
            if (!m_ChannelTypeSubscriptions.Remove(owner))
            {
                return;
            }

            ApplyAggregatedChannelTypes();
        }

        public void SetSensitivity(float sensitivity)
        {
            // Negative values clamp to 0, so -0.5 becomes 0; the stored value is applied again by
            // a later Start.
            m_Sensitivity = Math.Max(0f, sensitivity);
            m_pFFTEffect?.SetSensitivity(m_Sensitivity);
        }

        private void ApplyAggregatedChannelTypes()
        {
            QESE.FFTChannelType mergedChannelTypes = QESE.FFTChannelType.FFT_CHANNEL_NONE;
            // With no owners left the result stays FFT_CHANNEL_NONE, and that value is still sent
            // to a live effect.
            foreach (QESE.FFTChannelType channelType in m_ChannelTypeSubscriptions.Values)
            {
                mergedChannelTypes |= channelType;
            }

            m_ChannelTypes = mergedChannelTypes;
            m_pFFTEffect?.SetChannelTypes(m_ChannelTypes);
        }

        private void HandleFFTChanged(in QEFFT fft)
        {
            OnAudioFFTChanged?.Invoke(fft);
        }

        private QESE.FFTEffect? m_pFFTEffect;
        private const int NOTIFY_INTERVAL = 50;
        private const float DEFAULT_SENSITIVITY = 1f;
        private float m_Sensitivity = DEFAULT_SENSITIVITY;
        private QESE.FFTChannelType m_ChannelTypes = QESE.FFTChannelType.FFT_CHANNEL_NONE;
        private readonly Dictionary<object, QESE.FFTChannelType> m_ChannelTypeSubscriptions = new Dictionary<object, QESE.FFTChannelType>();
        /// <summary>
        /// Static, so every Service instance uses the same sentinel; it serves only as a dictionary
        /// key.
        /// </summary>
        private static readonly object s_DefaultChannelTypesOwner = new object();
    }
}
