/*
 * Keeps a device's profile as a sorted map from property id to a named, timestamped value. Start
 * loads the map from a JSON file and, unless the profile is read-only, keeps that file open and
 * rewrites it on a background thread. Setters update the map, compare the new value with a backup
 * snapshot to track which properties differ from it, and arm a one-shot timer for that property.
 * When the timer fires, OnNotify passes the latest value to the registered handlers and wakes the
 * writer thread. One lock guards every map, and file writes serialize a snapshot under that lock
 * before doing the disk work outside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using QECommon;
using QEDebug;
using System.Text;
using UtilTime = QECommon.UtilTime;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Xml.Linq;
using System.Collections;
using System.Linq;

namespace QEService
{
    /// <summary>
    /// Profile for one product. A property must be registered through InitProperty before it can be
    /// set, and Stop plus one UninitProperty per handler are expected before the object is
    /// collected.
    /// </summary>
    public class DeviceProfile : IProfile
    {
        public int Reference { get; set; } = 1;
        
        /// <summary>
        /// Milliseconds. Used both as the delay of each per-property notify timer and as the
        /// shortest gap between two file writes in WriteThread.
        /// </summary>
        private const int REFRESH_SPAN = 30;

        protected readonly string m_ProductName;
        /// <summary>
        /// Combined delegates for copy, remove and data-changed events, filled by Register and
        /// reduced by Unregister.
        /// </summary>
        protected DEVICE_PROFILE_NOTIFY m_ProfileNotify;
        //! =============================================================
        protected readonly SortedList<int, PROPERTY_ITEM> m_DataMap = new SortedList<int, PROPERTY_ITEM>();
        /// <summary>
        /// Snapshot values that current values are compared against to decide whether a property
        /// counts as changed. UpdateBackupProperties rebuilds it, and InvalidateValue reads it.
        /// </summary>
        protected readonly SortedList<int, BackupData> m_BackupDataMap = new SortedList<int, BackupData>();
        /// <summary>
        /// Value each property had when InitProperty first registered it.
        /// </summary>
        protected readonly SortedList<int, object> m_DefaultDataMap = new SortedList<int, object>();
        protected readonly HashSet<int> m_RegisterIDList = new HashSet<int>();
        protected readonly List<int> m_SharedList = new List<int>();
        /// <summary>
        /// One one-shot timer per registered property, plus the sender of the latest change.
        /// Several changes inside one timer period lead to a single OnNotify call.
        /// </summary>
        protected readonly SortedList<int, NOTIFY_INFO> m_DataNotifyMap = new SortedList<int, NOTIFY_INFO>();
        /// <summary>
        /// Per-property multicast handler. A key being present means InitProperty has registered
        /// that id, and the entry is removed only when its last handler is removed.
        /// </summary>
        protected readonly SortedList<int, OnProfilePropertyChangedWithResponse<object>> m_DataChangedList = new SortedList<int, OnProfilePropertyChangedWithResponse<object>>();
        protected string m_Path = "";
        /// <summary>
        /// Write handle kept open from Start to Stop on a writable profile. It shares read access
        /// so other readers can open the file while this handle is open.
        /// </summary>
        protected FileStream m_pFile;
        protected Thread m_pWriteThread;
        /// <summary>
        /// Signalled by Refresh and OnNotify to ask WriteThread for a write. Being an
        /// AutoResetEvent, several signals before the thread wakes collapse into one write.
        /// </summary>
        protected readonly AutoResetEvent m_RefreshEvent = new AutoResetEvent( false );
        protected readonly AutoResetEvent m_QuitEvent = new AutoResetEvent( false );
        /// <summary>
        /// Read by the writer thread without the lock, so it is volatile. Stop sets it before
        /// signalling the events.
        /// </summary>
        protected volatile bool m_bQuit;
        protected bool m_bReadOnly;
        protected volatile bool m_bStarted;
        /// <summary>
        /// Guards all the maps and sets below. Monitor locks are re-entrant, which lets public
        /// methods call each other while already holding it.
        /// </summary>
        protected object m_JsonDataLock = new object();
        /// <summary>
        /// Ids whose current value differs from the backup snapshot. Its count drives the
        /// ProfileDataChanged flag.
        /// </summary>
        private readonly HashSet<int> m_ChangedProperties = new HashSet<int>();
        /// <summary>
        /// Ids of shared settings marked not to report data changes. UpdateBackupProperties skips
        /// them, so they never enter the backup map or the changed set.
        /// </summary>
        private readonly HashSet<int> m_IgnorChangeProperties = new HashSet<int>();

        public DeviceProfile( string productName = "" )
        {
            m_ProductName = productName;

            // An empty product name, or one with no default table, leaves the ignore set empty.
            if ( productName.Length != 0 && ProductDefaultProfile.DEFAULT_PROFILE_DATA_LIST.TryGetValue( productName, out var productData ) )
            {
                foreach ( var data in productData.SharedSettings )
                {
                    var setting = data;
                    // Only settings whose name resolves to a known property id can be ignored.
                    // Unknown names are passed over.
                    if ( setting.NotifyProfileDataChange == false && DeviceProfile.TryGetPropertyID( setting.Property.Name, out int id ) )
                        m_IgnorChangeProperties.Add( id );
                }
            }
        }

        /// <summary>
        /// Checks that Stop closed the file and ended the writer thread, and that every registered
        /// property was unregistered.
        /// </summary>
        ~DeviceProfile()
        {
            QE.Verify( m_pFile == null );
            QE.Verify( m_pWriteThread == null );
            QE.Verify( m_DataChangedList.Count == 0 );
        }

        /// <summary>
        /// Adds each non-null handler of the given set to the stored multicast delegates, so the
        /// same handler registered twice is invoked twice.
        /// </summary>
        public void Register( in DEVICE_PROFILE_NOTIFY notify )
        {
            if ( notify.ProfileCopied != null )
                m_ProfileNotify.ProfileCopied += notify.ProfileCopied;

            if ( notify.ProfileRemoved != null )
                m_ProfileNotify.ProfileRemoved += notify.ProfileRemoved;

            if ( notify.ProfileDataChanged != null )
                m_ProfileNotify.ProfileDataChanged += notify.ProfileDataChanged;
        }

        /// <summary>
        /// Removes each non-null handler, but only for delegates that currently have subscribers.
        /// </summary>
        public void Unregister( in DEVICE_PROFILE_NOTIFY notify )
        {
            if ( m_ProfileNotify.ProfileCopied != null && notify.ProfileCopied != null )
                m_ProfileNotify.ProfileCopied -= notify.ProfileCopied;

            if ( m_ProfileNotify.ProfileRemoved != null && notify.ProfileRemoved != null )
                m_ProfileNotify.ProfileRemoved -= notify.ProfileRemoved;

            if ( m_ProfileNotify.ProfileDataChanged != null && notify.ProfileDataChanged != null )
                m_ProfileNotify.ProfileDataChanged -= notify.ProfileDataChanged;
        }

        /// <summary>
        /// Writes the factory value back for every shared and custom setting flagged RFSReset.
        /// SetValue is called directly, so handlers are notified even when the value is already the
        /// factory one, no sender is excluded, and ProfileDataChanged is not raised. Each such id
        /// must already be registered.
        /// </summary>
        public void RestoreFactorySetting()
        {
            if ( m_ProductName.Length != 0 && ProductDefaultProfile.DEFAULT_PROFILE_DATA_LIST.TryGetValue( m_ProductName, out var productData ) )
            {
                foreach ( var data in productData.SharedSettings )
                {
                    var setting = data;
                    if ( DeviceProfile.TryGetPropertyID( setting.Property.Name, out int id ) == true && setting.RFSReset == true )
                        SetValue( id, setting.Property.Value, UtilTime.GetLoaclTime() );
                }

                foreach ( var data in productData.CustomSettings )
                {
                    var setting = data;
                    if ( DeviceProfile.TryGetPropertyID( setting.Property.Name, out int id ) == true && setting.RFSReset == true )
                        SetValue( id, setting.Property.Value, UtilTime.GetLoaclTime() );
                }
            }
        }

        public void NotifyProfileCopied( string destPath )
        {
            m_ProfileNotify.ProfileCopied?.Invoke( destPath );
        }

        public void NotifyProfileRemoved( PROPERTY_ITEM[] removeDatas )
        {
            m_ProfileNotify.ProfileRemoved?.Invoke( removeDatas );
        }

        /// <summary>
        /// Loads the file if it exists, then, for a writable profile, opens the file for writing
        /// and starts the writer thread. A missing file, a FileNotFoundException or a JsonException
        /// still lets start-up continue with whatever the map already holds. Any other read
        /// exception, or a failure to open the write handle, returns false.
        /// </summary>
        public bool Start( string fileName, bool bReadOnly = false )
        {
            QE.Verify( m_pFile == null );
            QE.Verify( m_pWriteThread == null );

            Log.Info("[DeviceProfile] Start " + fileName);

            m_Path = fileName;
            m_bReadOnly = bReadOnly;

            if ( File.Exists( fileName ) )
            {
                try
                {
                    // The read handle allows other writers so the file can be read while another
                    // process has it open for writing.
                    m_pFile = new FileStream( fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite );
                    byte[] fileData = new byte[m_pFile.Length];
                    m_pFile.Read( fileData, 0, fileData.Length );
                    m_pFile.Close();
                    m_pFile = null;

                    // Decoded with Encoding.Default, the same encoding WriteProfile and SaveAs use
                    // to write, so the bytes round-trip.
                    string jsonData = System.Text.Encoding.Default.GetString( fileData, 0, fileData.Length );

                    object properties = JsonSerializer.Deserialize( jsonData, typeof( PROPERTY_ITEM[] ) );

                    if ( properties != null )
                    {
                        PROPERTY_ITEM[] items = (PROPERTY_ITEM[])properties;

                        lock ( m_JsonDataLock )
                        {
                            for ( int i = 0; i < items.Length; i++ )
                            {
                                PROPERTY_ITEM item = items[i];

                                // Entries whose name is not a known property are logged and
                                // dropped. The others have their JsonElement values converted to
                                // the declared type before being stored.
                                if ( VerifyProperty( ref item, out int propertyID ) )
                                {
                                    m_DataMap[propertyID] = item;
                                }
                                else
                                {
                                    Log.Warning( "Property(" + item.Name + ") not found!" );
                                }
                            }
                        }

                    }
                }
                catch ( FileNotFoundException )
                {
                    Log.Warning( "IProfile not found! (" + fileName + ")" );
                }
                catch ( JsonException e )
                {
                    Log.Warning( $"IProfile read failed! Error:{e.Message} ({fileName})" );
                }
                catch ( Exception e )
                {
                    Log.Error( $"IProfile start exception! Error:{e.Message} ({fileName})" );
                    return false;
                }
                finally
                {
                    // Closes the read handle if an exception left it open, so the write handle
                    // below can be opened.
                    m_pFile?.Close();
                    m_pFile = null;
                }
            }

            // A read-only profile counts as started without a write handle or writer thread, so
            // nothing is ever written back.
            if ( m_bReadOnly )
            {
                m_bStarted = true;
                return true;
            }

            try
            {
                // OpenOrCreate keeps the existing contents. WriteProfile truncates the file with
                // SetLength before each write.
                m_pFile = new FileStream( fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read );

                // Clears any signal left from a previous Start and Stop, so the new thread neither
                // writes at once nor quits at once.
                m_RefreshEvent.Reset();
                m_QuitEvent.Reset();
                m_bQuit = false;
                m_pWriteThread = new Thread( this.WriteThread );
                m_pWriteThread.Start();

                m_bStarted = true;
            }
            catch ( Exception e )
            {
                Log.Error( $"IProfile start failed! Error:{e.Message} ({fileName})" );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears the path, then either stops the writer thread or resets the read-only state. In
        /// the writer case the order matters: the quit flag is set before the events so the thread
        /// sees it whichever wait it is in, and Join returns only after the thread's final write,
        /// so the handle is closed after that write.
        /// </summary>
        public void Stop()
        {
            Log.Info("[DeviceProfile] Stop " + m_Path);
            m_Path = "";

            if ( m_pWriteThread != null )
            {
                QE.Verify( m_bQuit == false );
                QE.Verify( m_pFile != null );

                m_bQuit = true;
                m_RefreshEvent.Set();
                m_QuitEvent.Set();
                m_pWriteThread.Join();

                m_pFile.Close();
                m_pFile = null;
                m_pWriteThread = null;

                m_bStarted = false;
            }
            else if ( m_bReadOnly )
            {
                if ( m_bStarted )
                {
                    QE.Verify( m_pFile == null );
                    QE.Verify( m_pWriteThread == null );

                    m_bReadOnly = false;
                    m_bStarted = false;
                }
                else
                {
                    QE.Verify( m_pFile == null );
                    QE.Verify( m_pWriteThread == null );

                    m_bReadOnly = false;
                    m_bStarted = false;
                }
            }
        }

        public bool IsStarted()
        {
            return m_bStarted;
        }

        /// <summary>
        /// The first call for an id creates its item stamped with the current time, its default,
        /// its notify timer and its handler entry. Later calls for the same id only add the
        /// handler, and the other arguments are not used.
        /// </summary>
        public void InitProperty( int id, string name, object value, OnProfilePropertyChangedWithResponse<object> onValueChanged, OnProfileChanged onProfileChanged, bool bSharedProfile = false )
        {
            lock ( m_JsonDataLock )
            {
                if ( m_DataChangedList.ContainsKey( id ) == false )
                {
                    QE.Verify( m_DataMap.ContainsKey( id ) == false );
                    QE.Verify( m_DefaultDataMap.ContainsKey( id ) == false );

                    PROPERTY_ITEM item = new PROPERTY_ITEM() { Name = name, Value = value, LastTimestamp = UtilTime.GetLoaclTime() };
                    // A value passed directly, rather than as a JsonElement, passes VerifyProperty
                    // without a name lookup.
                    QE.Verify( VerifyProperty( ref item ),"[DeviceProfile] Init unsupport property." + name );

                    m_DataMap.Add( id, item );
                    m_DefaultDataMap.Add( id, value );

                    if ( bSharedProfile )
                        m_SharedList.Add( id );

                    // AutoReset is false, so each Start gives exactly one Elapsed call, about 30
                    // ms later, on a thread-pool thread.
                    System.Timers.Timer timer = new System.Timers.Timer();
                    timer.AutoReset = false;
                    timer.Interval = REFRESH_SPAN;
                    timer.Elapsed += delegate ( object? pSender, ElapsedEventArgs e )
                    {
                        OnNotify( id );
                    };

                    NOTIFY_INFO info = new NOTIFY_INFO()
                    {
                        NotifyTimer = timer,
                        ID = id
                    };

                    m_DataNotifyMap.Add( id, info );
                    m_DataChangedList.Add( id, onValueChanged );
                }
                else
                {
                    QE.Verify( m_DataMap.ContainsKey( id ) );

                    m_DataChangedList[id] += onValueChanged;
                }
            }
        }

        /// <summary>
        /// Delegates are immutable, so removing a handler yields a new delegate that has to be
        /// stored back. When no handler is left, every per-id record is dropped and the timer is
        /// stopped and disposed.
        /// </summary>
        public void UninitProperty( int id, OnProfilePropertyChangedWithResponse<object> onValueChanged, OnProfileChanged onProfileChanged )
        {
            lock ( m_JsonDataLock )
            {
                if ( m_DataChangedList.TryGetValue( id, out var pOnProfilePropertyChanged ) == true )
                {
                    QE.Verify( pOnProfilePropertyChanged != null );

                    pOnProfilePropertyChanged -= onValueChanged;
                    if ( pOnProfilePropertyChanged == null )
                    {
                        m_DataMap.Remove( id );
                        m_DefaultDataMap.Remove( id );
                        m_SharedList.Remove( id );

                        if ( m_DataNotifyMap.TryGetValue( id, out var info ) == true )
                        {
                            info.Sender = null;
                            info.NotifyTimer.Stop();
                            info.NotifyTimer.Dispose();
                            m_DataNotifyMap.Remove( id );
                        }

                        m_DataChangedList.Remove( id );
                    }
                    else
                    {
                        m_DataChangedList[id] = pOnProfilePropertyChanged;
                    }
                }
            }
        }

        public int GetPropertyCount()
        {
            lock ( m_JsonDataLock )
            {
                return m_DataMap.Count;
            }
        }

        /// <summary>
        /// Returns a fresh empty object if the id is not in the map.
        /// </summary>
        private object GetValue( int id )
        {
            lock ( m_JsonDataLock )
            {
                QE.Verify( m_DataMap.ContainsKey( id ) );

                if ( m_DataMap.TryGetValue( id, out var item ) == true )
                {
                    return item.Value;
                }

                return new object();
            }
        }

        /// <summary>
        /// Replaces the item and keeps its name, then updates change tracking against the backup,
        /// then schedules the notify timer. All three steps run under one lock hold, so a reader
        /// never sees the new value with stale tracking.
        /// </summary>
        private void SetValue( int id, object value, long timestamp, object? pSender = null )
        {
            lock ( m_JsonDataLock )
            {
                QE.Verify( m_DataMap.ContainsKey( id ) );

                if ( m_DataMap.ContainsKey( id ) )
                {
                    string name = m_DataMap[id].Name;
                    m_DataMap[id] = new PROPERTY_ITEM() { Name = name, Value = value, LastTimestamp = timestamp };
                }

                InvalidateValue( id, value );
                Notify( id, pSender );
            }
        }

        /// <summary>
        /// Compares the value with the backup snapshot and keeps the changed set in step. Ids
        /// without a backup entry are left alone. For example, with a backup of 5, setting 7 adds
        /// the id to the changed set, and setting 5 again removes it.
        /// </summary>
        private void InvalidateValue( int id, object value )
        {
            lock ( m_JsonDataLock )
            {
                if ( m_BackupDataMap.TryGetValue( id, out var backupData ) == true )
                {
                    QE.Verify( backupData != null );
                    QE.Verify( backupData.Value != null );

                    if ( Equal( backupData.Value, value, id ) )
                    {
                        if ( backupData.IsChanged == true )
                        {
                            Log.Info( $"[Property] Restore, Id={id}, product={m_ProductName}" );

                            backupData.IsChanged = false;
                            m_ChangedProperties.Remove( id );
                        }
                    }
                    else if ( backupData.IsChanged == false )
                    {
                        backupData.IsChanged = true;

                        if ( m_ChangedProperties.Contains( id ) == false )
                        {
                            Log.Info( $"[Property] Modify, Id={id}, product={m_ProductName}" );
                            m_ChangedProperties.Add( id );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the sender and starts the timer only if it is not already running. For example,
        /// values 1, 2 and 3 set within 30 ms give one OnNotify that reads 3, and the last sender
        /// is the one kept.
        /// </summary>
        private void Notify( int id, object? pSender = null )
        {
            lock ( m_JsonDataLock )
            {
                if ( m_DataNotifyMap.TryGetValue( id, out var info ) == true )
                {
                    info.Sender = pSender;
                    m_DataNotifyMap[id] = info;

                    if ( info.NotifyTimer.Enabled == false )
                    {
                        info.NotifyTimer.Stop();
                        info.NotifyTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread. It reads the value at firing time, not the value at scheduling
        /// time.
        /// </summary>
        private void OnNotify( int id )
        {
            lock ( m_JsonDataLock )
            {
                NOTIFY_INFO info = m_DataNotifyMap[id];
                var value = m_DataMap[id].Value;

                // With a sender, each handler is invoked separately so that handlers whose target
                // object is the sender are skipped. The object that made the change is therefore
                // not called back with its own value.
                if ( info.Sender != null )
                {
                    Delegate[]? delegateList = m_DataChangedList[id]?.GetInvocationList();
                    if ( delegateList != null )
                    {
                        foreach ( Delegate? handler in delegateList )
                        {
                            if ( handler.Target != info.Sender )
                            {
                                ((OnProfilePropertyChangedWithResponse<object>)handler)?.Invoke( in value );
                            }
                        }
                    }

                    info.Sender = null;
                }
                else
                {
                    m_DataChangedList[id]?.Invoke( in value );
                }
            }

            // Set outside the lock. This wakes WriteThread so the change reaches the file.
            m_RefreshEvent.Set();
        }

        /// <summary>
        /// ProfileDataChanged is raised only when the value really changed and a sender was given.
        /// It reports true whenever exactly one property now differs from the backup and false when
        /// none does, so a step from 1 to 2 differing properties raises nothing.
        /// </summary>
        public virtual void SetProperty(int id, object value, object? pSender = null, bool bForceNotify = false, bool bNotifyProfileDataChange = true)
        {
            lock (m_JsonDataLock)
            {
                if (SetPropertyWithTimestamp(id, value, UtilTime.GetLoaclTime(), pSender, bForceNotify) == true
                    && pSender != null)
                {
                    if (bNotifyProfileDataChange && m_ProfileNotify.ProfileDataChanged != null)
                    {
                        if (m_ChangedProperties.Count == 1)
                        {
                            Log.Info($"[SetProperty] ProductDataChanged=true,({m_ProductName}), {m_ChangedProperties.First()}");
                            m_ProfileNotify.ProfileDataChanged(m_ProductName, true);
                        }
                        else if (m_ChangedProperties.Count == 0)
                        {
                            Log.Info("[SetProperty] ProductDataChanged=false,(" + m_ProductName + ")");
                            m_ProfileNotify.ProfileDataChanged(m_ProductName, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Names with no known property id are ignored. No sender is passed, so this path never
        /// raises ProfileDataChanged.
        /// </summary>
        public void SetProperty( string name, object value )
        {
            QE.Verify( m_bReadOnly == false );

            lock ( m_JsonDataLock )
            {
                if ( TryGetPropertyID( name, out int id ) == false )
                    return;

                SetProperty( id, value );
            }
        }

        public bool ContainsProperty( int id )
        {
            lock ( m_JsonDataLock )
            {
                return m_DataMap.ContainsKey( id );
            }
        }

        public bool ContainsProperty( string name )
        {
            lock ( m_JsonDataLock )
            {
                if ( TryGetPropertyID( name, out int id ) == false )
                    return false;

                return m_DataMap.ContainsKey( id );
            }
        }

        /// <summary>
        /// The name is resolved before the lock is taken, because the id lookup reads only the
        /// static property table.
        /// </summary>
        public bool TryGetProperty( string name, out PROPERTY_ITEM property )
        {
            if ( TryGetPropertyID( name, out int id ) == false )
            {
                property = default( PROPERTY_ITEM );
                return false;
            }

            lock ( m_JsonDataLock )
                return m_DataMap.TryGetValue( id, out property );
        }

        /// <summary>
        /// Returns true only when the value differs from the stored one. An equal value only moves
        /// the timestamp forward when the given one is newer, and it then asks for a write without
        /// notifying unless bForceNotify is set. The id must already be in the map.
        /// </summary>
        public bool SetPropertyWithTimestamp( int id, object value, long timestamp, object? pSender = null, bool bForceNotify = false )
        {
            QE.Verify( m_bReadOnly == false );
            QE.Verify( m_RefreshEvent != null );

            lock ( m_JsonDataLock )
            {
                QE.Verify( m_DataMap.TryGetValue( id, out var item ), $"Id={id}, value={value}" );

                if ( DeviceProfile.Equal( item.Value, value, id ) )
                {
                    int index = m_DataMap.IndexOfKey( id );

                    if ( timestamp > item.LastTimestamp )
                    {
                        m_DataMap[id] = new PROPERTY_ITEM() { Name = item.Name, Value = value, LastTimestamp = timestamp };
                        Refresh();
                    }

                    if ( bForceNotify )
                        Notify( id, pSender );

                    return false;
                }
                else
                {
                    SetValue( id, value, timestamp, pSender );
                }

                return true;
            }
        }

        public void SetOrAddProperty( string name, object value )
        {
            SetOrAddPropertyWithTimestamp( name, value, UtilTime.GetLoaclTime() );
        }

        /// <summary>
        /// Unknown names are ignored. An equal existing value has its timestamp replaced, even by
        /// an older one, and only a write is requested. Otherwise the item is stored, or added if
        /// absent, and tracked and notified like a set. Notify does nothing for ids without a
        /// notify timer.
        /// </summary>
        public void SetOrAddPropertyWithTimestamp( string name, object value, long timestamp )
        {
            QE.Verify( m_bReadOnly == false );

            lock ( m_JsonDataLock )
            {
                if ( TryGetPropertyID( name, out int propertyID ) == false )
                    return;

                if ( m_DataMap.TryGetValue( propertyID, out var property ) == true )
                {
                    QE.Verify( name == property.Name );

                    if ( DeviceProfile.Equal( property.Value, value, propertyID ) == true )
                    {
                        m_DataMap[propertyID] = new PROPERTY_ITEM() { Name = name, Value = value, LastTimestamp = timestamp };
                        Refresh();
                        return;
                    }
                }

                m_DataMap[propertyID] = new PROPERTY_ITEM() { Name = name, Value = value, LastTimestamp = timestamp };
                InvalidateValue( propertyID, value );
                Notify( propertyID );
            }
        }

        /// <summary>
        /// Arrays are compared element by element and dictionaries entry by entry, using
        /// object.Equals on the elements. Any other value uses its own Equals. The first difference
        /// found is logged as JSON. For example, {1,2} against {1,3} logs index 1 and returns
        /// false.
        /// </summary>
        private static bool Equal(object oldValue, object newValue, int id)
        {
            if (oldValue is Array oldList)
            {
                // If the old value is an array but the new one is not, control falls through to
                // the Equals call at the end.
                if (newValue is Array newList)
                {
                    if (oldList.Length == newList.Length)
                    {
                        for (int i = 0; i < oldList.Length; ++i)
                        {
                            object? oldItemValue = oldList.GetValue(i);
                            object? newItemValue = newList.GetValue(i);

                            QE.Verify(oldItemValue != null, $"[Equal] id={id} invalid array value at index={i}, type={oldItemValue?.GetType()}");
                            QE.Verify(newItemValue != null, $"[Equal] id={id} invalid array value at index={i}, type={newItemValue?.GetType()}");

                            if (object.Equals(oldItemValue, newItemValue) == false)
                            {
                                string oldData = JsonSerializer.Serialize(oldItemValue);
                                string newData = JsonSerializer.Serialize(newItemValue);

                                Log.Info($"[Diff] Array, id={id}, at index={i}, old={oldData}, new={newData}");
                                return false;
                            }
                        }

                        return true;
                    }

                    Log.Info($"[Diff] Dict, id={id}, old length={oldList.Length}, new length={newList.Length}, old type={oldValue.GetType()}, new type={newValue.GetType()}");
                    return false;
                }
            }
            else if (oldValue is IDictionary oldDict)
            {
                if (newValue is IDictionary newDict)
                {
                    if (oldDict == null || newDict == null)
                    {
                        return oldDict == newDict;
                    }

                    if (oldDict.Count != newDict.Count)
                    {
                        Log.Info($"[Diff] Dict, id={id}, old length={oldDict.Count}, new length={newDict.Count}, old type={oldValue.GetType()}, new type={newValue.GetType()}");
                        return false;
                    }

                    // Counts already match, so checking that every old key exists in the new
                    // dictionary with an equal value is enough to show the two are equal.
                    foreach (DictionaryEntry entry in oldDict)
                    {
                        if (!newDict.Contains(entry.Key))
                        {
                            Log.Info($"[Diff] Dict, id={id}, new not exist={entry.Key}, old type={oldValue.GetType()}, new type={newValue.GetType()}");
                            return false;
                        }

                        object? oldItemValue = entry.Value;
                        object? newItemValue = newDict[entry.Key];

                        if (!object.Equals(oldItemValue, newItemValue))
                        {
                            string oldData = JsonSerializer.Serialize(oldItemValue);
                            string newData = JsonSerializer.Serialize(newItemValue);

                            Log.Info($"[Diff] Dict, id={id}, at key={entry.Key}, old={oldData}, new={newData}, old type={oldValue.GetType()}, new type={newValue.GetType()}");
                            return false;
                        }
                    }

                    return true;
                }
            }

            var eq = oldValue.Equals(newValue);
            if (eq == false)
            {
                string oldData = JsonSerializer.Serialize(oldValue);
                string newData = JsonSerializer.Serialize(newValue);
                Log.Info($"[Diff] id={id}, old={oldData}, new={newData}, old type={oldValue.GetType()}, new type={newValue.GetType()} ");
            }

            return eq;
        }

        /// <summary>
        /// Only signals the writer thread. The write happens later on that thread, and never
        /// happens on a read-only profile, which has no writer thread.
        /// </summary>
        public void Refresh()
        {
            m_RefreshEvent.Set();
        }

        public object GetProperty(int id)
        {
            lock (m_JsonDataLock)
            {
                QE.Verify(m_DataMap.ContainsKey(id));
                return m_DataMap[id].Value;
            }
        }

        /// <summary>
        /// Returns the caller's default when the name is not a known property or the property is
        /// not in the map. A stored value of another type fails the QE.Verify check before the
        /// cast.
        /// </summary>
        public _ValueType GetProperty<_ValueType>( string name, _ValueType pDefaultValue = default )
        {
            lock ( m_JsonDataLock )
            {
                if ( ProfileMSGInfo.PROFILE_MSG_LIST.TryGetValue( name, out var tag ) == false )
                {
                    QE.Verify( pDefaultValue != null );
                    return (_ValueType)pDefaultValue;
                }

                if ( m_DataMap.TryGetValue( tag.ID, out var value ) == true )
                {
                    QE.Verify( value.Value is _ValueType );
                    return (_ValueType)value.Value;
                }

                QE.Verify( pDefaultValue != null );
                return (_ValueType)pDefaultValue;
            }
        }

        /// <summary>
        /// Writes the current map to another path as a JSON array in id order, because SortedList
        /// returns its values in key order. SetLength truncates an existing longer file, so no old
        /// bytes remain after the new text.
        /// </summary>
        public bool SaveAs( string path )
        {
            try
            {
                using FileStream file = new FileStream( path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read );

                string jsonData;
                lock ( m_JsonDataLock )
                    jsonData = JsonSerializer.Serialize( m_DataMap.Values.ToArray() );

                byte[] info = System.Text.Encoding.Default.GetBytes( jsonData );
                file.SetLength( info.Length );
                file.Seek( 0, SeekOrigin.Begin );
                file.Write( info, 0, info.Length );
                file.Flush();
                file.Close();

                return true;
            }
            catch ( Exception e )
            {
                Log.Error( $"[UserProfile] IProfile save as failed! Error:{e.Message} ({path})" );
            }

            return false;
        }

        /// <summary>
        /// Applies each item with its own stored timestamp and no sender, so handlers are all
        /// notified, and ProfileDataChanged follows the same rule as SetProperty. Items with
        /// unknown names, or with values equal to the current ones, do not raise
        /// ProfileDataChanged.
        /// </summary>
        public void ResetData( PROPERTY_ITEM[] data )
        {
            lock ( m_JsonDataLock )
            {
                List<int> updatedIDList = new List<int>();

                for ( int i = 0; i < data.Length; i++ )
                {
                    PROPERTY_ITEM item = data[i];

                    if ( VerifyProperty( ref item, out int propertyID ) == true
                        && SetPropertyWithTimestamp( propertyID, item.Value, item.LastTimestamp ) == true
                        && m_ProfileNotify.ProfileDataChanged != null )
                    {
                        if ( m_ChangedProperties.Count == 1 )
                        {
                            Log.Info( $"[SetProperty] ProductDataChanged=true,({m_ProductName}), {m_ChangedProperties.First()}" );
                            m_ProfileNotify.ProfileDataChanged( m_ProductName, true );
                        }
                        else if ( m_ChangedProperties.Count == 0 )
                        {
                            Log.Info( $"[SetProperty] ProductDataChanged=false,({m_ProductName})" );
                            m_ProfileNotify.ProfileDataChanged( m_ProductName, false );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the file at the path with the given items and leaves this instance's map
        /// untouched.
        /// </summary>
        public static bool ResetData( PROPERTY_ITEM[] data, string path )
        {
            try
            {
                using FileStream file = new FileStream( path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read );

                string jsonData = JsonSerializer.Serialize( data );
                byte[] info = System.Text.Encoding.Default.GetBytes( jsonData );
                file.SetLength( info.Length );
                file.Seek( 0, SeekOrigin.Begin );
                file.Write( info, 0, info.Length );
                file.Flush();
                file.Close();

                return true;
            }
            catch ( Exception e )
            {
                Log.Error( $"[UserProfile] IProfile reset data failed! Error:{e.Message} ({path})" );
            }

            return false;
        }

        /// <summary>
        /// Replaces the backup snapshot with the given items and recomputes which properties differ
        /// from it. Names that are unknown or ignored are skipped. A name known to the property
        /// table but absent from the map fails QE.Verify and is skipped. The data-changed event is
        /// then raised once with the overall result and the completion callback.
        /// </summary>
        public void UpdateBackupProperties( PROPERTY_ITEM[] datas, Action<string>? pFinished = null )
        {
            lock ( m_JsonDataLock )
            {
                m_ChangedProperties.Clear();
                m_BackupDataMap.Clear();

                bool bChanged = false;

                foreach ( var data in datas )
                {
                    if ( DeviceProfile.TryGetPropertyID( data.Name, out int id ) == false )
                        continue;

                    if ( m_IgnorChangeProperties.Contains( id ) == true )
                        continue;

                    bool bIsChanged = false;
                    // TryGetProperty takes the same lock again, which is allowed because the lock
                    // is re-entrant.
                    if (TryGetProperty(data.Name, out var PROPERTY_ITEM) == true)
                    {
                        if ( Equal( PROPERTY_ITEM.Value, data.Value, id ) == false )
                        {
                            Log.Info($"[Property] Modify, Id={id}, name={data.Name}, product={m_ProductName}");

                            m_ChangedProperties.Add( id );
                            bIsChanged = true;

                            bChanged = true;
                        }
                    }
                    else
                    {
                        QE.Verify( false, "[UserProfile] Not found " + data.Name );
                        continue;
                    }

                    // Only properties present in the map get a backup entry, so InvalidateValue
                    // tracks changes for exactly these ids afterwards.
                    m_BackupDataMap[id] = new BackupData()
                    {
                        Value = data.Value,
                        IsChanged = bIsChanged
                    };
                }

                m_ProfileNotify.ProfileDataChanged?.Invoke( m_ProductName, bChanged, pFinished );
            }
        }

        public bool IsDataChanged()
        {
            lock ( m_JsonDataLock )
            {
                return m_ChangedProperties.Count != 0;
            }
        }

        /// <summary>
        /// Serializes under the lock and writes outside it, so setters are not held up by disk I/O.
        /// Only the writer thread calls this method, and the thread owns the handle until Stop has
        /// joined it.
        /// </summary>
        private void WriteProfile()
        {
            QE.Verify( m_pFile != null );

            string jsonData;
            lock ( m_JsonDataLock )
                jsonData = JsonSerializer.Serialize( m_DataMap.Values.ToArray() );

            byte[] info = System.Text.Encoding.Default.GetBytes( jsonData );

            m_pFile.SetLength( info.Length );

            //重新指向文件开头
            m_pFile.Seek( 0, SeekOrigin.Begin );

            //输出覆盖之后的文件
            m_pFile.Write( info, 0, info.Length );
            m_pFile.Flush();
        }

        /// <summary>
        /// Reads a profile file without touching any instance. Shared names and unknown names are
        /// dropped, and the values of the remaining items are converted to their declared types. A
        /// missing file, a null result or any exception gives an empty array.
        /// </summary>
        public static PROPERTY_ITEM[] LoadData( string path, HashSet<string> sharedList )
        {
            if ( !File.Exists( path ) )
            {
                Log.Warning( "Current " + path + " is not exist." );
                return Array.Empty<PROPERTY_ITEM>();
            }

            try
            {
                FileStream file = new FileStream( path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite );
                byte[] fileData = new byte[file.Length];
                file.Read( fileData, 0, fileData.Length );
                file.Close();

                string jsonData = System.Text.Encoding.Default.GetString( fileData, 0, fileData.Length );
                object properties = JsonSerializer.Deserialize( jsonData, typeof( PROPERTY_ITEM[] ) );

                if ( properties != null )
                {
                    PROPERTY_ITEM[] items = (PROPERTY_ITEM[])properties;

                    List<PROPERTY_ITEM> datas = new List<PROPERTY_ITEM>();

                    for ( int i = 0; i < items.Length; i++ )
                    {
                        PROPERTY_ITEM item = items[i];

                        // 跳过共有数据
                        if ( sharedList.Contains( item.Name ) == true )
                            continue;

                        //没找到对应属性
                        if ( ProfileMSGInfo.PROFILE_MSG_LIST.TryGetValue( item.Name, out var profile ) == false )
                        {
                            Log.Warning( "[DeviceProfile] Not found property=" + item.Name );
                            continue;
                        }

                        //现在item.Value的类型是JsonElement非我们所需的实际类型，通过反序列化恢复其原样
                        object? pValue = JsonSerializer.Deserialize( (JsonElement)item.Value, profile.ValueType );
                        QE.Verify( pValue != null );
                        item.Value = pValue;

                        datas.Add( item );
                    }

                    return datas.ToArray();
                }
                else
                {
                    Log.Warning( "[DeviceProfile] Deserialize return null. Path=" + path );
                }
            }
            catch ( Exception e )
            {
                Log.Error( $"[UserProfile] IProfile load data failed! Error:{e.Message} ({path})" );
            }

            return Array.Empty<PROPERTY_ITEM>();
        }

        /// <summary>
        /// Each refresh signal leads to one write, followed by a wait of up to 30 ms on the quit
        /// event. This caps writes at about one per 30 ms, and a refresh signalled during that wait
        /// stays set and causes the next write right away. Both exit paths end with a final write,
        /// so the last values are saved before Stop closes the file.
        /// </summary>
        private void WriteThread()
        {
            QE.Verify( m_QuitEvent != null );

            while ( m_RefreshEvent.WaitOne() )
            {
                if ( m_bQuit ) break;

                WriteProfile();

                if ( m_QuitEvent.WaitOne( REFRESH_SPAN ) )
                {
                    QE.Verify( m_bQuit );
                    break;
                }
            }

            WriteProfile();
        }

        /// <summary>
        /// Only a JsonElement value needs a name lookup. Values of any other type pass unchanged,
        /// even when the name is not a known property.
        /// </summary>
        public static bool VerifyProperty( ref PROPERTY_ITEM item )
        {
            object rawValue = item.Value;

            //If the data is still a JsonElement, it is converted into the defined type
            if ( rawValue is JsonElement )
            {
                JsonElement rootJson = (JsonElement)rawValue;

                if ( ProfileMSGInfo.PROFILE_MSG_LIST.TryGetValue( item.Name, out var profile ) == false )
                {
                    Log.Warning( "[DeviceProfile] Not found property=" + item.Name );
                    return false;
                }

                object? pValue = JsonSerializer.Deserialize( rootJson, profile.ValueType );
                QE.Verify( pValue != null );

                item.Value = pValue;
            }

            return true;
        }

        /// <summary>
        /// Unlike the overload above, this one always resolves the name, yielding -1 and false for
        /// unknown names. It also converts a JsonElement value to the property's declared type.
        /// </summary>
        public static bool VerifyProperty( ref PROPERTY_ITEM item, out int propertID )
        {
            if ( ProfileMSGInfo.PROFILE_MSG_LIST.TryGetValue( item.Name, out var profile ) == false )
            {
                Log.Warning( "[DeviceProfile] Not found property=" + item.Name );
                propertID = -1;
                return false;
            }

            object rawValue = item.Value;

            //If the data is still a JsonElement, it is converted into the defined type
            if ( rawValue is JsonElement )
            {
                JsonElement rootJson = (JsonElement)rawValue;

                object? pValue = JsonSerializer.Deserialize( rootJson, profile.ValueType );
                QE.Verify( pValue != null );

                item.Value = pValue;
            }

            propertID = profile.ID;

            return true;
        }

        /// <summary>
        /// Looks up only the static property table, so the result does not depend on whether this
        /// profile registered the property.
        /// </summary>
        public static bool TryGetPropertyID( string name, out int propertID )
        {
            if ( ProfileMSGInfo.PROFILE_MSG_LIST.TryGetValue( name, out var profile ) == false )
            {
                propertID = -1;
                return false;
            }

            propertID = profile.ID;
            return true;
        }

    }
}
