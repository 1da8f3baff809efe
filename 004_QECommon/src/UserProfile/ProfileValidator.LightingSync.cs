/*
 * Reconciles a device's microphone capture EQ preset, lighting preset and lighting switches
 * between the local profile properties and the remote shared and custom setting objects. The two
 * preset methods resolve the local selection by name in a local preset list, after mapping old
 * names through a static rename table and old remote IDs through a static remap table. They then
 * choose local or remote by timestamp and write the same result and time to both sides, adding the
 * chosen preset to the shared list if it is missing. The four scalar methods copy remote into
 * local when remote is strictly newer. Otherwise they push local to remote and set the local
 * property's Name to empty, which they also do when the local value is skipped or unreadable.
 */
#define QE_DEBUG_L1

using System;
using System.Linq;
using QECommon;
using PRESET_NAME = QECommon.STRING;

namespace UserProfile
{
    partial class ProfileValidator
    {
        /// <summary>
        /// Settles which capture EQ preset is selected. The local choice is a preset name in
        /// localProperty, the remote one a preset ID in customSettings. The "CaptureEqPresetProf"
        /// entry of localSharedPropertys must hold a non-empty EQUALIZER_PRESET_DATA[], and
        /// s_CaptureEqReanmedList and s_CaptureEqRemapIDList must be non-null. On return,
        /// localProperty is replaced by the chosen preset's name and the Selected node gets the
        /// matching ID, both with the same timestamp.
        /// </summary>
        private static void SyncCaptureEqPresetProf(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localProperty, QEService.DeviceSharedSetting shareSettings, QEService.DeviceCustomSetting customSettings)
        {
            QEDebug.QE.Verify( localProperty.Value is PRESET_NAME );
            // PRESET_NAME is an alias of STRING, so the check above guards this cast.
            string localSelectedName = ( (STRING) localProperty.Value ).Name;

            int i;
            // Linear search by name. If nothing matches, i ends equal to Length, and the assertion
            // below is the only guard before the array is indexed.
            for( i = 0; i < localSharedPropertys.Length; ++i )
            {
                if( localSharedPropertys[ i ].Name == "CaptureEqPresetProf" )
                {
                    break;
                }
            }
            QEDebug.QE.Verify( i < localSharedPropertys.Length, "[Sync] Not found CaptureEqPresetProf" );
            QEDebug.QE.Verify( localSharedPropertys[ i ].Value is EQUALIZER_PRESET_DATA[] );

            var localPresetList = ( (EQUALIZER_PRESET_DATA[]) localSharedPropertys[ i ].Value ).ToList();
            QEDebug.QE.Verify( localPresetList.Count > 0 );

            QEDebug.QE.Verify( s_CaptureEqReanmedList!= null );
            // Maps a stored preset name to its current name, so a renamed preset still matches the
            // list below.
            if( s_CaptureEqReanmedList.TryGetValue( localSelectedName, out string? newName ) )
            {
                QEDebug.QE.Verify( newName != null );
                localSelectedName = newName;
            }

            int localIndex = localPresetList.FindIndex( data => data.Name == localSelectedName );
            string localSelectedId;
            // If the name is not in the list, a fallback is chosen in order: the last non-system
            // preset, then a name match from the end, then the last entry. For example, with
            // [SysA, SysB, User1, User2] and the name "Gone", User2 is chosen and its name and ID
            // replace the local selection.
            if( localIndex == -1 )
            {
                localIndex = localPresetList.FindLastIndex( preset => !preset.IsSystem );
                if( localIndex == -1 )
                {
                    localIndex = localPresetList.FindLastIndex( preset => preset.Name == localSelectedName );
                    if( localIndex == -1 )
                    {
                        localIndex = localPresetList.Count - 1;
                    }
                }
                var newSelected = localPresetList[ localIndex ];
                localSelectedName = newSelected.Name;
                localSelectedId = newSelected.Id;
            }
            else
            {
                localSelectedId = localPresetList[ localIndex ].Id;
            }

            long localLastUpdate = localProperty.LastTimestamp;

            QEDebug.QE.Verify( shareSettings.MicrophoneEqualizer != null );
            QEDebug.QE.Verify( shareSettings.MicrophoneEqualizer.EqualizerList != null );

            // Creates any missing nodes on the remote path, so the reads and writes below can
            // assume they are non-null.
            customSettings.Microphone ??= new();
            customSettings.Microphone.MicrophoneEqualizer ??= new();
            customSettings.Microphone.MicrophoneEqualizer.Selected ??= new();

            long remoteLastUpdate = customSettings.Microphone.MicrophoneEqualizer.Selected.LastUpdateTime;
            string? remoteSelecteId = customSettings.Microphone.MicrophoneEqualizer.Selected.Value;
            // A null remote ID becomes an empty string on both the remote object and the local
            // copy. The empty string can then be used as a lookup key and compared safely.
            if( remoteSelecteId == null )
            {
                customSettings.Microphone.MicrophoneEqualizer.Selected.Value = string.Empty;
                remoteSelecteId = string.Empty;
            }

            QEDebug.QE.Verify( s_CaptureEqRemapIDList!= null );
            // Maps an outdated remote preset ID to its current ID.
            if( s_CaptureEqRemapIDList.TryGetValue( remoteSelecteId, out string pNewRemoteID ) )
            {
                QEDebug.QE.Verify( pNewRemoteID != null );
                remoteSelecteId = pNewRemoteID;
            }

            var remoteEqList = shareSettings.MicrophoneEqualizer.EqualizerList.ToList();
            // The remote ID is checked against the local preset list, because the chosen ID must
            // be found there later. If it is not found, the last entry of the shared list is used,
            // or the local ID when that list is empty.
            int remoteEqIndex = localPresetList.FindIndex( eq => eq.Id == remoteSelecteId );
            if( remoteEqIndex == -1 )
            {
                if( remoteEqList.Count > 0 )
                {
                    var newSelected = remoteEqList.Last();
                    QEDebug.QE.Verify( newSelected != null );
                    remoteSelecteId = newSelected.ID;
                }
                else
                {
                    remoteSelecteId = localSelectedId;
                }
            }

            // Both sides end up carrying this time. When both timestamps are 0, the current local
            // time is used instead, so the result is not stamped as never updated.
            long updateTime = Math.Max( localLastUpdate, remoteLastUpdate );
            if( updateTime == 0 )
            {
                updateTime = UtilTime.GetLoaclTime();
            }
            string selectedID;
            // Remote wins only when strictly newer. With local 100 and remote 250, the remote ID
            // is used and the time is 250. With both at 200, the local ID wins and both keep 200,
            // so the next run sees a tie and changes nothing.
            if( localLastUpdate < remoteLastUpdate )
            {
                selectedID = remoteSelecteId;
            }
            else
            {
                selectedID = localSelectedId;
            }
            // Looks up the final choice again by ID, because selectedID may be the remote one. The
            // assertion requires it to be a local preset.
            localIndex = localPresetList.FindIndex( eq => eq.Id == selectedID );

            QEDebug.QE.Verify( localIndex != -1 );
			// These log lines are written only when a side actually changes.
			if( localSelectedName != localPresetList[ localIndex ].Name )
			{
				QEDebug.Log.Info( $"{localProperty.Name} local {localSelectedName}:{localLastUpdate} -> {localPresetList[ localIndex ].Name}:{updateTime} " );
			}
			if( remoteSelecteId != selectedID )
			{
				QEDebug.Log.Info( $"{localProperty.Name} remote {remoteSelecteId}:{remoteLastUpdate} -> {selectedID}:{updateTime} " );
			}
            // The whole item is replaced rather than edited: it keeps the Name, and the Value and
            // timestamp come from the chosen preset.
            localProperty = new PROPERTY_ITEM
            {
                Name = localProperty.Name,
                Value = new STRING( localPresetList[ localIndex ].Name ),
                LastTimestamp = updateTime
            };
            customSettings.Microphone.MicrophoneEqualizer.Selected.SetLastUpdateTime( updateTime );
            customSettings.Microphone.MicrophoneEqualizer.Selected.Value = selectedID;

            // If the shared list lacks the chosen preset, an entry built by CreateSharedEqInfo is
            // appended and the array is replaced, so the selected ID always has a shared entry.
            if( remoteEqList.FindIndex( eq => eq.ID == selectedID ) == -1 )
            {
                remoteEqList.Add( CreateSharedEqInfo( localPresetList[ localIndex ] ) );
                shareSettings.MicrophoneEqualizer.EqualizerList = remoteEqList.ToArray();
            }
        }

