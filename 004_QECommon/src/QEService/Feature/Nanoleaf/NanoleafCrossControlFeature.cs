/*
 * Connects audio FFT analysis to Nanoleaf devices over the TYPE_GCL_CONTROL feature route. The
 * Controler watches the connected audio device and whether it is the system default. It tracks the
 * Providers that come online. On each refresh it merges their channel and sensitivity requests
 * into one FFT subscription and starts FFT analysis once. It fans each FFT frame out to the
 * Providers whose request matches. A Provider copies the frame and moves it onto its Product
 * message thread. There it reduces the frame to an energy value plus 32 bytes and sends them
 * through NanoleafManager without waiting. Mode changes in a Provider call OnProviderSyncChanged,
 * which makes the Controler rebuild the subscription.
 */
using QECommon;
using QECommon.Nanoleaf;
using System.Diagnostics;
using System.Text.Json.Serialization;
using FeatureRoute;
using QECommon.Feature;
using QEAD;

namespace QEService.Feature.Nanoleaf
{
    // [功能说明] Nanoleaf 与全局控制器/声卡交叉控制实现。
    public class NanoleafCrossControlFeature
    {
        /// <summary>
        /// Controler-side contract that Providers call back into; OnControlerChanged casts the
        /// route's controller to this type, so a controller that does not implement it throws
        /// InvalidCastException there.
        /// </summary>
        private interface INanoleafCrossControler : IFRController
        {
            string GetAudioSourceDisplayName();
            void OnProviderOnline(INanoleafCrossControlProvider provider);
            void OnProviderOffline(INanoleafCrossControlProvider provider);
            void OnProviderSyncChanged(INanoleafCrossControlProvider provider);
        }

        // [设计动机] 引入 Provider 接口后，Controler 可以继续统一调度可选 FFT 源，Nanoleaf 侧只关心“当前模式是否允许响应 FFT”。
        public interface INanoleafCrossControlProvider : IFRProvider, INanoleafCrossControlSyncProvider
        {
            /// <summary>
            /// Channel types and sensitivity are read by the Controler on every refresh;
            /// FFT_CHANNEL_NONE means the provider does not want frames, and it is then left out of
            /// the merged request.
            /// </summary>
            QESE.FFTChannelType GetRequestedChannelTypes();
            float GetRequestedSensitivity();
            void SendFFTData(in QESE.QEFFT value);
            void RefreshAudioSource();
        }

        public sealed class Controler : FRController, IAudioFeature, IProductFeature, INanoleafCrossControler
        {
            /// <summary>
            /// m_Lock guards only m_Providers; each loop over the list holds it, and
            /// HandleFFTChanged takes a copy under it.
            /// </summary>
            private readonly FeatureRouteManager m_Manager;
            private readonly QESE.SEService m_Service;
            private readonly List<INanoleafCrossControlProvider> m_Providers = [];
            private readonly object m_Lock = new();
            private readonly AudioFFTFeature.Service m_AudioFFTFeature;

            private AudioDevice? m_DefaultDeviceMonitor;
            private string m_CurrentAudioDeviceID = string.Empty;
            private string m_AudioDeviceDisplayName = string.Empty;
            private bool m_IsAudioDeviceConnected;
            /// <summary>
            /// Both flags must be true before any provider counts as able to consume FFT;
            /// GetAudioSourceDisplayName also returns empty unless both hold.
            /// </summary>
            private bool m_IsDefaultAudioDevice;
            /// <summary>
            /// Cached so Start and Stop on the FFT feature run only on a real state change; StopFFT
            /// and SyncFFTState keep it in step.
            /// </summary>
            private bool m_IsFFTStarted;
            /// <summary>
            /// Last channel set passed to SetChannelTypes, cached so unchanged requests skip the
            /// call; any path that drops the subscription by other means must reset it, as
            /// Unregister does after RemoveChannelTypes.
            /// </summary>
            private QESE.FFTChannelType m_SubscribedChannelTypes = QESE.FFTChannelType.FFT_CHANNEL_NONE;

