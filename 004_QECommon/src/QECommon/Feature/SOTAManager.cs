/*
 * Runs software updates in two halves that talk over one IPC channel. Service checks for,
 * downloads and installs updates through OTAFeature and publishes status, progress, availability,
 * version, errors and settings as IPC properties. Client subscribes to those properties and passes
 * each change to a single registered listener. On the service side, IPC commands and property
 * changes only set flags under m_OperationLock and signal events. A background worker thread does
 * the slow check, download and server-switch work and clears those flags. Service must be
 * registered before Start and stopped before Unregister.
 */
#define QE_DEBUG_L1

using System;
using System.Linq;
using System.Security.Principal;
using System.IO;
using QEMISC;
using QEIPC;
using System.Diagnostics;
using Microsoft.Win32;
using static System.Reflection.Metadata.BlobBuilder;

namespace QECommon.Feature
{
    public class SOTAManager
    {
        /// <summary>
        /// Service and Client both open the channel under this name, so a client reaches only the
        /// service started with the same path.
        /// </summary>
        private const string IPC_PATH = "SOTAManager";
        /// <summary>
        /// Staging folder that the updater executables are copied into before a merged-package
        /// install. It is deleted at Start when no updater process is running, or once that process
        /// exits.
        /// </summary>
        static readonly string UPDATER_PATH = Path.Combine(UtilPath.GetServiceDataFolder(), "SOTAUpdater");
        /// <summary>
        /// Without its extension, this name is also used to find an already running updater
        /// process, because process lookup by name takes the bare name.
        /// </summary>
        static readonly string QUANTUM_UPDATER = "QuantumUpdater.exe";
        static readonly string QUANTUM_UPDATER_APP = "QuantumUpdaterApp.exe";

        /// <summary>
        /// Published through m_StatusProp. SATUS_IDLE is the first member, so it is also the
        /// default value of a fresh status.
        /// </summary>
        public enum SOTAStatus
        {
            SATUS_IDLE,
            STATUS_READY,
            STATUS_DOWNLOADING
        }

        /// <summary>
        /// Published through m_ErrorProp by UpdateErrorCode.
        /// </summary>
        public enum SOTAErrorCode
        {
            SUCCESS,
            ERROR_DOWNLOAD_FAILED,
            ERROR_UPDATE_FAILED
        }


        /// <summary>
        /// Owns the IPC properties and commands, the worker thread and any launched updater or
        /// installer process. The m_b* flags are read and written under m_OperationLock from IPC
        /// callbacks, the worker thread and process-exit callbacks.
        /// </summary>
        public class Service : ICommandListened<SotaStartDownloadProp>,
                                ICommandListened<SotaStartUpdateProp>,
                                ICommandListened<SotaCheckAvailableProp>,
                                IPropListened<SotaAutoUpdateProp, bool>,
                                IPropListened<SotaModeProp, SOTAMode>