        /// <summary>
        /// Same steps as the capture EQ sync, but for the "LightPresetProf" entry with
        /// LIGHTING_PRESET_DATA[], customSettings.Lighting.Selected,
        /// shareSettings.Lighting.LightingList, and the s_Lighting rename and remap tables. One
        /// difference: when the last shared entry has a null ID, the local ID is used in its place.
        /// </summary>
        private static void SyncLightPresetProf(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localProperty, QEService.DeviceSharedSetting shareSettings, QEService.DeviceCustomSetting customSettings)
        {
            QEDebug.QE.Verify( localProperty.Value is PRESET_NAME );
            string localSelectedName = ( (STRING) localProperty.Value ).Name;

            int i;
            for( i = 0; i < localSharedPropertys.Length; ++i )
            {
                if( localSharedPropertys[ i ].Name == "LightPresetProf" )
                {
                    break;
                }
            }
            QEDebug.QE.Verify( i < localSharedPropertys.Length, "[Sync] Not found LightPresetProf" );
            QEDebug.QE.Verify( localSharedPropertys[ i ].Value is LIGHTING_PRESET_DATA[] );

            var localPresetList = ( (LIGHTING_PRESET_DATA[]) localSharedPropertys[ i ].Value ).ToList();
            QEDebug.QE.Verify( localPresetList.Count > 0 );

            QEDebug.QE.Verify( s_LightingReanmedList!= null );
            if( s_LightingReanmedList.TryGetValue( localSelectedName, out string? newName ) )
            {
                QEDebug.QE.Verify( newName != null );
                localSelectedName = newName;
            }

            // Same fallback chain as the EQ version: exact name first, then the last non-system
            // preset, then a name match from the end, then the last entry.
            int localIndex = localPresetList.FindIndex( data => data.Name == localSelectedName );
            string localSelectedId;
            if( localIndex == -1 )
            {
                localIndex = localPresetList.FindLastIndex( preset => !preset.IsSystem );
                if( localIndex == -1 )
                {
                    localIndex = localPresetList.FindLastIndex( preset => preset.Name == localSelectedName );
                    if( localIndex == -1 )
                    {
                        localIndex = localPresetList.Count - 1;
                    }
                }
                var newSelected = localPresetList[ localIndex ];
                localSelectedName = newSelected.Name;
                localSelectedId = newSelected.Id;
            }
            else
            {
                localSelectedId = localPresetList[ localIndex ].Id;
            }

            long localLastUpdate = localProperty.LastTimestamp;

            QEDebug.QE.Verify( shareSettings.Lighting != null );
            QEDebug.QE.Verify( shareSettings.Lighting.LightingList != null );

            customSettings.Lighting ??= new();
            customSettings.Lighting.Selected ??= new();

            long remoteLastUpdate = customSettings.Lighting.Selected.LastUpdateTime;
            string? remoteSelecteId = customSettings.Lighting.Selected.Value;
            if( remoteSelecteId == null )
            {
                customSettings.Lighting.Selected.Value = string.Empty;
                remoteSelecteId = string.Empty;
            }

            // Maps outdated remote lighting IDs to current ones before the lookup below.
            QEDebug.QE.Verify( s_LightingRemapIDList!= null );
            if( s_LightingRemapIDList.TryGetValue( remoteSelecteId, out string pNewRemoteID ) )
            {
                QEDebug.QE.Verify( pNewRemoteID != null );
                remoteSelecteId = pNewRemoteID;
            }

            var remoteEqList = shareSettings.Lighting.LightingList.ToList();
            int remoteEqIndex = localPresetList.FindIndex( eq => eq.Id == remoteSelecteId );
            if( remoteEqIndex == -1 )
            {
                if( remoteEqList.Count > 0 )
                {
                    var newSelected = remoteEqList.Last();
                    QEDebug.QE.Verify( newSelected != null );
                    // Guards against a shared entry without an ID, so selectedID never becomes
                    // null when remote is newer.
                    if( newSelected.ID != null )
                    {
                        remoteSelecteId = newSelected.ID;
                    }
                    else
                    {
                        remoteSelecteId = localSelectedId;
                    }
                    
                }
                else
                {
                    remoteSelecteId = localSelectedId;
                }
            }

            long updateTime = Math.Max( localLastUpdate, remoteLastUpdate );
            if( updateTime == 0 )
            {
                updateTime = UtilTime.GetLoaclTime();
            }
            string selectedID;
            // Strictly newer remote wins; ties keep the local preset.
            if( localLastUpdate < remoteLastUpdate )
            {
                selectedID = remoteSelecteId;
            }
            else
            {
                selectedID = localSelectedId;
            }
            localIndex = localPresetList.FindIndex( eq => eq.Id == selectedID );

            QEDebug.QE.Verify( localIndex != -1 );
			if( localSelectedName != localPresetList[ localIndex ].Name )
			{
				QEDebug.Log.Info( $"{localProperty.Name} local {localSelectedName}:{localLastUpdate} -> {localPresetList[ localIndex ].Name}:{updateTime} " );
			}
			if( remoteSelecteId != selectedID )
			{
				QEDebug.Log.Info( $"{localProperty.Name} remote {remoteSelecteId}:{remoteLastUpdate} -> {selectedID}:{updateTime} " );
			}
            localProperty = new PROPERTY_ITEM
            {
                Name = localProperty.Name,
                Value = new STRING( localPresetList[ localIndex ].Name ),
                LastTimestamp = updateTime
            };
            customSettings.Lighting.Selected.SetLastUpdateTime( updateTime );
            customSettings.Lighting.Selected.Value = selectedID;

            // Appends the chosen local preset, built by CreateSharedLightInfo, when the shared
            // lighting list does not contain its ID.
            if( remoteEqList.FindIndex( eq => eq.ID == selectedID ) == -1 )
            {
                remoteEqList.Add( CreateSharedLightInfo( localPresetList[ localIndex ] ) );
                shareSettings.Lighting.LightingList = remoteEqList.ToArray();
            }
        }

