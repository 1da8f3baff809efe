#define QE_DEBUG_L1
using QECommon;
using QECommon.Feature;


#if QE_DEBUG_L1
using QEDebug;
#endif


namespace QEService
{
    namespace Feature
    {
        /// <summary>
        /// Description:
        ///     Noise gate and noise reduction feature
        /// </summary>
        ///
        public class AEMicDSPFeature : IPropListened<DRCProp, byte>,
            IPropListened<NoiseGateProp, NOISEGATE_LEVEL>,
            IPropListened<NoiseReductionProp, NOISEREDUCTION_LEVEL>
        {
            private readonly NoiseGateProp.Service m_NoiseGateProp = new NoiseGateProp.Service();
            private readonly NoiseReductionProp.Service m_NoiseReductionProp = new NoiseReductionProp.Service();
            private readonly DRCProp.Service m_DRCProp = new DRCProp.Service();

            private readonly NoiseGateProf m_NoiseGateProf = new NoiseGateProf();
            private readonly NoiseReductionProf m_NoiseReductionProf = new NoiseReductionProf();
            private readonly DRCProf m_DRCProf = new DRCProf();

            private readonly MicDspEffectEnableProp.Service m_IsEffectEnableProp = new MicDspEffectEnableProp.Service();

            private bool m_bNoiseGateEnable;
            private bool m_bNoiseReductionEnable;
            private bool m_bDRCEnable;

            private int m_Flag;

            private CaptureSessionFeature m_pAudioDevice;
            private RCDevice m_pRcDevice;

            private MessageOwner m_pMessageOwner;

            private MIC_DSP m_DSPInfo;
            private bool m_bAINR;

            private const int NOISE_REDUCTION_OFFSET_VALUE = 100;

#pragma warning disable CA1707 // 식별자에는 밑줄을 포함할 수 없습니다.
            public const int AE_DRC = 1 << 0;
            public const int AE_NOISEGATE = 1 << 1;
            public const int AE_NOISEREDUCTION = 1 << 2;
#pragma warning restore CA1707 // 식별자에는 밑줄을 포함할 수 없습니다.

#pragma warning disable CA1720 // 식별자에 typename이 포함되어 있습니다.
            readonly protected QESE.AEMicDspEffect m_AEMicDspEffect = new QESE.AEMicDspEffect();
#pragma warning restore CA1720 // 식별자에 typename이 포함되어 있습니다.

            public void Register(ServiceIPC ipc, IProfile profile, MessageOwner messageOwner, CaptureSessionFeature audioDevice, int flag, MIC_DSP dspInfo = default, bool bAINR = false, RCDevice pRcDevice = null)
            {
                QE.Verify(flag > 0);

                QE.Verify(!m_AEMicDspEffect.IsCreated());
                QE.Verify(m_pAudioDevice == null);

                m_bAINR = bAINR;
                m_pRcDevice = pRcDevice;

                if ((flag & AE_NOISEGATE) > 0)
                {
                    m_NoiseGateProf.Register(profile, new NOISEGATE_LEVEL { eValue = NoiseGateLevel.LOW }, OnProfileNoiseGateChanged, false, messageOwner);
                    m_NoiseGateProp.Register(ipc, m_NoiseGateProf, this);
                }

                if ((flag & AE_NOISEREDUCTION) > 0)
                {
                    m_NoiseReductionProf.Register(profile, new NOISEREDUCTION_LEVEL { eValue = NoiseReductionLevel.OFF }, OnProfileNoiseReductionChanged, false, messageOwner);
                    m_NoiseReductionProp.Register(ipc, m_NoiseReductionProf, this);
                }

                if ((flag & AE_DRC) > 0)
                {
                    m_DRCProf.Register(profile, 0, OnProfileDRCChanged, false, messageOwner);
                    m_DRCProp.Register(ipc, m_DRCProf, this);
                }

                m_IsEffectEnableProp.Register(ipc, OnEffectEnableChanged);

                m_DSPInfo = dspInfo;

                m_Flag = flag;
                m_pAudioDevice = audioDevice;
                m_pMessageOwner = messageOwner;
            }

            public void Unregister(ServiceIPC ipc)
            {
                QE.Verify(!m_AEMicDspEffect.IsCreated());

                m_IsEffectEnableProp.Unregister(ipc);

                if ((m_Flag & AE_NOISEGATE) > 0)
                {
                    m_NoiseGateProf.Unregister();
                    m_NoiseGateProp.Unregister(ipc);
                }

                if ((m_Flag & AE_NOISEREDUCTION) > 0)
                {
                    m_NoiseReductionProf.Unregister();
                    m_NoiseReductionProp.Unregister(ipc);
                }

                if ((m_Flag & AE_DRC) > 0)
                {
                    m_DRCProf.Unregister();
                    m_DRCProp.Unregister(ipc);
                }

                m_Flag = 0;
                m_pAudioDevice = null;
                m_pRcDevice = null;
                m_pMessageOwner = null;
            }

            public bool Start(QESE.SEService service)
            {
                if (m_AEMicDspEffect.Create(service) == false)
                {
                    Log.Error(" Register AEMicDspEffect fail.");
                    return false;
                }

                if ((m_Flag & AE_NOISEGATE) > 0)
                {
                    var noiseGateLevel = m_NoiseGateProp.Get();
                    m_bNoiseGateEnable = (byte)noiseGateLevel.eValue != 0;

                    QE.Verify(m_pAudioDevice != null);
                    m_pAudioDevice.RegisterVolumeNotification(OnMicVolumeChanged);
                    m_pAudioDevice.GetVolumeDB(out var volumedb);
                    m_AEMicDspEffect.SetSysVolume(new() { Volume = volumedb });

                    SetNoiseGateLevel(noiseGateLevel);
                }
                else
                {
                    QE.Verify(!m_bNoiseGateEnable);
                }

                if ((m_Flag & AE_NOISEREDUCTION) > 0)
                {
                    var noiseReductionLevel = m_NoiseReductionProp.Get();
                    m_bNoiseReductionEnable = (byte)noiseReductionLevel.eValue != 0;

                    SetNoiseReductionLevel(noiseReductionLevel, m_bAINR);

                    if (m_pRcDevice != null)
                    {
                        QE.Verify(m_pMessageOwner != null);

                        var deviceInfo = m_pRcDevice.DeviceInformation;
                        deviceInfo.MicrophoneInfo ??= new RCDevice.DeviceInfo.Microphone();

                        m_pRcDevice.DeviceInformation.MicrophoneInfo.NoiseReduction = new RCDevice.DeviceInfo.IntValue(m_pMessageOwner);
                        m_pRcDevice.DeviceInformation.MicrophoneInfo.NoiseReduction.Value = (byte)noiseReductionLevel.eValue;
                        m_pRcDevice.DeviceInformation.MicrophoneInfo.NoiseReduction.OnRemoteValueChanged = OnRCRemoteNoiseReductionChanged;
                        m_pRcDevice.DeviceInformation.MicrophoneInfo.NoiseReduction.OnLocalValueChanged = m_pRcDevice.OnLocalNoiseReductionChanged;
                    }
                }
                else
                {
                    QE.Verify(!m_bNoiseReductionEnable);
                }

                if ((m_Flag & AE_DRC) > 0)
                {
                    var drcEnable = m_DRCProp.Get();
                    m_bDRCEnable = BYTE.Convert(drcEnable);
                }
                else
                {
                    QE.Verify(!m_bDRCEnable);
                }

                m_AEMicDspEffect.SetMode(new(m_bDRCEnable, m_bNoiseGateEnable, m_bNoiseReductionEnable, m_bAINR));

                return true;
            }

            public void Stop()
            {
                if (m_pRcDevice != null)
                {
                    m_pRcDevice.DeviceInformation.MicrophoneInfo?.Destroy();
                    m_pRcDevice.DeviceInformation.MicrophoneInfo = null;
                }

                m_AEMicDspEffect.Destory();
                m_pAudioDevice?.UnregisterVolumeNotification(OnMicVolumeChanged);
            }

            private void OnProfileNoiseGateChanged(in NOISEGATE_LEVEL data)
            {
                m_NoiseGateProp.Notify(data);
                InvalidateNoiseGate();
            }

            private void OnProfileNoiseReductionChanged(in NOISEREDUCTION_LEVEL data)
            {
                m_NoiseReductionProp.Notify(data);
                InvalidateNoiseReduction();
            }

            private void OnProfileDRCChanged(in byte data)
            {
                m_DRCProp.Notify(data);
                InvalidateDRC();
            }

            private void InvalidateNoiseGate()
            {
                if (m_AEMicDspEffect.IsCreated() == false)
                {
                    return;
                }

                if ((m_Flag & AE_NOISEGATE) > 0)
                {
                    var noiseGateLevel = m_NoiseGateProp.Get();
                    m_bNoiseGateEnable = (byte)noiseGateLevel.eValue != 0;

                    SetNoiseGateLevel(noiseGateLevel);
                    SetDspMode();
                }
                else
                {
                    QE.Verify(!m_bNoiseGateEnable);
                }
            }

            private void InvalidateNoiseReduction()
            {
                if (m_AEMicDspEffect.IsCreated() == false)
                {
                    return;
                }

                if ((m_Flag & AE_NOISEREDUCTION) > 0)
                {
                    var noiseReductionLevel = m_NoiseReductionProp.Get();
                    m_bNoiseReductionEnable = (byte)noiseReductionLevel.eValue != 0;

                    SetNoiseReductionLevel(noiseReductionLevel, m_bAINR);
                    SetDspMode();
                }
                else
                {
                    QE.Verify(!m_bNoiseReductionEnable);
                }
            }

            private void InvalidateDRC()
            {
                if (m_AEMicDspEffect.IsCreated() == false)
                {
                    return;
                }

                if ((m_Flag & AE_DRC) > 0)
                {
                    var drcEnable = m_DRCProp.Get();
                    m_bDRCEnable = BYTE.Convert(drcEnable);

                    SetDspMode();
                }
                else
                {
                    QE.Verify(!m_bDRCEnable);
                }
            }

            private void InvalidateMicDsp()
            {
                InvalidateNoiseGate();
                InvalidateNoiseReduction();
                InvalidateDRC();
            }

            private void OnRCRemoteNoiseReductionChanged(in int value)
            {
                var noiseReduction = new NOISEREDUCTION_LEVEL { eValue = (NoiseReductionLevel)(byte)value };
                OnProfileNoiseReductionChanged(noiseReduction);
            }

            private void OnMicVolumeChanged(float volume)
            {
                QE.Verify(m_pAudioDevice != null);
                if (m_pAudioDevice.GetVolumeDB(out var volumedb))
                {
                    m_AEMicDspEffect.SetSysVolume(new() { Volume = volumedb });
                }
            }

            public void OnChanged(in NOISEGATE_LEVEL value)
            {
                QE.Verify((m_Flag & AE_NOISEGATE) > 0);
                m_NoiseGateProf.Set(value);

                SetNoiseGateLevel(value);

                var enable = (byte)value.eValue != 0;
                if (enable != m_bNoiseGateEnable)
                {
                    m_bNoiseGateEnable = enable;
                    SetDspMode();
                }
            }

            private void SetNoiseGateLevel(in NOISEGATE_LEVEL value)
            {
                QE.Verify((m_Flag & AE_NOISEGATE) > 0);

                if (m_AEMicDspEffect.IsCreated())
                {
                    switch (value.eValue)
                    {
                        case NoiseGateLevel.OFF: break;
                        case NoiseGateLevel.LOW:
                            {
                                m_AEMicDspEffect.SetThreshold(new() { Threshold = m_DSPInfo.NoiseGateLow - m_DSPInfo.NoiseGateBaseDB });
                                Log.Info($"SetNoiseGateLevel=>{m_DSPInfo.NoiseGateLow}");
                            }
                            break;
                        case NoiseGateLevel.MEDIUM:
                            {
                                m_AEMicDspEffect.SetThreshold(new() { Threshold = m_DSPInfo.NoiseGateMid - m_DSPInfo.NoiseGateBaseDB });
                                Log.Info($"SetNoiseGateLevel=>{m_DSPInfo.NoiseGateMid}");
                            }
                            break;
                        case NoiseGateLevel.HIGH:
                            {
                                m_AEMicDspEffect.SetThreshold(new() { Threshold = m_DSPInfo.NoiseGateHigh - m_DSPInfo.NoiseGateBaseDB });
                                Log.Info($"SetNoiseGateLevel=>{m_DSPInfo.NoiseGateHigh}");
                            }
                            break;
                        default: QE.Verify(false); break;
                    }
                }
            }

            public void OnChanged(in NOISEREDUCTION_LEVEL value)
            {
                QE.Verify((m_Flag & AE_NOISEREDUCTION) > 0);
                m_NoiseReductionProf.Set(value);

                SetNoiseReductionLevel(value, m_bAINR);

                var enable = (byte)value.eValue != 0;
                if (enable != m_bNoiseReductionEnable)
                {
                    m_bNoiseReductionEnable = enable;
                    SetDspMode();
                }
            }

            private void SetNoiseReductionLevel(in NOISEREDUCTION_LEVEL value, bool bAINR = false)
            {
                QE.Verify((m_Flag & AE_NOISEREDUCTION) > 0);

                if (m_AEMicDspEffect.IsCreated())
                {
                    if (bAINR == true)
                    {
                        if ((byte)value.eValue != 0)
                        {
                            m_AEMicDspEffect.SetAINRLevel(new(value.eValue));
                            Log.Info("SetNoiseReductionLevel=>AINR Enabled");
                        }
                    }
                    else
                    {
                        switch (value.eValue)
                        {
                            case NoiseReductionLevel.LOW:
                                {
                                    m_AEMicDspEffect.SetLevel(new(m_DSPInfo.ReductionLow / NOISE_REDUCTION_OFFSET_VALUE));
                                    Log.Info($"SetNoiseReductionLevel=>{m_DSPInfo.ReductionLow}");
                                }
                                break;
                            case NoiseReductionLevel.MEDIUM:
                                {
                                    m_AEMicDspEffect.SetLevel(new(m_DSPInfo.ReductionMid / NOISE_REDUCTION_OFFSET_VALUE));
                                    Log.Info($"SetNoiseReductionLevel=>{m_DSPInfo.ReductionMid}");
                                }
                                break;
                            case NoiseReductionLevel.HIGH:
                                {
                                    m_AEMicDspEffect.SetLevel(new(m_DSPInfo.ReductionHigh / NOISE_REDUCTION_OFFSET_VALUE));
                                    Log.Info($"SetNoiseReductionLevel=>{m_DSPInfo.ReductionHigh}");
                                }
                                break;
                            case NoiseReductionLevel.OFF:
                                break;
                            default: QE.Verify(false); break;
                        }

                        m_pRcDevice?.DeviceInformation.MicrophoneInfo?.NoiseReduction?.LocalValueChanged((byte)value.eValue);
                    }
                }
            }

            public void OnChanged(in byte value)
            {
                QE.Verify((m_Flag & AE_DRC) > 0);
                m_DRCProf.Set(value);

                if (BYTE.Convert(value) != m_bDRCEnable)
                {
                    m_bDRCEnable = BYTE.Convert(value);
                    SetDspMode();
                }
            }

            private void SetDspMode()
            {
                QE.Verify((m_Flag & (AE_DRC | AE_NOISEGATE | AE_NOISEREDUCTION)) > 0);

                if (m_AEMicDspEffect.IsCreated())
                {
                    m_AEMicDspEffect.SetMode(new(m_bDRCEnable, m_bNoiseGateEnable, m_bNoiseReductionEnable, m_bAINR));
                }
            }

            public void OnReady()
            {
                Refresh();
                InvalidateMicDsp();
            }

            public void Enable()
            {
                Refresh();
            }

            public void Disable()
            {
            }

            public void Refresh()
            {
                if ((m_Flag & AE_DRC) > 0)
                {
                    m_DRCProp.Refresh();
                }
                if ((m_Flag & AE_NOISEGATE) > 0)
                {
                    m_NoiseGateProp.Refresh();
                }

                if ((m_Flag & AE_NOISEREDUCTION) > 0)
                {
                    m_NoiseReductionProp.Refresh();
                }
            }

            private void OnEffectEnableChanged(in byte value)
            {
                if (m_AEMicDspEffect.IsCreated())
                {
                    m_AEMicDspEffect.Enable(BYTE.Convert(value));
                }
            }
        }
    }
}
