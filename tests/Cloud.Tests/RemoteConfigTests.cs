/*
 * Checks that the remote config client reads the global config from the fixture's data folder, and
 * keeps its last good values when a later fetch fails. The file's 172800 is rewritten to 3600, so
 * a matching DumpExpiredTime shows the value came from this fetch. The file's original text is
 * restored in finally.
 */
using QECommon;
using Xunit;

namespace Cloud.Tests
{
    [Collection("cloud")]
    public class RemoteConfigTests(CloudServerFixture server)
    {
        [Fact]
        public async Task RemoteConfigIsFetchedFromTheServerAndAFailureKeepsTheLastOne()
        {
            string file = Path.Combine(server.DataFolder, "quantum_platform", "config", "global.json");
            string original = File.ReadAllText(file);
            File.WriteAllText(file, original.Replace("172800", "3600"));
            var remoteConfig = new QERemoteConfig();
            int refreshed = 0;
            remoteConfig.RemoteConfigRefreshed += () => refreshed++;
            remoteConfig.Initialize();
            try
            {
                Assert.True(await remoteConfig.TryGetRemoteConfig());
                Assert.Equal((true, 3600, 1), (remoteConfig.Sentry.Enable, remoteConfig.Sentry.DumpExpiredTime, refreshed));

                // Deleting the file makes the next fetch fail; the earlier value stays and the
                // refresh count stays at 1.
                File.Delete(file);
                Assert.False(await remoteConfig.TryGetRemoteConfig());
                Assert.Equal((3600, 1), (remoteConfig.Sentry.DumpExpiredTime, refreshed));
            }
            finally
            {
                remoteConfig.Uninitialize();
                File.WriteAllText(file, original);
            }
        }
    }
}