        /// <summary>
        /// Syncs the list of group and effect pairs. Locally it is a LIGHTING2_EFFECT[]; remotely
        /// it is an array of Info records holding the same values as integers.
        /// </summary>
        private static void SyncLighting2DataDeviceEffectListProf(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, QEService.DeviceSharedSetting shareSettings, QEService.DeviceCustomSetting customSettings)
        {
            if( ShouldSkipProperty( in localPropertys ) )
            {
                QEDebug.Log.Warning( "Lighting2DataDeviceEffectListProf: local property is null or undefined, skip." );
                localPropertys.Name = string.Empty;
                return;
            }

            // An empty local array is treated like a failed read: the Name is cleared and nothing
            // is synced.
            if( !TryDeserializeOrCast<LIGHTING2_EFFECT[]>( localPropertys.Value, out var localPreset ) || localPreset.Length == 0 )
            {
                QEDebug.Log.Warning( "Lighting2DataDeviceEffectListProf: deserialize failed or invalid preset." );
                localPropertys.Name = string.Empty;
                return;
            }

            customSettings.Lighting ??= new();
            var remoteLight2Selected = customSettings.Lighting.Light2Selected ??= new();
            // Replaces a null remote array with an empty one, so the Length check below cannot
            // fail on null.
            remoteLight2Selected.Value ??= Array.Empty<QEService.DeviceCustomSetting.LightingInfo.Light2SelectedInfo.Info>();
            bool hasRemoteInfoList = remoteLight2Selected.Value.Length > 0;

            // Remote replaces local only when it is strictly newer and has at least one entry. An
            // empty remote list never wipes a local list, even when it is newer.
            if( remoteLight2Selected.LastUpdateTime > localPropertys.LastTimestamp && hasRemoteInfoList )
            {
                int count = remoteLight2Selected.Value.Length;
                var remotePreset = new LIGHTING2_EFFECT[count];
                for( int i = 0; i < count; ++i )
                {
                    var remoteInfo = remoteLight2Selected.Value[ i ];
                    // The integer fields are narrowed to byte and then cast to the LED enums. This
                    // mirrors the Convert.ToInt32 conversion used when writing remote below.
                    remotePreset[ i ] = new LIGHTING2_EFFECT
                    {
                        Group = (HIDV3LEDGroup) (byte) remoteInfo.Group,
                        Effect = (HIDV3LEDEffect) (byte) remoteInfo.Effect
                    };
                }

                // Local takes the remote timestamp, so both sides carry the same time. The method
                // returns with the Name untouched, unlike the push path.
                localPropertys.LastTimestamp = remoteLight2Selected.LastUpdateTime;
                localPropertys.Value = remotePreset;
                QEDebug.Log.Info( $"Lighting2DataDeviceEffectListProf, update local device setting from remote. count={count}" );
                return;
            }

            int localCount = localPreset.Length;
            // Otherwise the remote array is rebuilt from the local list, one Info per effect and
            // in the same order.
            var remoteInfoArray = new QEService.DeviceCustomSetting.LightingInfo.Light2SelectedInfo.Info[ localCount ];
            for( int i = 0; i < localCount; ++i )
            {
                var effect = localPreset[ i ];
                remoteInfoArray[ i ] = new QEService.DeviceCustomSetting.LightingInfo.Light2SelectedInfo.Info
                {
                    Group = Convert.ToInt32( effect.Group ),
                    Effect = Convert.ToInt32( effect.Effect )
                };
            }

            // Remote takes the local timestamp, so a later run sees equal times and leaves both
            // sides alone.
            remoteLight2Selected.SetLastUpdateTime( localPropertys.LastTimestamp );
            remoteLight2Selected.Value = remoteInfoArray;

            localPropertys.Name = string.Empty;
            QEDebug.Log.Info( $"Lighting2DataDeviceEffectListProf, update remote device setting, count={localCount}" );
        }