            public Controler(FeatureRouteManager manager, QESE.SEService service)
            {
                m_Manager = manager;
                m_Service = service;
                // The FFT feature calls HandleFFTChanged for each analysed frame once it is
                // started and subscribed.
                m_AudioFFTFeature = new(HandleFFTChanged);
            }

            public string GetAudioSourceDisplayName()
            {
                if (!m_IsAudioDeviceConnected || !m_IsDefaultAudioDevice)
                {
                    return string.Empty;
                }

                return m_AudioDeviceDisplayName;
            }

            public bool Register()
            {
                FeatureRouteType routeType = FeatureRouteType.TYPE_GCL_CONTROL;
                return RegisterControler(in routeType, m_Manager);
            }

            /// <summary>
            /// Teardown order: the provider list is emptied first, so no further frames are routed.
            /// The device monitor is closed, then the subscription is removed and its cache reset,
            /// FFT stops, and the route registration is dropped last.
            /// </summary>
            public void Unregister()
            {
                lock (m_Lock)
                {
                    m_Providers.Clear();
                }

                m_IsAudioDeviceConnected = false;
                m_IsDefaultAudioDevice = false;
                DestroyDefaultDeviceMonitor();
                m_AudioFFTFeature.RemoveChannelTypes(this);
                m_SubscribedChannelTypes = QESE.FFTChannelType.FFT_CHANNEL_NONE;
                StopFFT();
                FeatureRouteType routeType = FeatureRouteType.TYPE_GCL_CONTROL;
                UnregisterControler(in routeType, m_Manager);
            }

            /// <summary>
            /// Connecting replaces any previous device. The old monitor is destroyed first, so only
            /// one default-device notification stays registered. The default flag starts false
            /// until CreateDefaultDeviceMonitor reads the real value.
            /// </summary>
            public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
            {
                DestroyDefaultDeviceMonitor();
                m_CurrentAudioDeviceID = audioDeviceID;
                m_IsAudioDeviceConnected = true;
                m_IsDefaultAudioDevice = false;
                // If the device cannot be opened, the connected flag and ID are rolled back and no
                // refresh runs, so the FFT state stays as it was before the call.
                if (!CreateDefaultDeviceMonitor(audioDeviceID))
                {
                    QEDebug.Log.Error($"[Nanoleaf] Create default-device monitor failed. DeviceID={audioDeviceID}");
                    m_IsAudioDeviceConnected = false;
                    m_CurrentAudioDeviceID = string.Empty;
                    return false;
                }

                RefreshFFTState();
                return true;
            }

            public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
            {
                DestroyDefaultDeviceMonitor();
                m_IsAudioDeviceConnected = false;
                m_IsDefaultAudioDevice = false;
                m_CurrentAudioDeviceID = string.Empty;
                // The subscription is cleared and FFT stopped directly, then RefreshFFTState still
                // runs so each provider republishes its audio source name, which is now empty.
                UpdateSubscribedChannelTypes(QESE.FFTChannelType.FFT_CHANNEL_NONE);
                StopFFT();
                RefreshFFTState();
            }

            public void OnProviderOnline(INanoleafCrossControlProvider provider)
            {
                lock (m_Lock)
                {
                    // Duplicate online notifications are ignored, so a provider is routed at most
                    // one copy of each frame.
                    if (!m_Providers.Contains(provider))
                    {
                        m_Providers.Add(provider);
                    }
                }

                RefreshFFTState();
            }

            public void OnProviderOffline(INanoleafCrossControlProvider provider)
            {
                lock (m_Lock)
                {
                    m_Providers.Remove(provider);
                }

                RefreshFFTState();
            }

            public void OnProviderSyncChanged(INanoleafCrossControlProvider provider)
            {
                RefreshFFTState();
            }

            /// <summary>
            /// Runs on the FFT feature's callback thread. The list is copied under the lock so
            /// provider calls run outside it. For example, a provider requesting LEFT gets no RIGHT
            /// frame, because the bitwise AND of the two channel types is zero.
            /// </summary>
            private void HandleFFTChanged(in QESE.QEFFT value)
            {
                INanoleafCrossControlProvider[] providers;
                lock (m_Lock)
                {
                    providers = [.. m_Providers];
                }

                // [线程模型] FFT 回调可能来自音频线程，这里只做 Provider 路由。
                // 真实发送由 Provider 自己投递到所属线程执行。
                foreach (INanoleafCrossControlProvider provider in providers)
                {
                    if (CanProviderConsumeFFT(provider) &&
                        (provider.GetRequestedChannelTypes() & value.ChannelType) != 0)
                    {
                        provider.SendFFTData(in value);
                    }
                }
            }

