/*
 * Wraps a remote account service's REST endpoints as async methods: existence check, registration,
 * login, token refresh, logout, profile read and update, password reset and a feature flag. Each
 * method returns a CLOUD_RES status plus a typed payload. Every public call builds a request
 * object and passes it to the generic SendCloudRequest. That method serializes the request to
 * JSON, attaches the decrypted API key and calls the static SendCloudRequest, which does the HTTP
 * exchange. On success the typed layer deserializes the body and hands it to an optional
 * CloudResponseDelegate, which can reject it by editing CLOUD_RES through ref. The only state kept
 * between calls is the cached encrypted and decrypted API key.
 */
using static QECommon.QERemoteConfig;
using QECommon;
using static QECommon.UtilEncrypt;
using QEDebug;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace QEACCOUNT
{
    public class CloudAPI
    {

        /// <summary>
        /// Source of UserAccount.ApiInfo.Key. GetApiKey reads it on every request, so a changed key
        /// is picked up without rebuilding this object.
        /// </summary>
        private readonly QERemoteConfig m_QERemoteConfig;
        /// <summary>
        /// Last encrypted key seen in the config. GetApiKey compares it with the current config
        /// value to decide whether decryption has to run again.
        /// </summary>
        private string m_ApiKey;
        /// <summary>
        /// Decrypted form of m_ApiKey, sent as the x-api-key header. It is empty when no key has
        /// been decrypted yet or the last decryption failed.
        /// </summary>
        private string m_PlainApiKey;

        public CloudAPI(QERemoteConfig remoteConfig)
        {
            m_QERemoteConfig = remoteConfig;
            m_ApiKey = string.Empty;
            m_PlainApiKey = string.Empty;
        }

        /// <summary>
        /// Reflects only the cached plain key, which GetApiKey fills during a request. It returns
        /// false until the first request has run, and whenever the last decryption failed.
        /// </summary>
        public bool IsEnable() 
        {
            return !string.IsNullOrWhiteSpace(m_PlainApiKey);
        }


        /// <summary>
        /// Outcome of one call. On success bSuccess is true and statusCode stays 0, because only
        /// failure paths set it. Transport failures leave bBusinessError false and set
        /// exceptionMsg. bBusinessError is true for HTTP 500 replies and for replies a validator
        /// rejected; businessErrorMsg then holds the server body or a fixed message.
        /// </summary>
        public struct CLOUD_RES
        {
            public bool bSuccess;
            public bool bBusinessError;
            public int statusCode;
            public string exceptionMsg;
            public string businessErrorMsg;
        }

        /// <summary>
        /// Hook that runs after deserialization. cloudRes is passed by ref because CLOUD_RES is a
        /// struct, so whatever the hook changes is what the caller finally receives.
        /// </summary>
        public delegate void CloudResponseDelegate<TRsp>(string api, ref CLOUD_RES cloudRes, TRsp res);


        /// <summary>
        /// Each property maps one of the service's snake_case JSON keys. With default serializer
        /// options, matching is case-sensitive and absent keys leave the flags false.
        /// </summary>
        public struct CHECK_ACCOUNT_EXISTENCE_RES
        {
            [JsonPropertyName("account_exists")]
            public bool bAccountExists { get; set; }

            [JsonPropertyName("account_activated")]
            public bool bAccountActiated { get; set; }
        }

        /// <summary>
        /// Posts the account name wrapped in UsernameRequest. No validator runs, so a successful
        /// reply with missing keys yields both flags false.
        /// </summary>
        public async Task<(CLOUD_RES, CHECK_ACCOUNT_EXISTENCE_RES)> CheckAccountExistence(string account)
        {
            QE.Verify(!string.IsNullOrWhiteSpace(account));
            var request = new UsernameRequest(account);
            return await SendCloudRequest<CHECK_ACCOUNT_EXISTENCE_RES>(HttpMethod.Post, "auth/check-existence", request);
        }


        public struct CUSTOMER_INFO
        {
            [JsonPropertyName("email_address")]
            public string EmailAddress { get; set; }              /* email, e.g. abc@example.com */

            [JsonPropertyName("first_name")]
            public string FirstName { get; set; }                 /* first name */

            [JsonPropertyName("last_name")]
            public string LastName { get; set; }                  /* last name */

            [JsonPropertyName("country_code")]
            public string ContryCode { get; set; }               /* ISO 3166-1（Alpha-2），example：US, CN, FR */

            [JsonPropertyName("subscribe")]
            public bool bSubscribe { get; set; }                /* mail subscription */
        }

        /// <summary>
        /// Serialized as an object with a nested "customer" object and a "password" string; the
        /// nested keys come from CUSTOMER_INFO's attributes.
        /// </summary>
        public struct REGISTER_CUSTOMER_REQ
        {
            [JsonPropertyName("customer")]
            public CUSTOMER_INFO Customer { get; set; }
            [JsonPropertyName("password")]
            public string Password { get; set; }
        }

        /// <summary>
        /// Reply keys are camelCase or c_-prefixed, unlike the snake_case request, so each property
        /// carries its own JsonPropertyName.
        /// </summary>
        public struct REGISTER_CUSTOMER_RES
        {
            [JsonPropertyName("authType")]
            public string AuthType { get; set; }
            [JsonPropertyName("creationDate")]
            public string CreationDate { get; set; }
            [JsonPropertyName("customerId")]
            public string CustomerId { get; set; }
            [JsonPropertyName("customerNo")]
            public string CustomerNo { get; set; }
            [JsonPropertyName("email")]
            public string Email { get; set; }
            [JsonPropertyName("enabled")]
            public bool bEnable { get; set; }
            [JsonPropertyName("lastModified")]
            public string LastModified { get; set; }
            [JsonPropertyName("firstName")]
            public string FirstName { get; set; }
            [JsonPropertyName("lastName")]
            public string LastName { get; set; }
            [JsonPropertyName("login")]
            public string Login { get; set; }
            [JsonPropertyName("preferredLocale")]
            public string PreferredLocale { get; set; }
            [JsonPropertyName("c_addtoEmailList")]
            public bool bAddToEmailList { get; set; }
            [JsonPropertyName("c_authURL")]
            public string AuthURL { get; set; }
            [JsonPropertyName("c_authURLCreationTime")]
            public string AuthURLCreationTime { get; set; }
            [JsonPropertyName("c_countryCode")]
            public string ContryCode { get; set; }
            [JsonPropertyName("c_token")]
            public string Token { get; set; }
        }

        public async Task<(CLOUD_RES, REGISTER_CUSTOMER_RES)> RegisterCustomer(REGISTER_CUSTOMER_REQ request)
        {
            QE.Verify(!string.IsNullOrWhiteSpace(request.Password));
            QE.Verify(!string.IsNullOrWhiteSpace(request.Customer.EmailAddress));
            QE.Verify(!string.IsNullOrWhiteSpace(request.Customer.FirstName));
            QE.Verify(!string.IsNullOrWhiteSpace(request.Customer.LastName));

            // A reply that parses but has no CustomerId is turned into a failure by
            // ResponseParserError. The caller then sees statusCode 500 and bBusinessError true
            // even though the HTTP call succeeded.
            return await SendCloudRequest<REGISTER_CUSTOMER_RES>(HttpMethod.Post, "customers", request, null, (api, ref cloudRes, res) =>
            {
                if (cloudRes.bSuccess)
                {
                    if(string.IsNullOrWhiteSpace(res.CustomerId))
                    {
                        ResponseParserError(api, ref cloudRes, res);
                    }
                }
            });
        }

        /// <summary>
        /// The two expiry fields are strings here but long in REFRESH_TOKEN_RES. With default
        /// serializer options the JSON token kind must match each declared type, or deserialization
        /// fails with a JsonException.
        /// </summary>
        public struct LOGIN_TOKEN_RES
        {
            [JsonPropertyName("customer_id")]
            public string CustomerId { get; set; }

            [JsonPropertyName("access_token")]
            public string AccessToken { get; set; }
            [JsonPropertyName("refresh_token")]
            public string RefreshToken { get; set; }
            [JsonPropertyName("expires_in")]
            public string ExpiresIn { get; set; }               /* validity seconds of the access_token. */
            [JsonPropertyName("refresh_token_expires_in")]
            public string RefreshTokenExpiresIn { get; set; }   /* validity seconds of the refresh_token. */
        }

        public async Task<(CLOUD_RES, LOGIN_TOKEN_RES)> Login(string inAccount, string inPassword)
        {
            
            QE.Verify(!string.IsNullOrWhiteSpace(inAccount));
            QE.Verify(!string.IsNullOrWhiteSpace(inPassword));
            var request = new LoginRequest(inAccount, inPassword);
            // Success requires all three of access token, refresh token and customer id. For
            // example, a reply with both tokens but an empty customer_id is reported as a business
            // error with status 500.
            return await SendCloudRequest<LOGIN_TOKEN_RES>(HttpMethod.Post, "auth/login", request, null, (api, ref cloudRet, res) =>
            {
                if (cloudRet.bSuccess)
                {
                    if (string.IsNullOrWhiteSpace(res.AccessToken) ||
                        string.IsNullOrWhiteSpace(res.RefreshToken) ||
                        string.IsNullOrWhiteSpace(res.CustomerId))
                    {
                        ResponseParserError(api, ref cloudRet, res);
                    }
                }
            });
        }

        public struct REFRESH_TOKEN_RES
        {
            [JsonPropertyName("customer_id")]
            public string CustomerId { get; set; }

            [JsonPropertyName("access_token")]
            public string AccessToken { get; set; }
            [JsonPropertyName("expires_in")]
            public long ExpiresIn { get; set; }

            [JsonPropertyName("refresh_token")]
            public string RefreshToken { get; set; }
            [JsonPropertyName("refresh_token_expires_in")]
            public long RefreshTokenExpiresIn { get; set; }

        }


        public async Task<(CLOUD_RES, REFRESH_TOKEN_RES)> RefreshToken(string refreshToken)
        {
            QE.Verify(!string.IsNullOrWhiteSpace(refreshToken));

            var request = new RefreshTokenRequest(refreshToken);
            // Unlike Login, CustomerId is not required here; only the two tokens must be present
            // for the call to count as a success.
            return await SendCloudRequest<REFRESH_TOKEN_RES>(HttpMethod.Post, "auth/refresh-access-token", request, null, (api, ref cloudRes, res) =>
            {
                if (cloudRes.bSuccess)
                {
                    if (string.IsNullOrWhiteSpace(res.AccessToken) ||
                        string.IsNullOrWhiteSpace(res.RefreshToken)
                        )
                    {
                        ResponseParserError(api, ref cloudRes, res);
                    }
                }
            });
        }

        public struct LOGOUT_RES
        {
            [JsonPropertyName("access_token")]
            public string AccessToken { get; set; }

            [JsonPropertyName("refresh_token")]
            public string RefreshToken { get; set; }
            [JsonPropertyName("expires_in")]
            public long ExpiresIn { get; set; }

            [JsonPropertyName("token_type")]
            public string TokenType { get; set; }
        }

        public async Task<(CLOUD_RES, LOGOUT_RES)> Logout(string refreshToken, string accessToken)
        {
            QE.Verify(!string.IsNullOrWhiteSpace(refreshToken));
            QE.Verify(!string.IsNullOrWhiteSpace(accessToken));

            // Logout sends the refresh token in the body and the access token in the
            // customer-token header. Both are checked as non-blank before sending.
            var request = new RefreshTokenRequest(refreshToken);
            var headers = new Dictionary<string, string>() { { "customer-token", accessToken } };

            return await SendCloudRequest<LOGOUT_RES>(HttpMethod.Post, "auth/logout", request, headers, null);
        }

        public struct GET_CUSTOMERINFO_RES
        {
            [JsonPropertyName("customerId")]
            public string CustomerId { get; set; }        /* Customer ID */

            [JsonPropertyName("customerNo")]
            public string CustomerNo { get; set; }        /* Customer no */

            [JsonPropertyName("email")]
            public string Email { get; set; }             /* Email */

            [JsonPropertyName("firstName")]
            public string FirstName { get; set; }         /* First name */

            [JsonPropertyName("lastName")]
            public string LastName { get; set; }          /* Last name */

            [JsonPropertyName("lastLoginTime")]
            public string LoastLoginTime { get;set; }     /* Last login time */

            [JsonPropertyName("lastModified")]
            public string LastModified { get; set; }      /* Last modified, e.g. 2025-10-21T09:15:40.769Z */

            [JsonPropertyName("c_countryCode")]
            public string CountryCode { get; set; }       /* Touch Point country code, example: US, CN, FR */

            [JsonPropertyName("c_isActive")]
            public bool bIsActive { get; set; }           /* Is actived */

            [JsonPropertyName("enabled")]
            public bool bEnable { get; set; }             /* Is enabled */

            [JsonPropertyName("c_addtoEmailList")]
            public bool bAddToEmailList { get; set; }     /* Mail subscribe flag */

        }

        public async Task<(CLOUD_RES, GET_CUSTOMERINFO_RES)> GetCustomerInfo(string customerId, string accessToken)
        {
            QE.Verify(!string.IsNullOrWhiteSpace(customerId));
            QE.Verify(!string.IsNullOrWhiteSpace(accessToken));
            var headers = new Dictionary<string, string>() { { "customer-token", accessToken } };

            // customerId is appended to the path as given. For example, "abc" becomes
            // customers/abc relative to BASE_URL.
            string strApi = $"customers/{customerId}";

            // A GET with a null request, so the typed layer sends an empty string as the body. The
            // validator requires Email and CustomerId in the reply.
            return await SendCloudRequest<GET_CUSTOMERINFO_RES>(HttpMethod.Get, strApi, null, headers, (api, ref cloudRes, res) =>
            {
                if (cloudRes.bSuccess)
                {
                    if (string.IsNullOrWhiteSpace(res.Email) ||
                        string.IsNullOrWhiteSpace(res.CustomerId))
                    {
                        ResponseParserError(api, ref cloudRes, res);
                    }
                }
            });
        }

        public async Task<CLOUD_RES> ResetPassword(string account)
        {
            QE.Verify(!string.IsNullOrWhiteSpace(account));
            var request = new UsernameRequest(account);
            // The body is parsed into a JsonElement only to be discarded. Even so, a reply that is
            // not valid JSON turns a successful call into a failure through the JsonException
            // handler.
            var (cloudRes, unused) = await SendCloudRequest<JsonElement>(HttpMethod.Put, "auth/reset-password-request", request, null, null);
            return cloudRes;
        }


        public struct UPDATE_CUSTOMER_REQ
        {
            [JsonPropertyName("first_name")]
            public string FirstName { get; set; }     /* First name */

            [JsonPropertyName("last_name")]
            public string LastName { get; set; }      /* Last name*/

            [JsonPropertyName("subscribe")]
            public bool bSubscribe { get; set; }      /* subscribe */
        }

        /// <summary>
        /// Uses the same customers/{id} path as GetCustomerInfo but with PUT. The reply is parsed
        /// as GET_CUSTOMERINFO_RES without a validator, so missing fields come back as defaults.
        /// </summary>
        public async Task<(CLOUD_RES, GET_CUSTOMERINFO_RES)> UpdateCustomer(string customerId, string accessToken, UPDATE_CUSTOMER_REQ request)
        {
            QE.Verify(!string.IsNullOrWhiteSpace(customerId));
            QE.Verify(!string.IsNullOrWhiteSpace(accessToken));
            QE.Verify(!string.IsNullOrWhiteSpace(request.FirstName));
            QE.Verify(!string.IsNullOrWhiteSpace(request.LastName));

            string strApi = $"customers/{customerId}";
            var headers = new Dictionary<string, string>() { { "customer-token", accessToken } };
            return await SendCloudRequest<GET_CUSTOMERINFO_RES>(HttpMethod.Put, strApi, request, headers, null);
        }

        /// <summary>
        /// Built by hand in CheckAccountSupported rather than deserialized. [JsonInclude] makes
        /// System.Text.Json include this public field, which it skips by default.
        /// </summary>
        public struct CHECK_ACCOUNT_SUPPORTED_RES
        {
            [JsonInclude]
            public bool bAccountSupported;
        }

        public async Task<(CLOUD_RES, CHECK_ACCOUNT_SUPPORTED_RES)> CheckAccountSupported()
        {
            // The feature-flag reply is kept as a raw JsonElement. The validator checks for a
            // user-management object containing a supported property, and logs the raw JSON.
            var (cloudRes, json) = await SendCloudRequest<JsonElement>(HttpMethod.Get, "feature-flags", null, null,
                (api, ref cloudRes, json) =>
                {
                    if (!cloudRes.bSuccess)
                    {
                        return;
                    }

                    if(!json.TryGetProperty("user-management", out var userMagJson)  
                        || !userMagJson.TryGetProperty("supported", out var json1))
                    {
                        cloudRes.bSuccess = false;
                        cloudRes.bBusinessError = true;
                        cloudRes.businessErrorMsg = "parser response error";
                    }
                    QEDebug.Log.Info("CheckAccountSupported res json:" + json.GetRawText()); 
           
                });

            // The same path is read again here to extract the value. If the validator already
            // failed, bSuccess is false and bAccountSupported stays false. GetBoolean requires the
            // value to be JSON true or false.
            CHECK_ACCOUNT_SUPPORTED_RES res = new();
            if (cloudRes.bSuccess)
            {
                if (json.TryGetProperty("user-management", out var userMagJson)
                    && userMagJson.TryGetProperty("supported", out var json1))
                {
                    res.bAccountSupported = json1.GetBoolean();
                }
                else
                {
                    cloudRes.bSuccess = false;
                    cloudRes.bBusinessError = true;
                    cloudRes.businessErrorMsg = "parser response error";
                }
            }
            return (cloudRes, res);
        }
 

        /// <summary>
        /// Decrypts only when the configured key differs from the cached ciphertext, so repeated
        /// requests with an unchanged config reuse m_PlainApiKey. An empty config key takes this
        /// branch on every call.
        /// </summary>
        private string GetApiKey()
        {
            if (string.IsNullOrWhiteSpace(m_ApiKey) || m_ApiKey != m_QERemoteConfig.UserAccount.ApiInfo.Key)
            {
                m_ApiKey = m_QERemoteConfig.UserAccount.ApiInfo.Key;
                // On failure the plain key is cleared. The static SendCloudRequest then returns
                // 401 without touching the network.
                if(!AesEncryption.Decrypt(m_ApiKey, out string realValue))
                {
                    QEDebug.Log.Error("Apikey Decrypt error");
                    m_PlainApiKey = string.Empty;
                }
                else
                {
                    m_PlainApiKey = realValue;
                }
            }

            return m_PlainApiKey;
        }

        /// <summary>
        /// Validators call this after a successful HTTP exchange to downgrade it. It sets bSuccess
        /// false, bBusinessError true, statusCode 500, and a default message unless errorMsg is
        /// given.
        /// </summary>
        protected static void ResponseParserError(string api, ref CLOUD_RES cloudRes, object response, string errorMsg = null)
        {
            QE.Verify(cloudRes.bSuccess);
            QE.Verify(response != null);
            QE.Verify(!string.IsNullOrWhiteSpace(api));

            cloudRes.bSuccess = false;
            cloudRes.bBusinessError = true;
            cloudRes.statusCode = 500;
            cloudRes.businessErrorMsg = string.IsNullOrWhiteSpace(errorMsg) ? "Response return error" : errorMsg;
            QEDebug.Log.Error($"response data error, api:{api}, resType:{response?.GetType().Name}");
        }

        /// <summary>
        /// Static, so it is computed once per process; every api path is concatenated onto it.
        /// </summary>
        private static string BASE_URL = CloudServer.Url("https://apis.cloud-service.example/apps/v1/");

        /// <summary>
        /// Typed layer over the string-based sender. A null request becomes an empty body.
        /// Deserialization and the validator run only when the exchange succeeded and returned
        /// non-blank text; otherwise the result is default(TRsp) with the transport's CLOUD_RES.
        /// </summary>
        public async Task<(CLOUD_RES, TRsp)> SendCloudRequest<TRsp>(HttpMethod method, string api, object? request,
            Dictionary<string, string>? httpHeader = null, CloudResponseDelegate<TRsp>? resDelegate = null)
        {
            string jsonContent = (request != null) ? JsonSerializer.Serialize(request) : string.Empty;

            var (cloudRes, retJsonContent) = await SendCloudRequest(method, api, GetApiKey(), jsonContent, httpHeader);
            TRsp? res = default(TRsp);
            if (cloudRes.bSuccess && !string.IsNullOrWhiteSpace(retJsonContent))
            {
                try
                {
                    res = JsonSerializer.Deserialize<TRsp>(retJsonContent);
                    // For a value-type TRsp the null check always passes, so the validator runs
                    // for every successfully deserialized struct.
                    if (resDelegate != null && res != null)
                    {
                        resDelegate(api, ref cloudRes, res);
                    }
                }
                catch (JsonException ex)
                {
                    // Only JsonException is handled here. It marks the call failed with statusCode
                    // still 0 and bBusinessError false; when Deserialize throws, res stays
                    // default(TRsp).
                    QEDebug.Log.Error($"http response json deserialize error, api:{api}, msg={ex.Message}");
                    cloudRes.bSuccess = false;
                    cloudRes.exceptionMsg = "http response json deserialize error";
                }
            }

            return (cloudRes, res);
        }

        /// <summary>
        /// Performs one HTTP exchange. Timeouts and HttpRequestException failures come back as
        /// CLOUD_RES fields with an empty body string instead of escaping as exceptions. A blank
        /// apiKey returns statusCode 401 before any request is built.
        /// </summary>
        public static async Task<(CLOUD_RES, string)> SendCloudRequest(HttpMethod method, string api,
            string apiKey, string reqContent,
            Dictionary<string, string>? httpHeader)
        {
            QE.Verify(!string.IsNullOrWhiteSpace(api));

            QEDebug.Log.Info($"http request, api:{api}, method:{method}, reqLength:{reqContent?.Length ?? 0}");
            if (string.IsNullOrWhiteSpace(apiKey))
            {
                QEDebug.Log.Error($"http request apiKey is empty, api:{api}");
                return (new CLOUD_RES() { bSuccess = false, bBusinessError = false, statusCode = 401, exceptionMsg = $"apiKey is empty" }, string.Empty) ;
            }

            CLOUD_RES res = new();
            string responseData = string.Empty;
            string url = BASE_URL + api;
            using var req = new HttpRequestMessage(method, url);
            try
            {
                if (httpHeader != null)
                {
                    foreach (var header in httpHeader)
                    {
                        // Caller headers are added first and without validation.
                        // TryAddWithoutValidation appends values, so a caller-supplied x-api-key
                        // would sit alongside the one added next.
                        req.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                req.Headers.TryAddWithoutValidation("x-api-key", apiKey);
                // Every request carries a JSON content body, including GET calls, where reqContent
                // is the empty string.
                req.Content = new StringContent(reqContent, System.Text.Encoding.UTF8, "application/json");

                // A new client is created for each call, with a 30-second timeout and a
                // Cache-Control no-cache header.
                using var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(30);
                httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
                {
                    NoCache = true
                };

                using HttpResponseMessage httpResponseMesaasge = await httpClient.SendAsync(req);
                // The body is read before the status check. When EnsureSuccessStatusCode throws,
                // the server's error text is then still available to the HttpRequestException
                // handler as businessErrorMsg.
                responseData = await httpResponseMesaasge.Content.ReadAsStringAsync();
                httpResponseMesaasge.EnsureSuccessStatusCode();
                res.bSuccess = true;
                 httpResponseMesaasge.Dispose();
                QEDebug.Log.Info($"http response compeleted, api:{api}, ret:{res.bSuccess}, responseLength:{responseData.Length}");
            }
            catch (TaskCanceledException ex)    // http timeout
            {
                // HttpClient reports its own timeout as a TaskCanceledException; here it becomes
                // statusCode 408 with bBusinessError false.
                res.bSuccess = false;
                res.bBusinessError = false;
                res.statusCode = 408;
                res.exceptionMsg = ex.Message;
                QEDebug.Log.Error($"http send error by timeout, api=" + api + $", message:{ex.Message}");
            }
            catch (HttpRequestException ex)
            {
                // EnsureSuccessStatusCode sets StatusCode on the exception, while connection-level
                // failures leave it null, which gives statusCode 0. For example, a 404 reply gives
                // statusCode 404, bBusinessError false and the response body as businessErrorMsg.
                HttpStatusCode httpStatusCode = ex.StatusCode.HasValue ? ex.StatusCode.Value : default;
                if (ex.InnerException is TaskCanceledException)
                {
                    httpStatusCode = HttpStatusCode.RequestTimeout;
                }
                string businessMsg = responseData;
                res.bSuccess = false;
                // Only HTTP 500 counts as a business error; every other failure code is treated as
                // a transport error.
                res.bBusinessError = httpStatusCode == HttpStatusCode.InternalServerError;
                res.statusCode = (int)httpStatusCode;
                res.exceptionMsg = ex.Message;
                res.businessErrorMsg = businessMsg;
                QEDebug.Log.Error($"http send error, api={api}, message:{ex.Message}, statusCode:{httpStatusCode}, businessMsg:{businessMsg}");
                // The body is cleared on failure. The typed layer parses only on success, so
                // failed calls return an empty string here.
                responseData = string.Empty;
            }
            finally
            {
                QEDebug.Log.Info("SendCloudRequest finished.");
            }

            return (res, responseData);
        }
    }
}