        /// <summary>
        /// Syncs the lighting on/off value: a byte locally and an integer in
        /// customSettings.Lighting.Status.
        /// </summary>
        private static void SyncLightingOnProf(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, QEService.DeviceSharedSetting shareSettings, QEService.DeviceCustomSetting customSettings)
        {
            if( ShouldSkipProperty( in localPropertys ) )
            {
                QEDebug.Log.Warning( "LightingOnProf: local property is null or undefined, skip." );
                localPropertys.Name = string.Empty;
                return;
            }

            if( !TryDeserializeOrCast<byte>( localPropertys.Value, out var localPreset ) )
            {
                QEDebug.Log.Warning( "LightingOnProf: deserialize failed." );
                localPropertys.Name = string.Empty;
                return;
            }

            customSettings.Lighting ??= new();
            var remoteLightSelected = customSettings.Lighting.Status ??= new();

            // Strictly newer remote wins; a tie or an older remote pushes local.
            if( remoteLightSelected.LastUpdateTime > localPropertys.LastTimestamp )
            {
                // Convert.ToByte throws OverflowException for values outside 0–255 instead of
                // wrapping.
                byte remoteValue = Convert.ToByte( remoteLightSelected.Value );
                localPropertys.LastTimestamp = remoteLightSelected.LastUpdateTime;
                localPropertys.Value = remoteValue;
                QEDebug.Log.Info( $"LightingOnProf: update local light status. value={remoteValue}" );
            }
            else
            {
                // The timestamp and value are written to remote, and the Name is cleared only on
                // this push path.
                remoteLightSelected.SetLastUpdateTime( localPropertys.LastTimestamp );
                remoteLightSelected.Value = Convert.ToInt32( localPreset );

                localPropertys.Name = string.Empty;
                QEDebug.Log.Info( $"LightingOnProf: update remote light status. value={localPreset}" );
            }
        }

