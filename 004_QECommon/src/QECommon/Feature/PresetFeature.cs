/*
 * Shares named presets of a marshalable value type between a service and its clients over IPC. On
 * the service side, BaseService keeps the preset list and the current preset name in profile
 * properties and mirrors both into IPC buffers that clients read. It routes client commands (copy,
 * remove, update, switch, reset, rename) to abstract handlers that subclasses implement. It also
 * keeps a separate action-info list in the profile. On the client side, BaseClient turns method
 * calls into command property writes and forwards buffer changes to its listener. Call Register
 * before OnReady or any command, and Unregister to undo it.
 */
using QEDebug;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
namespace QECommon.Feature
{
    /// <summary>
    /// Each IPC property type parameter is tied to its payload type: the preset list, the current
    /// name, or a command payload. This lets the nested service and client classes name matching
    /// property types.
    /// </summary>
    abstract internal class PresetFeature<_ValueType,
                _PresetsProp,
                _CurrentPresetProp,
                _CopyPresetProp,
                _RemovePresetProp,
                _UpdatePresetProp,
                _SwitchPresetProp,
                _ResetPresetProp,
                _RenamePresetProp> where _ValueType : struct, ICustomMarshalType<_ValueType>
                                   where _PresetsProp : ClientBufferListRPropManaged<_ValueType, _PresetsProp>
                                   where _CurrentPresetProp : ClientBufferRPropManaged<STRING, _CurrentPresetProp>
                                   where _CopyPresetProp : ServiceListenedCPPropManaged<PRESET_COPY<_ValueType>, _CopyPresetProp>
                                   where _RemovePresetProp : ServiceListenedCPPropManaged<STRING, _RemovePresetProp>
                                   where _UpdatePresetProp : ServiceListenedCPPropManaged<_ValueType, _UpdatePresetProp>
                                   where _SwitchPresetProp : ServiceListenedCPPropManaged<STRING, _SwitchPresetProp>
                                   where _ResetPresetProp : ServiceListenedCPPropManaged<STRING, _ResetPresetProp>
                                   where _RenamePresetProp : ServiceListenedCPPropManaged<PRESET_RENAME, _RenamePresetProp>
    {
        /// <summary>
        /// Serializes the value to JSON for the log and passes the caller's line number along, so
        /// the log entry points at the caller and not at this helper.
        /// </summary>
        static protected void PrintValue<T>(string title, in T value, [CallerLineNumber] uint line = 0) where T : struct { Log.Info($"[{title}] {JsonSerializer.Serialize(value)}", line: line); }
        #region 对外定义结构和接口
        /// <summary>
        /// Optional callbacks for in-process observers of the service. Every call site here invokes
        /// them through null-conditional access, so any field may be left unset.
        /// </summary>
        public struct LISTENER
        {
            public OnProfilePropertyChanged<STRING> OnCurrentPresetChanged;
            public OnProfilePropertyChanged<_ValueType[]> OnPresetsChanged;
            public CommandListened<_ValueType> OnCurrentPresetDataChanged;
            public OnSwitchPresetCommand OnSwitchPreset;
            public CommandListened<STRING> OnAddPreset;
            public CommandListened<STRING> OnSavePreset;
            public CommandListened<PRESET_COPY<_ValueType>> OnCopyPreset;
            public CommandListened<STRING> OnRemovePreset;
            public ResetCommandListened OnResetPreset;
            public CommandListened<PRESET_RENAME> OnRenamePreset;
        }
        public delegate void OnSwitchPresetCommand(in STRING source, in STRING dest);
        /// <summary>
        /// Reset callback signature; callers that omit the reset type get PresetResetType.DEFAULT.
        /// </summary>
        public delegate void ResetCommandListened(string name, PresetResetType type = PresetResetType.DEFAULT);


        /// <summary>
        /// Each profile property and IPC service property is built at field initialisation through
        /// the new() constraints. Register then binds them all to a concrete profile and IPC
        /// channel.
        /// </summary>
        abstract public class BaseService<_PresetsPropService,
                                      _CurrentPresetPropService,
                                      _CopyPresetPropService,
                                      _RemovePresetPropService,
                                      _UpdatePresetPropService,
                                      _SwitchPresetPropService,
                                      _ResetPresetPropService,
                                      _RenamePresetPropService,
                                      _PresetsProf,
                                      _CurrentProf,
                                      _ActionInfoProf>

            where _PresetsPropService : ClientBufferListRPropManaged<_ValueType, _PresetsProp>.BaseService, new()
            where _CurrentPresetPropService : ClientBufferRPropManaged<STRING, _CurrentPresetProp>.BaseService, new()
            where _CopyPresetPropService : ServiceListenedCPPropManaged<PRESET_COPY<_ValueType>, _CopyPresetProp>.BaseService, new()
            where _RemovePresetPropService : ServiceListenedCPPropManaged<STRING, _RemovePresetProp>.BaseService, new()
            where _UpdatePresetPropService : ServiceListenedCPPropManaged<_ValueType, _UpdatePresetProp>.BaseService, new()
            where _SwitchPresetPropService : ServiceListenedCPPropManaged<STRING, _SwitchPresetProp>.BaseService, new()
            where _ResetPresetPropService : ServiceListenedCPPropManaged<STRING, _ResetPresetProp>.BaseService, new()
            where _RenamePresetPropService : ServiceListenedCPPropManaged<PRESET_RENAME, _RenamePresetProp>.BaseService, new()
            where _PresetsProf : ProfileProperty<_ValueType[]>, new()
            where _CurrentProf : ProfileProperty<STRING>, new()
            where _ActionInfoProf : ProfileProperty<PROFILE_ACTION_ITEM_INFO[]>, new()

        {
            // Profile properties hold the stored state. The service properties below publish that
            // state to clients or receive client commands.
            readonly protected _PresetsProf m_PresetsProf = new();
            readonly protected _CurrentProf m_CurrentProf = new();
            readonly protected _PresetsPropService m_PresetsProp = new();
            readonly protected _ActionInfoProf m_ActionInfoProf = new();
            readonly protected _CurrentPresetPropService m_CurrentPresetProp = new();
            readonly protected _CopyPresetPropService m_CopyPresetProp = new();
            readonly protected _RemovePresetPropService m_RemovePresetProp = new();
            readonly protected _UpdatePresetPropService m_UpdatePresetProp = new();
            readonly protected _SwitchPresetPropService m_SwitchPresetProp = new();
            readonly protected _ResetPresetPropService m_ResetPresetProp = new();
            readonly protected _RenamePresetPropService m_RenamePresetProp = new();

            // Byte budget for names, measured in DEFAULT_ENCODING. In UTF-8, 32 bytes hold 32
            // ASCII characters but only 10 three-byte CJK characters.
            readonly protected int MAX_NAME_BYTE = 32;
            readonly protected Encoding DEFAULT_ENCODING = Encoding.UTF8;

            // Empty until Register runs. Register verifies it is still empty, so a second Register
            // without an Unregister fails the check.
            protected _ValueType[] m_DefaultPresets = [];
            // Fallback current name, used when no presets are stored. Unregister does not clear
            // it; the next Register overwrites it.
            protected STRING m_DefaultPreset = new("");

            // 监听器
            protected LISTENER? m_pListener = null;
            protected IProfile? m_pProfile = null;
            abstract public void Reset(bool bApplyToDevice = false);
            // Returns true when the given list must be replaced and supplies the replacement in
            // resetPresets. The private overload below writes that replacement to the profile.
            abstract protected bool VerifyPreset(in _ValueType[] presets, out _ValueType[] resetPresets);
            abstract protected void OnCopyPreset(in PRESET_COPY<_ValueType> value);
            abstract protected void OnRemovePreset(in STRING value);
            abstract protected void OnUpdatePreset(in _ValueType value);
            abstract protected void OnReplacePreset(in STRING oldName, _ValueType value);
            abstract protected void OnSwitchPreset(in STRING value);
            abstract protected void OnResetPreset(in STRING value);
            abstract protected void OnRenamePreset(in PRESET_RENAME value);
            abstract public _ValueType GetCurrenPreset();
            abstract public _ValueType? GetPresetDataByName(string name);
            // Lets a subclass correct the stored current name; it is called before the current
            // name is published.
            abstract protected void AdjustCurrentPreset();
            #endregion

            #region 服务端基础实现

            // The three checks require a fresh or unregistered instance. The current name and the
            // preset list each get a profile property with a change callback plus an IPC buffer
            // seeded with defaults. The command properties come last, each bound to its abstract
            // handler.
            virtual public void Register(ServiceIPC ipc, IProfile profile, MessageOwner pMessageOwner, _ValueType[] defaultPresets, in STRING defaultPreset, LISTENER? pListener)
            {
                QE.Verify(m_DefaultPresets.Length == 0);
                QE.Verify(!m_pListener.HasValue);
                QE.Verify(m_pProfile == null);
                m_pProfile = profile;
                m_pListener = pListener;
                m_DefaultPresets = defaultPresets;
                m_DefaultPreset = defaultPreset;

                // 注册Profile
                m_CurrentProf.Register(profile, defaultPreset, OnProfileCurrentChanged, false, pMessageOwner, ShouldForceNotifyPresetsChanged());
                // Seeds the current-name buffer with the default name until OnReady publishes the
                // stored value.
                m_CurrentPresetProp.Register(ipc, null, defaultPreset);

                m_PresetsProf.Register(profile, defaultPresets, OnProfilePresetsChanged, true, pMessageOwner, ShouldForceNotifyPresetsChanged());
                m_PresetsProp.Register(ipc, null);

                // The action-info list starts empty and has no change callback, so its changes are
                // not published from here.
                m_ActionInfoProf.Register(profile, System.Array.Empty<PROFILE_ACTION_ITEM_INFO>(), null, true, pMessageOwner, false);

                // 注册Event
                m_CopyPresetProp.Register(ipc, OnCopyPreset);
                m_RemovePresetProp.Register(ipc, OnRemovePreset);
                m_UpdatePresetProp.Register(ipc, OnUpdatePreset);
                m_SwitchPresetProp.Register(ipc, OnSwitchPreset);
                m_ResetPresetProp.Register(ipc, OnResetPreset);
                m_RenamePresetProp.Register(ipc, OnRenamePreset);
            }

            // Releases in the reverse order of Register, commands first, then clears the fields
            // that Register checks, so the instance can be registered again.
            virtual public void Unregister(ServiceIPC ipc)
            {
                m_RenamePresetProp.Unregister(ipc);
                m_ResetPresetProp.Unregister(ipc);
                m_SwitchPresetProp.Unregister(ipc);
                m_UpdatePresetProp.Unregister(ipc);
                m_RemovePresetProp.Unregister(ipc);
                m_CopyPresetProp.Unregister(ipc);

                m_ActionInfoProf.Unregister();

                m_PresetsProp.Unregister(ipc);
                m_PresetsProf.Unregister();

                m_CurrentPresetProp.Unregister(ipc);
                m_CurrentProf.Unregister();

                m_DefaultPresets = [];
                m_pListener = null;
                m_pProfile = null;
            }

            // Reads the stored list and passes it to VerifyPreset, which may rewrite it. If the
            // stored list was empty, it also resets the current name to the default. It then
            // publishes both values to IPC clients and the local listener.
            virtual public void OnReady()
            {
                var presets = m_PresetsProf.Get();
                VerifyPreset(in presets);

                var current = m_CurrentProf.Get();
                // The emptiness check uses the list read before verification, not any replacement
                // that VerifyPreset stored.
                if (presets.Length == 0)
                {
                    current = m_DefaultPreset;
                    m_CurrentProf.Set(current);
                }

                //	Notify
                {
                    // Re-read because VerifyPreset may have just replaced the stored list.
                    presets = m_PresetsProf.Get();
                    m_CurrentPresetProp.Notify(current);
                    m_PresetsProp.Notify(presets);
                    m_pListener?.OnCurrentPresetChanged?.Invoke(current);
                    m_pListener?.OnPresetsChanged?.Invoke(presets);
                }
            }

            // An empty list restores the default list under the default name. Either way, the
            // switch handler then runs with the given name.
            public void Update(in _ValueType[] presets, in STRING name)
            {
                if (presets.Length == 0)
                {
                    UpdatePreset(m_DefaultPresets, m_DefaultPreset);
                }
                else
                {
                    // The given list only passes through VerifyPreset, which writes to the profile
                    // only when it returns a replacement. The list read back from the profile is
                    // what gets published, under the given name.
                    VerifyPreset(in presets);
                    var tmp = m_PresetsProf.Get();
                    UpdatePreset(in tmp, in name);
                }

                OnSwitchPreset(name);
            }

            // Publishes the value re-read after AdjustCurrentPreset, not the incoming parameter,
            // so any correction the subclass makes reaches clients and listeners. The current
            // preset's data is then reported too.
            virtual protected void OnProfileCurrentChanged(in STRING current)
            {
                AdjustCurrentPreset();
                m_CurrentPresetProp.Notify(m_CurrentProf.Get());
                m_pListener?.OnCurrentPresetChanged?.Invoke(m_CurrentProf.Get());
                m_pListener?.OnCurrentPresetDataChanged?.Invoke(GetCurrenPreset());
            }

            // Looks up the current preset's data before and after publishing the new list. It
            // raises the data-changed callback only when both lookups find the preset and the
            // values differ under the value type's Equals.
            virtual protected void OnProfilePresetsChanged(in _ValueType[] values)
            {
                var current = m_CurrentProf.Get();
                // The two lookups are separated by the notify calls, so they can only differ if
                // GetPresetDataByName reads state those calls update.
                var beforeData = GetPresetDataByName(current.Name);
                m_PresetsProp.Notify(values);
                m_pListener?.OnPresetsChanged?.Invoke(values);
                var afterData = GetPresetDataByName(current.Name);
                // If the current preset is missing from either lookup, no data-changed callback is
                // raised, even if the preset's contents changed.
                if (beforeData != null && afterData != null && !beforeData.Equals(afterData))
                {
                    m_pListener?.OnCurrentPresetDataChanged?.Invoke(afterData.Value);
                }
            }

            // Writes the name, then the list, to the profile, publishing each to IPC right after
            // it is stored. Local listeners hear about both only after both are published.
            protected void UpdatePreset(in _ValueType[] presets, in STRING name)
            {
                m_CurrentProf.Set(name);
                m_CurrentPresetProp.Notify(name);

                m_PresetsProf.Set(presets);
                m_PresetsProp.Notify(presets);

                m_pListener?.OnCurrentPresetChanged?.Invoke(name);
                m_pListener?.OnPresetsChanged?.Invoke(presets);
            }

            // Renames the first ADD entry with the same ID, keeping its ID and action and
            // refreshing its time. If nothing matches, nothing is written.
            protected void RenameActionInfoProfile(PROFILE_ACTION_ITEM_INFO info)
            {
                var curInfos = m_ActionInfoProf.Get().ToList();
                for (int i = 0; i < curInfos.Count; ++i)
                {
                    if (curInfos[i].ID == info.ID && curInfos[i].Action == ProfileActionType.ADD)
                    {
                        // The entry is rebuilt and stored back into the list because changing a
                        // copied element would not change the list.
                        curInfos[i] = new PROFILE_ACTION_ITEM_INFO
                        {
                            ID = curInfos[i].ID,
                            Name = info.Name,
                            Action = curInfos[i].Action,
                            Time = UtilTime.GetLoaclTime()
                        };
                        m_ActionInfoProf.Set(curInfos.ToArray());
                        return;
                    }
                }
            }
            // Stamps the entry with the local time and replaces every existing entry with the same
            // ID, whatever its action. For example, adding X to [X, Y] gives [Y, X].
            protected void AddActionInfoProfile(PROFILE_ACTION_ITEM_INFO info)
            {
                info.Time = UtilTime.GetLoaclTime();
                var preInfo = m_ActionInfoProf.Get().ToList();
                if (preInfo.Any((d) => d.ID == info.ID))
                {
                    Log.Warning($"Already exist same action info.");
                    preInfo = preInfo.Where((d) => d.ID != info.ID).ToList();
                }
                preInfo.Add(info);
                m_ActionInfoProf.Set(preInfo.ToArray());
            }
            // Drops every ADD entry with the given ID and reports whether any existed. The list is
            // written back even when nothing was removed.
            protected bool RemoveLocalAddActionProfile(string id)
            {
                var curInfos = m_ActionInfoProf.Get().ToList();
                var newInfos = new List<PROFILE_ACTION_ITEM_INFO>();
                bool RetVal = false;
                for (int i = 0; i < curInfos.Count; ++i)
                {
                    if (curInfos[i].ID == id && curInfos[i].Action == ProfileActionType.ADD)
                    {
                        RetVal = true;
                        continue;
                    }
                    newInfos.Add(curInfos[i]);
                }
                m_ActionInfoProf.Set(newInfos.ToArray());

                return RetVal;
            }
            #endregion

            // Stores the replacement list only when the subclass asks for one; otherwise the
            // profile is left as it is.
            private void VerifyPreset(in _ValueType[] presets)
            {
                if (VerifyPreset(in presets, out var resetPresets))
                {
                    m_PresetsProf.Set(resetPresets);
                }
            }

            #region 图像设置配置处理

            // The local counterpart of a client switch command; it runs the same handler directly,
            // without IPC.
            protected void SwitchPreset(in string name)
            {
                var sName = new STRING(name);
                OnSwitchPreset(in sName);
            }

            // Resets the named preset, then switches to it, so the reset preset also becomes the
            // current one.
            protected void ResetPreset(string name)
            {
                var sName = new STRING(name);
                OnResetPreset(in sName);
                OnSwitchPreset(in sName);
            }

            // Sets only Data, leaving SourceName at its default, and goes through the same handler
            // as a client copy command.
            protected void AddPreset(in _ValueType value)
            {
                var copy = new PRESET_COPY<_ValueType>() { Data = value };
                OnCopyPreset(in copy);
            }

            protected void UpdatePreset(in _ValueType value)
            {
                OnUpdatePreset(value);
            }

            protected void ReplacePreset(in string oldName, in _ValueType value)
            {
                var sName = new STRING(oldName);
                OnReplacePreset(in sName, value);
            }

            // Republishes the stored name and list without writing to the profile. The list is
            // copied with ToArray before it is passed on.
            protected void Refresh()
            {
                m_CurrentPresetProp.Notify(m_CurrentProf.Get());
                m_PresetsProp.Notify(m_PresetsProf.Get().ToArray());
            }

            // Truncates the name to the byte budget and returns it if unused. Otherwise it appends
            // _1, _2, and so on until the candidate is free under List.Contains's exact string
            // match. For example, with maxBytes 8 and "abcdefgh" taken, "abcdefgh_1" is 10 bytes,
            // so the base is cut to 6 bytes and the result is "abcdef_1".
            protected string GetUniqueName(string name,
                                           int maxBytes,
                                           in Encoding encoding,
                                           in List<string> existNames)
            {
                string current = TruncateToMaxBytes(name, maxBytes, in encoding);
                if (!existNames.Contains(current))
                    return current;

                int suffix = 0;
                string candidate;

                do
                {
                    suffix++;
                    candidate = $"{current}_{suffix}";

                    if (encoding.GetByteCount(candidate) > maxBytes)
                    {
                        int overhead = suffix.ToString().Length + 1; // "_999"
                        // The overhead is counted in characters. That equals bytes here because
                        // digits and the underscore take one byte each in encodings such as UTF-8.
                        int safeBase = maxBytes - overhead;

                        // The shortened base is kept for later suffixes. At suffix 10 the overhead
                        // grows to 3 and the base shrinks again, for example to "abcde_10".
                        current = TruncateToMaxBytes(current, safeBase, in encoding);
                        candidate = $"{current}_{suffix}";
                    }

                } while (existNames.Contains(candidate));

                return candidate;
            }


            // Returns the longest prefix that fits in maxBytes. Null or empty input and a
            // non-positive budget both give an empty string. Whole surrogate pairs are kept or
            // dropped together, so a character is never split; for example, "日本語" (9 UTF-8 bytes)
            // with a budget of 7 becomes "日本" (6 bytes).
            protected string TruncateToMaxBytes(string str,
                                                int maxBytes,
                                                in Encoding encoding)
            {
                if (string.IsNullOrEmpty(str))
                    return string.Empty;

                if (maxBytes <= 0)
                    return string.Empty;

                if (encoding.GetByteCount(str) <= maxBytes)
                    return str;

                // 逐字符增量统计 byte 数
                int byteCount = 0;
                int charIndex = 0;

                // The encoder measures one character or surrogate pair at a time. flush: true
                // makes each measurement complete on its own, without state carried over from the
                // previous piece.
                var encoder = encoding.GetEncoder();

                while (charIndex < str.Length)
                {
                    // A lone surrogate that is not part of a valid pair is measured as a single
                    // char.
                    int len = char.IsSurrogatePair(str, charIndex) ? 2 : 1;
                    int charBytes = encoder.GetByteCount(
                        str.ToCharArray(charIndex, len),
                        0,
                        len,
                        flush: true);

                    if (byteCount + charBytes > maxBytes)
                        break;

                    byteCount += charBytes;
                    charIndex += len;
                }

                return str.Substring(0, charIndex);
            }

            // The default of true is passed as the last argument of both the current-name and
            // preset-list profile registrations. Subclasses can override it.
            virtual protected bool ShouldForceNotifyPresetsChanged()
            {
                return true;
            }
            #endregion
        }

        /// <summary>
        /// Receives current-name and preset-list changes through the two listened interfaces and
        /// forwards them to the listener it was constructed with. The command methods write to
        /// command properties on the IPC channel and require Register to have run.
        /// </summary>
        abstract public class BaseClient<_PresetsPropClient,
                                      _CurrentPresetPropClient,
                                      _CopyPresetPropClient,
                                      _RemovePresetPropClient,
                                      _UpdatePresetPropClient,
                                      _SwitchPresetPropClient,
                                      _ResetPresetPropClient,
                                      _RenamePresetPropClient,
                                      _Listener>
            : IPropListListened<_PresetsProp, _ValueType>,
              IPropListened<_CurrentPresetProp, STRING>

            where _PresetsPropClient : ClientBufferListRPropManaged<_ValueType, _PresetsProp>.BaseClient, new()
            where _CurrentPresetPropClient : ClientBufferRPropManaged<STRING, _CurrentPresetProp>.BaseClient, new()
            where _CopyPresetPropClient : ServiceListenedCPPropManaged<PRESET_COPY<_ValueType>, _CopyPresetProp>.BaseClient, new()
            where _RemovePresetPropClient : ServiceListenedCPPropManaged<STRING, _RemovePresetProp>.BaseClient, new()
            where _UpdatePresetPropClient : ServiceListenedCPPropManaged<_ValueType, _UpdatePresetProp>.BaseClient, new()
            where _SwitchPresetPropClient : ServiceListenedCPPropManaged<STRING, _SwitchPresetProp>.BaseClient, new()
            where _ResetPresetPropClient : ServiceListenedCPPropManaged<STRING, _ResetPresetProp>.BaseClient, new()
            where _RenamePresetPropClient : ServiceListenedCPPropManaged<PRESET_RENAME, _RenamePresetProp>.BaseClient, new()

        {
            #region 客户端定义~~实现

            readonly private _PresetsPropClient m_PresetsProp;
            readonly private _CurrentPresetPropClient m_CurrentPresetProp;
            readonly private _CopyPresetPropClient m_CopyPresetProp;
            readonly private _RemovePresetPropClient m_RemovePresetProp;
            readonly private _UpdatePresetPropClient m_UpdatePresetProp;
            readonly private _SwitchPresetPropClient m_SwitchPresetProp;
            readonly private _ResetPresetPropClient m_ResetPresetProp;
            readonly private _RenamePresetPropClient m_RenamePresetProp;

            protected ClientIPC? m_pIPC;

            // Set only by the constructor. The forwarding callbacks below rely on it.
            readonly private IPresetFeatureClientListend<_Listener, _ValueType> m_Listener = null!;

            protected BaseClient(IPresetFeatureClientListend<_Listener, _ValueType> listener)
            {
                m_PresetsProp = new();
                m_CurrentPresetProp = new();
                m_CopyPresetProp = new();
                m_RemovePresetProp = new();
                m_UpdatePresetProp = new();
                m_SwitchPresetProp = new();
                m_ResetPresetProp = new();
                m_RenamePresetProp = new();
                m_Listener = listener;
            }

            // Only the two state buffers are subscribed, with this instance as the receiver. The
            // command properties need no subscription, because each Set call passes the IPC
            // channel directly.
            virtual public void Register(ClientIPC ipc)
            {
                QE.Verify(m_pIPC == null);
                m_pIPC = ipc;
                m_CurrentPresetProp.Subscribe(ipc, this);
                m_PresetsProp.Subscribe(ipc, this);
            }

            // Does nothing if not registered. Otherwise it unsubscribes in the reverse order of
            // Register and clears the channel, so Register may be called again.
            virtual public void Unregister()
            {
                if (m_pIPC != null)
                {
                    m_PresetsProp.Unsubscribe(m_pIPC);
                    m_CurrentPresetProp.Unsubscribe(m_pIPC);
                    m_pIPC = null;
                }
            }

            // Each command method checks that a channel is registered and that its strings are
            // non-null. It then wraps its arguments in the command payload and writes it to the
            // matching command property.
            public void CopyPreset(string sourceName, in _ValueType data)
            {
                QE.Verify(m_pIPC != null);
                QE.Verify(sourceName != null);
                var copy = new PRESET_COPY<_ValueType> { SourceName = sourceName, Data = data };
                m_CopyPresetProp.Set(m_pIPC, in copy);
            }

            public void RemovePreset(in string name)
            {
                QE.Verify(m_pIPC != null);
                QE.Verify(name != null);
                var thiz = new STRING(name);
                m_RemovePresetProp.Set(m_pIPC, in thiz);
            }

            public void UpdatePreset(in _ValueType data)
            {
                QE.Verify(m_pIPC != null);
                m_UpdatePresetProp.Set(m_pIPC, data);
            }

            public void SwitchPreset(in string name)
            {
                QE.Verify(m_pIPC != null);
                QE.Verify(name != null);
                var thiz = new STRING(name);
                m_SwitchPresetProp.Set(m_pIPC, in thiz);
            }

            public void ResetPreset(in string name)
            {
                QE.Verify(m_pIPC != null);
                QE.Verify(name != null);
                var thiz = new STRING(name);
                m_ResetPresetProp.Set(m_pIPC, in thiz);
            }

            public void RenamePreset(in string sourceName, in string destName)
            {
                QE.Verify(m_pIPC != null);
                QE.Verify(sourceName != null);
                QE.Verify(destName != null);
                var thiz = new PRESET_RENAME { SourceName = sourceName, DestName = destName };
                m_RenamePresetProp.Set(m_pIPC, in thiz);
            }

            #endregion

            #region 实现PropListListened

            // Explicit implementation: forwards each preset-list change from the service's buffer
            // straight to the listener.
            void IPropListListened<_PresetsProp, _ValueType>.OnChanged(in _ValueType[] valueList)
            {
                m_Listener.OnPresetsChanged(valueList);
            }
            #endregion

            #region 实现PropListened
            // Explicit implementation: forwards each current-name change to the listener, passing
            // the value by reference.
            void IPropListened<_CurrentPresetProp, STRING>.OnChanged(in STRING value)
            {
                m_Listener.OnCurrentPresetChanged(in value);
            }
            #endregion
        }
    }
}
