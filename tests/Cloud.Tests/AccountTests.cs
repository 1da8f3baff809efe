/*
 * Calls the sign-in endpoints directly through the client's CloudAPI transport and checks each
 * answer in a full account cycle: existence check, registration, a refused password, log-in,
 * reading the customer, refreshing, and logging out. A second test goes through the running
 * service instead. It subscribes to the account state over IPC, sends a log-in command, and waits
 * for the state that ends the attempt. Both tests belong to the "cloud" collection, so they share
 * one CloudServerFixture and its servers and service process.
 */
using System.Net.Http;
using System.Text.Json;
using QEACCOUNT;
using QECommon;
using Xunit;

namespace Cloud.Tests
{
    [Collection("cloud")]
    public class AccountTests(CloudServerFixture server)
    {
        /// <summary>
        /// Moves every pushed account state into a blocking collection, so the test thread can wait
        /// for states in order with a timeout.
        /// </summary>
        private sealed class StateListener : IPropListened<AccountStateInfoProp, ACCOUNT_STATE_INFO>
        {
            public readonly System.Collections.Concurrent.BlockingCollection<ACCOUNT_STATE_INFO> States = new();

            public void OnChanged(in ACCOUNT_STATE_INFO value) => States.Add(value);
        }

        // The client's own transport and message types, with a key of the test's: the program's key stays protected (see below).
        private const string KEY = "test-key";

        /// <summary>
        /// A null token sends no headers, and a null request sends an empty body, as the GET calls
        /// need. The answer is deserialized only on success. Otherwise the second item is default,
        /// and callers read only res.statusCode.
        /// </summary>
        private static async Task<(CloudAPI.CLOUD_RES, T)> Send<T>(HttpMethod method, string api, object request, string token = null)
        {
            var headers = token == null ? null : new Dictionary<string, string> { { "customer-token", token } };
            var (res, json) = await CloudAPI.SendCloudRequest(method, api, KEY, request == null ? "" : JsonSerializer.Serialize(request), headers);
            return (res, res.bSuccess ? JsonSerializer.Deserialize<T>(json) : default);
        }

        [Fact]
        public async Task RegisteredAccountLogsInRefreshesReadsItsInfoAndLogsOut()
        {
            // A fresh address on each run keeps this account apart from any other registered with
            // the same in-memory sign-in store.
            string email = $"{Guid.NewGuid():N}@mail.test";
            var (res, exists) = await Send<CloudAPI.CHECK_ACCOUNT_EXISTENCE_RES>(HttpMethod.Post, "auth/check-existence", new UsernameRequest(email));
            Assert.True(res.bSuccess);
            Assert.False(exists.bAccountExists);

            var register = new CloudAPI.REGISTER_CUSTOMER_REQ
            {
                Customer = new CloudAPI.CUSTOMER_INFO { EmailAddress = email, FirstName = "Ada", LastName = "Byron", ContryCode = "GB", bSubscribe = true },
                Password = "right horse"
            };
            var (regRes, customer) = await Send<CloudAPI.REGISTER_CUSTOMER_RES>(HttpMethod.Post, "customers", register);
            Assert.True(regRes.bSuccess);
            Assert.False(string.IsNullOrEmpty(customer.CustomerId));
            (res, exists) = await Send<CloudAPI.CHECK_ACCOUNT_EXISTENCE_RES>(HttpMethod.Post, "auth/check-existence", new UsernameRequest(email));
            Assert.True(exists.bAccountExists && exists.bAccountActiated);

            var (wrong, _) = await Send<CloudAPI.LOGIN_TOKEN_RES>(HttpMethod.Post, "auth/login", new LoginRequest(email, "wrong horse"));
            Assert.False(wrong.bSuccess);
            // The sign-in server answers a wrong password with Results.Unauthorized, which is why
            // the test expects 401.
            Assert.Equal(401, wrong.statusCode);

            var (loginRes, login) = await Send<CloudAPI.LOGIN_TOKEN_RES>(HttpMethod.Post, "auth/login", new LoginRequest(email, "right horse"));
            Assert.True(loginRes.bSuccess);
            Assert.Equal(customer.CustomerId, login.CustomerId);
            // The log-in answer carries the lifetimes as text, so ExpiresIn is parsed. The server
            // sends 1800 seconds.
            Assert.True(long.Parse(login.ExpiresIn) > 60);

            var (infoRes, info) = await Send<CloudAPI.GET_CUSTOMERINFO_RES>(HttpMethod.Get, $"customers/{login.CustomerId}", null, login.AccessToken);
            Assert.True(infoRes.bSuccess);
            Assert.Equal((email, "Ada", "GB", true), (info.Email, info.FirstName, info.CountryCode, info.bAddToEmailList));

            var (refreshRes, refresh) = await Send<CloudAPI.REFRESH_TOKEN_RES>(HttpMethod.Post, "auth/refresh-access-token", new RefreshTokenRequest(login.RefreshToken));
            Assert.True(refreshRes.bSuccess);
            Assert.NotEqual(login.AccessToken, refresh.AccessToken);
            // Refreshing removes the old refresh token, so using it a second time hits the
            // BadRequest branch and gives 400.
            var (reused, _) = await Send<CloudAPI.REFRESH_TOKEN_RES>(HttpMethod.Post, "auth/refresh-access-token", new RefreshTokenRequest(login.RefreshToken));
            Assert.Equal(400, reused.statusCode);

            // Logging out drops both the refresh token in the body and the access token in the
            // header. The next read with that access token must therefore give 401.
            var (logoutRes, _) = await Send<CloudAPI.LOGOUT_RES>(HttpMethod.Post, "auth/logout", new RefreshTokenRequest(refresh.RefreshToken), refresh.AccessToken);
            Assert.True(logoutRes.bSuccess);
            var (afterLogout, _) = await Send<CloudAPI.GET_CUSTOMERINFO_RES>(HttpMethod.Get, $"customers/{login.CustomerId}", null, refresh.AccessToken);
            Assert.Equal(401, afterLogout.statusCode);
        }

        [Fact]
        public void LoginCommandToTheRunningServiceEndsWithTheCloudErrorInTheAccountState()
        {
            var client = new QEIPC.Client();
            Assert.True(client.Create(server.ServicePort(), "account-test", "test"));
            var clientIPC = new ClientIPC();
            Assert.True(clientIPC.Start(client, "QE_USER_ACCOUNT"));
            try
            {
                var listener = new StateListener();
                var state = new AccountStateInfoProp.Client();
                Assert.True(state.Subscribe(clientIPC, listener));
                new LoginAccountProp.Client().Set(clientIPC, new ACCOUNT_LOGIN_INFO { Account = "someone@mail.test", Password = "any" });

                ACCOUNT_STATE_INFO last;
                // States arrive in order. The loop skips earlier ones until the state whose
                // previous status was LOGGING, which closes the log-in attempt. Each TryTake waits
                // up to 10 s and fails the test if nothing comes.
                do
                {
                    Assert.True(listener.States.TryTake(out last, 10000));
                }
                while (last.ePreStatus != AccountStatus.LOGGING);
                Assert.Equal((AccountStatus.IDLE, false, AccountError.HTTP_NET_RES_ERROR, "apiKey is empty"),
                    (last.eStatus, last.bLoggedIn, last.ePreStatusError, last.PreStatusMsg));
                state.Unsubscribe(clientIPC);
            }
            finally
            {
                clientIPC.Stop();
                client.Destroy();
            }
        }
    }
}
