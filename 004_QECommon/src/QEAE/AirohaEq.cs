/*
 * Wraps one equalizer session with a headset reached through a dongle over HID, held as a native
 * SDK handle, plus one static Manager shared by every instance that owns the SDK log file, a
 * single worker thread and the handle-to-instance map used to route SDK callbacks. Start registers
 * an instance and gets a handle. RefreshCurrentEq sends status queries and blocks until the PEQ
 * info result sets the ready flag. SetData stores new settings and queues the instance, and the
 * worker thread then sends them through UpdateEquzlizerSetting. SDK results arrive through static
 * delegates, are looked up by handle and drive a save-state machine, so a write made during a save
 * is resent once the save completes. Stop unregisters the instance and resets its state.
 */
using System.Text.Json;
using QECommon;
using QEDebug;
using QEHID;
using QEAPE;
using static QEAE.API;
using EqPayload = QEAPE.EQ_PAYLOAD;

namespace QEAE
{
    internal class AirohaEq
    {
        const int                    IS_CHECK_RECONNECT    = 1;
        const int                    INVALID_HANDLE_ID     = -1;
        /// <summary>
        /// Milliseconds RefreshCurrentEq waits for an AIROHA_PEQ_INFO result before giving up.
        /// </summary>
        const int                    WAIT_INIT_TIMEOUT     = 5000;
        /// <summary>
        /// Stays at -1 while no SDK session exists; Start and Stop keep it in step with
        /// m_pInitParam.
        /// </summary>
        short                        m_Handle              = INVALID_HANDLE_ID;
        /// <summary>
        /// RefreshCurrentEq resets it before sending queries, and AnalyzeApiResultFinished sets it
        /// on any AIROHA_PEQ_INFO result, whether that result succeeded or failed.
        /// </summary>
        readonly AutoResetEvent      m_InitEvent           = new( false );
        /// <summary>
        /// Has a value only between a successful Start and Stop; the finalizer checks that it was
        /// cleared.
        /// </summary>
        INIT_PARAM?                  m_pInitParam;
        /// <summary>
        /// Invoked on the SDK callback path by UpdateEqualzierFromSDK; it must be assigned before
        /// PEQ info results arrive, or the Verify there fails.
        /// </summary>
        public OnEqualizerSettingChanged OnEqualizerDataChangedHandle = null!;
        /// <summary>
        /// Guarded by lock(this); moves between SetData, the worker thread and the result
        /// callbacks.
        /// </summary>
        QEEqualizerSaveStatus        m_SaveStatus          = QEEqualizerSaveStatus.SAVE_FINISHED;
        volatile bool                m_bInitReady;         // the initialize ready flag of equalizer settings
        /// <summary>
        /// Only the latest SetData value is kept, so several SetData calls during one save collapse
        /// into a single later write.
        /// </summary>
        EQ_SETTINGS                  m_Settings;           // The settings that will be write to device.
        /// <summary>
        /// Volatile because IsTwsConnected and RefreshPartnerConnectionStatus read it without
        /// taking the lock.
        /// </summary>
        volatile TwsConnectionStatus m_TwsConnectionStatus = TwsConnectionStatus.AIROHA_TWS_CONNECT_UNKNOWN;
        /// <summary>
        /// One instance for the whole process, so the log file, worker thread and handle map are
        /// shared by all AirohaEq objects.
        /// </summary>
        static readonly Manager      s_Manager             = new();

        /// <summary>
        /// SAVING means a write is in flight. SAVE_WAITING_FINISH means newer settings arrived
        /// during that write and must be sent when it completes. SAVE_FINISHED means idle.
        /// </summary>
        enum QEEqualizerSaveStatus
        {
            SAVING                                             = 0,
            SAVE_FINISHED                                      = 1,
            SAVE_WAITING_FINISH                                = 2,
        };

        enum QEUpdateStatus : int
        {
            AIROHA_EQUALIZER_UPDATE                            = 0,
            AIROHA_EQUALIZER_SAVE                              = 1,
        };

        enum QEAirohaRunningStatus
        {
            AIROHA_RUNNING                                     = 1,
        };

        public delegate void OnEqualizerSettingChanged( in EQ_SETTINGS settings, in EQ_RESULT result );

        /// <summary>
        /// Checks that Stop ran before collection; Stop is the only place a successful Start's
        /// m_pInitParam is cleared.
        /// </summary>
        ~AirohaEq( )
        {
            QE.Verify( !m_pInitParam.HasValue );
        }