            /// <summary>
            /// First asks every provider to republish its audio source name, then rebuilds the
            /// merged request from the providers allowed to consume FFT, and hands it to
            /// SyncFFTState.
            /// </summary>
            private void RefreshFFTState()
            {
                lock (m_Lock)
                {
                    foreach (INanoleafCrossControlProvider provider in m_Providers)
                    {
                        provider.RefreshAudioSource();
                    }
                }

                QESE.FFTChannelType requiredChannelTypes = QESE.FFTChannelType.FFT_CHANNEL_NONE;
                // Stays 1.0 when no provider is active; otherwise the loop overwrites it, so the
                // last active provider in list order sets the sensitivity. For example, A at 4.0
                // and then B at 2.0 gives 2.0, with channels A|B.
                float sensitivity = 1.0f;
                int activeProviderCount = 0;
                lock (m_Lock)
                {
                    foreach (INanoleafCrossControlProvider provider in m_Providers)
                    {
                        if (!CanProviderConsumeFFT(provider))
                        {
                            continue;
                        }

                        activeProviderCount++;
                        requiredChannelTypes |= provider.GetRequestedChannelTypes();
                        // [分析闭环] Sensitivity 作为统一 FFT 输出缩放；多个响应源同时需要 FFT 时，先合流为一次前级订阅。
                        sensitivity = provider.GetRequestedSensitivity();
                    }
                }

                SyncFFTState(requiredChannelTypes, sensitivity);
            }

            private void UpdateSubscribedChannelTypes(QESE.FFTChannelType requiredChannelTypes)
            {
                if (m_SubscribedChannelTypes == requiredChannelTypes)
                {
                    return;
                }

                m_AudioFFTFeature.SetChannelTypes(this, requiredChannelTypes);
                m_SubscribedChannelTypes = requiredChannelTypes;
            }

            /// <summary>
            /// Device state is shared by all providers, so going non-default makes every provider
            /// ineligible at once; the merged request becomes NONE and FFT stops.
            /// </summary>
            private bool CanProviderConsumeFFT(INanoleafCrossControlProvider provider)
            {
                return m_IsAudioDeviceConnected &&
                       m_IsDefaultAudioDevice &&
                       provider.GetRequestedChannelTypes() != QESE.FFTChannelType.FFT_CHANNEL_NONE;
            }

            private void SyncFFTState(QESE.FFTChannelType requiredChannelTypes, float sensitivity)
            {
                // Does not check the default flag itself; a non-default device already yields NONE
                // through CanProviderConsumeFFT.
                if (!m_IsAudioDeviceConnected || requiredChannelTypes == QESE.FFTChannelType.FFT_CHANNEL_NONE)
                {
                    UpdateSubscribedChannelTypes(QESE.FFTChannelType.FFT_CHANNEL_NONE);
                    StopFFT();
                    return;
                }

                // [分析闭环] FFT 只在未启动时启动一次，避免多 Provider 场景重复启动。
                if (!m_IsFFTStarted)
                {
                    // On a failed start nothing is subscribed and m_IsFFTStarted stays false, so
                    // the next refresh tries to start again.
                    if (!m_AudioFFTFeature.Start(m_Service))
                    {
                        QEDebug.Log.Error($"[Nanoleaf] Start FFT cross-control feature failed, ID={m_CurrentAudioDeviceID}");
                        return;
                    }

                    m_IsFFTStarted = true;
                }

                // Subscription and sensitivity are applied only after the FFT feature is running;
                // a change in requested channels alone updates the subscription without
                // restarting.
                UpdateSubscribedChannelTypes(requiredChannelTypes);
                m_AudioFFTFeature.SetSensitivity(sensitivity);
            }

            private void StopFFT()
            {
                if (!m_IsFFTStarted)
                {
                    return;
                }

                m_AudioFFTFeature.Stop();
                m_IsFFTStarted = false;
            }

