/*
 * Reconciles the selected render equalizer preset between a local property, which stores a preset
 * name, and the device's remote custom settings, which store a preset ID. Each side is first
 * resolved to a preset that exists in the local preset list, after applying the rename and ID
 * remap tables. The side with the newer timestamp wins, and ties go to local. The winner is
 * written back to both sides with one shared timestamp. The chosen preset is also appended to the
 * shared remote EQ list if that list lacks it.
 */
#define QE_DEBUG_L1

using System;
using System.Text.Json;
using System.Linq;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using QECommon;
using QEDebug;
using QEService;
using PRESET_NAME = QECommon.STRING;

#nullable disable

namespace UserProfile
{
internal partial class ProfileValidator
{
  /// <summary>
  /// Both ref parameters and both settings objects are updated in place, so callers see the merged
  /// selection and any new shared EQ entry.
  /// </summary>
  private static void Sync_RenderEqID( ref PROPERTY_ITEM[] localSharedPropertys,
                                       ref PROPERTY_ITEM localProperty,
                                       DeviceSharedSetting shareSettings,
                                       DeviceCustomSetting customSettings )
  {
    QE.Verify( localProperty.Value is PRESET_NAME );
    string localSelectedName = ( ( PRESET_NAME )localProperty.Value ).Name;

    // The index is declared outside the loop so it can be used after the loop to read the preset
    // list property.
    int i = 0;
    for ( ; i < localSharedPropertys.Length; i++ )
    {
      if ( localSharedPropertys[ i ].Name == "RenderEqPresetProf" )
        break;
    }
    QE.Verify( i < localSharedPropertys.Length, "[Sync] Not found RenderEqPresetProf" );
    QE.Verify( localSharedPropertys[ i ].Value is EQUALIZER_PRESET_DATA[] );

    List< EQUALIZER_PRESET_DATA > localPresetList = ( ( EQUALIZER_PRESET_DATA[] )localSharedPropertys[ i ].Value ).ToList();
    // A non-empty list keeps the later index Count - 1 in range.
    QE.Verify( localPresetList.Count > 0 );

    QE.Verify( s_RenderEqReanmedList!= null );
    if ( s_RenderEqReanmedList.TryGetValue( localSelectedName, out string newName ) )
    {
      QE.Verify( newName != null );
      localSelectedName = newName;
    }

    string localSelectedID;
    int localIndex = localPresetList.FindIndex( data => data.Name == localSelectedName );
    // If the name is unknown, the last user (non-system) preset is used, and failing that the last
    // entry in the list.
    if ( localIndex == -1 )
    {
      localIndex = localPresetList.FindLastIndex( preset => !preset.IsSystem );
      if ( localIndex == -1 )
      {
        localIndex = localPresetList.FindLastIndex( preset => preset.Name == localSelectedName );
        if ( localIndex == -1 )
          localIndex = localPresetList.Count - 1;
      }
      EQUALIZER_PRESET_DATA fallbackPreset = localPresetList[ localIndex ];
      localSelectedName = fallbackPreset.Name;
      localSelectedID = fallbackPreset.Id;
    }
    else
    {
      localSelectedID = localPresetList[ localIndex ].Id;
    }
    long localTime = localProperty.LastTimestamp;

    QE.Verify( shareSettings.Equalizer != null );
    QE.Verify( shareSettings.Equalizer.EqualizerList != null );
    customSettings.Equalizer ??= new DeviceCustomSetting.EqInfo();
    customSettings.Equalizer.Selected ??= new StringValue();

    long remoteTime = customSettings.Equalizer.Selected.LastUpdateTime;
    // The ??= also stores "" back into the settings when the remote value was null.
    string remoteSelecteId = customSettings.Equalizer.Selected.Value ??= "";

    QE.Verify( s_RenderEqRemapIDList!= null );
    if ( s_RenderEqRemapIDList.TryGetValue( remoteSelecteId, out string pNewRemoteID ) )
    {
      QE.Verify( pNewRemoteID != null );
      remoteSelecteId = pNewRemoteID;
    }

    List< DeviceSharedSetting.EQSettings.EQInfo > remoteEqList = shareSettings.Equalizer.EqualizerList.ToList();
    // A remote ID that is missing locally is replaced by the last remote list entry, or by the
    // local ID when the remote list is empty.
    if ( localPresetList.FindIndex( eq => eq.Id == remoteSelecteId ) == -1 )
    {
      if ( remoteEqList.Count != 0 )
      {
        DeviceSharedSetting.EQSettings.EQInfo newSelected = remoteEqList.Last();
        QE.Verify( newSelected != null );
        remoteSelecteId = newSelected.ID;
      }
      else
      {
        remoteSelecteId = localSelectedID;
      }
    }

    // For example, local 100 and remote 200 give lastTime 200 and select the remote ID. If both
    // are 0, the current local time is used instead.
    long lastTime = Math.Max( localTime, remoteTime );
    if ( lastTime == 0 )
      lastTime = UtilTime.GetLoaclTime();

    string selectedID;
    if ( localTime < remoteTime )
      selectedID = remoteSelecteId;
    else
      selectedID = localSelectedID;

    localIndex = localPresetList.FindIndex( eq => eq.Id == selectedID );
    QE.Verify( localIndex != -1 );

    if ( localSelectedName != localPresetList[ localIndex ].Name )
      Log.Info( $"{localProperty.Name} local {localSelectedName}:{localTime} -> {localPresetList[ localIndex ].Name}:{lastTime} " );

    if ( remoteSelecteId != selectedID )
      Log.Info( $"{localProperty.Name} remote {remoteSelecteId}:{remoteTime} -> {selectedID}:{lastTime} " );

    // The property is replaced with a new item holding the chosen preset's name and the merged
    // timestamp.
    localProperty = new PROPERTY_ITEM()
    {
      Name = localProperty.Name,
      Value = new PRESET_NAME( localPresetList[ localIndex ].Name ),
      LastTimestamp = lastTime
    };

    customSettings.Equalizer.Selected.SetLastUpdateTime( lastTime );
    customSettings.Equalizer.Selected.Value = selectedID;

    // Only an ID missing from the remote list is appended, so repeated syncs do not duplicate
    // entries. System presets also get their category from the default preset table.
    if ( remoteEqList.FindIndex( eq => eq.ID == selectedID ) == -1 )
    {
      DeviceSharedSetting.EQSettings.EQInfo newEqInfo = CreateSharedEqInfo( localPresetList[ localIndex ] );
      if ( localPresetList[ localIndex ].IsSystem )
        newEqInfo.CategoryID = ( byte )EqDefaultPresets.GetPresetEqualizerCategoryType( newEqInfo.ID );
      remoteEqList.Add( newEqInfo );
      shareSettings.Equalizer.EqualizerList = remoteEqList.ToArray();
    }
  }

} // end of class ProfileValidator
} // end of namespace UserProfile
