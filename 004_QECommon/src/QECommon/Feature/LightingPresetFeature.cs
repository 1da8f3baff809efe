/*
 * Keeps the lighting preset list and the current preset name in two places and in step: the
 * profile properties m_PresetsProf and m_CurrentProf, and the client buffers m_PresetsProp and
 * m_CurrentPresetProp. The copy, remove, update, switch, reset and rename handlers each copy the
 * list, change the copy, store it in the profile, push it to the buffer, and then raise listener
 * events. Editing a preset appends a second entry with the same name, IsModify set and IsSystem
 * cleared, after the original, so lookups that scan from the end find the edited entry first.
 * OnDevicePreset matches lighting parameters read from a device against the list and switches to a
 * match, adds a user preset, or overwrites a custom one. While it runs, m_bEnableListener is
 * false, so the handlers skip OnCurrentPresetDataChanged. Add, delete and rename steps are also
 * recorded as action-info entries in the profile.
 */
#define QE_DEBUG_L1

using QECommon;
using QEDebug;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QECommon.Feature
{
	////////////////////////////////////////////////////////////////////////////////////////////////////
	class LightingPresetFeature<
		_PresetsProp, _CurrentPresetProp,
		_CopyPresetProp, _RemovePresetProp, _UpdatePresetProp, _SwitchPresetProp, _ResetPresetProp, _RenamePresetProp
	> : PresetFeature<LIGHTING_PRESET_DATA,
		_PresetsProp, _CurrentPresetProp, _CopyPresetProp, _RemovePresetProp, _UpdatePresetProp, _SwitchPresetProp, _ResetPresetProp, _RenamePresetProp
	>
	where _PresetsProp : ClientBufferListRPropManaged<LIGHTING_PRESET_DATA, _PresetsProp>
	where _CurrentPresetProp : ClientBufferRPropManaged<STRING, _CurrentPresetProp>
	where _CopyPresetProp : ServiceListenedCPPropManaged<PRESET_COPY<LIGHTING_PRESET_DATA>, _CopyPresetProp>
	where _RemovePresetProp : ServiceListenedCPPropManaged<STRING, _RemovePresetProp>
	where _UpdatePresetProp : ServiceListenedCPPropManaged<LIGHTING_PRESET_DATA, _UpdatePresetProp>
	where _SwitchPresetProp : ServiceListenedCPPropManaged<STRING, _SwitchPresetProp>
	where _ResetPresetProp : ServiceListenedCPPropManaged<STRING, _ResetPresetProp>
	where _RenamePresetProp : ServiceListenedCPPropManaged<PRESET_RENAME, _RenamePresetProp>
	{

		/// <summary>
		/// Handles the preset commands for one profile; currentProfID is the id passed to
		/// m_pProfile.SetProperty whenever the current name is written back.
		/// </summary>
		public class BaseService<
			_PresetsPropService, _CurrentPresetPropService,
			_CopyPresetPropService, _RemovePresetPropService, _UpdatePresetPropService, _SwitchPresetPropService, _ResetPresetPropService, _RenamePresetPropService,
			_PresetsProf, _CurrentEqProf, _ActionInfoProf
		>: PresetFeature<LIGHTING_PRESET_DATA,
			_PresetsProp, _CurrentPresetProp, _CopyPresetProp, _RemovePresetProp, _UpdatePresetProp, _SwitchPresetProp, _ResetPresetProp, _RenamePresetProp
		>.BaseService<
			_PresetsPropService, _CurrentPresetPropService,
			_CopyPresetPropService, _RemovePresetPropService, _UpdatePresetPropService, _SwitchPresetPropService, _ResetPresetPropService, _RenamePresetPropService,
			_PresetsProf, _CurrentEqProf, _ActionInfoProf
		>
		where _PresetsPropService : ClientBufferListRPropManaged<LIGHTING_PRESET_DATA, _PresetsProp>.BaseService, new()
		where _CurrentPresetPropService : ClientBufferRPropManaged<STRING, _CurrentPresetProp>.BaseService, new()
		where _CopyPresetPropService : ServiceListenedCPPropManaged<PRESET_COPY<LIGHTING_PRESET_DATA>, _CopyPresetProp>.BaseService, new()
		where _RemovePresetPropService : ServiceListenedCPPropManaged<STRING, _RemovePresetProp>.BaseService, new()
		where _UpdatePresetPropService : ServiceListenedCPPropManaged<LIGHTING_PRESET_DATA, _UpdatePresetProp>.BaseService, new()
		where _SwitchPresetPropService : ServiceListenedCPPropManaged<STRING, _SwitchPresetProp>.BaseService, new()
		where _ResetPresetPropService : ServiceListenedCPPropManaged<STRING, _ResetPresetProp>.BaseService, new()
		where _RenamePresetPropService : ServiceListenedCPPropManaged<PRESET_RENAME, _RenamePresetProp>.BaseService, new()
		where _PresetsProf : ProfileProperty<LIGHTING_PRESET_DATA[]>, new()
		where _CurrentEqProf : ProfileProperty<STRING>, new()
		where _ActionInfoProf : ProfileProperty<PROFILE_ACTION_ITEM_INFO[]>, new()
		{
			private bool m_bEnableListener;
			private readonly int m_CurrentProfID;
			public BaseService( int currentProfID = 0 )
			{
				// The listener starts enabled. EnableListener verifies that the flag is false
				// first, so every DisableListener call must be paired with exactly one
				// EnableListener.
				m_bEnableListener = true;
				m_CurrentProfID = currentProfID;
			}

			public void OnDevicePreset( in LIGHTING_PARAMETER[] lightingData )
			{
				var presets = m_PresetsProp.Get();
				// Custom presets are user presets and edited entries. They are captured before any
				// change and used only when the list is full.
				var customPresets = presets.Where( preset => !preset.IsSystem || preset.IsModify ).ToArray();

				// presets[0] is the template: its DataCount is the expected parameter count, and
				// it is cloned for a new preset.
				QE.Verify( presets.Length != 0 );

				// Every return path below calls EnableListener after Refresh, so the flag is
				// restored before the method leaves.
				DisableListener();

				// If the device reports a different number of parameters than the presets hold
				// (for example 3 against 4), nothing can match, so the default preset is reset
				// instead.
				if( lightingData.Length != presets[0].DataCount )
				{
					// Not same count, reset 
					Log.Info( "[LightingSync] Parameter incorrect, Reset to default" );
					ResetPreset( m_DefaultPreset.Name );
					Refresh();
					EnableListener();
					return;
				}

				// Same as current
				LIGHTING_PRESET_DATA current = GetCurrenPreset();
				// If the current preset already matches, no switch is needed; only the buffers are
				// refreshed.
				if( IsSamePreset( in current, in lightingData ) )
				{
					Log.Info( $"[LightingSync] Found preset, Name={current.Name}" );
					Refresh();
					EnableListener();
					return;
				}

				// Found one that is equal and switch it
				foreach( var preset in presets )
				{
					// Every stored preset is assumed to hold the same parameter count as the
					// first.
					QE.Verify( preset.DataCount == lightingData.Length );

					if( IsSamePreset( in preset, in lightingData ) )
					{
						Log.Info( $"[LightingSync] Found preset, Name={preset.Name}" );
						// An unmodified match is reset before the switch, so the switch lands on
						// its stored data rather than on an edited entry of the same name.
						if( !preset.IsModify )
						{
							ResetPreset( preset.Name );
						}
						SwitchPreset( in preset.Name );
						Refresh();
						EnableListener();
						return;
					}
				}

				// Cannot found such lighting preset
				if( presets.Select( preset => preset.Name ).Distinct().ToList().Count < 10 )
				{
					// Add new preset
					var addPreset = presets[0].Clone();
					// The new preset takes the first free numbered name and has both flags
					// cleared, so it is a plain user preset.
					addPreset.Name = GetNewPresetName( "USER LIGHTING " );
					addPreset.IsSystem = false;
					addPreset.IsModify = false;
					addPreset.DataList = lightingData;
					AddPreset( in addPreset );
					SwitchPreset( in addPreset.Name );
				}
				else
				{
					// Update custom preset
					QE.Verify( customPresets.Length != 0 );

					// The last custom preset can be an edited system entry, in which case the
					// device data replaces that edit.
					var updatePreset = customPresets.Last();
					updatePreset.DataList = lightingData;
					UpdatePreset( in updatePreset );
					SwitchPreset( in updatePreset.Name );
				}
				Refresh();
				EnableListener();
			}

			private void EnableListener()
			{
				QE.Verify( !m_bEnableListener );
				m_bEnableListener = true;
			}

			private void DisableListener()
			{
				m_bEnableListener = false;
			}

			private static bool IsSamePreset( in LIGHTING_PRESET_DATA preset1, in LIGHTING_PARAMETER[] preset2 )
			{
				// Two presets match only if the parameter count, and for each parameter the data
				// count, LED group, speed and key-frame count, are equal. Then each of the first
				// KeyFramesCount key frames must pass IsEqual.
				if( preset1.DataCount != preset2.Length )
				{
					return false;
				}
				else
				{
					for( int i = 0 ; i < preset1.DataCount ; ++i )
					{
						if( preset1.DataList[ i ].DataCount != preset2[ i ].DataCount ||
							preset1.DataList[ i ].LightAnimation.eLedGroup != preset2[ i ].LightAnimation.eLedGroup ||
							preset1.DataList[ i ].LightAnimation.AnimationSpeed != preset2[ i ].LightAnimation.AnimationSpeed ||
							preset1.DataList[ i ].LightAnimation.KeyFramesCount != preset2[ i ].LightAnimation.KeyFramesCount )
						{
							return false;
						}

						for( int k = 0 ; k < preset1.DataList[ i ].LightAnimation.KeyFramesCount ; ++k )
						{
							if( preset1.DataList[ i ].KeyFrames[ k ].IsEqual( preset2[ i ].KeyFrames[ k ] ) == false )
							{
								return false;
							}
						}
					}
				}

				return true;
			}

			private string GetNewPresetName( string prefix )
			{
				// Get file unique name
				int currentNum = 1;
				// Numbering starts at 1 and the list is re-read on each try. With "USER LIGHTING
				// 1" and "USER LIGHTING 2" taken, the result is "USER LIGHTING 3".
				string name = $"{prefix}{currentNum}";
				while( m_PresetsProp.Get().Any( preset => preset.Name == name ) )
				{
					name = $"{prefix}{++currentNum}";
				}

				return name;
			}
			protected override bool VerifyPreset(
				in LIGHTING_PRESET_DATA[] presets,
				out LIGHTING_PRESET_DATA[] resetPresets )
			{
				// Maps each user preset name to a unique name. A later preset with the same name
				// reuses that mapping.
				Dictionary<string, string> presetNameDictionary = new Dictionary<string, string>();
				List<string> systemPresetNames = new List<string>();

				// 取得system profile name
				foreach( var preset in presets )
				{
					// verify datalist valid
					if( preset.Valid() == false )
					{
						// Presets that fail Valid are skipped here and are also filtered out when
						// the result is built, so they are dropped.
						Log.Warning( "[Preset] Invalid lighting detected, remove it! name=" + preset.Name + ", id=" + preset.Id );
						continue;
					}

					if( preset.IsSystem )
					{
						systemPresetNames.Add( preset.Name );
					}
					else
					{
						if( !presetNameDictionary.ContainsKey( preset.Name ) )
						{
							// The unique name is checked against names already assigned and
							// limited to MAX_NAME_BYTE bytes in DEFAULT_ENCODING.
							presetNameDictionary.Add( preset.Name, GetUniqueName( preset.Name, MAX_NAME_BYTE, in DEFAULT_ENCODING, presetNameDictionary.Values.ToList() ) );
						}
					}
				}

				// Stored system presets are not kept; the defaults replace them. Each default
				// takes LastTimestamp from the first stored preset with its name.
				var defaultPresets = m_DefaultPresets;
				for(int i=0;i<defaultPresets.Length;++i)
				{
					var defaultPreset = defaultPresets[i];
					foreach( var preset in presets )
					{
						if( defaultPreset.Name == preset.Name )
						{
							defaultPreset.LastTimestamp = preset.LastTimestamp;
							defaultPresets[ i ] = defaultPreset;
							break;
						}
					}
				}

				// The result lists the defaults first, then the valid user presets in their stored
				// order under their mapped names.
				List<LIGHTING_PRESET_DATA> presetData = new List<LIGHTING_PRESET_DATA>();
				presetData.AddRange( defaultPresets );
				presetData.AddRange( presets.Where( p => !p.IsSystem && p.Valid() ).Select( p =>
				{
					QE.Verify( presetNameDictionary.TryGetValue( p.Name, out string newName ) );
					QE.Verify( newName != null );

					// If the current preset is one that was renamed, the current name is moved to
					// the new name so it still resolves.
					if( m_CurrentProf.Get().Name == p.Name && newName != p.Name )
					{
						var current = new STRING( newName );
						m_CurrentProf.Set( in current );
					}

					// DataCount is recounted as the entries whose KeyFrames is not null.
					p.DataCount = p.DataList.Count( item => item.KeyFrames != null );

					LIGHTING_PRESET_DATA setPreset = p;
					setPreset.Name = newName;
					return setPreset;
				} ) );

				resetPresets = presetData.ToArray();

				// Always reports success; invalid entries are dropped rather than rejected.
				return true;
			}

			protected override void OnCopyPreset( in PRESET_COPY<LIGHTING_PRESET_DATA> value )
			{
				PrintValue( "Preset-Copy", in value );
				// Only user data may be copied. Unlike most handlers, this one starts from the
				// profile list m_PresetsProf.
				QE.Verify( !value.Data.IsSystem );

				List<LIGHTING_PRESET_DATA> presets = new List<LIGHTING_PRESET_DATA>( m_PresetsProf.Get() );
				LIGHTING_PRESET_DATA targetData = value.Data;

				// A copy is refused when an entry with the same name and the same IsSystem and
				// IsModify flags exists, the same test as ExistPreset.
				if( presets.FindIndex( item => item.Name == targetData.Name && item.IsSystem == targetData.IsSystem && item.IsModify == targetData.IsModify ) == -1 )
				{
					// Can copy
					long currentTimestamp = UtilTime.GetLoaclTime();
					LIGHTING_PRESET_DATA copyData = value.Data.Clone();
					{
						copyData.Name = value.Data.Name;
						// The copy gets a fresh Guid id, cleared flags, and created and last
						// timestamps both set to now.
						copyData.Id = System.Guid.NewGuid().ToString();
						copyData.IsSystem = false;
						copyData.IsModify = false;
						copyData.LastTimestamp = currentTimestamp;
						copyData.CreatedTimestamp = currentTimestamp;
						presets.Add( copyData );
					}

					// 多數前提須同時更新 data, notify
					m_PresetsProf.Set( presets.ToArray() );
					// The profile is stored first, then the buffer is notified with the same array
					// contents.
					m_PresetsProp.Notify( presets.ToArray() );

					// event
					m_pListener?.OnCopyPreset?.Invoke(
						new PRESET_COPY<LIGHTING_PRESET_DATA>
						{
							SourceName = value.SourceName,
							Data = copyData
						}
					);

					m_pListener?.OnPresetsChanged?.Invoke( presets.ToArray() );

					// Records the copy as an ADD action under the new id.
					AddActionInfoProfile( new PROFILE_ACTION_ITEM_INFO() { ID = copyData.Id, Name = copyData.Name, Action = ProfileActionType.ADD } );
				}
				else
				{
					Log.Warning( "[Preset] Copy failed, target exist " + value.Data.Name );
					// Cannot copy, restore

					m_PresetsProf.Set( presets.ToArray() );
					// On failure the unchanged list is written back so the client buffer drops the
					// rejected copy.
					m_PresetsProp.UpdateBuffer( presets.ToArray() );
				}
			}
			protected override void OnRemovePreset( in STRING value )
			{
				PrintValue( "Preset-Remove", in value );

				var presets = new List<LIGHTING_PRESET_DATA>( m_PresetsProp.Get() );
				bool isFound = false;

				// The loop runs backwards so RemoveAt does not shift entries not yet visited.
				// Every user or edited entry with the name is removed; a system entry of that name
				// stays.
				for( int i = presets.Count - 1 ; i >= 0 ; --i )
				{
					if( presets[ i ].Name == value.Name && !presets[i].IsSystem )
					{
						isFound = true;

						var data = presets[ i ];
						presets.RemoveAt( i );

						// If RemoveLocalAddActionProfile returns false for the removed id, a
						// DELETE action is recorded instead.
						if( !RemoveLocalAddActionProfile( data.Id ) )
						{
							AddActionInfoProfile( new PROFILE_ACTION_ITEM_INFO() { ID = data.Id, Name = data.Name, Action = ProfileActionType.DELETE } );
						}
					}
				}

				// At least one preset must remain, because the last one is the fallback for the
				// current name.
				QE.Verify( presets.Count > 0 );

				var last = presets.Last();
				// 更新current傳送出去後才會有該局部更新效果,此時parameters.value已經包含新值, 須在update parameters前呼叫
				// 但listener內有用到current parameters才放在最後通知，否則會查不到該值
				var current = m_CurrentProf.Get();
				// If the current preset no longer exists, the current name falls back to the last
				// remaining preset.
				if( !presets.Any( p => p.Name == current.Name ) )
				{
					current = new STRING( last.Name );
				}
				m_CurrentProf.Set( in current ); // trigger current EQ notify 
				m_CurrentPresetProp.UpdateBuffer( in current );

				// 多問題需照邏輯隻同時更新 preset_files、current
				m_PresetsProf.Set( presets.ToArray() );
				m_PresetsProp.UpdateBuffer( presets.ToArray() );

				// The buffers are refreshed even when nothing matched, but events fire only after
				// a removal.
				if( isFound )
				{
					// event
					m_pListener?.OnCurrentPresetChanged?.Invoke( in current );

					m_pListener?.OnPresetsChanged?.Invoke( presets.ToArray() );

					m_pListener?.OnRemovePreset?.Invoke( value );
				}
			}

			protected override void OnUpdatePreset( in LIGHTING_PRESET_DATA value )
			{
				PrintValue( "Preset-Update", in value );
				// The list is scanned from the end, so the entry handled is the last one with the
				// name: the edited entry if there is one.
				var presets = new List<LIGHTING_PRESET_DATA>( m_PresetsProp.Get() );
				string valueName = value.Name;

				for(int i= presets.Count - 1;i>=0;--i)
				{
					LIGHTING_PRESET_DATA localDataSameName = presets[ i ];
					if( localDataSameName.Name == value.Name )
					{
						if( presets[ i ].IsModify )
						{
							QE.Verify( !presets[ i ].IsSystem );
							// firstIndex is the earliest entry with the name, normally the
							// original. It lies before i, so it stays valid after RemoveAt(i).
							int firstIndex = presets.FindIndex( item => item.Name == valueName );
							QE.Verify( firstIndex != -1 );
							// If the edit equals the original's data, the edited entry is dropped,
							// reverting the preset. For a system original the earlier ADD action
							// is cancelled or a DELETE is recorded, and the original's timestamp
							// is refreshed.
							if( presets[ firstIndex ].DataEquals( value ) )
							{
								// reset
								bool isSystem = presets[ firstIndex ].IsSystem;
								presets.RemoveAt( i );
								if( isSystem && !RemoveLocalAddActionProfile( localDataSameName.Id ) )
								{
									AddActionInfoProfile( new PROFILE_ACTION_ITEM_INFO() { ID = localDataSameName.Id, Name = localDataSameName.Name, Action = ProfileActionType.DELETE } );
								}

								localDataSameName = presets[ firstIndex ];
								localDataSameName = localDataSameName.Clone();
								localDataSameName.LastTimestamp = UtilTime.GetLoaclTime();
								presets[ firstIndex ] = localDataSameName;
							}
							else
							{
								// modify
								localDataSameName = value;
								localDataSameName = localDataSameName.Clone();
								// A repeated edit replaces the edited entry in place, keeping its
								// Id and CreatedTimestamp.
								localDataSameName.Id = presets[ i ].Id;
								localDataSameName.IsSystem = false;
								localDataSameName.IsModify = true;
								localDataSameName.CreatedTimestamp = presets[ i ].CreatedTimestamp;
								localDataSameName.LastTimestamp = UtilTime.GetLoaclTime();
								presets[ i ] = localDataSameName;
							}
						}
						else
						{
							bool isSystem = presets[ i ].IsSystem;

							// A first edit builds a new entry from the value, with the original's
							// Id, IsModify set and IsSystem cleared.
							localDataSameName = value;
							localDataSameName = localDataSameName.Clone();
							localDataSameName.Id = presets[ i ].Id;
							localDataSameName.LastTimestamp = UtilTime.GetLoaclTime();
							localDataSameName.IsModify = true;
							localDataSameName.IsSystem = false;

							if( isSystem || !presets[ i ].IsModify )
							{
								// modify but not src status
								presets.Add( localDataSameName );

								if( isSystem )
								{
									AddActionInfoProfile( new PROFILE_ACTION_ITEM_INFO() { ID = localDataSameName.Id, Name = localDataSameName.Name, Action = ProfileActionType.ADD } );
								}
							}
							else
							{
								// modify and src status
								presets[ i ] = localDataSameName;
							}
						}

						QE.Verify( m_pProfile != null );
						// The current name is written back through the profile under
						// m_CurrentProfID before the list is stored.
						m_pProfile.SetProperty( m_CurrentProfID, m_CurrentProf.Get(), m_CurrentProf, true, true );

						m_PresetsProf.Set( presets.ToArray() );
						m_PresetsProp.UpdateBuffer( presets.ToArray() );

						// Update [2]
						m_pListener?.OnPresetsChanged?.Invoke( presets.ToArray() );

						// Skipped while OnDevicePreset runs, since the device already holds this
						// data.
						if( m_bEnableListener )
						{
							m_pListener?.OnCurrentPresetDataChanged?.Invoke( in localDataSameName );
						}
						return;
					}
				}

				// Not found update [3]
				Log.Warning( "[Preset] Not found " + value.Name );
				// If no entry matched, both buffers are re-sent from the profile so the client
				// drops its pending change.
				m_CurrentPresetProp.Notify( m_CurrentProf.Get() );
				m_PresetsProp.Notify( m_PresetsProf.Get() );
			}

			protected override void OnReplacePreset( in STRING oldName, LIGHTING_PRESET_DATA value )
			{
				// Not used
			}

			protected override void OnSwitchPreset( in STRING value )
			{
				PrintValue( "Preset-Switch", in value );

				// switch [1]
				foreach( var preset in new List<LIGHTING_PRESET_DATA>( m_PresetsProp.Get().Reverse() ) )
				{
					if( preset.Name == value.Name )
					{
						m_CurrentProf.Set(in value);
						m_CurrentPresetProp.Notify( in value );

						// Event
						m_pListener?.OnCurrentPresetChanged?.Invoke( in value );

						if( m_bEnableListener )
						{
							// Sends the selected preset's data only when the listener is enabled.
							m_pListener?.OnCurrentPresetDataChanged?.Invoke( in preset );
						}
						return;
					}
				}

				// Not found swittch [2]
				Log.Warning( "[Preset] Not found " + value.Name );
				// An unknown name re-sends both stored values so the client buffers revert.
				m_CurrentPresetProp.Notify( m_CurrentProf.Get() );
				m_PresetsProp.Notify( m_PresetsProf.Get() );
			}

			public bool IsSystemPreset( string name )
			{
				var names = new List<string>();
				// Only profile entries flagged as system count; an edited entry never does.
				names.AddRange( m_PresetsProf.Get().Where( item => item.IsSystem ).Select( item => item.Name ) );

				return Enumerable.Contains( names.ToArray(), name );
			}
			protected override void OnResetPreset( in STRING value )
			{
				PrintValue( "Preset-Reset", in value );
				var presets = new List<LIGHTING_PRESET_DATA>( m_PresetsProp.Get() );
				bool isSystemPreset = IsSystemPreset( value.Name );

				bool isFound = false;
				bool isDelete = false;
				LIGHTING_PRESET_DATA? newData = default;

				for(int i=0;i<presets.Count;++i)
				{
					var item = presets[ i ];
					if( item.Name == value.Name )
					{
						isFound = true;

						// Edited entries with the name are removed. A DELETE action, or cancelling
						// an ADD, happens only when a system preset of that name exists.
						if( !item.IsSystem && item.IsModify )
						{
							presets.Remove( item );
							isDelete = true;
							if( isSystemPreset && !RemoveLocalAddActionProfile( item.Id ) )
							{
								AddActionInfoProfile( new PROFILE_ACTION_ITEM_INFO() { ID = item.Id, Name = item.Name, Action = ProfileActionType.DELETE } );
							}
						}
						else
						{
							// Any other matching entry must be unmodified. Its timestamp is
							// refreshed, and it becomes the data sent to the listener.
							QE.Verify( !item.IsModify );
							item.LastTimestamp = UtilTime.GetLoaclTime();
							presets[ i ] = item;

							newData = item;
						}
					}
				}

				if( !isFound )
				{
					Log.Warning( "[Preset] Not found " + value.Name );

					m_CurrentPresetProp.Notify(m_CurrentProf.Get());
					// An unknown name re-sends the stored values so the client reverts.
					m_PresetsProp.Notify( m_PresetsProf.Get() );
				}
				else
				{
					QE.Verify( m_pProfile != null );
					m_pProfile.SetProperty( m_CurrentProfID, m_CurrentProf.Get(), m_CurrentProf, true, true );

					m_PresetsProf.Set( presets.ToArray() );
					m_PresetsProp.Notify( presets.ToArray() );
					m_pListener?.OnPresetsChanged?.Invoke( presets.ToArray() );

					// event
					if( isDelete )
					{
						m_pListener?.OnResetPreset?.Invoke( value.Name, PresetResetType.DEFAULT );
					}

					// Notify @ last (because of UPDATE Menu change drop-down)
					if( m_bEnableListener && newData != null)
					{
						m_pListener?.OnCurrentPresetDataChanged?.Invoke( newData.Value );
					}
				}
			}

			protected override void OnRenamePreset( in PRESET_RENAME value )
			{
				PrintValue( "Preset-Rename", in value );
				var currentEq = m_CurrentPresetProp.Get();
				// The current name taken from the client buffer must differ from the destination
				// name.
				QE.Verify( currentEq.Name != value.DestName );

				var presets = new List<LIGHTING_PRESET_DATA>( m_PresetsProp.Get() );
				PRESET_RENAME rename = value;

				// System presets cannot be renamed, and the destination must be unused. Either
				// refusal re-sends the stored values.
				if( presets.Any( item => item.Name == rename.SourceName && item.IsSystem ) )
				{
					Log.Warning( "[Preset] Rename failed, sourceName is system! From " + value.SourceName + " to " + value.DestName );
					m_CurrentPresetProp.Notify( m_CurrentProf.Get() );
					m_PresetsProp.Notify( m_PresetsProf.Get() );
					return;
				}

				if( presets.Any( item => item.Name == rename.DestName ) )
				{
					Log.Warning( "[Preset] Rename failed, destName is exist! From " + value.SourceName + " to " + value.DestName );
					m_CurrentPresetProp.Notify( m_CurrentProf.Get() );
					m_PresetsProp.Notify( m_PresetsProf.Get() );
					return;
				}

				bool isFound = false;
				for( int i = 0 ; i < presets.Count ; ++i )
				{
					var item = presets[ i ];
					if( item.Name == rename.SourceName )
					{
						isFound = true;
						item.Name = value.DestName;
						item.LastTimestamp = UtilTime.GetLoaclTime();
						presets[ i ] = item;

						// Renaming is recorded against each renamed entry's id.
						RenameActionInfoProfile( new PROFILE_ACTION_ITEM_INFO() { ID = item.Id, Name = item.Name } );
					}
				}

				if( isFound )
				{
					var current = new STRING();
					// The current name follows the rename only when it pointed at the renamed
					// preset.
					current.Name = currentEq.Name == rename.SourceName ? value.DestName : currentEq.Name;
					m_CurrentProf.Set(in current);

					m_CurrentPresetProp.UpdateBuffer( in current );

					// 多問題需照邏輯隻同時更新 preset_files、current
					m_PresetsProf.Set( presets.ToArray() );
					m_PresetsProp.UpdateBuffer( presets.ToArray() );

					// Event
					m_pListener?.OnCurrentPresetChanged?.Invoke( in current );
					m_pListener?.OnPresetsChanged?.Invoke( presets.ToArray() );
				}
				else
				{
					Log.Warning( "[Preset] Rename failed. From " + value.SourceName + " to " + value.DestName );

					m_CurrentPresetProp.Notify( m_CurrentProf.Get() );
					m_PresetsProp.Notify( m_PresetsProf.Get() );
				}
			}
			public override LIGHTING_PRESET_DATA GetCurrenPreset()
			{
				var current = m_CurrentProf.Get();
				List<LIGHTING_PRESET_DATA> datas = new List<LIGHTING_PRESET_DATA>();

				// The list is reversed, so datasArr[0] is the last stored preset and later entries
				// win. For [A, B, C] and an unknown current name, C is returned and becomes
				// current.
				datas.AddRange( m_PresetsProf.Get().Reverse() );
				var datasArr = datas.ToArray();
				QE.Verify( datasArr.Length > 0 );

				foreach( var preset in datasArr )
				{
					if( preset.Name == current.Name )
					{
						return preset;
					}
				}

				Log.Warning( "[Preset] Cannot found current Lighting=" + current.Name + "! Use last!" );
				current = new STRING() { Name = datasArr[ 0 ].Name };
				m_CurrentProf.Set(in current);

				m_CurrentPresetProp.Notify( in current );
				return datasArr[ 0 ];
			}

			public LIGHTING_PRESET_DATA[] GetLightingPresetDisplayList()
			{
				// Edited entries are hidden, so each name appears once through its original entry.
				return m_PresetsProp.Get().Where( d => !d.IsModify || d.IsSystem ).ToArray();
			}

			public void Switch( in string name )
			{
				SwitchPreset( in name );
			}

			protected override void AdjustCurrentPreset()
			{
				// If the current name is missing from the list, it is set through the profile to
				// the last preset's name.
				var current = m_CurrentProf.Get();
				var presets = m_PresetsProf.Get();

				foreach( var preset in presets )
				{
					if( preset.Name == current.Name )
					{
						return;
					}
				}

				QE.Verify( presets.Length > 0 );
				QE.Verify( m_pProfile != null );
				var setCurrent = new STRING();
				setCurrent.Name = presets.Last().Name;

				m_pProfile.SetProperty( m_CurrentProfID, setCurrent, m_CurrentProf, false, false );
			}

			public override LIGHTING_PRESET_DATA? GetPresetDataByName( string name )
			{
				// Scans from the end so an edited entry wins; returns null when no entry has the
				// name.
				foreach( var preset in m_PresetsProp.Get().Reverse())
				{
					if(preset.Name == name)
					{
						return preset;
					}
				}

				return default;
			}

			protected static bool ExistPreset( List<LIGHTING_PRESET_DATA> values, in LIGHTING_PRESET_DATA value )
			{
				foreach( var item in values )
				{
					// Matches on name and both flags, so an original and its edited entry are
					// distinct.
					if( item.Name == value.Name && item.IsSystem == value.IsSystem && item.IsModify == value.IsModify )
					{
						return true;
					}
				}

				return false;
			}

			public override void Reset( bool bApplyToDevice = false )
			{
				System.Collections.Generic.HashSet<string> defaultPresetNames = m_DefaultPresets.Select( b => b.Name ).ToHashSet();
				LIGHTING_PRESET_DATA[] currentPresets = m_PresetsProf.Get();
				// Keeps presets whose names are not default names. For defaults [A, B] and stored
				// [A, A edited, B, U], the new list is [A, B, U], and the edited A is collected in
				// the next line.
				LIGHTING_PRESET_DATA[] modifyDefaultPresets = currentPresets.Where( p => !defaultPresetNames.Contains( p.Name ) ).ToArray();
                // Entries that share a default name but are not system entries are dropped by the
                // reset and get DELETE actions below.
                LIGHTING_PRESET_DATA[] deleteRestoreDefaultPresets = currentPresets.Where( p => defaultPresetNames.Contains( p.Name ) && !p.IsSystem ).ToArray();
				LIGHTING_PRESET_DATA[] updatePresets;
				{
					LIGHTING_PRESET_DATA[] tmpArray1 = m_DefaultPresets;
					LIGHTING_PRESET_DATA[] tmpArray2 = modifyDefaultPresets;
					int nSizeNeeded = 0;
					// Concatenates the default presets and the kept presets into one array,
					// defaults first.
					LIGHTING_PRESET_DATA[] tmpArray = new LIGHTING_PRESET_DATA[ tmpArray1.Length + tmpArray2.Length ];
					tmpArray1.AsSpan().CopyTo( tmpArray.AsSpan().Slice( nSizeNeeded, tmpArray1.Length ) );
					nSizeNeeded += tmpArray1.Length;
					tmpArray2.AsSpan().CopyTo( tmpArray.AsSpan().Slice( nSizeNeeded, tmpArray2.Length ) );
					nSizeNeeded += tmpArray2.Length;
					updatePresets = tmpArray;
				}
				// Stores the new list with the default preset as the current one.
				UpdatePreset( in updatePresets, in m_DefaultPreset );

				foreach(var item in deleteRestoreDefaultPresets)
				{
					if( !RemoveLocalAddActionProfile( item.Id ) )
					{
						AddActionInfoProfile( new PROFILE_ACTION_ITEM_INFO() { ID = item.Id, Name = item.Name, Action = ProfileActionType.DELETE } );
					}
				}

				if( bApplyToDevice )
				{
					// Exactly one entry must carry the default preset's name; its data is sent to
					// the listener for the device.
					var datas = updatePresets.Where( p => p.Name == m_DefaultPreset.Name ).ToList();
					QE.Verify( datas.Count == 1 );
					m_pListener?.OnCurrentPresetDataChanged?.Invoke( datas[ 0 ] );
				}
			}
		}
	}
}
