/*
 * Synchronizes the user profile with a cloud copy and reports progress to connected clients
 * through IPC properties. Login, enabling sync, client connection, readiness and a user's conflict
 * choice all lead into GetCloudUserProfile. That method checks login and settings, may raise a
 * conflict for a first merge, then downloads the cloud profile and hands it to the registered
 * callback for merging. The merge result comes back through OnMergeFinishedCallback, which pushes
 * the merged profile and publishes the final state. A one-shot 30-second timer, started before the
 * download, fails the sync if it is not stopped in time. Register must run before any of this, and
 * Unregister detaches everything in reverse order.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using QECommon;
using QEIPC;
using QEACCOUNT;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace QEService
{
    /// <summary>
    /// Listens for client connections, so it can start an automatic sync when the main application
    /// connects. It also handles the ProfileGetProp command, which triggers a download-only export.
    /// </summary>
    internal class ProfileSyncManager : IClientConnectionListener, ICommandListened<ProfileGetProp>
    {
        // Sync time out time : 30 s.
        private const int SYNC_TIMEOUT = 30 * 1000;

        /// <summary>
        /// Set and cleared only for connections whose info string is QE_APPLICATION; OnReady reads
        /// it to decide whether to sync immediately.
        /// </summary>
        private bool m_bClientConnected = false;

        /// <summary>
        /// Performs the cloud Get, Push, ETag comparison and Cancel calls. Within this class,
        /// Cancel is called by TryIgnoreLastSync and by the timeout handler.
        /// </summary>
        private readonly UserProfileCloudAPI m_UserProfileCloudAPI = new();

        /// <summary>
        /// Last sync result published to clients; its change handler OnSaveProfileResultChanged
        /// stores each value in m_ProfileSaveResultProf.
        /// </summary>
        private readonly SaveProfileResultNotifyProp.Service m_SaveProfileResultProp = new();

        /// <summary>
        /// Current sync state published to clients, starting as NOT_LOGIN; a SYNCING value also
        /// stops a second conflict from being raised.
        /// </summary>
        private readonly ProfileSyncStateProp.Service m_ProfileSyncStateProp = new();

        /// <summary>
        /// Executed to signal that a sync request is over, whether it succeeded, failed or was
        /// skipped. A few early returns, such as an unstarted IPC or a raised conflict, do not
        /// execute it.
        /// </summary>
        private readonly ProfileSyncFinishedProp.Service m_ProfileSyncFinishedProp = new();

        /// <summary>
        /// Command from clients that exports the cloud profile to a temp JSON file; handled by the
        /// explicit OnExecute below.
        /// </summary>
        private readonly ProfileGetProp.Service m_ProfileGetProp = new();

        /// <summary>
        /// Carries a file path; OnPushProfile uploads the JSON profile stored there without
        /// merging.
        /// </summary>
        private readonly ProfilePushProp.Service m_ProfilePushProp = new();

        /// <summary>
        /// Set with the cloud and local last-modified times when a first merge finds a conflict.
        /// </summary>
        private readonly ResolveProfileConflictProp.Service m_ResolveProfileConflictProp = new();

        /// <summary>
        /// Receives the user's answer to a conflict; OnProfileConflictSelection restarts the sync
        /// with the chosen merge type.
        /// </summary>
        private readonly ProfileSelectionTypeProp.Service m_ProfileSelectionTypeProp = new();

        /// <summary>
        /// Sync watchdog; the constructor makes it one-shot, and OnSyncOperationTimeout handles its
        /// expiry.
        /// </summary>
        private readonly Timer m_ProfileSyncTimer = new();

        // Record last profile sync result
        private readonly ProfileSaveResultProf m_ProfileSaveResultProf = new();

        // Record if profile synced after the user login.
        private readonly ProfileFirstSynchronizedProf m_ProfileFirstSynchronizedProf = new();

        /// <summary>
        /// Profile store; GetCloudUserProfile only syncs once it reports IsStarted.
        /// </summary>
        private IProfile? m_pProfile = null;

        /// <summary>
        /// Source of login state, the sync-enable setting and cloud credentials; null before
        /// Register and after Unregister.
        /// </summary>
        private UserAccountService? m_pUserAccountService = null;

        /// <summary>
        /// Nullable struct of delegates supplied by the caller. They cover the local last-modified
        /// getter and setter, the local-modified check, cancel, the merge entry point and the
        /// finished notification. Each delegate may itself be null and is invoked through null
        /// checks.
        /// </summary>
        private PROFILE_SYNC_MANAGER_CALLBACK? m_pProfileSyncMangerCallback;

        /// <summary>
        /// Being non-null serves as the registered flag: Register verifies it is null, and
        /// Unregister returns early when it is.
        /// </summary>
        private AsyncServiceIPC? m_pIPC = null;

        // The last modified time of the user profile in the remote.
        private long m_RemoteModifyTime = 0;

        public ProfileSyncManager()
        {
            // AutoReset false makes the timer one-shot: after Start it elapses once, 30 s later,
            // unless it is stopped first.
            m_ProfileSyncTimer.AutoReset = false;
            m_ProfileSyncTimer.Interval = SYNC_TIMEOUT;
            m_ProfileSyncTimer.Elapsed += OnSyncOperationTimeout;
        }

        /// <summary>
        /// Wires this manager to its collaborators and must be called once before use; the Verify
        /// checks expect an unregistered manager and a non-null IPC. The account events are
        /// subscribed last, after every property has been registered.
        /// </summary>
        public void Register(IProfile profile, AsyncServiceIPC ipcAsync, QEIPC.Service ipcService, UserAccountService userAccountService, PROFILE_SYNC_MANAGER_CALLBACK callback)
        {
            QEDebug.QE.Verify(m_pIPC == null);
            QEDebug.QE.Verify(ipcAsync != null);

            this.m_pUserAccountService = userAccountService;
            this.m_pProfile = profile;
            this.m_pProfileSyncMangerCallback = callback;
            this.m_pIPC = ipcAsync;

            // From here on, OnClientConnected and OnClientDisconnected can be raised.
            ipcService.BindClientConnectionListener(this);

            this.m_UserProfileCloudAPI.Register(profile, userAccountService);

            this.m_SaveProfileResultProp.Register(ipcAsync, OnSaveProfileResultChanged, default);
            this.m_ProfileSaveResultProf.Register(profile, default);
            this.m_ProfileFirstSynchronizedProf.Register(profile, default);
            // The state starts as NOT_LOGIN until a login event or a sync reports otherwise.
            this.m_ProfileSyncStateProp.Register(ipcAsync, default, default, new PROFILE_SYNC_STATE(ProfileSyncState.NOT_LOGIN));
            this.m_ProfileSyncFinishedProp.Register(ipcAsync);
            // Passing this makes the explicit ICommandListened OnExecute the command handler.
            this.m_ProfileGetProp.Register(ipcAsync, this);
            this.m_ProfilePushProp.Register(ipcAsync, OnPushProfile, default, default);
            this.m_ResolveProfileConflictProp.Register(ipcAsync);
            this.m_ProfileSelectionTypeProp.Register(ipcAsync, default, OnProfileConflictSelection);

            userAccountService.OnLoginReady += LoginReady;
            userAccountService.OnLoginOut += LoginOut;
            userAccountService.OnProfileSyncEnableChanged += ProfileSyncEnableChanged;
            userAccountService.ClearLoginInfo += ClearLoginInfo;
        }

        /// <summary>
        /// Reverses Register: the account events are removed first, then the properties are
        /// unregistered in the reverse of their registration order. A second call returns at once
        /// because m_pIPC is cleared at the end.
        /// </summary>
        public void Unregister(QEIPC.Service ipcService, UserAccountService userAccountService)
        {
            if (m_pIPC == null)
                return;

            userAccountService.ClearLoginInfo -= ClearLoginInfo;
            userAccountService.OnProfileSyncEnableChanged -= ProfileSyncEnableChanged;
            userAccountService.OnLoginOut -= LoginOut;
            userAccountService.OnLoginReady -= LoginReady;

            this.m_ProfileSelectionTypeProp.Unregister(m_pIPC);
            this.m_ResolveProfileConflictProp.Unregister();
            this.m_ProfilePushProp.Unregister(m_pIPC);
            this.m_ProfileGetProp.Unregister(m_pIPC);
            this.m_ProfileSyncFinishedProp.Unregister();
            this.m_ProfileSyncStateProp.Unregister(m_pIPC);
            this.m_ProfileFirstSynchronizedProf.Unregister();
            this.m_ProfileSaveResultProf.Unregister();
            this.m_SaveProfileResultProp.Unregister(m_pIPC);

            this.m_UserProfileCloudAPI.Unregister();

            ipcService.UnbindClientConnectionListener(this);

            // With these cleared, later calls of GetCloudUserProfile and the account handlers take
            // their null-service paths.
            this.m_pProfileSyncMangerCallback = null;
            this.m_pProfile = null;
            this.m_pUserAccountService = null;
            this.m_pIPC = null;
        }

        /// <summary>
        /// Decides how a first merge proceeds by comparing cloud and local modification times. It
        /// returns null when not logged in or when the ETag request fails. It returns the cloud
        /// LastSyncTime when the two copies conflict, and 0 when the caller should take the
        /// no-conflict path.
        /// </summary>
        public async Task<long?> IsExistProfileConflict()
        {
            if (m_pUserAccountService == null)
            {
                QEDebug.Log.Warning("[UserProfile] m_pUserAccountService is null.");
                return null;
            }

            USER_ACCOUNT_CLOUD_INFO info = m_pUserAccountService.GetCloudInfo();
            if (string.IsNullOrWhiteSpace(info.CustomerId) || string.IsNullOrWhiteSpace(info.AccessToken))
            {
                QEDebug.Log.Info("[UserProfile] Current state is not logged in");
                return null;
            }

            REQUEST_ETAG_DIFFRENT_RESULT_INFO? requestETagDiffrentResult = await m_UserProfileCloudAPI.IsETagDiffrent();
            if (requestETagDiffrentResult == null)
            {
                QEDebug.Log.Warning("[UserProfile] IsETagDiffrent failed.");
                return null;
            }

            // A differing ETag returns the cloud time at once, without consulting the local time.
            if (requestETagDiffrentResult!.Value.IsDiffrent)
            {
                return requestETagDiffrentResult!.Value.LastSyncTime;
            }

            // A cloud LastSyncTime of 0 returns 0, so the caller takes the no-conflict path.
            if (requestETagDiffrentResult!.Value.LastSyncTime == 0)
            {
                QEDebug.Log.Info("[UserProfile] Need sync directly.");
                return 0;
            }

            // This is null when there is no callback or getter. A null local time fails both
            // comparisons below, so it falls through to returning the cloud time.
            long? localProfileTime = m_pProfileSyncMangerCallback?.GetLoaclProfileLastTime?.Invoke();
            if (localProfileTime < 0)
            {
                QEDebug.Log.Warning("[UserProfile] localProfileTime is < 0.");
                return null;
            }

            // Example: cloud 1000 and local 900 returns 0 (no conflict). Cloud 1000 and local 1100
            // falls through and returns 1000, which the caller treats as a conflict.
            if (localProfileTime <= requestETagDiffrentResult!.Value.LastSyncTime)
            {
                QEDebug.Log.Warning("[UserProfile] localProfileTime is earlier than cloud time, need sync directly.");
                return 0;
            }

            return requestETagDiffrentResult!.Value.LastSyncTime;
        }

        /// <summary>
        /// Main sync entry. bAuto is true for client connection and readiness, is forwarded from
        /// login events, and is false for enable changes and conflict choices. Type MERGE asks for
        /// a merge. Because the method is async void, callers never see completion or exceptions;
        /// outcomes show only through the state, result and finished properties.
        /// </summary>
        public async void GetCloudUserProfile(bool bAuto = false, SyncProfileMergeType type = SyncProfileMergeType.MERGE)
        {
            QEDebug.Log.Info($"[UserProfile] GetCloudUserProfile - bAuto: {bAuto}, type: {type}.");

            // The prerequisite checks run under lock(this). The lock is released before any await,
            // because C# does not allow await inside a lock block.
            lock (this)
            {
                // A null IPC passes this check; an unstarted IPC returns without executing the
                // finished property.
                if (m_pIPC != null && !m_pIPC.IsStarted())
                {
                    QEDebug.Log.Warning("[UserProfile] m_pIPC is not started.");
                    return;
                }

                if (m_pUserAccountService == null)
                {
                    QEDebug.Log.Warning("[UserProfile] m_pUserAccountService is null.");
                    m_ProfileSyncFinishedProp.Execute();
                    return;
                }

                if (m_pProfile == null || !m_pProfile.IsStarted())
                {
                    QEDebug.Log.Info("[UserProfile] Profile not started");
                    m_ProfileSyncFinishedProp.Execute();
                    return;
                }

                if (!m_pUserAccountService.IsLoginState())
                {
                    m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.NOT_LOGIN));
                    m_ProfileSyncFinishedProp.Execute();
                    QEDebug.Log.Info("[UserProfile] Current state is not logged in");
                    return;
                }

                if (!m_pUserAccountService.IsProfileSyncEnable())
                {
                    QEDebug.Log.Info("[UserProfile] Profile sync is disable");
                    m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.NOT_ACTIVE));
                    m_ProfileSyncFinishedProp.Execute();
                    return;
                }

                USER_ACCOUNT_CLOUD_INFO info = m_pUserAccountService.GetCloudInfo();
                // When the user is logged in and sync is enabled but no API key exists yet, the
                // state is reported as ACTIVE and no request is made.
                if (string.IsNullOrWhiteSpace(info.APIKey))
                {
                    m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.ACTIVE));
                    m_ProfileSyncFinishedProp.Execute();
                    QEDebug.Log.Info("[UserProfile] Current apikey is not ready");
                    return;
                }
            }

            // The sync is skipped when the callback reports unsynced local changes; the state is
            // reported as ACTIVE and the request is finished.
            if (m_pProfileSyncMangerCallback.HasValue && m_pProfileSyncMangerCallback.Value.IsProfileSyncModify != null && m_pProfileSyncMangerCallback.Value.IsProfileSyncModify())
            {
                QEDebug.Log.Info("[UserProfile] Local profile is modified, ignore sync.");
                m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.ACTIVE));
                m_ProfileSyncFinishedProp.Execute();
                return;
            }

            try
            {
                // Abandons any in-flight cloud request, any merge running in the callback and the
                // watchdog before a new attempt begins.
                TryIgnoreLastSync();

                // The conflict check applies only to a MERGE request made before the first
                // successful sync since login. After that, and for other merge types, the code
                // goes straight to the download.
                if (type == SyncProfileMergeType.MERGE && !m_ProfileFirstSynchronizedProf.Get())
                {
                    if (bAuto)
                    {
                        // Automatic triggers do not run the first merge. They only report ACTIVE,
                        // without executing finished, and leave the merge to a user-initiated
                        // call.
                        QEDebug.Log.Warning("[UserProfile] Current need go to first update logic.");
                        m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.ACTIVE));
                        return;
                    }
                    else
                    {
                        Nullable<long> iRequestETagDiffrentLastSyncTime = await IsExistProfileConflict();
                        Nullable<long> localProfileLastSyncTime = m_pProfileSyncMangerCallback?.GetLoaclProfileLastTime?.Invoke();
                        if (iRequestETagDiffrentLastSyncTime == null)
                        {
                            m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.SYNC_FAILD));
                            m_ProfileSyncFinishedProp.Execute();
                            return;
                        }

                        // A positive value means a conflict. Instead of syncing, both times are
                        // published for the user to choose, and the chosen type comes back through
                        // OnProfileConflictSelection.
                        if (iRequestETagDiffrentLastSyncTime > 0)
                        {
                            if (localProfileLastSyncTime == null || localProfileLastSyncTime < 0)
                            {
                                QEDebug.Log.Warning($"[UserProfile] localProfileTime is <= 0." + $"localProfileTime = {localProfileLastSyncTime} ");
                                m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.SYNC_FAILD));
                                m_ProfileSyncFinishedProp.Execute();
                                return;
                            }

                            // When a sync is already SYNCING, the conflict is not raised and
                            // nothing is reported.
                            if (m_ProfileSyncStateProp.Get().eValue != ProfileSyncState.SYNCING)
                            {
                                // New profile conflict.
                                QEDebug.Log.Info($"[UserProfile] Notify ResolveProfileConflictProp.");
                                m_ResolveProfileConflictProp.Set(new PROFILE_RESOLVE_CONFICT_INFO()
                                {
                                    CloudLastTime = (long)iRequestETagDiffrentLastSyncTime,
                                    LocalLastTime = (long)localProfileLastSyncTime,
                                });
                            }
                            else
                            {
                                QEDebug.Log.Warning($"[UserProfile] Current state is syncing , can't sync again.");
                                return;
                            }

                            // Kept so that a later REMOTE choice can record the cloud time as the
                            // local last-modified time.
                            m_RemoteModifyTime = (long)iRequestETagDiffrentLastSyncTime;

                            m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.ACTIVE));
                            return;
                        }
                        else
                        {
                            // The value here is not positive; with the usual 0, this matches only
                            // a local time of 0. In that case the first sync is marked done
                            // without downloading, and any other local time falls through to a
                            // full sync.
                            if (localProfileLastSyncTime == iRequestETagDiffrentLastSyncTime)
                            {
                                QEDebug.Log.Info($"[UserProfile] There is no need to sync when Local prfile is same with cloud.");
                                m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.ACTIVE));
                                if (!m_ProfileFirstSynchronizedProf.Get())
                                {
                                    m_ProfileFirstSynchronizedProf.Set(true);
                                }
                                return;
                            }

                            QEDebug.Log.Info($"[UserProfile] Local prfile last modify time is not same with cloud, execute sync directly.");
                        }
                    }
                }

                // From here, the timer runs until a failure path below or OnMergeFinishedCallback
                // stops it, or until it elapses after 30 s.
                m_ProfileSyncTimer.Start();
                m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.SYNCING));

                GetCloudResult? getResult = await m_UserProfileCloudAPI.Get();
                if (getResult == null)
                {
                    QEDebug.Log.Error("[UserProfile] GET remote user profile failed.");
                    m_ProfileSyncTimer.Stop();
                    m_SaveProfileResultProp.Notify(new PROFILE_SYNC_RESULT(false));
                    m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.SYNC_FAILD));
                    m_ProfileSyncFinishedProp.Execute();
                    return;
                }

                // A cancelled download returns without reporting anything, because
                // TryIgnoreLastSync or the timeout handler caused the cancellation.
                if (getResult.IsCanceled == true)
                {
                    return;
                }

                // Merging is delegated to the callback. It receives the cloud profile, the merge
                // type, the customer id and OnMergeFinishedCallback, through which it reports
                // back. Without a callback the timer keeps running until it elapses.
                if (m_pProfileSyncMangerCallback.HasValue)
                {
                    USER_ACCOUNT_CLOUD_INFO userAccountCloudInfo = m_pUserAccountService.GetCloudInfo();

                    m_pProfileSyncMangerCallback.Value.RemoteProfileChangedNotify?.Invoke(new REMOTE_PROFILE_NOTIFY_INFO(getResult.ProfileInfo,
                        OnMergeFinishedCallback, type, userAccountCloudInfo.CustomerId));
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellation is not reported as a failure, while any other exception below
                // reports SYNC_FAILD and finishes the request.
                m_ProfileSyncTimer.Stop();
                QEDebug.Log.Warning("[UserProfile] GetCloudUserProfile canceled.");
            }
            catch (Exception ex)
            {
                m_ProfileSyncTimer.Stop();
                m_SaveProfileResultProp.Notify(new PROFILE_SYNC_RESULT(false));
                m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.SYNC_FAILD));
                m_ProfileSyncFinishedProp.Execute();
                QEDebug.Log.Error($"[UserProfile] GetCloudUserProfile failed. msg = {ex.Message}");
            }

            return;
        }

        /// <summary>
        /// Stops the network request, the callback's merge and the watchdog, in that order, so a
        /// previous attempt is abandoned before the new one starts.
        /// </summary>
        private void TryIgnoreLastSync()
        {
            m_UserProfileCloudAPI.Cancel();

            if (m_pProfileSyncMangerCallback != null)
                m_pProfileSyncMangerCallback?.CancelProfileSync?.Invoke();

            m_ProfileSyncTimer.Stop();
        }
        /// <summary>
        /// Continuation of GetCloudUserProfile, invoked by the callback after merging. It may
        /// finish without uploading (limit exceeded or a REMOTE choice), fail on a missing profile,
        /// or stamp and push the merged profile. The finally block stops the watchdog whichever
        /// path runs.
        /// </summary>
        private async void OnMergeFinishedCallback(PROFILE_MERGE_FINISHED_INFO info)
        {
            QEDebug.Log.Info("[UserProfile] Start upload user profile.");

            try
            {
                // Over the size limit, the sync ends as ACTIVE with no result notification. The
                // first sync still counts as done, so later MERGE requests skip the conflict
                // check.
                if (info.IsExceedLimited)
                {
                    QEDebug.Log.Warning("[UserProfile] The user profile exceeded limit.");
                    m_ProfileSyncTimer.Stop();
                    m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.ACTIVE));
                    m_ProfileSyncFinishedProp.Execute();

                    if (!m_ProfileFirstSynchronizedProf.Get())
                    {
                        m_ProfileFirstSynchronizedProf.Set(true);
                    }
                    return;
                }

                // REMOTE means the cloud copy was taken as it is, so nothing is uploaded and
                // success is reported directly.
                if (info.Type == SyncProfileMergeType.REMOTE)
                {
                    QEDebug.Log.Info("[UserProfile] There is no need to push when user use profile stored in the cloud.");
                    m_ProfileSyncTimer.Stop();
                    m_SaveProfileResultProp.Notify(new PROFILE_SYNC_RESULT(true));
                    m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.SYNCED));
                    m_ProfileSyncFinishedProp.Execute();

                    if (!m_ProfileFirstSynchronizedProf.Get())
                    {
                        m_ProfileFirstSynchronizedProf.Set(true);
                    }

                    if (m_pProfileSyncMangerCallback.HasValue)
                    {
                        m_pProfileSyncMangerCallback.Value.ProfileSyncFinished?.Invoke(info);

                        lock (this)
                        {
                            // Read and reset under the lock, so the stored cloud time is applied
                            // once. A value of 0 means no conflict recorded a time.
                            if (m_RemoteModifyTime > 0)
                            {
                                m_pProfileSyncMangerCallback.Value.SetLoaclProfileLastTime?.Invoke(m_RemoteModifyTime);
                                m_RemoteModifyTime = 0;
                            }
                            else
                            {
                                QEDebug.Log.Warning("[UserProfile] RemoteModifyTime is abnormal.");
                            }
                        }
                    }
                    return;
                }
                if (info.RemoteProfileInfo == null)
                {
                    QEDebug.Log.Warning("[UserProfile] The user profile being uploaded is null.");
                    m_ProfileSyncTimer.Stop();
                    m_SaveProfileResultProp.Notify(new PROFILE_SYNC_RESULT(false));
                    m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.SYNC_FAILD));
                    m_ProfileSyncFinishedProp.Execute();
                    return;
                }

                // The upload is stamped with the current local time and the Windows platform;
                // OnlyPushProfile stamps its uploads the same way.
                info.RemoteProfileInfo.LastSyncTime = UtilTime.GetLoaclTime();
                info.RemoteProfileInfo.Platform = "Windows";

                QEDebug.Log.Info($"[UserProfile] Set LastSyncTime = {info.RemoteProfileInfo.LastSyncTime}, platform = {info.RemoteProfileInfo.Platform}.");

                bool? result = await m_UserProfileCloudAPI.Push(info.RemoteProfileInfo);
                // A null push result ends without reporting or executing finished; the finally
                // block still stops the timer.
                if (result == null)
                {
                    return;
                }
                QEDebug.Log.Info($"[UserProfile] upload user profile result is {result}.");

                if (result.Value)
                {
                    m_SaveProfileResultProp.Notify(new PROFILE_SYNC_RESULT(true));
                    m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.SYNCED));

                    if (!m_ProfileFirstSynchronizedProf.Get())
                    {
                        m_ProfileFirstSynchronizedProf.Set(true);
                    }

                    if (m_pProfileSyncMangerCallback.HasValue)
                    {
                        m_pProfileSyncMangerCallback.Value.ProfileSyncFinished?.Invoke(info);
                    }
                }
                else
                {
                    m_SaveProfileResultProp.Notify(new PROFILE_SYNC_RESULT(false));
                    m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.SYNC_FAILD));
                }

                // Executed after both a successful and a failed push.
                m_ProfileSyncFinishedProp.Execute();
            }
            catch (TaskCanceledException)
            {
                // Apart from stopping the timer in finally, cancellation ends without reporting.
                QEDebug.Log.Warning("[UserProfile] OnMergeFinishedCallback canceled.");
            }
            catch (Exception ex)
            {
                m_SaveProfileResultProp.Notify(new PROFILE_SYNC_RESULT(false));
                m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.SYNC_FAILD));
                m_ProfileSyncFinishedProp.Execute();

                QEDebug.Log.Error($"[UserProfile] OnMergeFinishedCallback failed. msg = {ex.Message}");
            }
            finally
            {
                // Runs on every exit, including the early returns above.
                m_ProfileSyncTimer.Stop();
            }
        }

        /// <summary>
        /// Elapsed handler of the one-shot timer, raised on a thread-pool thread by
        /// System.Timers.Timer. It cancels the request and the callback's merge, then reports
        /// failure and finishes. The cancelled Get then returns through GetCloudUserProfile's
        /// cancellation paths, which report nothing further.
        /// </summary>
        private void OnSyncOperationTimeout(object? sender, ElapsedEventArgs e)
        {
            QEDebug.Log.Warning($" [UserProfile] Sync operation time out. time out - {SYNC_TIMEOUT}");

            m_UserProfileCloudAPI.Cancel();
            m_SaveProfileResultProp.Notify(new PROFILE_SYNC_RESULT(false));
            m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.SYNC_FAILD));

            if (m_pProfileSyncMangerCallback != null)
                m_pProfileSyncMangerCallback?.CancelProfileSync?.Invoke();

            m_ProfileSyncFinishedProp.Execute();
        }

        /// <summary>
        /// Change handler passed to m_SaveProfileResultProp in Register. It copies each published
        /// result into m_ProfileSaveResultProf, which OnReady reads back to republish the last
        /// result.
        /// </summary>
        private void OnSaveProfileResultChanged(in PROFILE_SYNC_RESULT value)
        {
            m_ProfileSaveResultProf.Set(value);
        }

        /// <summary>
        /// Initializes the sync-enable setting and republishes the stored last result. If the
        /// application client is already connected, it also starts an automatic sync.
        /// </summary>
        public void OnReady()
        {
            if (m_pUserAccountService != null)
            {
                this.m_pUserAccountService.InitProfileSyncEnable();
            }
            else
            {
                QEDebug.Log.Warning("[UserProfile] m_pUserAccountService is null.");
            }

            m_SaveProfileResultProp.Notify(m_ProfileSaveResultProf.Get());

            if (m_bClientConnected)
            {
                GetCloudUserProfile(true);
            }
        }

        /// <summary>
        /// bAuto from the login event decides, before the first sync, whether the conflict check
        /// runs (false) or only ACTIVE is reported (true).
        /// </summary>
        private void LoginReady(bool bAuto)
        {
            GetCloudUserProfile(bAuto);
        }

        /// <summary>
        /// Only the state changes here; a sync already in progress is not cancelled.
        /// </summary>
        private void LoginOut()
        {
            m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.NOT_LOGIN));
        }

        /// <summary>
        /// Resets the first-sync flag, so the next MERGE request runs the first-merge conflict
        /// check again.
        /// </summary>
        private void ClearLoginInfo()
        {
            m_ProfileFirstSynchronizedProf.Set(false);
        }

        /// <summary>
        /// With a null account service, the login check is skipped and the enable value is applied
        /// directly. Enabling starts a sync with bAuto false, so a first merge can raise a
        /// conflict.
        /// </summary>
        private void ProfileSyncEnableChanged(bool bEnable)
        {
            if (m_pUserAccountService != null && !m_pUserAccountService!.IsLoginState())
            {
                QEDebug.Log.Info("[UserProfile] Currently not logged in, ignoring enable status update notifications.");
                m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.NOT_LOGIN));
                return;
            }

            if (bEnable)
            {
                m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.ACTIVE));
                GetCloudUserProfile(false);
            }
            else
            {
                m_ProfileSyncStateProp.Notify(new PROFILE_SYNC_STATE(ProfileSyncState.NOT_ACTIVE));
            }
        }

        public void OnClientConnected(string id, string info)
        {
            // Only the client whose info string is QE_APPLICATION counts, and its connection
            // starts an automatic sync.
            if(info == "QE_APPLICATION")
            {
                m_bClientConnected = true;

                GetCloudUserProfile(true);
            }
        }

        public void OnClientDisconnected(string id, string info)
        {
            if (info == "QE_APPLICATION")
            {
                m_bClientConnected = false;
            }
        }

        /// <summary>
        /// Explicit interface implementation, reachable only through the ProfileGetProp command and
        /// not as a public method.
        /// </summary>
        void ICommandListened<ProfileGetProp>.OnExecute()
        {
            QEDebug.Log.Info("[UserProfile] Only get profile started.");
            OnlyGetProfile();
        }

        /// <summary>
        /// Reads the JSON at the given path and uploads it. A read or parse error executes finished
        /// and stops here; otherwise the upload runs in async void OnlyPushProfile, which executes
        /// finished itself.
        /// </summary>
        private void OnPushProfile(in STRING filePath)
        {
            QEDebug.Log.Info("[UserProfile] Only push profile started.");

            try
            {
                OnlyPushProfile(JsonSerializer.Deserialize<RemoteProfileInfo>(File.ReadAllText(filePath.Name)));
            }
            catch (Exception ex)
            {
                QEDebug.Log.Error($"[UserProfile] Only push profile Deserialize upload json failed. msg = {ex.Message}");
                m_ProfileSyncFinishedProp.Execute();
                return;
            }
        }

        /// <summary>
        /// Handles the user's answer to a conflict. A MERGE answer is ignored. Any other type
        /// restarts the sync with bAuto false and that type, which skips the first-merge conflict
        /// check.
        /// </summary>
        private void OnProfileConflictSelection(in PROFILE_SELECTION_TYPE type)
        {
            QEDebug.Log.Info($"[UserProfile] OnProfileConflictSelection - {type.eValue}.");

            if (type.eValue == SyncProfileMergeType.MERGE)
            {
                QEDebug.Log.Warning($"[UserProfile] There should not receive the merge value.");
                return;
            }

            GetCloudUserProfile(false, type.eValue);
        }

        /// <summary>
        /// Push-only path that sets no state or result. It only stamps time and platform, then
        /// executes finished whatever the outcome.
        /// </summary>
        private async void OnlyPushProfile(RemoteProfileInfo pushProfile)
        {
            pushProfile.LastSyncTime = UtilTime.GetLoaclTime();
            pushProfile.Platform = "Windows";
            QEDebug.Log.Info($"[UserProfile] Set LastSyncTime = {pushProfile.LastSyncTime}, platform = {pushProfile.Platform}.");

            bool? result = await m_UserProfileCloudAPI.Push(pushProfile);
            if (result == null || !result.Value)
            {
                QEDebug.Log.Warning("[UserProfile] Only push profile Deserialize upload json failed.");
                m_ProfileSyncFinishedProp.Execute();
                return;
            }

            m_ProfileSyncFinishedProp.Execute();
            QEDebug.Log.Info("[UserProfile] Only push profile success.");
        }

        /// <summary>
        /// Download-only export that writes the cloud profile to a timestamped JSON file in the
        /// temp data folder. The finally block executes finished on every path, including failures
        /// and the early return.
        /// </summary>
        private async void OnlyGetProfile()
        {
            try
            {
                GetCloudResult? getResult = await m_UserProfileCloudAPI.Get();

                if (getResult == null || getResult.ProfileInfo == null)
                {
                    QEDebug.Log.Warning("[UserProfile] Only get profile failed.");
                    return;
                }

                string filename = string.Empty;
                // File names have one-second resolution, so two exports within the same second
                // target the same file. The lock keeps their writes from overlapping, and the
                // later one overwrites.
                lock (this)
                {
                    filename = Path.Combine(UtilPath.GetTempDataFolder(), $"UserProfile_{DateTime.Now.ToString("yyyyMMddHHmmss")}.json");

                    string strProfileContent = JsonSerializer.Serialize(getResult.ProfileInfo);
                    File.WriteAllText(filename, strProfileContent);
                }

                QEDebug.Log.Info($"[UserProfile] Only get profile finished - {filename}");
                return;
            }
            catch (Exception ex)
            {
                QEDebug.Log.Error($"[User profile] OnlyGetProfile - msg:{ex.Message}");
            }
            finally
            {
                m_ProfileSyncFinishedProp.Execute();
            }
        }
    }
}