        /// <summary>
        /// Syncs the VU meter switch. Remote stores 1 for on; local stores a VUMETER_STATE.
        /// </summary>
        private static void SyncVUMeterStateProf(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, QEService.DeviceSharedSetting shareSettings, QEService.DeviceCustomSetting customSettings)
        {
            if( ShouldSkipProperty( in localPropertys ) )
            {
                QEDebug.Log.Warning( "VUMeterStateProf: local property is null or undefined, skip." );
                localPropertys.Name = string.Empty;
                return;
            }

            if( !TryDeserializeOrCast<VUMETER_STATE>( localPropertys.Value, out var localPreset ) )
            {
                QEDebug.Log.Warning( "VUMeterStateProf: deserialize failed." );
                localPropertys.Name = string.Empty;
                return;
            }

            customSettings.Lighting ??= new();
            var remoteVUmeter = customSettings.Lighting.VUmeter ??= new();
            if( remoteVUmeter.LastUpdateTime > localPropertys.LastTimestamp )
            {
                // Only a remote value of exactly 1 maps to ON. Any other number, such as 0 or 2,
                // becomes OFF.
                var remotePreset = new VUMETER_STATE
                {
                    eValue = remoteVUmeter.Value == 1
                        ? VUMeterState.ON
                        : VUMeterState.OFF
                };
                localPropertys.LastTimestamp = remoteVUmeter.LastUpdateTime;
                localPropertys.Value = remotePreset;
                // When remote turns the meter on, the "VUMeterStateFistSwitchProf" entry is
                // overwritten with byte 0 at the same timestamp. If that entry is absent, this
                // step is skipped.
                if( remotePreset.eValue == VUMeterState.ON )
                {
                    int vuFirstSwitchIndex;
                    for( vuFirstSwitchIndex = 0; vuFirstSwitchIndex < localSharedPropertys.Length; ++vuFirstSwitchIndex )
                    {
                        if( localSharedPropertys[ vuFirstSwitchIndex ].Name == "VUMeterStateFistSwitchProf" )
                        {
                            break;
                        }
                    }
                    if( vuFirstSwitchIndex < localSharedPropertys.Length )
                    {
                        localSharedPropertys[ vuFirstSwitchIndex ] = new PROPERTY_ITEM
                        {
                            Name = "VUMeterStateFistSwitchProf",
                            LastTimestamp = localPropertys.LastTimestamp,
                            Value = (byte) 0
                        };
                    }
                }
                QEDebug.Log.Info( $"VUMeterStateProf: update local vumeter status. value={remotePreset}" );
            }
            else
            {
                remoteVUmeter.SetLastUpdateTime( localPropertys.LastTimestamp );
                // Writes the state back as 1 for ON and 0 otherwise, the inverse of the mapping
                // above.
                remoteVUmeter.Value = (byte) ( localPreset.eValue == VUMeterState.ON ? 1 : 0 );

                localPropertys.Name = string.Empty;
                QEDebug.Log.Info( $"VUMeterStateProf: update remote vumeter status. value={localPreset}" );
            }
        }