        /// <summary>
        /// Must be called on a stopped instance, as the Verifies require. vid and pid are cast to
        /// short, so values above 32767 keep their bits but become negative; for example 0x8001
        /// becomes -32767. Returns true only when a handle of 0 or more was obtained.
        /// </summary>
        public bool Start( ushort vid, ushort pid, string serialNum, string path )
        {
            QE.Verify( m_Handle < 0 );
            QE.Verify( m_SaveStatus == QEEqualizerSaveStatus.SAVE_FINISHED );
            QE.Verify( m_TwsConnectionStatus == TwsConnectionStatus.AIROHA_TWS_CONNECT_UNKNOWN );
            QE.Verify( !m_pInitParam.HasValue );
            m_pInitParam      = new INIT_PARAM
            {
                Vid              = (short)vid,
                Pid              = (short)pid,
                ConnDevType      = (int)AirohaDeviceType.DONGLE,
                TargetDevType    = (int)AirohaDeviceType.HEADSET,
                LogCallback      = s_Manager.LOG_CALLBACK,
                ResultCallback   = s_Manager.API_CALLBACK,
                SerialNum        = serialNum,
                HIDDevicePath    = QEHID.Device.ResolvePath(path),
                IsCheckReconnect = IS_CHECK_RECONNECT,
            };
            // For the first live instance this also opens the SDK log and starts the Manager
            // worker thread.
            m_Handle          = s_Manager.Initialize(m_pInitParam.Value, this);
            // Rolls back so the instance looks never-started, which lets Start be retried and
            // makes Stop take its no-op branch.
            if (m_Handle <= INVALID_HANDLE_ID)
            {
                m_Handle     = INVALID_HANDLE_ID;
                m_pInitParam = null;
            }
            return m_Handle > INVALID_HANDLE_ID;
        }

        public void Stop( )
        {
            if (m_Handle > INVALID_HANDLE_ID)
            {
                // After this, results for the handle no longer find this instance, and any queued
                // write for it is dropped. The call can block for up to CLOSE_AIROHA_SDK_TIMEOUT
                // while the SDK handle closes.
                s_Manager.Uninitialize(m_Handle);
                m_pInitParam = null;
                // Locks the same object that Manager.Initialize and Uninitialize lock with
                // lock(this), not this instance's own lock.
                lock (s_Manager)
                {
                    m_Handle              = INVALID_HANDLE_ID;
                    m_bInitReady          = false;
                    m_SaveStatus          = QEEqualizerSaveStatus.SAVE_FINISHED;
                    m_TwsConnectionStatus = TwsConnectionStatus.AIROHA_TWS_CONNECT_UNKNOWN;
                }
            }
            else
            {
                // Branch for an instance that was never started or already stopped; all fields
                // must still hold their initial values.
                QE.Verify( m_Handle == INVALID_HANDLE_ID );
                QE.Verify( m_pInitParam == null );
                QE.Verify( !m_bInitReady );
                QE.Verify( m_SaveStatus == QEEqualizerSaveStatus.SAVE_FINISHED );
                QE.Verify( m_TwsConnectionStatus == TwsConnectionStatus.AIROHA_TWS_CONNECT_UNKNOWN );
            }
        }

        /// <summary>
        /// Reports the PEQ-ready flag, not whether a handle exists, so it stays false after Start
        /// until RefreshCurrentEq succeeds.
        /// </summary>
        public bool IsStarted( )
        {
            return m_bInitReady;
        }

        public bool IsTwsConnected( )
        {
            return m_TwsConnectionStatus == TwsConnectionStatus.AIROHA_TWS_CONNECTED;
        }

        /// <summary>
        /// Sends a new query only while a handle exists and the partner is not yet known to be
        /// connected; the answer arrives later as an AIROHA_TWS_STATUS result.
        /// </summary>
        public void RefreshPartnerConnectionStatus( )
        {
            if ((m_Handle >= 0) && (m_TwsConnectionStatus != TwsConnectionStatus.AIROHA_TWS_CONNECTED))
            {
                GetTwsConnectStatusEx(m_Handle);
            }
        }

