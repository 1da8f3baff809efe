/*
 * Keeps an equalizer preset list and the current preset name consistent across client-facing
 * properties, profile-stored properties and gain data reported by the device. The nested
 * BaseService extends the generic preset service with equalizer rules. OnDevicePreset matches
 * device gains against the stored presets and then resets, switches, adds, updates or replaces a
 * preset to follow the device. The On* overrides each handle one request (copy, remove, update,
 * replace, switch, reset or rename): they edit a copy of the list, then write it to the profile
 * property and the client buffer and raise listener callbacks. A system preset and a modified copy
 * with the same name can coexist, and the lookups that scan from the end return the later entry.
 * While m_bEnableCurrentDataChangeListener is cleared, the handlers skip the
 * OnCurrentPresetDataChanged callback.
 */
#define QE_DEBUG_L1
using System;
using System.Collections.Generic;
using System.Linq;


namespace QECommon.Feature
{
    
    #region 新服务器架构支持的 EQ Feature

    /// <summary>
    /// Fixes the generic preset element type to EQUALIZER_PRESET_DATA. Each property type parameter
    /// is constrained to the managed property kind that carries its payload: a preset list, a name
    /// string, a copy record, a preset, or a rename record.
    /// </summary>
    internal class EqualzierPresetFeature<_PresetsProp, _CurrentPresetProp, _CopyPresetProp, _RemovePresetProp, _UpdatePresetProp, _SwitchPresetProp, _ResetPresetProp, _RenamePresetProp>
        :
        PresetFeature<EQUALIZER_PRESET_DATA, _PresetsProp, _CurrentPresetProp, _CopyPresetProp, _RemovePresetProp, _UpdatePresetProp, _SwitchPresetProp, _ResetPresetProp, _RenamePresetProp>
        where _PresetsProp : ClientBufferListRPropManaged<EQUALIZER_PRESET_DATA, _PresetsProp>
        where _CurrentPresetProp : ClientBufferRPropManaged<STRING, _CurrentPresetProp>
        where _CopyPresetProp : ServiceListenedCPPropManaged<PRESET_COPY<EQUALIZER_PRESET_DATA>, _CopyPresetProp>
        where _RemovePresetProp : ServiceListenedCPPropManaged<STRING, _RemovePresetProp>
        where _UpdatePresetProp : ServiceListenedCPPropManaged<EQUALIZER_PRESET_DATA, _UpdatePresetProp>
        where _SwitchPresetProp : ServiceListenedCPPropManaged<STRING, _SwitchPresetProp>
        where _ResetPresetProp : ServiceListenedCPPropManaged<STRING, _ResetPresetProp>
        where _RenamePresetProp : ServiceListenedCPPropManaged<PRESET_RENAME, _RenamePresetProp>
    {
        public EqualzierPresetFeature()
        {
        }

        /// <summary>
        /// Hides the base BaseService with an equalizer version. It adds three profile property
        /// types: the stored preset array, the current equalizer name, and the array of action info
        /// records.
        /// </summary>
        public new class BaseService
            <
                _PresetsPropService, _CurrentPresetPropService, _CopyPresetPropService, _RemovePresetPropService, _UpdatePresetPropService, _SwitchPresetPropService, _ResetPresetPropService, _RenamePresetPropService
                , _PresetsProf, _CurrentEqProf, _ActionInfoProf
            >
            : PresetFeature<EQUALIZER_PRESET_DATA, _PresetsProp, _CurrentPresetProp, _CopyPresetProp, _RemovePresetProp, _UpdatePresetProp, _SwitchPresetProp, _ResetPresetProp, _RenamePresetProp>
                .BaseService<_PresetsPropService, _CurrentPresetPropService, _CopyPresetPropService, _RemovePresetPropService, _UpdatePresetPropService, _SwitchPresetPropService, _ResetPresetPropService, _RenamePresetPropService, _PresetsProf, _CurrentEqProf, _ActionInfoProf>
            where _PresetsPropService : ClientBufferListRPropManaged<EQUALIZER_PRESET_DATA, _PresetsProp>.BaseService, new()
            where _CurrentPresetPropService : ClientBufferRPropManaged<STRING, _CurrentPresetProp>.BaseService, new()
            where _CopyPresetPropService : ServiceListenedCPPropManaged<PRESET_COPY<EQUALIZER_PRESET_DATA>, _CopyPresetProp>.BaseService, new()
            where _RemovePresetPropService : ServiceListenedCPPropManaged<STRING, _RemovePresetProp>.BaseService, new()
            where _UpdatePresetPropService : ServiceListenedCPPropManaged<EQUALIZER_PRESET_DATA, _UpdatePresetProp>.BaseService, new()
            where _SwitchPresetPropService : ServiceListenedCPPropManaged<STRING, _SwitchPresetProp>.BaseService, new()
            where _ResetPresetPropService : ServiceListenedCPPropManaged<STRING, _ResetPresetProp>.BaseService, new()
            where _RenamePresetPropService : ServiceListenedCPPropManaged<PRESET_RENAME, _RenamePresetProp>.BaseService, new()
            where _PresetsProf : ProfileProperty<EQUALIZER_PRESET_DATA[]>, new()
            where _CurrentEqProf : ProfileProperty<STRING>, new()
            where _ActionInfoProf : ProfileProperty<PROFILE_ACTION_ITEM_INFO[]>, new()
        {
            // Maps a preset name to its equalizer category. GetCategoryID reads it from key to
            // value, and TryGetPresetName reads it from value to key. The constructor accepts
            // null, but every method that uses the map verifies it is non-null first.
            private readonly SortedList<string, EqualizerCategoryType> m_pCategoryIDs;

            // While false, the handlers below suppress OnCurrentPresetDataChanged. DisableListener
            // and EnableListener toggle it around device synchronisation.
            protected bool m_bEnableCurrentDataChangeListener;
            // Profile property id passed to m_pProfile.SetProperty when the current preset name is
            // written back. It is stored as an int cast from the uint constructor argument.
            protected readonly int m_CurrentProfID;
            // Both arguments are optional. Without a category map, the device-sync and category
            // methods fail their verification.
            public BaseService( SortedList<string, EqualizerCategoryType> pCategoryIDs = null, uint currentProfID = 0 )
            {
                m_pCategoryIDs = pCategoryIDs;
                m_bEnableCurrentDataChangeListener = true;

                m_CurrentProfID = (int)currentProfID;
            }
            // Applies device equalizer data, checking in this order. A band count mismatch resets
            // to the default preset. A category that maps to a named preset resets that preset and
            // switches to it. A current preset whose gains match is kept. Any other preset whose
            // gains match is switched to. Otherwise a new "USER AUDIO n" preset is added, or the
            // last custom preset is overwritten once 30 distinct names exist. Every exit path
            // calls EnableListener after DisableListener.
            public void OnDevicePreset( in EQUALIZER_DATA equalizer, EqualizerCategoryType categoryType )
            {
                var presets = m_PresetsProp.Get();
                // User-made or modified entries, captured before any edit in this call. Only the
                // overwrite fallback uses them.
                var customPresets = presets.Where( preset => ( !preset.IsSystem || preset.IsModify ) ).ToArray();
                QEDebug.QE.Verify( presets.Length != 0, "presets.Length != 0" );
                QEDebug.QE.Verify( m_pCategoryIDs != null, "m_pCategoryIDs != null" );

                DisableListener();
                // Only presets[0] is checked, because every stored preset shares one band count
                // (VerifyPreset forces this). For example, a device reporting 10 bands against
                // 5-band presets resets to the default preset and stops.
                if ( equalizer.BandCount != (ulong)presets[0].DataCount )
                {
                    QEDebug.Log.Info( "[EqualzierSync] Parameter incorrect, Reset to default" );
                    ResetPreset( m_DefaultPreset.Name );
                    Refresh();
                    EnableListener();
                    return;
                }

                //ProfPreset
                if ( TryGetPresetName( categoryType, out string? pName ) )
                {
                    QEDebug.QE.Verify( pName != null, "pName != null" );
                    // A category that maps to a name wins without any gain comparison: the named
                    // preset is reset first and then made current.
                    ResetPreset( pName );
                    SwitchPreset( pName );
                    Refresh();
                    EnableListener();
                    return;
                }

                //Saved in profile
                var currentPreset = GetCurrenPreset();
                // IsSamePreset compares band count and then each band through IsSameBand, so a
                // match means equal gains, not equal names.
                if ( IsSamePreset( currentPreset, equalizer ) )
                {
                    QEDebug.Log.Info( "[EqualzierSync] Found preset, Name=" + currentPreset.Name );
                    Refresh();
                    EnableListener();
                    return;
                }

                //P-Preset
                for ( var i = 0; i < presets.Length; i++ )
                {
                    // The list is scanned from the front, so when names repeat, the earliest entry
                    // whose gains match is the one chosen.
                    var preset = presets[i];
                    QEDebug.QE.Verify( preset.DataCount == equalizer.BandCount, "preset.DataCount == equalizer.BandCount" );
                    if ( IsSamePreset( preset, equalizer ) )
                    {
                        QEDebug.Log.Info( "[EqualzierSync] Found preset, Name=" + preset.Name );
                        // An unmodified matching preset is reset before the switch. A modified one
                        // is switched to as it stands, so its edits stay in place.
                        if ( !preset.IsModify )
                        {
                            ResetPreset( preset.Name );
                        }
                        SwitchPreset( preset.Name );
                        Refresh();
                        EnableListener();
                        return;
                    }
                }

                //Custom for P-Eq
                if ( presets.Select( preset => preset.Name ).Distinct().ToList().Count < 30 )
                {
                    // Cloned from presets[0] so the new entry inherits its band layout, and only
                    // the gains come from the device. If "USER AUDIO 1" and "USER AUDIO 2" already
                    // exist, the new name is "USER AUDIO 3".
                    var newCustom = presets[0].Clone();
                    newCustom.Name = GetNewPresetName( "USER AUDIO " );
                    newCustom.IsSystem = false;
                    newCustom.IsModify = false;
                    for ( int i = 0; i < newCustom.DataCount; i++ )
                    {
                        newCustom.DataList[i].Gain = equalizer.BandData[i].Gain;
                    }
                    AddPreset( newCustom );
                    SwitchPreset( newCustom.Name );
                }
                else
                {
                    QEDebug.QE.Verify( customPresets.Length > 0, "customPresets.Length > 0" );
                    // Once the limit is reached, the last user or modified entry has its gains
                    // overwritten with the device values and becomes current.
                    var custom = customPresets.Last();
                    for ( int i = 0; i < custom.DataCount; i++ )
                    {
                        custom.DataList[i].Gain = equalizer.BandData[i].Gain;
                    }
                    UpdatePreset( custom );
                    SwitchPreset( custom.Name );
                }

                //OK
                Refresh();
                EnableListener();
            }
            // Same sequence as the overload above, except every match also needs the preset name
            // to equal eqName. If nothing matches by both name and gains, then one of three things
            // happens. An existing entry named eqName becomes a modified copy holding the device
            // gains. A new custom preset called eqName is added while there are fewer than 30
            // names. Otherwise the first purely custom preset is renamed to eqName through
            // ReplacePreset.
            public void OnDevicePreset( in EQUALIZER_DATA equalizer, EqualizerCategoryType categoryType, string eqName )
            {
                var presets = m_PresetsProp.Get();
                var customPresets = presets.Where( preset => ( !preset.IsSystem || preset.IsModify ) ).ToArray();
                QEDebug.QE.Verify( presets.Length != 0, "presets.Length != 0" );
                QEDebug.QE.Verify( m_pCategoryIDs != null, "m_pCategoryIDs != null" );

                DisableListener();
                if ( equalizer.BandCount != (ulong)presets[0].DataCount ) // device altered.
                {
                    QEDebug.Log.Info( "[EqualzierSync] Parameter incorrect, Reset to default" );
                    ResetPreset( m_DefaultPreset.Name );
                    Refresh();
                    EnableListener();
                    return;
                }

                //ProfPreset
                if ( TryGetPresetName( categoryType, out string? pName ) )
                {
                    QEDebug.QE.Verify( pName != null, "pName != null" );
                    ResetPreset( pName );
                    SwitchPreset( pName );
                    Refresh();
                    EnableListener();
                    return;
                }

                //Saved in profile
                var currentPreset = GetCurrenPreset();
                // Both the stored name and the gains must agree. A preset with the right gains
                // under another name falls through to the later steps.
                if ( currentPreset.Name == eqName && IsSamePreset( currentPreset, equalizer ) )
                {
                    QEDebug.Log.Info( "[EqualzierSync] Found preset, Name=" + currentPreset.Name );
                    Refresh();
                    EnableListener();
                    return;
                }

                //P-Preset
                for ( var i = 0; i < presets.Length; i++ )
                {
                    var preset = presets[i];
                    QEDebug.QE.Verify( preset.DataCount == equalizer.BandCount, "preset.DataCount == equalizer.BandCount" );
                    if ( preset.Name == eqName && IsSamePreset( preset, equalizer ) )
                    {
                        QEDebug.Log.Info( "[EqualzierSync] Found preset, Name=" + preset.Name );
                        if ( !preset.IsModify )
                        {
                            ResetPreset( preset.Name );
                        }
                        SwitchPreset( preset.Name );

                        Refresh();
                        EnableListener();
                        return;
                    }
                }

                // Distinct names, used both for the existence check on eqName and for the 30-name
                // limit below.
                List<string> presetNameList = presets.Select( preset => preset.Name ).Distinct().ToList();

                //Not found preset with matching name & data
                if ( presetNameList.Contains( eqName ) )
                {
                    //System preset found with matching name
                    QEDebug.Log.Info( "[EqualzierSync] Found system preset, Name=" + eqName );

                    // Contains has already confirmed that a preset with this name exists, so
                    // FirstOrDefault returns the first entry of that name.
                    var tmp = presets.FirstOrDefault( p => p.Name == eqName ).Clone();

                    // Copies device gains band by band. The band count already matches, as checked
                    // at the top of the method.
                    for ( int i = 0; i < tmp.DataList.Count(); i++ )
                    {
                        tmp.DataList[i].Gain = equalizer.BandData[i].Gain;
                    }

                    // Marked modified so the entry is stored as a user-changed version of the
                    // named preset rather than as a new plain preset.
                    tmp.IsModify = true;
                    tmp.IsSystem = false; // false需手動指定，因為 Clone
                    UpdatePreset( tmp );
                    SwitchPreset( eqName );

                    Refresh();
                    EnableListener();
                    return;
                }
                else if ( presetNameList.Count < 30 )
                {
                    // The new preset keeps eqName exactly, unlike the other overload, which
                    // generates a "USER AUDIO n" name.
                    var newCustom = presets[0].Clone();
                    newCustom.Name = eqName;
                    newCustom.IsSystem = false;
                    newCustom.IsModify = false;
                    for ( int i = 0; i < newCustom.DataCount; i++ )
                    {
                        newCustom.DataList[i].Gain = equalizer.BandData[i].Gain;
                    }
                    AddPreset( newCustom );
                    SwitchPreset( newCustom.Name );
                }
                else
                {
                    // This branch needs at least one user or modified entry, and at least one of
                    // those whose name is not also a system name.
                    QEDebug.QE.Verify( customPresets.Length > 0, "customPresets.Length > 0" );

                    //Replace system preset
                    var systemPresets = presets.Where( preset => preset.IsSystem ).ToArray();
                    QEDebug.QE.Verify( systemPresets.Length > 0, "systemPresets.Length > 0" );
                    var SystemNames = new List<string>();
                    SystemNames.AddRange( systemPresets.Select( preset => preset.Name ) );
                    QEDebug.QE.Verify( SystemNames.Count > 0, "SystemNames.Count > 0" );

                    var customDataList = new List<EQUALIZER_PRESET_DATA>();
                    // Leaves only custom presets whose names do not collide with a system preset,
                    // which excludes modified copies of system presets.
                    customDataList.AddRange( customPresets.Where( preset => !SystemNames.Contains( preset.Name ) ) );
                    QEDebug.QE.Verify( customDataList.Count > 0, "customDataList.Count > 0" );

                    // The first such custom preset takes eqName and the device gains. Its old name
                    // is kept so ReplacePreset can locate the entry to replace.
                    var newCustomData = customDataList.First();
                    var oldCustomDataName = newCustomData.Name;
                    newCustomData.Name = eqName;
                    for ( int i = 0; i < newCustomData.DataCount; i++ )
                    {
                        newCustomData.DataList[i].Gain = equalizer.BandData[i].Gain;
                    }

                    ReplacePreset( oldCustomDataName, newCustomData );
                }

                //OK
                Refresh();
                EnableListener();
            }
            // An unmodified system preset returns the category registered under its name, and its
            // name must be in the map. Every other preset returns GetCustomCategoryID.
            public EqualizerCategoryType GetCategoryID( in EQUALIZER_PRESET_DATA data )
            {
                QEDebug.QE.Verify( m_pCategoryIDs != null, "m_pCategoryIDs != null" );
                if ( data.IsSystem && !data.IsModify )
                {
                    QEDebug.QE.Verify( m_pCategoryIDs.ContainsKey( data.Name ), "m_pCategoryIDs.ContainsKey( data.Name )" );
                    return m_pCategoryIDs[data.Name];
                }
                return GetCustomCategoryID();
            }
            // Returns false at once when band counts differ. Otherwise it stops at the first band
            // that IsSameBand rejects.
            protected bool IsSamePreset( in EQUALIZER_PRESET_DATA appPreset, in EQUALIZER_DATA devicePreset )
            {
                if ( appPreset.DataCount != devicePreset.BandCount )
                {
                    return false;
                }

                for ( int i = 0; i < appPreset.DataCount; i++ )
                {
                    if ( !IsSameBand( appPreset.DataList[i], devicePreset.BandData[i], i ) )
                    {
                        return false;
                    }
                }
                return true;
            }
            // The default compares only Gain, using ==. The index is passed so a subclass can
            // compare other fields or treat particular bands differently.
            protected virtual bool IsSameBand( in EQUALIZER_PARAMETER appPreset, in EQUALIZER_PARAMETER devicePreset, int index )
            {
                return ( appPreset.Gain == devicePreset.Gain );
            }
            // Counts up from 1 until the name is unused, re-reading the preset list on each
            // attempt. With prefix "USER AUDIO " and "USER AUDIO 1" taken, it returns "USER AUDIO
            // 2".
            private string GetNewPresetName( string prefix )
            {
                var serial = 1;
                var name = $"{prefix}{serial}";

                while ( m_PresetsProp.Get().Any( preset => preset.Name == name ) )
                {
                    name = $"{prefix}{++serial}";
                }

                return name;
            }

            // Keeps system entries and unmodified entries, dropping entries that are modified and
            // non-system. Each modified copy is therefore shown through the system entry of the
            // same name.
            public EQUALIZER_PRESET_DATA[] GetEQPresetDisplayList()
            {
                return m_PresetsProp.Get().Where( d => !d.IsModify || d.IsSystem ).ToArray();
            }
            // Goes through the base SwitchPreset. The STRING overload at the end of the class
            // calls OnSwitchPreset directly instead.
            public void Switch( in string name )
            {
                SwitchPreset( name );
            }
            // Reverse lookup by linear scan. SortedList enumerates in key order, so if two names
            // share a category, the first key in sort order wins. Returns false and logs a warning
            // when no name has the category.
            protected bool TryGetPresetName( EqualizerCategoryType type, out string? pName )
            {
                QEDebug.QE.Verify( m_pCategoryIDs != null, "m_pCategoryIDs != null" );
                foreach ( var kv in m_pCategoryIDs )
                {
                    if ( kv.Value == type )
                    {
                        pName = kv.Key;
                        return true;
                    }
                }
                QEDebug.Log.Warning( $"[EqualizerPreset] Not found category id, ID={type}" );
                pName = null;
                return false;
            }
            // Verifies the flag was cleared first, so each call must follow a DisableListener.
            // Calling it twice in a row fails the verification.
            private void EnableListener()
            {
                QEDebug.QE.Verify( !m_bEnableCurrentDataChangeListener, "!m_bEnableCurrentDataChangeListener" );
                m_bEnableCurrentDataChangeListener = true;
            }
            private void DisableListener()
            {
                m_bEnableCurrentDataChangeListener = false;
            }
            // Category reported for any preset that is not an unmodified system preset. Subclasses
            // can override it.
            protected virtual EqualizerCategoryType GetCustomCategoryID()
            {
                return EqualizerCategoryType.CUSTOM_FOR_HM_SPEC;
            }
            // Scans from the end, so a modified copy appended after its system entry is returned
            // in preference to that entry. Returns null when no entry has the name.
            public override EQUALIZER_PRESET_DATA? GetPresetDataByName( string name )
            {
                foreach ( var data in m_PresetsProp.Get().Reverse() )
                {
                    if ( data.Name == name )
                    {
                        return data;
                    }
                }
                return null;
            }
            // Rebuilds the stored list as the default presets followed by every valid non-system
            // stored preset. Invalid entries are dropped with a warning. Stored system entries are
            // not kept, but each default preset takes the LastTimestamp of the first stored entry
            // with its name. The method always returns true.
            protected override bool VerifyPreset( in EQUALIZER_PRESET_DATA[] presets, out EQUALIZER_PRESET_DATA[] resetPresets )
            {
                //APO EQ name must be unique.
                var presetNameDictionary = new Dictionary<string, string>();
                var userPreset = new List<string>();
                foreach ( var preset in presets )
                {
                    if ( !preset.Valid() )
                    {
                        QEDebug.Log.Warning( "[Preset] Invalid EQ detected, remove it! name=" + preset.Name + ", id=" + preset.Id );
                        continue;
                    }
                    else if ( preset.IsSystem )
                    {
                        userPreset.Add( preset.Name );
                    }
                    else
                    {
                        // The first occurrence of each non-system name gets a name from
                        // GetUniqueName, limited to MAX_NAME_BYTE in DEFAULT_ENCODING and avoiding
                        // names already assigned. Later entries with the same name map to that
                        // same new name.
                        if ( !presetNameDictionary.ContainsKey( preset.Name ) )
                        {
                            presetNameDictionary.Add( preset.Name, GetUniqueName( preset.Name, MAX_NAME_BYTE, in DEFAULT_ENCODING, presetNameDictionary.Values.ToList() ) );
                        }
                    }
                }

                QEDebug.QE.Verify( m_DefaultPresets.Length > 0, "m_DefaultPresets.Length > 0" );
                //Try reset last changed timestamp
                var tempDefaultPreset = m_DefaultPresets;
                // For each default preset, copies the timestamp from the first stored preset that
                // has the same name, if there is one.
                for ( int i = 0; i < tempDefaultPreset.Length; i++ )
                {
                    var defaultPreset = tempDefaultPreset[i];
                    foreach ( var preset in presets )
                    {
                        if ( defaultPreset.Name == preset.Name )
                        {
                            defaultPreset.LastTimestamp = preset.LastTimestamp;
                            tempDefaultPreset[i] = defaultPreset;
                            break;
                        }
                    }
                }

                var resetData = new List<EQUALIZER_PRESET_DATA>();
                resetData.AddRange( tempDefaultPreset );
                // The Select lambda runs while AddRange enumerates it. That is when each preset is
                // renamed, when the current profile name is moved to the new name if it pointed at
                // the old one, and when DataCount is forced to the first default preset's band
                // count.
                resetData.AddRange( presets.Where( p => !p.IsSystem && p.Valid() ).Select( p =>
                {
                    QEDebug.QE.Verify( presetNameDictionary.TryGetValue( p.Name, out string? pNewName ), "presetNameDictionary.TryGetValue( p.Name, out string?pNewName )" );
                    QEDebug.QE.Verify( pNewName != null, "pNewName != null" );

                    //Update name inside profile
                    if ( m_CurrentProf.Get().Name == p.Name && pNewName != p.Name )
                        m_CurrentProf.Set( new STRING( pNewName ) );

                    //Using new name
                    p.Name = pNewName;

                    //Reset data count (all preset band must be identity)
                    p.DataCount = m_DefaultPresets[0].DataCount;

                    // Returns the adjusted copy, which becomes part of resetPresets. The entries
                    // in the input array are not written back.
                    return p;
                } ) );

                resetPresets = resetData.ToArray();
                return true;
            }
            // Rejects a copy when an entry with the same name, IsSystem and IsModify already
            // exists, rewriting the unchanged list to the profile and the client buffer. Otherwise
            // it appends a clone with a new GUID id, marked as a plain user preset, with both
            // timestamps set to now, and records an ADD action for it.
            protected override void OnCopyPreset( in PRESET_COPY<EQUALIZER_PRESET_DATA> value )
            {
                PrintValue( "Preset-Copy", in value );

                QEDebug.QE.Verify( !value.Data.IsSystem, "!value.Data.IsSystem" );

                // Starts from the profile-stored list, whereas the other handlers start from the
                // client property list.
                var datas = new List<EQUALIZER_PRESET_DATA>( m_PresetsProf.Get() );
                EQUALIZER_PRESET_DATA targetData = value.Data;
                var index = datas.FindIndex( delegate ( EQUALIZER_PRESET_DATA item )
                {
                    return item.Name == targetData.Name && item.IsSystem == targetData.IsSystem &&
                           item.IsModify == targetData.IsModify;
                } );

                // On rejection, the copy listener and preset-change listener are not invoked.
                if ( index != -1 )
                {
                    QEDebug.Log.Warning( "[Preset] Copy failed, target exist " + value.Data.Name );
                    m_PresetsProf.Set( datas.ToArray() );
                    m_PresetsProp.UpdateBuffer( datas.ToArray() );
                    return;
                }

                var timeStamp = UtilTime.GetLoaclTime();
                var copied = value.Data;
                copied = copied.Clone();
                copied.Id = Guid.NewGuid().ToString();
                copied.IsSystem = false;
                copied.IsModify = false;
                copied.LastTimestamp = timeStamp;
                copied.CreatedTimestamp = timeStamp;
                datas.Add( copied );

                m_PresetsProf.Set( datas.ToArray() );
                m_PresetsProp.Notify( datas.ToArray() );
                m_pListener?.OnCopyPreset?.Invoke( new PRESET_COPY<EQUALIZER_PRESET_DATA> { SourceName = value.SourceName, Data = copied } );

                AddActionInfoProfile( new PROFILE_ACTION_ITEM_INFO { ID = copied.Id, Name = copied.Name, Action = ProfileActionType.ADD } );

                m_pListener?.OnPresetsChanged?.Invoke( datas.ToArray() );
            }
            // Removes every non-system entry with the name, walking backward so RemoveAt never
            // shifts an index not yet visited. System entries are never removed. A removed preset
            // that does not have a local ADD record gets a DELETE record.
            protected override void OnRemovePreset( in STRING value )
            {
                PrintValue( "Preset-Remove", in value );
                var datas = new List<EQUALIZER_PRESET_DATA>( m_PresetsProp.Get() );
                bool needCallback = false;
                for ( var i = datas.Count - 1; i >= 0; i-- )
                {
                    if ( datas[i].Name == value.Name && !datas[i].IsSystem )
                    {
                        needCallback = true;
                        var tempData = datas[i];
                        datas.RemoveAt( i );
                        //刪除新增動作，多半為PC端Manager刪除PC端新增的自訂EQ
                        if ( !RemoveLocalAddActionProfile( tempData.Id ) )
                        {
                            AddActionInfoProfile( new PROFILE_ACTION_ITEM_INFO { ID = tempData.Id, Name = tempData.Name, Action = ProfileActionType.DELETE } );
                        }
                    }
                }

                // At least one preset must remain, because the fallback current preset below is
                // taken from the last entry.
                QEDebug.QE.Verify( datas.Count > 0, "values.Count > 0" );
                var curName = m_CurrentProf.Get().Name;
                // If the current preset was removed, the last remaining entry becomes current. For
                // example, removing the current "USER AUDIO 2" from [A, B, USER AUDIO 2] makes B
                // current.
                if ( !datas.Any( d => d.Name == curName ) )
                {
                    var lastPreset = new STRING( datas.Last().Name );
                    m_CurrentProf.Set( in lastPreset );
                    m_CurrentPresetProp.UpdateBuffer( lastPreset );
                    m_pListener?.OnCurrentPresetChanged?.Invoke( lastPreset );
                }

                m_PresetsProf.Set( datas.ToArray() );
                m_PresetsProp.UpdateBuffer( datas.ToArray() );
                m_pListener?.OnPresetsChanged?.Invoke( datas.ToArray() );
                // OnPresetsChanged always fires, but OnRemovePreset fires only when an entry was
                // actually removed.
                if ( needCallback )
                {
                    m_pListener?.OnRemovePreset?.Invoke( value );
                }
            }
            // Handles only the last entry with the value's name, because the scan runs backward
            // and returns after the first hit. If that entry is a modified copy, it is either
            // dropped because the data now equals the first entry of that name, or overwritten
            // while keeping its id and created timestamp. Otherwise a modified entry carrying the
            // new data and the hit's id is appended. If no entry matches, the client is
            // re-notified with the stored values.
            protected override void OnUpdatePreset( in EQUALIZER_PRESET_DATA value )
            {
                PrintValue( "Preset-Update", in value );
                var datas = new List<EQUALIZER_PRESET_DATA>( m_PresetsProp.Get() );
                var name = value.Name;
                for ( var i = datas.Count - 1; i >= 0; i-- )
                {
                    var temp = datas[i];
                    if ( temp.Name == value.Name )
                    {
                        if ( datas[i].IsModify )
                        {
                            //System preset only apply by system
                            QEDebug.QE.Verify( !datas[i].IsSystem, "!values[ i ].IsSystem" );

                            // Data compare with first appearance system preset
                            var firstIndex = datas.FindIndex( item => item.Name == name );
                            QEDebug.QE.Verify( firstIndex != -1, "firstIndex != -1" );
                            var first = datas[firstIndex];

                            // For example, if a user edits a copy of a system preset back to
                            // exactly the system values, the copy is removed and only the system
                            // entry remains.
                            if ( first.DataEquals( value ) )
                            {
                                // An action record is written only when the first entry is a
                                // system preset. A local ADD record is removed if one exists, and
                                // otherwise a DELETE record is added.
                                if ( datas[firstIndex].IsSystem && !RemoveLocalAddActionProfile( temp.Id ) )
                                {
                                    AddActionInfoProfile( new PROFILE_ACTION_ITEM_INFO { ID = temp.Id, Name = temp.Name, Action = ProfileActionType.DELETE } );
                                }

                                //Preset data is matched with system preset
                                datas.RemoveAt( i );
                                //create new copied
                                temp = datas[firstIndex];
                                // firstIndex is read again after RemoveAt(i). It still points at
                                // the same entry when that entry lies before i. The clone only
                                // gets a fresh LastTimestamp.
                                temp = temp.Clone(); //copy data count
                                temp.LastTimestamp = UtilTime.GetLoaclTime();
                                datas[firstIndex] = temp;
                            }
                            else
                            {
                                //create custom preset with matching id
                                temp = value;
                                temp = temp.Clone();
                                temp.Id = datas[i].Id;
                                temp.IsSystem = false;
                                temp.IsModify = true;
                                temp.CreatedTimestamp = datas[i].CreatedTimestamp;
                                temp.LastTimestamp = UtilTime.GetLoaclTime();
                                datas[i] = temp;
                            }
                        }
                        else
                        {
                            // Captured before datas[i] is used again, because it decides the
                            // created timestamp, whether to append, and whether an ADD action is
                            // recorded.
                            var isSystem = datas[i].IsSystem;

                            //create custom preset with matching id
                            temp = value;
                            temp = temp.Clone();
                            temp.Id = datas[i].Id;
                            temp.IsModify = true;
                            temp.IsSystem = false;
                            temp.LastTimestamp = UtilTime.GetLoaclTime();

                            if ( isSystem ) // add new data, created timestamp must be equal to last timestamp
                            {
                                temp.CreatedTimestamp = temp.LastTimestamp;
                            }
                            else
                            {
                                temp.CreatedTimestamp = datas[i].CreatedTimestamp;
                            }

                            if ( isSystem || !datas[i].IsModify ) //first change or not modify
                            {
                                datas.Add( temp );
                                if ( isSystem )
                                {
                                    AddActionInfoProfile( new PROFILE_ACTION_ITEM_INFO { ID = temp.Id, Name = temp.Name, Action = ProfileActionType.ADD } );
                                }
                            }
                            else //replace with new custom
                            {
                                datas[i] = temp;
                            }
                        }

                        // Reports the entry that now holds the data for this name.
                        if ( m_bEnableCurrentDataChangeListener )
                        {
                            m_pListener?.OnCurrentPresetDataChanged?.Invoke( temp );
                        }

                        QEDebug.QE.Verify( m_pProfile != null, "m_pProfile != null" );
                        // Writes the current name back through the profile, using the id given to
                        // the constructor.
                        m_pProfile.SetProperty( m_CurrentProfID, m_CurrentProf.Get(), m_CurrentProf );

                        m_PresetsProf.Set( datas.ToArray() );
                        m_PresetsProp.UpdateBuffer( datas.ToArray() ); //Correct client data

                        m_pListener?.OnPresetsChanged?.Invoke( datas.ToArray() );

                        return;
                    }
                }
                QEDebug.Log.Warning( "[Preset] Not found " + value.Name );

                //Correct client data
                m_CurrentPresetProp.Notify( m_CurrentProf.Get() );
                m_PresetsProp.Notify( m_PresetsProf.Get() );
            }
            // Puts value in place of the last entry named oldName and makes value current. A
            // modified entry with the old name passes on its id and created timestamp and is
            // removed first. Without one, value gets a new GUID and a created timestamp equal to
            // its last timestamp.
            protected override void OnReplacePreset( in STRING oldName, EQUALIZER_PRESET_DATA value )
            {
                PrintValue( "Preset-Replace", in value );
                var values = new List<EQUALIZER_PRESET_DATA>( m_PresetsProp.Get() );

                var oldPresetName = oldName.Name;

                QEDebug.QE.Verify( values.Select( preset => preset.Name ).ToArray().Contains( oldPresetName ), "values.Select( preset => preset.Name ).ToArray().Contains( oldPresetName )" );

                //找找有沒有以前的客製化EQ，有就用以前的時戳，並且在append的時候刪除以前的客製化EQ，不然就當成新的客製化EQ
                var modifiedPresent = values.FindIndex( v => v.Name == oldPresetName && v.IsModify );
                value.LastTimestamp = UtilTime.GetLoaclTime();
                if ( modifiedPresent >= 0 )
                {
                    value.CreatedTimestamp = values[modifiedPresent].CreatedTimestamp;
                    value.Id = values[modifiedPresent].Id;
                    values.RemoveAt( modifiedPresent );
                }
                else
                {
                    value.CreatedTimestamp = value.LastTimestamp;
                    value.Id = Guid.NewGuid().ToString();
                }


                // Searches backward, so after any modified entry is removed, the last remaining
                // entry with the old name is the one replaced.
                for ( var i = values.Count - 1; i >= 0; i-- )
                {
                    if ( values[i].Name == oldName.Name )
                    {
                        values[i] = value;

                        //Current EQ changed
                        if ( m_bEnableCurrentDataChangeListener )
                        {
                            m_pListener?.OnCurrentPresetDataChanged?.Invoke( value );
                        }
                        // Reports the old name as reset to default, then stores the list and makes
                        // the replacing preset's name current.
                        m_pListener?.OnResetPreset?.Invoke( oldName.Name, PresetResetType.DEFAULT );
                        m_PresetsProf.Set( values.ToArray() );
                        m_PresetsProp.UpdateBuffer( values.ToArray() ); //Correct client data

                        var name = new STRING( value.Name );
                        m_CurrentProf.Set( in name );
                        m_CurrentPresetProp.UpdateBuffer( name );

                        m_pListener?.OnPresetsChanged?.Invoke( values.ToArray() );
                        return;
                    }
                }
                // Nothing is stored when no entry with the old name remains, and this path sends
                // no client correction.
                QEDebug.Log.Warning( "[Preset] Not found " + oldName.Name );
            }
            // Switches to the last entry with the given name, sending its data to the listener
            // (unless suppressed), saving the name to the profile and notifying clients. An
            // unknown name leaves everything unchanged and re-notifies clients with the stored
            // values.
            protected override void OnSwitchPreset( in STRING value )
            {
                PrintValue( "Preset-Switch", in value );
                // Reversed copy, so the first match is the latest entry with the name, such as a
                // modified copy rather than its system entry.
                var values = new List<EQUALIZER_PRESET_DATA>( m_PresetsProp.Get().Reverse() );
                foreach ( var preset in values )
                {
                    if ( preset.Name == value.Name )
                    {
                        m_pListener?.OnCurrentPresetChanged?.Invoke( value );
                        if ( m_bEnableCurrentDataChangeListener )
                        {
                            m_pListener?.OnCurrentPresetDataChanged?.Invoke( preset );
                        }
                        m_CurrentProf.Set( value );
                        m_CurrentPresetProp.Notify( value );
                        return;
                    }
                }
                QEDebug.Log.Warning( "[Preset] Not found " + value.Name );

                //Correct client data
                m_CurrentPresetProp.Notify( m_CurrentProf.Get() );
                m_PresetsProp.Notify( m_PresetsProf.Get() );
            }

            // Checks the profile-stored list, not the client property list, for a system entry
            // with this name.
            public bool IsSystemPreset( string name )
            {
                var datas = new List<string>();
                datas.AddRange( m_PresetsProf.Get().Where( item => item.IsSystem ).Select( item => item.Name ) );
                return datas.ToArray().Contains( name );
            }
            // For each entry with the name, a modified user entry is removed and the
            // reset-to-default listener fires. Any other entry keeps its data and gets a fresh
            // LastTimestamp. isSystemPreset is computed beforehand and decides whether an action
            // record is written for a removed copy.
            protected override void OnResetPreset( in STRING value )
            {
                PrintValue( "Preset-Reset", in value );
                var datas = new List<EQUALIZER_PRESET_DATA>( m_PresetsProp.Get() );
                var isSystemPreset = IsSystemPreset( value.Name );
                var find = false;
                for ( int i = 0; i < datas.Count; i++ )
                {
                    var item = datas[i];
                    if ( item.Name == value.Name )
                    {
                        find = true;
                        if ( !item.IsSystem && item.IsModify )
                        {
                            datas.Remove( item );
                            m_pListener?.OnResetPreset?.Invoke( value.Name, PresetResetType.DEFAULT ); // notify to driver reset to default when remove preset

                            if ( isSystemPreset && !RemoveLocalAddActionProfile( item.Id ) )
                            {
                                AddActionInfoProfile( new PROFILE_ACTION_ITEM_INFO { ID = item.Id, Name = item.Name, Action = ProfileActionType.DELETE } );
                            }
                        }
                        else
                        {
                            // Entries left in place here must be unmodified, whether system or
                            // plain user presets.
                            QEDebug.QE.Verify( !item.IsModify, "!item.IsModify" );
                            //Replace with default
                            item.LastTimestamp = UtilTime.GetLoaclTime();
                            datas[i] = item;
                            if ( m_bEnableCurrentDataChangeListener )
                            {
                                m_pListener?.OnCurrentPresetDataChanged?.Invoke( item );
                            }
                        }
                    }
                }

                // An unknown name stores nothing and re-notifies clients with the stored values.
                if ( !find )
                {
                    QEDebug.Log.Warning( "[Preset] Not found " + value.Name );

                    //Correct client data
                    m_CurrentPresetProp.Notify( m_CurrentProf.Get() );
                    m_PresetsProp.Notify( m_PresetsProf.Get() );
                    return;
                }
                else
                {
                    QEDebug.QE.Verify( m_pProfile != null, "m_pProfile != null" );
                    m_pProfile.SetProperty( m_CurrentProfID, m_CurrentProf.Get(), m_CurrentProf );
                    m_PresetsProf.Set( datas.ToArray() );
                    m_PresetsProp.Notify( datas.ToArray() ); //Correct client data
                    m_pListener?.OnPresetsChanged?.Invoke( datas.ToArray() );
                }
            }

            // Renames every non-system entry named SourceName to DestName. It refuses when the
            // source is a system preset or the destination name already exists, re-notifying
            // clients in both cases. When the renamed preset was current, the current name follows
            // it.
            protected override void OnRenamePreset( in PRESET_RENAME value )
            {
                PrintValue( "Preset-Rename", in value );
                var ori = m_CurrentPresetProp.Get();
                // The current preset must not already carry the destination name.
                QEDebug.QE.Verify( ori.Name != value.DestName, "currentEq.Name != value.DestName" );
                var datas = new List<EQUALIZER_PRESET_DATA>( m_PresetsProp.Get() );

                var SourceName = value.SourceName;


                if ( datas.Any( item => item.Name == SourceName && item.IsSystem ) )
                {
                    QEDebug.Log.Warning( "[Preset] Rename failed, sourceName is system! From " + value.SourceName + " to " + value.DestName );
                    m_CurrentPresetProp.Notify( m_CurrentProf.Get() );
                    m_PresetsProp.Notify( m_PresetsProf.Get() );
                    return;
                }

                var destName = value.DestName;

                if ( datas.Any( item => item.Name == destName ) )
                {
                    QEDebug.Log.Warning( "[Preset] Rename failed, destName is exist! From " + value.SourceName + " to " + value.DestName );
                    m_CurrentPresetProp.Notify( m_CurrentProf.Get() );
                    m_PresetsProp.Notify( m_PresetsProf.Get() );
                    return;
                }

                bool find = false;
                for ( int i = datas.Count - 1; i >= 0; i-- )
                {
                    var item = datas[i];
                    if ( item.Name == SourceName && !item.IsSystem )
                    {
                        find = true;
                        item.Name = value.DestName;
                        item.LastTimestamp = UtilTime.GetLoaclTime();
                        datas[i] = item;

                        // Each renamed entry also updates its action info record, matched by id.
                        RenameActionInfoProfile( new PROFILE_ACTION_ITEM_INFO { ID = item.Id, Name = item.Name } );
                    }
                }

                if ( find )
                {
                    m_pListener?.OnRenamePreset?.Invoke( in value );
                    var name = new STRING( value.DestName );
                    // Uses the current name captured before the list was edited, so it detects
                    // whether the renamed preset was the current one.
                    bool isCurrent = ori.Name == SourceName;
                    if ( isCurrent )
                    {
                        m_CurrentProf.Set( in name );
                        m_CurrentPresetProp.UpdateBuffer( name );
                    }
                    m_PresetsProf.Set( datas.ToArray() );
                    m_PresetsProp.UpdateBuffer( datas.ToArray() );
                    if ( isCurrent )
                    {
                        m_pListener?.OnCurrentPresetChanged?.Invoke( name );
                    }
                    m_pListener?.OnPresetsChanged?.Invoke( datas.ToArray() );
                    if ( isCurrent && m_bEnableCurrentDataChangeListener )
                    {
                        // The current name was set to DestName above, so this returns the renamed
                        // entry.
                        m_pListener?.OnCurrentPresetDataChanged?.Invoke( GetCurrenPreset() );
                    }
                }
                else
                {
                    QEDebug.Log.Warning( "[Preset] Rename failed. From " + value.SourceName + " to " + value.DestName );
                    m_CurrentPresetProp.Notify( m_CurrentProf.Get() );
                    m_PresetsProp.Notify( m_PresetsProf.Get() );
                }
            }

            // Returns the last stored entry whose name equals the current profile name. If none
            // matches, it makes the last stored entry current, saving and notifying that name, and
            // returns it.
            public override EQUALIZER_PRESET_DATA GetCurrenPreset()
            {
                var curEQ = m_CurrentProf.Get();
                var presetListTmp = new List<EQUALIZER_PRESET_DATA>();
                presetListTmp.AddRange( m_PresetsProf.Get().Reverse() );
                var datas = presetListTmp.ToArray();
                // The list must not be empty, because the fallback reads datas[0], which after the
                // reversal is the last stored entry.
                QEDebug.QE.Verify( datas.Length > 0, "datas.Length > 0" );
                foreach ( var data in datas )
                {
                    if ( data.Name == curEQ.Name )
                    {
                        return data;
                    }
                }

                QEDebug.Log.Warning( "[Preset] Cannot found current EQ=" + curEQ.Name + "! Use last!" );

                //Adjust current EQ by last existed EQ
                curEQ = new STRING() { Name = datas[0].Name };
                m_CurrentProf.Set( in curEQ );
                m_CurrentPresetProp.Notify( in curEQ );
                return datas[0];
            }
            // Does nothing when the current name exists in the stored list. Otherwise it sets the
            // current name to the last stored entry through m_pProfile.SetProperty, passing two
            // false arguments.
            protected override void AdjustCurrentPreset()
            {
                var curEQ = m_CurrentProf.Get();
                var presets = m_PresetsProf.Get();
                foreach ( var preset in presets )
                {
                    if ( preset.Name == curEQ.Name )
                    {
                        return;
                    }
                }
                QEDebug.QE.Verify( presets.Length > 0, "presets.Length > 0" );
                QEDebug.QE.Verify( m_pProfile != null, "m_pProfile != null" );

                curEQ = new STRING() { Name = presets[presets.Length - 1].Name };
                m_pProfile.SetProperty( m_CurrentProfID, curEQ, m_CurrentProf, false, false );
            }
            // Counts a preset as present only when name, IsSystem and IsModify all match. This is
            // the same test OnCopyPreset uses.
            protected static bool ExistPreset( List<EQUALIZER_PRESET_DATA> values, in EQUALIZER_PRESET_DATA value )
            {
                foreach ( var item in values )
                {
                    if ( item.Name == value.Name && item.IsSystem == value.IsSystem && item.IsModify == value.IsModify )
                    {
                        return true;
                    }
                }
                return false;
            }

            // Rebuilds the list as the default presets followed by every stored preset whose name
            // is not a default name. Entries sharing a default name, including modified copies,
            // are dropped. Each dropped non-system entry has its local ADD record removed, or gets
            // a DELETE record if it has none. When bApplyToDevice is set, the default preset's
            // data is sent to the listener.
            public override void Reset( bool bApplyToDevice = false )
            {
                var defaultPresetNames = m_DefaultPresets.Select( b => b.Name ).ToHashSet();
                var userPresets = m_PresetsProf.Get().Where( p => !defaultPresetNames.Contains( p.Name ) ).ToArray();
                // Non-system entries that share a name with a default preset. These are the ones
                // that need an action record after the reset.
                var customIn8DefaultPresets = m_PresetsProf.Get().Where( p => defaultPresetNames.Contains( p.Name ) && !p.IsSystem ).ToArray();

                var assignedArr = m_DefaultPresets.Concat( userPresets ).ToArray();

                UpdatePreset( assignedArr, m_DefaultPreset );
                foreach ( var data in customIn8DefaultPresets )
                {
                    if ( !RemoveLocalAddActionProfile( data.Id ) )
                    {
                        AddActionInfoProfile( new PROFILE_ACTION_ITEM_INFO { ID = data.Id, Name = data.Name, Action = ProfileActionType.DELETE } );
                    }
                }
                if ( bApplyToDevice )
                {
                    var data = assignedArr.Where( p => p.Name == m_DefaultPreset.Name ).ToList();
                    // Exactly one entry must carry the default preset's name, which holds because
                    // user presets with default names were excluded above.
                    QEDebug.QE.Verify( data.Count == 1, "data.Count == 1" );
                    m_pListener?.OnCurrentPresetDataChanged?.Invoke( data[0] );
                }
            }
            // Calls OnSwitchPreset directly, unlike the string overload above, which goes through
            // SwitchPreset.
            public void Switch( in STRING name )
            {
                OnSwitchPreset( in name );
            }
        }
    }

    #endregion 新服务器架构支持的 EQ Feature
}
