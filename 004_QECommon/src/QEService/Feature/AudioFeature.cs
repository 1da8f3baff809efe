/*
 * Nested feature objects here react to an audio device being connected or disconnected and to
 * Register/Unregister calls. AudioDeviceFeature acts as a filter and composite: it passes a
 * connection on only when the media interface and capture direction match, runs its own start
 * hook, then connects its children in list order and unwinds them in reverse if one fails.
 * Disconnection is passed on only for the device it accepted. The leaf features start and stop
 * effect, spectrum, limiter, dump, DSP and session services, and several publish device state
 * through IPC properties and profile values. The footstep and playback-session features also
 * answer FeatureRoute actions and notify route listeners, while the calibration types set IPC
 * device-path properties only when Ready or NotReady is called.
 */
using FeatureRoute;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using QEAD;
using QECommon;
using QECommon.Feature;
using QEDebug;
using FeatureRoute;
using static FeatureRoute.FRBSControlFeature;
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable UnusedMember.Global
// ReSharper disable OutParameterValueIsAlwaysDiscarded.Global
// ReSharper disable UnusedVariable
// ReSharper disable UnusedMethodReturnValue.Global

namespace QEService.Feature;

/// <summary>
/// Holds only nested feature types and one delegate; it declares no members of its own.
/// </summary>
internal class AudioFeature
{
    /// <summary>
    /// Reports success for every connection and does nothing on any call, so a parent
    /// AudioDeviceFeature that holds it never rolls back because of it.
    /// </summary>
    public class AudioEmptyFeature : IAudioFeature
    {
        public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            return true;
        }

