/*
 * Migrates per-device legacy profile files into per-product profiles and records the result in the
 * global profile. Upgrade reads the stored device list and groups device instance IDs by product,
 * using the fixed base-station configs, the IGNORE_PRODUCTS list and the PID table, and keeps the
 * groups in m_ProductConfigList. For each product it reads every instance's .dat file and .profile
 * files through ParseDatProfile and ParseProfile. These copy per-device values into new profiles
 * and merge preset lists into one shared-setting dictionary per product, which is written last.
 * Upgrade then stores the preset list, the selected profile and the product names, clears the
 * device list, and FillProductProfileData writes merged data into each new profile file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;
using System.Text.Json;
using QECommon;

namespace QEService
{
  /// <summary>
  /// Holds the global profile and its property objects for the length of one Upgrade call, plus the
  /// product grouping built from the device list. The static helpers do the per-file parsing and
  /// merging and use no instance state, only their arguments and the readonly tables.
  /// </summary>
  internal class DeviceProfileUpgrade
  {
    /// <summary>
    /// Returns false without migrating when the global profile cannot be started or holds no
    /// devices, and returns true after a migration pass. Each of the three exits unregisters the
    /// properties in reverse order of registration. m_Profile is stopped on the two exits where it
    /// was started. Failures on single files inside the pass are logged and skipped and do not end
    /// the pass.
    /// </summary>
    public bool Upgrade()
    {
      // The four properties are attached to m_Profile with these values before Start, and the Get
      // and Set calls later in this method go through these same registered objects.
      m_ProfilePresetProf.Register( m_Profile, ProfilePreset.PRESETS );
      m_CurrentProfileProf.Register( m_Profile, ProfilePreset.DEFAULT_SELECTED );
      m_DeviceListProp.Register( m_Profile, new List<DEVICE_ID>() );
      m_ProfileProductNameListProf.Register( m_Profile, Array.Empty<string>());

      // Looks up the preset whose name equals DEFAULT_SELECTED's name, and Valid() decides whether
      // the lookup found one. Only then is an action list with a single ADD entry registered. On a
      // completed pass, AddProfileAction replaces this list.
      var defaultProfilePreset = ProfilePreset.PRESETS.FirstOrDefault( p => p.Name == ProfilePreset.DEFAULT_SELECTED.Name );
      if ( defaultProfilePreset.Valid() )
      {
        var profiles = new PROFILE_ACTION_ITEM_INFO()
        {
          Action = ProfileActionType.ADD,
          ID = defaultProfilePreset.Id,
          Name = ProfilePreset.DEFAULT_SELECTED.Name,
          Time = UtilTime.GetLoaclTime()
        };
        m_ProfilePresetActionInfoProf.Register( m_Profile, new PROFILE_ACTION_ITEM_INFO[] { profiles } );
      }

      var globalPath = ProfileManager.GetGlobalProfilePath();
      // If the global profile cannot be started, nothing has been read yet and no legacy file is
      // touched.
      if ( !m_Profile.Start( globalPath ) )
      {
        m_ProfilePresetActionInfoProf.Unregister();
        m_ProfileProductNameListProf.Unregister();
        m_DeviceListProp.Unregister();
        m_CurrentProfileProf.Unregister();
        m_ProfilePresetProf.Unregister();
        return false;
      }

      // An empty device list means there is nothing to migrate. A repeated call gets the same
      // result once the list cleared at the end of a pass has been written back.
      List<DEVICE_ID> devices = m_DeviceListProp.Get();
      if ( devices.Count == 0 )
      {
        m_Profile.Stop();
        m_ProfilePresetActionInfoProf.Unregister();
        m_ProfileProductNameListProf.Unregister();
        m_DeviceListProp.Unregister();
        m_CurrentProfileProf.Unregister();
        m_ProfilePresetProf.Unregister();
        return false;
      }

      QEDebug.Log.Info( $"[ProfileUpgrade] Start profile upgrade. device count={devices.Count}" );
      // Instance IDs already assigned through the PID path or the no-PID path. It keeps a second
      // matching DeviceID for the same instance from being grouped twice. Base-station devices do
      // not consult it.
      var handledInstanceIds = new HashSet<uint>();
      foreach ( var device in devices )
      {
        // Ignored product types get no migrated profile and are not recorded as handled.
        if ( IGNORE_PRODUCTS.Contains( device.ProductType ) )
          continue;

        // The two base-station product types are recognized by their ProductType string, before
        // any PID parsing, and are grouped under fixed keys with fixed configs.
        if ( device.ProductType == "Q950BaseStation" )
        {
          AddProductConfig( "q950bs", device.InstanceID, Q950_BASE_STATION_CONFIG );
          continue;
        }
        if ( device.ProductType == "Q950XBaseStation" )
        {
          AddProductConfig( "q950xbs", device.InstanceID, Q950X_BASE_STATION_CONFIG );
          continue;
        }

        // Captures the hex digits after PID_, and the pattern also needs a backslash somewhere
        // after them. Example: for the DeviceID A\PID_1F52&B\C the first group is 1F52, parsed
        // below as 0x1F52. A DeviceID that ends in PID_1F52 with no later backslash does not match
        // and takes the no-PID branch. Only the first match is used.
        var matches = Regex.Matches( device.DeviceID, @"PID_([0-9A-Fa-f]+)[^\\]*\\" );
        if ( matches.Count >= 1 )
        {
          if ( matches[0].Groups[1].Success )
          {
            if ( handledInstanceIds.Contains( device.InstanceID ) )
              continue;

            // Expects the captured digits to fit in 16 bits, because Convert.ToUInt16 with base 16
            // throws OverflowException for a larger value.
            var pid = Convert.ToUInt16( matches[0].Groups[1].Value, 16 );
            // Several PIDs map to the same NewProfileName, so their devices land in one product
            // entry. An unknown PID is only logged. The instance is not marked handled, so another
            // device record with the same instance ID can still match later.
            if ( PID_PRODUCT_NAME_LIST.TryGetValue( pid, out var productConfig ) )
            {
              handledInstanceIds.Add( device.InstanceID );
              AddProductConfig( productConfig.NewProfileName, device.InstanceID, productConfig );
            }
            else
            {
              QEDebug.Log.Warning( $"[ProfileUpgrade] Cannot found product=0x{pid:X4}!" );
            }
          }
        }
        else
        {
          // A DeviceID without a PID match falls back to the table entry at key 0, the only one
          // flagged AUX. It is grouped under the key qaux, once per instance ID.
          if ( !handledInstanceIds.Contains( device.InstanceID ) )
          {
            handledInstanceIds.Add( device.InstanceID );
            AddProductConfig( "qaux", device.InstanceID, PID_PRODUCT_NAME_LIST[0] );
          }
        }
      }

      // The selected profile for the whole upgrade, shared by all products. It starts empty and is
      // set from the first migrated current profile, taken from whichever product the dictionary
      // enumerates first.
      STRING currentProducdDefaultProfile = new STRING( "" );
      // Migrated profile entries from all products, keyed by their final names. The keys feed
      // GetUpdateNewProfileName, so each later name is chosen against the earlier ones.
      SortedList<string, PROFILE_PRESET_DATA> profileList = new SortedList<string, PROFILE_PRESET_DATA>();
      // Starts from the product names already stored in the global profile, so those are kept and
      // the Contains checks below stop them being added twice.
      List<string> productNameList = new List<string>( m_ProfileProductNameListProf.Get() );

      // foreach all product config and create new profile
      foreach ( var productConfig in m_ProductConfigList )
      {
        // A product whose profile folder cannot be created is skipped entirely, and its legacy
        // files stay in place.
        if ( !ProfileManager.TryCreateProfilePath( productConfig.Key, out string profilePath ) )
        {
          QEDebug.Log.Warning( $"[ProfileUpgrade] Create profile path failed! Product=" + productConfig.Key );
          continue;
        }
        // Every entry comes from AddProductConfig, which adds an instance ID whenever it creates
        // an entry.
        QEDebug.QE.Verify( productConfig.Value.InstanceIDs.Count > 0 );

        // Per-product profile that collects values parsed from each instance's .dat file. It is
        // saved to the custom path of each migrated current profile and finally receives the
        // shared settings before Stop.
        DeviceProfile newProfile = new DeviceProfile( "" );
        if ( !newProfile.Start( profilePath ) )
        {
          QEDebug.Log.Warning( $"[ProfileUpgrade] start failed! " + profilePath );
          continue;
        }

        // Per-product shared settings keyed by property name, seeded from the product defaults.
        // ParseDatProfile and ParseProfile replace entries in it across all instances, and the
        // merged result is written once after the instance loop. ToDictionary throws if two
        // default settings share a name.
        var sharedSetting = GetSharedSetting( productConfig.Key ).ToDictionary( item => item.Name );
        foreach ( var instanceID in productConfig.Value.InstanceIDs )
        {
          // Example: instance ID 17 gives 17.dat in the service data folder.
          var legacyDatProfilePath = GetLegacyDatProfilePath( instanceID );
          // A temporary profile used only to read the legacy preset list and the current selection
          // from the .dat file. ParseDatProfile opens the same file again later for the per-device
          // values.
          var cachedProfile = new DeviceProfile( "" );
          var profilePresetProf = new ProfilePresetProf();
          var currentProfileProf = new CurrentProfileProf();
          profilePresetProf.Register( cachedProfile, Array.Empty<PROFILE_PRESET_DATA>() );
          currentProfileProf.Register( cachedProfile, new STRING( "" ) );
          // If the .dat file cannot be opened, the instance is skipped and its .dat file is not
          // deleted.
          if ( !cachedProfile.Start( legacyDatProfilePath, true ) )
          {
            profilePresetProf.Unregister();
            currentProfileProf.Unregister();
            continue;
          }

          var currentProfile = currentProfileProf.Get();
          var profilePresets = profilePresetProf.Get();
          // Both values are read before Stop, and the properties are unregistered right after, so
          // the temporary profile is not used past this point.
          cachedProfile.Stop();

          profilePresetProf.Unregister();
          currentProfileProf.Unregister();

          // Add product cached data
          var profileNameList = new List<string>();
          // The current profile is migrated here only when its name is set, it appears in the
          // legacy preset list, and ParseDatProfile succeeds. Otherwise every preset, the current
          // one included, goes through the leftover loop below.
          if ( currentProfile.Name.Length > 0 )
          {
            // Every legacy entry with the current name; only the first one supplies the color
            // further down.
            var presets = profilePresets.Where( preset => preset.Name == currentProfile.Name ).ToArray();
            if ( presets.Length > 0 )
            {
              // ParseDatProfile writes per-device values into newProfile and merges preset lists
              // into sharedSetting. When it fails, the current profile is left to the leftover
              // loop.
              if ( ParseDatProfile( sharedSetting, legacyDatProfilePath, newProfile, productConfig.Value.Config ) )
              {
                // Chooses a name that does not clash with profiles already migrated, using a fresh
                // snapshot of the keys.
                var profileName = GetUpdateNewProfileName( profileList.Keys.ToList(), currentProfile.Name );
                // Only the first migrated current profile becomes the selected profile.
                if ( currentProducdDefaultProfile.Name.Length == 0 )
                {
                  currentProducdDefaultProfile = new STRING() { Name = profileName };
                }

                // New profile
                var fileInfo = new FileInfo( legacyDatProfilePath );
                var lastTimestamp = UtilTime.GetLoaclTime();
                // FileInfo reports a placeholder time for a missing file, so file times are used
                // only after File.Exists. Otherwise the current time from UtilTime stands.
                if ( System.IO.File.Exists( legacyDatProfilePath ) )
                {
                  lastTimestamp = new DateTimeOffset( fileInfo.LastWriteTimeUtc ).ToUnixTimeSeconds();
                }
                var nameTimestamp = UtilTime.GetLoaclTime();
                var customProfilePath = ProfileManager.GetCustomProfilePath( productConfig.Key, profileName );

                // Legacy per-profile file for the current selection, named from the instance ID
                // and the encoded legacy name. If it exists, its creation time becomes
                // CreatedTimestamp and ParseProfile writes its values to the new custom path.
                var legacyProfilePath = GetLegacyProfilePath( currentProfile.Name, instanceID );
                if ( System.IO.File.Exists( legacyProfilePath ) )
                {
                  fileInfo = new FileInfo( legacyProfilePath );
                  nameTimestamp = new DateTimeOffset( fileInfo.CreationTimeUtc ).ToUnixTimeSeconds();
                  if ( ParseProfile( sharedSetting, legacyProfilePath, customProfilePath, productConfig.Value.Config ) )
                  {
                    QEDebug.QE.Verify( ProductDefaultProfile.DEFAULT_SHERA_NAME_LIST.TryGetValue( productConfig.Key, out var sharedNameList ) );
                    QEDebug.QE.Verify( sharedNameList != null );
                    // Reads back from the custom file just written only the properties in the
                    // product's shared-name list. It copies only those that newProfile lacks, so
                    // values already taken from the .dat file win.
                    var sharedProperties = DeviceProfile.LoadData( customProfilePath, sharedNameList );
                    foreach ( var item in sharedProperties )
                    {
                      if ( !newProfile.ContainsProperty( item.Name ) )
                      {
                        newProfile.SetOrAddProperty( item.Name, item.Value );
                      }
                    }
                  }
                }
                // Writes the accumulated newProfile to the custom path after ParseProfile has
                // written there. For a product with several instances, each save carries the
                // values gathered so far.
                newProfile.SaveAs( customProfilePath );

                // A profile that shares a system preset's name takes that preset's color, Id and
                // SourceId. Any other takes the legacy preset's color and a new GUID.
                // LastTimestamp, ColorTimestamp and NameTimestamp all use the .dat write time.
                var isPresetProfile = PresetProfileExist( profileName, out var presetProfile );
                var profileData = new PROFILE_PRESET_DATA()
                {
                  Name = profileName,
                  Color = isPresetProfile ? presetProfile.Color : presets[0].Color,
                  Id = isPresetProfile ? presetProfile.Id : Guid.NewGuid().ToString(),
                  SourceId = isPresetProfile ? presetProfile.SourceId : "00000000-0000-0000-0000-000000000000",
                  CreatedTimestamp = nameTimestamp,
                  LastTimestamp = lastTimestamp,
                  ColorTimestamp = lastTimestamp,
                  NameTimestamp = lastTimestamp
                };

                profileList[profileName] = profileData;
                // Records the legacy name so that the leftover loop, which compares legacy names,
                // skips the preset just migrated.
                if ( !profileNameList.Contains( currentProfile.Name ) )
                {
                  profileNameList.Add( currentProfile.Name );
                }

                if ( !productNameList.Contains( productConfig.Key ) )
                {
                  productNameList.Add( productConfig.Key );
                }

                // Deleting the legacy .profile is best effort: a failure is logged and the
                // migration goes on. File.Delete raises no exception for a file that does not
                // exist.
                try
                {
                  System.IO.File.Delete( legacyProfilePath );
                }
                catch ( Exception ex )
                {
                  QEDebug.Log.Warning( $"[ProfileUpgrade] Delete " + legacyProfilePath + " failed, Exception:" + ex.Message );
                }
              }
            }
          }

          // Left profile
          foreach ( var profile in profilePresets.Reverse() )
          {
            // Walks the legacy presets from last to first. It skips any name already in
            // profileNameList, which holds the migrated current name and the new names assigned in
            // this loop.
            if ( profileNameList.Contains( profile.Name ) )
              continue;

            var newProfileName = GetUpdateNewProfileName( profileList.Keys.ToList(), profile.Name );
            // The new name is recorded before the checks below. A preset that is skipped or fails
            // to parse still reserves the name in profileNameList, but not in profileList.
            profileNameList.Add( newProfileName );

            // A preset whose new name equals the selected profile's name is skipped, without
            // parsing or deleting its legacy file.
            if ( currentProducdDefaultProfile.Name == newProfileName )
              continue;

            var customProfilePath = ProfileManager.GetCustomProfilePath( productConfig.Key, newProfileName );
            var legacyProfilePath = GetLegacyProfilePath( profile.Name, instanceID );

            var productConfig_ = productConfig.Value.Config;
            var fileInfo = new FileInfo( legacyProfilePath );
            var createdTimestamp = UtilTime.GetLoaclTime();
            var lastTimestamp = UtilTime.GetLoaclTime();
            // When the legacy .profile exists, both timestamps come from it; otherwise both stay
            // at the current time.
            if ( System.IO.File.Exists( legacyProfilePath ) )
            {
              createdTimestamp = new DateTimeOffset( fileInfo.CreationTimeUtc ).ToUnixTimeSeconds();
              lastTimestamp = new DateTimeOffset( fileInfo.LastWriteTimeUtc ).ToUnixTimeSeconds();
            }
            // A preset whose legacy file fails to parse is logged and left in place, with no entry
            // in profileList.
            if ( !ParseProfile( sharedSetting, legacyProfilePath, customProfilePath, productConfig_ ) )
            {
              QEDebug.Log.Warning( $"[ProfileUpgrade] Parse profile failed. Profile=" + customProfilePath );
              continue;
            }

            // Same naming rule as for the current profile. Here the color falls back to this
            // legacy preset's own color, and CreatedTimestamp comes from the file's creation time.
            var isPresetProfile = PresetProfileExist( newProfileName, out var presetProfile );
            var profileData = new PROFILE_PRESET_DATA()
            {
              Name = newProfileName,
              Color = isPresetProfile ? presetProfile.Color : profile.Color,
              Id = isPresetProfile ? presetProfile.Id : Guid.NewGuid().ToString(),
              SourceId = isPresetProfile ? presetProfile.SourceId : "00000000-0000-0000-0000-000000000000",
              CreatedTimestamp = createdTimestamp,
              LastTimestamp = lastTimestamp,
              ColorTimestamp = lastTimestamp,
              NameTimestamp = lastTimestamp
            };

            profileList[newProfileName] = profileData;
            if ( !productNameList.Contains( productConfig.Key ) )
            {
              productNameList.Add( productConfig.Key );
            }

            // Both paths end the iteration. A failed delete is only logged.
            try
            {
              System.IO.File.Delete( legacyProfilePath );
              continue;
            }
            catch ( Exception ex )
            {
              QEDebug.Log.Warning( $"[ProfileUpgrade] Delete " + legacyProfilePath + " failed, Exception:" + ex.Message );
              continue;
            }
          }

          // Delete dat
          try
          {
            // The .dat file is deleted after both loops, whatever the outcome of the single
            // presets. Presets that failed to parse keep their .profile files but lose the .dat
            // file.
            System.IO.File.Delete( legacyDatProfilePath );
          }
          catch ( Exception ex )
          {
            QEDebug.Log.Warning( $"[ProfileUpgrade] Delete file " + legacyDatProfilePath + " failed! Exception:" + ex.Message );
          }
        }

        // Runs after all instances, so the merged shared settings, with preset lists from every
        // instance, are written once. Stop on the per-product profile follows.
        AddProductSharedSetting( newProfile, sharedSetting );
        newProfile.Stop();
      }

      // One captured time stamps every built-in preset.
      long lastTimestamp_ = UtilTime.GetLoaclTime();
      // Select is deferred, so the lambda runs each time the result is enumerated below, giving
      // every returned preset the same four timestamps.
      var productsProfiles = ProfilePreset.PRESETS.Select( preset => { var tmp = preset; tmp.CreatedTimestamp = lastTimestamp_; tmp.LastTimestamp = lastTimestamp_; tmp.NameTimestamp = lastTimestamp_; tmp.ColorTimestamp = lastTimestamp_; return tmp; } );
      var customProfiles = new List<PROFILE_PRESET_DATA>();

      var temp = new List<PROFILE_PRESET_DATA>();
      temp.AddRange( profileList.Select( item => item.Value ) );
      var orderByProfiles = temp;
      // List.Sort is not stable, so profiles with equal CreatedTimestamp may come out in either
      // order. The sorted list also supplies the names passed to FillProductProfileData.
      orderByProfiles.Sort( ( x, y ) => x.CreatedTimestamp.CompareTo( y.CreatedTimestamp ) );      // Order by createdTimestamp

      //  Set device default profile and sort preset in profileList
      if ( profileList.Count == 0 )
      {
        // With nothing migrated, the default preset stays selected and all built-in presets are
        // stored; orderByProfiles is empty here.
        currentProducdDefaultProfile = ProfilePreset.DEFAULT_SELECTED;
        var temp_ = new List<PROFILE_PRESET_DATA>();
        temp_.AddRange( productsProfiles );
        temp_.AddRange( orderByProfiles );
        customProfiles = temp_;
      }
      else
      {
        // If only leftover presets were migrated, the earliest-created one becomes selected.
        // Example: created timestamps 200 and 100 sort to 100 first, so that profile is chosen.
        // The list is non-empty because profileList is.
        if ( currentProducdDefaultProfile.Name.Length == 0 )
        {
          currentProducdDefaultProfile = new STRING( orderByProfiles[0].Name );
        }

        var temp_ = new List<PROFILE_PRESET_DATA>();
        // With migrated profiles, only system presets are kept, ahead of the migrated ones.
        temp_.AddRange( productsProfiles.Where( preset => preset.IsSystem ) );
        temp_.AddRange( orderByProfiles );
        customProfiles = temp_;
      }
      // Replaces the action list with one ADD entry per non-system profile, timed by its
      // LastTimestamp.
      AddProfileAction( customProfiles.ToArray(), m_ProfilePresetActionInfoProf );
      m_ProfilePresetProf.Set( customProfiles.ToArray() );
      m_CurrentProfileProf.Set( currentProducdDefaultProfile );
      m_ProfileProductNameListProf.Set( productNameList.ToArray() );

      // Clearing the device list before Stop means that, once the cleared list is written back, a
      // later Upgrade on the same global profile ends at the empty-list check.
      m_DeviceListProp.Set( new List<DEVICE_ID>() );  // Clear device id list
      m_Profile.Stop();
      m_ProfilePresetActionInfoProf.Unregister();
      m_ProfileProductNameListProf.Unregister();
      m_DeviceListProp.Unregister();
      m_CurrentProfileProf.Unregister();
      m_ProfilePresetProf.Unregister();

      // Runs after the global profile is stopped and its properties are unregistered. Every
      // product in productNameList, including names kept from earlier runs, is paired with every
      // migrated profile name.
      FillProductProfileData( productNameList, orderByProfiles.Select( preset => preset.Name ).ToArray(), currentProducdDefaultProfile.Name );
      QEDebug.Log.Info( $"[ProfileUpgrade] Profile upgrade finished. profile count={profileList.Count}, product count={productNameList.Count}" );
      return true;
    }

    /// <summary>
    /// Matches only system presets by exact name; a non-system preset with the same name does not
    /// count. Returns the first match, or default with false.
    /// </summary>
    private bool PresetProfileExist( string profileName, out PROFILE_PRESET_DATA presetProfile )
    {
      foreach ( var profile in ProfilePreset.PRESETS )
      {
        if ( profile.Name != profileName || profile.IsSystem == false )
          continue;

        presetProfile = profile;
        return true;
      }

      presetProfile = default;
      return false;
    }

    /// <summary>
    /// Builds one ADD action per non-system preset from its Id, Name and LastTimestamp and stores
    /// the array through the given property, replacing its value. An input of only system presets
    /// stores an empty array.
    /// </summary>
    private static void AddProfileAction( PROFILE_PRESET_DATA[] presets, ProfilePresetActionInfoProf profilePresetActionInfoProf )
    {
      var profileActionItemInfo = new List<PROFILE_ACTION_ITEM_INFO>();
      foreach ( var preset in presets )
      {
        if ( preset.IsSystem )
          continue;

        profileActionItemInfo.Add( new PROFILE_ACTION_ITEM_INFO()
        {
          Action = ProfileActionType.ADD,
          ID = preset.Id,
          Name = preset.Name,
          Time = preset.LastTimestamp
        } );
      }

      profilePresetActionInfoProf.Set( profileActionItemInfo.ToArray() );
    }

    /// <summary>
    /// Writes each shared setting into the product profile. For the render EQ, capture EQ and
    /// lighting preset lists, it reads the value back right after writing it and stores a matching
    /// action list with one ADD entry per non-system preset. Other settings are written without an
    /// action list.
    /// </summary>
    private static void AddProductSharedSetting( DeviceProfile profile, Dictionary<string, PROPERTY_ITEM> sharedSettings )
    {
      foreach ( var item in sharedSettings )
      {
        profile.SetOrAddProperty( item.Key, item.Value.Value );

        if ( item.Key == RenderEqPresetProf.NAME )
        {
          var actionInfoList = new List<PROFILE_ACTION_ITEM_INFO>();
          foreach ( var eq in profile.GetProperty( RenderEqPresetProf.NAME, Array.Empty<EQUALIZER_PRESET_DATA>() ) )
          {
            if ( eq.IsSystem )
              continue;

            actionInfoList.Add( new PROFILE_ACTION_ITEM_INFO()
            {
              Action = ProfileActionType.ADD,
              ID = eq.Id,
              Name = eq.Name,
              Time = eq.LastTimestamp
            } );
          }
          profile.SetOrAddProperty( ProfileRenderEqActionInfoProf.NAME, actionInfoList.ToArray() );
        }
        else if ( item.Key == CaptureEqPresetProf.NAME )
        {
          var actionInfoList = new List<PROFILE_ACTION_ITEM_INFO>();
          foreach ( var eq in profile.GetProperty( CaptureEqPresetProf.NAME, Array.Empty<EQUALIZER_PRESET_DATA>() ) )
          {
            if ( eq.IsSystem )
              continue;

            actionInfoList.Add( new PROFILE_ACTION_ITEM_INFO()
            {
              Action = ProfileActionType.ADD,
              ID = eq.Id,
              Name = eq.Name,
              Time = eq.LastTimestamp
            } );
          }
          profile.SetOrAddProperty( ProfileCaptureEqActionInfoProf.NAME, actionInfoList.ToArray() );
        }
        else if ( item.Key == LightPresetProf.NAME )
        {
          var actionInfoList = new List<PROFILE_ACTION_ITEM_INFO>();
          foreach ( var eq in profile.GetProperty( LightPresetProf.NAME, Array.Empty<LIGHTING_PRESET_DATA>() ) )
          {
            if ( eq.IsSystem )
              continue;

            actionInfoList.Add( new PROFILE_ACTION_ITEM_INFO()
            {
              Action = ProfileActionType.ADD,
              ID = eq.Id,
              Name = eq.Name,
              Time = eq.LastTimestamp
            } );
          }
          profile.SetOrAddProperty( ProfileLightingActionInfoProf.NAME, actionInfoList.ToArray() );
        }
      }
    }

    /// <summary>
    /// Describes how one product's legacy data is migrated: the product key, the legacy info layout
    /// ParseProfile reads, the items both parsers copy, and the card-layout property that receives
    /// the card order. A default instance has a null name, the DEFAULT type and no flags.
    /// </summary>
    public struct PROFILE_CONFIG
    {
      public string NewProfileName;
      public LegacyProfileType Type;
      public LegacyProfileItemFlags Flags;
      public bool IsCardLayoutV2;

      public PROFILE_CONFIG( string newProfileName, LegacyProfileType type, LegacyProfileItemFlags flags, bool bCardLayoutV2 = false )
      {
        NewProfileName = newProfileName;
        Type = type;
        Flags = flags;
        IsCardLayoutV2 = bCardLayoutV2;
      }
    }

    /// <summary>
    /// Configs for the two base-station ProductType strings. Both read the base-station layout and
    /// use card layout V2.
    /// </summary>
    private static readonly PROFILE_CONFIG Q950_BASE_STATION_CONFIG = new PROFILE_CONFIG( "q950bs", LegacyProfileType.BASE_STATION, LegacyProfileItemFlags.BASE_STATION, true );
    private static readonly PROFILE_CONFIG Q950X_BASE_STATION_CONFIG = new PROFILE_CONFIG( "q950xbs", LegacyProfileType.BASE_STATION, LegacyProfileItemFlags.BASE_STATION, true );
    /// <summary>
    /// Maps the PID parsed from a DeviceID to its product config. Several keys share a
    /// NewProfileName, which merges those devices into one product. Key 0 is the fallback for
    /// DeviceIDs without a PID. An entry with flags 0 still gets its card layout migrated, because
    /// both parsers handle card layout regardless of flags.
    /// </summary>
    private static readonly Dictionary<UInt16, PROFILE_CONFIG> PID_PRODUCT_NAME_LIST = new Dictionary<ushort, PROFILE_CONFIG>()
    {
      { (UInt16)0x0000, new PROFILE_CONFIG("qaux",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC | LegacyProfileItemFlags.AUX, true) },
      { (UInt16)0x2112, new PROFILE_CONFIG("q50c",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x1F52, new PROFILE_CONFIG("q300",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x2047, new PROFILE_CONFIG("q350b",             LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x206B, new PROFILE_CONFIG("q350",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x20B2, new PROFILE_CONFIG("q350",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x2115, new PROFILE_CONFIG("q360",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x20AB, new PROFILE_CONFIG("q360p",             LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x20A5, new PROFILE_CONFIG("q360x",             LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x2142, new PROFILE_CONFIG("q360x",             LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x1F4C, new PROFILE_CONFIG("q400",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x2039, new PROFILE_CONFIG("q400",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x20EE, new PROFILE_CONFIG("q400",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x218D, new PROFILE_CONFIG("q520",              LegacyProfileType.AIROHA_RENDER_EQ_EX, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC | LegacyProfileItemFlags.AIROHA_EQ_EX) },
      { (UInt16)0x21A7, new PROFILE_CONFIG("q520x",             LegacyProfileType.AIROHA_RENDER_EQ_EX, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC | LegacyProfileItemFlags.AIROHA_EQ_EX) },
      { (UInt16)0x1F46, new PROFILE_CONFIG("q600",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x203C, new PROFILE_CONFIG("q600",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x205C, new PROFILE_CONFIG("q610",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x2125, new PROFILE_CONFIG("q650",              LegacyProfileType.AIROHA_RENDER_EQ_EX, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC | LegacyProfileItemFlags.AIROHA_EQ_EX) },
      { (UInt16)0x2126, new PROFILE_CONFIG("q650",              LegacyProfileType.AIROHA_RENDER_EQ_EX, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC | LegacyProfileItemFlags.AIROHA_EQ_EX) },
      { (UInt16)0x213B, new PROFILE_CONFIG("q650x",             LegacyProfileType.AIROHA_RENDER_EQ_EX, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC | LegacyProfileItemFlags.AIROHA_EQ_EX) },
      { (UInt16)0x213D, new PROFILE_CONFIG("q650x",             LegacyProfileType.AIROHA_RENDER_EQ_EX, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC | LegacyProfileItemFlags.AIROHA_EQ_EX) },
      { (UInt16)0x1F47, new PROFILE_CONFIG("q800",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x203E, new PROFILE_CONFIG("q800",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x2069, new PROFILE_CONFIG("q810",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x219A, new PROFILE_CONFIG("q850",              LegacyProfileType.AIROHA_RENDER_EQ_EX, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC | LegacyProfileItemFlags.AIROHA_EQ_EX) },
      { (UInt16)0x2088, new PROFILE_CONFIG("q910",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.HEAD_TRACKING | LegacyProfileItemFlags.CALIBRATION | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x20A2, new PROFILE_CONFIG("q910p",             LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.HEAD_TRACKING | LegacyProfileItemFlags.CALIBRATION | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x209D, new PROFILE_CONFIG("q910x",             LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.HEAD_TRACKING | LegacyProfileItemFlags.CALIBRATION | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x2147, new PROFILE_CONFIG("q910xb",            LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.HEAD_TRACKING | LegacyProfileItemFlags.CALIBRATION | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x2127, new PROFILE_CONFIG("q950",              LegacyProfileType.AIROHA_RENDER_EQ_EX, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.HEAD_TRACKING | LegacyProfileItemFlags.CALIBRATION | LegacyProfileItemFlags.MIC_DSP_DRC | LegacyProfileItemFlags.AIROHA_EQ_EX) },
      { (UInt16)0x2128, new PROFILE_CONFIG("q950",              LegacyProfileType.AIROHA_RENDER_EQ_EX, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.HEAD_TRACKING | LegacyProfileItemFlags.CALIBRATION | LegacyProfileItemFlags.MIC_DSP_DRC | LegacyProfileItemFlags.AIROHA_EQ_EX) },
      { (UInt16)0x213E, new PROFILE_CONFIG("q950x",             LegacyProfileType.AIROHA_RENDER_EQ_EX, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.HEAD_TRACKING | LegacyProfileItemFlags.CALIBRATION | LegacyProfileItemFlags.MIC_DSP_DRC | LegacyProfileItemFlags.AIROHA_EQ_EX) },
      { (UInt16)0x2140, new PROFILE_CONFIG("q950x",             LegacyProfileType.AIROHA_RENDER_EQ_EX, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.HEAD_TRACKING | LegacyProfileItemFlags.CALIBRATION | LegacyProfileItemFlags.MIC_DSP_DRC | LegacyProfileItemFlags.AIROHA_EQ_EX) },
      { (UInt16)0x1F48, new PROFILE_CONFIG("qone",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.HEAD_TRACKING | LegacyProfileItemFlags.CALIBRATION | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x203A, new PROFILE_CONFIG("qone",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.HEAD_TRACKING | LegacyProfileItemFlags.CALIBRATION | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x20C2, new PROFILE_CONFIG("qone",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.HEAD_TRACKING | LegacyProfileItemFlags.CALIBRATION | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x205F, new PROFILE_CONFIG("qstream",           LegacyProfileType.DEFAULT, LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.HIDV1_LIGHTING_VUMETER | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC | LegacyProfileItemFlags.POLAR_PATTERN) },
      { (UInt16)0x20AF, new PROFILE_CONFIG("qstreamtalk",       LegacyProfileType.DEFAULT, LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x20B0, new PROFILE_CONFIG("qstreamstudio",     LegacyProfileType.DEFAULT, LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.HIDV1_LIGHTING | LegacyProfileItemFlags.HIDV1_LIGHTING_VUMETER | LegacyProfileItemFlags.MIC_DSP_NG | LegacyProfileItemFlags.MIC_DSP_NR | LegacyProfileItemFlags.MIC_DSP_DRC | LegacyProfileItemFlags.POLAR_PATTERN) },
      { (UInt16)0x20ED, new PROFILE_CONFIG("qstreamwireless",   LegacyProfileType.DEFAULT, 0 ) },
      { (UInt16)0x208A, new PROFILE_CONFIG("qtws",              LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x209B, new PROFILE_CONFIG("qtwscn",            LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_DRC) },
      { (UInt16)0x20BE, new PROFILE_CONFIG("qtwsair",           LegacyProfileType.DEFAULT, LegacyProfileItemFlags.RENDER_EQ | LegacyProfileItemFlags.CAPTURE_EQ | LegacyProfileItemFlags.SPATIAL_SOUND | LegacyProfileItemFlags.MIC_DSP_DRC) }
    };

    /// <summary>
    /// Product key mapped to its config and instance IDs. It is filled by AddProductConfig in the
    /// device loop, read in the migration loop, and not cleared between calls.
    /// </summary>
    private readonly Dictionary<string, PRODUCT_PROFILE_CONFIG> m_ProductConfigList = new Dictionary<string, PRODUCT_PROFILE_CONFIG>();
    /// <summary>
    /// The global profile. The five property objects below are attached to it only between
    /// registration and unregistration inside Upgrade.
    /// </summary>
    private readonly DeviceProfile m_Profile = new DeviceProfile();
    private readonly ProfilePresetProf m_ProfilePresetProf = new ProfilePresetProf();
    private readonly CurrentProfileProf m_CurrentProfileProf = new CurrentProfileProf();
    private readonly DeviceIDListProp m_DeviceListProp = new DeviceIDListProp();
    private readonly ProfileProductNameListProf m_ProfileProductNameListProf = new ProfileProductNameListProf();
    private readonly ProfilePresetActionInfoProf m_ProfilePresetActionInfoProf = new ProfilePresetActionInfoProf();
    
    /// <summary>
    /// Pairs a product's config with every instance ID grouped under it. Being a struct that holds
    /// a list reference, its copies share the same list.
    /// </summary>
    public struct PRODUCT_PROFILE_CONFIG
    {
      public List<UInt32> InstanceIDs;
      public PROFILE_CONFIG Config;

      /// <summary>
      /// Lets new PRODUCT_PROFILE_CONFIG { ... } start with an empty list.
      /// default(PRODUCT_PROFILE_CONFIG) does not run this constructor and leaves InstanceIDs null.
      /// </summary>
      public PRODUCT_PROFILE_CONFIG()
      {
        InstanceIDs = new List<UInt32>();
        Config = new PROFILE_CONFIG();
      }
    }

    /// <summary>
    /// Selects which of the three registered info properties ParseProfile reads from a legacy
    /// .profile file.
    /// </summary>
    public enum LegacyProfileType
    {
      DEFAULT,
      AIROHA_RENDER_EQ_EX,
      BASE_STATION
    }

    /// <summary>
    /// Bit set of legacy items to migrate. ParseDatProfile and ParseProfile test flags with HasFlag
    /// and copy the matching properties.
    /// </summary>
    [Flags]
    public enum LegacyProfileItemFlags : UInt32
    {
      RENDER_EQ                 = ( 1 << 0 ),
      CAPTURE_EQ                = ( 1 << 1 ),
      HIDV1_LIGHTING            = ( 1 << 2 ),
      HIDV1_LIGHTING_VUMETER    = ( 1 << 3 ),
      SPATIAL_SOUND             = ( 1 << 4 ),
      HEAD_TRACKING             = ( 1 << 5 ),
      CALIBRATION               = ( 1 << 6 ),
      MIC_MUTE                  = ( 1 << 7 ),
      MIC_VOLUME                = ( 1 << 8 ),
      MIC_DSP_NG                = ( 1 << 9 ),
      MIC_DSP_NR                = ( 1 << 10 ),
      MIC_DSP_DRC               = ( 1 << 11 ),
      SIDETONE_SOFTWARE         = ( 1 << 12 ),
      SIDETONE_HIDV1            = ( 1 << 13 ),
      SIDETONE_HIDV3            = ( 1 << 14 ),
      GAME_CHAT_BALANCE         = ( 1 << 15 ),
      AUDIO_VOICE_BALANCE       = ( 1 << 16 ),
      POLAR_PATTERN             = ( 1 << 17 ),
      AUTO_POWER_OFF            = ( 1 << 18 ),
      AE_SPATIAL_SOUND          = ( 1 << 19 ),
      AIROHA_EQ_EX              = ( 1 << 20 ),
      BASE_STATION              = ( 1 << 21 ),
      AUX                       = ( 1 << 22 ),
      VUMETER                   = ( 1 << 23 )
    }

    public interface IProfileOperation
    {
      bool Parse( string path );
    }

    /// <summary>
    /// Device ProductType strings that are skipped in the device loop and get no migrated profile.
    /// </summary>
    private static readonly string[] IGNORE_PRODUCTS = { "Q650Proxy", "Q650XProxy", "Q650UACProxy", "Q650XUACProxy", "Q950Proxy", "Q950XProxy" };
    /// <summary>
    /// The first call for a product name stores the given config; later calls only append the
    /// instance ID, so a later config for the same name is ignored. Appending works because the
    /// struct copy from TryGetValue shares the stored list. Example: two calls with the same name
    /// and IDs 5, then 9, leave one entry listing 5 and 9. Duplicates are not filtered here.
    /// </summary>
    public void AddProductConfig( string productName, UInt32 instanceID, in PROFILE_CONFIG config )
    {
      if ( m_ProductConfigList.TryGetValue( productName, out var item ) )
      {
        item.InstanceIDs.Add( instanceID );
      }
      else
      {
        item = new PRODUCT_PROFILE_CONFIG { Config = config };
        item.InstanceIDs.Add( instanceID );
        m_ProductConfigList.Add( productName, item );
      }
    }

    /// <summary>
    /// Scans DEFAULT_PROFILE_DATA_LIST for the first entry keyed by the product name and returns
    /// the Property of each of its shared settings. An unknown product yields an empty array.
    /// </summary>
    private static PROPERTY_ITEM[] GetSharedSetting( string productName )
    {
      foreach ( var item in ProductDefaultProfile.DEFAULT_PROFILE_DATA_LIST )
      {
        if ( item.Key != productName )
          continue;

        var propertyItems = new List<PROPERTY_ITEM>();
        propertyItems.AddRange( item.Value.SharedSettings.Select( value => value.Property ) );

        return propertyItems.ToArray();
      }

      return Array.Empty<PROPERTY_ITEM>();
    }

    /// <summary>
    /// Copies per-device values from a legacy .dat file into deviceProfile and merges its preset
    /// collections into sharedSetting, item by item as config.Flags allows. Each value is copied
    /// only when the legacy file holds its property, and list values only when non-empty. Returns
    /// false only when the file cannot be started.
    /// </summary>
    public static bool ParseDatProfile( Dictionary<string, PROPERTY_ITEM> sharedSetting, string legacyDatProfilePath, DeviceProfile deviceProfile, in PROFILE_CONFIG config )
    {
      var profile = new DeviceProfile();
      if ( !profile.Start( legacyDatProfilePath, true ) )
      {
        QEDebug.Log.Error( "[ProfileUpgrade] Start profile failed. Path=" + legacyDatProfilePath );
        return false;
      }

      // Card layout is copied regardless of flags. V2 products read and write only the V2
      // property, other products only the older one, and an empty card list is not copied.
      if ( config.IsCardLayoutV2 )
      {
        if ( profile.ContainsProperty( CardLayoutOrderV2Prof.NAME ) )
        {
          var cardInfos = profile.GetProperty( CardLayoutOrderV2Prof.NAME, Array.Empty<CARD_INFO>() );

          if ( cardInfos.Length != 0 )
          { deviceProfile.SetOrAddProperty( CardLayoutOrderV2Prof.NAME, cardInfos ); }
        }
      }
      else if ( profile.ContainsProperty( CardLayoutOrderProf.NAME ) )
      {
        var cardInfos = profile.GetProperty( CardLayoutOrderProf.NAME, Array.Empty<CARD_INFO>() );

        if ( cardInfos.Length != 0 )
        { deviceProfile.SetOrAddProperty( CardLayoutOrderProf.NAME, cardInfos ); }
      }

      // The preset list goes to the product-wide sharedSetting through AdjustEqualizerData, while
      // the selected preset name goes to the device profile. The shared dictionary must already
      // hold a render EQ entry.
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.RENDER_EQ ) )
      {
        if ( profile.ContainsProperty( RenderEqPresetProf.NAME ) )
        {
          var renderEq = profile.GetProperty( RenderEqPresetProf.NAME, Array.Empty<EQUALIZER_PRESET_DATA>() );
          if ( renderEq.Length > 0 )
          {
            QEDebug.QE.Verify( sharedSetting.ContainsKey( RenderEqPresetProf.NAME ) );

            var renderEqData = AdjustEqualizerData( (EQUALIZER_PRESET_DATA[])sharedSetting[RenderEqPresetProf.NAME].Value, renderEq );
            sharedSetting[RenderEqPresetProf.NAME] = new PROPERTY_ITEM( RenderEqPresetProf.NAME, renderEqData );
          }
        }

        if ( profile.ContainsProperty( RenderCurrentEqProf.NAME ) )
        {
          var renderEq = profile.GetProperty( RenderCurrentEqProf.NAME, new STRING() );
          if ( renderEq.Name.Length > 0 )
          {
            deviceProfile.SetOrAddProperty( RenderCurrentEqProf.NAME, renderEq );
          }
        }
      }
      // Capture EQ merges the same way as render EQ, reading the shared entry by key.
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.CAPTURE_EQ ) )
      {
        if ( profile.ContainsProperty( CaptureEqPresetProf.NAME ) )
        {
          var captureEq = profile.GetProperty( CaptureEqPresetProf.NAME, Array.Empty<EQUALIZER_PRESET_DATA>() );
          if ( captureEq.Length > 0 )
          {
            var captureEqData = AdjustEqualizerData( (EQUALIZER_PRESET_DATA[])sharedSetting[CaptureEqPresetProf.NAME].Value, captureEq );
            sharedSetting[CaptureEqPresetProf.NAME] = new PROPERTY_ITEM( CaptureEqPresetProf.NAME, captureEqData );
          }
        }

        if ( profile.ContainsProperty( CaptureCurrentEqProf.NAME ) )
        {
          var captureEq = profile.GetProperty( CaptureCurrentEqProf.NAME, new STRING() );
          if ( captureEq.Name.Length > 0 )
          {
            deviceProfile.SetOrAddProperty( CaptureCurrentEqProf.NAME, captureEq );
          }
        }
      }

      // Lighting presets merge through AdjustLightingData, which adds nothing beyond ten names.
      // The selection and the on-state go to the device profile.
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.HIDV1_LIGHTING ) )
      {
        if ( profile.ContainsProperty( LightPresetProf.NAME ) )
        {
          var lighting = profile.GetProperty( LightPresetProf.NAME, Array.Empty<LIGHTING_PRESET_DATA>() );
          if ( lighting.Length > 0 )
          {
            var lightData = AdjustLightingData( (LIGHTING_PRESET_DATA[])sharedSetting[LightPresetProf.NAME].Value, lighting );
            sharedSetting[LightPresetProf.NAME] = new PROPERTY_ITEM( LightPresetProf.NAME, lightData );
          }
        }

        if ( profile.ContainsProperty( CurrentLightProf.NAME ) )
        {
          var lighting = profile.GetProperty( CurrentLightProf.NAME, new STRING() );
          if ( lighting.Name.Length > 0 )
          {
            deviceProfile.SetOrAddProperty( CurrentLightProf.NAME, lighting );
          }
        }

        if ( profile.ContainsProperty( LightingOnProf.NAME ) )
        {
          var light = profile.GetProperty( LightingOnProf.NAME, (byte)1 );
          deviceProfile.SetOrAddProperty( LightingOnProf.NAME, light );
        }
      }

      // Each spatial-sound value is copied as stored whenever its property exists; these single
      // values get no empty check.
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.SPATIAL_SOUND ) )
      {
        if ( profile.ContainsProperty( HXSpatialSoundTypeProf.NAME ) )
        {
          var spatialSound = profile.GetProperty( HXSpatialSoundTypeProf.NAME, new HX_SPATIAL_SOUND_TYPE() );
          deviceProfile.SetOrAddProperty( HXSpatialSoundTypeProf.NAME, spatialSound );
        }

        if ( profile.ContainsProperty( HXHeadSizeDataProf.NAME ) )
        {
          var headSize = profile.GetProperty( HXHeadSizeDataProf.NAME, new HX_HEAD_SIZE_DATA() );
          deviceProfile.SetOrAddProperty( HXHeadSizeDataProf.NAME, headSize );
        }

        if ( profile.ContainsProperty( HXRoomTypeProf.NAME ) )
        {
          var roomType = profile.GetProperty( HXRoomTypeProf.NAME, new HX_ROOM_TYPE() );
          deviceProfile.SetOrAddProperty( HXRoomTypeProf.NAME, roomType );
        }
      }

      // On this path, calibration usage and file go straight into the device profile, whereas
      // ParseProfile merges the file name into sharedSetting.
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.CALIBRATION ) )
      {
        if ( profile.ContainsProperty( HXCalibrationUsageProf.NAME ) )
        {
          var calibrationUsage = profile.GetProperty( HXCalibrationUsageProf.NAME, new HX_CALIBRATION_USAGE() );
          deviceProfile.SetOrAddProperty( HXCalibrationUsageProf.NAME, calibrationUsage );
        }

        if ( profile.ContainsProperty( HXCalibrationFileProf.NAME ) )
        {
          var calibrationName = profile.GetProperty( HXCalibrationFileProf.NAME, new HX_CALIBRATION_FILE() );
          deviceProfile.SetOrAddProperty( HXCalibrationFileProf.NAME, calibrationName );
        }
      }

      // The single-value items from here through the scene type follow one pattern: copy when
      // present; otherwise the device profile is left without the property.
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.MIC_MUTE ) )
      {
        if ( profile.ContainsProperty( MicrophoneStateProf.NAME ) )
        {
          var data = profile.GetProperty( MicrophoneStateProf.NAME, (byte)1 );
          deviceProfile.SetOrAddProperty( MicrophoneStateProf.NAME, data );
        }
      }

      if ( config.Flags.HasFlag( LegacyProfileItemFlags.MIC_VOLUME ) )
      {
        if ( profile.ContainsProperty( MicDeviceVolumeProf.NAME ) )
        {
          var data = profile.GetProperty( MicDeviceVolumeProf.NAME, 1.00f );
          deviceProfile.SetOrAddProperty( MicDeviceVolumeProf.NAME, data );
        }
      }

      if ( config.Flags.HasFlag( LegacyProfileItemFlags.SIDETONE_SOFTWARE ) )
      {
        if ( profile.ContainsProperty( SoftwareSidetoneLevelProf.NAME ) )
        {
          var data = profile.GetProperty( SoftwareSidetoneLevelProf.NAME, new SIDETONE_LEVEL() );
          deviceProfile.SetOrAddProperty( SoftwareSidetoneLevelProf.NAME, data );
        }
      }

      if ( config.Flags.HasFlag( LegacyProfileItemFlags.SIDETONE_HIDV1 ) )
      {
        if ( profile.ContainsProperty( SidetoneLevelProf.NAME ) )
        {
          var data = profile.GetProperty( SidetoneLevelProf.NAME, new SIDETONE_LEVEL() );
          deviceProfile.SetOrAddProperty( SidetoneLevelProf.NAME, data );
        }
      }

      if ( config.Flags.HasFlag( LegacyProfileItemFlags.SIDETONE_HIDV3 ) )
      {
        if ( profile.ContainsProperty( HIDV3SidetoneProf.NAME ) )
        {
          var data = profile.GetProperty( HIDV3SidetoneProf.NAME, new HIDV3_STATUS_LEVEL() );
          deviceProfile.SetOrAddProperty( HIDV3SidetoneProf.NAME, data );
        }
      }

      if ( config.Flags.HasFlag( LegacyProfileItemFlags.POLAR_PATTERN ) )
      {
        if ( profile.ContainsProperty( PolarPatternProf.NAME ) )
        {
          var data = profile.GetProperty( PolarPatternProf.NAME, new POLAR_PATTERN() );
          deviceProfile.SetOrAddProperty( PolarPatternProf.NAME, data );
        }
      }

      if ( config.Flags.HasFlag( LegacyProfileItemFlags.AE_SPATIAL_SOUND ) )
      {
        if ( profile.ContainsProperty( AESpatialSoundTypeProf.NAME ) )
        {
          var data = profile.GetProperty( AESpatialSoundTypeProf.NAME, new AE_SPATIAL_SOUND_TYPE() );
          deviceProfile.SetOrAddProperty( AESpatialSoundTypeProf.NAME, data );
        }

        if ( profile.ContainsProperty( AERSceneTypeProf.NAME ) )
        {
          var data = profile.GetProperty( AERSceneTypeProf.NAME, new AE_SCENE_TYPE() );
          deviceProfile.SetOrAddProperty( AERSceneTypeProf.NAME, data );
        }
      }

      // Merges the legacy per-name EqEx data into the shared dictionary. Shared entries come first
      // in the concatenation, and DistinctBy keeps the first of each key, so shared values win.
      // Example: shared {A: x} and legacy {A: y, B: z} give {A: x, B: z}.
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.AIROHA_EQ_EX ) ) 
      {
        if ( profile.ContainsProperty( AirohaExRenderEqExDataProf.NAME ) )
        {
          var renderEqDatas = profile.GetProperty( AirohaExRenderEqExDataProf.NAME, new Dictionary<string, AIROHA_EQ_EX_DATA>() );
          if ( renderEqDatas.Count > 0 )
          {
            var renderEqExData = ((Dictionary<string, AIROHA_EQ_EX_DATA>)sharedSetting[AirohaExRenderEqExDataProf.NAME].Value).Concat(renderEqDatas).DistinctBy(item => item.Key).ToDictionary(item=>item.Key, item=>item.Value);
            sharedSetting[AirohaExRenderEqExDataProf.NAME] = new PROPERTY_ITEM( AirohaExRenderEqExDataProf.NAME, renderEqExData );
          }
        }
      }

      // Base-station devices copy the selected lighting effect list when it is non-empty, and the
      // lighting on-state when it is present.
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.BASE_STATION ) )
      {
        if ( profile.ContainsProperty( Lighting2DataSelectedListProf.NAME ) )
        {
          var lighting = profile.GetProperty( Lighting2DataSelectedListProf.NAME, Array.Empty<LIGHTING2_EFFECT>() );
          if (lighting.Length > 0)
          {
            deviceProfile.SetOrAddProperty( Lighting2DataSelectedListProf.NAME, lighting );
          }
        }

        if ( profile.ContainsProperty( LightingOnProf.NAME ) )
        {
          var light = profile.GetProperty( LightingOnProf.NAME, (byte)1 );
          deviceProfile.SetOrAddProperty( LightingOnProf.NAME, light );
        }
      }

      // The newer bind status is preferred; when only the older property exists, its value is
      // stored under the newer name. Either way it goes to sharedSetting, not to the device
      // profile.
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.AUX ) )
      {
        if ( profile.ContainsProperty( AUXBindStatusV2Prof.NAME ) )
        {
          var bind = profile.GetProperty( AUXBindStatusV2Prof.NAME, new AUX_BIND() );
          sharedSetting[AUXBindStatusV2Prof.NAME] = new PROPERTY_ITEM( AUXBindStatusV2Prof.NAME, bind );
        }
        else if ( profile.ContainsProperty( AUXBindStatusProf.NAME ) )                  // Old AUXBindStatusProf
        {
          var bind = profile.GetProperty( AUXBindStatusProf.NAME, new AUX_BIND() );
          sharedSetting[AUXBindStatusV2Prof.NAME] = new PROPERTY_ITEM( AUXBindStatusV2Prof.NAME, bind );
        }
      }

      // Also writes a first-switch byte: 1 when the stored state is UNKNOWN, 0 otherwise. Example:
      // a stored UNKNOWN state writes 1.
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.VUMETER ) )
      {
        if ( profile.ContainsProperty( VUMeterStateProf.NAME ) )
        {
          var vumeterState = profile.GetProperty( VUMeterStateProf.NAME, new VUMETER_STATE() { eValue = VUMeterState.UNKNOWN } );
          deviceProfile.SetOrAddProperty( VUMeterStateProf.NAME, vumeterState );
          deviceProfile.SetOrAddProperty( VUMeterStateFistSwitchProf.NAME, (byte)( vumeterState.eValue == VUMeterState.UNKNOWN ? 1 : 0 ) );
        }
      }

      profile.Stop();
      return true;
    }

    /// <summary>
    /// Reads one legacy .profile file through the info property chosen by config.Type, writes
    /// per-device values into a new profile file at newProfilePath, and merges preset data into
    /// sharedSetting. Unlike ParseDatProfile, most single values are written whenever their flag is
    /// set, with no check that the legacy file held them. Returns false when either file cannot be
    /// started or the type is not handled.
    /// </summary>
    public static bool ParseProfile( Dictionary<string, PROPERTY_ITEM> sharedSetting, string legacyProfilePath, string newProfilePath, in PROFILE_CONFIG config )
    {
      ProfileInfoProf profileInfo = new ProfileInfoProf();
      AirohaEqExProfileInfoProf profileInfoAirohaEqEx = new AirohaEqExProfileInfoProf();
      ProfileInfoBaseStationExProf profileInfoBaseStationEx = new ProfileInfoBaseStationExProf();

      DeviceProfile profile = new DeviceProfile();
      // All three info properties are registered before Start, because the legacy layout is only
      // chosen afterwards from config.Type.
      profileInfo.Register( profile, new ProfileInfo() );
      profileInfoAirohaEqEx.Register( profile, new ProfileInfoAirohaEqEx() );
      profileInfoBaseStationEx.Register( profile, new ProfileInfoBaseStationEx() );

      if ( !profile.Start( legacyProfilePath, true ) )
      {
        QEDebug.Log.Error( "[ProfileUpgrade] Start profile failed. Path=" + legacyProfilePath );
        profileInfoBaseStationEx.Unregister();
        profileInfoAirohaEqEx.Unregister();
        profileInfo.Unregister();
        return false;
      }

      ProfileInfoBase profileInfobase;
      // The chosen value is cast below to the class each flag needs: ProfileInfo for most items,
      // ProfileInfoAirohaEqEx for the EqEx flag and ProfileInfoBaseStationEx for BASE_STATION. A
      // config whose Type and Flags do not fit together makes a cast throw InvalidCastException.
      switch ( config.Type )
      {
        case LegacyProfileType.DEFAULT:
          profileInfobase = profileInfo.Get();
          break;
        case LegacyProfileType.AIROHA_RENDER_EQ_EX:
          profileInfobase = profileInfoAirohaEqEx.Get();
          break;
        case LegacyProfileType.BASE_STATION:
          profileInfobase = profileInfoBaseStationEx.Get();
          break;
        default:
          QEDebug.Log.Error( $"[ProfileUpgrade] Unsupported legacy profile type. Type={config.Type}" );
          profile.Stop();
          profileInfo.Unregister();
          profileInfoAirohaEqEx.Unregister();
          return false;
      }

      var newProfile = new DeviceProfile();
      // The new file is started with false as the second argument, whereas the legacy files are
      // started with true.
      if ( !newProfile.Start( newProfilePath, false ) )
      {
        QEDebug.Log.Error( "[ProfileUpgrade] Start profile failed. Path=" + newProfilePath );
        profile.Stop();
        profileInfoBaseStationEx.Unregister();
        profileInfoAirohaEqEx.Unregister();
        profileInfo.Unregister();
        return false;
      }

      // An empty card order is not written; V2 products get it under the V2 property.
      if ( profileInfobase.CardLayoutOrder.Length != 0 )
      {
        if ( config.IsCardLayoutV2 )
        {
          newProfile.SetOrAddProperty( CardLayoutOrderV2Prof.NAME, profileInfobase.CardLayoutOrder );
        }
        else
        {
          newProfile.SetOrAddProperty( CardLayoutOrderProf.NAME, profileInfobase.CardLayoutOrder );
        }
      }

      // Render EQ presets merge into sharedSetting, and the selected name is written to the new
      // profile only when non-empty.
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.RENDER_EQ ) )
      {
        var tmp = (ProfileInfo)profileInfobase;
        QEDebug.QE.Verify( sharedSetting.ContainsKey( RenderEqPresetProf.NAME ) );
        if ( tmp.RenderEqData.Length > 0 )
        {
          var renderEqData = AdjustEqualizerData( (EQUALIZER_PRESET_DATA[])sharedSetting[RenderEqPresetProf.NAME].Value, tmp.RenderEqData );
          sharedSetting[RenderEqPresetProf.NAME] = new PROPERTY_ITEM( RenderEqPresetProf.NAME, renderEqData );
        }

        if ( tmp.RenderEqName.Name.Length > 0 )
        {
          newProfile.SetOrAddProperty( RenderCurrentEqProf.NAME, tmp.RenderEqName );
        }
      }
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.CAPTURE_EQ ) )
      {
        var tmp = (ProfileInfo)profileInfobase;
        if ( tmp.CaptureEqData.Length > 0 )
        {
          var captureEqData = AdjustEqualizerData( (EQUALIZER_PRESET_DATA[])sharedSetting[CaptureEqPresetProf.NAME].Value, tmp.CaptureEqData );
          sharedSetting[CaptureEqPresetProf.NAME] = new PROPERTY_ITEM( CaptureEqPresetProf.NAME, captureEqData );
        }

        if ( tmp.CaptureEqName.Name.Length > 0 )
        {
          newProfile.SetOrAddProperty( CaptureCurrentEqProf.NAME, tmp.CaptureEqName );
        }
      }
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.HIDV1_LIGHTING ) )
      {
        var tmp = (ProfileInfo)profileInfobase;
        if ( tmp.LightData.Length > 0 )
        {
          var lightData = AdjustLightingData( (LIGHTING_PRESET_DATA[])sharedSetting[LightPresetProf.NAME].Value, tmp.LightData );
          sharedSetting[LightPresetProf.NAME] = new PROPERTY_ITEM( LightPresetProf.NAME, lightData );
        }

        if ( tmp.LightName.Name.Length > 0 )
        {
          newProfile.SetOrAddProperty( CurrentLightProf.NAME, tmp.LightName );
        }

        // When the flag is set, the lighting on-state is always written, converted from LightState
        // by BYTE.Convert.
        newProfile.SetOrAddProperty( LightingOnProf.NAME, BYTE.Convert( tmp.LightState ) );
      }
      // Written from the info object without a presence check, so whatever the info object holds
      // lands in the new profile.
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.SPATIAL_SOUND ) )
      {
        var tmp = (ProfileInfo)profileInfobase;
        newProfile.SetOrAddProperty( HXSpatialSoundTypeProf.NAME, tmp.SpatialSoundType );
        newProfile.SetOrAddProperty( HXHeadSizeDataProf.NAME, tmp.HeadSize );
        newProfile.SetOrAddProperty( HXRoomTypeProf.NAME, tmp.RoomType );
      }
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.CALIBRATION ) )
      {
        var tmp = (ProfileInfo)profileInfobase;
        // Keeps the larger calibration file name as ordered by String.Compare: when the shared
        // name sorts before the legacy one, the legacy file replaces it in sharedSetting. Example:
        // shared a.cal and legacy b.cal compare below zero, so b.cal is taken; equal names keep
        // the shared entry.
        if ( String.Compare( ( (HX_CALIBRATION_FILE)sharedSetting[HXCalibrationFileProf.NAME].Value ).fileName, tmp.CalibrationFile.fileName ) < 0 )
        {
          sharedSetting[HXCalibrationFileProf.NAME] = new PROPERTY_ITEM( LightPresetProf.NAME, tmp.CalibrationFile );
          var calibrationUsage = (HX_CALIBRATION_USAGE)sharedSetting[HXCalibrationUsageProf.NAME].Value;
          sharedSetting[HXCalibrationUsageProf.NAME] = new PROPERTY_ITEM( HXCalibrationUsageProf.NAME, calibrationUsage );
        }
      }

      if ( config.Flags.HasFlag( LegacyProfileItemFlags.MIC_MUTE ) )
      {
        var tmp = (ProfileInfo)profileInfobase;
        newProfile.SetOrAddProperty( MicrophoneStateProf.NAME, BYTE.Convert( tmp.MicrophoneState ) );
      }

      if ( config.Flags.HasFlag( LegacyProfileItemFlags.MIC_VOLUME ) )
      {
        var tmp = (ProfileInfo)profileInfobase;
        newProfile.SetOrAddProperty( MicDeviceVolumeProf.NAME, tmp.MicrophoneVolume );
      }

      if ( config.Flags.HasFlag( LegacyProfileItemFlags.SIDETONE_SOFTWARE ) )
      {
        var tmp = (ProfileInfo)profileInfobase;
        newProfile.SetOrAddProperty( SoftwareSidetoneLevelProf.NAME, tmp.SidetoneLevel );
      }

      if ( config.Flags.HasFlag( LegacyProfileItemFlags.SIDETONE_HIDV1 ) )
      {
        var tmp = (ProfileInfo)profileInfobase;
        newProfile.SetOrAddProperty( SidetoneLevelProf.NAME, tmp.SidetoneLevel );
      }

      if ( config.Flags.HasFlag( LegacyProfileItemFlags.SIDETONE_HIDV3 ) )
      {
        var tmp = (ProfileInfo)profileInfobase;
        // Builds the HIDV3 value from the same sidetone level: enabled when the level's enum value
        // is above zero, with the level converted by ToByte.
        newProfile.SetOrAddProperty( HIDV3SidetoneProf.NAME, new HIDV3_STATUS_LEVEL( (byte)tmp.SidetoneLevel.eValue > 0, tmp.SidetoneLevel.ToByte() ) );
      }
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.POLAR_PATTERN ) )
      {
        var tmp = (ProfileInfo)profileInfobase;
        newProfile.SetOrAddProperty( PolarPatternProf.NAME, tmp.PolarPattern );
      }
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.AE_SPATIAL_SOUND ) )
      {
        var tmp = (ProfileInfo)profileInfobase;
        newProfile.SetOrAddProperty( AESpatialSoundTypeProf.NAME, tmp.AESpatialSoundType );
        newProfile.SetOrAddProperty( AERSceneTypeProf.NAME, tmp.AESceneType );
      }
      if ( config.Flags.HasFlag( LegacyProfileItemFlags.AIROHA_EQ_EX ) )
      {
        var tmp = (ProfileInfoAirohaEqEx)profileInfobase;
        if ( tmp.AirohaExRenderEqData.Length > 0 )
        {
          var oldDatas = (Dictionary<string, AIROHA_EQ_EX_DATA>)sharedSetting[AirohaExRenderEqExDataProf.NAME].Value;
          // Collects the legacy EqEx pairs by preset name and merges them after the shared
          // entries, so for a name present in both, the shared value is kept.
          var newDatas1 = tmp.AirohaExRenderEqData.Select(item=>(item.Data.Name, item.ExData)).Distinct().ToDictionary(item => item.Item1, item =>item.ExData);
          var renderEqData = oldDatas.Concat(newDatas1).DistinctBy(item => item.Key).ToDictionary(item => item.Key, item => item.Value);
          sharedSetting[AirohaExRenderEqExDataProf.NAME] = new PROPERTY_ITEM( LightPresetProf.NAME, renderEqData );

          // need to adjust the official equalizer profile
          var oldEqDatas = (EQUALIZER_PRESET_DATA[])sharedSetting[RenderEqPresetProf.NAME].Value;
          // The Data part of each legacy EqEx entry is also merged into the shared render EQ
          // preset list, the same way as plain render EQ presets.
          List<EQUALIZER_PRESET_DATA> newEqDatas = new List<EQUALIZER_PRESET_DATA>();
          newEqDatas.AddRange(tmp.AirohaExRenderEqData.Select(item => item.Data));
          var sharedRenderEqData = AdjustEqualizerData( oldEqDatas, newEqDatas.ToArray() );
          sharedSetting[RenderEqPresetProf.NAME] = new PROPERTY_ITEM( RenderEqPresetProf.NAME, sharedRenderEqData );
        }
      }

      if ( config.Flags.HasFlag( LegacyProfileItemFlags.BASE_STATION ) )
      {
        // Base-station files copy the lighting effect list when it is non-empty and always write
        // the on-state converted by BYTE.Convert.
        var tmp = ( (ProfileInfoBaseStationEx)profileInfobase ).Lighting2;
        if ( tmp.EffectList.Length > 0 )
        {
          newProfile.SetOrAddProperty( Lighting2DataSelectedListProf.NAME, tmp.EffectList );
        }

        newProfile.SetOrAddProperty( LightingOnProf.NAME, BYTE.Convert( tmp.IsLightingOn ) );
      }

      // The new file is stopped before the legacy one, and the info properties are unregistered in
      // reverse order of registration.
      newProfile.Stop();
      profile.Stop();
      profileInfoBaseStationEx.Unregister();
      profileInfoAirohaEqEx.Unregister();
      profileInfo.Unregister();
      return true;
    }

    /// <summary>
    /// Merges legacy equalizer presets into the shared list by name and returns a new array;
    /// oldDatas itself is not changed. At most 30 distinct names are kept, and an old list that
    /// already has 30 is returned unchanged. Legacy system presets whose names are already known
    /// are dropped. A name held by an old custom preset keeps the old entry.
    /// </summary>
    private static EQUALIZER_PRESET_DATA[] AdjustEqualizerData( EQUALIZER_PRESET_DATA[] oldDatas, EQUALIZER_PRESET_DATA[] newDatas )
    {
      // Maps each distinct name to the Id and IsSystem of its first occurrence in the old list;
      // later duplicates of that name are ignored.
      var nameDatas = oldDatas.Select(x => new { x.Name, x.Id, x.IsSystem }).DistinctBy( item => item.Name ).ToDictionary( x => x.Name, x => new { x.Id, x.IsSystem } );
      if ( nameDatas.Count >= 30 )
        return oldDatas;

      var eqDatas = new List<EQUALIZER_PRESET_DATA>(oldDatas);
      var newDataNames = new HashSet<string>();
      foreach ( var data in newDatas )
      {
        if ( nameDatas.TryGetValue( data.Name, out var values ) )
        {
          if ( !data.IsSystem )
          {
            var newData = data.Clone();
            newData.CreatedTimestamp = UtilTime.GetLoaclTime();
            newData.LastTimestamp = newData.CreatedTimestamp;
            QEDebug.QE.Verify( values.Id != null );
            newData.Id = values.Id;

            // The last entry with this name: the copy appended in this call when one exists,
            // otherwise the old entry.
            int index = eqDatas.FindLastIndex( tmpData => tmpData.Name == data.Name );
            QEDebug.QE.Verify( index != -1 );

            // Example: the old list has a system preset P. The first legacy custom P finds the
            // system entry last and is appended beside it with the system entry's Id. A second
            // legacy custom P finds that appended custom entry last and is skipped.
            if ( values.IsSystem )
            {
              if ( !eqDatas[index].IsSystem )
              { continue; }

              eqDatas.Add( newData );
              newDataNames.Add( newData.Name );

              if ( nameDatas.Count >= 30 )
              {
                QEDebug.Log.Warning( $"[ProfileUpgrade] Equalizer preset count reached max limit {30}, stop adding more, current item=[{newData.Name}:{newData.Id}]." );
                break;
              }
            }
            else if ( newDataNames.Contains( newData.Name ) )
            {
              // update existing EQ
              newData.IsModify = false;
              // Reached when the name was appended earlier in this call from an unknown name. The
              // later legacy preset overwrites that entry and keeps the first one's Id.
              eqDatas[index] = newData;
              QEDebug.Log.Info( $"[ProfileUpgrade] Equalizer existed [{newData.Name}:{newData.Id}], update existing item." );
            }
          }
        }
        else
        {
          // Unknown names get a new GUID, current timestamps and IsModify false. They are recorded
          // in nameDatas, so later duplicates in newDatas take the known-name path.
          var newData = data.Clone();
          newData.IsModify = false;
          newData.Id = Guid.NewGuid().ToString();
          newData.CreatedTimestamp = UtilTime.GetLoaclTime();
          newData.LastTimestamp = newData.CreatedTimestamp;
          eqDatas.Add( newData );
          newDataNames.Add( newData.Name );
          nameDatas.Add( newData.Name, new { newData.Id, newData.IsSystem } );

          // Example: with 28 old names and new names X, Y and Z, X makes 29, Y makes 30 and stops
          // the loop, so Z is not added.
          if ( nameDatas.Count >= 30 )
          {
            QEDebug.Log.Warning( $"[ProfileUpgrade] Equalizer preset count reached max limit {30}, stop adding more, current item=[{newData.Name}:{newData.Id}]." );
            break;
          }
        }
      }

      return eqDatas.ToArray();
    }

    /// <summary>
    /// Adds the entries of newDatas whose keys are missing directly into oldDatas and returns that
    /// same dictionary. Nothing is added once it holds 30 keys, and existing keys keep their old
    /// values.
    /// </summary>
    private static Dictionary<string, AIROHA_EQ_EX_DATA> AdjustAirohaEqualizerExData( Dictionary<string, AIROHA_EQ_EX_DATA> oldDatas, Dictionary<string, AIROHA_EQ_EX_DATA> newDatas )
    {
      if ( oldDatas.Count >= 30 )
        return oldDatas;

      foreach ( var data in newDatas )
      {
        if ( !oldDatas.ContainsKey( data.Key ) )
        {
          oldDatas.Add( data.Key, data.Value );
          if ( oldDatas.Count == 30 )
          {
            break;
          }
        }
      }

      return oldDatas;
    }

    /// <summary>
    /// Same merge as AdjustEqualizerData, for lighting presets, with a limit of 10 distinct names
    /// instead of 30.
    /// </summary>
    private static LIGHTING_PRESET_DATA[] AdjustLightingData( LIGHTING_PRESET_DATA[] oldDatas, LIGHTING_PRESET_DATA[] newDatas )
    {
      var nameDatas = oldDatas.Select( x => new { x.Name, x.Id, x.IsSystem } ).DistinctBy( item => item.Name ).ToDictionary( x => x.Name, x => new { x.Id, x.IsSystem } );
      if ( nameDatas.Count >= 10 )
        return oldDatas;

      var lightDatas = new List<LIGHTING_PRESET_DATA>( oldDatas );
      var newDataNames = new HashSet<string>();
      foreach ( var data in newDatas )
      {
        if ( nameDatas.TryGetValue( data.Name, out var values ) )
        {
          if ( !data.IsSystem )
          {
            var newData = data.Clone();
            newData.CreatedTimestamp = UtilTime.GetLoaclTime();
            newData.LastTimestamp = newData.CreatedTimestamp;
            QEDebug.QE.Verify( values.Id != null );
            newData.Id = values.Id;

            int index = lightDatas.FindLastIndex( tmpData => tmpData.Name == data.Name );
            QEDebug.QE.Verify( index != -1 );

            if ( values.IsSystem  )
            {
              if ( !lightDatas[index].IsSystem )
              { continue; }

              lightDatas.Add( newData );
              newDataNames.Add( newData.Name );

              if ( nameDatas.Count >= 10 )
              {
                QEDebug.Log.Warning( $"[ProfileUpgrade] Lighting preset count reached max limit {10}, stop adding more, current item=[{newData.Name}:{newData.Id}]." );
                break;
              }
            }
            else if (newDataNames.Contains( newData.Name ) )
            {
              // update existing lighting profile
              newData.IsModify = false;
              lightDatas[index] = newData;
              QEDebug.Log.Info( $"[ProfileUpgrade] Lighting existed [{newData.Name}:{newData.Id}], update existing item." );
            }
          }
        }
        else
        {
          var newData = data.Clone();
          newData.IsModify = false;
          newData.Id = Guid.NewGuid().ToString();
          newData.CreatedTimestamp = UtilTime.GetLoaclTime();
          newData.LastTimestamp = newData.CreatedTimestamp;
          lightDatas.Add( newData );
          newDataNames.Add( newData.Name );
          nameDatas.Add( newData.Name, new { newData.Id, newData.IsSystem } );

          if ( nameDatas.Count >= 10 )
          {
            QEDebug.Log.Warning( $"[ProfileUpgrade] Lighting preset count reached max limit {10}, stop adding more, current item=[{newData.Name}:{newData.Id}].");
            break;
          }
        }
      }

      return lightDatas.ToArray();
    }

    /// <summary>
    /// Legacy per-device file: the instance ID in decimal plus .dat, inside the service data
    /// folder.
    /// </summary>
    private static string GetLegacyDatProfilePath( UInt32 instanceID )
    {
      var path = UtilPath.GetServiceDataFolder();
      var fileName = instanceID.ToString() + ".dat";
      return Path.Combine( path, fileName );
    }

    /// <summary>
    /// Legacy per-profile file: instance ID, underscore, the profile name passed through an encoder
    /// built by UrlEncoder.Create(), and .profile, inside the service data folder. Example:
    /// instance 17 and name N give 17_ followed by the encoded N and .profile.
    /// </summary>
    private static string GetLegacyProfilePath( string fileName, UInt32 instanceID )
    {
      var encodedString = UrlEncoder.Create().Encode( fileName );
      var path = UtilPath.GetServiceDataFolder();
      var legacyFileName = $"{instanceID}_{encodedString}" + ".profile";
      return Path.Combine( path, legacyFileName );
    }

    /// <summary>
    /// Delegates to PROFILE_PRESET_DATA.GetValidName with the names already taken; callers pass a
    /// fresh list of profileList keys each time.
    /// </summary>
    private static string GetUpdateNewProfileName( List<string> profileNameList, string profileName )
    {
      return PROFILE_PRESET_DATA.GetValidName( profileNameList, profileName );
    }

    /// <summary>
    /// For each product name and each migrated profile name, asks ProfileManager for merged custom
    /// data and writes it into that product's custom profile file. For the selected profile it also
    /// writes the data into the product's .dat profile. Pairs with no data are logged and skipped.
    /// </summary>
    private static void FillProductProfileData( List<string> productNames, string[] profiles, string currentProfile )
    {
      foreach ( var productName in productNames )
      {
        foreach ( var profile in profiles )
        {
          var sourceId = "";
          // A profile named like a system preset passes that preset's SourceId; any other profile
          // passes an empty string.
          var presetProfiles = ProfilePreset.PRESETS.Where( preset => preset.IsSystem && preset.Name == profile ).ToArray();
          if ( presetProfiles.Length > 0 )
          { sourceId = presetProfiles[0].SourceId; }

          var sourceName = ProfileManager.GetProfileSouceProfileName( profile, sourceId );
          var propertyItems = ProfileManager.GetProductProfileCustomData( productName, profile, sourceName, SyncProfileMergeType.MERGE );
          var path = ProfileManager.GetCustomProfilePath( productName, profile );
          if ( propertyItems.Length == 0 )
          {
            QEDebug.Log.Warning( $"[ProfileUpgrade] Current product [{productName}] and profile[{profile}] property is empty, skip it" );
            continue;
          }

          FlashProfileData( path, propertyItems );
          if ( profile == currentProfile )
          {
            FlashProfileData( ProfileManager.GetDatProfilePath( productName ), propertyItems );
          }
        }
      }
    }

    /// <summary>
    /// Opens the profile at the path, sets or adds each property, and stops it. A start failure is
    /// logged and nothing is written.
    /// </summary>
    private static void FlashProfileData( string profilePath, PROPERTY_ITEM[] properties )
    {
      var profile = new DeviceProfile();
      if ( !profile.Start( profilePath ) )
      {
        QEDebug.Log.Warning( "[ProfileUpgrade] Start profile failed. Path=" + profilePath );
        return;
      }

      foreach ( var property in properties )
      {
        profile.SetOrAddProperty( property.Name, property.Value );
      }

      profile.Stop();
    }
  }
}
