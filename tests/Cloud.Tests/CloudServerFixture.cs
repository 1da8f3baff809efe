/*
 * Prepares everything the cloud tests need, in a fixed order. First it copies the data folder,
 * then starts the servers on port 0 and reads back the port actually bound. It then publishes that
 * address and the service data root through environment variables, writes the update, rules and
 * pending dumps, and only then starts the service process, which inherits those variables.
 * Start-up is complete once the service prints "Service started.". On disposal the service is
 * asked to exit, killed after 30 s if it has not, and then the servers stop and both temporary
 * folders are deleted. xUnit creates one instance for the whole "cloud" collection through
 * CloudCollection.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using QECommon;
using Xunit;

namespace Cloud.Tests
{
    /// <summary>
    /// The stand-in servers on a free port of 127.0.0.1, with a data folder of their own; the cloud addresses point at them.
    /// The data folder gets the run's own software update (version 1.1.0, one delta package) and game-detection rules, the
    /// service data folder two crash dumps left pending by an earlier run; then the service starts as a process of its own
    /// (its program folder holds the files that it reads beside itself, the cmd.exe stand-in beside the tests is on its
    /// PATH), as `PATH=$PWD/stubs:$PATH dotnet run --project 004_QECommon/service`.
    /// </summary>
    public sealed class CloudServerFixture : IAsyncLifetime, QECommon.IConfigListener
    {
        /// <summary>
        /// Each of these names carries a fresh Guid, so runs and parallel processes never share
        /// folders, file names or the rules version that tests look for.
        /// </summary>
        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), $"qe-cloud-{Guid.NewGuid():N}");
        /// <summary>
        /// This is static, so it is known before any instance exists. It still gets a new Guid in
        /// each test process.
        /// </summary>
        public static readonly string ServiceDataRoot = Path.Combine(Path.GetTempPath(), $"qe-cloud-root-{Guid.NewGuid():N}");
        public static readonly string ServiceDataFolder = Path.Combine(ServiceDataRoot, "QuantumENGINE");
        public string RulesVersion { get; } = Guid.NewGuid().ToString("N");
        public string PackageFile { get; } = $"tool-{Guid.NewGuid():N}.txt";
        public string DumpFile { get; } = Path.Combine(Path.GetTempPath(), $"crash-{Guid.NewGuid():N}.dmp");
        /// <summary>
        /// This is set by SeedPendingDump as the dump's name with .zip in place of .dmp.
        /// </summary>
        public string DumpLogFile { get; private set; }
        public string DumpWithoutLogsFile { get; } = Path.Combine(Path.GetTempPath(), $"crash-{Guid.NewGuid():N}.dmp");
        private WebApplication m_App;
        private Process m_Service;

        public async Task InitializeAsync()
        {
            CopyFolder(Path.Combine(AppContext.BaseDirectory, "data"), DataFolder);
            // Port 0 lets the OS choose a free port. The bound address can only be read from
            // IServerAddressesFeature after StartAsync.
            m_App = StandInServers.Program.Build(["--urls", "http://127.0.0.1:0", "--data", DataFolder]);
            await m_App.StartAsync();
            string address = m_App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Environment.SetEnvironmentVariable(QEACCOUNT.CloudServer.SETTING, address);
            Environment.SetEnvironmentVariable("QE_SERVICE_DATA_ROOT", ServiceDataRoot);
            WriteSoftwareUpdate();
            // File.WriteAllText does not create folders, so quantum_platform/config has to come
            // with the copied data.
            File.WriteAllText(Path.Combine(DataFolder, "quantum_platform", "config", "game_detection.json"),
                $$"""{ "schema_version": 1, "config_version": "{{RulesVersion}}", "refresh_interval": 86400, "detect_rule": {} }""");
            SeedPendingDump();

            // the service's output beside this one: tests/Cloud.Tests/bin/<configuration>/<framework>/
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // The output folder is <root>/tests/Cloud.Tests/bin/<configuration>/<framework>, and
            // five parents up from <framework> is <root>. The service is then looked up under the
            // same <configuration> and <framework> names.
            string root = output.Parent.Parent.Parent.Parent.Parent.FullName;
            string program = Path.Combine(root, "004_QECommon", "service", "bin", output.Parent.Name, output.Name, "QuantumService");
            var start = new ProcessStartInfo(program) { RedirectStandardInput = true, RedirectStandardOutput = true };
            // The ':' separator is the Unix one. Putting the test output first makes its cmd.exe
            // be found before any other.
            start.Environment["PATH"] = AppContext.BaseDirectory + ":" + Environment.GetEnvironmentVariable("PATH");
            m_Service = Process.Start(start);
            string line;
            // Output is read until the start line or end of stream. A null line means the service
            // closed its output without starting, and the assertion below then fails.
            while ((line = m_Service.StandardOutput.ReadLine()) != null && !line.StartsWith("Service started."))
            {
            }
            Assert.NotNull(line);
            // The rest of the output is drained without waiting, so the redirected pipe does not
            // fill up and block the service.
            _ = m_Service.StandardOutput.ReadToEndAsync();
        }

        public async Task DisposeAsync()
        {
            m_Service.StandardInput.WriteLine("exit");
            if (!m_Service.WaitForExit(30000))
            {
                m_Service.Kill();
            }
            await m_App.StopAsync();
            Directory.Delete(DataFolder, true);
            Directory.Delete(ServiceDataRoot, true);
        }

        /// <summary>The service's IPC port, as its shared config publishes it to the clients.</summary>
        public ushort ServicePort()
        {
            // The config client is started with this fixture as its listener, read once for the
            // port, and shut down again.
            var config = new QEConfig.Client();
            config.Initialize();
            Assert.True(config.Start(this));
            ushort port = config.IPCPort;
            config.Stop();
            config.Uninitialize();
            return port;
        }

        /// <summary>
        /// Polls every 50 ms and returns true as soon as the condition holds. After the deadline
        /// (20 s by default) it returns false without checking again.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 20000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        private void WriteSoftwareUpdate()
        {
            string sota = Path.Combine(DataFolder, "quantum_platform", "sota");
            string package = Path.Combine(sota, "1.1.0", "delta", "1.0_to_1.1.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(package));
            // The entry stores 300000 random bytes uncompressed, so the package is a little over
            // 300 KB. The using block closes the archive before the hash below reads it.
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                using var entry = zip.CreateEntry(PackageFile, CompressionLevel.NoCompression).Open();
                entry.Write(RandomNumberGenerator.GetBytes(300000));
            }
            // The hash is taken over the finished zip and written in lowercase hex into the
            // package entry of ota_config.json.
            string sha = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(package))).ToLowerInvariant();
            File.WriteAllText(Path.Combine(sota, "sota_config.json"),
                """{ "OTAConfig": { "windows_x64": { "url": "1.1.0/ota_config.json", "version": "1.1.0" } } }""");
            File.WriteAllText(Path.Combine(sota, "1.1.0", "ota_config.json"), $$"""
                { "OTAConfig": { "delta": { "min_version_required": "1.0.0", "packages": [ { "version": "1.1.0", "date": "2026-12-01",
                  "url": "delta/1.0_to_1.1.zip", "whats_new": "whats_new/1.1.0.json", "sha": "{{sha}}" } ] } } }
                """);
            Directory.CreateDirectory(Path.Combine(sota, "1.1.0", "whats_new"));
            File.WriteAllText(Path.Combine(sota, "1.1.0", "whats_new", "1.1.0.json"), """{ "whats_new": { "en": [ "Faster start" ] } }""");
        }

        /// <summary>
        /// Two dumps that an earlier run queued, the first with its logs already collected, the second (as a crashed service
        /// leaves it) without them yet: the uploader sends them once the remote config is in.
        /// </summary>
        private void SeedPendingDump()
        {
            // The queue is written through the same DeviceProfile and DumpFileInfoProf types the
            // service uses. The profile is started on the service data folder's DumpFileInfo.json,
            // and Set comes before Stop so the enqueued dumps are held in the profile when it
            // stops. The second entry names a .zip that is never created.
            File.WriteAllText(DumpFile, "MDMP dump of the run");
            DumpLogFile = Path.ChangeExtension(DumpFile, ".zip");
            using (var zip = ZipFile.Open(DumpLogFile, ZipArchiveMode.Create))
            {
                using var writer = new StreamWriter(zip.CreateEntry("QuantumServer.log").Open());
                writer.Write("log of the run");
            }
            var profile = new QEService.DeviceProfile();
            var queue = new DumpFileInfoProf();
            queue.Register(profile, new Queue<DUMP_FILE_INFO_EX>());
            Directory.CreateDirectory(ServiceDataFolder);
            Assert.True(profile.Start(Path.Combine(ServiceDataFolder, "DumpFileInfo.json")));
            var pending = queue.Get();
            pending.Enqueue(new DUMP_FILE_INFO_EX
            {
                SessionID = 1,
                Info = new DUMP_FILE_INFO { Source = DumpSource.SERVER, FilePath = DumpFile },
                Timestamp = DateTime.Now,
                LogPath = DumpLogFile
            });
            File.WriteAllText(DumpWithoutLogsFile, "MDMP dump of the crashed service");
            pending.Enqueue(new DUMP_FILE_INFO_EX
            {
                SessionID = 2,
                Info = new DUMP_FILE_INFO { Source = DumpSource.SERVER, FilePath = DumpWithoutLogsFile },
                Timestamp = DateTime.Now,
                LogPath = Path.ChangeExtension(DumpWithoutLogsFile, ".zip")
            });
            queue.Set(pending);
            profile.Stop();
            queue.Unregister();
        }

        /// <summary>
        /// Copies files recursively, creating each target folder on the way. Folders without files
        /// are not copied, and File.Copy throws if a target exists, which the fresh Guid folder
        /// rules out.
        /// </summary>
        private static void CopyFolder(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>
        /// The port is read once in ServicePort, so change notices are ignored.
        /// </summary>
        public void OnIPCPortChanged(ushort ipcPort)
        {
        }
    }

    [CollectionDefinition("cloud")]
    public class CloudCollection : ICollectionFixture<CloudServerFixture>
    {
    }
}