        {
            /// <summary>
            /// Requires Register to have set m_pIPCService. Returns false and leaves no worker
            /// running if the thread or the IPC channel fails to start.
            /// </summary>
            public bool Start()
            {
                QEDebug.QE.Verify(m_pIPCService != null);
                InitializeLocalConfig();

                // Mode setting
                m_SotaMode = m_ModeProf.Get();
                // The worker reaches its first check at once, because m_CheckEvent is created
                // signaled, so the server must be chosen before the thread exists.
                m_OTAFeature.SwitchOTAServer( m_SotaMode.Mode ); // must be called before StartWorkThread


                // Marks the initial check as pending. While it is set, the hourly timer and client
                // check requests do not queue a second check.
                lock( m_OperationLock )
                {
                    m_bChecking = true;
                }

                if(false == StartWorkThread())
                    return false;


                // Stopping the worker here keeps a failed Start from leaving a thread running with
                // no IPC channel.
                if( false == m_IPC.Start( m_pIPCService, IPC_PATH ) )
                {
                    QEDebug.Log.Error("IPC service start failed. path=SOTAManager");
                    StopWorkThread();
                    return false;
                }

                // Removes files left over from an earlier install, or waits for a still-running
                // updater to exit before removing them.
                TryClearUpdaterTemperatureFiles();


                // init auto update
                m_bAutoUpdate = m_AutoUpdateProf.Get();
                QEDebug.Log.Info($" Notify Auto update: {m_bAutoUpdate}");
                // Pushes the persisted setting to subscribers. Without this, clients would see
                // only the value given at Register.
                m_AutoUpdateProp.Notify(in m_bAutoUpdate);


                // init custom mode
                QEDebug.Log.Info($" Notify SOTA Mode. {m_SotaMode.Mode}");
                m_SotaModeProp.Notify(in m_SotaMode);

                return true;

            }





            /// <summary>
            /// Closes IPC first so no new command can signal the worker, then joins the worker.
            /// Running updater or installer processes are not killed; their exit handlers are only
            /// detached and the references dropped.
            /// </summary>
            public void Stop()
            {
                QEDebug.QE.Verify(m_pIPCService != null);

                m_IPC.Stop();

                StopWorkThread();


                if( m_pUpdaterProcess != null )
                {
                    m_pUpdaterProcess.Exited -= OnUpdaterProcessExited;
                    m_pUpdaterProcess.EnableRaisingEvents = false;
                    m_pUpdaterProcess = null;
                }

                // Taken under the lock because OnInstallProcessExited and the install command also
                // change m_pInstallProcess.
                lock(m_OperationLock)
                {
                    if(m_pInstallProcess != null)
                    {
                        m_pInstallProcess.Exited -= OnInstallProcessExited;
                        m_pInstallProcess.EnableRaisingEvents = false;
                        m_pInstallProcess = null;
                    }
                }        
            }

            /// <summary>
            /// Must come before Start and may run only once until Unregister. The mode profile
            /// defaults to default(SOTAMode) and the auto-update profile defaults to true. The
            /// published properties start as: no error, empty version, 0 percent, not available,
            /// default status.
            /// </summary>
            public void Register(IProfile profile, QEIPC.Service ipcService)
            {
                QEDebug.QE.Verify(m_pIPCService == null);
                m_pIPCService = ipcService;

                m_ModeProf.Register(profile, default(SOTAMode), null, false, null, false);
                m_AutoUpdateProf.Register(profile, true, null, false, null, false);

                m_ErrorProp.Register(m_IPC, null, default(SOTAError));
                m_VersionProp.Register(m_IPC, null, new SOTAVersion());
                m_PencentProp.Register(m_IPC, null, 0);
                m_AvailableProp.Register(m_IPC, null, false);
                m_StatusProp.Register(m_IPC, null, default(SOTAConfig));



                // Passing this routes each command to the matching explicit OnExecute below.
                m_StartDownload.Register(m_IPC, this);
                m_StartUpdate.Register(m_IPC, this);


                // Backed by m_AutoUpdateProf, so the value persists. Client writes arrive in the
                // OnChanged handler for SotaAutoUpdateProp.
                m_AutoUpdateProp.Register(m_IPC, m_AutoUpdateProf, this, null, null, false);


                m_CheckAvailable.Register(m_IPC, this);

                m_FullReleaseNote.Register(m_IPC, null, false);
                // Backed by m_ModeProf. Client writes arrive in the SotaModeProp OnChanged
                // handler, which triggers a server switch on the worker.
                m_SotaModeProp.Register(m_IPC, m_ModeProf, this, null, null, default(SOTAMode));
            }

            /// <summary>
            /// Releases every property, command and profile taken in Register. Clearing
            /// m_pIPCService allows Register to be called again.
            /// </summary>
            public void Unregister()
            {
                // object must be stopped before unregister
                QEDebug.QE.Verify( m_IPC.IsStarted() == false );

                m_SotaModeProp.Unregister( m_IPC );
                m_FullReleaseNote.Unregister( m_IPC );

                m_CheckAvailable.Unregister( m_IPC );

                m_AutoUpdateProp.Unregister( m_IPC );
       
                m_StatusProp.Unregister(m_IPC);
                m_AvailableProp.Unregister(m_IPC);
                m_StartUpdate.Unregister(m_IPC);
                m_StartDownload.Unregister(m_IPC);
                m_PencentProp.Unregister(m_IPC);
                m_VersionProp.Unregister(m_IPC);
                m_ErrorProp.Unregister(m_IPC);

                m_AutoUpdateProf.Unregister();
                m_ModeProf.Unregister();

                m_pIPCService = null;
            }

            /// <summary>
            /// Asserts that no worker exists. If thread creation or start throws, m_pThread is
            /// reset so a later Start can try again.
            /// </summary>
            bool StartWorkThread()
            {
                QEDebug.QE.Verify(m_pThread == null);

                try
                {
                    m_pThread = new System.Threading.Thread( WorkThread );
                    m_pThread.Start();
                    return true;
                }
                catch( Exception exception )
                {
                    QEDebug.Log.Error(" Start Thread failed. " + exception.ToString());
                    m_pThread = null;
                    return false;
                }
            }

            /// <summary>
            /// CancelAction interrupts a check or download in progress, so Join does not wait for
            /// it to finish. WaitAny reports the lowest signaled index, so the stop event at index
            /// 0 wins over any pending check or download.
            /// </summary>
            void StopWorkThread()
            {
                if( m_pThread != null )
                {
                    m_OTAFeature.CancelAction();

                    m_StopEvent.Set();
                    m_pThread.Join();
                    m_pThread = null;
                }
            }

            /// <summary>
            /// Serializes all OTAFeature work on one thread. Each pass handles one signaled event,
            /// or the hourly timeout, then waits again.
            /// </summary>
            void WorkThread()
            {

                // These indices must match the order of eventList below.
                const int STOP_EVENT    = 0;
                const int CHECK_EVENT   = 1;
                const int DOWNLOAD_EVENT= 2;
                const int MODECHANGE_EVENT= 3;

                // Any signaled event restarts the wait, so the timeout branch runs only after a
                // full hour with no events.
                const int RETRY_TIMEOUT = 1000 * 60 * 60; // 1 hour

                // Auto-reset events clear when WaitAny returns them. Several Set calls made before
                // the worker wakes therefore produce a single pass.
                System.Threading.WaitHandle[]
                eventList = new System.Threading.WaitHandle[]
                {
                    m_StopEvent,
                    m_CheckEvent,
                    m_DownLoadEvent,
                    m_ModeChangeEvent,
                };

                int nEvent;
                while (true)
                {
                    nEvent = System.Threading.WaitHandle.WaitAny(eventList, RETRY_TIMEOUT);
                    switch(nEvent)
                    {
                        case STOP_EVENT:
                            return;


                        case CHECK_EVENT:
                        {
                            // UpdateAvailable clears m_bChecking in its finally block, even if
                            // publishing throws.
                            UpdateAvailable( CheckSOTAAvailable() );
                            break;
                        }
                        case DOWNLOAD_EVENT:
                        {
                            // UpdatePercent is the progress callback, so percent notifications
                            // come from this thread while the download runs.
                            if(DownloadPackage( UpdatePercent ))
                            {
                                UpateStatus( SOTAStatus.STATUS_READY );
                            }
                            else
                            {
                                QEDebug.Log.Error("Download Package failed.");
                                UpateStatus( SOTAStatus.SATUS_IDLE );
                                UpdateErrorCode(SOTAErrorCode.ERROR_DOWNLOAD_FAILED);
                            }
                            lock(m_OperationLock)
                            {
                                // Cleared only after the final status is published, so no new
                                // download can be queued while status still reads DOWNLOADING.
                                m_bDownloading = false;
                            }
                            break;
                        }                        
                        case MODECHANGE_EVENT:
                        {
                            // Uses the mode stored by the mode OnChanged handler. OnChanged
                            // already cancelled any running action before signaling.
                            m_OTAFeature.SwitchOTAServer(m_SotaMode.Mode);
                            lock (m_OperationLock)
                            {
                                m_bModeChangeing = false;
                                // Forces a fresh check against the new server. The next WaitAny
                                // returns at once with the check event, and availability is reset
                                // to false until that check reports.
                                m_bChecking = true;
                                m_CheckEvent.Set();
                                m_AvailableProp.Notify(false);
                            }
                            break;
                        }
                        // Periodic retry. It does nothing while a check, download or mode change
                        // is pending. Otherwise it checks if nothing is known to be available, or
                        // downloads if an update is available, auto-update is on and status is not
                        // READY. Example: available true, auto-update false, so nothing is queued.
                        case System.Threading.WaitHandle.WaitTimeout:
                        {
                            lock(m_OperationLock)
                            {
                                // This break leaves the switch; it does not exit the loop.
                                if( m_bChecking || m_bDownloading || m_bModeChangeing )
                                    break;

                                if(false == m_AvailableProp.Get())
                                {
                                    m_bChecking = true;
                                    m_CheckEvent.Set();                                                                
                                }
                                else
                                {
                                    if( m_bAutoUpdate && (m_StatusProp.Get().Status != SOTAStatus.STATUS_READY))
                                    {
                                        m_bDownloading = true;
                                        m_DownLoadEvent.Set();                                        
                                    }
                                }
                            }
                            break; 
                        }


                        default:
                            QEDebug.QE.Verify( false, "Invalid event index." );
                            break;
                    }
                }
            }

            /// <summary>
            /// Copies both updater executables into UPDATER_PATH, overwriting older copies. Each
            /// file is taken from the merged package's QuantumUpdater folder if it is there,
            /// otherwise from the QuantumUpdater folder beside the running process. Any exception
            /// is logged and returns false.
            /// </summary>
            bool MoveUpdaterToTemp()
            {
                try
                {
                    Directory.CreateDirectory(UPDATER_PATH);

                    string path = Path.Combine(m_OTAFeature.GetMergedPath(), "QuantumUpdater");
                    if (Directory.Exists(path))
                    {
                        string file = Path.Combine(path, QUANTUM_UPDATER);
                        string dest = Path.Combine(UPDATER_PATH, QUANTUM_UPDATER);
                        if (File.Exists(file))
                        {
                            File.Copy(file, dest, true);
                        }
                        else
                        {
                            // The fallback is per file: one executable can come from the package
                            // and the other from the install folder.
                            file = Path.Combine(UtilPath.GetCurrentProcessFolder(), "QuantumUpdater", QUANTUM_UPDATER);
                            QEDebug.QE.Verify(File.Exists(file));
                            File.Copy(file, dest, true);
                        }

                        // Copy QuantumUpdaterApp
                        file = Path.Combine(path, QUANTUM_UPDATER_APP);
                        dest = Path.Combine(UPDATER_PATH, QUANTUM_UPDATER_APP);
                        if (File.Exists(file))
                        {
                            File.Copy(file, dest, true);
                        }
                        else
                        {
                            file = Path.Combine(UtilPath.GetCurrentProcessFolder(), "QuantumUpdater", QUANTUM_UPDATER_APP);
                            QEDebug.QE.Verify(File.Exists(file));
                            File.Copy(file, dest, true);
                        }
                    }
                    else
                    {
                        //if there is no updater folder in the merged package, get it from the install path.
                        string file = Path.Combine(UtilPath.GetCurrentProcessFolder(), "QuantumUpdater", QUANTUM_UPDATER);
                        string dest = Path.Combine(UPDATER_PATH, QUANTUM_UPDATER);
                        QEDebug.QE.Verify(File.Exists(file));
                        File.Copy(file, dest, true);

                        file = Path.Combine(UtilPath.GetCurrentProcessFolder(), "QuantumUpdater", QUANTUM_UPDATER_APP);
                        dest = Path.Combine(UPDATER_PATH, QUANTUM_UPDATER_APP);
                        QEDebug.QE.Verify(File.Exists(file));
                        File.Copy(file, dest, true);
                    }

                    return true;
                }
                catch (Exception exception)
                {
                    QEDebug.Log.Error("Move SOTA updater to temp folder failed. " + exception.ToString());
                    return false;
                }
            }
            /// <summary>
            /// Runs on the worker thread. The result goes straight to UpdateAvailable.
            /// </summary>
            OTAFeature.OTAStatus CheckSOTAAvailable()
            {
                QEDebug.Log.Info("CheckSOTAAvailable");
              return m_OTAFeature.CheckOTAStatus();
            }

            /// <summary>
            /// Publishes DOWNLOADING before the blocking call, so clients see the state for the
            /// whole download. The caller publishes the final status.
            /// </summary>
            bool DownloadPackage( Action<int> pAction )
            {
                QEDebug.Log.Info("Start Download Package.");

                UpateStatus(SOTAStatus.STATUS_DOWNLOADING);
                return m_OTAFeature.GetMergedPackage(pAction);
            }


            /// <summary>
            /// Reads InstallStatus from the product's key under HKLM, opened writable, and expects
            /// a DWORD. A value of 1 restores the config saved by BackupLocalConfig during a
            /// full-package install, applies post-install updates and resets the flag to 0. Any
            /// other value clears release notes. If the key or the value is absent, nothing
            /// happens.
            /// </summary>
            void InitializeLocalConfig()
            {
                RegistryKey qEKey = Registry.LocalMachine?.OpenSubKey("SOFTWARE\\DRADETIA\\QuantumENGINE", true);
                if (qEKey != null)
                {
                    object value = qEKey.GetValue("InstallStatus");
                    if (value != null)
                    {
                        if ((int)value == 1)
                        {
                            m_OTAFeature.RecoverLocalConfig();
                            m_OTAFeature.UpdateLocalConfigAfterInstall(true);
                            qEKey.SetValue("InstallStatus", 0, RegistryValueKind.DWord);
                        }
                        else
                        {
                            m_OTAFeature.UpdateReleaseNotes("");
                        }
                    }
                    qEKey.Close();
                }
            }

            /// <summary>
            /// Progress callback passed to GetMergedPackage. Each call is forwarded to subscribers
            /// unchanged.
            /// </summary>
            void UpdatePercent(int percent)
            {
                m_PencentProp.Notify(percent);
            }

            /// <summary>
            /// Builds a new SOTAConfig with only Status set. Any other fields published with it
            /// keep their default values.
            /// </summary>
            void UpateStatus(SOTAStatus status)
            {
                QEDebug.Log.Info($" Notify Update Status. {status}");

                SOTAConfig statusInfo = new SOTAConfig();
                statusInfo.Status = status;

                m_StatusProp.Notify(statusInfo);
            }

            /// <summary>
            /// Like UpateStatus, this publishes a fresh SOTAError carrying only the error code.
            /// </summary>
            void UpdateErrorCode(SOTAErrorCode errorCode)
            {
                QEDebug.Log.Info($" Notify UpdateErrorCode. {errorCode}");

                SOTAError sotaError = new SOTAError();
                sotaError.ErrCode = errorCode;

                m_ErrorProp.Notify(sotaError);
            }

            /// <summary>
            /// Publishes the target version first, then maps the check result onto availability and
            /// status. Example: NeedToUpdate with auto-update on and nothing busy sets
            /// m_bDownloading and signals the worker, so the download runs on the next pass.
            /// </summary>
            void UpdateAvailable(OTAFeature.OTAStatus status)
            {
                try
                {
                    QEDebug.Log.Info($"UpdateAvailable: {status}, verison : {m_OTAFeature.GetTargetVersion().Version}");

                    m_VersionProp.Notify(m_OTAFeature.GetTargetVersion());
                    switch (status)
                    {
                        case OTAFeature.OTAStatus.NeedToUpdate:
                            {
                                m_AvailableProp.Notify(true);
                                // m_bAutoUpdate is read outside the lock. The busy check below is
                                // what is made atomic with setting m_bDownloading.
                                if (m_bAutoUpdate)
                                {
                                    lock(m_OperationLock)
                                    {
                                        if( m_bDownloading || m_bModeChangeing)
                                        {
                                            QEDebug.Log.Info(" Download is in progress, ignore this request.");
                                            // Leaves the switch, so the download event is not
                                            // signaled. The finally block still clears
                                            // m_bChecking.
                                            break;
                                        }
                                        m_bDownloading = true;
                                    }
                                    
                                    m_DownLoadEvent.Set();
                                }
                                break;
                            }                        
                        case OTAFeature.OTAStatus.ReadyToInstall:
                            {
                                // Skips notifying when the value is already true.
                                if(!m_AvailableProp.Get())
                                {
                                    m_AvailableProp.Notify(true);
                                }
                                UpateStatus(SOTAStatus.STATUS_READY);
                                break;
                            }
                        case OTAFeature.OTAStatus.NoNewVersion:
                        case OTAFeature.OTAStatus.CheckFailed:
                            {
                                UpateStatus(SOTAStatus.SATUS_IDLE);
                                m_AvailableProp.Notify(false);

                                // Release notes are cleared when no update is pending. The
                                // full-release-note property is raised only when
                                // UpdateReleaseNotes returns true.
                                if (m_OTAFeature.UpdateReleaseNotes(""))
                                    m_FullReleaseNote.Notify(true);
                                break;
                            }
                        default:
                            {
                                QEDebug.Log.Error($" UpdateAvailable unhandled status {status}");
                                break;
                            }
                    }
                }
                catch(Exception exception)
                {
                    QEDebug.Log.Error("UpdateAvailable exception. " + exception.ToString());
                }
                finally
                {
                    // Clearing this flag even after a failure lets the hourly timer and client
                    // check requests start another check.
                    lock( m_OperationLock )
                    {
                        m_bChecking = false;
                    }
                }
            }

            /// <summary>
            /// If the staging folder exists and an updater process is still running, deletion is
            /// deferred to that process's exit event. Otherwise the folder is deleted now. Failures
            /// are only logged, so Start goes on.
            /// </summary>
            void TryClearUpdaterTemperatureFiles()
            {
                try
                {
                    if( Directory.Exists( UPDATER_PATH ))
                    {
                        string updaterName = Path.GetFileNameWithoutExtension( QUANTUM_UPDATER );
                        m_pUpdaterProcess = GetProcessByName(updaterName);

                        if( m_pUpdaterProcess != null )
                        {
                            m_pUpdaterProcess.EnableRaisingEvents = true;
                            m_pUpdaterProcess.Exited += OnUpdaterProcessExited;
                        }
                        else
                        {
                            Directory.Delete( UPDATER_PATH, true );
                        }
                    }
                }
                catch( Exception exception )
                {
                    QEDebug.Log.Error("Delete SOTA updater temp folder failed. " + exception.ToString());
                }
            }

            /// <summary>
            /// Raised on a thread-pool thread once the watched updater exits. It deletes the
            /// staging folder if it is still there.
            /// </summary>
            void OnUpdaterProcessExited(object sender, EventArgs e)
            {
                try
                {
                    if( Directory.Exists( UPDATER_PATH ))
                    {
                        Directory.Delete( UPDATER_PATH, true );
                    }
                }
                catch( Exception exception )
                {
                    QEDebug.Log.Error("Delete SOTA updater temp folder failed. " + exception.ToString());
                }
                
            }

            /// <summary>
            /// Clears m_bUpdating so a later install command is accepted, and releases the process
            /// handle. Runs on a thread-pool thread, hence the lock.
            /// </summary>
            void OnInstallProcessExited(object sender, EventArgs e)
            {
                lock(m_OperationLock)
                {                
                    m_bUpdating = false;
                    QEDebug.QE.Verify( m_pInstallProcess != null );
                    m_pInstallProcess.EnableRaisingEvents = false;
                    m_pInstallProcess.Exited -= OnInstallProcessExited;
                    m_pInstallProcess.Dispose();
                    m_pInstallProcess = null;   
                }
            }

            /// <summary>
            /// m_bDownloading deduplicates downloads: a second command while one is queued or
            /// running is ignored. The event is set outside the lock because the worker re-checks
            /// nothing before downloading.
            /// </summary>
            void ICommandListened<SotaStartDownloadProp>.OnExecute()
            {
                
                QEDebug.Log.Info("OnExecute download ");
                lock(m_OperationLock)
                {
                    if( m_bDownloading )
                    {
                        QEDebug.Log.Info(" Download is in progress, ignore this request.");
                        return;
                    }
                    m_bDownloading = true;
                }
                m_DownLoadEvent.Set();
            }

            /// <summary>
            /// m_bUpdating makes the install command run once at a time. Full mode backs up the
            /// local config and launches the full package silently, then finds its process by name
            /// to watch for exit. Other modes stage the updater and start it directly with the
            /// merged package path and the local manifest.
            /// </summary>
            void ICommandListened<SotaStartUpdateProp>.OnExecute()
            {
                QEDebug.Log.Info("OnExecute Install ");
                lock(m_OperationLock)
                {
                    if( m_bUpdating )
                    {
                        QEDebug.Log.Info(" Update is in progress, ignore this request.");
                        return;
                    }
                    m_bUpdating = true;
                }
                
                if (m_OTAFeature.IsFullMode())
                {
                    m_OTAFeature.BackupLocalConfig();
                    string processPath = m_OTAFeature.GetFullPackagePath();
                    QEDebug.QE.Verify(!string.IsNullOrEmpty(processPath)); 

                    // A failed launch is only logged. The process lookup then normally finds
                    // nothing, and the null check at the end clears m_bUpdating.
                    if (!ProcessLauncher.Launch(processPath, "/silent=true /patch=true", true))
                    {
                        QEDebug.Log.Error($"Launch SOTA full package updater failed.");                        
                    }

                    string name = Path.GetFileNameWithoutExtension(processPath);
                    QEDebug.Log.Info($"SOTA full package updater process name: {name}.");

                    lock (m_OperationLock)
                    {
                        // If several processes share the name, GetProcessByName keeps only the
                        // first.
                        m_pInstallProcess = GetProcessByName(name);
                    }
                }
                else
                {
                    string mergedPath = m_OTAFeature.GetMergedPath();
                    QEDebug.QE.Verify( !string.IsNullOrEmpty( mergedPath ) );

                    // The Verify below checks that the staged updater exists before it is
                    // launched.
                    MoveUpdaterToTemp();

                    string updaterPath = Path.Combine( UPDATER_PATH, QUANTUM_UPDATER );
                    QEDebug.QE.Verify( File.Exists( updaterPath ));

                    string localMainfest = Path.Combine( UtilPath.GetCurrentProcessFolder(), "OTALocalConfig.json" );
                    QEDebug.QE.Verify( File.Exists( localMainfest ));

                    Process pProcess = new Process();
                    pProcess.StartInfo.FileName = updaterPath;
                    pProcess.StartInfo.UseShellExecute = true;
                    pProcess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                    // Each path is quoted so that paths containing spaces still arrive as exactly
                    // two arguments: the merged package folder, then the manifest.
                    pProcess.StartInfo.Arguments = $"\"{mergedPath}\" \"{localMainfest}\"";
                    pProcess.StartInfo.WorkingDirectory = UPDATER_PATH;
                    try
                    {
                        pProcess.Start();
                    }
                    catch (Exception exception)
                    {
                        QEDebug.Log.Error("Start SOTA updater failed. " + exception.ToString());
                        pProcess.Dispose();
                        pProcess = null;
                    }

                    m_pInstallProcess = pProcess;
                }

                // With no process to watch, m_bUpdating is reset here so the next install command
                // is not ignored. Otherwise the exit handler resets it.
                lock(m_OperationLock)
                {
                    if(m_pInstallProcess == null)
                    {
                        QEDebug.Log.Error("Cannot find SOTA full package updater process after launch.");
                        m_bUpdating = false;
                        return;
                    }
                    m_pInstallProcess.EnableRaisingEvents = true;
                    m_pInstallProcess.Exited += OnInstallProcessExited;
                }
                                
            }

            /// <summary>
            /// Persists the new value to the profile. If an update is known to be available,
            /// auto-update is now on and status is not READY, a download is queued unless one is
            /// already in progress.
            /// </summary>
            void IPropListened<SotaAutoUpdateProp, bool>.OnChanged(in bool value)
            {
                m_bAutoUpdate = value;
                m_AutoUpdateProf.Set(value);
                if(m_AvailableProp.Get())
                {
                    if( m_bAutoUpdate && (m_StatusProp.Get().Status != SOTAStatus.STATUS_READY))
                    {
                        QEDebug.Log.Info(" Auto update is enabled and update is available, start download.");
                        lock( m_OperationLock )
                        {
                            if( m_bDownloading )
                            {
                                QEDebug.Log.Info(" Download is in progress, ignore this request.");
                                return;
                            }
                            m_bDownloading = true;
                        }

                        m_DownLoadEvent.Set();
                    }
                }
            }

            /// <summary>
            /// With nothing busy: if no update is known, a check is queued; if one is known and
            /// auto-update is on but not yet READY, the download resumes. Otherwise the request is
            /// logged and ignored.
            /// </summary>
            void ICommandListened<SotaCheckAvailableProp>.OnExecute()
            {
                lock (m_OperationLock)
                {
                    if (m_bChecking || m_bDownloading)
                    {
                        QEDebug.Log.Info(" Check is in progress or downloading, ignore this request.");
                        return;
                    }

                    if (false == m_AvailableProp.Get())
                    {
                        m_bChecking = true;
                        m_CheckEvent.Set();
                        QEDebug.Log.Info(" Start check available.");
                        return;
                    }

                    if (m_bAutoUpdate && (m_StatusProp.Get().Status != SOTAStatus.STATUS_READY))
                    {
                        m_bDownloading = true;
                        m_DownLoadEvent.Set();
                        QEDebug.Log.Info(" Update is available, Auto update is true, resume download.");
                        return;
                    }

                    QEDebug.Log.Info( $"Ignore this request. Checking: {m_bChecking},Downloading:{m_bDownloading},Available:{m_AvailableProp.Get()}, AutoUpdate:{m_bAutoUpdate},  m_StatusProp:{ m_StatusProp.Get().Status} " );
                }
            }

            /// <summary>
            /// CancelAction runs before the lock so a blocking check or download on the worker
            /// returns quickly. m_bModeChangeing stops the timer and UpdateAvailable from queuing
            /// downloads until the worker has switched servers.
            /// </summary>
            void IPropListened<SotaModeProp, SOTAMode>.OnChanged(in SOTAMode value)
            {
                QEDebug.Log.Info($" SOTA Mode changed to {value.Mode}");

                m_OTAFeature.CancelAction();
                lock(m_OperationLock)
                {
                    m_SotaMode = value;
                    m_bModeChangeing = true;
                    m_ModeChangeEvent.Set();
                }
            }


            /// <summary>
            /// Set by Register and cleared by Unregister. Start and Stop assert on it.
            /// </summary>
            QEIPC.Service                                   m_pIPCService;
            System.Threading.Thread                         m_pThread;
            /// <summary>
            /// Updater found running at Start. Its exit deletes the staging folder.
            /// </summary>
            Process                                         m_pUpdaterProcess;
            /// <summary>
            /// Installer or updater started by the install command. Guarded by m_OperationLock and
            /// cleared by its exit handler.
            /// </summary>
            Process                                         m_pInstallProcess;
            /// <summary>
            /// Busy flags, guarded by m_OperationLock. Each is set when work is queued and cleared
            /// by the code that finishes it.
            /// </summary>
            bool                                            m_bDownloading;
            bool                                            m_bUpdating;
            bool                                            m_bChecking;
            bool                                            m_bModeChangeing;
            /// <summary>
            /// Written under the lock by the mode OnChanged handler and read by the worker when it
            /// switches servers.
            /// </summary>
            SOTAMode                                        m_SotaMode;
            bool                                            m_bAutoUpdate;

            readonly ServiceIPC                             m_IPC = new();
            readonly SotaStatusProp.Service                 m_StatusProp = new();
            readonly SotaDownloadPercentProp.Service        m_PencentProp = new();
            readonly SotaStartDownloadProp.Service          m_StartDownload = new();
            readonly SotaStartUpdateProp.Service            m_StartUpdate = new();
            readonly SotaAvailableProp.Service              m_AvailableProp = new();
            readonly SotaAutoUpdateProp.Service             m_AutoUpdateProp = new();
            readonly SotaErrorProp.Service                  m_ErrorProp= new();
            readonly SOTAVersionProp.Service                m_VersionProp = new();
            readonly SotaCheckAvailableProp.Service         m_CheckAvailable = new();
            readonly SotaFullReleaseNoteProp.Service        m_FullReleaseNote = new();
            readonly SotaModeProp.Service                   m_SotaModeProp = new();
            readonly System.Threading.AutoResetEvent        m_StopEvent = new( false );
            /// <summary>
            /// Created signaled so the worker runs a check as soon as it starts.
            /// </summary>
            readonly System.Threading.AutoResetEvent        m_CheckEvent = new( true );
            readonly System.Threading.AutoResetEvent        m_DownLoadEvent = new( false );
            readonly System.Threading.AutoResetEvent        m_ModeChangeEvent = new( false );

            readonly AutoUpdateProf                         m_AutoUpdateProf = new();
            readonly UpgradeModeProf                        m_ModeProf = new();
            readonly OTAFeature                             m_OTAFeature = new OTAFeature();

            readonly object m_OperationLock = new object();
        }