        /// <summary>
        /// Syncs lighting brightness, with the same rules as the on/off sync: a byte locally, an
        /// integer in customSettings.Lighting.Brightness.
        /// </summary>
        private static void SyncLightingBirghtnessProf(ref PROPERTY_ITEM[] localSharedPropertys, ref PROPERTY_ITEM localPropertys, QEService.DeviceSharedSetting shareSettings, QEService.DeviceCustomSetting customSettings)
        {
            if( ShouldSkipProperty( in localPropertys ) )
            {
                QEDebug.Log.Warning( "LightingBirghtnessProf: local property is null or undefined, skip." );
                localPropertys.Name = string.Empty;
                return;
            }

            if( !TryDeserializeOrCast<byte>( localPropertys.Value, out var localPreset ) )
            {
                QEDebug.Log.Warning( "LightingBirghtnessProf: deserialize failed." );
                localPropertys.Name = string.Empty;
                return;
            }

            customSettings.Lighting ??= new();
            var remoteLightBrightness = customSettings.Lighting.Brightness ??= new();

            // Strictly newer remote overwrites local. A remote brightness outside 0–255 makes
            // Convert.ToByte throw here.
            if( remoteLightBrightness.LastUpdateTime > localPropertys.LastTimestamp )
            {
                var remotePreset = Convert.ToByte( remoteLightBrightness.Value );
                localPropertys.LastTimestamp = remoteLightBrightness.LastUpdateTime;
                localPropertys.Value = remotePreset;

                QEDebug.Log.Info( $"LightingBirghtnessProf, update local device setting, value={remotePreset}" );
            }
            else
            {
                // Local wins ties. Its timestamp and value go to remote, and the local Name is
                // then cleared.
                remoteLightBrightness.SetLastUpdateTime( localPropertys.LastTimestamp );
                remoteLightBrightness.Value = Convert.ToInt32( localPreset );

                localPropertys.Name = string.Empty;
                QEDebug.Log.Info( $"LightingBirghtnessProf, update remote device setting, value={localPreset}" );
            }
        }
    }
}