        /// <summary>
        /// Callers may call this at any time, even before the session is ready.
        /// UpdateEquzlizerSetting then drops the write and marks the save finished. The sample rate
        /// is fixed at 44100, and the category id is used both as the setting's category and as the
        /// payload index.
        /// </summary>
        public void SetData( in QECommon.EQUALIZER_DATA data, int cateGoryID )
        {
            lock (this)
            {
                m_Settings = new EQ_SETTINGS
                {
                    Status     = 1,
                    CategoryId = cateGoryID,
                    Payload    = new EqPayload( data )
                    {
                        SampleRate = 44100, Index = cateGoryID
                    },
                };
                // While SAVING, only a flag is set, because the completion result requeues the
                // instance. When idle, the instance is queued for the worker. When already
                // waiting, nothing is done, because the newer m_Settings above is what the
                // requeued write will send.
                switch (m_SaveStatus)
                {
                    case QEEqualizerSaveStatus.SAVING:
                        m_SaveStatus = QEEqualizerSaveStatus.SAVE_WAITING_FINISH;
                        break;
                    case QEEqualizerSaveStatus.SAVE_FINISHED:
                        s_Manager.PushEqSettings(this);
                        break;
                    case QEEqualizerSaveStatus.SAVE_WAITING_FINISH:
                        break;
                    default:
                        QE.Verify( false );
                        break;
                }
            }
        }