        /// <summary>
        /// Mirrors the service's published properties and forwards changes to one listener. Start
        /// must succeed before the command and setter methods are used.
        /// </summary>
        public class Client : IPropListened<SotaStatusProp, SOTAConfig>,
                              IPropListened<SotaDownloadPercentProp, int>,
                              IPropListened<SotaAvailableProp, bool>,
                              IPropListened<SotaAutoUpdateProp, bool>,
                              IPropListened<SotaErrorProp, SOTAError>,
                              IPropListened<SOTAVersionProp, SOTAVersion>,
                              IPropListened<SotaFullReleaseNoteProp, bool>,
                              IPropListened<SotaModeProp, SOTAMode>
        {
            /// <summary>
            /// Asserts that no IPC client is attached. After subscribing, it reads auto-update and
            /// status with a 100 timeout. If auto-update is on and an update is READY, it sends the
            /// install command, detaches and returns false. Example: auto true and status READY
            /// gives Execute, Stop, false. Any other combination returns true.
            /// </summary>
            public bool Start(QEIPC.Client ipcClient)
            {
                QEDebug.QE.Verify(m_pIPCClient == null);

                m_pIPCClient = ipcClient;

                if( false == m_IPC.Start( m_pIPCClient, IPC_PATH ) )
                {
                    QEDebug.Log.Error("IPC client start failed. path=SOTAManager");
                    m_pIPCClient = null;
                    return false;
                }
                m_PencentProp.Subscribe( m_IPC, this );
                m_AutoUpdate.Subscribe( m_IPC, this);
                m_ErrorProp.Subscribe( m_IPC, this );
                m_VersionProp.Subscribe( m_IPC, this );
                m_AvailableProp.Subscribe( m_IPC, this );
                m_StatusProp.Subscribe( m_IPC, this );
                m_FullReleaseNote.Subscribe( m_IPC, this );
                m_SotaModeProp.Subscribe( m_IPC, this );


                SOTAConfig status = new SOTAConfig();
                // auto starts false, so status is fetched and the install path taken only once the
                // read reports auto-update on.
                bool auto = false;

                m_AutoUpdate.GetSync(m_IPC, ref auto, 100);
                if (auto && m_StatusProp.GetSync(m_IPC , ref status, 100))
                {
                    QEDebug.Log.Info($"SOTA Status: {status.Status}");
                    if ( status.Status == SOTAStatus.STATUS_READY )
                    {
                        m_StartUpdate.Execute( m_IPC );
                        Stop();
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Safe to call repeatedly: the null check makes later calls do nothing. Unsubscribes
            /// before the channel is stopped.
            /// </summary>
            public void Stop()
            {
                if( m_pIPCClient != null )
                {               
                    m_SotaModeProp.Unsubscribe( m_IPC );
                    m_FullReleaseNote.Unsubscribe( m_IPC );

                    m_StatusProp.Unsubscribe( m_IPC );
                    m_AvailableProp.Unsubscribe( m_IPC );
                    m_VersionProp.Unsubscribe( m_IPC );
                    m_ErrorProp.Unsubscribe( m_IPC );
                    m_AutoUpdate.Unsubscribe( m_IPC );
                    m_PencentProp.Unsubscribe( m_IPC );

                    m_IPC.Stop();

                   
                    m_pIPCClient = null;
                }
            }


            /// <summary>
            /// Sends the command only. The service ignores it if a download is already queued or
            /// running.
            /// </summary>
            public void StartDownload()
            {
                QEDebug.Log.Info("StartDownload");
                QEDebug.QE.Verify(m_pIPCClient != null);
                m_StartDownload.Execute(m_IPC);
            }

            /// <summary>
            /// The service ignores this if an install is already running.
            /// </summary>
            public void StartUpdate()
            {
                QEDebug.Log.Info("StartUpdate");
                QEDebug.QE.Verify(m_pIPCClient != null);
                m_StartUpdate.Execute(m_IPC);
            }

            /// <summary>
            /// The service persists the value and may start a download in response.
            /// </summary>
            public void SetAutoUpdate(bool autoUpdate)
            {
                QEDebug.Log.Info("SetAutoUpdate");
                QEDebug.QE.Verify(m_pIPCClient != null);
                m_AutoUpdate.Set(m_IPC, autoUpdate);
            }

            /// <summary>
            /// The service ignores this while it is checking or downloading.
            /// </summary>
            public void CheckAvailable()
            {
                QEDebug.Log.Info("CheckAvailable ");
                QEDebug.QE.Verify(m_pIPCClient != null);
                m_CheckAvailable.Execute(m_IPC);
            }

            /// <summary>
            /// Wraps the mode in a SOTAMode. The service cancels current work and switches servers
            /// on receipt.
            /// </summary>
            public void SetSOTAMode( UpgradeMode mode )
            {
                QEDebug.QE.Verify(m_pIPCClient != null);

                QEDebug.Log.Info(" Set SOTA Mode. " + mode.ToString());

                SOTAMode sotaMode = new SOTAMode();
                sotaMode.Mode = mode;

                m_SotaModeProp.Set(m_IPC, in sotaMode);
            }

            /// <summary>
            /// Accepts one listener until UnregisterClientListener. It replays the current cached
            /// values at once so the listener starts in sync. The error code is not replayed and
            /// arrives only on change.
            /// </summary>
            public void RegisterClientListener( ISOTAManagerClientListened listener )
            {
                QEDebug.QE.Verify( listener != null );
                QEDebug.QE.Verify( m_pClientListener == null );
                QEDebug.Log.Info("Register SOTA client listener.");
                m_pClientListener = listener;

                listener.OnSOTAAutoUpdateChanged( m_AutoUpdate.Get() );
                listener.OnSOTADownloadPercentChanged(m_PencentProp.Get());
                listener.OnSOTAVersionChanged(m_VersionProp.Get());
                listener.OnSOTAAvailableChanged(m_AvailableProp.Get());
                listener.OnSOTAStatusChanged(m_StatusProp.Get().Status);
                listener.OnSOTAFullReleaseNotesChanged(m_FullReleaseNote.Get());
                listener.OnSOTAModeChanged(m_SotaModeProp.Get().Mode);
                QEDebug.Log.Info("End of RegisterClientListener");
            }

            public void UnregisterClientListener()
            {
                m_pClientListener = null;
            }

            /// <summary>
            /// Forwards only real status changes. m_SotaStatus starts at SATUS_IDLE, so a first
            /// IDLE notification is not forwarded, while a first READY is.
            /// </summary>
            void IPropListened<SotaStatusProp, SOTAConfig>.OnChanged(in SOTAConfig value)
            {
                if(m_SotaStatus != value.Status)
                {
                    m_SotaStatus = value.Status;
                    m_pClientListener?.OnSOTAStatusChanged(m_SotaStatus);
                }
            }

            /// <summary>
            /// The remaining handlers forward every value unchanged and do nothing while no
            /// listener is registered.
            /// </summary>
            void IPropListened<SotaDownloadPercentProp, int>.OnChanged(in int value)
            {
                m_pClientListener?.OnSOTADownloadPercentChanged( value );
            }

            void IPropListened<SotaAvailableProp, bool>.OnChanged(in bool value)
            {
                m_pClientListener?.OnSOTAAvailableChanged( value );
            }
            void IPropListened<SotaAutoUpdateProp, bool>.OnChanged(in bool value)
            {
                m_pClientListener?.OnSOTAAutoUpdateChanged( value );
            }
            void IPropListened<SotaErrorProp, SOTAError>.OnChanged(in SOTAError value)
            {
                m_pClientListener?.OnSOTAErrorCodeChanged(value.ErrCode);            
            }
            void IPropListened<SOTAVersionProp, SOTAVersion>.OnChanged(in SOTAVersion value)
            {
                m_pClientListener?.OnSOTAVersionChanged(value);
            }
            void IPropListened<SotaFullReleaseNoteProp, bool>.OnChanged(in bool value)
            {
                m_pClientListener?.OnSOTAFullReleaseNotesChanged(value);
            }

            void IPropListened<SotaModeProp, SOTAMode>.OnChanged(in SOTAMode value)
            {
                m_pClientListener?.OnSOTAModeChanged(value.Mode);
            }

            QEIPC.Client                            m_pIPCClient;

            ClientIPC                               m_IPC = new();
            SotaStatusProp.Client                   m_StatusProp = new();
            SotaDownloadPercentProp.Client          m_PencentProp = new();
            SotaStartDownloadProp.Client            m_StartDownload = new();
            SotaStartUpdateProp.Client              m_StartUpdate = new();
            SotaAvailableProp.Client                m_AvailableProp = new();
            SotaAutoUpdateProp.Client               m_AutoUpdate = new();
            SotaErrorProp.Client                    m_ErrorProp = new();
            SOTAVersionProp.Client                  m_VersionProp = new();
            SotaCheckAvailableProp.Client           m_CheckAvailable = new();
            SotaFullReleaseNoteProp.Client          m_FullReleaseNote = new();
            SotaModeProp.Client                     m_SotaModeProp = new();

           /// <summary>
           /// Static, so it is shared by every Client instance: registering on one Client makes the
           /// check in RegisterClientListener fail for the others.
           /// </summary>
           private static ISOTAManagerClientListened m_pClientListener;

            SOTAStatus m_SotaStatus;
        }









        
        
              /// <summary>
              /// Returns the first process with the given bare name, or null if there is none or
              /// the lookup throws. Handles for any other matches are disposed, and the caller owns
              /// the returned one.
              /// </summary>
              static Process GetProcessByName(string processName)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);
                // Starts at 1 so that only the handle being returned stays open.
                for (int i = 1; i < processes.Length; i++)
                    processes[i].Dispose();
                return processes.Length > 0 ? processes[0] : null;
            }
            catch
            {
                return null;
            }
        }
    
    
    
    }
}
