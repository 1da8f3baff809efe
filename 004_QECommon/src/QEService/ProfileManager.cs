/*
 * Manages per-product device profiles and the global profile store. It registers preset,
 * product-list, reminder, recently-used and sync properties on one global DeviceProfile. It keeps
 * reference-counted product profiles in a sorted list keyed by product name. Preset actions
 * (switch, add, save, copy, remove, reset, rename) rewrite each product's .dat, .dat.bak and
 * per-preset .profile files under m_ProfileListLock. Register must run before Start and Unregister
 * after Stop, since both verify the IPC is stopped and no product is activated. Remote sync data
 * arrives through OnRemoteProfileReceived, which queues Parse on the message owner; Parse merges
 * preset lists, renames and removes files, rewrites product data, reports the result through the
 * stored callback, then refreshes backups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QECommon;
using QEDebug;
using UserProfile;
namespace QEService {
    /// <summary>
    /// Three roles in one object: IProfileManager drives product registration and start/stop,
    /// IProfileSwitcher exposes asynchronous preset switching, and ICommandListened is implemented
    /// explicitly so the sync command is reached only through that interface.
    /// </summary>
    public class ProfileManager: IProfileManager, IProfileSwitcher, ICommandListened< SyncUserProfileProp > {
        /// <summary>
        /// IPC service name passed to m_IPC.Start; clients must use the same string to reach the
        /// properties registered in Register.
        /// </summary>
        public const string IPC_PATH = "QE_PROFILE";
        private const int SWITCH_PROFILE_TIMEOUT_MS = 5000;
        /// <summary>
        /// The owner and the IPC object are both built on this one processor in the constructor, so
        /// queued AsyncExecute work and IPC traffic run through the same processor. Start must
        /// start it before any queued work can run.
        /// </summary>
        private readonly MessageProcessor m_MessageProcessor = new MessageProcessor();
        private readonly MessageOwner m_MessageOwner;
        private readonly AsyncServiceIPC m_IPC;
        /// <summary>
        /// Owns the preset list and current selection. Its listener, wired in Register, routes
        /// every preset action back into the On* handlers of this class.
        /// </summary>
        private readonly QECommon.Feature.ProfilePresetFeature.Service m_ProfilePresetFeature = new QECommon.Feature.ProfilePresetFeature.Service();
        private readonly ProfileProductNameListProf m_ProfileProductNameListProf = new ProfileProductNameListProf();
        /// <summary>
        /// Keyed by product name, not product type, and only holds products registered through
        /// RegisterProfile. Every read and write is done under m_ProfileListLock. Register and
        /// Unregister both verify it is empty.
        /// </summary>
        private readonly SortedList< string, PROFILE_INFO > m_ActivatedProfileList = new SortedList< string, PROFILE_INFO >();
        /// <summary>
        /// Handed to each per-product DeviceProfile. Its data-change callback goes to
        /// OnProfileDataChanged.
        /// </summary>
        private readonly DEVICE_PROFILE_NOTIFY m_Notify;
        /// <summary>
        /// Handed to the global profile and the standalone profiles. Its changes go to
        /// OnGlobalProfileDataChanged instead of the per-product path.
        /// </summary>
        private readonly DEVICE_PROFILE_NOTIFY m_GlobalNotify;
        private readonly ProfileValidator m_ProfileValidator = new ProfileValidator();
        private readonly ProfileSyncManager m_ProfileSyncManager = new ProfileSyncManager();
        /// <summary>
        /// Serializes the activated list and every multi-file rewrite of profile data. Several
        /// helpers take it again from inside locked callers, which works because C# lock is
        /// re-entrant on the same thread.
        /// </summary>
        private readonly object m_ProfileListLock = new object();
        /// <summary>
        /// Guards only OnMergeFinishedCallBack, so a cancel and a finishing merge cannot interleave
        /// on the callback reference.
        /// </summary>
        private readonly object m_MergeCallBackLock = new object();
        private readonly SwitchProfileReminderProf m_SwitchProfileReminderProf = new SwitchProfileReminderProf();
        private readonly SwitchProfileReminderProp.Service m_SwitchProfileReminderProp = new SwitchProfileReminderProp.Service();
        private readonly SwitchProfileFinishedProp.Service m_SwitchProfileFinishedProp = new SwitchProfileFinishedProp.Service();
        private readonly ProfileRecentlyUsedProf m_ProfileRecentlyUsedProf = new ProfileRecentlyUsedProf();
        private readonly ProfileRecentlyUsedProp.Service m_ProfileRecentlyUsedProp = new ProfileRecentlyUsedProp.Service();
        private readonly SyncUserProfileProp.Service m_SyncUserProfileProp = new SyncUserProfileProp.Service();
        /// <summary>
        /// Set by OnRemoteProfileReceived, cleared by CancelRemoteProfileSync and invoked by Parse,
        /// always under m_MergeCallBackLock. A cancel that lands before Parse reaches its invoke
        /// suppresses the report.
        /// </summary>
        private System.Action< PROFILE_MERGE_FINISHED_INFO >? OnMergeFinishedCallBack;
        private DeviceProfile? m_pProfile;
        private readonly StandaloneGlobalProfiles m_StandaloneProfiles = new StandaloneGlobalProfiles();
        /// <summary>
        /// Only used to tag log lines of one switch, reset or save run. Every shown caller
        /// increments it while holding m_ProfileListLock.
        /// </summary>
        private long m_SessionID;
        /// <summary>
        /// One-shot completion hook installed by TrySwitchPresetInternal and fired by
        /// OnProfileChanged after every product reports finished. It is public, so outside code can
        /// also set or clear it.
        /// </summary>
        public System.Action? m_pAsyncSwitchFinished;
        /// <summary>
        /// The notify objects are built here because their callbacks are instance methods, which
        /// field initializers cannot reference.
        /// </summary>
        public ProfileManager() {
            m_MessageOwner = new MessageOwner( m_MessageProcessor );
            m_IPC = new AsyncServiceIPC( m_MessageProcessor );
            m_Notify = new DEVICE_PROFILE_NOTIFY { ProfileDataChanged = OnProfileDataChanged };
            m_GlobalNotify = new DEVICE_PROFILE_NOTIFY { ProfileDataChanged = OnGlobalProfileDataChanged };
        }
        /// <summary>
        /// Preconditions: the IPC is not started, no product profile is activated, and the profile
        /// is a DeviceProfile. Each property wrapper is registered on the global profile with its
        /// default, for example Reminder = 1 for the switch reminder and an empty product-name
        /// list. Only after this can Start push their values to clients.
        /// </summary>
        public void Register( IProfile profile, QEIPC.Service ipcService, QEACCOUNT.UserAccountService userAccountService ) {
            QE.Verify( !m_IPC.IsStarted() );
            QE.Verify( m_ActivatedProfileList.Count == 0 );
            QE.Verify( profile is DeviceProfile );
            m_pProfile = ( DeviceProfile ) profile;
            // The global profile reports changes through m_GlobalNotify, so edits to global
            // properties reach the preset feature as global changes, not per-product ones.
            m_pProfile.Register( m_GlobalNotify );
            m_StandaloneProfiles.Initialize( m_GlobalNotify );
            m_ProfilePresetFeature.Register(
                m_IPC, profile, m_MessageOwner, ProfilePreset.PRESETS, ProfilePreset.DEFAULT_SELECTED,
                new QECommon.Feature.ProfilePresetFeature.LISTENER {
                    OnSwitchPreset = OnProfileChanged,
                    OnAddPreset = OnProfileAdded,
                    OnSavePreset = OnProfileSaved,
                    OnCopyPreset = OnProfileCopied,
                    OnRemovePreset = OnProfileRemoved,
                    OnResetPreset = OnProfileReseted,
                    OnRenamePreset = OnProfileRenamed
                } );
            m_ProfileProductNameListProf.Register( profile, Array.Empty<string>() );
            m_ProfileSyncManager.Register(
                profile, m_IPC, ipcService, userAccountService,
                new PROFILE_SYNC_MANAGER_CALLBACK {
                    CancelProfileSync = CancelRemoteProfileSync,
                    ProfileSyncFinished = OnProfileSyncFinished,
                    RemoteProfileChangedNotify = OnRemoteProfileReceived,
                    IsProfileSyncModify = IsProfileSyncModify,
                    GetLoaclProfileLastTime = GetLoaclProfileLastTime,
                    SetLoaclProfileLastTime = SetLoaclProfileLastTime
                } );
            m_SwitchProfileReminderProf.Register( profile, new SWITCH_PROFILE_REMINDER { Reminder = 1 } );
            // Seeds the IPC-side property with the stored reminder value. Client changes then flow
            // back through OnSwitchProfileReminderChanged into the stored property.
            m_SwitchProfileReminderProp.Register( m_IPC, null, OnSwitchProfileReminderChanged,
                                                  m_SwitchProfileReminderProf.Get() );
            m_SwitchProfileFinishedProp.Register( m_IPC );
            m_ProfileRecentlyUsedProf.Register( profile, Array.Empty<STRING>() );
            // Client writes to the recently-used list come back through
            // OnProfileRecentlyUsedChanged and are persisted in m_ProfileRecentlyUsedProf.
            m_ProfileRecentlyUsedProp.Register( m_IPC, null, OnProfileRecentlyUsedChanged );
            m_SyncUserProfileProp.Register( m_IPC, this );
        }
        /// <summary>
        /// Undoes Register in roughly reverse order and has the same preconditions, so Stop and
        /// every UnregisterProfile must come first. After this m_pProfile is null, and any later
        /// merge that verifies it would fail.
        /// </summary>
        public void Unregister( QEIPC.Service ipcService, QEACCOUNT.UserAccountService userAccountService ) {
            QE.Verify( !m_IPC.IsStarted() );
            QE.Verify( m_ActivatedProfileList.Count == 0 );
            m_SyncUserProfileProp.Unregister( m_IPC );
            m_ProfileRecentlyUsedProp.Unregister( m_IPC );
            m_ProfileRecentlyUsedProf.Unregister();
            m_SwitchProfileFinishedProp.Unregister();
            m_SwitchProfileReminderProp.Unregister( m_IPC );
            m_SwitchProfileReminderProf.Unregister();
            m_ProfileSyncManager.Unregister( ipcService, userAccountService );
            m_ProfileProductNameListProf.Unregister();
            m_ProfilePresetFeature.Unregister( m_IPC );
            m_pProfile?.Unregister( m_GlobalNotify );
            m_pProfile = null;
        }
        /// <summary>
        /// Runs the stored-data upgrade, then backs up the global and per-product files. When
        /// Upgrade returns true the backups overwrite existing .bak files; otherwise an existing
        /// backup is kept.
        /// </summary>
        public static void Setup() {
            var upgrade = new DeviceProfileUpgrade();
            var bOverride = upgrade.Upgrade();
            StandaloneGlobalProfiles.Backup( bOverride );
            BackupSharedSetting( bOverride );
        }
        /// <summary>
        /// Backs up Service.ini first. It then opens Service.ini in a throwaway DeviceProfile only
        /// to read the persisted product-name list, and backs up each listed product's .dat. If
        /// that open fails, only the Service.ini backup has been taken and the product files are
        /// left alone.
        /// </summary>
        public static void BackupSharedSetting( bool bOverride = false ) {
            // Service.ini -> Service.ini.bak
            string profilePath = GetGlobalProfilePath();
            string backupProfilePath = GetGlobalBackupProfilePath();
            CopyBackupProfile( profilePath, backupProfilePath, bOverride );
            /// Backup profile  { ProductName }.dat -> { ProductName }.dat.bak
            var profile = new DeviceProfile( "" );
            var productList = new ProfileProductNameListProf();
            productList.Register( profile, Array.Empty<string>(), null, false, null, true );
            if( !profile.Start( profilePath, true ) ) {
                Log.Warning( "[UserProfile] start failed, path=" + profilePath );
                productList.Unregister();
                return;
            }
            var productNames = productList.Get();
            // The list can name products that were never registered in this run, because
            // RegisterProfileInternal and RefreshRecordProduct only ever add names.
            foreach( var productName in productNames ) {
                // { ProductName }.dat -> { ProductName }.dat.bak
                string profilePath2 = GetDatProfilePath( productName );
                string backupProfilePath2 = GetDatBackupProfilePath( productName );
                CopyBackupProfile( profilePath2, backupProfilePath2, bOverride );
            }
            // The property is unregistered before the profile stops, the same teardown order used
            // in RestoreGlobalSharedSetting.
            productList.Unregister();
            profile.Stop();
        }
        /// <summary>
        /// With bOverride false an existing destination is never touched, so the first backup stays
        /// as the baseline. For example, if Foo.dat.bak already exists, StartProfileInternal's call
        /// does nothing. A missing source is logged by CopyProfile and nothing is copied.
        /// </summary>
        private static void CopyBackupProfile( string source, string dest, bool bOverride ) {
            if( !File.Exists( dest ) || bOverride ) {
                Log.Info( $"[UserProfile] Backprofile! source={source}, dest={dest}, override={bOverride}" );
                CopyProfile( source, dest );
            }
        }
        /// <summary>
        /// Start order is owner, IPC, message processor, standalone profiles. A failure at any step
        /// undoes the earlier steps in reverse and returns false. On success, features are told
        /// they are ready, stored reminder and recently-used values are pushed to IPC clients, and
        /// the global profile's backup properties are loaded from Service.ini.bak.
        /// </summary>
        public bool Start( QEIPC.Service ipcService ) {
            m_MessageOwner.EnableOwner();
            if( !m_IPC.Start( ipcService, IPC_PATH ) ) {
                Log.Error( "[UserProfile] Start IPC failed!" );
                m_MessageOwner.DisableOwner();
                return false;
            }
            if( !m_MessageProcessor.Start() ) {
                Log.Error( "[UserProfile] Start message processor failed!" );
                m_IPC.Stop();
                m_MessageOwner.DisableOwner();
                return false;
            }
            if( !m_StandaloneProfiles.Start() ) {
                Log.Error( "[UserProfile] Standalone profile start failed!" );
                m_MessageProcessor.Stop( false );
                m_IPC.Stop();
                m_MessageOwner.DisableOwner();
                return false;
            }
            m_ProfilePresetFeature.OnReady();
            m_ProfileSyncManager.OnReady();
            m_SwitchProfileReminderProp.Notify( m_SwitchProfileReminderProf.Get() );
            m_ProfileRecentlyUsedProp.Notify( m_ProfileRecentlyUsedProf.Get() );
            m_pProfile?.UpdateBackupProperties( GetGlobalBackupDatas() );
            return true;
        }
        /// <summary>
        /// Tears down in the reverse of Start's order, stopping the processor first so no queued
        /// work runs against a stopped IPC.
        /// </summary>
        public void Stop() {
            m_MessageProcessor.Stop( false );
            m_IPC.Stop();
            m_StandaloneProfiles.Stop();
            m_MessageOwner.DisableOwner();
        }
        /// <summary>
        /// Get a standalone DeviceProfile by property name.
        /// </summary>
        /// <param name="propertyName">The ProfileProperty name.</param>
        public DeviceProfile? GetStandaloneProfile( string propertyName ) {
            return m_StandaloneProfiles.GetProfileByPropertyName( propertyName );
        }
        /// <summary>
        /// Maps the external product type to its product name. An unknown type returns null with no
        /// side effects. Repeated calls for one name share a single ProductProfile.
        /// </summary>
        public ProductProfile? RegisterProfile( string productType ) {
            if( !ProductProfileNameSupport.PRODUCT_NAME_LIST.TryGetValue( productType, out var pProductName ) ) return null;
            QE.Verify( pProductName != null );
            return RegisterProfileInternal( pProductName );
        }
        /// <summary>
        /// Unknown types are ignored silently. For known ones, each call removes one
        /// Product.Reference taken by RegisterProfile.
        /// </summary>
        public void UnregisterProfile( string productType ) {
            if( !ProductProfileNameSupport.PRODUCT_NAME_LIST.TryGetValue( productType, out var pProductName ) ) return;
            QE.Verify( pProductName != null );
            UnregisterProfileInternal( pProductName );
        }
        /// <summary>
        /// Unlike the other three entry points, an unknown product type here fails the verification
        /// rather than returning quietly.
        /// </summary>
        public bool StartProfile( string productType ) {
            QE.Verify( ProductProfileNameSupport.PRODUCT_NAME_LIST.TryGetValue( productType, out var pProductName ), "[UserProfile] Not register product:" + productType );
            QE.Verify( pProductName != null );
            return StartProfileInternal( pProductName );
        }
        public void StopProfile( string productType ) {
            if( !ProductProfileNameSupport.PRODUCT_NAME_LIST.TryGetValue( productType, out var pProductName ) ) return;
            QE.Verify( pProductName != null );
            StopProfileInernal( pProductName );
        }
        /// <summary>
        /// A repeat call only bumps Product.Reference and returns the existing wrapper. A first
        /// call creates the device and product pair, hooks it to m_Notify, and appends the name to
        /// the persisted product list if it is missing. UnregisterProfileInternal never removes
        /// that name, so switch, save and reset keep visiting the product afterward.
        /// </summary>
        private ProductProfile RegisterProfileInternal( string productName ) {
            lock( m_ProfileListLock ) {
                if( m_ActivatedProfileList.TryGetValue( productName, out var pExistProfileInfo ) ) {
                    pExistProfileInfo.Product.Reference++;
                    return pExistProfileInfo.Product;
                }
                var device = new DeviceProfile( productName );
                var product = new ProductProfile( device );
                var pProfileInfo = new PROFILE_INFO() { Device = device, Product = product };
                device.Register( m_Notify );
                m_ActivatedProfileList.Add( productName, pProfileInfo );
                // The persisted list is rewritten only when the name is new, so a re-registered
                // product does not cause a property write.
                var existNames = m_ProfileProductNameListProf.Get().ToList();
                if( !existNames.Contains( productName ) ) {
                    existNames.Add( productName );
                    m_ProfileProductNameListProf.Set( existNames.ToArray() );
                }
                return product;
            }
        }
        /// <summary>
        /// Decrements Product.Reference and drops the entry once it is zero or below. The method
        /// returns right after the matching key, so removing from the SortedList inside the foreach
        /// never continues the enumeration.
        /// </summary>
        private void UnregisterProfileInternal( string productName ) {
            lock( m_ProfileListLock ) {
                foreach( var pair in m_ActivatedProfileList ) {
                    if( pair.Key != productName ) continue;
                    if( --pair.Value.Product.Reference <= 0 ) {
                        pair.Value.Product.Unregister( m_Notify );
                        m_ActivatedProfileList.Remove( pair.Key );
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Device.Reference counts starts and is separate from Product.Reference, which counts
        /// registrations. A device with no properties reports success without starting. An already
        /// started device only gains a reference. Otherwise the method ensures the folder exists,
        /// builds the data, creates the .dat if missing, backs it up if no backup exists, starts it
        /// and pushes backup data. An unregistered product returns false.
        /// </summary>
        private bool StartProfileInternal( string productName ) {
            lock( m_ProfileListLock ) {
                foreach( var pair in m_ActivatedProfileList ) {
                    if( pair.Key != productName ) continue;
                    if( pair.Value.Device.GetPropertyCount() == 0 ) return true;
                    if( pair.Value.Device.IsStarted() == true ) {
                        pair.Value.Device.Reference++;
                        return true;
                    }
                    if( !TryCreateProfilePath( pair.Key, out var pPath ) ) return false;
                    // The active preset decides which custom data seeds a new .dat and which
                    // backup values the device compares against.
                    var presetInfo = m_ProfilePresetFeature.GetCurrenPreset();
                    var properties = GetProductBackupDatas( productName, presetInfo.Name );
                    // Only a missing file is seeded. An existing .dat keeps its contents and just
                    // gets the backup properties refreshed after start.
                    if( !File.Exists( pPath ) ) {
                        DeviceProfile.ResetData( properties, pPath );
                    }
                    // A first-time .dat.bak is created from the freshly seeded or existing .dat.
                    // Later saves overwrite it explicitly.
                    string backupPath = GetDatBackupProfilePath( productName );
                    CopyBackupProfile( pPath, backupPath, false );
                    bool bResult = pair.Value.Device.Start( pPath, false );
                    if( bResult ) {
                        // Runs only after a successful start, so RefreshProfileDataChange takes
                        // its started branch and hands the same property set to the device.
                        RefreshProfileDataChange( productName, properties );
                    }
                    return bResult;
                }
                return false;
            }
        }
        /// <summary>
        /// A device that is not running is ignored, so an extra stop cannot drive the count
        /// negative from a stopped state. The device stops only when its start count reaches zero
        /// or below.
        /// </summary>
        private void StopProfileInernal( string productName ) {
            lock( m_ProfileListLock ) {
                foreach( var pair in m_ActivatedProfileList ) {
                    if( pair.Key != productName ) continue;
                    if( !pair.Value.Device.IsStarted() ) return;
                    if( --pair.Value.Device.Reference <= 0 ) {
                        pair.Value.Device.Stop();
                    }
                }
            }
        }
        /// <summary>
        /// Global shared values as recorded in Service.ini.bak, overlaid on the restorable global
        /// defaults.
        /// </summary>
        private PROPERTY_ITEM[] GetGlobalBackupDatas() {
            lock( m_ProfileListLock ) {
                return GetGlobalProfileSharedData( GetGlobalBackupProfilePath() );
            }
        }
        /// <summary>
        /// Starts from the global defaults marked EnableRestore. If the file exists, values and
        /// timestamps from it overwrite matching names; names that are not defaults are ignored.
        /// Example: restorable defaults A and B, file holds A and C, result is A from the file and
        /// B from defaults. With no file the defaults are returned as they are.
        /// </summary>
        private static PROPERTY_ITEM[] GetGlobalProfileSharedData( string profilePath ) {
            var defaultDatas = GlobalDefaultProfile.GLOBAL_DEFAULT_PROFILE.Where( setting => setting.EnableRestore ).ToArray();
            if( File.Exists( profilePath ) ) {
                var sharedSettings = defaultDatas.ToDictionary( data => data.Property.Name );
                var datas = DeviceProfile.LoadData( profilePath, new HashSet< string >() );
                foreach( var tempData in datas ) {
                    // Each updated entry is stored back into the dictionary so the overwritten
                    // value and timestamp appear in the returned array.
                    if( !sharedSettings.TryGetValue( tempData.Name!, out var pExistData ) ) continue;
                    pExistData.Property.Value = tempData.Value;
                    pExistData.Property.LastTimestamp = tempData.LastTimestamp;
                    sharedSettings[ tempData.Name! ] = pExistData;
                }
                var resultDatas = new List<PROPERTY_ITEM>();
                resultDatas.AddRange( sharedSettings.Values.Select( value => value.Property ) );
                return resultDatas.ToArray();
            }
            else {
                var resultDatas = new List<PROPERTY_ITEM>();
                resultDatas.AddRange( defaultDatas.Select( value => value.Property ) );
                return resultDatas.ToArray();
            }
        }
        /// <summary>
        /// Combines the product's shared settings read from .dat.bak with the custom data of the
        /// named preset. System presets use their own Id, and others use SourceId, to pick the
        /// system preset file that supplies baseline values. An unknown preset name leaves the id
        /// empty and falls back to the given profile name.
        /// </summary>
        private PROPERTY_ITEM[] GetProductBackupDatas( string productName, string profileName ) {
            lock( m_ProfileListLock ) {
                var profileId = string.Empty;
                var nameID = m_ProfilePresetFeature.GetPresetDataByName( profileName );
                if( nameID.HasValue ) {
                    profileId = nameID.Value.IsSystem ? nameID.Value.Id : nameID.Value.SourceId;
                }
                string backupProfilePath = GetDatBackupProfilePath( productName );
                var sharedProperties = GetProductProfileSharedData( productName, backupProfilePath );
                string sourceSystemProfileName = GetProfileSouceProfileName( profileName, profileId );
                var customProperties = GetProductProfileCustomData( productName, profileName, sourceSystemProfileName, SyncProfileMergeType.MERGE );
                // Shared properties come first and custom ones after, and the device receives this
                // combined array as its backup set.
                return [.. sharedProperties, .. customProperties];
            }
        }
        /// <summary>
        /// Convenience overload that rebuilds the backup property set for a preset name before
        /// refreshing.
        /// </summary>
        private void RefreshProfileDataChange( string productName, string profileName, Action< string >? pFinished = null ) {
            lock( m_ProfileListLock ) {
                var properties = GetProductBackupDatas( productName, profileName );
                RefreshProfileDataChange( productName, properties, pFinished );
            }
        }
        /// <summary>
        /// A started device receives the properties and reports completion through pFinished on its
        /// own schedule. A stopped or unregistered product is treated as refreshed at once: the
        /// preset feature is told nothing changed and pFinished runs synchronously. This is what
        /// lets the finished counters in switch, save and reset reach their totals even when no
        /// device is running.
        /// </summary>
        private void RefreshProfileDataChange( string productName, PROPERTY_ITEM[] properties, Action< string >? pFinished = null ) {
            lock( m_ProfileListLock ) {
                if( m_ActivatedProfileList.TryGetValue( productName, out var pDeviceProfileInfo ) ) {
                    if( pDeviceProfileInfo.Device.IsStarted() ) {
                        pDeviceProfileInfo.Device.UpdateBackupProperties( properties, pFinished );
                        return;
                    }
                }
                // Not started, so update directly
                OnProfileDataChangedInternal( productName, false );
                if( pFinished is null ) return;
                pFinished( productName );
            }
        }
        /// <summary>
        /// Clears the three per-product action-info lists on every product in the persisted list:
        /// in place on running devices, and through a temporary device over the .dat for the rest.
        /// It then either clears the global create-action list, or, when the merge created the
        /// default profile, records a single ADD action for it.
        /// </summary>
        public void OnProfileSyncFinished( PROFILE_MERGE_FINISHED_INFO info ) {
            lock( m_ProfileListLock ) {
                foreach( var productName in m_ProfileProductNameListProf.Get() ) {
                    if( m_ActivatedProfileList.TryGetValue( productName, out var pDeviceProfileInfo ) && pDeviceProfileInfo.Device.IsStarted() ) {
                        if( pDeviceProfileInfo.Device.ContainsProperty( ( int ) ProfileProperty.ProfileRenderEqActionInfoProf ) ) {
                            pDeviceProfileInfo.Device.SetProperty( ( int ) ProfileProperty.ProfileRenderEqActionInfoProf, Array.Empty<PROFILE_ACTION_ITEM_INFO>(), null, false, true );
                        }
                        if( pDeviceProfileInfo.Device.ContainsProperty( ( int ) ProfileProperty.ProfileCaptureEqActionInfoProf ) ) {
                            pDeviceProfileInfo.Device.SetProperty( ( int ) ProfileProperty.ProfileCaptureEqActionInfoProf, Array.Empty<PROFILE_ACTION_ITEM_INFO>(), null, false, true );
                        }
                        if( pDeviceProfileInfo.Device.ContainsProperty( ( int ) ProfileProperty.ProfileLightingActionInfoProf ) ) {
                            pDeviceProfileInfo.Device.SetProperty( ( int ) ProfileProperty.ProfileLightingActionInfoProf, Array.Empty<PROFILE_ACTION_ITEM_INFO>(), null, false, true );
                        }
                        continue;
                    }
                    // Products whose .dat cannot be opened are skipped without logging, so their
                    // action lists stay as they were.
                    var device = new DeviceProfile( "" );
                    if( !device.Start( GetDatProfilePath( productName ) , false ) ) continue;
                    if( device.ContainsProperty( ( int ) ProfileProperty.ProfileRenderEqActionInfoProf ) ) {
                        device.SetProperty( "ProfileRenderEqActionInfoProf", Array.Empty<PROFILE_ACTION_ITEM_INFO>() );
                    }
                    if( device.ContainsProperty( ( int ) ProfileProperty.ProfileCaptureEqActionInfoProf ) ) {
                        device.SetProperty( "ProfileCaptureEqActionInfoProf", Array.Empty<PROFILE_ACTION_ITEM_INFO>() );
                    }
                    if( device.ContainsProperty( ( int ) ProfileProperty.ProfileLightingActionInfoProf ) ) {
                        device.SetProperty( "ProfileLightingActionInfoProf", Array.Empty<PROFILE_ACTION_ITEM_INFO>() );
                    }
                    device.Stop();
                }
            }
            // The product lock is released before the global profile is updated, so this part does
            // not block switch or save handlers.
            if( m_pProfile is null ) return;
            if( !info.IsCreateDefaultProfile ) {
                m_pProfile.SetProperty( ( int ) ProfileProperty.ProfileCreateActionInfoProf,
                                        Array.Empty<PROFILE_ACTION_ITEM_INFO>(),
                                        null, false, true );
                return;
            }
            // When IsCreateDefaultProfile is set, the remote info must exist and include the
            // default custom profile built during the merge, or the verification fails.
            QE.Verify( info.RemoteProfileInfo is not null );
            var pProfileInfo = info.RemoteProfileInfo.ProfileList.FirstOrDefault( item => item.GetName() == "User profile" );
            QE.Verify( pProfileInfo is not null );
            var actionDatas = new PROFILE_ACTION_ITEM_INFO[] { new PROFILE_ACTION_ITEM_INFO()
            {
                Action = ProfileActionType.ADD, Name = pProfileInfo.GetName(), ID = pProfileInfo.GetID(), Time = pProfileInfo.GetCreatedTime()
            } };
            m_pProfile.SetProperty( ( int ) ProfileProperty.ProfileCreateActionInfoProf,
                                    actionDatas,
                                    null, false, true );
        }
        /// <summary>
        /// Reports whether the current preset has unsaved edits. The sync manager uses this, and so
        /// does TrySwitchPresetInternal before switching.
        /// </summary>
        public bool IsProfileSyncModify() {
            return m_ProfilePresetFeature.IsProfileChanged();
        }
        /// <summary>
        /// Device notify callback. It moves the work onto the message owner so the preset feature
        /// is updated on that thread, and runs pFinished only after that update.
        /// </summary>
        private void OnProfileDataChanged( string productName, bool bChanged, Action< string >? pFinished = null ) {
            m_MessageOwner.AsyncExecute( () => OnProfileDataChangedInternal( productName, bChanged, pFinished ) );
        }
        private void OnProfileDataChangedInternal( string productName, bool bChanged, Action< string >? pFinished = null ) {
            m_ProfilePresetFeature.ProfileDataChanged( productName, bChanged );
            if( pFinished is null ) return;
            pFinished( productName );
        }
        /// <summary>
        /// Global counterpart. The preset feature receives only the change flag; the product name
        /// is used just for the completion callback.
        /// </summary>
        private void OnGlobalProfileDataChanged( string productName, bool bChanged, Action< string >? pFinished = null ) {
            m_MessageOwner.AsyncExecute( () => OnGlobalProfileDataChangedInternal( productName, bChanged, pFinished ) );
        }
        private void OnGlobalProfileDataChangedInternal( string productName, bool bChanged, Action< string >? pFinished = null ) {
            m_ProfilePresetFeature.GlobalProfileDataChanged( bChanged );
            if( pFinished is null ) return;
            pFinished( productName );
        }
        /// <summary>
        /// Preset switch handler. For every product in the persisted list it loads the destination
        /// preset's custom data: it replaces data on a running device, or overlays it on the .dat
        /// through a temporary device. Each product then refreshes, and each completion increments
        /// finishedCount. When the count equals the product total, the finished property and the
        /// switch callback fire. Example: three products give three completions, and the third
        /// fires both.
        /// </summary>
        private void OnProfileChanged( in STRING source, in STRING dest ) {
            lock( m_ProfileListLock ) {
                // +++Log
                var sessionID = GenerateSessionID();
                Log.Info( $"[UserProfile] Switch({sessionID}) start." );
                // ---
                {
                    var info = m_ProfilePresetFeature.GetPresetDataByName( dest.Name );
                    var bIsSystemProfile = m_ProfilePresetFeature.IsSystemPreset( dest.Name );

                    var sourceName = source.Name;
                    var destName = dest.Name;
                    int finishedCount = 0;
                    // The total is fixed before the loop because offline products complete
                    // synchronously inside it; counting while iterating could reach the total
                    // early.
                    int expectedCount = m_ProfileProductNameListProf.Get().Count();

                    foreach( var productName in m_ProfileProductNameListProf.Get() ) {
                        // +++Log
                        string sourceProfilePath = GetCustomProfilePath( productName, sourceName );
                        string destProfilePath = GetCustomProfilePath( productName, destName );
                        bool bCustomProfileFileExist = File.Exists( destProfilePath );
                        Log.Info( $"[UserProfile] Switch({sessionID}) {sourceProfilePath}->{destProfilePath}(IsSystem={bIsSystemProfile}, Exist={bCustomProfileFileExist})" );
                        // ---
                        if( m_ActivatedProfileList.TryGetValue( productName, out var pDeviceProfileInfo ) && pDeviceProfileInfo.Device.IsStarted() ) {
                            SwitchProfile( pDeviceProfileInfo.Device, productName, destName, true );
                        }
                        else {
                            // Temporary load
                            string pDatPath = GetDatProfilePath( productName );
                            var device = new DeviceProfile( productName );
                            if( !device.Start( pDatPath, false ) ) {
                                Log.Warning( "[UserProfile] start failed, Path=" + pDatPath );
                            }
                            else {
                                SwitchProfile( device, productName, destName, false );
                                device.Stop();
                            }
                        }
                        // Refresh runs even when the temporary load failed, so that product still
                        // counts toward completion and the switch cannot stall.
                        RefreshProfileDataChange( productName, destName,
                            pProductName => {
                                ++finishedCount;
                                Log.Info( $"[UserProfile] Switch({sessionID}) {pProductName} Finished, {finishedCount}/{expectedCount}" );
                                if( finishedCount == expectedCount ) {
                                    m_SwitchProfileFinishedProp.Execute();
                                    m_pAsyncSwitchFinished?.Invoke();
                                    Log.Info( $"[UserProfile] Switch({sessionID}) finished." );
                                }
                            } );
                    }
                    
                    // With an empty product list no refresh callback would ever arrive, so
                    // completion is signaled here directly.
                    if( expectedCount == 0 ) {
                        Log.Info( $"[UserProfile] Switch({sessionID}) finished." );
                        m_SwitchProfileFinishedProp.Execute();
                        m_pAsyncSwitchFinished?.Invoke();
                    }
                }
            }
        }
        /// <summary>
        /// Running devices get the whole custom set through ResetData. Offline files get each
        /// property set or added with its stored timestamp, which leaves other properties in the
        /// .dat as they were.
        /// </summary>
        private void SwitchProfile( DeviceProfile profile, string productName, string destProfile, bool bOnline ) {
            var properties = GetProductProfileCustomData( productName, destProfile );
            if( bOnline ) {
                profile.ResetData( properties );
                return;
            }
            foreach( var property in properties ) {
                profile.SetOrAddPropertyWithTimestamp( property.Name, property.Value, property.LastTimestamp );
            }
        }
        /// <summary>
        /// Restores global shared values and each product's shared values from backups, then
        /// rebuilds custom data unless the reset type is REMOVE. Each product is refreshed
        /// afterward. Completion is only logged; unlike a switch, no finished property or callback
        /// fires.
        /// </summary>
        private void OnProfileReseted( string name, PresetResetType type ) {
            lock( m_ProfileListLock ) {
                // +++Log
                var sessionID = GenerateSessionID();
                Log.Info( $"[UserProfile] Reset({sessionID}) start." );
                // ---
                RestoreGlobalSharedSetting( type );
                int finishedCount = 0;
                int expectedCount = m_ProfileProductNameListProf.Get().Count();
                foreach( var productName in m_ProfileProductNameListProf.Get() ) {
                    RestoreProductSharedSetting( productName );
                    if( type != PresetResetType.REMOVE ) {
                        ResetProfile( productName, name, type );
                    }
                    RefreshProfileDataChange( productName, name,
                        pProductName => {
                            ++finishedCount;
                            Log.Info( $"[UserProfile] Reset({sessionID}) {pProductName} Finished, {finishedCount}/{expectedCount}" );
                            if( finishedCount == expectedCount ) {
                                Log.Info( $"[UserProfile] Reset({sessionID}) finished." );
                            }
                        } );
                }
                if( expectedCount == 0 ) {
                    Log.Info( $"[UserProfile] Reset({sessionID}) finished." );
                }
            }
        }
        /// <summary>
        /// Opens Service.ini.bak in a temporary profile carrying the preset list, current selection
        /// and preset actions. It hands the backed-up current preset and its actions to the preset
        /// feature, then copies global backup values onto the live global profile. Finally it
        /// restores the standalone profiles: from defaults for a DEFAULT reset, from their backup
        /// for every other type.
        /// </summary>
        private void RestoreGlobalSharedSetting( PresetResetType type ) {
            string pPath = GetGlobalBackupProfilePath();
            var profile = new DeviceProfile( "" );
            var profiles = new ProfilePresetProf();
            var currentProfile = new CurrentProfileProf();
            var presetActions = new ProfilePresetActionInfoProf();

            profiles.Register( profile, ProfilePreset.PRESETS, null, false, null, true );
            currentProfile.Register( profile, ProfilePreset.DEFAULT_SELECTED, null, false, null, true );
            presetActions.Register( profile, Array.Empty<PROFILE_ACTION_ITEM_INFO>(), null, false, null, true );
            // If the backup cannot be opened, the wrappers are unregistered and the method returns
            // before the standalone step, so the standalone profiles are not restored in that
            // case.
            if( !profile.Start( pPath, true ) ) {
                Log.Warning( "[UserProfile] start fail. " + pPath );

                presetActions.Unregister();
                currentProfile.Unregister();
                profiles.Unregister();
                return;
            }

            var currentProfileName = currentProfile.Get();
            // The backed-up selection is matched by name, and the first preset with that name is
            // used.
            var pPresets = profiles.Get().Where( profile => profile.Name == currentProfileName.Name ).ToArray();
            if( pPresets.Length > 0 ) {
                m_ProfilePresetFeature.ResetPreset( pPresets[ 0 ] );
                m_ProfilePresetFeature.ResetAction(presetActions.Get(), pPresets[ 0 ].Id);
            }
            else {
                Log.Warning( "[UserProfile] Not found current backup profile. ProfileName=" + currentProfileName.Name );
            }
            // Rereads the backup file after the temporary profile is done with it. Values carry
            // their stored timestamps onto the live global profile.
            var sharedDatas = GetGlobalBackupDatas();
            foreach( var data in sharedDatas ) {
                m_pProfile?.SetOrAddPropertyWithTimestamp( data.Name, data.Value, data.LastTimestamp );
            }

            presetActions.Unregister();
            currentProfile.Unregister();
            profiles.Unregister();
            profile.Stop();

            // Restore standalone profiles based on reset type
            if( type == PresetResetType.DEFAULT ) {
                m_StandaloneProfiles.RestoreDefaults();
            }
            else {
                m_StandaloneProfiles.RestoreFromBackup();
            }
        }
        /// <summary>
        /// Writes the product's restorable shared values from .dat.bak onto the running device, or
        /// onto the .dat through a temporary device. If the .dat cannot be opened, a warning is
        /// logged and the product keeps its current shared values.
        /// </summary>
        private void RestoreProductSharedSetting( string productName ) {
            lock( m_ProfileListLock ) {
                // .dat.bak
                string profilePath = GetDatBackupProfilePath( productName );
                var properties = GetProductProfileSharedData( productName, profilePath );
                if( m_ActivatedProfileList.TryGetValue( productName, out var pProfileInfo ) && pProfileInfo.Device.IsStarted() ) {
                    ResetProfileProperties( properties, pProfileInfo.Device );
                }
                else {
                    string pPath = GetDatProfilePath( productName );
                    var device = new DeviceProfile( productName );
                    if( !device.Start( pPath, false ) ) {
                        Log.Warning( "[UserProfile] Start fail. " + pPath );
                        return;
                    }

                    ResetProfileProperties( properties, device );
                    device.Stop();
                }
            }
        }
        /// <summary>
        /// Writes each value with its original timestamp, so the restored data keeps the time it
        /// was recorded rather than the time of the restore.
        /// </summary>
        private static void ResetProfileProperties( PROPERTY_ITEM[] properties, DeviceProfile profile ) {
            foreach( var tempData in properties ) {
                profile.SetOrAddPropertyWithTimestamp( tempData.Name, tempData.Value, tempData.LastTimestamp );
            }
        }
        private long GenerateSessionID() {
            return ++m_SessionID;
        }

        /// <summary>
        /// Overwrites Service.ini.bak and every product .dat.bak, reloads the global backup
        /// properties, and re-baselines the standalone profiles. Each product's current data is
        /// then written both to the preset's .profile and to .dat.bak, from the live device when
        /// running or by file copy otherwise. Once every product has refreshed, a cloud profile
        /// fetch is requested. With no products the fetch is requested immediately.
        /// </summary>
        private void OnProfileSaved( in STRING data ) {
            lock( m_ProfileListLock ) {
                int finishedCount = 0;
                int expectedCount = m_ProfileProductNameListProf.Get().Count();
                // +++Log
                var sessionID = GenerateSessionID();
                Log.Info( $"[UserProfile] Save({sessionID}) start." );
                // ---
                BackupSharedSetting( true );
                m_pProfile?.UpdateBackupProperties( GetGlobalBackupDatas() );
                m_StandaloneProfiles.BackupCurrentState();
                m_StandaloneProfiles.UpdateBackupBaseline();
                foreach( var productName in m_ProfileProductNameListProf.Get() ) {
                    string pSourcePath = GetDatProfilePath( productName );
                    string pDestPath = GetDatBackupProfilePath( productName );
                    string pCustomProfilePath = GetCustomProfilePath( productName, data.Name );
                    // A running device may hold values not yet written to its .dat, so SaveAs from
                    // the device is used rather than copying the file.
                    if( m_ActivatedProfileList.TryGetValue( productName, out var pDeviceProfileInfo ) && pDeviceProfileInfo.Device.IsStarted() ) {
                        pDeviceProfileInfo.Device.SaveAs( pCustomProfilePath );
                        pDeviceProfileInfo.Device.SaveAs( pDestPath );
                    }
                    else {
                        CopyProfile( pSourcePath, pCustomProfilePath );
                        CopyBackupProfile( pSourcePath, pDestPath, true );
                    }
                    RefreshProfileDataChange( productName, data.Name,
                        pProductName => {
                            ++finishedCount;
                            Log.Info( $"[UserProfile] Save({sessionID}) {pProductName} Finished, {finishedCount}/{expectedCount}" );
                            if( finishedCount == expectedCount ) {
                                Log.Info( $"[UserProfile] Save({sessionID}) finished." );
                                m_ProfileSyncManager.GetCloudUserProfile();
                            }
                        } );
                }
                if( expectedCount == 0 ) {
                    Log.Info( $"[UserProfile] Save({sessionID}) finished." );
                    m_ProfileSyncManager.GetCloudUserProfile();
                }
            }
        }
        /// <summary>
        /// Accessors handed to the sync manager in Register. They take the product lock so the
        /// timestamp is never read or written in the middle of a preset rewrite.
        /// </summary>
        private long GetLoaclProfileLastTime() {
            lock( m_ProfileListLock ) {
                return m_ProfilePresetFeature.GetLocalProfileLastTime();
            }
        }
        private void SetLoaclProfileLastTime( long value ) {
            lock( m_ProfileListLock ) {
                m_ProfilePresetFeature.SetLocalProfileLastTime( value );
            }
        }
        /// <summary>
        /// Creates the new preset's .profile for every listed product from the default
        /// custom-profile preset data, stamped with the current time. Running devices are not
        /// touched because the current preset has not changed.
        /// </summary>
        private void OnProfileAdded( in STRING data ) {
            Log.Info( $"[UserProfile] Add start." );
            lock( m_ProfileListLock ) {
                foreach( var productName in m_ProfileProductNameListProf.Get() ) {
                    var properties = GetProfilePresetData( productName, "User profile" );
                    string pCustomProfilePath = GetCustomProfilePath( productName, data.Name );
                    DeviceProfile.ResetData( properties, pCustomProfilePath );
                }
            }
            Log.Info( $"[UserProfile] Add finished." );
        }
        /// <summary>
        /// When the source is the current preset and the device is running, the live data is saved
        /// to the new file and the device is notified. Otherwise the source is the .dat for the
        /// current preset, or the source preset's .profile. If that file is missing, the file is
        /// generated from the source's system preset data. A failed SaveAs returns at once, leaving
        /// later products without a copy and skipping the finished log.
        /// </summary>
        private void OnProfileCopied( in PRESET_COPY<PROFILE_PRESET_DATA> data ) {
            Log.Info( $"[UserProfile] Duplicate start." );
            lock( m_ProfileListLock ) {
                var current = m_ProfilePresetFeature.GetCurrenPreset();
                bool bIsEqualCurrentProfile = ( current.Name == data.SourceName );
                foreach( var productName in m_ProfileProductNameListProf.Get() ) {
                    string pDestPath = GetCustomProfilePath( productName, data.Data.Name );

                    if( bIsEqualCurrentProfile && m_ActivatedProfileList.TryGetValue( productName, out var pDeviceProfileInfo ) && pDeviceProfileInfo.Device.IsStarted() ) {
                        if( !pDeviceProfileInfo.Device.SaveAs( pDestPath ) ) {
                            Log.Error( "[Profile] Save failed! Path=" + pDestPath );
                            return;
                        }
                        pDeviceProfileInfo.Device.NotifyProfileCopied( pDestPath );
                    }
                    else {
                        string pSourcePath;
                        if( bIsEqualCurrentProfile ) {
                            pSourcePath = GetDatProfilePath( productName );
                        }
                        else {
                            pSourcePath = GetCustomProfilePath( productName, data.SourceName );
                        }
                        if( File.Exists( pSourcePath ) ) {
                            CopyProfile( pSourcePath, pDestPath );
                        }
                        else {
                            string systemProfileName = ProfilePreset.GetSystemPresetFileName( m_ProfilePresetFeature.GetSystemPresetId( data.SourceName ) );
                            var properties = GetProfilePresetData( productName, systemProfileName );
                            DeviceProfile.ResetData( properties, pDestPath );
                        }
                    }
                }
            }
            Log.Info( $"[UserProfile] Duplicate finished." );
        }
        /// <summary>
        /// Overwrites the destination. A missing source or a copy exception is logged and
        /// swallowed, so callers continue with the next product.
        /// </summary>
        private static void CopyProfile( string sourcePath, string destPath ) {
            if( !File.Exists( sourcePath ) ) {
                Log.Error( "[UserProfile] Copy profile failed! File not exists, Path=" + sourcePath );
                return;
            }
            try {
                File.Copy( sourcePath, destPath, true );
            } catch( Exception e ) {
                Log.Error( $"[UserProfile] Copy profile failed! Error={e.Message}, Source={sourcePath}, Dest={destPath}" );
            }
        }
        /// <summary>
        /// Reads the preset's custom data with the product's shared name list before deleting the
        /// file, so a running device can be told which properties the removed profile held. If
        /// deletion fails, that product is skipped and gets no notification. A product missing from
        /// DEFAULT_SHERA_NAME_LIST fails the verification.
        /// </summary>
        private void OnProfileRemoved( in STRING data ) {
            Log.Info( $"[UserProfile] Delete start." );
            lock( m_ProfileListLock ) {
                foreach( var productName in m_ProfileProductNameListProf.Get() ) {
                    string pPath = GetCustomProfilePath( productName, data.Name );
                    QE.Verify( ProductDefaultProfile.DEFAULT_SHERA_NAME_LIST.TryGetValue( productName, out var sharedNameList ) );
                    QE.Verify( sharedNameList is not null );
                    var properties = DeviceProfile.LoadData( pPath, sharedNameList );
                    try {
                        File.Delete( pPath );
                    } catch( Exception e ) {
                        Log.Error( "[UserProfile] Delete profile failed! Error=" + e.Message + ", Path=" + pPath );
                        continue;
                    }
                    // notify
                    if( m_ActivatedProfileList.TryGetValue( productName, out var pProfileInfo ) && pProfileInfo.Device.IsStarted() ) {
                        pProfileInfo.Device.NotifyProfileRemoved( properties );
                    }
                }
            }
            Log.Info( $"[UserProfile] Delete finished." );
        }
        /// <summary>
        /// Preset files are named from the preset name, so a rename must move each product's
        /// .profile. The move overwrites an existing destination, and failures are logged per
        /// product without stopping the loop.
        /// </summary>
        private void OnProfileRenamed( in PRESET_RENAME data ) {
            Log.Info( $"[UserProfile] Rename start." );
            lock( m_ProfileListLock ) {
                foreach( var productName in m_ProfileProductNameListProf.Get() ) {
                    string sourcePath = GetCustomProfilePath( productName, data.SourceName );
                    string destPath = GetCustomProfilePath( productName, data.DestName );
                    try {
                        File.Move( sourcePath, destPath, true );
                    } catch( Exception e ) {
                        Log.Error( $"[UserProfile] Move profile failed! Error={e.Message}, Source={sourcePath}, Dest={destPath}" );
                    }
                }
            }
            Log.Info( $"[UserProfile] Rename finished." );
        }

        /// <summary>
        /// Starts from the product's default custom settings and overrides values found in the
        /// named preset. Every entry gets the current local time, or 0 when bUseCurrentDate is
        /// false. Example: defaults X=1 and Y=2, preset Y=5, result X=1 and Y=5, both stamped. An
        /// unknown product returns an empty array; an unknown preset yields the defaults only.
        /// </summary>
        public static PROPERTY_ITEM[] GetProfilePresetData( string productName, string profileName, bool bUseCurrentDate = true ) {
            if( !ProductDefaultProfile.DEFAULT_PROFILE_DATA_LIST.TryGetValue( productName, out var pDefaultValue ) ) {
                Log.Warning( "[UserProfile] Not found " + profileName );
                return [];
            }
            if( !ProductDefaultProfile.PRESET_PROFILE_DATA_LIST.TryGetValue( profileName, out var pPreset ) ) {
                Log.Warning( "[UserProfile] Not found " + profileName + " preset" );
                pPreset = [];
            }
            var timestamp = bUseCurrentDate ? UtilTime.GetLoaclTime() : 0;
            List< PROPERTY_ITEM > properties = [];
            properties.AddRange( pDefaultValue.CustomSettings.Select( item => item.Property ) );
            for( int i = 0; i < properties.Count; ++i ) {
                var property = properties[ i ];
                bool bFound = false;
                // The inner loop does not break, so if the preset lists a name twice the last
                // entry wins.
                foreach( var custom in pPreset ) {
                    if( property.Name == custom.Property.Name ) {
                        bFound = true;
                        property.Value = custom.Property.Value;
                        property.LastTimestamp = timestamp;
                        properties[ i ] = property;
                    }
                }
                if( !bFound ) {
                    property.LastTimestamp = timestamp;
                    properties[ i ] = property;
                }
            }
            return properties.ToArray();
        }
        /// <summary>
        /// Uses the system preset file name for the id when there is one, otherwise the profile's
        /// own name.
        /// </summary>
        public static string GetProfileSouceProfileName( string profileName, string sourceID ) {
            string sourceName = ProfilePreset.GetSystemPresetFileName( sourceID );
            return sourceName.Length == 0 ? profileName : sourceName;
        }
        /// <summary>
        /// Resolves the system preset behind the profile name, then merges using MERGE so the local
        /// .profile file is read when it exists.
        /// </summary>
        public PROPERTY_ITEM[] GetProductProfileCustomData( string productName, string profileName ) {
            string sourceID = m_ProfilePresetFeature.GetSystemPresetId( profileName );
            var sourceName = GetProfileSouceProfileName( profileName, sourceID );
            return GetProductProfileCustomData( productName, profileName, sourceName, SyncProfileMergeType.MERGE );
        }
        /// <summary>
        /// The baseline is the system preset data with timestamp 0. Unless the type is REMOTE,
        /// values and timestamps from the profile's .profile file overwrite matching names. File
        /// entries outside the baseline are dropped. Baseline entries missing from the file keep
        /// timestamp 0, so any recorded value is newer than them. REMOTE ignores the local file
        /// entirely.
        /// </summary>
        public static PROPERTY_ITEM[] GetProductProfileCustomData( string productName, string profileName, string sourceSystemProfileName, SyncProfileMergeType type ) {
            string pPath = GetCustomProfilePath( productName, profileName );
            var customDatas = GetProfilePresetData( productName, sourceSystemProfileName, false );
            if( type != SyncProfileMergeType.REMOTE && File.Exists( pPath ) ) {
                QE.Verify( ProductDefaultProfile.DEFAULT_SHERA_NAME_LIST.TryGetValue( productName, out var sharedNameList ) );
                QE.Verify( sharedNameList is not null );
                var pReferData = DeviceProfile.LoadData( pPath, sharedNameList );
                for( int i = 0; i < customDatas.Length; ++i ) {
                    var tempCustomData = customDatas[ i ];
                    foreach( var referData in pReferData ) {
                        if( tempCustomData.Name == referData.Name ) {
                            tempCustomData.Value = referData.Value;
                            tempCustomData.LastTimestamp = referData.LastTimestamp;
                            customDatas[ i ] = tempCustomData;
                            break;
                        }
                    }
                }
            }
            return customDatas;
        }
        /// <summary>
        /// Reads shared values from the live .dat, unlike the restore paths, which read .dat.bak.
        /// </summary>
        public static PROPERTY_ITEM[] GetProductProfileSyncSharedData( string productName ) {
            return GetProductProfileSharedData( productName, GetDatProfilePath( productName ) );
        }
        /// <summary>
        /// Per-product twin of GetGlobalProfileSharedData: restorable shared defaults overlaid with
        /// matching values from the file. An unknown product yields an empty array.
        /// </summary>
        private static PROPERTY_ITEM[] GetProductProfileSharedData( string productName, string profilePath ) {
            if( !ProductDefaultProfile.DEFAULT_PROFILE_DATA_LIST.TryGetValue( productName, out var info ) ) {
                return [];
            }
            var defaultDatas = info.SharedSettings.Where( setting => setting.EnableRestore ).ToArray();
            if( File.Exists( profilePath ) ) {
                var sharedSettings = defaultDatas.ToDictionary( data => data.Property.Name );
                var datas = DeviceProfile.LoadData( profilePath, new HashSet< string >() );
                foreach( var tempData in datas ) {
                    if( !sharedSettings.TryGetValue( tempData.Name!, out var pExistData ) ) continue;
                    pExistData.Property.Value = tempData.Value;
                    pExistData.Property.LastTimestamp = tempData.LastTimestamp;
                    sharedSettings[ tempData.Name! ] = pExistData;
                }
                var resultDatas = new List<PROPERTY_ITEM>();
                resultDatas.AddRange( sharedSettings.Values.Select( value => value.Property ) );
                return resultDatas.ToArray();
            }
            else {
                var resultDatas = new List<PROPERTY_ITEM>();
                resultDatas.AddRange( defaultDatas.Select( value => value.Property ) );
                return resultDatas.ToArray();
            }
        }
        /// <summary>
        /// For a non-DEFAULT reset with an existing file, the stored values are reused; otherwise
        /// preset data is regenerated and written to the file. SWITCH stops after this file step.
        /// When the name is the current preset, the values go onto the running device only. For any
        /// other name they are written into the product's .dat through a temporary device.
        /// </summary>
        private void ResetProfile( string productName, string profileName, PresetResetType type ) {
            string pPath = GetCustomProfilePath( productName, profileName );
            var preset = m_ProfilePresetFeature.GetCurrenPreset();
            PROPERTY_ITEM[] properties;
            if( type != PresetResetType.DEFAULT && File.Exists( pPath ) ) {
                QE.Verify( ProductDefaultProfile.DEFAULT_SHERA_NAME_LIST.TryGetValue( productName, out var sharedNameList ) );
                QE.Verify( sharedNameList is not null );
                properties = DeviceProfile.LoadData( pPath, sharedNameList!);
            }
            else {
                properties = GetProfilePresetData( productName, profileName );
                DeviceProfile.ResetData( properties, pPath );
            }
            if( type == PresetResetType.SWITCH ) return;
            if( preset.Name == profileName ) {
                if( m_ActivatedProfileList.TryGetValue( productName, out var pProfileInfo ) && pProfileInfo.Device.IsStarted() ) {
                    ResetProfileProperties( properties, pProfileInfo.Device );
                }
            }
            else {
                string pDatFile = GetDatProfilePath( productName );
                var device = new DeviceProfile( productName );
                if( device.Start( pDatFile, false ) ) {
                    ResetProfileProperties( properties, device );
                    device.Stop();
                }
                else {
                    Log.Warning( "[UserProfile] Start fail. " + pDatFile );
                }
            }
        }
        /// <summary>
        /// Chooses the remote data to merge. Null remote info with MERGE is downgraded to LOCAL
        /// through the ref parameter, so Parse reports the new type. LOCAL always works on an empty
        /// info, so remote contents are ignored. Null info with REMOTE keeps REMOTE and merges
        /// against an empty info.
        /// </summary>
        private static RemoteProfileInfo GetRemoteProfile( ref REMOTE_PROFILE_NOTIFY_INFO info ) {
            if( info.RemoteProfileInfo is null ) {
                if( info.Type == SyncProfileMergeType.MERGE ) {
                    Log.Info( $"[Merge] remote info is null. set merge type to local." );
                    info.Type = SyncProfileMergeType.LOCAL;
                }
                return new RemoteProfileInfo();
            }
            else if( info.Type == SyncProfileMergeType.LOCAL ) {
                return new RemoteProfileInfo();
            }
            return info.RemoteProfileInfo;
        }
        /// <summary>
        /// For REMOTE the local side is synthetic. If any remote profile bears a system preset
        /// name, only system presets are used and the first is selected; otherwise the full preset
        /// table is used with its default selection, and a default custom profile must be created.
        /// Other types use the live preset list and selection, stamped with the time of the
        /// current-profile property.
        /// </summary>
        private void GetLocalProfiles( SyncProfileMergeType type, CustomProfileInfo[] remoteProfiles, out PROFILE_PRESET_DATA[] localProfiles, out PROFILE_PRESET_DATA localSelectedProfile, out bool bIsCreateDefaultProfile ) {
            bIsCreateDefaultProfile = false;
            if( type == SyncProfileMergeType.REMOTE ) {
                if( remoteProfiles.Any( profile => ProfilePreset.SYSTEM_PRESET_NAMES.Contains( profile.NameInfo.Value ) ) ) {
                    localProfiles = ProfilePreset.PRESETS.Where( preset => preset.IsSystem == true ).ToArray();
                    localSelectedProfile = localProfiles[ 0 ];
                }
                else {
                    localProfiles = ProfilePreset.PRESETS;
                    localSelectedProfile = localProfiles.Where( profile => profile.Name == ProfilePreset.DEFAULT_SELECTED.Name ).First();
                    bIsCreateDefaultProfile = true;
                }
            }
            else {
                QE.Verify( m_pProfile is not null );
                QE.Verify( m_pProfile.TryGetProperty( "CurrentProfileProf", out var localCurrentProfile ) );
                localProfiles = m_ProfilePresetFeature.GetAllPresetData();
                localSelectedProfile = m_ProfilePresetFeature.GetCurrenPreset();
                localSelectedProfile.LastTimestamp = localCurrentProfile.LastTimestamp;
            }
        }
        /// <summary>
        /// Orders by creation time and skips system presets. A later-created entry with a name
        /// already present replaces the earlier one in its slot. Example: A at t1, B at t2, A' at
        /// t3 gives [A', B].
        /// </summary>
        private static CustomProfileInfo[] ConvertProfiles( PROFILE_PRESET_DATA[] datas ) {
            var result = new List<CustomProfileInfo>();
            datas = [.. datas.OrderBy( data => data.CreatedTimestamp )];
            foreach( var data in datas ) {
                if( data.IsSystem ) continue;
                int index = result.FindIndex( item => item.NameInfo.Value == data.Name );
                if( index != -1 ) {
                    result[ index ] = CreateProfileInfo( data );
                }
                else {
                    result.Add( CreateProfileInfo( data ) );
                }
            }
            return [.. result];
        }
        /// <summary>
        /// Name, color and the record itself all take the preset's single LastTimestamp, so name
        /// and color timestamps are not carried separately into remote form.
        /// </summary>
        private static CustomProfileInfo CreateProfileInfo( PROFILE_PRESET_DATA profile ) {
            return new CustomProfileInfo() {
                ID = profile.Id,
                NameInfo = new StringValue() { LastUpdateTime = profile.LastTimestamp, Value = profile.Name },
                ColorInfo = new CustomProfileInfo.ColorInfos() { LastUpdateTime = profile.LastTimestamp, Value = profile.Color },
                SourceID = profile.SourceId,
                LastUpdateTime = profile.LastTimestamp,
                CreatedTime = profile.CreatedTimestamp
            };
        }
        /// <summary>
        /// Inverse mapping used when merged results become local presets; the id and the system and
        /// modified flags come from the caller.
        /// </summary>
        private static PROFILE_PRESET_DATA BuildFromRemote( CustomProfileInfo remote, string id, bool bSystem, bool bModify ) {
            return new PROFILE_PRESET_DATA {
                Id = id,
                Name = remote.NameInfo.Value,
                NameTimestamp = remote.NameInfo.LastUpdateTime,
                IsSystem = bSystem,
                IsModify = bModify,
                Color = remote.ColorInfo.Value,
                ColorTimestamp = remote.ColorInfo.LastUpdateTime,
                SourceId = remote.SourceID,
                LastTimestamp = remote.LastUpdateTime,
                CreatedTimestamp = remote.CreatedTime
            };
        }
        /// <summary>
        /// Opens the file in an unnamed temporary device and writes the values through it. If the
        /// file cannot be opened, only a warning is logged.
        /// </summary>
        private static void ResetProductProperties( PROPERTY_ITEM[] properties, string profilePath ) {
            DeviceProfile deviceProfile = new DeviceProfile( "" );
            if( !deviceProfile.Start( profilePath, false ) ) {
                Log.Warning( "[UserProfile] start failed, Path=" + profilePath );
                return;
            }
            ResetProductProperties( properties, deviceProfile );
            deviceProfile.Stop();
        }
        /// <summary>
        /// Entries with empty names are skipped. A property that throws is logged, and the
        /// remaining properties are still written.
        /// </summary>
        private static void ResetProductProperties( PROPERTY_ITEM[] properties, DeviceProfile deviceProfile ) {
            foreach( var property in properties ) {
                if( property.Name.Length != 0 ) {
                    try {
                        deviceProfile.SetOrAddPropertyWithTimestamp( property.Name, property.Value, property.LastTimestamp );
                    }
                    catch( Exception e ) {
                        Log.Warning( $"[UserProfile] Property set exception.Name={property.Name}, value={property.Value}, Message={e.Message}" );
                    }

                }
            }
        }
        /// <summary>
        /// Order matters. Merging writes the new preset list and selection, and product names are
        /// recorded before files are touched. Renames happen before removals and before
        /// RefreshProfileInfos, which looks up .profile files by their new names.
        /// </summary>
        private void MergeProfileInfo( RemoteProfileInfo data, SyncProfileMergeType type, out bool bIsCreateDefaultProfile ) {
            Log.Info( $"[Merge-Profile] Start.Type={type}" );
            MergeProfiles( data, type, out var renamedProfiles, out var removedProfiles, out bIsCreateDefaultProfile );
            Log.Info( "[Merge-Profile] Refresh product record." );
            RefreshRecordProduct( data );
            Log.Info( "[Merge-Profile] Rename profile." );
            RenameLocalProfiles( renamedProfiles );
            Log.Info( "[Merge-Profile] Remove profile." );
            RemoveLocalProfiles( removedProfiles );
            Log.Info( $"[Merge-Profile] Refresh profile info. ProfileCount={data.ProfileList.Length}, ProductCount={m_ProfileProductNameListProf.Get().Length}" );
            RefreshProfileInfos( data, type );
            Log.Info( "[Merge-Profile] Finished." );
        }
        /// <summary>
        /// Returns renames as old name to new name and removals as names. For every type except
        /// LOCAL it rewrites the global preset list and selection, and replaces data's profile list
        /// and selection with the merged outcome.
        /// </summary>
        private void MergeProfiles( RemoteProfileInfo data, SyncProfileMergeType type, out Dictionary< string, string > renamedProfiles, out HashSet< string > removedProfiles, out bool bIsCreateDefaultProfile) {
            GetLocalProfiles( type, data.ProfileList, out var localPresetDataList, out var localSelectedProfile, out bIsCreateDefaultProfile );
            // Every path of GetLocalProfiles yields at least one preset, because a missing current
            // selection would break the selection logic below.
            QE.Verify( localPresetDataList.Length > 0 );
            var localProfiles = ConvertProfiles( localPresetDataList );
            // LOCAL makes local data authoritative: remote info is overwritten with the local
            // custom profiles and selection, and nothing is renamed, removed or written globally.
            if( type == SyncProfileMergeType.LOCAL ) {
                renamedProfiles = new Dictionary< string, string >();
                removedProfiles = new HashSet< string >();
                data.ProfileList = [.. localProfiles];
                data.SelectedProfile.Value = localSelectedProfile.Id;
                data.SelectedProfile.LastUpdateTime = localSelectedProfile.LastTimestamp;
                Log.Info( $"[Merge-Profile] Type={type}, remote={data.ProfileList.Length}" +
                    $", local={localProfiles.Length}, total={data.ProfileList}" +
                    $", selected={localSelectedProfile}({localSelectedProfile.Id})" );
                return;
            }
            QE.Verify( m_pProfile is not null );
            // merge custom datas
            PROFILE_ACTION_ITEM_INFO[] actionDatas = [];
            // Pending local create actions take part only when local data counts; for REMOTE the
            // local action list is ignored.
            if( type != SyncProfileMergeType.REMOTE ) {
                actionDatas = ( PROFILE_ACTION_ITEM_INFO[] ) m_pProfile.GetProperty( ( int ) ProfileProperty.ProfileCreateActionInfoProf );
            }
            var mergeConfig = new MERGE_CONFIG< CustomProfileInfo > {
                LocalDataList = localProfiles,
                RemoteDataList = data.ProfileList,
                SystemNameToIDList = ProfilePreset.SYSTEM_PRESET_NAME_TO_IDS,
                ActionList = actionDatas,
                Title = "Profile",
                MergeType = type
            };
            // Merge also fills RemoteIDRemapList and RemovedList on the config, and both are read
            // further down.
            var result = SyncRawDataList.Merge( mergeConfig ).ToList();
            bool bExsistCustomProfile = false;
            // System-named entries are dropped when exactly one local preset has that name and the
            // local copy is not older. Example: local timestamp 200 against result 150 drops it;
            // 250 against 150 keeps it. The index steps back after each removal so the next item
            // is not skipped.
            for( int i = 0; i < result.Count; ++i ) {
                var profile = result[ i ];
                if( !ProfilePreset.SYSTEM_PRESET_NAMES.Contains( profile.NameInfo.Value ) ) {
                    bExsistCustomProfile = true;
                    continue;
                }
                var localDefaultProfiles = localPresetDataList.Where( preset => preset.Name == profile.NameInfo.Value ).ToArray();
                if( localDefaultProfiles.Length != 1 ) continue;
                if( localDefaultProfiles[ 0 ].LastTimestamp < profile.LastUpdateTime ) continue;
                result.RemoveAt( i );
                --i;
            }
            // A result without any custom profile gets a fresh default custom profile with a new
            // GUID, and all its timestamps are set to now.
            if( bExsistCustomProfile == false ) {
                var defaultCustomProfiles = ProfilePreset.PRESETS.Where( preset => preset.Name == "User profile" ).ToArray();
                QE.Verify( defaultCustomProfiles.Length == 1 );
                {
                    var defaultCustomProfile = defaultCustomProfiles[ 0 ];
                    defaultCustomProfile.Id = Guid.NewGuid().ToString();
                    defaultCustomProfile.CreatedTimestamp = UtilTime.GetLoaclTime();
                    defaultCustomProfile.LastTimestamp = defaultCustomProfile.CreatedTimestamp;
                    defaultCustomProfile.ColorTimestamp = defaultCustomProfile.CreatedTimestamp;
                    defaultCustomProfile.NameTimestamp = defaultCustomProfile.CreatedTimestamp;
                    result.Add( CreateProfileInfo( defaultCustomProfile ) );
                }
            }
            if( data.SelectedProfile.Value is null ) {
                data.SelectedProfile.Value = localSelectedProfile.Id;
            }
            // The remote selection may point to an id the merge renumbered, so it is translated
            // before the presence checks.
            if( mergeConfig.RemoteIDRemapList.TryGetValue( data.SelectedProfile.Value!, out var pNewRemoteID ) ) {
                QE.Verify( pNewRemoteID is not null );
                data.SelectedProfile.Value = pNewRemoteID;
            }
            string newSelectedProfileID;
            long lastTimestamp;
            // If the remote selection exists and either the local one also exists or is a system
            // preset, the newer timestamp wins and a tie goes to remote. For example, remote 100
            // against local 120 picks local, and 120 against 120 picks remote. If only the local
            // selection exists, it wins.
            var localContainsLocalSelected = result.Any( profile => profile.ID == localSelectedProfile.Id );
            var remoteContainsRemoteSelected = result.Any( profile => profile.ID == data.SelectedProfile.Value );
            // When neither selection survived, a system-named local selection is re-added.
            // Otherwise the first custom profile is taken, then any profile, and as a last resort
            // the local selection is re-added, each stamped with the current time.
            if( !localContainsLocalSelected && !remoteContainsRemoteSelected ) {
                // 本地 Profile 和远端都不存在时，需要根据情况创建新的 Profile 进行替代，第一要优先让新创建的优先覆盖
                if( ProfilePreset.SYSTEM_PRESET_NAMES.Contains( localSelectedProfile.Name ) ) {
                    newSelectedProfileID = localSelectedProfile.Id;
                    lastTimestamp = localSelectedProfile.LastTimestamp;
                    var selectedProfiles = localPresetDataList.Where( preset => preset.Name == localSelectedProfile.Name ).ToArray();
                    QE.Verify( selectedProfiles.Length > 0 );
                    result.Add( CreateProfileInfo( selectedProfiles[ 0 ] ) );
                }
                else {
                    // 有其他的设备带入了不同语言的 Profile 列表信息，需要优先使用现有列表进行替代
                    var customProfiles = result.FindIndex( profile => !ProfilePreset.SYSTEM_PRESET_NAMES.Contains( profile.NameInfo.Value ) );
                    if( customProfiles != -1 ) {
                        newSelectedProfileID = result[ customProfiles ].ID;
                        lastTimestamp = UtilTime.GetLoaclTime();
                    }
                    else if( result.Count != 0 ) {
                        newSelectedProfileID = result.First().ID;
                        lastTimestamp = UtilTime.GetLoaclTime();
                    }
                    else {
                        newSelectedProfileID = localSelectedProfile.Id;
                        lastTimestamp = UtilTime.GetLoaclTime();
                        var profileList = localProfiles.Where( profile => profile.ID == newSelectedProfileID ).ToArray();
                        QE.Verify( profileList.Count() == 1 );
                        result.Add( profileList[ 0 ] );
                    }
                }
            }
            else if( remoteContainsRemoteSelected ) {
                if( localContainsLocalSelected == true || localSelectedProfile.IsSystem == true ) {
                    if( data.SelectedProfile.LastUpdateTime < localSelectedProfile.LastTimestamp ) {
                        newSelectedProfileID = localSelectedProfile.Id;
                        lastTimestamp = localSelectedProfile.LastTimestamp;
                        // 当本地删除了 Profile 后，如果远端也有删除 Profile 但没有删除成功就可能会出现两边对 CustomProfileSelectProfInfo 都为空的情况
                        // 此时远端 Profile 会优先远端同步，导致之前为空的 CustomProfileSelectProfInfo 又被进行了变更
                        // 此时需要进行判断，如果本地的 Profile 此刻时间戳较新就需要重新添加 Profile 到远端，防止时间戳相等进行了跳过
                        if( !localContainsLocalSelected ) {
                            result.Add( CreateProfileInfo( localSelectedProfile ) );
                        }
                    }
                    else {
                        newSelectedProfileID = data.SelectedProfile.Value!;
                        lastTimestamp = data.SelectedProfile.LastUpdateTime;
                    }
                }
                else {
                    newSelectedProfileID = data.SelectedProfile.Value!;
                    lastTimestamp = data.SelectedProfile.LastUpdateTime;
                }
            }
            else {
                QE.Verify( localContainsLocalSelected );
                newSelectedProfileID = localSelectedProfile.Id;
                lastTimestamp = localSelectedProfile.LastTimestamp;
            }
            // System presets are never deleted as files, so only custom names are reported for
            // removal.
            var removedProfileNames = new HashSet< string >( mergeConfig.RemovedList.Where(
                preset => !ProfilePreset.SYSTEM_PRESET_NAMES.Contains( preset.NameInfo.Value ) )
                    .Select( preset => preset.NameInfo.Value! ) );
            removedProfiles = removedProfileNames;
            renamedProfiles = [];
            // Ids present both locally and in the result but with different names become renames;
            // DistinctBy keeps the first local name for an id.
            var profileNameDict = localPresetDataList.DistinctBy( a => a.Id )
                .ToDictionary( t => t.Id, t => t.Name );
            foreach( var profile in result ) {
                if( profileNameDict.TryGetValue( profile.ID, out var name ) ) {
                    QE.Verify( name is not null );
                    if( profile.NameInfo.Value != name ) {
                        renamedProfiles.Add( name, profile.NameInfo.Value );
                    }
                }
            }
            // Removed names are dropped first. Result entries with unknown ids are appended. A
            // system-named entry matching a local system preset is appended only when it is newer,
            // so both copies remain. A system-named entry over a non-system local one replaces it
            // and keeps the local IsModify. Other matched entries are replaced in place by the
            // remote-built record.
            localPresetDataList = [.. localPresetDataList.Where( preset => !removedProfileNames.Contains( preset.Name ) )];
            List< PROFILE_PRESET_DATA > newPresetList = new List< PROFILE_PRESET_DATA >( localPresetDataList );
            foreach( var profile in result  ) {
                var remotePreset = BuildFromRemote( profile, profile.ID, false, false );
                int lastLocalProfileIndex = newPresetList.FindLastIndex( preset => preset.Id == profile.ID );
                if( lastLocalProfileIndex == -1 ) {
                    newPresetList.Add( remotePreset );
                    continue;
                }
                if( ProfilePreset.SYSTEM_PRESET_NAMES.Contains( profile.NameInfo.Value ) ) {
                    if( newPresetList[ lastLocalProfileIndex ].IsSystem == true ) {
                        if( newPresetList[ lastLocalProfileIndex ].LastTimestamp < remotePreset.LastTimestamp ) {
                            newPresetList.Add( remotePreset );
                        }
                        continue;
                    }
                    else {
                        remotePreset.IsModify = newPresetList[ lastLocalProfileIndex ].IsModify;
                        newPresetList[ lastLocalProfileIndex ] = remotePreset;
                        continue;
                    }
                }
                if( newPresetList[ lastLocalProfileIndex ].IsModify == false ) {
                    newPresetList[ lastLocalProfileIndex ] = remotePreset;
                }
                else {
                    var index2 = newPresetList.FindLastIndex( preset => preset.Id == profile.ID );
                    if( index2 == -1 || index2 == lastLocalProfileIndex ) {
                        newPresetList[ lastLocalProfileIndex ] = remotePreset;
                    }
                    else {
                        newPresetList.Add( remotePreset );
                    }
                }
            }

            // The create flag stays set only if the default custom profile really ended up in the
            // merged list, which OnProfileSyncFinished relies on.
            if( !result.Any( profile => profile.NameInfo.Value == "User profile" ) ) {
                bIsCreateDefaultProfile = false;
            }
            var selectedProfileName = result.Where( profile => profile.ID == newSelectedProfileID ).First().NameInfo.Value;
            m_pProfile.SetProperty( ( int ) ProfileProperty.ProfilePresetProf, newPresetList.ToArray(), null, false, true );
            m_pProfile.SetProperty( ( int ) ProfileProperty.CurrentProfileProf, new STRING() { Name = selectedProfileName }, null, false, true );
            data.ProfileList = [.. result];
            data.SelectedProfile.Value = newSelectedProfileID;
            data.SelectedProfile.LastUpdateTime = lastTimestamp;
            Log.Info( $"[Merge-Profile] Type={type}, remote={data.ProfileList.Length}" +
                $", local={localProfiles.Length}, total={data.ProfileList}" +
                $", selected={selectedProfileName}({newSelectedProfileID})" );
        }
        /// <summary>
        /// Extends the persisted product list with device names found in the remote profiles'
        /// device settings, but only names known to DEFAULT_PROFILE_DATA_LIST. It then makes sure
        /// each product folder exists, so products never connected locally still get files written
        /// by RefreshProfileInfos.
        /// </summary>
        private void RefreshRecordProduct( RemoteProfileInfo profileInfo ) {
            HashSet< string > productNames = new HashSet< string >();
            productNames.UnionWith(m_ProfileProductNameListProf.Get());
            HashSet< string > refreshNames = productNames;
            foreach( var pProfileInfo in profileInfo.ProfileList ) {
                foreach( var setting in pProfileInfo.DeviceSettings ) {
                    if( !ProductDefaultProfile.DEFAULT_PROFILE_DATA_LIST.ContainsKey( setting.DeviceName ) ) continue;
                    if( !refreshNames.Contains( setting.DeviceName ) ) {
                        refreshNames.Add( setting.DeviceName );
                    }
                }
            }
            var pProfileNameProp = m_ProfileProductNameListProf;
            string[] sourceNames = new string[refreshNames.Count];
            int i = 0;
            foreach( string data in refreshNames ) {
                string pProductName = data;
                sourceNames[ i ] = pProductName;
                ++i;
            }
            var productNamesList = sourceNames;
            pProfileNameProp.Set( productNamesList );
            foreach( var profile in refreshNames ) {
                TryCreateProfilePath( profile, out var profilePath );
            }
        }
        /// <summary>
        /// Moves go through a .tmp name when the destination already exists, so swaps work. Example
        /// for A to B and B to A: A moves to B.tmp because B exists, B moves to A because A is now
        /// free, and the second pass moves B.tmp to B. Failures are logged per file.
        /// </summary>
        private void RenameLocalProfiles( Dictionary< string, string > profileNames ) {
            // rename profiles
            foreach( var productName in m_ProfileProductNameListProf.Get() ) {
                foreach( var names in profileNames ) {
                    string sourcePath = GetCustomProfilePath( productName, names.Key );
                    string destPath = GetCustomProfilePath( productName, names.Value );
                    if( File.Exists( sourcePath ) ) {
                        try {
                            if( !File.Exists( destPath ) ) {
                                File.Move( sourcePath, destPath, true );
                            }
                            else {
                                File.Move( sourcePath, destPath + ".tmp", true );
                            }
                        } catch( Exception e ) {
                            Log.Warning( $"[UserProfile] Rename profile failed. source={sourcePath}" +
                                $"->dest{destPath} Message={e.Message}" );
                        }
                    }
                }
            }
            // Double Check : move the remaining temporary files to their names
            foreach( var productName in m_ProfileProductNameListProf.Get() ) {
                foreach( var names in profileNames ) {
                    string destPath = GetCustomProfilePath( productName, names.Value );
                    string tempPath = destPath + ".tmp";
                    if( File.Exists( tempPath ) ) {
                        try {
                            File.Move( tempPath, destPath, true );
                        } catch( Exception e ) {
                            Log.Warning( $"[UserProfile] Rename profile failed. source={tempPath}->dest{destPath} Message={e.Message}" );
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Missing files are skipped; a delete that throws is logged and the loop continues with
        /// the next file.
        /// </summary>
        private void RemoveLocalProfiles( HashSet< string > profileNames ) {
            foreach( var productName in m_ProfileProductNameListProf.Get() ) {
                foreach( var name in profileNames ) {
                    string pPath = GetCustomProfilePath( productName, name );
                    try {
                        if( File.Exists( pPath ) ) {
                            File.Delete( pPath );
                        }
                    } catch( Exception e ) {
                        Log.Warning( "[UserProfile] Remove profile failed. Path=" + pPath + " Message=" + e.Message );
                    }
                }
            }
        }
        /// <summary>
        /// Validates global properties, then handles each product in turn. Shared values come from
        /// the live .dat and are checked against the remote shared device settings. Each merged
        /// custom profile has its data validated and written to its .profile. Under the lock, the
        /// selected profile's data is applied to the running device and saved to .dat.bak, or
        /// written to .dat and copied to .dat.bak, and then the product is refreshed.
        /// </summary>
        private void RefreshProfileInfos( RemoteProfileInfo data, SyncProfileMergeType type ) {
            m_ProfileValidator.GlobalPropertysValidator( m_pProfile, data, type, m_StandaloneProfiles );
            // foreach 每个产品
            foreach( var productName in m_ProfileProductNameListProf.Get() ) {
                // 更新“共享”设定Property内容 Profile数据集
                var sharedProperties = GetProductProfileSyncSharedData( productName );
                var sharedDeviceSetting = GetDeviceSharedSettings( data, productName );
                string pDstPath = GetDatProfilePath( productName );
                string pSrcPath = GetDatBackupProfilePath( productName );
                m_ProfileValidator.SharedPropertysValidator( ref sharedProperties, productName, sharedDeviceSetting, type );
                // Stays empty when the selected id is not in the merged list, so the lock block
                // then reads custom data for an empty profile name.
                var pCurrentProfile = "";
                // 更新当前选择的Profile因为被同步到了最新的项目
                foreach( var customProfile in data.ProfileList ) {
                    bool bIsSelectedProfile = ( customProfile.ID == data.SelectedProfile.Value );
                    var sourceProfileName = GetProfileSouceProfileName(customProfile.NameInfo.Value, customProfile.ID);
                    // With REMOTE the local .profile file is ignored, so remote device settings
                    // fully decide the profile's values.
                    var customProperties = GetProductProfileCustomData( productName, customProfile.NameInfo.Value, sourceProfileName, type );
                    var customSettings = GetDeviceCustomSettings( customProfile, productName );
                    m_ProfileValidator.CustomPropertysValidator( ref sharedProperties, ref customProperties, productName, sharedDeviceSetting, customSettings );
                    string pDstCustomPath = GetCustomProfilePath( productName, customProfile.NameInfo.Value );
                    ResetProductProperties( customProperties, pDstCustomPath );
                    if( bIsSelectedProfile ) {
                        pCurrentProfile = customProfile.NameInfo.Value;
                    }
                }
                lock( m_ProfileListLock ) {
                    var properties = GetProductProfileCustomData( productName, pCurrentProfile );
                    // 如果设备已通电时,将当前선택된 profile数据update到.dat.bak后,覆盖.dat的写入.
                    if( m_ActivatedProfileList.TryGetValue( productName, out var profileInfo ) && profileInfo.Device.IsStarted() ) {
                        ResetProductProperties( sharedProperties, profileInfo.Device );
                        ResetProductProperties( properties, profileInfo.Device );
                        profileInfo.Device.SaveAs( pSrcPath );
                    }
                    // 如果设备未通电时,将当前선택된 profile数据update到.dat.bak后,并放到.dat.
                    else {
                        ResetProductProperties( sharedProperties, pDstPath );
                        ResetProductProperties( properties, pDstPath );
                        CopyBackupProfile( pDstPath, pSrcPath, true);
                    }
                    // 更新.dat数据与产品数据的一致性
                    RefreshProfileDataChange( productName, pCurrentProfile );
                }
            }
        }
        /// <summary>
        /// Returns the remote shared settings for the device. When none exist, an empty entry is
        /// appended to data.DeviceSettings, and that entry is visible to whoever later receives
        /// data.
        /// </summary>
        private static DeviceSharedSetting GetDeviceSharedSettings( RemoteProfileInfo data, string deviceName ) {
            foreach( var setting in data.DeviceSettings ) {
                if( setting.DeviceName == deviceName ) {
                    return setting;
                }
            }
            var settings = new List<DeviceSharedSetting>( data.DeviceSettings );
            var newSetting = new DeviceSharedSetting { DeviceName = deviceName };
            settings.Add( newSetting );
            data.DeviceSettings = settings.ToArray();
            return newSetting;
        }
        /// <summary>
        /// Same find-or-append as GetDeviceSharedSettings, but for one custom profile's device
        /// settings.
        /// </summary>
        private static DeviceCustomSetting GetDeviceCustomSettings( CustomProfileInfo data, string deviceName ) {
            foreach( var setting in data.DeviceSettings ) {
                if( setting.DeviceName == deviceName ) {
                    return setting;
                }
            }
            var settings = new List<DeviceCustomSetting>( data.DeviceSettings );
            var newSetting = new DeviceCustomSetting { DeviceName = deviceName };
            settings.Add( newSetting );
            data.DeviceSettings = settings.ToArray();
            return newSetting;
        }
        /// <summary>
        /// Each new notification replaces the stored callback before the merge is queued, so the
        /// most recent requester receives the result. Parse then runs on the message owner.
        /// </summary>
        public void OnRemoteProfileReceived( REMOTE_PROFILE_NOTIFY_INFO receiveInfo ) {
            lock( m_MergeCallBackLock ) {
                OnMergeFinishedCallBack = receiveInfo.OnMergeFinishedCallBack;
            }
            m_MessageOwner.AsyncExecute( () => Parse( receiveInfo ) );
        }
        /// <summary>
        /// Clearing the callback does not stop a queued or running Parse; it only means the result
        /// is not reported.
        /// </summary>
        private void CancelRemoteProfileSync() {
            lock( m_MergeCallBackLock ) {
                OnMergeFinishedCallBack = null;
            }
        }
        private void OnSwitchProfileReminderChanged( in SWITCH_PROFILE_REMINDER value ) {
            m_SwitchProfileReminderProf.Set( in value );
        }
        /// <summary>
        /// Runs on the message owner. On success the callback receives the creation and limit flags
        /// and the merged data. On any exception it receives null data with both flags false. On
        /// both paths, backups are overwritten, standalone baselines are refreshed and the preset
        /// feature is told sync finished.
        /// </summary>
        private void Parse( REMOTE_PROFILE_NOTIFY_INFO receiveInfo ) {
            try {
                Log.Info( $"[Merge] {receiveInfo.Type} start." );
                // Passed by ref because GetRemoteProfile may change the merge type to LOCAL, and
                // the reported Type must reflect that change.
                var data = GetRemoteProfile( ref receiveInfo );
                data.CustomerID = receiveInfo.CustomID;
                MergeProfileInfo( data, receiveInfo.Type, out var bIsCreateDefaultProfile );
                Log.Info( $"Finished processing sync, shared setting total={data.DeviceSettings.Length}, " +
                    $"custom setting total={data.ProfileList.Length}." );
                lock( m_MergeCallBackLock ) {
                    m_ProfilePresetFeature.IsExceedLimited();
                    var returnValue = new PROFILE_MERGE_FINISHED_INFO() {
                        IsCreateDefaultProfile = bIsCreateDefaultProfile,
                        IsExceedLimited = m_ProfilePresetFeature.IsExceedLimited(),
                        RemoteProfileInfo = data,
                        Type = receiveInfo.Type
                    };
                    OnMergeFinishedCallBack?.Invoke( returnValue );
                }
                Log.Info( "profile validator done........" );
            } catch( Exception e ) {
                Log.Error( "profile validator exception: " + e.Message );
                lock( m_MergeCallBackLock ) {
                    var returnValue = new PROFILE_MERGE_FINISHED_INFO() {
                        IsCreateDefaultProfile = false, IsExceedLimited = false, RemoteProfileInfo = null,
                        Type = receiveInfo.Type
                    };
                    OnMergeFinishedCallBack?.Invoke( returnValue );
                }
            }
            BackupSharedSetting( true );
            m_StandaloneProfiles.BackupCurrentState();
            m_StandaloneProfiles.UpdateBackupBaseline();
            m_ProfilePresetFeature.SyncProfileFinished();
        }
        private void OnProfileRecentlyUsedChanged( in STRING[] values ) {
            m_ProfileRecentlyUsedProf.Set( in values );
        }

        /// <summary>
        /// The sync command from IPC clients starts a fetch of the cloud profile.
        /// </summary>
        void ICommandListened< SyncUserProfileProp >.OnExecute() {
            m_ProfileSyncManager.GetCloudUserProfile();
        }

        /// <summary>
        /// An unknown product type fails the verification instead of returning null.
        /// </summary>
        public static string GetProductName( string productType ) {
            QE.Verify( ProductProfileNameSupport.PRODUCT_NAME_LIST.TryGetValue( productType, out var pProductName ) );
            return pProductName;
        }
        /// <summary>
        /// Called when a product is ready. It asks the sync manager for the cloud profile with the
        /// flag set to true.
        /// </summary>
        public void PuductReady()
        {
            // Get the latest data from cloud server for the first time when you start it
            Log.Info( "[UserProfile] Product ready received, start sync profile." );
            m_ProfileSyncManager.GetCloudUserProfile(true);
        }

        /// <summary>
        /// Ensures the product's folder exists under the service data folder and returns the
        /// product's .dat path inside it, the same path GetDatProfilePath builds. If the folder
        /// cannot be created, it returns false with an empty path.
        /// </summary>
        public static bool TryCreateProfilePath( string productName, out string profilePath ) {
            string folder = Path.Combine( QECommon.UtilPath.GetServiceDataFolder(), productName );
            if( !Path.Exists( folder ) ) {
                try {
                    if( !Directory.Exists( folder ) ) {
                        Directory.CreateDirectory( folder );
                    }
                } catch( Exception e ) {
                    Log.Error( "[UserProfile] Create folder failed. Folder=" + folder + ", Message=" + e.Message );
                    profilePath = "";
                    return false;
                }
            }
            profilePath = Path.Combine( folder, productName + ".dat" );
            return true;
        }
        /// <summary>
        /// File layout: Service.ini and its .bak sit in the service data folder, and each product
        /// has a folder holding its .dat, .dat.bak and one .profile per preset.
        /// </summary>
        public static string GetGlobalProfilePath() {
            return Path.Combine(QECommon.UtilPath.GetServiceDataFolder(), "Service.ini");
        }
        public static string GetGlobalBackupProfilePath() {
            return GetGlobalProfilePath() + ".bak";
        }
        public static string GetDatProfilePath( string productName ) {
            return Path.Combine( QECommon.UtilPath.GetServiceDataFolder(), productName, productName + ".dat" );
        }
        public static string GetDatBackupProfilePath( string productName ) {
            return GetDatProfilePath( productName ) + ".bak";
        }
        /// <summary>
        /// The file name is UtilEncrypt.TextSHA256 of the preset name rather than the name itself,
        /// so any preset name maps to a usable file name, and renaming a preset means moving its
        /// file.
        /// </summary>
        public static string GetCustomProfilePath( string productName, string fileName ) {
            string profile = UtilEncrypt.TextSHA256(fileName);
            return Path.Combine(QECommon.UtilPath.GetServiceDataFolder(), productName, profile + ".profile");
        }
        /// <summary>
        /// A blank id or a stopped processor is reported through OnProfileSwitchFailed and returns
        /// false. Off the work thread the switch is queued and true is returned, so later failures
        /// arrive only through the callbacks. On the work thread it runs at once and its result is
        /// returned.
        /// </summary>
        public bool TrySwitchPresetAsync( in PROFILE_SWITCH_INFO info ) {
            if( string.IsNullOrWhiteSpace( info.ProfileId ) ) {
                info.Callbacks.OnProfileSwitchFailed( new PROFILE_SWITCH_FAIL( info.ProfileId, ProfileSwitchError.PROFILE_INVALID_ID, info.Context ) );
                return false;
            }
            if( !m_MessageProcessor.IsStarted() ) {
                info.Callbacks.OnProfileSwitchFailed( new PROFILE_SWITCH_FAIL( info.ProfileId, ProfileSwitchError.PROFILE_NOT_READY, info.Context ) );
                return false;
            }
            if( !m_MessageOwner.IsWorkThread() ) {
                // An in parameter cannot be captured by a lambda, so a local copy is queued
                // instead.
                var tempInfo = info;
                m_MessageOwner.AsyncExecute( () => TrySwitchPresetInternal( in tempInfo ) );
            }
            else {
                return TrySwitchPresetInternal( in info );
            }
            return true;
        }
        /// <summary>
        /// Checks in order whether the target is already active, then whether it exists. Unsaved
        /// edits are discarded by restoring the current preset when the reminder status is
        /// NOT_SAVE, and saved otherwise. It then reports the start, installs the one-shot finish
        /// hook that OnProfileChanged fires after all products complete, and switches by preset
        /// name.
        /// </summary>
        private bool TrySwitchPresetInternal( in PROFILE_SWITCH_INFO info ) {
            QE.Verify( m_MessageOwner.IsWorkThread() );
            lock( m_ProfileListLock ) {
                var currentProfile = m_ProfilePresetFeature.GetCurrenPreset();
                if( string.Equals( currentProfile.Id, info.ProfileId, StringComparison.Ordinal ) ) {
                    info.Callbacks.OnProfileSwitchFailed( new PROFILE_SWITCH_FAIL( info.ProfileId, ProfileSwitchError.PROFILE_ACTIVED, info.Context ) );
                    return false;
                }
                var targetProfile = m_ProfilePresetFeature.GetPresetDataByID( info.ProfileId );
                if( !targetProfile.HasValue ) {
                    info.Callbacks.OnProfileSwitchFailed( new PROFILE_SWITCH_FAIL( info.ProfileId, ProfileSwitchError.PROFILE_NOT_FOUND, info.Context ) );
                    return false;
                }
                if( m_ProfilePresetFeature.IsProfileChanged() ) {
                    if( m_SwitchProfileReminderProf.Get().Status == ProfileSwitchStatus.NOT_SAVE )
                    {
                        m_ProfilePresetFeature.RestorePreset( new PROFILE_RESET_INFO() {Name = currentProfile.Name, Type = PresetResetType.SWITCH});
                    }
                    else
                    {
                        m_ProfilePresetFeature.Save();
                    }
                }
                var status = new PROFILE_SWITCH_STATUS( info.ProfileId, targetProfile.Value.Name, targetProfile.Value.Color, info.Context );
                info.Callbacks.OnProfileSwitchStarted( status );
                var finishedCallback = info.Callbacks.OnProfileSwitchFinished;
                // The hook clears itself before calling the finished callback, so it reports at
                // most once per switch.
                m_pAsyncSwitchFinished = () => {
                    m_pAsyncSwitchFinished = null;
                    finishedCallback( status );
                };
                m_ProfilePresetFeature.Switch( targetProfile.Value.Name );
            }
            return true;
        }
        /// <summary>
        /// Explicit interface entry that forwards to the public method, so both paths share one set
        /// of checks.
        /// </summary>
        bool IProfileSwitcher.TrySwitchPresetAsync( in PROFILE_SWITCH_INFO info ) {
            return TrySwitchPresetAsync( in info );
        }
        /// <summary>
        /// Entry type of m_ActivatedProfileList. It pairs a product's device with its
        /// ProductProfile wrapper; the device carries the start count and the product carries the
        /// registration count.
        /// </summary>
        public struct PROFILE_INFO {
            public DeviceProfile Device;
            public ProductProfile Product;
        }

    }
}