        public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
        }

        public bool Register()
        {
            return true;
        }

        public void Unregister()
        {
        }
    }

    public class AudioDeviceFeature : IAudioFeature
    {
        /// <summary>
        /// The connect filter: events whose media interface or capture flag differ from these two
        /// values are ignored.
        /// </summary>
        private readonly uint m_TargetMediaInterface;
        private readonly bool m_TargetCapture;
        private readonly IAudioFeature[] m_FeatureList;
        /// <summary>
        /// ID of the device this node accepted; string.Empty until a matching connection has fully
        /// succeeded and again after that device disconnects.
        /// </summary>
        private string m_AudioDeviceID;

        /// <summary>
        /// The child array is stored as a reference, not copied. The Render/Capture subclasses pass
        /// a params array, so calling them with no children gives an empty array and a connect with
        /// no child work.
        /// </summary>
        public AudioDeviceFeature(uint targetMediaInterface, bool bTargetCapture, IAudioFeature[] childFeatureList)
        {
            m_TargetMediaInterface = targetMediaInterface;
            m_TargetCapture = bTargetCapture;
            m_FeatureList = childFeatureList;
            m_AudioDeviceID = string.Empty;
        }

        /// <summary>
        /// Returns the stored array itself, so changes made by the caller are seen by this feature.
        /// </summary>
        public IAudioFeature[] GetChildFeatureList()
        {
            return m_FeatureList;
        }

        /// <summary>
        /// Does not call Register on the child features; their registration is handled outside this
        /// class.
        /// </summary>
        public bool Register()
        {
            return true;
        }

        public void Unregister()
        {
        }

        /// <summary>
        /// Connects this node and then its children, and rolls everything back if any step fails.
        /// </summary>
        public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            // A non-matching event returns true so an enclosing chain treats it as success. For
            // example, with target interface 2 and render, an event for interface 3 leaves the
            // children and m_AudioDeviceID untouched.
            if (m_TargetMediaInterface != mediaInterface ||
                m_TargetCapture != bCapture)
            {
                return true;
            }

            // The subclass hook runs before any child, so a service such as the SE service in
            // AudioEffectFeature is already running when the children start.
            if (!OnAudioDeviceConnected(audioDeviceID))
            {
                return false;
            }

            for (var i = 0; i < m_FeatureList.Length; ++i)
            {
                if (!m_FeatureList[i].OnAudioDeviceConnected(audioDeviceID, mediaInterface, bCapture))
                {
                    // Rollback disconnects only the children that already succeeded, newest first;
                    // the child that failed is not disconnected. With children 0, 1 and 2 and
                    // child 2 failing, child 1 and then child 0 are disconnected.
                    for (var j = i - 1; j >= 0; --j)
                    {
                        m_FeatureList[j].OnAudioDeviceDisconnected(audioDeviceID, bCapture);
                    }

                    // The node's own teardown runs after its children, mirroring the connect
                    // order.
                    OnAudioDeviceDisconnected();
                    return false;
                }
            }

            // The ID is stored only after every child succeeded, so a failed connect leaves the
            // previous value in place, and a later matching connection overwrites it.
            m_AudioDeviceID = audioDeviceID;
            return true;
        }

        public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            // Only the device this node accepted triggers teardown; the match is by ID alone, and
            // bCapture is not compared.
            if (m_AudioDeviceID == audioDeviceID)
            {
                // Children are disconnected from last to first, the reverse of connect order,
                // before the node's own hook runs.
                for (var i = m_FeatureList.Length - 1; i >= 0; --i)
                {
                    m_FeatureList[i].OnAudioDeviceDisconnected(audioDeviceID, bCapture);
                }

                m_AudioDeviceID = string.Empty;
                OnAudioDeviceDisconnected();
            }
        }

        /// <summary>
        /// Start hook for subclasses; returning false makes the public connect return false before
        /// any child is touched.
        /// </summary>
        protected virtual bool OnAudioDeviceConnected(string audioDeviceID)
        {
            return true;
        }

        /// <summary>
        /// Stop hook for subclasses, called after all children on both normal disconnect and
        /// rollback.
        /// </summary>
        protected virtual void OnAudioDeviceDisconnected()
        {
        }
    }

    /// <summary>
    /// Fixes the capture flag to false, so only render connections pass the filter.
    /// </summary>
    public class RenderAudioDeviceFeature : AudioDeviceFeature
    {
        public RenderAudioDeviceFeature(uint targetMediaInterface, params IAudioFeature[] childFeatureList)
            : base(targetMediaInterface, false, childFeatureList)
        {
        }
    }

    /// <summary>
    /// Fixes the capture flag to true, so only capture connections pass the filter.
    /// </summary>
    public class CaptureAudioDeviceFeature : AudioDeviceFeature
    {
        public CaptureAudioDeviceFeature(uint targetMediaInterface, params IAudioFeature[] childFeatureList)
            : base(targetMediaInterface, true, childFeatureList)
        {
        }
    }

    /// <summary>
    /// Starts the SE service for the accepted device before its children connect and stops it after
    /// they disconnect, so the children have a running service.
    /// </summary>
    public class AudioEffectFeature : AudioDeviceFeature
    {
        private readonly QESE.SEService m_Service;
        private readonly QEIPC.Service m_pIPC;
        private readonly string m_EffectPathSuffix;

        public AudioEffectFeature(QESE.SEService seService, QEIPC.Service ipcService,
            string effectPathSuffix, uint targetMediaInterface, bool bTargetCapture, IAudioFeature[] childFeatureList)
            : base(targetMediaInterface, bTargetCapture, childFeatureList)
        {
            m_Service = seService;
            m_pIPC = ipcService;
            m_EffectPathSuffix = effectPathSuffix;
        }

        /// <summary>
        /// The service start argument is the device ID with the suffix appended directly, with no
        /// separator. On failure the base class skips every child.
        /// </summary>
        protected override bool OnAudioDeviceConnected(string audioDeviceID)
        {
            if (!m_Service.Start(m_pIPC, audioDeviceID + m_EffectPathSuffix))
            {
                Log.Error("[AudioDevice] SEService start failed.");
                return false;
            }

            return true;
        }

        protected override void OnAudioDeviceDisconnected()
        {
            // Runs after all children were disconnected, because the base calls the hook last.
            m_Service.Stop();
        }
    }

    /// <summary>
    /// Passes the suffix "RENDER" and capture flag false.
    /// </summary>
    public class RenderAudioEffectFeature : AudioEffectFeature
    {
        public RenderAudioEffectFeature(QESE.SEService service, QEIPC.Service ipcService,
            uint targetMediaInterface, params IAudioFeature[] childFeatureList)
            : base(service, ipcService, "RENDER", targetMediaInterface, false, childFeatureList)
        {
        }
    }

    /// <summary>
    /// Passes the suffix "CAPTURE" and capture flag true.
    /// </summary>
    public class CaptureAudioEffectFeature : AudioEffectFeature
    {
        public CaptureAudioEffectFeature(QESE.SEService service, QEIPC.Service ipcService,
            uint targetMediaInterface, params IAudioFeature[] childFeatureList)
            : base(service, ipcService, "CAPTURE", targetMediaInterface, true, childFeatureList)
        {
        }
    }

    /// <summary>
    /// Registers the spectrum service on IPC at Register time and starts it against the SE service
    /// when a device connects. It does not filter by interface or direction, so any filtering comes
    /// from the parent node.
    /// </summary>
    public class RenderAudioSpectrumFeature : IAudioFeature
    {
        private readonly ServiceIPC m_IPC;
        private readonly QESE.SEService m_Service;
        private readonly global::QECommon.Feature.AudioSpectrumFeature.Service m_AudioSpectrumFeature;

        public RenderAudioSpectrumFeature(ServiceIPC ipc, QESE.SEService service)
        {
            m_IPC = ipc;
            m_Service = service;
            m_AudioSpectrumFeature = new global::QECommon.Feature.AudioSpectrumFeature.Service();
        }

        /// <summary>
        /// Returns true whatever the inner Register does.
        /// </summary>
        public bool Register()
        {
            m_AudioSpectrumFeature.Register(m_IPC);
            return true;
        }

        public void Unregister()
        {
            m_AudioSpectrumFeature.Unregister(m_IPC);
        }

        public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            if (!m_AudioSpectrumFeature.Start(m_Service))
            {
                Log.Error("[AudioFeature] Start spectrum feature failed, ID=" + audioDeviceID);
                return false;
            }

            return true;
        }

        public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            // Stops on any disconnect it receives; the device ID is not checked.
            m_AudioSpectrumFeature.Stop();
        }
    }

    /// <summary>
    /// Starts the limiter with the configured file on connect and stops it on disconnect; it
    /// publishes nothing over IPC.
    /// </summary>
    public class RenderAELimiterFeature : IAudioFeature
    {
        private readonly QESE.SEService m_Service;
        private readonly string m_AeLimiterFile;
        private readonly global::QECommon.Feature.AELimiterFeature m_AELimiterFeature;

        public RenderAELimiterFeature(QESE.SEService service, string aeLimiterFile)
        {
            m_Service = service;
            m_AeLimiterFile = aeLimiterFile;
            m_AELimiterFeature = new global::QECommon.Feature.AELimiterFeature();
        }

        public bool Register()
        {
            return true;
        }

        public void Unregister()
        {
        }

        public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            if (!m_AELimiterFeature.Start(m_Service, m_AeLimiterFile))
            {
                Log.Error("[AudioFeature] Start AELimiter feature failed, ID=" + audioDeviceID);
                return false;
            }

            return true;
        }

        public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            m_AELimiterFeature.Stop();
        }
    }

    /// <summary>
    /// Links three profile values (selected game name, enable, percent) with matching IPC
    /// properties and a footstep effect that exists only while a device is connected. It also
    /// publishes the footstep manager's config list as JSON, and as a FeatureRoute feature it
    /// toggles or sets the enable state from route actions and reports it to listeners.
    /// </summary>
    public class RenderAEFootStepFeature : FRBSControlFeature.FRBSProvider.FRBSFeature, IAudioFeature
    {
        private readonly IProfile m_profile;
        private readonly MessageOwner m_messageOwner;
        private readonly ServiceIPC m_IPC;
        private readonly QESE.SEService m_Service;
        private readonly FootstepManager m_Manager;
        private readonly string m_AeFootStepFile;
        private const BSControlFeature FEATURE_ID = BSControlFeature.FOOTSTEP_SWITCH;
        /// <summary>
        /// Passed as the default for the selected-name profile value.
        /// </summary>
        private const string DEFAULT_FOOT_STEP_SELECTED_NAME = "DEFAULT";
        protected readonly QESE.AEFootStepEffect m_Effect;
        /// <summary>
        /// Latest config list for m_ProductType, replaced as a whole whenever the manager reports a
        /// change.
        /// </summary>
        private List<common.Footstep.ConfigItem> m_Games;

        private readonly AEFootStepSelectedNameProf m_SelectedNameProf;
        private readonly AEFootStepEnableProf m_EnableProf;
        private readonly AEFootStepPercentProf m_PercentProf;
        private readonly AEFootStepConfigProp.Service m_ConfigProp;
        private readonly AEFootStepSelectedNameProp.Service m_SelectedNameProp;
        private readonly AEFootStepEnableProp.Service m_EnableProp;
        private readonly AEFootStepPercentProp.Service m_PercentProp;

        /// <summary>
        /// Enable value (0 or 1) chosen by a non-zero route action and applied later by
        /// OnDelayAction.
        /// </summary>
        private int m_DelayActionValue;
        private readonly string m_ProductType;

        /// <summary>
        /// Only creates the helper objects; nothing is registered or started until Register.
        /// </summary>
        public RenderAEFootStepFeature(IProfile profile, MessageOwner messageOwner, ServiceIPC ipc,
            QESE.SEService service, FootstepManager manager, string aeFootStepFile, string productType,
            FRBSProvider pBSProvider = null)
            : base(FEATURE_ID, pBSProvider)
        {
            m_profile = profile;
            m_messageOwner = messageOwner;
            m_IPC = ipc;
            m_Service = service;
            m_Manager = manager;
            m_AeFootStepFile = aeFootStepFile;
            m_Effect = new QESE.AEFootStepEffect();
            m_Games = new List<common.Footstep.ConfigItem>();
            m_SelectedNameProf = new AEFootStepSelectedNameProf();
            m_EnableProf = new AEFootStepEnableProf();
            m_PercentProf = new AEFootStepPercentProf();
            m_ConfigProp = new AEFootStepConfigProp.Service();
            m_SelectedNameProp = new AEFootStepSelectedNameProp.Service();
            m_EnableProp = new AEFootStepEnableProp.Service();
            m_PercentProp = new AEFootStepPercentProp.Service();
            m_ProductType = productType;
        }

        /// <summary>
        /// The profile values are registered before the IPC properties because the selected-name
        /// property takes its initial value from m_SelectedNameProf.Get(); the enable and percent
        /// properties start at 0 instead. OnFeatureRegister runs last, after every value is wired.
        /// </summary>
        public bool Register()
        {
            m_Manager.RegisterListener(m_ProductType, OnFootStepConfigChanged);
            m_Games = m_Manager.GetProductConfig(m_ProductType);
            m_SelectedNameProf.Register(m_profile, DEFAULT_FOOT_STEP_SELECTED_NAME, OnProfileSelectedNameChanged, false,
                m_messageOwner);
            m_EnableProf.Register(m_profile, 0, OnProfileEnableChanged, false, m_messageOwner);
            m_PercentProf.Register(m_profile, 0u, OnProfilePercentChanged, false, m_messageOwner);
            m_ConfigProp.Register(m_IPC, null, ConfigToJason(m_Games));
            m_SelectedNameProp.Register(m_IPC, null, OnIPCSelectedNameChanged,
                new STRING(m_SelectedNameProf.Get()));
            m_EnableProp.Register(m_IPC, null, OnIPCEnableChanged, 0);
            m_PercentProp.Register(m_IPC, null, OnIPCPercentChanged, 0u);
            OnFeatureRegister();
            return true;
        }

        /// <summary>
        /// Keeps the stored list and the IPC config property in step on each manager change.
        /// </summary>
        private void OnFootStepConfigChanged(List<common.Footstep.ConfigItem> list)
        {
            m_Games = list;
            m_ConfigProp.Notify(ConfigToJason(list));
        }

        /// <summary>
        /// Serializes the list with JsonSerializer's default options and wraps the text in STRING
        /// for the IPC property.
        /// </summary>
        private static STRING ConfigToJason(List<common.Footstep.ConfigItem> list)
        {
            return new STRING(JsonSerializer.Serialize(list));
        }

        /// <summary>
        /// Undoes Register in exactly the reverse order.
        /// </summary>
        public void Unregister()
        {
            OnFeatureUnregister();
            m_PercentProp.Unregister(m_IPC);
            m_EnableProp.Unregister(m_IPC);
            m_SelectedNameProp.Unregister(m_IPC);
            m_ConfigProp.Unregister(m_IPC);
            m_PercentProf.Unregister();
            m_EnableProf.Unregister();
            m_SelectedNameProf.Unregister();
            m_Manager.UnregisterListener(m_ProductType, OnFootStepConfigChanged);
        }

        /// <summary>
        /// Looks the name up in the manager's game items, not in m_Games, and parses the item's Id
        /// as hexadecimal, so "1A" gives 26. A missing name and any exception, such as a non-hex Id
        /// or one too large for uint, both give 0.
        /// </summary>
        private uint GetGameID(string gameName)
        {
            try
            {
                var game = m_Manager.GetGameItems().FirstOrDefault(i => i.Name == gameName);
                return game == null ? 0 : Convert.ToUInt32(game.Id, 16);
            }
            catch
            {
                return 0u;
            }
        }

        /// <summary>
        /// Builds the creation info from the current profile values, so changes made while no
        /// device was connected take effect here. After creation the same three values are pushed
        /// again through the guarded setters, which act only once the effect exists.
        /// </summary>
        public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            var info = new QESE.AE_FOOT_STEP_INFO
            {
                GameType = new QESE.AE_FOOT_STEP_GAME_TYPE(GetGameID(m_SelectedNameProf.Get())),
                bEnable = m_EnableProf.Get(),
                Percent = m_PercentProf.Get(),
                PluginPath = m_AeFootStepFile
            };

            if (!m_Effect.Create(m_Service, info))
            {
                Log.Error("[AudioFeature] Start AEFootStep feature failed, ID=" + audioDeviceID);
                return false;
            }

            SetEffectEnable(m_EnableProf.Get() != 0);
            SetEffectGameType(GetGameID(m_SelectedNameProf.Get()));
            SetEffectPercent(m_PercentProf.Get());
            return true;
        }

        /// <summary>
        /// Pushes the current profile values to IPC clients and to the effect; the setters do
        /// nothing if no device is connected.
        /// </summary>
        public void OnProfileStarted()
        {
            m_EnableProp.Notify(m_EnableProf.Get());
            m_SelectedNameProp.Notify(new STRING(m_SelectedNameProf.Get()));
            m_PercentProp.Notify(m_PercentProf.Get());
            SetEffectEnable(m_EnableProf.Get() != 0);
            SetEffectGameType(GetGameID(m_SelectedNameProf.Get()));
            SetEffectPercent(m_PercentProf.Get());
        }

        public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            // Destroys the effect on any disconnect it receives, whatever the device ID.
            m_Effect.Destory();
        }

        /// <summary>
        /// With bAction false this only reports the stored enable state. With a valid action, value
        /// 0 toggles the state at once, and any other value picks a target state that is applied
        /// later by OnDelayAction.
        /// </summary>
        public override void OnFeatureRouteAction(int value, bool bAction)
        {
            var enable = m_EnableProf.Get();
            if (!bAction)
            {
                OnValueChanged(new PRODUCT_FOOTSTEP_BOOSTER
                {
                    ProviderType = m_ProviderType,
                    Value = (byte)enable
                });
                return;
            }

            if (!IsValidAction(value))
            {
                return;
            }

            if (value == 0)
            {
                // Toggle case: a stored 1 becomes 0 and 0 becomes 1, then the profile, effect and
                // IPC property are updated immediately.
                enable = m_EnableProf.Get() == 0 ? 1 : 0;
                m_EnableProf.Set(enable);
                SetEffectEnable(enable != 0);
                m_EnableProp.Notify(enable);
            }
            else
            {
                // value is non-zero here, so positive values give 1 and negative give 0. For
                // example, -3 sets m_DelayActionValue to 0 and listeners hear 0 now, while the
                // profile changes only when OnDelayAction runs.
                enable = value >= 0 ? 1 : 0;
                m_DelayActionValue = enable;
                ResetDelayAction();
            }

            // Listeners get the target state right away, even in the deferred case where the
            // profile is unchanged so far.
            OnValueChanged(new PRODUCT_FOOTSTEP_BOOSTER()
            {
                ProviderType = m_ProviderType,
                Value = (byte)enable
            });
        }

        /// <summary>
        /// Applies the deferred state unless the profile already holds it, in which case nothing is
        /// set or notified.
        /// </summary>
        protected override void OnDelayAction()
        {
            if (m_DelayActionValue.Equals(m_EnableProf.Get()))
            {
                return;
            }

            m_EnableProf.Set(m_DelayActionValue);
            SetEffectEnable(m_DelayActionValue != 0);
            m_EnableProp.Notify(m_DelayActionValue);
            OnValueChanged(new PRODUCT_FOOTSTEP_BOOSTER()
            {
                ProviderType = m_ProviderType,
                Value = (byte)m_DelayActionValue
            });
        }

        /// <summary>
        /// Reports the value actually stored in the profile, which can differ from the target
        /// already sent by OnFeatureRouteAction.
        /// </summary>
        protected override void OnActionTimeout()
        {
            OnValueChanged(new PRODUCT_FOOTSTEP_BOOSTER()
            {
                ProviderType = m_ProviderType,
                Value = (byte)m_EnableProf.Get()
            });

            OnActionProcessing(0);
        }

        /// <summary>
        /// The lock on the base's listener collection is held while every listener is called, so
        /// listener callbacks run inside it.
        /// </summary>
        private void OnValueChanged(in PRODUCT_FOOTSTEP_BOOSTER value)
        {
            lock (m_NotifyListeners)
            {
                foreach (var listener in m_NotifyListeners)
                {
                    listener.OnFootstepBoosterChanged(value);
                }
            }
        }

        /// <summary>
        /// Unlike the selected-name path, a percent or enable change from IPC is not sent back to
        /// the IPC property.
        /// </summary>
        private void OnIPCPercentChanged(in uint value)
        {
            m_PercentProf.Set(value);
            SetEffectPercent(value);
        }

        /// <summary>
        /// Besides the profile and effect, an enable change from IPC is reported to the route
        /// listeners.
        /// </summary>
        private void OnIPCEnableChanged(in int value)
        {
            m_EnableProf.Set(value);
            SetEffectEnable(value != 0);
            OnValueChanged(new PRODUCT_FOOTSTEP_BOOSTER
            {
                ProviderType = m_ProviderType,
                Value = (byte)value
            });
        }

        /// <summary>
        /// Stores the name, applies its game ID to the effect and sends the name back to IPC
        /// clients.
        /// </summary>
        private void OnIPCSelectedNameChanged(in STRING value)
        {
            var name = value.Name;
            m_SelectedNameProf.Set(name);
            SetEffectGameType(GetGameID(name));
            m_SelectedNameProp.Notify(new STRING(name));
        }

        /// <summary>
        /// Profile callbacks push the value to IPC and the effect but do not write it back to the
        /// profile.
        /// </summary>
        private void OnProfilePercentChanged(in uint data)
        {
            m_PercentProp.Notify(data);
            SetEffectPercent(data);
        }

        private void OnProfileEnableChanged(in int data)
        {
            m_EnableProp.Notify(data);
            SetEffectEnable(data != 0);
        }

        private void OnProfileSelectedNameChanged(in string data)
        {
            var name = data;
            m_SelectedNameProp.Notify(new STRING(name));
            SetEffectGameType(GetGameID(name));
        }

        /// <summary>
        /// The setters do nothing while the effect is not created; the stored profile values are
        /// applied at the next connect through the creation info.
        /// </summary>
        private void SetEffectGameType(uint gameTypeId)
        {
            if (m_Effect.IsCreated())
            {
                m_Effect.SetGameType(new QESE.AE_FOOT_STEP_GAME_TYPE(gameTypeId));
            }
        }

        private void SetEffectEnable(bool bEnable)
        {
            if (m_Effect.IsCreated())
            {
                m_Effect.SetEnable(bEnable);
            }
        }

        private void SetEffectPercent(uint percent)
        {
            if (m_Effect.IsCreated())
            {
                m_Effect.SetPercent(percent);
            }
        }

        /// <summary>
        /// Options that leave out null-valued properties when writing JSON.
        /// </summary>
        private static readonly JsonSerializerOptions s_ConfigJsonSerializerOptions = new()
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };
    }

    /// <summary>
    /// The type parameters choose which IPC property the dump service is bound to. The service
    /// starts on every connect it receives and stops on every disconnect.
    /// </summary>
    public class AudioStreamDumpFeature<_Property, _PropertyService> : IAudioFeature
        where _Property : ServiceListenedCPPropManaged<STRING, _Property>
        where _PropertyService : ServiceListenedCPPropManaged<STRING, _Property>.BaseService, new()
    {
        private readonly ServiceIPC m_IPC;
        private readonly QESE.SEService m_Service;
        private readonly global::QECommon.Feature.AudioDumpFeature.Service<_Property, _PropertyService> m_DumpFeature;

        public AudioStreamDumpFeature(ServiceIPC ipc, QESE.SEService service)
        {
            m_IPC = ipc;
            m_Service = service;
            m_DumpFeature = new global::QECommon.Feature.AudioDumpFeature.Service<_Property, _PropertyService>();
        }

        public bool Register()
        {
            return true;
        }

        public void Unregister()
        {
        }

        public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            if (!m_DumpFeature.Start(m_IPC, m_Service))
            {
                Log.Error("[AudioFeature] Start dump feature failed, ID=" + audioDeviceID +
                    ", bCapture=" + bCapture);
                return false;
            }

            return true;
        }

        public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            m_DumpFeature.Stop();
        }
    }

    /// <summary>
    /// Binds the dump feature to the render dump property.
    /// </summary>
    public class RenderStreamDumpFeature : AudioStreamDumpFeature<RenderDumpProp, RenderDumpProp.Service>
    {
        public RenderStreamDumpFeature(ServiceIPC ipc, QESE.SEService service)
            : base(ipc, service)
        {
        }
    }

    /// <summary>
    /// Binds the dump feature to the capture dump property.
    /// </summary>
    public class CaptureStreamDumpFeature : AudioStreamDumpFeature<CaptureDumpProp, CaptureDumpProp.Service>
    {
        public CaptureStreamDumpFeature(ServiceIPC ipc, QESE.SEService service)
            : base(ipc, service)
        {
        }
    }

    /// <summary>
    /// Queried on connect; when it returns true, the playback session is not started then and is
    /// left to OnHIDOpened.
    /// </summary>
    public delegate bool IsPlaybakcSessionEnableDelegate();

    /// <summary>
    /// Mirrors a render session's volume and mute to the FeatureRoute provider and listeners, and
    /// changes the volume in steps on route actions. Through IHIDFeature the session is started on
    /// HID open and stopped on HID close.
    /// </summary>
    public class RenderPlaybackSessionFeature : FRBSControlFeature.FRBSProvider.FRBSFeature, IAudioFeature,
        IHIDFeature
    {
        private readonly IsPlaybakcSessionEnableDelegate m_IsEnable;
        /// <summary>
        /// Volume change per action unit on a 0 to 1 scale, so a value of 5 raises the volume by
        /// 0.1.
        /// </summary>
        private const float VOLUME_STEP_PER_TICK = 0.02f;
        /// <summary>
        /// Kept even when the session start is skipped, so OnHIDOpened can start it later; "" means
        /// no device.
        /// </summary>
        private string m_AudioDeviceID;

        protected readonly RenderSessionFeature m_GamePlaybackSessionFeature;

        public RenderPlaybackSessionFeature(IsPlaybakcSessionEnableDelegate pIsEnable = null,
            FRBSControlFeature.FRBSProvider pProvider =
                null) : base(FRBSControlFeature.BSControlFeature.RENDER_VOLUME, pProvider)
        {
            m_IsEnable = pIsEnable;
            m_AudioDeviceID = "";
            m_GamePlaybackSessionFeature = new RenderSessionFeature();
        }

        /// <summary>
        /// The callbacks are registered before any session start, so the first change is not
        /// missed.
        /// </summary>
        public bool Register()
        {
            m_GamePlaybackSessionFeature.RegisterVolumeNotification(OnPlaybackDeviceVolumeChanged);
            m_GamePlaybackSessionFeature.RegisterMuteNotification(OnPlaybackDeviceStatusChanged);
            OnFeatureRegister();
            return true;
        }

        public void Unregister()
        {
            m_GamePlaybackSessionFeature.UnregisterVolumeNotification(OnPlaybackDeviceVolumeChanged);
            m_GamePlaybackSessionFeature.UnregisterMuteNotification(OnPlaybackDeviceStatusChanged);
            OnFeatureUnregister();
        }

        /// <summary>
        /// Starts the session only when a device is recorded and the session is not running. The
        /// start result is not checked, and the method returns true either way.
        /// </summary>
        public bool OnHIDOpened()
        {
            if (m_AudioDeviceID != "" && !m_GamePlaybackSessionFeature.IsStarted())
            {
                m_GamePlaybackSessionFeature.Start(m_AudioDeviceID, true);
            }

            return true;
        }

        public void Refresh()
        {
        }

        public void OnHIDClosed()
        {
            // The device ID is kept, so the next HID open can restart the session.
            m_GamePlaybackSessionFeature.Stop();
        }

        /// <summary>
        /// The ID is recorded before the delegate check. A null delegate means the session always
        /// starts here.
        /// </summary>
        public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            m_AudioDeviceID = audioDeviceID;

            if (m_IsEnable != null && m_IsEnable())
            {
                return true;
            }

            if (!m_GamePlaybackSessionFeature.Start(audioDeviceID, true))
            {
                Log.Error("[AudioFeature] Start game playback session feature failed, ID=" + audioDeviceID);
                // Clearing the ID after a failed start stops OnHIDOpened from trying again for
                // this device.
                m_AudioDeviceID = "";
                return false;
            }

            return true;
        }

        public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            m_AudioDeviceID = "";
            m_GamePlaybackSessionFeature.Stop();
        }

        /// <summary>
        /// The provider is told first, if there is one, then each listener under the listener lock.
        /// </summary>
        private void OnPlaybackDeviceVolumeChanged(float value)
        {
            m_pBSProvider?.OnValueChanged(value);

            lock (m_NotifyListeners)
            {
                foreach (var listener in m_NotifyListeners)
                {
                    Log.Info($"Send to overlay render volume {value}");
                    listener.OnRenderVolumeChanged(m_ProviderType, value);
                }
            }
        }

        private void OnPlaybackDeviceStatusChanged(bool bMute)
        {
            lock (m_NotifyListeners)
            {
                foreach (var listener in m_NotifyListeners)
                {
                    // Mute is sent as the state's On flag, so On equal to true means muted.
                    listener.OnDeviceMuteStatusChanged(m_ProviderType, new HIDV3_STATE { On = bMute }, false);
                }
            }
        }

        /// <summary>
        /// With bAction false this only reports the current volume (when it can be read) and mute
        /// state. Otherwise the volume moves by value × 0.02 and is clamped to 0 to 1.
        /// </summary>
        public override void OnFeatureRouteAction(int value, bool bAction)
        {
            if (!bAction)
            {
                if (m_GamePlaybackSessionFeature.GetVolume(out var currentVolume))
                {
                    OnPlaybackDeviceVolumeChanged(currentVolume);
                }

                OnPlaybackDeviceStatusChanged(m_GamePlaybackSessionFeature.GetMute());
                return;
            }

            if (!IsDeviceReady(out var volume))
            {
                return;
            }

            // Example: volume 0.5 and value 3 give 0.56 and unmute; volume 0.03 and value -2 give
            // -0.01, which is clamped to 0 and mutes.
            var newVolume = volume + (value * VOLUME_STEP_PER_TICK);
            newVolume = Math.Clamp(newVolume, 0f, 1f);
            // Mute is set before the volume, and any result above zero clears mute, so stepping up
            // also unmutes.
            m_GamePlaybackSessionFeature.SetMute(newVolume == 0f);
            m_GamePlaybackSessionFeature.SetVolume(newVolume);
        }

        /// <summary>
        /// Needs the device to be open and its volume to be readable; volume is 0 whenever this
        /// returns false.
        /// </summary>
        private bool IsDeviceReady(out float volume)
        {
            volume = 0f;
            if (!m_GamePlaybackSessionFeature.IsDeviceOpened())
            {
                return false;
            }

            if (!m_GamePlaybackSessionFeature.GetVolume(out volume))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Starts the session object passed in on every connect and stops it on every disconnect. The
    /// session is supplied by the caller, so other features such as RenderVolumeFeature can hold
    /// the same instance.
    /// </summary>
    public class RenderDeviceFeature : IAudioFeature
    {
        private readonly RenderSessionFeature m_SessionFeature;
        private readonly bool m_bCreateSession;

        public RenderDeviceFeature(RenderSessionFeature renderSessionFeature, bool bCreateSession = false)
        {
            m_SessionFeature = renderSessionFeature;
            m_bCreateSession = bCreateSession;
        }

        public bool Register()
        {
            return true;
        }

        public void Unregister()
        {
        }

        public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            if (!m_SessionFeature.Start(audioDeviceID, m_bCreateSession))
            {
                Log.Error("[AudioFeature] Start render session feature failed, ID=" + audioDeviceID +
                    ", bCreateSession=" + m_bCreateSession);
                return false;
            }

            return true;
        }

        public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            m_SessionFeature.Stop();
        }
    }

    /// <summary>
    /// Capture counterpart of RenderDeviceFeature, driving the supplied capture session.
    /// </summary>
    public class CaptureDeviceFeature : IAudioFeature
    {
        private readonly CaptureSessionFeature m_SessionFeature;
        private readonly bool m_bCreateSession;

        public CaptureDeviceFeature(CaptureSessionFeature captureSessionFeature, bool bCreateSession = false)
        {
            m_SessionFeature = captureSessionFeature;
            m_bCreateSession = bCreateSession;
        }

        public bool Register()
        {
            return true;
        }

        public void Unregister()
        {
        }

        public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            if (!m_SessionFeature.Start(audioDeviceID, m_bCreateSession))
            {
                Log.Error("[AudioFeature] Start capture session feature failed, ID=" + audioDeviceID +
                    ", bCreateSession=" + m_bCreateSession);
                return false;
            }

            return true;
        }

        public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            m_SessionFeature.Stop();
        }
    }

    /// <summary>
    /// Attaches the listener to the session's volume notifications only while a device is
    /// connected; with a null listener every call does nothing. It does not start the session
    /// itself.
    /// </summary>
    public class RenderVolumeFeature : IAudioFeature
    {
        private readonly RenderSessionFeature m_SessionFeature;
        private readonly OnVolumeDelegate m_pListener;

        public RenderVolumeFeature(RenderSessionFeature renderSessionFeature, OnVolumeDelegate pListener = null)
        {
            m_SessionFeature = renderSessionFeature;
            m_pListener = pListener;
        }

        public bool Register()
        {
            return true;
        }

        public void Unregister()
        {
        }

        public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            if (m_pListener != null)
            {
                m_SessionFeature.RegisterVolumeNotification(m_pListener);
            }

            return true;
        }

        public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            if (m_pListener != null)
            {
                m_SessionFeature.UnregisterVolumeNotification(m_pListener);
            }
        }
    }

    /// <summary>
    /// Publishes each connect and disconnect as an AUDIO_DEVICE_PATH value to IPC clients. It does
    /// not filter events, so it announces whatever the parent passes on. The members are virtual so
    /// subclasses can add work around the notifications.
    /// </summary>
    public class DevicePathFeature<_Property, _PropertyService> : IAudioFeature
        where _Property : ClientBufferRPropManaged<AUDIO_DEVICE_PATH, _Property>
        where _PropertyService : ClientBufferRPropManaged<AUDIO_DEVICE_PATH, _Property>.BaseService, new()
    {
        private readonly ServiceIPC m_IPC;
        private readonly _PropertyService m_PropertyService;

        public DevicePathFeature(ServiceIPC ipc)
        {
            m_IPC = ipc;
            m_PropertyService = new _PropertyService();
        }

        public virtual bool Register()
        {
            // The property starts with the default AUDIO_DEVICE_PATH value until the first
            // connect.
            m_PropertyService.Register(m_IPC, null, default);
            return true;
        }

        public virtual void Unregister()
        {
            m_PropertyService.Unregister(m_IPC);
        }

        public virtual bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            m_PropertyService.Notify(new AUDIO_DEVICE_PATH()
            {
                bConnected = true,
                DevicePath = audioDeviceID
            });
            return true;
        }

        public virtual void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            m_PropertyService.Notify(new AUDIO_DEVICE_PATH()
            {
                bConnected = false,
                DevicePath = audioDeviceID
            });
        }
    }

    /// <summary>
    /// Besides publishing the path, keeps the RCDevice volume info in step with a game playback
    /// session this feature creates and owns.
    /// </summary>
    public class GameRenderDevicePathFeature : DevicePathFeature<GameRenderDeviceProp, GameRenderDeviceProp.Service>
    {
        private readonly RCDevice m_RCDevice;
        /// <summary>
        /// Converts the session's 0 to 1 volume to an integer by truncation: 0.37 gives 37 and
        /// 0.999 gives 99.
        /// </summary>
        private const int DEFAULT_VOLUME_SCALE = 100;

        protected readonly RenderSessionFeature m_GamePlaybackSessionFeature;

        public GameRenderDevicePathFeature(ServiceIPC ipc, RCDevice rcDevice) : base(ipc)
        {
            m_RCDevice = rcDevice;
            m_GamePlaybackSessionFeature = new RenderSessionFeature();
        }

        public override bool Register()
        {
            if (!base.Register())
            {
                return false;
            }

            // A new Volume object replaces any earlier one on each Register. The ??= lines that
            // follow create the IntValue objects only if that constructor left them null, then
            // reset them to 0 and hook RCDevice's local-change callbacks.
            m_RCDevice.DeviceInformation.VolumeInfo = new RCDevice.DeviceInfo.Volume();

            m_RCDevice.DeviceInformation.VolumeInfo.Status ??= new RCDevice.DeviceInfo.IntValue(m_RCDevice.GetMessageOwner());
            m_RCDevice.DeviceInformation.VolumeInfo.Status.Value = 0;
            m_RCDevice.DeviceInformation.VolumeInfo.Status.OnLocalValueChanged = m_RCDevice.OnLocalVolumeStatusChanged;

            m_RCDevice.DeviceInformation.VolumeInfo.Value ??= new RCDevice.DeviceInfo.IntValue(m_RCDevice.GetMessageOwner());
            m_RCDevice.DeviceInformation.VolumeInfo.Value.Value = 0;
            m_RCDevice.DeviceInformation.VolumeInfo.Value.OnLocalValueChanged = m_RCDevice.OnLocalVolumeValueChanged;

            // The session callbacks are registered only after VolumeInfo exists, so the first
            // callback has a target.
            m_GamePlaybackSessionFeature.RegisterVolumeNotification(OnPlaybackDeviceVolumeChanged);
            m_GamePlaybackSessionFeature.RegisterMuteNotification(OnPlaybackDeviceMuteChanged);
            return true;
        }

        /// <summary>
        /// Callbacks are removed before VolumeInfo is destroyed and cleared, and the base property
        /// is unregistered last, reversing Register.
        /// </summary>
        public override void Unregister()
        {
            m_GamePlaybackSessionFeature.UnregisterMuteNotification(OnPlaybackDeviceMuteChanged);
            m_GamePlaybackSessionFeature.UnregisterVolumeNotification(OnPlaybackDeviceVolumeChanged);

            m_RCDevice.DeviceInformation.VolumeInfo?.Destroy();
            m_RCDevice.DeviceInformation.VolumeInfo = null;

            base.Unregister();
        }

        public override bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            // The path is announced first, and the base return value is ignored. Capture
            // connections only announce the path.
            base.OnAudioDeviceConnected(audioDeviceID, mediaInterface, bCapture);

            if (!bCapture)
            {
                if (!m_GamePlaybackSessionFeature.Start(audioDeviceID, true))
                {
                    Log.Error("Start game playback session feature failed, ID=" + audioDeviceID);
                    // On session failure the path is withdrawn by a disconnected notification
                    // before false is returned.
                    base.OnAudioDeviceDisconnected(audioDeviceID, bCapture);
                    return false;
                }
            }

            return true;
        }

        public override void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            // The session is stopped before the base announces the disconnect, reversing the
            // connect order.
            if (!bCapture)
            {
                m_GamePlaybackSessionFeature.Stop();
            }

            base.OnAudioDeviceDisconnected(audioDeviceID, bCapture);
        }

        private void OnPlaybackDeviceVolumeChanged(float value)
        {
            // The null checks make callbacks arriving after Unregister, when VolumeInfo is null,
            // do nothing.
            m_RCDevice.DeviceInformation.VolumeInfo?.Value?.LocalValueChanged((int)(value * DEFAULT_VOLUME_SCALE));
        }

        private void OnPlaybackDeviceMuteChanged(bool bMute)
        {
            // Status carries the inverse of mute, so it reflects whether sound is on.
            m_RCDevice.DeviceInformation.VolumeInfo?.Status?.LocalValueChanged(BYTE.Convert(!bMute));
        }
    }

    public class ChatRenderDevicePathFeature : DevicePathFeature<ChatRenderDeviceProp, ChatRenderDeviceProp.Service>
    {
        public ChatRenderDevicePathFeature(ServiceIPC ipc) : base(ipc)
        {
        }
    }

    public class CaptureDevicePathFeature : DevicePathFeature<ChatCaptureDeviceProp, ChatCaptureDeviceProp.Service>
    {
        public CaptureDevicePathFeature(ServiceIPC ipc) : base(ipc)
        {
        }
    }

    /// <summary>
    /// Adapter from the connect interface to QEService.Feature.AEMicDSPFeature. The full name is
    /// needed because inside this nested class the short name refers to the class itself.
    /// </summary>
    public class AEMicDSPFeature : IAudioFeature
    {
        private readonly IProfile m_profile;
        private readonly MessageOwner m_messageOwner;
        private readonly ServiceIPC m_IPC;
        private readonly QESE.SEService m_Service;
        private readonly CaptureSessionFeature m_CaptureSerssionFeature;
        private readonly int m_DSPFlags;
        private readonly MIC_DSP m_DSPInfo;
        private readonly bool m_bAINR;
        private readonly RCDevice m_RcDevice;
        protected readonly QEService.Feature.AEMicDSPFeature m_AEMicDSPFeature;

        /// <summary>
        /// dspInfo, bAINR and pRcDevice are optional and are passed unchanged to the inner
        /// feature's Register.
        /// </summary>
        public AEMicDSPFeature(IProfile profile, MessageOwner messageOwner, ServiceIPC ipc,
            QESE.SEService seService, CaptureSessionFeature captureSerssionFeature, int dspFlags,
            MIC_DSP dspInfo = default, bool bAINR = false, RCDevice pRcDevice = null)
        {
            m_profile = profile;
            m_messageOwner = messageOwner;
            m_IPC = ipc;
            m_Service = seService;
            m_CaptureSerssionFeature = captureSerssionFeature;
            m_DSPFlags = dspFlags;
            m_DSPInfo = dspInfo;
            m_bAINR = bAINR;
            m_RcDevice = pRcDevice;
            m_AEMicDSPFeature = new QEService.Feature.AEMicDSPFeature();
        }

        public bool Register()
        {
            m_AEMicDSPFeature.Register(m_IPC, m_profile, m_messageOwner, m_CaptureSerssionFeature, m_DSPFlags,
                m_DSPInfo, m_bAINR, m_RcDevice);
            return true;
        }

        public void Unregister()
        {
            m_AEMicDSPFeature.Unregister(m_IPC);
        }

        public void OnProfileStarted()
        {
            // Forwards the profile start to the inner feature as OnReady.
            m_AEMicDSPFeature.OnReady();
        }

        public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            // Starts on every connect it receives, without filtering by interface or direction.
            if (!m_AEMicDSPFeature.Start(m_Service))
            {
                Log.Error("[AudioFeature] Start AEMicDSP feature failed, ID=" + audioDeviceID);
                return false;
            }

            return true;
        }

        public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            m_AEMicDSPFeature.Stop();
        }
    }

    /// <summary>
    /// Records the render device ID for the target media interface and, when the product reports
    /// ready, makes that device the default communication device through DefaultDeviceFeature.
    /// </summary>
    public class GameDefaultDeviceFeature : IAudioFeature
    {
        private readonly uint m_TargetMediaInterface;
        private readonly DefaultDeviceFeature m_ChatDefaultFeature;
        private string m_ChatRenderID;

        public GameDefaultDeviceFeature(uint targetMediaInterface)
        {
            m_TargetMediaInterface = targetMediaInterface;
            m_ChatDefaultFeature = new DefaultDeviceFeature();
            m_ChatRenderID = "";
        }

        public bool Register()
        {
            return true;
        }

        public void Unregister()
        {
        }

        /// <summary>
        /// QE.Verify checks the precondition that a render device ID was recorded. The default
        /// device is set only if that feature is not already started.
        /// </summary>
        public void OnProductReady()
        {
            QE.Verify(!string.IsNullOrEmpty(m_ChatRenderID));
            if (!m_ChatDefaultFeature.IsStarted())
            {
                Log.Info("Set chat device to default comulication device");
                if (!m_ChatDefaultFeature.Start(m_ChatRenderID, QEDefaultDeviceType.QE_COMULICATION))
                {
                    Log.Error("Set default device failed.");
                }
            }
        }

        public bool OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            // Capture events and other interfaces are ignored, and the method always returns true,
            // so it never causes a rollback. A later matching connection overwrites the ID.
            if (m_TargetMediaInterface == mediaInterface && !bCapture)
            {
                m_ChatRenderID = audioDeviceID;
            }

            return true;
        }

        public void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            // Matched by ID only. The default-device feature is stopped and the ID cleared, so the
            // next OnProductReady needs a new connection.
            if (m_ChatRenderID == audioDeviceID)
            {
                m_ChatDefaultFeature.Stop();
                m_ChatRenderID = "";
            }
        }
    }

    /// <summary>
    /// Not driven by connect events: Ready and NotReady set the client-side property to the given
    /// path with the connected flag true or false.
    /// </summary>
    public class CalibrationDevice<_Property, _PropertyService> : QECommon.Feature.IFeature
        where _Property : ClientListenedCPPropManaged<AUDIO_DEVICE_PATH, _Property>
        where _PropertyService : ClientListenedCPPropManaged<AUDIO_DEVICE_PATH, _Property>.BaseService, new()
    {
        private readonly ServiceIPC m_IPC;
        private readonly _PropertyService m_PropertyService;

        public CalibrationDevice(ServiceIPC ipc)
        {
            m_IPC = ipc;
            m_PropertyService = new _PropertyService();
        }

        public bool Register()
        {
            m_PropertyService.Register(m_IPC);
            return true;
        }

        public void Unregister()
        {
            // Unregister takes no IPC argument, unlike Register.
            m_PropertyService.Unregister();
        }

        public void Ready(string devicePath)
        {
            m_PropertyService.Set(new AUDIO_DEVICE_PATH()
            {
                bConnected = true,
                DevicePath = devicePath
            });
        }

        public void NotReady(string devicePath)
        {
            m_PropertyService.Set(new AUDIO_DEVICE_PATH()
            {
                bConnected = false,
                DevicePath = devicePath
            });
        }
    }

    /// <summary>
    /// Binds the calibration device to the render calibration property.
    /// </summary>
    public class CalibrationRenderDevice : CalibrationDevice<CalibrationRenderDeviceProp,
        CalibrationRenderDeviceProp.Service>
    {
        public CalibrationRenderDevice(ServiceIPC ipc) : base(ipc)
        {
        }
    }

    /// <summary>
    /// Binds the calibration device to the capture calibration property.
    /// </summary>
    public class CalibrationCaptureDevice : CalibrationDevice<CalibrationCaptureDeviceProp,
        CalibrationCaptureDeviceProp.Service>
    {
        public CalibrationCaptureDevice(ServiceIPC ipc) : base(ipc)
        {
        }
    }
}
