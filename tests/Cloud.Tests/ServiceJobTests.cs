/*
 * Checks the cloud jobs of the running service against the fixture's servers. The update job must
 * find, download and ready an update. The crash dump uploader must send pending and reported dumps
 * with their logs. The game detection rules must be cached. Tests either subscribe to service
 * properties over IPC or watch files in the fixture's data folders, and poll with the fixture's
 * WaitFor. Each IPC test tears down its client in finally, and the update test also puts the
 * update mode back to public.
 */
using System.Collections.Concurrent;
using QECommon;
using QECommon.Feature;
using Xunit;

namespace Cloud.Tests
{
    /// <summary>The cloud jobs of the running service (started by the fixture) against the stand-in servers.</summary>
    [Collection("cloud")]
    public class ServiceJobTests(CloudServerFixture server)
    {
        /// <summary>
        /// Keeps every status and download percent in arrival order, because the test checks the
        /// whole sequence; only the latest version string is kept.
        /// </summary>
        private sealed class SotaListener : IPropListened<SotaStatusProp, SOTAConfig>, IPropListened<SotaDownloadPercentProp, int>,
            IPropListened<SOTAVersionProp, SOTAVersion>
        {
            /// <summary>
            /// Concurrent queues, because the callbacks fill them while the test thread reads them.
            /// </summary>
            public readonly ConcurrentQueue<SOTAManager.SOTAStatus> Statuses = new();
            public readonly ConcurrentQueue<int> Percents = new();
            public volatile string Version;

            public void OnChanged(in SOTAConfig value) => Statuses.Enqueue(value.Status);

            public void OnChanged(in int value) => Percents.Enqueue(value);

            public void OnChanged(in SOTAVersion value) => Version = value.Version;
        }

        [Fact]
        public void SoftwareUpdateIsFoundDownloadedWithItsProgressAndReady()
        {
            var client = new QEIPC.Client();
            Assert.True(client.Create(server.ServicePort(), "sota-test", "test"));
            var ipc = new ClientIPC();
            Assert.True(ipc.Start(client, "SOTAManager"));
            var listener = new SotaListener();
            var status = new SotaStatusProp.Client();
            var percent = new SotaDownloadPercentProp.Client();
            var version = new SOTAVersionProp.Client();
            try
            {
                Assert.True(status.Subscribe(ipc, listener) && percent.Subscribe(ipc, listener) && version.Subscribe(ipc, listener));
                // the start's own check finds 1.1.0 and (auto update is on) downloads it
                Assert.True(CloudServerFixture.WaitFor(() => listener.Statuses.LastOrDefault() == SOTAManager.SOTAStatus.STATUS_READY && listener.Version != null));
                Assert.Equal("1.1.0", listener.Version);

                // another update server (all of them point at the stand-in): checked and downloaded again, with its progress
                listener.Statuses.Clear();
                listener.Percents.Clear();
                new SotaModeProp.Client().Set(ipc, new SOTAMode { Mode = UpgradeMode.UPDATE_TEST });
                Assert.True(CloudServerFixture.WaitFor(() => listener.Statuses.LastOrDefault() == SOTAManager.SOTAStatus.STATUS_READY));
                // Exactly DOWNLOADING and then READY, with no other status in between or after.
                Assert.Equal([SOTAManager.SOTAStatus.STATUS_DOWNLOADING, SOTAManager.SOTAStatus.STATUS_READY], listener.Statuses.ToArray());
                int[] percents = listener.Percents.ToArray();
                // More than two percents shows progress along the way, not just start and end.
                // Comparing with Order() requires the values to be non-decreasing, and they must
                // end at 100. The values are printed if the count check fails.
                Assert.True(percents.Length > 2, string.Join(",", percents));
                Assert.Equal(percents.Order(), percents);
                Assert.Equal(100, percents[^1]);
                // The merged package is looked up by the fixture's package file name under the
                // service's PatchMerged folder.
                string merged = Path.Combine(CloudServerFixture.ServiceDataFolder, "PatchMerged", server.PackageFile);
                Assert.Equal(300000, new FileInfo(merged).Length);
            }
            finally
            {
                // Restores public mode even after a failed assertion, so later tests start from
                // it.
                new SotaModeProp.Client().Set(ipc, new SOTAMode { Mode = UpgradeMode.UPDATE_PUBLIC });
                version.Unsubscribe(ipc);
                percent.Unsubscribe(ipc);
                status.Unsubscribe(ipc);
                ipc.Stop();
                client.Destroy();
            }
        }

