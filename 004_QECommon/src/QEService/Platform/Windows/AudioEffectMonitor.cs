/*
 * Keeps chosen audio effect CLSIDs registered on the Windows audio endpoints of known USB devices.
 * Start builds a table from each product factory's effect list, keyed by vendor ID, product ID,
 * interface number (MI) and render/capture type. It then starts two registry watchers and launches
 * a worker thread. The worker first checks both endpoint trees, then waits on three auto-reset
 * events: OnRegistryChanged sets the render or capture event, Stop sets the stop event, and a
 * 60-second timeout triggers a check of both. Each check walks the MMDevices endpoint keys, parses
 * each device instance ID into the same key shape and, on a match, rewrites that endpoint's
 * FxProperties through DoRecover.
 */
using Microsoft.Win32;
using QEDebug;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace QEService.Platform.Windows
{
    /// <summary>
    /// 音效状态监测类
    /// 通过注册表监听音效变化，并修改注册表中音效相关的值
    /// </summary>
    class AudioEffectMonitor
    {
        // 音频端点的详细解释请阅读：https://docs.microsoft.com/en-us/windows-hardware/drivers/audio/audio-endpoint-architecture

        // 音频端点属性存储中的 PKEY_Device_InstanceId
        private const string PKEY_PROPERTIES_DEVICE_INFO = "{B3F8FA53-0004-438E-9003-51A46E139BFC},2";

        // 端点FX属性存储中用于数据流的PreMixEffect值
        private const string PKEY_FX_PRE_MIX_EFFECT_CLSID = "{D04E05A6-594B-4FB6-A80D-01AF5EED7D1D},1";
        // 端点FX属性存储中用于渲染签名的PostMix值
        private const string PKEY_SYSFX_POST_MIX_CLSID = "{D04E05A6-594B-4FB6-A80D-01AF5EED7D1D},2";
        // 系统音效属性存储中的StreamEffectCLSID值
        private const string PKEY_SYSFX_STREAM_EFFECT_CLSID = "{D04E05A6-594B-4FB6-A80D-01AF5EED7D1D},5";
        // 系统音效属性存储中的ModeEffectCLSID值
        private const string PKEY_SYSFX_MODE_EFFECT_CLSID = "{D04E05A6-594B-4FB6-A80D-01AF5EED7D1D},6";
        // 系统音效属性存储中的EndpointEffectClsid值
        private const string PKEY_SYSFX_ENDPOINT_EFFECT_CLSID = "{D04E05A6-594B-4FB6-A80D-01AF5EED7D1D},7";
        // 端点FX属性存储中的CompositeFxStreamEffectClsidVal
        private const string PKEY_COMPOSITE_FX_STREAM_EFFECT_CLSID = "{D04E05A6-594B-4FB6-A80D-01AF5EED7D1D},13";
        // 端点FX属性存储中的CompositeFxModeEffectClsidVal
        private const string PKEY_COMPOSITE_FX_MODE_EFFECT_CLSID = "{D04E05A6-594B-4FB6-A80D-01AF5EED7D1D},14";
        // 端点FX属性存储中的CompositeFxEndpointEffectClsidVal
        private const string PKEY_COMPOSITE_FX_ENDPOINT_EFFECT_CLSID = "{D04E05A6-594B-4FB6-A80D-01AF5EED7D1D},15";
        // SFXProcessingModesSettingVal 属性
        private const string PKEY_SFX_PROCESSING_MODES_SUPPORTED_FOR_STREAMING = "{D3993A3F-99C2-4402-B5EC-A92A0367664B},5";
        // MFXProcessingModesSettingVal 属性
        private const string PKEY_MFX_PROCESSING_MODES_SUPPORTED_FOR_STREAMING = "{D3993A3F-99C2-4402-B5EC-A92A0367664B},6";
        // EFXProcessingModesSettingVal 属性
        private const string PKEY_EFX_PROCESSING_MODES_SUPPORTED_FOR_STREAMING = "{D3993A3F-99C2-4402-B5EC-A92A0367664B},7";

        // AUDIO_SIGNALPROCESSINGMODE_DEFAULT
        private const string AUDIO_SIGNALPROCESSINGMODE_DEFAULT = "{C18E2F7E-933D-4965-B7D1-1EEF228D2AF3}";

        // 分别监听 Render 及 Capture 的注册表
        private readonly RegistryWatcher m_RenderWatcher;
        private readonly RegistryWatcher m_CaptureWatcher;

        // 监听线程
        private readonly Thread m_Thread;

        /// <summary>
        /// Auto-reset: each Set wakes one WaitAny and clears itself, so several notifications that
        /// arrive before the worker wakes collapse into a single CheckEffect for that type.
        /// </summary>
        private readonly EventWaitHandle m_RenderEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        private readonly EventWaitHandle m_CaptureEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Set only by Stop. It is third in the wait array, so when a change event is signalled at
        /// the same time, WaitAny reports the change first and the stop is seen on the next pass.
        /// </summary>
        private readonly EventWaitHandle m_StopEvent = new EventWaitHandle(false, EventResetMode.AutoReset);

        /// <summary>
        /// Lookup table from endpoint identity to the effect to enforce. It is filled in Start
        /// before the worker starts and read by the worker without locking. Stop clears it only
        /// after Join, or when the worker is not alive.
        /// </summary>
        private readonly Dictionary<USB_DEVICE_INFO, Effect> m_UsbDeviceEffects = new Dictionary<USB_DEVICE_INFO, Effect>(0);

        private readonly Dictionary<string, Effect> m_AuxDeviceEffects = new Dictionary<string, Effect>(0);

        /// <summary>
        /// Dictionary key. As a struct with only value fields it compares by all four fields, so a
        /// parsed endpoint matches an entry only when vendor, product, interface number and audio
        /// type are all equal.
        /// </summary>
        private struct USB_DEVICE_INFO
        {
            public UInt16 VendorId;
            public UInt16 ProductId;
            /// <summary>
            /// Interface number from the MI_ segment. An instance ID without MI_ parses to 0xFFFF,
            /// which the cast in GetEndpointInfo turns into 0xFF, so entries for such devices must
            /// carry 0xFF to be found.
            /// </summary>
            public Byte MI;
            public AudioType AudioType;
        }

        /// <summary>
        /// Only builds the two watchers and the worker thread, and passes this instance to both
        /// watchers; nothing runs until Start.
        /// </summary>
        public AudioEffectMonitor()
        {
            m_RenderWatcher = new RegistryWatcher(AudioType.RENDER, this);
            m_CaptureWatcher = new RegistryWatcher(AudioType.CAPTURE, this);
            m_Thread = new Thread(() => { MonitorExec(); });
        }

        /// <summary>
        /// Preconditions are a non-null product list, an empty table and a worker that is not
        /// running. Factories with no effects are skipped. When no effect is registered at all, it
        /// returns true without starting watchers or the thread. On any start failure, the steps
        /// already done are undone in reverse order and false is returned.
        /// </summary>
        public bool Start(USBProductFactory[] usbProducts)
        {
            QE.Verify(usbProducts != null);
            QE.Verify(m_Thread != null);
            QE.Verify(m_RenderWatcher != null);
            QE.Verify(m_CaptureWatcher != null);
            QE.Verify(m_UsbDeviceEffects.Count == 0);
            QE.Verify(!m_Thread.IsAlive);

            foreach (USBProductFactory productFactory in usbProducts)
            {
                USB_DEVICE_EFFECT[] usbAudioEffects = productFactory.GetAudioEffects();
                QE.Verify(usbAudioEffects != null);
                if (usbAudioEffects.Length == 0)
                {
                    continue;
                }

                // One key value is reused for all effects of a product. Being a struct, it is
                // copied into the dictionary on each Add, so later field changes do not alter
                // stored keys. A repeated vendor/product/MI/type combination makes Add throw
                // ArgumentException, which Start does not catch.
                USB_DEVICE_INFO deviceInfo = new USB_DEVICE_INFO();
                productFactory.GetID(out deviceInfo.VendorId, out deviceInfo.ProductId);

                foreach (USB_DEVICE_EFFECT usbAudioEffect in usbAudioEffects)
                {
                    deviceInfo.AudioType = usbAudioEffect.AudioType;
                    deviceInfo.MI = usbAudioEffect.MI;
                    m_UsbDeviceEffects.Add(deviceInfo, usbAudioEffect.Effect);
                }
            }

            // 需要监听注册表变化
            if (m_UsbDeviceEffects.Count > 0)
            {

                // 监听渲染端及采集端的注册表变化
                if (!m_RenderWatcher.Start())
                {
                    m_UsbDeviceEffects.Clear();
                    return false;
                }
                if (!m_CaptureWatcher.Start())
                {
                    m_RenderWatcher.Stop();
                    m_UsbDeviceEffects.Clear();
                    return false;
                }

                try
                {
                    // A Thread object can run only once. Calling Start again after the worker has
                    // ended throws ThreadStateException here, and the catch turns that into a
                    // false return after stopping the watchers.
                    m_Thread.Start();
                }
                catch (Exception ex)
                {
                    m_CaptureWatcher.Stop();
                    m_RenderWatcher.Stop();
                    m_UsbDeviceEffects.Clear();

                    QEDebug.Log.Error(ex.ToString());
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Does work only when the worker is alive or the table still holds entries; otherwise it
        /// returns without touching the watchers.
        /// </summary>
        public void Stop()
        {
            QE.Verify(m_Thread != null);
            QE.Verify(m_StopEvent != null);

            if (m_Thread.IsAlive)
            {
                // Join waits for any CheckEffect in progress to finish, so the table is cleared
                // only once the worker no longer reads it.
                m_RenderWatcher.Stop();
                m_CaptureWatcher.Stop();

                m_StopEvent.Set();
                m_Thread.Join();

                m_UsbDeviceEffects.Clear();
            }
            else if (m_UsbDeviceEffects.Count > 0)
            {
                // Reached when the worker has already ended, for example after its loop broke on
                // an exception, while watchers from a successful Start are still running.
                m_RenderWatcher.Stop();
                m_CaptureWatcher.Stop();

                m_UsbDeviceEffects.Clear();
            }
        }

        /// <summary>
        /// Extracts the hex number that follows sPrefix in a device instance ID, searching only
        /// after the first backslash. It returns 0xFFFF when there is no backslash, no prefix, or
        /// no '&amp;' or backslash after the prefix. Example: for
        /// USB\VID_1234&amp;PID_5678&amp;MI_00\6&amp;1&amp;0 with "VID_", the backslash is at 3,
        /// the prefix at 4 and '&amp;' at 12, so "1234" parses to 0x1234.
        /// </summary>
        private UInt16 UnparseControllerID(in String sPrefix, in String sControllerIds)
        {
            UInt16 wID = 0xFFFF;

            int backslash1 = sControllerIds.IndexOf('\\');     // // USB
            if (backslash1 == -1)
            {
                return wID;
            }

            int vidpidIndex = sControllerIds.IndexOf(sPrefix, backslash1); // VID_XXXX or PID_XXXX or MI_XX
            if (vidpidIndex == -1)
            {
                return wID;
            }

            int found1 = sControllerIds.IndexOf('&', vidpidIndex);
            int found2 = sControllerIds.IndexOf('\\', vidpidIndex);
            // The bitwise AND of two indexes is -1 only when both are -1, meaning neither
            // terminator follows the prefix.
            if ((found1 & found2) == -1)
            {
                return wID;
            }

            // Casting to uint turns -1 into the largest value, so the nearer of the terminators
            // that exist is chosen. For MI_00 in the example, the backslash at 27 comes before the
            // next '&' at 29, giving "00".
            int n = (uint)found1 > (uint)found2 ? found2 : found1;
            if (n == -1)
            {
                return wID;
            }

            // The length runs from the end of the prefix to the terminator. A value that fails to
            // parse, such as one above 0xFFFF or one with non-hex characters, leaves wID at 0,
            // because TryParse sets its out value to 0 on failure.
            _ = UInt16.TryParse(sControllerIds.AsSpan(vidpidIndex + sPrefix.Length, n - vidpidIndex - sPrefix.Length), NumberStyles.HexNumber, null, out wID);

            return wID;
        }

        /// <summary>
        /// Builds a lookup key from an endpoint's device instance ID. The three fields are parsed
        /// independently, so each missing segment gets its own sentinel.
        /// </summary>
        private USB_DEVICE_INFO GetEndpointInfo(String sValue, AudioType type)
        {
            USB_DEVICE_INFO info;
            info.AudioType = type;

            string sPrefix;

            sPrefix = "VID_";
            info.VendorId = UnparseControllerID(in sPrefix, in sValue);

            sPrefix = "PID_";
            info.ProductId = UnparseControllerID(in sPrefix, in sValue);

            sPrefix = "MI_";
            info.MI = (Byte)UnparseControllerID(in sPrefix, in sValue);

            return info;
        }

        /// <summary>
        /// 修改音效相关注册表中的值
        /// </summary>
        /// <param name="key">子Key</param>
        /// <param name="effect">修改的值</param>
        private void DoRecover(ref RegistryKeyEx key, Effect effect)
        {
            // Stream Effect
            if (effect.m_pStreamEffect != null)
            {
                // When the composite array value exists, only it is checked and the single-value
                // keys are left untouched. Presence is tested with default string equality, which
                // is ordinal and case-sensitive.
                String[] keyValue = key.GetValue(PKEY_COMPOSITE_FX_STREAM_EFFECT_CLSID, null) as String[]; // 3.0
                if (keyValue != null)
                {
                    if (!keyValue.Contains<String>(effect.m_pStreamEffect))
                    {
                        try
                        {
                            // 恢复 -- 加一个：不存在时添加（插在第一个）
                            QEDebug.Log.Warning("PKEY_COMPOSITE_FX_STREAM_EFFECT_CLSID --- Can't find " + effect.m_pStreamEffect + " ");
                            // Existing effects are kept and the required CLSID goes in front: [A,
                            // B] with X missing becomes [X, A, B]. The processing-mode list is
                            // then replaced outright by the single default mode.
                            List<String> newEffects = new List<string>(keyValue);
                            newEffects.Insert(0, effect.m_pStreamEffect);
                            key.SetValue(PKEY_COMPOSITE_FX_STREAM_EFFECT_CLSID, newEffects.ToArray());

                            key.SetValue(PKEY_SFX_PROCESSING_MODES_SUPPORTED_FOR_STREAMING, new String[] { AUDIO_SIGNALPROCESSINGMODE_DEFAULT });
                        }
                        catch (Exception ex)
                        {
                            // Failures in the composite branch are logged, and the method goes on
                            // to the other effect kinds. Failures in the single-value branches are
                            // not caught here and propagate out of CheckEffect.
                            Log.Error(ex.ToString());
                        }
                    }
                }
                else
                {
                    // 兼容 1.0
                    String keyValue1 = key.GetValue(PKEY_SYSFX_STREAM_EFFECT_CLSID, null) as String;
                    // Without the composite value, the single StreamEffect value is written
                    // whenever it is absent or differs from the required CLSID.
                    if (keyValue1 != null)
                    {
                        if (!keyValue1.Equals(effect.m_pStreamEffect))
                        {
                            // 恢复
                            Log.Warning($"Recover Stream Effect {keyValue1}  to {effect.m_pStreamEffect}.");
                            key.SetValue(PKEY_SYSFX_STREAM_EFFECT_CLSID, effect.m_pStreamEffect);    // StreamEffect
                        }
                    }
                    else
                    {
                        // 恢复
                        Log.Warning($"Recover Stream Effect {keyValue1}  to {effect.m_pStreamEffect}.");
                        key.SetValue(PKEY_SYSFX_STREAM_EFFECT_CLSID, effect.m_pStreamEffect);    // StreamEffect
                    }

                    // 兼容 1.0
                    String keyValue2 = key.GetValue(PKEY_FX_PRE_MIX_EFFECT_CLSID, null) as String; // 2.0
                    // The same CLSID is also enforced in the PreMix value, with the same
                    // absent-or-different rule.
                    if (keyValue2 != null)
                    {
                        if (!keyValue2.Equals(effect.m_pStreamEffect))
                        {
                            Log.Warning($"Recover PreMixEffect {keyValue2}  to {effect.m_pStreamEffect}.");
                            key.SetValue(PKEY_FX_PRE_MIX_EFFECT_CLSID, effect.m_pStreamEffect);
                        }
                    }
                    else
                    {
                        Log.Warning($"Recover PreMixEffect {keyValue2}  to {effect.m_pStreamEffect}.");
                        key.SetValue(PKEY_FX_PRE_MIX_EFFECT_CLSID, effect.m_pStreamEffect);
                    }

                    var streamMode = key.GetValue(PKEY_SFX_PROCESSING_MODES_SUPPORTED_FOR_STREAMING, null) as String[]; // 2.0
                    // Unlike the composite branch, an existing mode list is kept as it is; the
                    // default mode is written only when the value is missing.
                    if (streamMode == null)
                    {
                        key.SetValue(PKEY_SFX_PROCESSING_MODES_SUPPORTED_FOR_STREAMING, new String[] { AUDIO_SIGNALPROCESSINGMODE_DEFAULT });
                    }
                }
            }

            // Mode Effect
            if (effect.m_pModeEffect != null)
            {
                // Mode effects follow the same two branches as stream effects, using the
                // mode-effect keys and the MFX mode list. The single-value branch has no second
                // value to sync.
                String[] keyValue = key.GetValue(PKEY_COMPOSITE_FX_MODE_EFFECT_CLSID, null) as String[]; // 3.0
                if (keyValue != null)
                {
                    if (!keyValue.Contains<String>(effect.m_pModeEffect))   // 不存在
                    {
                        try
                        {
                            // 恢复 -- 加一个：不存在时添加（插在第一个）
                            QEDebug.Log.Warning("PKEY_COMPOSITE_FX_MODE_EFFECT_CLSID --- Can't find " + effect.m_pModeEffect + " ");
                            List<String> newEffects = new List<string>(keyValue);
                            newEffects.Insert(0, effect.m_pModeEffect);
                            key.SetValue(PKEY_COMPOSITE_FX_MODE_EFFECT_CLSID, newEffects.ToArray());

                            key.SetValue(PKEY_MFX_PROCESSING_MODES_SUPPORTED_FOR_STREAMING, new String[] { AUDIO_SIGNALPROCESSINGMODE_DEFAULT });
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex.ToString());
                        }
                    }
                }
                else
                {
                    // 兼容 1.0
                    String keyValue1 = key.GetValue(PKEY_SYSFX_MODE_EFFECT_CLSID, null) as String;
                    if (keyValue1 != null)
                    {
                        if (!keyValue1.Equals(effect.m_pModeEffect))
                        {
                            // 恢复
                            Log.Warning($"Recover Mode Effect {keyValue1}  to {effect.m_pModeEffect}.");
                            key.SetValue(PKEY_SYSFX_MODE_EFFECT_CLSID, effect.m_pModeEffect);    // ModeEffect
                        }
                    }
                    else
                    {
                        // 恢复
                        Log.Warning($"Recover Mode Effect {keyValue1}  to {effect.m_pModeEffect}.");
                        key.SetValue(PKEY_SYSFX_MODE_EFFECT_CLSID, effect.m_pModeEffect);    // ModeEffect
                    }

                    var modeMode = key.GetValue(PKEY_MFX_PROCESSING_MODES_SUPPORTED_FOR_STREAMING, null) as String[]; // 2.0
                    if (modeMode == null)
                    {
                        key.SetValue(PKEY_MFX_PROCESSING_MODES_SUPPORTED_FOR_STREAMING, new String[] { AUDIO_SIGNALPROCESSINGMODE_DEFAULT });
                    }
                }
            }

            // Endpoint Effect
            if (effect.m_pEndpointEffect != null)
            {
                // Endpoint effects follow the same pattern, with PostMix as the second single
                // value and the EFX mode list.
                String[] keyValue = key.GetValue(PKEY_COMPOSITE_FX_ENDPOINT_EFFECT_CLSID, null) as String[]; // 3.0
                if (keyValue != null)
                {
                    if (!keyValue.Contains<String>(effect.m_pEndpointEffect))
                    {
                        try
                        {
                            // 恢复 -- 加一个：不存在时添加（插在第一个）
                            QEDebug.Log.Warning("PKEY_COMPOSITE_FX_ENDPOINT_EFFECT_CLSID --- Can't find " + effect.m_pEndpointEffect + " ");
                            List<String> newEffects = new List<string>(keyValue);
                            newEffects.Insert(0, effect.m_pEndpointEffect);
                            key.SetValue(PKEY_COMPOSITE_FX_ENDPOINT_EFFECT_CLSID, newEffects.ToArray());

                            key.SetValue(PKEY_EFX_PROCESSING_MODES_SUPPORTED_FOR_STREAMING, new String[] { AUDIO_SIGNALPROCESSINGMODE_DEFAULT });
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex.ToString());
                        }
                    }
                }
                else
                {
                    // 兼容 1.0
                    String keyValue1 = key.GetValue(PKEY_SYSFX_ENDPOINT_EFFECT_CLSID, null) as String;
                    if (keyValue1 != null)
                    {
                        if (!keyValue1.Equals(effect.m_pEndpointEffect))
                        {
                            // 恢复
                            Log.Warning($"Recover Endpoint Effect {keyValue1}  to {effect.m_pEndpointEffect}.");
                            key.SetValue(PKEY_SYSFX_ENDPOINT_EFFECT_CLSID, effect.m_pEndpointEffect);    // EndpointEffect
                        }
                    }
                    else
                    {
                        // 恢复
                        Log.Warning($"Recover Endpoint Effect {keyValue1}  to {effect.m_pEndpointEffect}.");
                        key.SetValue(PKEY_SYSFX_ENDPOINT_EFFECT_CLSID, effect.m_pEndpointEffect);    // EndpointEffect
                    }

                    // 兼容 1.0
                    String keyValue2 = key.GetValue(PKEY_SYSFX_POST_MIX_CLSID, null) as String; // 2.0
                    if (keyValue2 != null)
                    {
                        if (!keyValue2.Equals(effect.m_pEndpointEffect))
                        {
                            Log.Warning($"Recover PostMix {keyValue2}  to {effect.m_pEndpointEffect}.");
                            key.SetValue(PKEY_SYSFX_POST_MIX_CLSID, effect.m_pEndpointEffect);
                        }
                    }
                    else
                    {
                        Log.Warning($"Recover PostMix {keyValue2}  to {effect.m_pEndpointEffect}.");
                        key.SetValue(PKEY_SYSFX_POST_MIX_CLSID, effect.m_pEndpointEffect);
                    }

                    var endpointMode = key.GetValue(PKEY_EFX_PROCESSING_MODES_SUPPORTED_FOR_STREAMING, null) as String[]; // 2.0
                    if (endpointMode == null)
                    {
                        key.SetValue(PKEY_EFX_PROCESSING_MODES_SUPPORTED_FOR_STREAMING, new String[] { AUDIO_SIGNALPROCESSINGMODE_DEFAULT });
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. It opens HKLM MMDevices\Audio\Render or Capture read-only and
        /// reads each endpoint subkey's device instance ID from its Properties key. Endpoints
        /// without one, or whose parsed key is not in the table, are skipped. Only matching
        /// endpoints get their FxProperties key opened for writing.
        /// </summary>
        private void CheckEffect(AudioType type)
        {
            QE.Verify(m_UsbDeviceEffects != null);
            QE.Verify(type != AudioType.UNKNOWN);

            String sKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\MMDevices\\Audio\\" + GetNameFromType(type);

            using (Microsoft.Win32.RegistryKey hMMDevicesKey = Microsoft.Win32.Registry.LocalMachine?.OpenSubKey(sKey))
            {
                if (hMMDevicesKey == null)
                {
                    Log.Error("Open Key [" + sKey + "] Fail.");
                    return;
                }

                foreach (String sSubKey in hMMDevicesKey.GetSubKeyNames())
                {
                    // Identity is read from Properties, while effect settings are written under
                    // the sibling FxProperties key of the same endpoint subkey.
                    string sEndpoint = sKey + "\\" + sSubKey + "\\Properties";

                    using (var hEndpointKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sEndpoint))
                    {
                        if (hEndpointKey == null)
                        {
                            continue;
                        }

                        var sValue = hEndpointKey.GetValue(PKEY_PROPERTIES_DEVICE_INFO, null) as String;

                        if (sValue != null)
                        {
                            USB_DEVICE_INFO device = GetEndpointInfo(sValue, type);
                            if (m_UsbDeviceEffects.TryGetValue(device, out Effect? pEffect))
                            {
                                QE.Verify(pEffect != null);
                                //  Open Key
                                string sFxKey = sKey + "\\" + sSubKey + "\\FxProperties";
                                RegistryKeyEx? hFxKey = RegistryKeyEx.OpenSubKey(RegistryKeyEx.RootKeyType.HKEY_LOCAL_MACHINE, sFxKey, true);
                                // A null result skips the endpoint without logging. Otherwise,
                                // finally closes the key even when DoRecover throws, and the
                                // exception still reaches the caller.
                                if (hFxKey != null)
                                {
                                    try
                                    {
                                        DoRecover(ref hFxKey, pEffect);
                                    }
                                    finally
                                    {
                                        hFxKey.Close();
                                    }
                                }
                            }
                        }
                    }
                }

                hMMDevicesKey.Close();
            }
        }

        /// <summary>
        /// Worker thread body. Both trees are checked once before waiting, and an exception in this
        /// first pass is only logged, so the wait loop still starts.
        /// </summary>
        private void MonitorExec()
        {
            // 恢复音效
            try
            {
                CheckEffect(AudioType.RENDER);
                CheckEffect(AudioType.CAPTURE);
            }
            catch (Exception e)
            {
                QEDebug.Log.Error(e.ToString());
            }

            // 准备监听的等待句柄
            WaitHandle[] waitHandles = new EventWaitHandle[] { m_RenderEvent, m_CaptureEvent, m_StopEvent };

            while (true)
            {
                try
                {
                    // 句柄任意一个产生信号会返回，超时60秒也会返回
                    int index = WaitHandle.WaitAny(waitHandles, TimeSpan.FromSeconds(60.0));
                    if (index == 0)
                    {
                        // 监听到 Render 注册表变化
                        CheckEffect(AudioType.RENDER);
                    }
                    else if (index == 1)
                    {
                        // 监听到 Capture 注册表变化
                        CheckEffect(AudioType.CAPTURE);
                    }
                    else if (index == 2)
                    {
                        break;
                    }
                    else
                    {
                        // 超时，重新检查音效
                        CheckEffect(AudioType.RENDER);
                        CheckEffect(AudioType.CAPTURE);
                    }
                }
                catch (Exception e)
                {
                    QEDebug.Log.Error(e.ToString());
                    // Any exception inside the loop ends the worker for good. Later registry
                    // changes then only set events that nothing waits on, until Stop takes its
                    // not-alive branch.
                    break;
                }
            }
        }

        /// <summary>
        /// Only sets an event and returns, so the caller never touches the table; types other than
        /// render and capture are ignored.
        /// </summary>
        public void OnRegistryChanged(AudioType type)
        {
            switch (type)
            {
                case AudioType.RENDER:
                    m_RenderEvent.Set();
                    break;
                case AudioType.CAPTURE:
                    m_CaptureEvent.Set();
                    break;
            }
        }

        /// <summary>
        /// Maps the type to the MMDevices subkey name. For any other type it calls QE.Verify(false)
        /// and, if that returns, gives an empty string.
        /// </summary>
        private static String GetNameFromType(AudioType type)
        {
            string name = "";
            switch (type)
            {
                case AudioType.RENDER:
                    {
                        name = "Render";
                        break;
                    }
                case AudioType.CAPTURE:
                    {
                        name = "Capture";
                        break;
                    }
                default:
                    {
                        QE.Verify(false);
                        break;
                    }
            }
            return name;
        }

    }
}
