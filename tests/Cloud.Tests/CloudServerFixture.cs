using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Cloud.Tests
{
    /// <summary>The stand-in servers on a free port of 127.0.0.1, with a data folder of their own; the cloud addresses point at them.</summary>
    public sealed class CloudServerFixture : IAsyncLifetime
    {
        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), $"qe-cloud-{Guid.NewGuid():N}");
        private WebApplication m_App;

        public async Task InitializeAsync()
        {
            CopyFolder(Path.Combine(AppContext.BaseDirectory, "data"), DataFolder);
            m_App = StandInServers.Program.Build(["--urls", "http://127.0.0.1:0", "--data", DataFolder]);
            await m_App.StartAsync();
            string address = m_App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Environment.SetEnvironmentVariable(QEACCOUNT.CloudServer.SETTING, address);
        }

        public async Task DisposeAsync()
        {
            await m_App.StopAsync();
            Directory.Delete(DataFolder, true);
        }

        private static void CopyFolder(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }
    }

    [CollectionDefinition("cloud")]
    public class CloudCollection : ICollectionFixture<CloudServerFixture>
    {
    }
}