            /// <summary>
            /// The AudioDevice is kept only on success. The display name and default flag are read
            /// right after the notification is registered, so later changes arrive through
            /// OnDefaultDeviceChanged.
            /// </summary>
            private bool CreateDefaultDeviceMonitor(string audioDeviceID)
            {
                // [状态] 这里只关心默认设备状态。
                AudioDevice audioDevice = new();
                if (!audioDevice.Open(audioDeviceID))
                {
                    return false;
                }

                audioDevice.RegisterDefaultDeviceChangedNotification(OnDefaultDeviceChanged);
                m_DefaultDeviceMonitor = audioDevice;
                m_AudioDeviceDisplayName = audioDevice.GetDeviceFriendlyName();
                m_IsDefaultAudioDevice = audioDevice.IsDefaultDevice();
                return true;
            }

            private void DestroyDefaultDeviceMonitor()
            {
                // The name is cleared even when no monitor exists, so every connect and disconnect
                // path starts with an empty display name.
                m_AudioDeviceDisplayName = string.Empty;
                if (m_DefaultDeviceMonitor == null)
                {
                    return;
                }

                m_DefaultDeviceMonitor.UnregisterDefaultDeviceChangedNotification(OnDefaultDeviceChanged);
                m_DefaultDeviceMonitor.Close();
                m_DefaultDeviceMonitor = null;
            }

            private void OnDefaultDeviceChanged(bool bDefault)
            {
                // Repeated notifications with the same value are dropped, so RefreshFFTState runs
                // only on a real default or non-default transition.
                if (m_IsDefaultAudioDevice == bDefault)
                {
                    return;
                }

                m_IsDefaultAudioDevice = bDefault;
                RefreshFFTState();
            }
        }