        [Fact]
        public void CrashDumpsAreUploadedWithTheirLogsOnceTheRemoteConfigIsInAndTheServiceKeepsRunning()
        {
            string uploads = Path.Combine(server.DataFolder, "uploads");
            // Returns the first upload folder that holds both the dump, stored as
            // upload_file_minidump_ plus its file name, and a sentry.txt. It returns null when
            // there is no uploads folder or no matching folder yet.
            string Upload(string dump) => Directory.Exists(uploads) ? Directory.GetDirectories(uploads).FirstOrDefault(folder =>
                File.Exists(Path.Combine(folder, "upload_file_minidump_" + Path.GetFileName(dump))) && File.Exists(Path.Combine(folder, "sentry.txt"))) : null;

            // the pending dump whose logs were collected: sent with them
            Assert.True(CloudServerFixture.WaitFor(() => Upload(server.DumpFile) != null));
            string upload = Upload(server.DumpFile);
            // The uploaded minidump must hold the fixture's dump text, its log must come along as
            // log_file_ plus the log's name, and sentry.txt must name SERVER as the source.
            Assert.Equal("MDMP dump of the run", File.ReadAllText(Path.Combine(upload, "upload_file_minidump_" + Path.GetFileName(server.DumpFile))));
            Assert.True(File.Exists(Path.Combine(upload, "log_file_" + Path.GetFileName(server.DumpLogFile))));
            Assert.Contains("\"source\":\"SERVER\"", File.ReadAllText(Path.Combine(upload, "sentry.txt")));
            // sent: the uploader removes the dump and its logs
            Assert.True(CloudServerFixture.WaitFor(() => !File.Exists(server.DumpFile) && !File.Exists(server.DumpLogFile)));

            // a dump that a process reports on the crash dump channel
            string reported = Path.Combine(Path.GetTempPath(), $"crash-{Guid.NewGuid():N}.dmp");
            // The unique name keeps runs from colliding; the file is deleted in finally if it is
            // still there.
            File.WriteAllText(reported, "MDMP dump of the app");
            var client = new QEIPC.Client();
            Assert.True(client.Create(server.ServicePort(), "dump-test", "test"));
            var ipc = new ClientIPC();
            var sota = new ClientIPC();
            try
            {
                Assert.True(ipc.Start(client, "QE_IPC_CRASH_DUMP"));
                // Reporting the path with source APP on the crash dump channel hands this file to
                // the uploader.
                new CrashDumpInfoProp.Client().Set(ipc, new DUMP_FILE_INFO { Source = DumpSource.APP, FilePath = reported });

                // the pending dump without its logs, then the reported one, one upload every 10 s: the logs are collected
                // first; the cmd.exe stand-in writes nothing into the collect folder (it gets the empty temp folder as a
                // stray quote), so the zip holds that folder alone
                foreach (var (dump, source) in new[] { (server.DumpWithoutLogsFile, "SERVER"), (reported, "APP") })
                {
                    // Each dump gets up to 60000 ms, and its path is the failure message; the
                    // order of the array matches the order of the uploads.
                    Assert.True(CloudServerFixture.WaitFor(() => Upload(dump) != null, 60000), dump);
                    upload = Upload(dump);
                    Assert.Contains($"\"source\":\"{source}\"", File.ReadAllText(Path.Combine(upload, "sentry.txt")));
                    // Exactly one zipped log file must come with each dump.
                    string logs = Directory.GetFiles(upload, "log_file_*.zip").Single();
                    using (var zip = System.IO.Compression.ZipFile.OpenRead(logs))
                    {
                        // The zip's only entry is a folder: an empty Name means the entry's full
                        // name ends in a separator, and that name starts with the dump's file name
                        // without extension.
                        var folder = zip.Entries.Single();
                        Assert.Equal("", folder.Name);
                        Assert.StartsWith(Path.GetFileNameWithoutExtension(dump), folder.FullName);
                    }
                    // The uploader removes each dump once it has been sent.
                    Assert.True(CloudServerFixture.WaitFor(() => !File.Exists(dump)));
                }

                // the service still answers a client
                Assert.True(sota.Start(client, "SOTAManager"));
                var version = new SOTAVersion();
                // A synchronous read with a 5000 ms timeout shows the service still answers after
                // handling the dumps.
                Assert.True(new SOTAVersionProp.Client().GetSync(sota, ref version, 5000));
            }
            finally
            {
                sota.Stop();
                ipc.Stop();
                client.Destroy();
                // The reported dump is usually already removed; File.Delete does not throw for a
                // missing file.
                File.Delete(reported);
            }
        }

        [Fact]
        public void GameDetectionRulesAreFetchedAndCached()
        {
            string cache = Path.Combine(CloudServerFixture.ServiceDataFolder, "GameDetection", "GameDetectionCloudConfig.ini");
            // Waits until the cached rules file exists and contains the rules version the fixture
            // serves.
            Assert.True(CloudServerFixture.WaitFor(() => File.Exists(cache) && File.ReadAllText(cache).Contains(server.RulesVersion)));
        }
    }
}
