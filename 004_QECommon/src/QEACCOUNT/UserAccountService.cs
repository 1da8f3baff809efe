/*
 * Runs the account side of the service. It publishes account state, user info, the profile-sync
 * flag and the support flag over its own IPC channel, and it carries out each account command
 * through CloudAPI calls. Every account operation starts with BeginAccountOperate, which lets only
 * one run at a time. It ends with EndAccountOperate, which sets the status back to IDLE and
 * records the outcome in the ePreStatus fields that clients read. Tokens are kept in a profile so
 * AutoLogin can reuse a stored refresh token, and a timer then refreshes the access token. Call
 * Register, then Start, and later Stop and then Unregister, in that order.
 */
using System;
using System.Text;
using System.Text.Json;
using QEIPC;
using ServiceIPC = QECommon.ServiceIPC;
using QECommon;
using QEDebug;
using System.Threading.Tasks;

namespace QEACCOUNT;
/// <summary>
/// The class listens for client connections and handles the three commands that carry no payload
/// (logout, support check, pre-status reset) itself. The other commands are bound to private
/// methods in Register.
/// </summary>
public class UserAccountService : IClientConnectionListener,
                                  ICommandListened<LogoutAccountProp>,
                                  ICommandListened<CheckAccountSupportedProp>,
                                  ICommandListened<ResetPreStatusProp>
{
    /// <summary>
    /// Name passed to m_IPC.Start; clients must open the same name to reach these props and
    /// commands.
    /// </summary>
    private const string IPC_USERACCOUNT_PATH = "QE_USER_ACCOUNT";
    /// <summary>
    /// Supplies the API key checked before any login and raises RemoteConfigRefreshed, which Start
    /// subscribes to.
    /// </summary>
    private readonly QERemoteConfig m_QERemoteConfig;
    /// <summary>
    /// Raised after a login succeeds; the argument is true when AutoLogin did it and false when a
    /// login command did it.
    /// </summary>
    public Action<bool>? OnLoginReady;
    /// <summary>
    /// Raised after a logout command has finished clearing local state.
    /// </summary>
    public Action? OnLoginOut;
    public Action<bool>? OnProfileSyncEnableChanged;
    /// <summary>
    /// Raised at the end of EndAccountOperateWithClearAccount: on logout, on an expired refresh
    /// token, or on HTTP 400 from a refresh.
    /// </summary>
    public Action? ClearLoginInfo;
    // account Properties
    private readonly AcountTokenProf m_AccountTokenProf;    // 保存AccountInfo到Profile
    /// <summary>
    /// Holds the status. eStatus is the running operation; ePreStatus, ePreStatusError and
    /// PreStatusMsg describe the last one that finished or was refused. Get returns a struct copy,
    /// so edits only take effect through UpdateAccountStateInfo.
    /// </summary>
    private readonly AccountStateInfoProp.Service m_AccountStateInfoProp;
    private readonly AccountUserInfoProp.Service m_UserInfoProp;

    // cmd
    private readonly AccountExistsProp.Service m_AccountExistsCmd;
    private readonly RegisterAccountProp.Service m_RegisterAccountCmd;
    private readonly LoginAccountProp.Service m_LoginCmd;
    private readonly LogoutAccountProp.Service m_LogoutCmd;
    private readonly UpdateUserInfoProp.Service m_UpdateUserInfoCmd;
    private readonly ResetPasswordProp.Service m_ResetPasswordCmd;
    private readonly CheckAccountSupportedProp.Service m_CheckAccountSupportedCmd;
    private readonly ResetPreStatusProp.Service m_ResetPreStatusCmd;
    // Profile sync
    private readonly ProfileSyncEnableProp.Service m_ProfileSyncEnableProp;
    /// <summary>
    /// Profile-stored copy of the profile-sync flag that m_ProfileSyncEnableProp publishes.
    /// </summary>
    private readonly ProfileSyncEnbaleProf m_ProfileSyncEnbaleProf;
    private readonly AcountSupportStateProp.Service m_AcountSupportStateProp;
    /// <summary>
    /// Profile-stored support flag as a byte; CheckAccountSupported falls back to it when the cloud
    /// check fails.
    /// </summary>
    private readonly AcountSupportStateProf m_AcountSupportStateProf;

    // IPC
    private readonly ServiceIPC m_IPC;

    // refresh
    private System.Timers.Timer? m_pRefreshTimer = null;

    // cloud api;
    private readonly CloudAPI m_CloudApi;
    /// <summary>
    /// Only creates objects; nothing is bound to IPC or the profile until Register runs.
    /// </summary>
    public UserAccountService(QERemoteConfig remoteConfig)
    {
        m_QERemoteConfig = remoteConfig;
        m_AccountTokenProf = new AcountTokenProf();
        m_AccountStateInfoProp = new AccountStateInfoProp.Service();
        m_UserInfoProp = new AccountUserInfoProp.Service();
        m_AccountExistsCmd = new AccountExistsProp.Service();
        m_RegisterAccountCmd = new RegisterAccountProp.Service();
        m_LoginCmd = new LoginAccountProp.Service();
        m_LogoutCmd = new LogoutAccountProp.Service();
        m_UpdateUserInfoCmd = new UpdateUserInfoProp.Service();
        m_ResetPasswordCmd = new ResetPasswordProp.Service();
        m_CheckAccountSupportedCmd = new CheckAccountSupportedProp.Service();
        m_ResetPreStatusCmd = new ResetPreStatusProp.Service();
        m_ProfileSyncEnableProp = new ProfileSyncEnableProp.Service();
        m_ProfileSyncEnbaleProf = new ProfileSyncEnbaleProf();
        m_AcountSupportStateProp = new AcountSupportStateProp.Service();
        m_AcountSupportStateProf = new AcountSupportStateProf();

        m_IPC = new ServiceIPC();

        m_CloudApi = new CloudAPI(remoteConfig);
    }

    /// <summary>
    /// Checks at finalization that Stop ran: IPC is stopped and the timer is cleared (Stop clears
    /// it through ClearCurLoginState).
    /// </summary>
    ~UserAccountService()
    {
        QE.Verify(!m_IPC.IsStarted());
        QE.Verify(m_pRefreshTimer == null);
    }

    /// <summary>
    /// Binds each prop and command to m_IPC, and the persisted values to the profile. It must run
    /// before Start, because it verifies IPC is not started yet. Defaults are empty token and
    /// state, profile sync false and support byte 1. It returns true on every path.
    /// </summary>
    public bool Register(IProfile profile, QEIPC.Service ipcService)
    {
        QE.Verify(ipcService != null);
        QE.Verify(!m_IPC.IsStarted());

        m_AccountTokenProf.Register(profile, default(ACCOUNT_TOKEN_INFO));    // 保存AccountInfo到Profile
        m_AccountStateInfoProp.Register(m_IPC, null, default(ACCOUNT_STATE_INFO));    // 推送/接收accountStateInfo
        m_UserInfoProp.Register(m_IPC, null, default(ACCOUNT_USER_INFO));                // 推送/接收userinfo

        m_AccountExistsCmd.Register(m_IPC, OnCheckAccountExistsCmd);
        m_RegisterAccountCmd.Register(m_IPC, OnRegisterAccountCmd);
        m_LoginCmd.Register(m_IPC, OnLoginCmd);
        m_UpdateUserInfoCmd.Register(m_IPC, OnUpdateUserInfoCmd);
        m_ResetPasswordCmd.Register(m_IPC, OnResetPasswordCmd);
        // These commands take no payload, so the instance itself is the listener and its explicit
        // OnExecute implementations run.
        m_LogoutCmd.Register(m_IPC, (ICommandListened<LogoutAccountProp>)this);
        m_CheckAccountSupportedCmd.Register(m_IPC, (ICommandListened<CheckAccountSupportedProp>)this);
        m_ResetPreStatusCmd.Register(m_IPC, (ICommandListened<ResetPreStatusProp>)this);

        m_ProfileSyncEnbaleProf.Register(profile, false);
        m_ProfileSyncEnableProp.Register(m_IPC, null, OnProfileSyncEnableListener, false);
        m_AcountSupportStateProp.Register(m_IPC, null, (byte)1);
        m_AcountSupportStateProf.Register(profile, (byte)1);
        return true;
    }

    /// <summary>
    /// Releases the bindings made in Register; it does not stop IPC, so Stop is expected to run
    /// first.
    /// </summary>
    public void Unregister(QEIPC.Service ipcService)
    {
        QE.Verify(ipcService != null);

        m_AcountSupportStateProf.Unregister();
        m_AcountSupportStateProp.Unregister(m_IPC);
        m_ProfileSyncEnableProp.Unregister(m_IPC);
        m_ProfileSyncEnbaleProf.Unregister();

        m_AccountTokenProf.Unregister();    // 保存AccountInfo到Profile
        m_AccountStateInfoProp.Unregister(m_IPC);    // 推送/接收accountStateInfo
        m_UserInfoProp.Unregister(m_IPC);                // 推送/接收userinfo

        m_AccountExistsCmd.Unregister(m_IPC);
        m_RegisterAccountCmd.Unregister(m_IPC);
        m_LoginCmd.Unregister(m_IPC);
        m_UpdateUserInfoCmd.Unregister(m_IPC);
        m_ResetPasswordCmd.Unregister(m_IPC);
        m_LogoutCmd.Unregister(m_IPC);
        m_CheckAccountSupportedCmd.Unregister(m_IPC);
        m_ResetPreStatusCmd.Unregister(m_IPC);
    }

    /// <summary>
    /// Opens IPC under IPC_USERACCOUNT_PATH and returns false without binding anything if that
    /// fails. Once open, it listens for client connections and remote-config refreshes, which both
    /// lead to auto login. It then publishes the stored support flag so clients see the last known
    /// value before any check runs.
    /// </summary>
    public bool Start(QEIPC.Service ipcService)
    {
        QE.Verify(!m_IPC.IsStarted());
        if (!m_IPC.Start(ipcService, IPC_USERACCOUNT_PATH))
        {
            Log.Error("control ipc start failed. " + IPC_USERACCOUNT_PATH);
            return false;
        }

        ipcService.BindClientConnectionListener(this);
        m_QERemoteConfig.RemoteConfigRefreshed += OnRemoteConfigRefreshed;

        m_AcountSupportStateProp.Notify(m_AcountSupportStateProf.Get());
        return true;
    }

    /// <summary>
    /// Does nothing unless IPC is started, so a second call is harmless. It clears the published
    /// login state but leaves the stored token in the profile, so a later Start can auto login
    /// again.
    /// </summary>
    public void Stop(QEIPC.Service ipcService)
    {
        if (m_IPC.IsStarted())
        {
            ClearCurLoginState();
            m_QERemoteConfig.RemoteConfigRefreshed -= OnRemoteConfigRefreshed;

            ipcService.UnbindClientConnectionListener(this);

            m_IPC.Stop();
        }
    }

    /// <summary>
    /// Restores a session from the stored refresh token. The token and API-key checks come before
    /// BeginAccountOperate, so missing data only logs and leaves the status alone. The expiry check
    /// comes after it and ends the operation by clearing the account.
    /// </summary>
    private void AutoLogin()
    {
        Log.Info("begin autologin");
        ACCOUNT_TOKEN_INFO tokenInfo = m_AccountTokenProf.Get();
        if (string.IsNullOrWhiteSpace(tokenInfo.RefreshToken))
        {
            Log.Info("stop autoLogin: refresh token is null");
            return;
        }

        if (string.IsNullOrWhiteSpace(m_QERemoteConfig.UserAccount.ApiInfo.Key))
        {
            Log.Info("Stop auto login by RemoteConfig get ApiKey error");
            return;
        }

        if (!BeginAccountOperate(AccountStatus.AUTO_LOGGING))
        {
            return;
        }
        // Example: LastRefreshTime 1000 and now 1500 give 500; with RefreshExpires 400 the token
        // counts as expired and the stored tokens are cleared. A negative result is treated as
        // expired too.
        long outTime = DateTimeOffset.Now.ToUnixTimeSeconds() - tokenInfo.LastRefreshTime;
        if (outTime < 0 || outTime > tokenInfo.RefreshExpires)
        {
            Log.Info("stop autoLogin: refresh token is timeout. " + tokenInfo.Account);
            EndAccountOperateWithClearAccount(AccountError.REFRESH_TOKEN_TIMEOUT, "refresh token is timeout");
            return;
        }

        RefreshToken(true).ContinueWith(async t =>
        {
            CloudAPI.CLOUD_RES cloudRes = t.Result;
            if (!cloudRes.bSuccess)
            {
                // A 400 from the refresh call clears the account. Any other failure, such as a
                // timeout or network error, ends AUTO_LOGGING with that error and keeps the token
                // for a later attempt.
                if (cloudRes.statusCode == 400)
                {
                    EndAccountOperateWithClearAccount(AccountError.HTTP_SERVER_RES_ERROR, cloudRes.exceptionMsg);
                }
                else
                {
                    EndAccountOperate(cloudRes);
                }
                return;
            }

            // Read again because RefreshToken has just stored the new CustomerId and AccessToken.
            ACCOUNT_TOKEN_INFO tokenInfo = m_AccountTokenProf.Get();
            (CloudAPI.CLOUD_RES userInfoCloudRes, CloudAPI.GET_CUSTOMERINFO_RES profileInfo) = await GetCustomerInfo(tokenInfo.CustomerId, tokenInfo.AccessToken);
            if (!userInfoCloudRes.bSuccess)
            {
                EndAccountOperate(userInfoCloudRes);
                return;
            }

            // Account comes from the server's email. eStatus is still AUTO_LOGGING here;
            // EndAccountOperate moves it into ePreStatus.
            ACCOUNT_STATE_INFO curStateInfo = m_AccountStateInfoProp.Get();
            curStateInfo.Account = profileInfo.Email;
            curStateInfo.bLoggedIn = true;
            curStateInfo.bExists = true;
            curStateInfo.bActivated = true;
            EndAccountOperate(cloudRes, curStateInfo);

            // Started after the tokens are stored; StartRefreshTimer checks the new refresh token
            // and AccessExpires > 60.
            StartRefreshTimer();

            OnLoginReady?.Invoke(true);
        });
    }

    /// <summary>
    /// Creates a repeating timer (System.Timers.Timer repeats by default) whose interval is
    /// AccessExpires seconds in milliseconds: 3600 gives 3,600,000 ms. The interval stays at the
    /// value read here even after later refreshes.
    /// </summary>
    private void StartRefreshTimer()
    {
        ACCOUNT_TOKEN_INFO tokenInfo = m_AccountTokenProf.Get();
        QE.Verify(m_pRefreshTimer == null, "refresh timer is running");
        QE.Verify(!string.IsNullOrWhiteSpace(tokenInfo.RefreshToken), "refresh token is null");
        QE.Verify(tokenInfo.AccessExpires > 60, "AccessExpires <= 60");

        Log.Info("User account StartRefreshTimer");

        System.Timers.Timer timerTemp = new((tokenInfo.AccessExpires * 1000));
        timerTemp.Elapsed += async (object? sender, System.Timers.ElapsedEventArgs e) =>
        {
            // A tick that finds another operation running does nothing, and the next tick tries
            // again.
            if (!BeginAccountOperate(AccountStatus.REFRESHING))
            {
                return;
            }

            ACCOUNT_TOKEN_INFO tokenInfo = m_AccountTokenProf.Get();

            long outTime = DateTimeOffset.Now.ToUnixTimeSeconds() - tokenInfo.LastRefreshTime;
            if (outTime < 0 || outTime > tokenInfo.RefreshExpires)
            {
                Log.Info("StartRefreshTimer: refresh token is timeout. " + tokenInfo.Account);
                EndAccountOperateWithClearAccount(AccountError.REFRESH_TOKEN_TIMEOUT, "refresh token is timeout");
                return;
            }

            var cloudRes = await RefreshToken(false);
            var curStateInfo = m_AccountStateInfoProp.Get();
            // Only HTTP 400 ends the session. Any other failure ends REFRESHING with its error
            // while bLoggedIn stays true, so the next tick retries.
            if (!cloudRes.bSuccess && cloudRes.statusCode == 400)
            {
                Log.Warning("Refresh time task ret bad request.");
                // login token is timeout.
                EndAccountOperateWithClearAccount(AccountError.HTTP_SERVER_RES_ERROR, cloudRes.exceptionMsg);
                return;
            }

            EndAccountOperate(cloudRes, curStateInfo);
        };

        timerTemp.Start();
        m_pRefreshTimer = timerTemp;
    }

    /// <summary>
    /// Returns at once when no timer exists, so the Stop, logout and clear paths can all call it.
    /// </summary>
    private void StopRefreshTimer()
    {
        if (m_pRefreshTimer == null)
        {
            return;
        }

        m_pRefreshTimer.Stop();
        m_pRefreshTimer = null;
        Log.Info("User account StopRefreshTimer");
    }

    /// <summary>
    /// Wraps the cloud call. On success it copies the names, country, customer id and number, and
    /// subscription flag into the published user info. It returns both results so the caller
    /// decides whether the operation failed.
    /// </summary>
    private async Task<(CloudAPI.CLOUD_RES, CloudAPI.GET_CUSTOMERINFO_RES)> GetCustomerInfo(string customerId, string accessToken)
    {
        (CloudAPI.CLOUD_RES customerCloudRes, CloudAPI.GET_CUSTOMERINFO_RES profileInfo) = await m_CloudApi.GetCustomerInfo(customerId, accessToken);
        if (customerCloudRes.bSuccess)
        {
            Log.Info("update userInfoProp");
            // notify userInfo
            ACCOUNT_USER_INFO userInfo = m_UserInfoProp.Get();
            userInfo.bSubscribe = profileInfo.bAddToEmailList;
            userInfo.FirstName = profileInfo.FirstName;
            userInfo.LastName = profileInfo.LastName;
            userInfo.CountryCode = profileInfo.CountryCode;
            userInfo.CustomerId = profileInfo.CustomerId;
            userInfo.CustomerNo = profileInfo.CustomerNo;
            UpdateAccountUserInfo(userInfo);
        }

        return (customerCloudRes, profileInfo);
    }

    /// <summary>
    /// Sends the stored refresh token. On success it replaces every token field and the refresh
    /// time, then persists them. bAutoLogin marks a call made before the state shows logged in.
    /// </summary>
    private async Task<CloudAPI.CLOUD_RES> RefreshToken(bool bAutoLogin)
    {
        (CloudAPI.CLOUD_RES refreshCloudRes, CloudAPI.REFRESH_TOKEN_RES refreshInfo) = await m_CloudApi.RefreshToken(m_AccountTokenProf.Get().RefreshToken);

        ACCOUNT_TOKEN_INFO tokenInfo = m_AccountTokenProf.Get();
        // A timer refresh whose answer arrives after a logout has cleared the state and the
        // refresh token returns without storing anything. Otherwise the logged-out account would
        // get tokens back.
        if (!bAutoLogin && !m_AccountStateInfoProp.Get().bLoggedIn && string.IsNullOrEmpty(tokenInfo.RefreshToken))
        {
            Log.Info("Refresh token response ignor by logout");
            return refreshCloudRes;
        }

        if (refreshCloudRes.bSuccess)
        {
            tokenInfo.CustomerId = refreshInfo.CustomerId;
            tokenInfo.AccessToken = refreshInfo.AccessToken;
            tokenInfo.AccessExpires = refreshInfo.ExpiresIn;
            tokenInfo.RefreshToken = refreshInfo.RefreshToken;
            tokenInfo.RefreshExpires = refreshInfo.RefreshTokenExpiresIn;
            tokenInfo.LastRefreshTime = UtilTime.GetLoaclTime();

            m_AccountTokenProf.Set(tokenInfo);
        }

        return refreshCloudRes;
    }

    /// <summary>
    /// Resets the published login state and user info but keeps bAccountSupported. Stored tokens
    /// stay in the profile.
    /// </summary>
    private void ClearCurLoginState()
    {
        Log.Info("ClearCurLoginState");

        StopRefreshTimer();

        UpdateAccountUserInfo(default(ACCOUNT_USER_INFO));

        // clear cur, keep old.
        ACCOUNT_STATE_INFO curStateInfo = default(ACCOUNT_STATE_INFO);
        curStateInfo.bAccountSupported = m_AccountStateInfoProp.Get().bAccountSupported;
        UpdateAccountStateInfo(curStateInfo);
    }

    /// <summary>
    /// Wipes the stored tokens but keeps the Account name in the profile.
    /// </summary>
    private void ClearTokenInfo()
    {
        Log.Info("ClearTokenInfo");
        StopRefreshTimer();

        ACCOUNT_TOKEN_INFO tokenInfo = default(ACCOUNT_TOKEN_INFO);
        tokenInfo.Account = m_AccountTokenProf.Get().Account;
        m_AccountTokenProf.Set(tokenInfo);
    }

    /// <summary>
    /// Stores the flag and then raises OnProfileSyncEnableChanged, all under the lock that
    /// IsProfileSyncEnable also takes.
    /// </summary>
    private void OnProfileSyncEnableListener(in bool bProfileEnable)
    {
        lock (this)
        {
            m_ProfileSyncEnbaleProf.Set(bProfileEnable);
            OnProfileSyncEnableChanged?.Invoke(bProfileEnable);
        }
    }

    public bool IsProfileSyncEnable()
    {
        lock (this)
        {
            return m_ProfileSyncEnbaleProf.Get();
        }
    }

    public bool IsLoginState()
    {
        lock (this)
        {
            return m_AccountStateInfoProp.Get().bLoggedIn;
        }
    }

    /// <summary>
    /// Publishes the stored flag to IPC clients without raising OnProfileSyncEnableChanged.
    /// </summary>
    public void InitProfileSyncEnable()
    {
        m_ProfileSyncEnableProp.Notify(m_ProfileSyncEnbaleProf.Get());
    }

    // operate with state
    private bool BeginAccountOperate(AccountStatus eStatus)
    {
        // The check and the status write share one lock, so two commands racing cannot both get
        // true. A new operation is allowed only while the status is IDLE or LOGGING_OUT, and
        // LOGGING is also refused once logged in. A refusal leaves eStatus as it is and records
        // the refused status with ACCOUNT_OPERATE_ERROR; for example, LOGGING during REFRESHING
        // gives ePreStatus LOGGING. The state is published either way.
        lock (this)
        {
            ACCOUNT_STATE_INFO curStateInfo = m_AccountStateInfoProp.Get();
            Log.Info($"begin account operate, curStatus:{curStateInfo.eStatus} status:{eStatus}, account:{curStateInfo.Account}");

            // IDLE marks the end of an operation and can never be started as one.
            QE.Verify(eStatus != AccountStatus.IDLE, $"eStatus == AccountStatus.Idle, in status={eStatus}");

            bool ret;
            if (curStateInfo.eStatus != AccountStatus.IDLE && curStateInfo.eStatus != AccountStatus.LOGGING_OUT)
            {
                curStateInfo.ePreStatus = eStatus;
                curStateInfo.ePreStatusError = AccountError.ACCOUNT_OPERATE_ERROR;
                curStateInfo.PreStatusMsg = $"begin operate error, curStatus:{curStateInfo.eStatus}, status:{eStatus}";
                ret = false;
            }
            else if (eStatus == AccountStatus.LOGGING && curStateInfo.bLoggedIn)
            {
                curStateInfo.ePreStatus = eStatus;
                curStateInfo.ePreStatusError = AccountError.ACCOUNT_OPERATE_ERROR;
                curStateInfo.PreStatusMsg = "begin Logging operate error by is already login";
                ret = false;
            }
            else
            {
                // On acceptance the previous result is cleared, so clients do not read an old
                // error while the new operation runs.
                curStateInfo.eStatus = eStatus;
                curStateInfo.ePreStatus = AccountStatus.IDLE;
                curStateInfo.PreStatusMsg = string.Empty;
                curStateInfo.ePreStatusError = AccountError.NO_ERROR;
                ret = true;
            }

            UpdateAccountStateInfo(curStateInfo);

            Log.Info($"begin account operate compeleted, status:{eStatus} ret:{ret} PreStatusMsg:{curStateInfo.PreStatusMsg}");
            return ret;
        }
    }

    /// <summary>
    /// Maps a cloud result to an error. A business error gives HTTP_SERVER_RES_ERROR with the
    /// server message. Otherwise status 408 gives HTTP_TIMEOUT and any other failure gives
    /// HTTP_NET_RES_ERROR with the exception text. Success gives NO_ERROR with an empty message.
    /// </summary>
    private void EndAccountOperate(CloudAPI.CLOUD_RES cloudRes, ACCOUNT_STATE_INFO? pStateInfo = null)
    {
        Log.Info($"EndAccountOperate cloudRes, bSuccess:{cloudRes.bSuccess}, bBusinessError:{cloudRes.bBusinessError}");
        AccountError eAccountError = AccountError.NO_ERROR;
        string errMsg = "";
        if (!cloudRes.bSuccess)
        {
            if (cloudRes.bBusinessError)
            {
                eAccountError = AccountError.HTTP_SERVER_RES_ERROR;
                errMsg = cloudRes.businessErrorMsg;
            }
            else
            {
                eAccountError = (cloudRes.statusCode == 408) ? AccountError.HTTP_TIMEOUT : AccountError.HTTP_NET_RES_ERROR;
                errMsg = cloudRes.exceptionMsg;
            }
        }

        EndAccountOperate(eAccountError, errMsg, pStateInfo);
    }

    /// <summary>
    /// Closes an operation that BeginAccountOperate accepted. The status must not be IDLE; the
    /// running status moves to ePreStatus and eStatus returns to IDLE. pStateInfo lets a caller
    /// publish its own edits in the same update; without it the current state is read.
    /// </summary>
    private void EndAccountOperate(AccountError eError, string? pErrorMsg = null, ACCOUNT_STATE_INFO? pStateInfo = null)
    {
        ACCOUNT_STATE_INFO curStateInfo = pStateInfo != null ? pStateInfo.Value : m_AccountStateInfoProp.Get();
        QE.Verify(curStateInfo.eStatus != AccountStatus.IDLE, "curStatus is AccountStatus.Idle");
        curStateInfo.ePreStatus = curStateInfo.eStatus;
        curStateInfo.eStatus = AccountStatus.IDLE;
        curStateInfo.ePreStatusError = eError;
        curStateInfo.PreStatusMsg = pErrorMsg == null ? "" : pErrorMsg;

        Log.Info("end account operate, stateInfo:" + JsonSerializer.Serialize(curStateInfo));
        UpdateAccountStateInfo(curStateInfo);
    }

    /// <summary>
    /// Ends the session completely. It keeps only the running status (so EndAccountOperate's
    /// non-IDLE check holds and ePreStatus names the operation) and the support flag. It then
    /// clears the tokens except the account name, the user info, and the profile-sync flag in both
    /// published and stored form, and raises ClearLoginInfo.
    /// </summary>
    private void EndAccountOperateWithClearAccount(AccountError eError, string? pErrorMsg = null)
    {
        ACCOUNT_STATE_INFO curStateInfo = m_AccountStateInfoProp.Get();

        ACCOUNT_STATE_INFO stateInfo = default(ACCOUNT_STATE_INFO);
        stateInfo.eStatus = curStateInfo.eStatus;
        stateInfo.bAccountSupported = curStateInfo.bAccountSupported;

        ClearTokenInfo();

        UpdateAccountUserInfo(default(ACCOUNT_USER_INFO)); // clear to default value.

        EndAccountOperate(eError, pErrorMsg, stateInfo);

        m_ProfileSyncEnableProp.Notify(false);
        m_ProfileSyncEnbaleProf.Set(false);

        ClearLoginInfo?.Invoke();
    }

    /// <summary>
    /// Stores the value as current and then publishes it; every state change in this class goes
    /// through this method.
    /// </summary>
    private void UpdateAccountStateInfo(ACCOUNT_STATE_INFO stateInfo)
    {
        m_AccountStateInfoProp.UpdateBuffer(stateInfo);
        m_AccountStateInfoProp.Notify(stateInfo);
    }

    private void UpdateAccountUserInfo(ACCOUNT_USER_INFO accountUserInfo)
    {
        m_UserInfoProp.UpdateBuffer(accountUserInfo);
        m_UserInfoProp.Notify(accountUserInfo);
        Log.Info("update userInfo:" + JsonSerializer.Serialize(accountUserInfo));
    }

    /// <summary>
    /// The in parameter is copied because in parameters cannot be captured by a lambda. The flow
    /// checks existence, then registers, then stores the new customer id and number.
    /// </summary>
    protected void OnRegisterAccountCmd(in ACCOUNT_REGISTRATION_INFO info)
    {
        if (!BeginAccountOperate(AccountStatus.REGISTERING))
        {
            return;
        }

        ACCOUNT_REGISTRATION_INFO registerInfo = info;
        m_CloudApi.CheckAccountExistence(registerInfo.Account).ContinueWith(async t =>
        {
            (CloudAPI.CLOUD_RES cloudRes, CloudAPI.CHECK_ACCOUNT_EXISTENCE_RES checkRes) = t.Result;

            ACCOUNT_STATE_INFO stateInfo = m_AccountStateInfoProp.Get();
            stateInfo.Account = registerInfo.Account;
            // When the check fails, both flags are set false instead of being read from its
            // result.
            stateInfo.bExists = cloudRes.bSuccess ? checkRes.bAccountExists : false;
            stateInfo.bActivated = cloudRes.bSuccess ? checkRes.bAccountActiated : false;
            if (!cloudRes.bSuccess)
            {
                EndAccountOperate(cloudRes);
                return;
            }

            if (checkRes.bAccountExists)
            {
                EndAccountOperate(AccountError.REGISTER_ACCOUNT_EXISTS, "Account has been registered", stateInfo);
                return;
            }

            CloudAPI.REGISTER_CUSTOMER_REQ customerRegisterInfo = default(CloudAPI.REGISTER_CUSTOMER_REQ);
            customerRegisterInfo.Customer = new CloudAPI.CUSTOMER_INFO
            {
                EmailAddress = registerInfo.Account,
                ContryCode = registerInfo.CountryCode,
                FirstName = registerInfo.FirstName,
                LastName = registerInfo.LastName,
                bSubscribe = registerInfo.bSubscribe
            };
            customerRegisterInfo.Password = registerInfo.Password;
            (CloudAPI.CLOUD_RES registerCloudRes, CloudAPI.REGISTER_CUSTOMER_RES customerRegisterRes) = await m_CloudApi.RegisterCustomer(customerRegisterInfo);
            if (registerCloudRes.bSuccess)
            {
                // update userInfo
                ACCOUNT_USER_INFO userInfo = m_UserInfoProp.Get();
                userInfo.CustomerId = customerRegisterRes.CustomerId;
                userInfo.CustomerNo = customerRegisterRes.CustomerNo;
                UpdateAccountUserInfo(userInfo);
            }

            // bExists becomes true only when registration succeeds and returns a non-empty
            // CustomerId.
            stateInfo.bExists = registerCloudRes.bSuccess && !string.IsNullOrEmpty(customerRegisterRes.CustomerId);
            EndAccountOperate(registerCloudRes, stateInfo);
        });
    }

    /// <summary>
    /// The account must not be blank. If the cloud call fails, Account and the flags in the state
    /// are left unchanged and only the error is recorded.
    /// </summary>
    protected void OnCheckAccountExistsCmd(in ACCOUNT_DATA value)
    {
        string account = value.Account;
        QE.Verify(!string.IsNullOrWhiteSpace(account), "account is null");

        if (!BeginAccountOperate(AccountStatus.CHECK_ACCOUNT_EXISTS))
        {
            return;
        }

        m_CloudApi.CheckAccountExistence(account).ContinueWith(t =>
        {
            (var cloudRes, var checkRes) = t.Result;

            var stateInfo = m_AccountStateInfoProp.Get();
            if (cloudRes.bSuccess)
            {
                stateInfo.Account = account;
                stateInfo.bExists = checkRes.bAccountExists;
                stateInfo.bActivated = checkRes.bAccountActiated;
            }

            EndAccountOperate(cloudRes, stateInfo);
        });
    }

    /// <summary>
    /// Async methods cannot take in parameters, so the value is passed by copy to an async void
    /// method.
    /// </summary>
    protected void OnLoginCmd(in ACCOUNT_LOGIN_INFO value)
    {
        OnLoginCmdAsync(value);
    }

    /// <summary>
    /// login by application, clear pre operate log.
    /// </summary>
    private async void OnLoginCmdAsync(ACCOUNT_LOGIN_INFO value)
    {
        if (!BeginAccountOperate(AccountStatus.LOGGING))
        {
            return;
        }

        // The status is already LOGGING here, so a failed config refresh must end the operation
        // with API_KEY_EMPTY_ERROR.
        if (string.IsNullOrWhiteSpace(m_QERemoteConfig.UserAccount.ApiInfo.Key))
        {
            Log.Info("User account api key is empty, try to refersh remote config to get api key.");
            bool bResult = await m_QERemoteConfig.TryGetRemoteConfig(false);
            if (!bResult)
            {
                Log.Warning("Try to refresh remote config failed, caused login failed.");
                EndAccountOperate(AccountError.API_KEY_EMPTY_ERROR);
                return;
            }
        }
        LoginAccount(value);
    }

    /// <summary>
    /// Checks existence, logs in, fetches customer info, stores the tokens, starts the timer, ends
    /// the operation and raises OnLoginReady(false). Any failed step ends LOGGING with that step's
    /// error before tokens are stored.
    /// </summary>
    private void LoginAccount(in ACCOUNT_LOGIN_INFO value)
    {
        ACCOUNT_LOGIN_INFO loginInfo = value;
        QE.Verify(!string.IsNullOrWhiteSpace(loginInfo.Account));
        QE.Verify(!string.IsNullOrWhiteSpace(loginInfo.Password));
        m_CloudApi.CheckAccountExistence(loginInfo.Account).ContinueWith(async t =>
        {
            (CloudAPI.CLOUD_RES cloudRes, CloudAPI.CHECK_ACCOUNT_EXISTENCE_RES checkRes) = t.Result;

            ACCOUNT_STATE_INFO stateInfo = m_AccountStateInfoProp.Get();
            stateInfo.Account = loginInfo.Account;
            stateInfo.bExists = cloudRes.bSuccess ? checkRes.bAccountExists : false;
            stateInfo.bActivated = cloudRes.bSuccess ? checkRes.bAccountActiated : false;
            if (!cloudRes.bSuccess)
            {
                EndAccountOperate(cloudRes, stateInfo);
                return;
            }

            // The account must exist and be activated: a missing account gives
            // LOGIN_ACCOUNT_UNEXISTS, and one that exists but is not activated gives
            // LOGIN_ACCOUNT_UNACTIVATED.
            if (!checkRes.bAccountExists || !checkRes.bAccountActiated)
            {
                AccountError eError;
                if (!checkRes.bAccountExists)
                {
                    eError = AccountError.LOGIN_ACCOUNT_UNEXISTS;
                }
                else if (!checkRes.bAccountActiated)
                {
                    eError = AccountError.LOGIN_ACCOUNT_UNACTIVATED;
                }
                else
                {
                    eError = AccountError.LOGIN_ACCOUNT_PASSWORD_ERROR;
                }
                EndAccountOperate(eError, $"logging error by account unexits or unActivated, account={loginInfo.Account}, exists={checkRes.bAccountExists}, actived={checkRes.bAccountActiated}", stateInfo);
                return;
            }

            (CloudAPI.CLOUD_RES loginCloudRes, CloudAPI.LOGIN_TOKEN_RES loginRes) = await m_CloudApi.Login(loginInfo.Account, loginInfo.Password);
            if (!loginCloudRes.bSuccess)
            {
                EndAccountOperate(loginCloudRes);
                return;
            }

            (CloudAPI.CLOUD_RES customerCloudRes, CloudAPI.GET_CUSTOMERINFO_RES profileInfo) = await GetCustomerInfo(loginRes.CustomerId, loginRes.AccessToken);
            if (!customerCloudRes.bSuccess)
            {
                EndAccountOperate(customerCloudRes);
                return;
            }

            // update token info
            ACCOUNT_TOKEN_INFO tokenInfo = m_AccountTokenProf.Get();
            // The stored Account is the server's email, while the state's Account keeps the name
            // typed at login.
            tokenInfo.Account = profileInfo.Email;
            tokenInfo.CustomerId = loginRes.CustomerId;
            tokenInfo.RefreshToken = loginRes.RefreshToken;
            tokenInfo.AccessToken = loginRes.AccessToken;
            tokenInfo.LastRefreshTime = UtilTime.GetLoaclTime();
            // The expiry strings parse to seconds, and a failed parse leaves 0: "3600" gives 3600
            // and "" gives 0, which StartRefreshTimer's > 60 check rejects.
            long.TryParse(loginRes.ExpiresIn, out tokenInfo.AccessExpires);
            long.TryParse(loginRes.RefreshTokenExpiresIn, out tokenInfo.RefreshExpires);
            m_AccountTokenProf.Set(tokenInfo);

            // Set on the local copy; EndAccountOperate publishes it, after the timer has started.
            stateInfo.bLoggedIn = true;
            StartRefreshTimer();

            EndAccountOperate(customerCloudRes, stateInfo);

            OnLoginReady?.Invoke(false);
        });
    }

    /// <summary>
    /// Uses the stored CustomerId and AccessToken, read before BeginAccountOperate. On success only
    /// the names and the subscription flag are updated, and the operation ends with the current
    /// state.
    /// </summary>
    protected void OnUpdateUserInfoCmd(in UPDATE_USER_INFO userInfo)
    {
        CloudAPI.UPDATE_CUSTOMER_REQ request = new CloudAPI.UPDATE_CUSTOMER_REQ
        {
            FirstName = userInfo.FirstName,
            LastName = userInfo.LastName,
            bSubscribe = userInfo.bSubscribe
        };

        ACCOUNT_TOKEN_INFO tokenInfo = m_AccountTokenProf.Get();
        if (!BeginAccountOperate(AccountStatus.UPDATING))
        {
            return;
        }

        m_CloudApi.UpdateCustomer(tokenInfo.CustomerId, tokenInfo.AccessToken, request).ContinueWith(t =>
        {
            (CloudAPI.CLOUD_RES cloudRes, CloudAPI.GET_CUSTOMERINFO_RES profileInfo) = t.Result;
            if (cloudRes.bSuccess)
            {
                // update profile
                ACCOUNT_USER_INFO curUserInfo = m_UserInfoProp.Get();
                curUserInfo.bSubscribe = profileInfo.bAddToEmailList;
                curUserInfo.FirstName = profileInfo.FirstName;
                curUserInfo.LastName = profileInfo.LastName;
                UpdateAccountUserInfo(curUserInfo);
            }

            EndAccountOperate(cloudRes);
        });
    }

    /// <summary>
    /// Password reset only needs the account to exist, not to be activated; the reset call's result
    /// closes the operation.
    /// </summary>
    protected void OnResetPasswordCmd(in ACCOUNT_DATA value)
    {
        QE.Verify(!string.IsNullOrWhiteSpace(value.Account), "account is null");

        string account = value.Account;

        if (!BeginAccountOperate(AccountStatus.RESETTING_PASSWORD))
        {
            return;
        }

        m_CloudApi.CheckAccountExistence(account).ContinueWith(async t =>
        {
            (CloudAPI.CLOUD_RES cloudRes, CloudAPI.CHECK_ACCOUNT_EXISTENCE_RES checkRes) = t.Result;
            ACCOUNT_STATE_INFO stateInfo = m_AccountStateInfoProp.Get();
            stateInfo.Account = account;
            stateInfo.bExists = cloudRes.bSuccess ? checkRes.bAccountExists : false;
            stateInfo.bActivated = cloudRes.bSuccess ? checkRes.bAccountActiated : false;
            if (!cloudRes.bSuccess)
            {
                EndAccountOperate(cloudRes, stateInfo);
                return;
            }

            if (!checkRes.bAccountExists)
            {
                EndAccountOperate(AccountError.RESET_PASSWORD_ACCOUNT_ERROR, "reset account error by account not exists, account:" + account, stateInfo);
                return;
            }

            var resetRes = await m_CloudApi.ResetPassword(account);
            EndAccountOperate(resetRes, stateInfo);
        });
    }

    /// <summary>
    /// If the operation is refused, the handler is called with false at once. Otherwise the value
    /// starts from the stored byte and is replaced, stored and published only on success, so a
    /// failed check reports the last known value. The handler runs after EndAccountOperate.
    /// </summary>
    protected void CheckAccountSupported(System.Action<bool>? pCompeleHandler = null)
    {
        if (!BeginAccountOperate(AccountStatus.CHECK_ACCOUNT_SUPPORTED))
        {
            pCompeleHandler?.Invoke(false);
            return;
        }

        m_CloudApi.CheckAccountSupported().ContinueWith(t =>
        {
            (CloudAPI.CLOUD_RES cloudRes, CloudAPI.CHECK_ACCOUNT_SUPPORTED_RES checkRes) = t.Result;

            ACCOUNT_STATE_INFO cur_state_info = m_AccountStateInfoProp.Get();
            cur_state_info.bAccountSupported = BYTE.Convert(m_AcountSupportStateProf.Get());
            if (cloudRes.bSuccess)
            {
                cur_state_info.bAccountSupported = checkRes.bAccountSupported;

                m_AcountSupportStateProf.Set(BYTE.Convert(cur_state_info.bAccountSupported));
                m_AcountSupportStateProp.Notify(BYTE.Convert(cur_state_info.bAccountSupported));
            }

            EndAccountOperate(cloudRes, cur_state_info);
            pCompeleHandler?.Invoke(cur_state_info.bAccountSupported);
        });
    }

    /// <summary>
    /// Does nothing but log a warning when not logged in. The cloud logout runs in the background
    /// and its result is only logged; local state is cleared at once, whatever the server answers.
    /// </summary>
    void ICommandListened<LogoutAccountProp>.OnExecute()
    {
        Log.Info("LogoutAccount Cmd");
        // logout By application
        if (!m_AccountStateInfoProp.Get().bLoggedIn)
        {
            Log.Warning("account is not logged in");
            return;
        }

        ACCOUNT_TOKEN_INFO tokenInfo = m_AccountTokenProf.Get();
        QE.Verify(!string.IsNullOrWhiteSpace(tokenInfo.RefreshToken), "refresh token is null");

        BeginAccountOperate(AccountStatus.LOGGING_OUT);
        m_CloudApi.Logout(tokenInfo.RefreshToken, tokenInfo.AccessToken).ContinueWith(t =>
        {
            (CloudAPI.CLOUD_RES cloudRes, CloudAPI.LOGOUT_RES logoutRes) = t.Result;
            Log.Info($"Logout response, ret={cloudRes.bSuccess}");
        });

        // Clears tokens, user info and profile sync; when BeginAccountOperate accepted, ePreStatus
        // becomes LOGGING_OUT with NO_ERROR.
        EndAccountOperateWithClearAccount(AccountError.NO_ERROR);    // logoutbut not care error.

        OnLoginOut?.Invoke();
    }

    void ICommandListened<CheckAccountSupportedProp>.OnExecute()
    {
        CheckAccountSupported();
    }

    /// <summary>
    /// Lets a client acknowledge the last result; it changes nothing when ePreStatus is already
    /// IDLE.
    /// </summary>
    void ICommandListened<ResetPreStatusProp>.OnExecute()
    {
        Log.Info("ResetPreStatus Cmd");
        ACCOUNT_STATE_INFO curStateInfo = m_AccountStateInfoProp.Get();
        if (curStateInfo.ePreStatus == AccountStatus.IDLE)
            return;

        curStateInfo.ePreStatus = AccountStatus.IDLE;
        curStateInfo.ePreStatusError = AccountError.NO_ERROR;
        curStateInfo.PreStatusMsg = string.Empty;
        UpdateAccountStateInfo(curStateInfo);
    }

    /// <summary>
    /// Only a client whose info is "QE_APPLICATION" triggers this; other clients are ignored.
    /// </summary>
    void IClientConnectionListener.OnClientConnected(string id, string info)
    {
        if (info != "QE_APPLICATION")
        {
            return;
        }

        // 1. 重新置回全局登录状态。
        ACCOUNT_STATE_INFO curStateInfo = m_AccountStateInfoProp.Get();
        // Sets ePreStatus to AUTO_LOGGING so the connecting application reads the login outcome:
        // NO_ERROR if still logged in, ACCOUNT_OPERATE_ERROR otherwise. eStatus is left unchanged.
        curStateInfo.ePreStatus = AccountStatus.AUTO_LOGGING;
        curStateInfo.ePreStatusError = curStateInfo.bLoggedIn ? AccountError.NO_ERROR : AccountError.ACCOUNT_OPERATE_ERROR;
        UpdateAccountStateInfo(curStateInfo);
        Log.Info("Update logging stateInfo by clientConnected:" + JsonSerializer.Serialize(curStateInfo));

        // 2. 当支持账号能力且服务器支持时尝试wrapper autologin
        if (!m_CloudApi.IsEnable())
        {
            Log.Info("ClientConnected stop autologin by cloud disable");
            return;
        }

        // Auto login runs after the support check only when not logged in and no operation is
        // running; the handler does not look at bSupport.
        CheckAccountSupported((bool bSupport) =>
        {
            ACCOUNT_STATE_INFO stafeInfo = m_AccountStateInfoProp.Get();
            if (!stafeInfo.bLoggedIn && stafeInfo.eStatus == AccountStatus.IDLE)
            {
                Log.Info("AutoLogin by client Connected");
                AutoLogin();
            }
        });
    }

    /// <summary>
    /// Disconnects are ignored, so login state and the refresh timer carry on.
    /// </summary>
    void IClientConnectionListener.OnClientDisconnected(string id, string info)
    {
    }

    /// <summary>
    /// Does the same check and auto login as a client connect, but without the cloud-enabled check
    /// or the client filter. Start subscribes it and Stop removes it.
    /// </summary>
    private void OnRemoteConfigRefreshed()
    {
        CheckAccountSupported((bool bSupport) =>
        {
            ACCOUNT_STATE_INFO stafeInfo = m_AccountStateInfoProp.Get();
            if (!stafeInfo.bLoggedIn && stafeInfo.eStatus == AccountStatus.IDLE)
            {
                Log.Info("AutoLogin by client Remoteconfig Refresh");
                AutoLogin();
            }
        });
    }

    /// <summary>
    /// Returns the current API key with the stored access token and customer id; after a logout
    /// those token fields are cleared.
    /// </summary>
    public USER_ACCOUNT_CLOUD_INFO GetCloudInfo()
    {
        ACCOUNT_TOKEN_INFO tokenInfo = m_AccountTokenProf.Get();
        return new USER_ACCOUNT_CLOUD_INFO
        {
            APIKey = m_QERemoteConfig.UserAccount.ApiInfo.Key,
            AccessToken = tokenInfo.AccessToken,
            CustomerId = tokenInfo.CustomerId
        };
    }
}
