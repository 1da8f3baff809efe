/*
 * Syncs a user profile with a cloud REST resource that is keyed by customer ID. Register supplies
 * the local eTag store and the account service. Each request builds its own HttpClient, decrypts
 * the API key from the account info and sends it with the access token, the app ID and the
 * assembly file version. RequestAPI retries only timed-out attempts. IsETagDiffrent, Get and Push
 * compare or store the response ETag. Get skips the body download when the cached tag matches and
 * a saved JSON copy exists. One cancellation token source is shared under lock(this), so Cancel
 * and Unregister can abort the request in flight.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices.JavaScript;
using System.Text.Json.Nodes;
using QECommon;
using QEACCOUNT;
using static QECommon.UtilEncrypt;
using QEDebug;

namespace QEService
{
    // 获取云端

    public class UserProfileCloudAPI
    {
        // API请求Timeout设置
        const int READ_API_TIMEOUT = 10000;
        /// <summary>
        /// Push gets 30 s against 10 s for reads; the values are milliseconds passed to
        /// TimeSpan.FromMilliseconds.
        /// </summary>
        const int PUSH_API_TIMEOUT = 30000;
        /// <summary>
        /// This counts attempts, not retries: one first try plus at most two more, and each extra
        /// try happens only after a timeout.
        /// </summary>
        const int API_RETRY_COUNT = 3;

        /// <summary>
        /// Holds the last downloaded or pushed body in the service data folder; access goes through
        /// the static m_LockFileObj.
        /// </summary>
        const string REMOTE_DATA_FILE_NAME = "UserProfileResponse.json";

        // 缓存用户配置的profile和eTag的文件
        readonly private ProfileTagInfoProf m_ProfileTagInfoProf = new ProfileTagInfoProf();
         
        // 服务用账户管理
        private UserAccountService? m_pUserAccountService = null;

        // 用于Cancel HTTP Request的Token
        private CancellationTokenSource? m_pHttpCancelToken = null;

        /// <summary>
        /// Must be called before any request; until then RequestAPISingle and GetAPIUrl return null
        /// because the account service is unset.
        /// </summary>
        public void Register(IProfile profile, UserAccountService userAccountService)
        {
            m_ProfileTagInfoProf.Register(profile, string.Empty);
            m_pUserAccountService = userAccountService;
        }

        /// <summary>
        /// The account service is cleared first so later requests fail fast, then any request in
        /// flight is cancelled under the same lock RequestAPISingle uses to publish its token.
        /// </summary>
        public void Unregister()
        {
            m_pUserAccountService = null;
            m_ProfileTagInfoProf.Unregister();
            lock (this)
            {
                m_pHttpCancelToken?.Cancel();
                m_pHttpCancelToken = null;
            }
        }

        /// <summary>
        /// Returns true when the cloud ETag differs from the cached one, together with LastSyncTime
        /// from the body, and (false, 0) on 404. It returns null on failure, cancel, a non-200
        /// status or a missing ETag. A GET is used here, so the body is available for LastSyncTime.
        /// </summary>
        public async Task<REQUEST_ETAG_DIFFRENT_RESULT_INFO?> IsETagDiffrent()
        {
            try
            {
                RequestAPIResult? httpResult = await RequestAPI(HttpMethod.Get, READ_API_TIMEOUT);
                if (httpResult == null)
                {
                    Log.Warning("[UserProfile] head requst failed.");
                    return null;
                }

                // A cancelled request is reported as null here, whereas Get returns a result with
                // IsCanceled set.
                if (httpResult.IsCanceled)
                {
                    return null;
                }

                if (httpResult.StatusCode == HttpStatusCode.NotFound)
                {
                    Log.Info("[UserProfile] Has not found profile resource, should push data directly.");
                    return new REQUEST_ETAG_DIFFRENT_RESULT_INFO(false, 0); // 云端未初始化，不需要更新，需要主动Push一次数据
                }
                else if (httpResult.StatusCode != HttpStatusCode.OK)
                {
                    Log.Warning("[UserProfile] head requst failed.");
                    return null;
                }

                // 获取eTag info
                // 获取云端eTag信息
                if (!httpResult.ResponseHeadrs!.TryGetValues("ETag", out var etagValues))
                {
                    Log.Warning("[UserProfile] Get cloud eTag failed.");
                    return null;
                }
                // Only the first ETag value is compared.
                string eTagCloud = etagValues.FirstOrDefault();
                if (string.IsNullOrWhiteSpace(eTagCloud))
                {
                    Log.Warning("[UserProfile] Cloud tag is empty.");
                    return null;
                }
                // 获取本地eTag信息
                string eTagLocal = m_ProfileTagInfoProf.Get();

                JsonSerializerOptions options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };
                // Matching ignores case, so JSON property names need not match the C# casing. A
                // malformed body throws JsonException, which leads to (false, 0) and not null.
                RemoteProfileInfo? remoteProfileInfo = JsonSerializer.Deserialize<RemoteProfileInfo>(httpResult.ReponseContent!, options);
                // If SaveETagData cleared the local tag after a failed write, it differs from any
                // non-blank cloud ETag, so the result reports a difference.
                if (eTagLocal != eTagCloud)
                {
                    return new REQUEST_ETAG_DIFFRENT_RESULT_INFO(true, remoteProfileInfo?.LastSyncTime ?? 0);
                }
                else
                {
                    return new REQUEST_ETAG_DIFFRENT_RESULT_INFO(false, remoteProfileInfo?.LastSyncTime ?? 0);
                }
            }
            catch (JsonException e)
            {
                Log.Error($"[UserProfile] Json deseralize failed. msg:{e.Message}");
                return new REQUEST_ETAG_DIFFRENT_RESULT_INFO(false, 0); // 获取失败，不更新本地,防止出现意料之外的错误
            }
            catch (Exception e)
            {
                Log.Error($"[UserProfile] IsETagDiffrent api failed. msg:{e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Sends a cheap HEAD to read the ETag, then a GET only when the cache can't be used. The
        /// result holds a null profile on 404 or a JSON error and has IsCanceled set when aborted.
        /// The method returns null on other failures.
        /// </summary>
        public async Task<GetCloudResult?> Get()
        {
            try
            {
                // A HEAD response has no body; RequestAPISingle skips reading content for HEAD, so
                // ReponseContent stays empty.
                RequestAPIResult? httpResult = await RequestAPI(HttpMethod.Head, READ_API_TIMEOUT);
                if (httpResult == null)
                {
                    Log.Warning("[UserProfile] head requst failed.");
                    return null;
                }

                if (httpResult.IsCanceled)
                {
                    return new GetCloudResult(remoteProfileInfo: null, bIsCanceled: true);
                }

                if (httpResult.StatusCode == HttpStatusCode.NotFound)
                {
                    Log.Info("[UserProfile] Has not found profile resource, should push data directly.");
                    return new GetCloudResult(remoteProfileInfo: null, bIsCanceled: false); // 云端未初始化，本地不需要更新
                }
                else if (httpResult.StatusCode != HttpStatusCode.OK)
                {
                    Log.Warning("[UserProfile] head requst failed.");
                    return null;
                }

                // 获取eTag info
                // 获取云端eTag信息
                if (!httpResult.ResponseHeadrs!.TryGetValues("ETag", out var etagValues))
                {
                    Log.Warning("[UserProfile] Get cloud eTag failed.");
                    return null;
                }
                string eTagCloud = etagValues.FirstOrDefault();
                if (string.IsNullOrWhiteSpace(eTagCloud))
                {
                    Log.Warning("[UserProfile] Cloud tag is empty.");
                    return null;
                }

                // 获取本地的profile信息和缓存的etag，比对下有mentag是否改变。
                string eTagLocal = m_ProfileTagInfoProf.Get();
                string jsonFilePath = Path.Combine(UtilPath.GetServiceDataFolder(), REMOTE_DATA_FILE_NAME);
                JsonSerializerOptions options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };
                // All three conditions are needed: a blank local tag or a missing cache file
                // forces a download even when the tags are equal.
                if (!string.IsNullOrWhiteSpace(eTagLocal) 
                    && eTagCloud == eTagLocal
                    && File.Exists(jsonFilePath) == true)
                {
                    Log.Info("[UserProfile] Current eTag has not changed, there is no need to fetch API data.");
                    // 序列化
                    lock (m_LockFileObj)
                    {
                        return new GetCloudResult(JsonSerializer.Deserialize<RemoteProfileInfo>(File.ReadAllText(jsonFilePath), options!), bIsCanceled: false);
                    }
                }

                // 发送GET请求
                RequestAPIResult? reponseResult = await RequestAPI(HttpMethod.Get, READ_API_TIMEOUT);
                if (reponseResult == null)
                {
                    Log.Warning("[UserProfile] get requst failed.");
                    return null;
                }

                if (reponseResult.IsCanceled)
                {
                    return new GetCloudResult(remoteProfileInfo: null, bIsCanceled: true);
                }

                if (reponseResult.StatusCode != HttpStatusCode.OK)
                {
                    Log.Warning("[UserProfile] get requst failed.");
                    return null;
                }

                // Parsing happens before saving, so a malformed body throws JsonException and
                // nothing is cached.
                RemoteProfileInfo? remoteProfileInfo = JsonSerializer.Deserialize<RemoteProfileInfo>(reponseResult.ReponseContent!, options);
                SaveETagData(eTagCloud, reponseResult.ReponseContent!);
                // LastSyncTime is read as Unix seconds; a null profile or missing value gives 0,
                // which logs the Unix epoch in local time.
                DateTime time = DateTimeOffset.FromUnixTimeSeconds(remoteProfileInfo?.LastSyncTime ?? 0).LocalDateTime;
                string platform = remoteProfileInfo?.Platform ?? "unknown";
                Log.Info($"[UserProfile] Json read finished, cloud data last sync time = Local {time:yyyy-MM-dd HH:mm:ss}, platform = {platform}.");

                return new GetCloudResult(remoteProfileInfo, bIsCanceled: false);
            }
            catch (JsonException e)
            {
                Log.Error($"[UserProfile] Json deseralize failed. msg:{e.Message}");
                return new GetCloudResult(remoteProfileInfo: null, bIsCanceled: false); // 获取失败，不更新本地,防止出现意料之外的错误
            }
            catch (Exception e)
            {
                Log.Error($"[UserProfile] Get api failed. msg:{e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Serializes the profile as indented JSON and sends it with PUT. The result is true on
        /// 200, false on failure or exception, and null when cancelled. On success the returned
        /// ETag is stored with the exact JSON sent, so a later Get that sees the same tag reads the
        /// file and skips the download.
        /// </summary>
        public async Task<bool?> Push(RemoteProfileInfo info)
        {
            try
            {
                JsonSerializerOptions options = new JsonSerializerOptions()
                {
                    WriteIndented = true,
                };

                string jsonString = JsonSerializer.Serialize(info, options);
                RequestAPIResult? httpResult = await RequestAPI(HttpMethod.Put, PUSH_API_TIMEOUT, jsonString);
                // Null from RequestAPI means a config or transport error, or three timeouts, and
                // is reported as false.
                if (httpResult == null)
                {
                    Log.Warning("[UserProfile] post requst failed.");
                    return false;
                }

                if (httpResult.IsCanceled)
                {
                    return null;
                }

                if (httpResult.StatusCode != HttpStatusCode.OK)
                {
                    Log.Warning("[UserProfile] post requst failed.");
                    return false;
                }


                // 获取云端eTag信息
                if (httpResult.ResponseHeadrs!.TryGetValues("ETag", out var etagValues))
                {
                    string eTagCloud = etagValues.FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(eTagCloud))
                    {
                        SaveETagData(eTagCloud, jsonString);
                    }
                }
                
                Log.Info($"[UserProfile] Json post finished. response content = {httpResult.ReponseContent}");
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"[UserProfile] Push api failed. msg:{e.Message}");
                return false;
            }
        }

        /// <summary>
        /// The tag is set first. If the file write fails, the tag is cleared, so the cache check in
        /// Get, which needs a non-blank local tag, can't pair the new tag with a stale or missing
        /// file.
        /// </summary>
        private void SaveETagData(string eTag, string profileContent)
        {
            m_ProfileTagInfoProf.Set(eTag);

            lock (m_LockFileObj)
            {
                try
                {
                    string filePath = Path.Combine(UtilPath.GetServiceDataFolder(), REMOTE_DATA_FILE_NAME);
                    File.WriteAllText(filePath, profileContent);
                }
                catch (Exception e)
                {
                    Log.Error($"[UserProfile] Profile data json save failed. msg :{e.Message}");
                    m_ProfileTagInfoProf.Set(string.Empty);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns at once on null, cancel or any HTTP response; it loops only when IsTimeOut is
        /// set. For example, timeout, timeout, then 200 returns the 200 result, while three
        /// timeouts return null.
        /// </summary>
        private async Task<RequestAPIResult?> RequestAPI(HttpMethod httpMethod, int timeout, string jsonStr = "" )
        {
            for (int i = 0; i < API_RETRY_COUNT; i++)
            {
                if (i > 0)
                {
                    Log.Info($"[UserProfile] Retry request api. times = {i}");
                }

                RequestAPIResult? apiResult = await RequestAPISingle(httpMethod, timeout, jsonStr);
                if (apiResult == null || !apiResult.IsTimeOut)
                {
                    return apiResult;
                }
            }

            return null;
        }

        private async Task<RequestAPIResult?>RequestAPISingle(HttpMethod httpMethod, int timeout, string jsonStr = "")
        {
            if (m_pUserAccountService == null)
            {
                Log.Warning("[UserProfile] Current user account service is null.");
                return null;
            }

            // The account info is fetched once and reused for the key and token; GetAPIUrl fetches
            // it again for the customer ID.
            USER_ACCOUNT_CLOUD_INFO userAccountCloudInfo = m_pUserAccountService.GetCloudInfo();

            string? apiURL = GetAPIUrl();

            if (string.IsNullOrWhiteSpace(apiURL))
            {
                Log.Warning("[UserProfile] apiURL is empty.");
                return null;
            }

            if (string.IsNullOrWhiteSpace(userAccountCloudInfo.APIKey))
            {
                Log.Warning("[UserProfile] Current api key is empty.");
                return null;
            }

            // The key is stored encrypted and decrypted on each request; the plain copy is
            // overwritten in the finally block.
            if (!AesEncryption.Decrypt(userAccountCloudInfo.APIKey, out string apiKey))
            {
                Log.Warning("[UserProfile] Decrypt api key failed.");
                return null;
            }

            if (string.IsNullOrWhiteSpace(apiKey))
            {
                Log.Warning("[UserProfile] api key is empty.");
                return null;
            }

            // A new client is created per call and disposed on exit, so the per-call Timeout gives
            // reads and pushes different limits.
            using (var client = new HttpClient())
            {
                // No-cache asks caches along the way not to serve a stored response, so the ETag
                // and body reflect the current resource.
                client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue()
                {
                    NoCache = true
                };

                string appID = GetAppId();
                var assembly = Assembly.GetExecutingAssembly();
                string appVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()!.Version;
                client.Timeout = TimeSpan.FromMilliseconds(timeout);

                // 构造请求
                var requestMessage = new HttpRequestMessage(httpMethod, apiURL);
                // x-api-key
                requestMessage.Headers.Add("x-api-key", apiKey);
                // customer-token
                requestMessage.Headers.Add("customer-token", userAccountCloudInfo.AccessToken);
                // x-talvitra-app-id
                requestMessage.Headers.Add("x-talvitra-app-id", appID);
                // x-talvitra-app-version
                requestMessage.Headers.Add("x-talvitra-app-version", appVersion);

                string responseContent;
                try
                {
                    CancellationToken cancelToken;
                    // The new source replaces the shared field under lock, so Cancel and
                    // Unregister target this request.
                    lock (this)
                    {
                        m_pHttpCancelToken = new CancellationTokenSource();
                        cancelToken = m_pHttpCancelToken.Token;
                    }

                    if(!string.IsNullOrWhiteSpace(jsonStr))
                    {
                        requestMessage.Content = new StringContent(jsonStr, Encoding.UTF8, "application/json");
                    }

                    // Cancelling the token and the client Timeout both surface as
                    // TaskCanceledException; the catch filters below tell them apart by the inner
                    // TimeoutException.
                    HttpResponseMessage pResponse = await client.SendAsync(requestMessage, cancelToken);

                    responseContent = string.Empty;   
                  
                    if(httpMethod != HttpMethod.Head) // 对The HEAD must not includes request body, 如果强行添加body会出现异常
                    {
                        responseContent = await pResponse.Content.ReadAsStringAsync();
                    }
                    
                    lock (this)
                    {
                        m_pHttpCancelToken = null;
                    }

                    Log.Info("[UserProfile] request api finished.-"+ httpMethod.Method);
                    return new RequestAPIResult(pResponse.StatusCode, pResponse.Headers, responseContent);
                }
                catch (TaskCanceledException ex) when(ex.InnerException is TimeoutException)
                {
                    Log.Info("[UserProfile] canceled get user profile by timeout.");
                    HttpResponseMessage pResponse = new HttpResponseMessage();
                    return new RequestAPIResult(pResponse.StatusCode, pResponse.Headers, string.Empty, bIsCanceled: false, bIsTimeOut: true);
                }
                catch (TaskCanceledException)
                {
                    Log.Info("[UserProfile] canceled get user profile.");
                    HttpResponseMessage pResponse = new HttpResponseMessage();
                    return new RequestAPIResult(pResponse.StatusCode, pResponse.Headers, string.Empty, bIsCanceled: true);
                }
                catch (Exception ex)
                {
                    Log.Error($"[UserProfile] get user profile error. apiURL = {apiURL} \n msg = {ex.Message}");
                    return null;
                }
                finally
                {
                    // The shared token is cleared on every exit path, so a later Cancel finds
                    // nothing to act on.
                    lock (this)
                    {
                        m_pHttpCancelToken = null;
                    }
                    apiKey = string.Empty;
                    Log.Info("[UserProfile] get user profile end");
                }
            }
        }

        /// <summary>
        /// Acts only while a request is in flight and not already cancelled; doing the check and
        /// clear under the lock keeps it in step with RequestAPISingle clearing the field.
        /// </summary>
        public void Cancel()
        {
            lock (this)
            {
                if(m_pHttpCancelToken != null && !m_pHttpCancelToken.IsCancellationRequested)
                {
                    // 发出Cancel request, 这时HTTP的执行可能已经结束但未释放Cancel token，这里主动Cancel+清理
                    m_pHttpCancelToken?.Cancel();
                    m_pHttpCancelToken = null;
                }
            }
        }
        
        /// <summary>
        /// Builds the resource URL from the base, the customer ID and a fixed path; it returns null
        /// when no account service is registered or the customer ID is blank, and RequestAPISingle
        /// then stops.
        /// </summary>
        private string? GetAPIUrl()
        {
            if (m_pUserAccountService == null)
            {
                Log.Warning("[UserProfile] Current user account service is null.");
                return null;
            }

            USER_ACCOUNT_CLOUD_INFO userAccountCloudInfo = m_pUserAccountService.GetCloudInfo();

            if (string.IsNullOrWhiteSpace(userAccountCloudInfo.CustomerId))
            {
                Log.Warning("[UserProfile] Current custom id is empty.");
                return null;
            }

            // Resource:URL
            return BASE_URL + "/" + userAccountCloudInfo.CustomerId + "/user-profile/quantum-engine";
        }

        private string GetAppId()
        {
            return "YOUR_APP_ID";
        }

        private static string BASE_URL = CloudServer.Url("https://api.profile-store.example/apps/v1/customers");

        /// <summary>
        /// Static because every instance writes the same file path, so file access is serialized
        /// across instances.
        /// </summary>
        private static readonly object m_LockFileObj = new object();
    }

    /// <summary>
    /// Callers check IsCanceled before StatusCode because results built after a cancel or timeout
    /// carry a default status.
    /// </summary>
    public class RequestAPIResult
    {
        public RequestAPIResult(HttpStatusCode statusCode, HttpResponseHeaders heads, string reponseContent, bool bIsCanceled = false, bool bIsTimeOut = false)
        {
            StatusCode = statusCode;
            ResponseHeadrs = heads;
            ReponseContent = reponseContent;
            IsCanceled = bIsCanceled;
            IsTimeOut = bIsTimeOut;
        }

        public HttpStatusCode StatusCode { get; set; }
        public HttpResponseHeaders? ResponseHeadrs { get; set; }
        public string? ReponseContent { get; set; }
        public bool IsCanceled { get; set; }
        public bool IsTimeOut { get; set; }
    }

    /// <summary>
    /// A null ProfileInfo with IsCanceled false means there is nothing to apply (404 or a JSON
    /// error); this differs from Get returning null, which means failure.
    /// </summary>
    public class GetCloudResult
    {
        public GetCloudResult(RemoteProfileInfo? remoteProfileInfo, bool bIsCanceled = false)
        {
            ProfileInfo = remoteProfileInfo;
            IsCanceled = bIsCanceled;
        }
        public RemoteProfileInfo? ProfileInfo { get; set; }
        public bool IsCanceled { get; set; }
    }
}