        /// <summary>
        /// Requires a live handle. Clears the ready flag and TWS status, sends four queries and
        /// waits up to WAIT_INIT_TIMEOUT. Returns false on timeout or when the PEQ info result
        /// reported a status other than SUCCESS or NOTIFY.
        /// </summary>
        public bool RefreshCurrentEq( )
        {
            QE.Verify( m_Handle >= 0 );
            lock (this)
            {
                m_bInitReady          = false;
                m_TwsConnectionStatus = TwsConnectionStatus.AIROHA_TWS_CONNECT_UNKNOWN;
                // Done under the same lock that AnalyzeApiResultFinished uses, so a result handled
                // concurrently cannot set the event between clearing the flag and resetting the
                // event.
                m_InitEvent.Reset();
            }

            CheckRemoteStatusEx(m_Handle);
            GetDeviceTypeEx(m_Handle);
            GetTwsConnectStatusEx(m_Handle);
            GetAllEQSettingsEx(m_Handle);
            // Only an AIROHA_PEQ_INFO result sets m_InitEvent; a reply to GetAllEQSettingsEx has
            // to produce one, or this wait times out.
            if (!m_InitEvent.WaitOne(WAIT_INIT_TIMEOUT))
            {
                Log.Error( $"[AirohaSDK] Init wait equalizer setting timeout({WAIT_INIT_TIMEOUT}ms), handleID={m_Handle}" );
                return false;
            }

            if (!m_bInitReady)
            {
                Log.Error( $"[AirohaSDK] Init equalizer setting error, handleID={m_Handle}" );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs only on the Manager worker thread while it holds m_LockObject. With the session
        /// ready it marks SAVING and sends m_Settings, and the matching completion result later
        /// finishes or requeues. Otherwise it logs and discards the settings.
        /// </summary>
        void UpdateEquzlizerSetting( )
        {
            lock (this)
            {
                // The worker queues an instance only from the idle or waiting state, never while a
                // write is in flight.
                QE.Verify( m_SaveStatus != QEEqualizerSaveStatus.SAVING );
                QE.Verify( m_Handle >= 0 );
                if (m_bInitReady)
                {
                    m_SaveStatus = QEEqualizerSaveStatus.SAVING;
                    PrintEqualzier( "QE=>SDK", m_Settings );
                    SetEQSettingEx(m_Handle, (uint)m_Settings.CategoryId, m_Settings.Payload, 1);
                }
                else
                {
                    m_SaveStatus = QEEqualizerSaveStatus.SAVE_FINISHED;
                    PrintEqualzier( "QE=>SDK(PEQ not ready ignore)", m_Settings );
                }
            }
        }

        /// <summary>
        /// Shared owner of SDK-wide resources. The log file and worker thread exist only while at
        /// least one handle is registered.
        /// </summary>
        class Manager
        {
            const int                                      CLOSE_AIROHA_SDK_TIMEOUT       = 5000;
            /// <summary>
            /// Handle-to-instance map used to route SDK results. Readers lock the list itself, and
            /// writers also take m_LockObject.
            /// </summary>
            readonly SortedList<short, AirohaEq>           m_AirohaEqList                 = new ();
            readonly LogFile                               m_SdkLog                       = new();
            /// <summary>
            /// Counts SDK closes that did not finish within CLOSE_AIROHA_SDK_TIMEOUT.
            /// </summary>
            volatile int                                   m_CloseSDKTimeoutCount;
            /// <summary>
            /// Instances with a write waiting for the worker, guarded by locking the list itself;
            /// PushEqSettings keeps each instance in it at most once.
            /// </summary>
            readonly List<AirohaEq>                        m_AirohaSetEqList              = [];
            readonly AutoResetEvent                        m_StopEvent                    = new ( false );
            /// <summary>
            /// Manual reset, so the event stays signaled until the worker drains the list and
            /// resets it under the same lock.
            /// </summary>
            readonly EventWaitHandle                       m_SetEvent                     = new ( false, EventResetMode.ManualReset );
            Thread?                                        m_pThread;
            /// <summary>
            /// Held by the worker during each UpdateEquzlizerSetting and by map changes, so an
            /// instance cannot be unregistered while its write is being sent.
            /// </summary>
            readonly object                                m_LockObject                   = new ();

            /// <summary>
            /// These indexes match the order of the handle array that WorkThread passes to
            /// WaitHandle.WaitAny.
            /// </summary>
            const int                                      STOP_EVENT                     = 0;
            const int                                      SET_EVENT                      = 1;

            /// <summary>
            /// Passed to the SDK through INIT_PARAM; the static AirohaEq methods forward them back
            /// to s_Manager.
            /// </summary>
            public readonly OnCallbackLog         LOG_CALLBACK = AirohaEq.OnCallbackLog;
            public readonly OnCallbackApiResult   API_CALLBACK = AirohaEq.OnCallbackApiResult;

            /// <summary>
            /// The first registration opens the SDK log with a 5_242_880-byte argument (5 × 1024 ×
            /// 1024) and starts the worker, returning -1 if either step fails. The SDK is then
            /// initialized; on failure, shared resources are torn down again if no instance is
            /// registered. On success the handle is added to the map.
            /// </summary>
            public short Initialize( in INIT_PARAM param, AirohaEq airohaEq )
            {
                lock (this)
                {
                    lock (m_AirohaEqList)
                    {
                        if (m_AirohaEqList.Count == 0)
                        {
                            QE.Verify( !m_SdkLog.IsOpened() );
                            if (!m_SdkLog.Open(Path.Combine(UtilPath.GetLogFolder(), "QuantumServerAirohaEq.log"), 5_242_880))
                            {
                                return -1;
                            }

                            if (!StartWorkThread())
                            {
                                m_SdkLog.Close();
                                return -1;
                            }
                        }
                    }

                    Log.Info( $"Initialize airoha sdk! vid={param.Vid}, pid={param.Pid}, SN={param.SerialNum}, path={param.HIDDevicePath}" );
                    var handleTmp = InitializeAirohaSDKEx(param);
                    // Any SDK return of -1 or below is treated as failure.
                    if (handleTmp <= INVALID_HANDLE_ID)
                    {
                        Log.Error( $"Initialize airoha sdk failed! handleTmp={handleTmp}" );
                        QE.Verify( m_SdkLog.IsOpened() );
                        QE.Verify( m_pThread != null );
                        lock (m_AirohaEqList)
                        {
                            if (m_AirohaEqList.Count == 0)
                            {
                                StopWorkThread();
                                m_SdkLog.Close();
                            }
                        }

                        return -1;
                    }

                    // Narrowed to short, the key type of the map and of m_Handle.
                    var handle = (short)handleTmp;
                    Log.Info( $"Initialize airoha sdk successed! handleTmp={handleTmp},handle={handle}" );
                    lock (m_AirohaEqList)
                    {
                        lock (m_LockObject)
                        {
                            // A handle already in the map fails this Verify.
                            QE.Verify( !m_AirohaEqList.ContainsKey( handle ) );
                            m_AirohaEqList.Add( handle, airohaEq );
                        }
                    }

                    return handle;
                }
            }

            /// <summary>
            /// Unregisters the handle and drops its pending write; the last registration also stops
            /// the worker and closes the log. The native close runs afterwards, outside lock(this).
            /// </summary>
            public void Uninitialize( short handle )
            {
                QE.Verify( handle > INVALID_HANDLE_ID );
                lock (this)
                {
                    bool bLast;
                    lock (m_AirohaEqList)
                    {
                        lock (m_LockObject)
                        {
                            QE.Verify( m_AirohaEqList.ContainsKey( handle ) );
                            RemoveEqSettings(m_AirohaEqList[handle]);
                            m_AirohaEqList.Remove( handle );
                            bLast = m_AirohaEqList.Count == 0;
                        }
                    }

                    // StopWorkThread blocks until the worker exits, and the log is closed under
                    // the map lock so callbacks checking IsOpened see a consistent state.
                    if (bLast)
                    {
                        QE.Verify( m_pThread != null );
                        QE.Verify( m_SdkLog.IsOpened() );
                        StopWorkThread();
                        lock (m_AirohaEqList)
                        {
                            m_SdkLog.Close();
                        }
                    }
                }

                // The native close runs on its own thread, joined for at most
                // CLOSE_AIROHA_SDK_TIMEOUT. On timeout the thread is left running, the counter is
                // bumped and Uninitialize returns.
                try
                {
                    var thread = new Thread
                                 (
                                     () =>
                                     {
                                         Log.Info( $"[AirohaSDK] Close airoha sdk! handle={handle}" );
                                         CloseAirohaSDKByHandleEx( handle );
                                         Log.Info( $"[AirohaSDK] Close airoha sdk! handle={handle} done" );
                                     }
                                 );
                    thread.Start( );
                    if (!thread.Join( CLOSE_AIROHA_SDK_TIMEOUT ))
                    {
                        m_CloseSDKTimeoutCount++;
                        Log.Warning( $"[AirohaSDK] Close airoha sdk timeout! handle={handle}" );
                    }

                    Log.Info( $"Close airoha sdk! handle={handle} finished." );
                }
                catch (Exception exception)
                {
                    Log.Warning( "[AirohaSDK] Close sdk trigger an exception=" + exception.Message );
                }
            }

            public int CloseSDKTimeoutCount( )
            {
                return m_CloseSDKTimeoutCount;
            }

            /// <summary>
            /// Writes every SDK log line to the SDK log while it is open, then forwards the line to
            /// the registered instance outside the lock. Lines for handles not in the map stop
            /// after logging.
            /// </summary>
            public void OnCallbackLog( int logLevel, string log, int handleID )
            {
                AirohaEq? airohaEq;
                lock (m_AirohaEqList)
                {
                    if (m_SdkLog.IsOpened())
                    {
                        m_SdkLog.Info( $"[AirohaSDK] Level={logLevel}, Unknown handle={handleID}, log={log}" );
                    }

                    if (!m_AirohaEqList.TryGetValue( (short)handleID, out airohaEq ))
                    {
                        return;
                    }
                }

                airohaEq?.OnCallbackLogProc( logLevel, log );
            }

            /// <summary>
            /// Logs the raw result, widening each Extra3 byte to a char, then hands it to the
            /// owning instance outside the lock so instance processing does not hold the map lock.
            /// </summary>
            public void OnCallbackApiResult( EQ_RESULT result )
            {
                AirohaEq? airohaEq;
                lock (m_AirohaEqList)
                {
                    if (m_SdkLog.IsOpened())
                    {
                        m_SdkLog.Info
                        (
                            $"[AirohaSDK] Unknown handle={result.HandleID}, MsgID={result.MsgID}, StatusCode={result.StatusCode}, Ex1={result.Extra1}, Ex2={result.Extra2}, Ex3={new string( result.Extra3.Select( c => (char)c ).ToArray() )}"
                        );
                    }

                    if (!m_AirohaEqList.TryGetValue( (short)result.HandleID, out airohaEq ))
                    {
                        return;
                    }
                }

                airohaEq?.OnCallbackApiResultProc( result );
            }

            /// <summary>
            /// Skips an instance that is already queued, so repeated pushes before the worker runs
            /// cause only one update.
            /// </summary>
            public void PushEqSettings( AirohaEq airohaEq )
            {
                lock (m_AirohaSetEqList)
                {
                    if (!m_AirohaSetEqList.Contains( airohaEq ))
                    {
                        m_AirohaSetEqList.Add( airohaEq );
                        m_SetEvent.Set( );
                    }
                }
            }

            public void RemoveEqSettings( AirohaEq airohaEq )
            {
                lock (m_AirohaSetEqList)
                {
                    m_AirohaSetEqList.Remove( airohaEq );
                }
            }

            bool StartWorkThread( )
            {
                try
                {
                    m_pThread = new Thread( WorkThread);
                    m_pThread.Start( );
                    return true;
                }
                catch (Exception exception)
                {
                    Log.Error( " Start Thread failed. " + exception );
                    m_pThread = null;
                    return false;
                }
            }

            /// <summary>
            /// Blocks until WorkThread sees the stop event and returns; it is called while
            /// lock(this) is held.
            /// </summary>
            void StopWorkThread( )
            {
                if (m_pThread != null)
                {
                    m_StopEvent.Set( );
                    m_pThread.Join( );
                    m_pThread = null;
                }
            }

            void WorkThread( )
            {
                // WaitAny returns the lowest signaled index, so a stop request wins over pending
                // writes, and those writes are discarded.
                for (var events = new WaitHandle[] { m_StopEvent, m_SetEvent }; true;)
                {
                    var index = WaitHandle.WaitAny( events );
                    switch (index)
                    {
                        case STOP_EVENT:
                            lock (m_AirohaSetEqList)
                            {
                                m_AirohaSetEqList.Clear( );
                            }

                            return;
                        case SET_EVENT:
                            List<AirohaEq> sets;
                            lock (m_AirohaSetEqList)
                            {
                                // Taking the snapshot, clearing and resetting under the
                                // PushEqSettings lock means any later push sets the event again
                                // and is not lost.
                                sets = [..m_AirohaSetEqList];
                                m_AirohaSetEqList.Clear( );
                                m_SetEvent.Reset( );
                            }

                            foreach (var airohaEq in sets)
                            {
                                lock (m_LockObject)
                                {
                                    // Skips instances that Uninitialize removed after they were
                                    // queued.
                                    if (m_AirohaEqList.ContainsValue( airohaEq ))
                                    {
                                        airohaEq.UpdateEquzlizerSetting( );
                                    }
                                }
                            }

                            break;
                        default:
                            QE.Verify( false, "Invalid event index." );
                            break;
                    }
                }
            }
        }
        static void PrintEqualzier(string title, in EQ_SETTINGS? settings )
        {
            var json = JsonSerializer.Serialize(settings);
            Log.Info( $"[{title}] {json}" );
        }

        void OnCallbackLogProc( int logLevel, string log )
        {

        }

        /// <summary>
        /// Only these six status codes are handled. SUCCESS and NOTIFY results are processed, the
        /// others are only logged, and all six then update state. Any other status code is ignored
        /// entirely.
        /// </summary>
        void OnCallbackApiResultProc( EQ_RESULT result )
        {
            switch ((AirohaStatusCode)result.StatusCode)
            {
                case AirohaStatusCode.AIROHA_STATUS_SUCCESS:
                case AirohaStatusCode.AIROHA_STATUS_FAIL:
                case AirohaStatusCode.AIROHA_STATUS_CANCEL:
                case AirohaStatusCode.AIROHA_STATUS_TIMEOUT:
                case AirohaStatusCode.AIROHA_STATUS_NOTIFY:
                case AirohaStatusCode.AIROHA_STATUS_UNKNOWN:
                    if ((AirohaStatusCode)result.StatusCode is AirohaStatusCode.AIROHA_STATUS_SUCCESS or AirohaStatusCode.AIROHA_STATUS_NOTIFY)
                    {
                        ProcessResult( result );
                    }
                    else
                    {
                        ResponseReport( result );
                    }

                    AnalyzeApiResultFinished( result );

                    break;
            }
        }

        /// <summary>
        /// Only PEQ info results feed settings back to the owner; every other successful message is
        /// only logged.
        /// </summary>
        void ProcessResult( in EQ_RESULT result )
        {
            if (result.MsgID == (int)AirohaMessageID.AIROHA_PEQ_INFO)
            {
                ProcessPresetEqualizerInfo( result );
            }
            else
            {
                ResponseReport( result );
            }
        }

        /// <summary>
        /// Extra1 is the EQ count, and Extra2 is logged but unused. A count of zero or less reports
        /// default settings. Otherwise sequence numbers are tried from the highest down, and the
        /// first one that reads successfully is reported; for example, with a count of 3, if index
        /// 2 returns nonzero, index 1 is tried. If all fail, the owner is not notified.
        /// </summary>
        void ProcessPresetEqualizerInfo( in EQ_RESULT result )
        {
            Log.Info( "[AirohaSDK] process equalizer infos..." );
            var eqCount            = result.Extra1;
            var runningEqIndex     = result.Extra2;
            Log.Info( $"[AirohaSDK] Process preset EQ eqCount={eqCount}, runningEqIndex={runningEqIndex}(ignore)" );
            if (eqCount <= 0)
            {
                UpdateEqualzierFromSDK( default, result );
            }
            else
            // the first EQ should be the current list, but the SDK API impl is searching from last EQ, we have to follow SDK updated.
            {
                QE.Verify(m_Handle >= 0);
                for (var i = eqCount - 1; i >= 0; i--)
                {
                    var ret = GetEqSettingsBySeqNumEx( m_Handle, (uint)i, out var eqSettings );
                    if (ret != 0)
                    {
                        Log.Warning( $"[AirohaSDK] GetEqSettingsBySeqNum. index={i}, ret={ret}" );
                        continue;
                    }

                    Log.Info( $"[AirohaSDK] getEqSettingsBySeqNumEx[{i}] status={eqSettings.Status}" );
                    UpdateEqualzierFromSDK( eqSettings, result );
                    return;
                }
            }
        }

        void UpdateEqualzierFromSDK(in EQ_SETTINGS settings, in EQ_RESULT result )
        {
            PrintEqualzier( "SDK=>QE", settings );
            QE.Verify(OnEqualizerDataChangedHandle != null);
            OnEqualizerDataChangedHandle.Invoke( settings, result );
        }

        /// <summary>
        /// Runs after every handled result, including failures, so a failed save still leaves the
        /// SAVING state.
        /// </summary>
        void AnalyzeApiResultFinished( in EQ_RESULT result )
        {
            switch ((AirohaMessageID)result.MsgID)
            {
                // Ends any save. A write waiting behind the save is not resent, although
                // m_Settings keeps its value.
                case AirohaMessageID.AIROHA_UNKNOWN:
                    lock (this)
                    {
                        if (m_SaveStatus == QEEqualizerSaveStatus.SAVING || m_SaveStatus == QEEqualizerSaveStatus.SAVE_WAITING_FINISH)
                        {
                            m_SaveStatus = QEEqualizerSaveStatus.SAVE_FINISHED;
                        }
                    }

                    break;
                case AirohaMessageID.AIROHA_TWS_STATUS:
                    lock (this)
                    {
                        // Extra1 is cast directly to TwsConnectionStatus; this result also ends
                        // any save without resending.
                        m_TwsConnectionStatus = (TwsConnectionStatus)result.Extra1;
                        Log.Info( "[AirohaSDK] ConnectStatus=" + AirohaTwsConnectionStatusToStr( m_TwsConnectionStatus ) );
                        if (m_SaveStatus is QEEqualizerSaveStatus.SAVING or QEEqualizerSaveStatus.SAVE_WAITING_FINISH)
                        {
                            m_SaveStatus = QEEqualizerSaveStatus.SAVE_FINISHED;
                        }
                    }

                    break;
                // Completion of a write. If newer settings are waiting, the instance is requeued
                // and stays in SAVE_WAITING_FINISH until the worker sends it. Otherwise the state
                // must be SAVING and becomes idle.
                case AirohaMessageID.AIROHA_RUNNING_PEQ_STATUS:
                case AirohaMessageID.AIROHA_SET_EQ_INDEX:
                case AirohaMessageID.AIROHA_SAVE_EQ_STATUS:
                    lock (this)
                    {
                        if (m_SaveStatus == QEEqualizerSaveStatus.SAVE_WAITING_FINISH)
                        {
                            s_Manager.PushEqSettings( this );
                        }
                        else
                        {
                            QE.Verify( m_SaveStatus == QEEqualizerSaveStatus.SAVING );
                            m_SaveStatus = QEEqualizerSaveStatus.SAVE_FINISHED;
                        }
                    }

                    break;
                case AirohaMessageID.AIROHA_PEQ_INFO:
                    lock (this)
                    {
                        // The event is set whatever the status, so RefreshCurrentEq wakes
                        // immediately and uses this flag to tell success from failure.
                        m_bInitReady = (AirohaStatusCode)result.StatusCode is AirohaStatusCode.AIROHA_STATUS_SUCCESS or AirohaStatusCode.AIROHA_STATUS_NOTIFY;
                        m_InitEvent.Set();
                    }

                    break;
                case AirohaMessageID.AIROHA_DEVICE_TYPE:
                    Log.Info( "[AirohaSDK] DeviceType=" + AirohaDeviceTypeToStr( (AirohaDeviceType)result.Extra1 ) );
                    break;
                case AirohaMessageID.AIROHA_REALTIME_UPDATE_EQ:
                    break;
            }
        }

        /// <summary>
        /// Unlisted codes fall back to the enum's ToString inside the prefix.
        /// </summary>
        static string AirohaStatusCodeToStr( AirohaStatusCode code )
        {
            return code switch
            {
                AirohaStatusCode.AIROHA_STATUS_SUCCESS     => "AIROHA_STATUS_SUCCESS",
                AirohaStatusCode.AIROHA_STATUS_DFU_SUCCESS => "AIROHA_STATUS_DFU_SUCCESS",
                AirohaStatusCode.AIROHA_STATUS_TIMEOUT     => "AIROHA_STATUS_TIMEOUT",
                AirohaStatusCode.AIROHA_STATUS_CANCEL      => "AIROHA_STATUS_CANCEL",
                AirohaStatusCode.AIROHA_STATUS_FAIL        => "AIROHA_STATUS_FAIL",
                AirohaStatusCode.AIROHA_STATUS_REBOOT      => "AIROHA_STATUS_REBOOT",
                AirohaStatusCode.AIROHA_STATUS_RECONNECT   => "AIROHA_STATUS_RECONNECT",
                AirohaStatusCode.AIROHA_STATUS_CONNECT     => "AIROHA_STATUS_CONNECT",
                AirohaStatusCode.AIROHA_STATUS_DISCONNECT  => "AIROHA_STATUS_DISCONNECT",
                AirohaStatusCode.AIROHA_STATUS_NOTIFY      => "AIROHA_STATUS_NOTIFY",
                AirohaStatusCode.AIROHA_STATUS_UNKNOWN     => "AIROHA_STATUS_UNKNOWN",
                _                                          => $"AIROHA_STATUS_{code}",
            };
        }

        static string AirohaDeviceTypeToStr( AirohaDeviceType deviceType )
        {
            return deviceType switch
            {
                AirohaDeviceType.UNKNOWN  => "AIROHA_DEVICE_UNKNOW",
                AirohaDeviceType.HEADSET  => "AIROHA_DEVICE_HEADSET",
                AirohaDeviceType.EARBUDS  => "AIROHA_DEVICE_EARBUDS",
                AirohaDeviceType.DONGLE   => "AIROHA_DEVICE_DONGLE",
                _                         => $"AIROHA_DEVICE_{deviceType}",
            };
        }

        static string AirohaTwsConnectionStatusToStr( TwsConnectionStatus status )
        {
            return status switch
            {
                TwsConnectionStatus.AIROHA_TWS_CONNECT_UNKNOWN => "AIROHA_TWS_CONNECT_UNKNOWN",
                TwsConnectionStatus.AIROHA_TWS_DISCONNECTED    => "AIROHA_TWS_DISCONNECTED",
                TwsConnectionStatus.AIROHA_TWS_CONNECTED       => "AIROHA_TWS_CONNECTED",
                _                                              => $"AIROHA_TWS_CONNECT_STATUS_{status}",
            };
        }

        public static int CloseSDKTimeoutCount()
        {
            return s_Manager.CloseSDKTimeoutCount();
        }

        /// <summary>
        /// Appends the whole Extra3 array as chars only when its first byte is non-zero. SUCCESS
        /// and NOTIFY are logged as info and every other status as an error.
        /// </summary>
        static void ResponseReport( in EQ_RESULT result )
        {
            var statusCode = (AirohaStatusCode)result.StatusCode;
            var msg        = $"message:{result.MsgID}  status_code:{AirohaStatusCodeToStr( statusCode )}";
            if (result.Extra3[0] != 0)
            {
                msg += " - ";
                msg += new string( result.Extra3.Select( c => (char)c ).ToArray( ) );
            }

            if ((int)statusCode == (int)AirohaStatusCode.AIROHA_STATUS_SUCCESS || statusCode == AirohaStatusCode.AIROHA_STATUS_NOTIFY)
            {
                Log.Info( $"AirohaSDK {msg}" );
            }
            else
            {
                Log.Error( $"AirohaSDK {msg}" );
            }
        }

        /// <summary>
        /// Static entry points handed to the SDK; they route each call through the shared manager,
        /// which finds the instance by handle.
        /// </summary>
        static void OnCallbackLog( int logLevel, string log, int handleID )
        {
            s_Manager.OnCallbackLog( logLevel, log, handleID );
        }

        static void OnCallbackApiResult( EQ_RESULT result )
        {
            s_Manager.OnCallbackApiResult( result );
        }
    }
}