        public sealed class Provider(
            FeatureRouteManager crossControlManager,
            NanoleafManager getNanoManager,
            Func<NANOLEAF_DEVICE_API_INFO> findActiveDevice,
            string productName,
            MessageOwner messageOwner) : FRProvider(crossControlManager, FeatureRouteType.TYPE_GCL_CONTROL), INanoleafCrossControlProvider, IProductFeature
        {
            // [数据边界] 这里只负责把原始 FFT 转为 32 字节节奏输入和 2 字节 Energy，再交给 NanoleafManager 发送。
            // [默认标签] 默认交叉控制灵敏度 50%。
            private const byte DEFAULT_AUDIO_REACTIVE_SENSITIVITY = 50;
            // [默认标签] 8 仅作为默认配比，用于把常见声卡 FFT 输出带入可直接参与 Energy 计算的量级。
            public const double DEFAULT_SENSITIVITY_SCALE = 8.0;

            /// <summary>
            /// Shared sender; TryGetActiveDevice also uses it to look up or create the device entry
            /// for the active host.
            /// </summary>
            private readonly NanoleafManager nanoManager = getNanoManager;
            private readonly Func<NANOLEAF_DEVICE_API_INFO> findActiveDevice = findActiveDevice;
            private readonly string productName = productName; // [日志] 用于区分多个 Product 实例。
            private readonly MessageOwner messageOwner = messageOwner; // [线程模型] 声卡 FFT 入站回调通过它回切 Product 线程。

            private readonly object m_Lock = new();
            private readonly List<INanoleafCrossControler> m_Controlers = [];
            /// <summary>
            /// Fixed at DEFAULT_SENSITIVITY_SCALE, so sensitivity 100 maps to a scale of 8.0.
            /// </summary>
            private readonly double m_EnergyScaleMax = DEFAULT_SENSITIVITY_SCALE;

            // [上下文] 模式切换时重置一次，方便排查第一帧是否已经送到 Nanoleaf。
            private bool m_HasLoggedFirstFFTSendAfterActivation;
            /// <summary>
            /// Stopwatch ticks taken when AUDIO_REACTIVE is entered; 0 while another mode is
            /// active.
            /// </summary>
            private long m_AudioReactiveActivationTimestamp;

            private ModeType m_ModeType = ModeType.STATIC;
            private AudioReactiveChannel m_Channel = AudioReactiveChannel.BOTH;
            private byte m_Sensitivity = DEFAULT_AUDIO_REACTIVE_SENSITIVITY;

            // [影响] AUDIO_REACTIVE 会让 GetRequestedChannelTypes/GetRequestedSensitivity 返回有效值，Controler 才会订阅并缩放 FFT。
            public void UpdateAudioReactiveState(ModeType modeType, AudioReactiveChannel channel, byte sensitivity)
            {
                // [链路] 先记录旧状态用于判断是否真的启用/关闭/重新激活声卡模式；UI 频繁刷新时不能每次都打断 FFT 订阅。
                QESE.FFTChannelType previousChannelTypes = GetRequestedChannelTypes();
                // The before and after requested values are compared instead of raw fields.
                // Changing the channel while in STATIC keeps NONE and 1.0, so controllers are not
                // notified; in AUDIO_REACTIVE, moving sensitivity from 50 to 60 changes 4.0 to 4.8
                // and does notify.
                float previousSensitivity = GetRequestedSensitivity();
                ModeType previousModeType = m_ModeType;

                m_ModeType = modeType;
                m_Channel = channel;
                m_Sensitivity = sensitivity;

                // Also resets when the mode stays outside AUDIO_REACTIVE. Staying in
                // AUDIO_REACTIVE keeps the original activation time and the first-send flag.
                if (previousModeType != modeType || modeType != ModeType.AUDIO_REACTIVE)
                {
                    // [分析闭环] 首帧日志只服务当前激活周期的对时序排障，退出声卡模式后立刻清空。
                    m_HasLoggedFirstFFTSendAfterActivation = false;
                    m_AudioReactiveActivationTimestamp = modeType == ModeType.AUDIO_REACTIVE
                        ? Stopwatch.GetTimestamp()
                        : 0;
                }

                QESE.FFTChannelType currentChannelTypes = GetRequestedChannelTypes();
                float currentSensitivity = GetRequestedSensitivity();
                if (previousChannelTypes == currentChannelTypes && previousSensitivity == currentSensitivity)
                {
                    return;
                }

                lock (m_Lock)
                {
                    foreach (INanoleafCrossControler controler in m_Controlers)
                    {
                        controler.OnProviderSyncChanged(this);
                    }
                }
            }

            // [调用方] Controler.RefreshFFTState 根据所有在线 Provider 的返回值构造 FFT 订阅请求。
            // [影响] 只有 AUDIO_REACTIVE 返回实际声道；其它模式返回 FFT_CHANNEL_NONE，避免无 UI 消费时持续做分析。
            public QESE.FFTChannelType GetRequestedChannelTypes()
            {
                return m_ModeType == ModeType.AUDIO_REACTIVE
                    ? ConvertChannelType(m_Channel)
                    : QESE.FFTChannelType.FFT_CHANNEL_NONE;
            }

            public float GetRequestedSensitivity()
            {
                // Outside AUDIO_REACTIVE the neutral 1.0 is returned; the Controler ignores it
                // anyway, because that provider is not eligible.
                return m_ModeType == ModeType.AUDIO_REACTIVE
                    ? (float)GetEnergyScale(m_Sensitivity, m_EnergyScaleMax)
                    : 1.0f;
            }

            public void SendFFTData(in QESE.QEFFT value)
            {
                // The frame is copied before leaving the caller's thread; the lambda below
                // captures the copy, not the caller's buffer.
                QESE.QEFFT fftValue = CloneFFT(in value);
                if (messageOwner == null)
                {
                    // [线程模型] 无宿主测试上下文时按当前音频线程同步链路执行，避免测试中静默丢数据。
                    HandleFFTDataOnProductThread(fftValue);
                    return;
                }

                // [线程模型] AsyncExecute 保证 Nanoleaf 字段读取与 UI 写入同线程，尤其是发送前读取 pDevice 凭据。
                messageOwner.AsyncExecute(() => HandleFFTDataOnProductThread(fftValue));
            }

            // [线程模型] 该方法必须运行在 Product 消息线程；m_ModeType/m_Channel/设备凭据等 Tab 局部字段只能在这里读取。
            private void HandleFFTDataOnProductThread(QESE.QEFFT value)
            {
                // [模式过滤] UI 离开声卡响应后停止发送，避免旧模式残留帧继续发送。
                if ((GetRequestedChannelTypes() & value.ChannelType) == 0)
                {
                    return;
                }

                // [数据边界] 不足 32 bin 的频谱按无效输入丢弃。
                if (!TryBuildRhythmFeatures(in value, out ushort energy, out byte[] fft32))
                {
                    return;
                }

                QESE.FFTChannelType currentChannelType = value.ChannelType;

                // [线程模型] findActiveDevice 需要在 Product 消息线程取得快照。
                if (!TryGetActiveDevice(out NanoleafDeviceInfo? pDevice))
                {
                    return;
                }

                // [数据边界] pDevice 为空时只告警并丢弃本帧。
                if (pDevice == null)
                {
                    QEDebug.QE.Verify(false, $"[Nanoleaf] FFT sync failed because device is null. Product={productName}");
                    return;
                }

                if (!m_HasLoggedFirstFFTSendAfterActivation)
                {
                    m_HasLoggedFirstFFTSendAfterActivation = true;
                    if (m_AudioReactiveActivationTimestamp > 0)
                    {
                        _ = Stopwatch.GetElapsedTime(m_AudioReactiveActivationTimestamp).TotalMilliseconds;
                    }
                }

                // [扩展说明] 每帧发送 Energy + 32-bin 节奏数据。
                _ = Task.Run(async () =>
                {
                    // [分析闭环] 失败只告警：实时链路每帧有新数据，后续帧会自动重新尝试恢复，不阻断原声输出。
                    if (!await nanoManager.SendRhythmFeaturesAsync(pDevice, energy, fft32))
                    {
                        QEDebug.Log.Warning($"[Nanoleaf] FFT sync failed. Product={productName}, Host={pDevice.Host}, ChannelType={currentChannelType}");
                    }
                });
            }

            private static QESE.QEFFT CloneFFT(in QESE.QEFFT value)
            {
                // [线程模型] 跨线程前复制一次 FFT 原始数组，避免 native/audio 侧后续复用 buffer。
                return new QESE.QEFFT
                {
                    ChannelType = value.ChannelType,
                    Datas = value.Datas == null ? [] : value.Datas.AsSpan().ToArray(),
                    Energy = value.Energy,
                };
            }

            protected override void OnControlerChanged(IFRController controler, bool bOnline)
            {
                INanoleafCrossControler nanoleafControler = (INanoleafCrossControler)controler;
                if (bOnline)
                {
                    // The controller learns of this provider before it is added to m_Controlers.
                    // Going offline here only removes it from the list; OnProviderOffline is sent
                    // from OnProductNotReady instead.
                    nanoleafControler.OnProviderOnline(this);
                    lock (m_Lock)
                    {
                        m_Controlers.Add(nanoleafControler);
                        // Each controller change republishes the audio source name, because the
                        // first non-empty controller name may now differ.
                        RefreshAudioSource();
                    }

                    return;
                }

                lock (m_Lock)
                {
                    m_Controlers.Remove(nanoleafControler);
                    RefreshAudioSource();
                }
            }

            // [影响] OnProductNotReady 需要同步触发 Controler 清理，防止断开后仍保留旧声卡订阅。
            public bool Register()
            {
                return true;
            }

            public void Unregister()
            {
            }

            public void OnProductReady()
            {
                Subscribe();
            }

            public void OnProductNotReady()
            {
                // Controllers are told the provider is offline before the list is cleared, so each
                // one drops it from routing and recomputes its FFT subscription.
                Unsubscribe();
                lock (m_Lock)
                {
                    foreach (INanoleafCrossControler controler in m_Controlers)
                    {
                        controler.OnProviderOffline(this);
                    }

                    // [生命周期] Product 停止后旧连接必须从列表移除。
                    m_Controlers.Clear();
                }
            }

            /// <summary>
            /// Walks controllers in list order; each returns empty unless its device is connected
            /// and default, so the first controller with a usable device wins.
            /// </summary>
            public string GetAudioSourceDisplayName()
            {
                lock (m_Lock)
                {
                    // [场景] 返回第一个非空的声卡名称。
                    return m_Controlers
                        .Select(controller => controller.GetAudioSourceDisplayName())
                        .FirstOrDefault(name => !string.IsNullOrWhiteSpace(name))
                        ?? string.Empty;
                }
            }

            public void RefreshAudioSource()
            {
                // With a message owner the name is computed and raised later on the Product
                // thread; without one the handler runs on the calling thread.
                if (messageOwner != null)
                {
                    // [线程模型] 声卡驱动识别展示统一切回 Product 线程后按绑定/连接/默认设备状态重算。
                    messageOwner.AsyncExecute(() => AudioSourceChanged?.Invoke(GetAudioSourceDisplayName()));
                    return;
                }

                AudioSourceChanged?.Invoke(GetAudioSourceDisplayName());
            }

            /// <summary>
            /// Subscribers receive the current audio source name, which is empty when no controller
            /// has a connected default device.
            /// </summary>
            public Action<string>? AudioSourceChanged;

            private bool TryGetActiveDevice(out NanoleafDeviceInfo? pDevice)
            {
                pDevice = null;
                NANOLEAF_DEVICE_API_INFO currentApi = findActiveDevice();
                if (string.IsNullOrWhiteSpace(currentApi.Host) ||
                    string.IsNullOrWhiteSpace(currentApi.AuthToken) ||
                    currentApi.Port == 0)
                {
                    return false;
                }

                // Entries are keyed by host. Port and token are rewritten on every frame, so the
                // shared entry always carries the latest values from findActiveDevice.
                NanoleafDeviceInfo targetDevice = nanoManager.GetOrAddDevice(currentApi.Host);

                targetDevice.Host = currentApi.Host;
                targetDevice.Port = currentApi.Port;
                targetDevice.AuthToken = currentApi.AuthToken;
                pDevice = targetDevice;
                return true;
            }

            // [调用方] GetRequestedChannelTypes。
            // [影响] AudioReactiveChannel 到 FFTChannelType 的映射集中在这里，避免 Controler/Driver 模块分散理解 UI 语义。
            private static QESE.FFTChannelType ConvertChannelType(AudioReactiveChannel channel)
            {
                // BOTH and any value not listed map to FFT_CHANNEL_ALL.
                return channel switch
                {
                    AudioReactiveChannel.LEFT => QESE.FFTChannelType.FFT_CHANNEL_LEFT,
                    AudioReactiveChannel.RIGHT => QESE.FFTChannelType.FFT_CHANNEL_RIGHT,
                    _ => QESE.FFTChannelType.FFT_CHANNEL_ALL,
                };
            }

            // [设计原因] 声卡回调提供原始频谱；这里只在 Nanoleaf 内部生成设备节奏输入，不改变全局 FFT 消费链路。
            private static bool TryBuildRhythmFeatures(in QESE.QEFFT value, out ushort energy, out byte[] fft32)
            {
                energy = 0;
                fft32 = new byte[32];
                if (value.Datas == null || value.Datas.Length < 32)
                {
                    return false;
                }

                // [数据边界] Energy 是 Nanoleaf 节奏增强模式的设备侧能量句柄，仍已经叠加 UI/配置比例。
                energy = (ushort)Math.Clamp(value.Energy, 0.0f, ushort.MaxValue);

                // [空间变换] 此处直接取音频驱动已有的前 32 bin。
                for (int i = 0; i < 32; i++)
                {
                    fft32[i] = (byte)Math.Clamp(value.Datas[i], 0.0f, 255.0f);
                }

                return true;
            }

            // [约束] SensitivityScale 是默认配比，不是 UI 灵敏度本身；最终 scaled = FFT * (Sensitivity / 100 * SensitivityScale)。
            private static double GetEnergyScale(byte sensitivity, double energyScaleMax)
            {
                // Sensitivity is clamped to 0–100 and a negative scale is treated as 0. For
                // example, 50 with scale 8 gives 4.0, and 255 is clamped to 100 to give 8.0.
                double clampedSensitivity = Math.Clamp((double)sensitivity, 0.0, 100.0);
                return clampedSensitivity * Math.Max(0.0, energyScaleMax) / 100.0;
            }
        }
    }
}
