/*
 * Extends the render EQ preset service so that each preset name also carries a value of type
 * _ExData, kept in a separate profile dictionary keyed by preset name. Register splits presets
 * into plain data for the base and extra data for that dictionary. It also wraps the base
 * callbacks so listeners get both joined again. The copy, replace, remove and rename handlers keep
 * dictionary keys in step with preset names. Missing names fall back to the default preset's extra
 * data. Unregister must run before finalization.
 */
using QEDebug;
using System;
using System.Linq;
using System.Collections.Generic;

namespace QECommon.Feature
{
	/// <summary>
	/// _ExDataProf must be a profile property holding a name-to-_ExData dictionary, with a
	/// parameterless constructor so it can be created as a field.
	/// </summary>
	internal class RenderEqPresetExFeature<_ExData, _ExDataProf> : RenderEqPresetFeature
        where _ExData : struct
        where _ExDataProf : ProfileProperty<Dictionary<string, _ExData>>, new()
    {
        public new class Service : RenderEqPresetFeature.Service
        {
            /// <summary>
            /// Extra data of the default presets by name, filled in Register. It is the fallback in
            /// GetExData and is written back over stored values in VerifyPreset.
            /// </summary>
            private Dictionary<string, _ExData> m_DefaultExDataList = new ();
            private readonly _ExDataProf m_ExDataProf = new ();

            /// <summary>
            /// Caller listeners from Register that receive preset data with extra data joined in.
            /// When null, nothing is notified.
            /// </summary>
            CommandListened<EQUALIZER_PRESET_DATA_EX<_ExData>> m_pPresetExListener;
            OnProfilePropertyChanged<EQUALIZER_PRESET_DATA_EX<_ExData>[]> m_pPresetsExListener;

            public Service( SortedList<string, EqualizerCategoryType> pCategoryIDs = null ) : base( pCategoryIDs ) 
            {}

            /// <summary>
            /// Checks that Unregister cleared both listeners before the object is collected.
            /// </summary>
            ~Service()
            {
                QE.Verify(m_pPresetExListener  == null);
                QE.Verify(m_pPresetsExListener == null);
            }

            public new void Register( ServiceIPC ipc, IProfile profile, MessageOwner messageOwner, EQUALIZER_PRESET_DATA_EX<_ExData>[] defaultPresets, in STRING currentPreset, 
                CommandListened<EQUALIZER_PRESET_DATA_EX<_ExData>> pListener = null, 
                OnProfilePropertyChanged<EQUALIZER_PRESET_DATA_EX<_ExData>[]> pPresetsListener = null,
                OnProfilePropertyChanged<STRING> pCurrentNameListener = null )
            {
                // Register may only be called while unregistered, since only Unregister resets
                // these fields.
                QE.Verify(m_pPresetExListener  == null);
                QE.Verify(m_pPresetsExListener == null);

                m_pPresetExListener  = pListener;
                m_pPresetsExListener = pPresetsListener;

                // The base sees SetEqToDevice and SetPresets as its listeners, and these join the
                // extra data before calling the caller's listeners. The current-name listener
                // passes straight through.
                LISTENER listener = new ()
                {
                    OnCurrentPresetDataChanged = SetEqToDevice,
                    OnPresetsChanged           = SetPresets,
                    OnCurrentPresetChanged     = pCurrentNameListener
                };
                
                m_DefaultExDataList = defaultPresets.ToDistinctDictionary( preset => preset.Data.Name, preset => preset.ExData );
                // The extra-data profile is registered with the default dictionary before the base
                // Register, so it is in place before any wrapped listener reads it through
                // GetExData.
                m_ExDataProf.Register( profile, in m_DefaultExDataList, pListener: null, false );
                
                Register( ipc, profile, messageOwner, 
                          defaultPresets.Select( preset => preset.Data ).ToArray(), 
                         in currentPreset,
                          listener );
            }

            public new void Unregister( ServiceIPC ipc )
            {
                base.Unregister( ipc );
                m_ExDataProf.Unregister();
                // Clearing the listeners allows a later Register and satisfies the finalizer
                // checks.
                m_pPresetExListener  = null;
                m_pPresetsExListener = null;
            }

            public void Update( EQUALIZER_PRESET_DATA_EX<_ExData>[] presets, in STRING name )
            {
                // Extra data is stored before the base Update, so anything the base notifies reads
                // the new values through GetExData.
                m_ExDataProf.Set( presets.ToDistinctDictionary( preset => preset.Data.Name, preset => preset.ExData ) );
                
                EQUALIZER_PRESET_DATA[] ePresets = presets.Select( preset => preset.Data ).ToArray();
                Update( in ePresets, name );
            }

            private void SetEqToDevice( in EQUALIZER_PRESET_DATA value )
            {
                // With no listener registered, the value is dropped.
                if( m_pPresetExListener != null )
                {
                    EQUALIZER_PRESET_DATA_EX<_ExData> temp = new () { Data = value, ExData = GetExData( value.Name ) };
                    m_pPresetExListener.Invoke( in temp );
                }
            }

            private void SetPresets( in EQUALIZER_PRESET_DATA[] value )
            {
                if( m_pPresetsExListener != null )
                {
                    // Builds one joined entry per preset in the same order. An empty array yields
                    // an empty array.
                    EQUALIZER_PRESET_DATA_EX<_ExData>[] temp = new EQUALIZER_PRESET_DATA_EX<_ExData>[ value.Length ];

                    for( int idx = 0; idx < value.Length; idx ++ )
                        temp[idx] = new EQUALIZER_PRESET_DATA_EX<_ExData> () { Data = value[idx], ExData = GetExData(value[idx].Name) };
                    
                    m_pPresetsExListener.Invoke( in temp );
                }
            }            
            
            public new void UpdateExData( string name, in _ExData data )
            {
                // Copies the stored dictionary, overwrites or adds the entry for name, and stores
                // the copy. The preset data itself is not touched.
                Dictionary<string, _ExData> exDataList = new ( m_ExDataProf.Get() );

                exDataList[name] = data;
                m_ExDataProf.Set( in exDataList );
            }

            public new void SwitchRotatePreset( string name )
            {
                QE.Verify( !string.IsNullOrWhiteSpace( name ) );

                SwitchPreset( in name );
                // After switching, the current-preset property is notified explicitly with the new
                // name.
                m_CurrentPresetProp.Notify( new STRING( name ) );
            }

            /// <summary>
            /// Returns the stored extra data for name. If there is none, it returns the default
            /// preset's entry from the defaults given to Register, so a preset without an entry
            /// gets the default preset's values.
            /// </summary>
            protected _ExData GetExData( string name )
            {
                _ExData data;
                if( !m_ExDataProf.Get().TryGetValue( name, out data ) )
                {
                    QE.Verify( m_DefaultExDataList.ContainsKey( m_DefaultPreset.Name ) );
                    data = m_DefaultExDataList[m_DefaultPreset.Name];
                }
                return data;
            }

            protected override bool VerifyPreset( in EQUALIZER_PRESET_DATA[] presets, out EQUALIZER_PRESET_DATA[] resetPresets )
            {
                Dictionary<string, _ExData>.KeyCollection defaultNames = m_DefaultExDataList.Keys;
                List<string> presetNames = new ();

                // Stored entries named like a default preset are dropped, and the rest are renamed
                // through GetUniqueName, which is given the names produced so far.
                Dictionary<string, _ExData> pExDataList = m_ExDataProf.Get()
                                                                      .Where( exData => ! defaultNames.Contains( exData.Key ) )
                                                                      .ToDictionary( exData => 
                                                                                     {
                                                                                        string name = GetUniqueName(exData.Key.ToString(), MAX_NAME_BYTE, in DEFAULT_ENCODING, in presetNames );
                                                                                        presetNames.Add( name );
                                                                                        return name;
                                                                                     },
                                                                                     exData => exData.Value )
                                                                      .ToDistinctDictionary( pair => pair.Key, pair => pair.Value );
                QE.Verify( pExDataList != null );
                                                                    
                // Every default entry is added back. For example, stored {"Flat": x, "Mine": y}
                // with defaults {"Flat": d} becomes the renamed "Mine" entry with y plus "Flat"
                // with d, so default presets revert to their default extra data before the base
                // check.
                foreach( KeyValuePair<string, _ExData> data in m_DefaultExDataList )
                    pExDataList.Add( data.Key, data.Value );
                
                m_ExDataProf.Set( in pExDataList );
                return base.VerifyPreset( in presets, out resetPresets );
            }

            protected override void OnCopyPreset( in PRESET_COPY<EQUALIZER_PRESET_DATA> value )
            {
                // The copy gets the extra data of the current preset read from m_CurrentProf. If
                // the current name has no entry, GetExData supplies the default preset's data.
                string currentName = m_CurrentProf.Get().Name;

                Dictionary<string, _ExData> exDataList = new ( m_ExDataProf.Get() );
                if( exDataList.TryGetValue( currentName, out _ExData data ) )
                    exDataList[value.Data.Name] = data;
                else
                    exDataList[value.Data.Name] = GetExData( currentName );

                // The dictionary is stored before the base copy runs.
                m_ExDataProf.Set( in exDataList );
                base.OnCopyPreset( in value );
            }
            
            protected override void OnReplacePreset( in STRING oldName, EQUALIZER_PRESET_DATA value )
            {
                string currentName = m_CurrentProf.Get().Name;

                // Both the old and the new name are removed first, so Add never meets an existing
                // key. The new name then gets the current preset's extra data.
                Dictionary<string, _ExData> exDataList = m_ExDataProf.Get();
                _ExData data = GetExData( currentName );
                exDataList.Remove( oldName.Name );
                exDataList.Remove( value.Name );
                exDataList.Add( value.Name, data );

                m_ExDataProf.Set( in exDataList );
                base.OnReplacePreset( in oldName, value );
            }

            protected override void OnRemovePreset( in STRING value )
            {
                // The base removal runs first and the entry is dropped afterwards. Removing a name
                // with no entry leaves the dictionary unchanged.
                base.OnRemovePreset( value );
                Dictionary<string, _ExData> exDataList = new ( m_ExDataProf.Get() );
                exDataList.Remove( value.Name );

                m_ExDataProf.Set( in exDataList );
            }

            protected override void OnRenamePreset( in PRESET_RENAME value )
            {
                Dictionary<string, _ExData> exDataList = m_ExDataProf.Get();
                // Takes the source's extra data, or the default preset's if it has none, and moves
                // it to the destination name before the base rename.
                _ExData data = GetExData( value.SourceName );
                exDataList.Remove( value.SourceName );
                exDataList.Add( value.DestName, data );

                m_ExDataProf.Set( in exDataList );
                
                base.OnRenamePreset( value );
            }
        }

        public new class Client : RenderEqPresetFeature.Client
        {
            /// <summary>
            /// Adds no behaviour. The listener is typed on RenderEqPresetFeature rather than on
            /// this generic type.
            /// </summary>
            public Client( IPresetFeatureClientListend<RenderEqPresetFeature, EQUALIZER_PRESET_DATA> listener ) : base( listener )
            {
            }
        }
    }
}
