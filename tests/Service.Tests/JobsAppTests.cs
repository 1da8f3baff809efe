/*
 * Exercises the service's app jobs through real IPC channels, the file system and HTTP. The
 * settings test opens the QE_SERVICE_APP and QE_OSC_PRODUCTS channels on one connection. It sets
 * values on the first channel and polls the second, the app channel and the global settings file
 * until each shows them. Feedback requests are judged only by what appears under folders below the
 * fixture's folder. The single-instance test builds a second Service in-process against a prepared
 * lock file, and the web test reads the local URL from the config client before fetching over
 * loopback.
 */
using System.Net;
using QECommon;
using QEService;
using Xunit;

namespace Service.Tests;

/// <summary>
/// The service's own app jobs: settings and feedback on QE_SERVICE_APP, the single instance, and the local web service.
/// </summary>
[Collection("Service")]
public sealed class JobsAppTests(ServiceFixture service)
{
    [Fact]
    public void AppSettingsReachTheOverlayAndTheSettingsFile()
    {
        QEIPC.Client ipc = service.Connect();
        var app = new ClientIPC();
        var osc = new ClientIPC();
        try
        {
            Assert.True(app.Start(ipc, "QE_SERVICE_APP"));
            Assert.True(osc.Start(ipc, "QE_OSC_PRODUCTS"));
            var language = new APPLanguageCodeProp.Client();
            var overlayLanguage = new LanguageCodeProp.Client();
            // Two codes are set in turn, so the second wait shows that the overlay follows a
            // change rather than a value that was already there.
            foreach (string code in new[] { "ja", "ko" })
            {
                language.Set(app, new STRING(code));
                STRING read = default;
                Assert.True(ServiceFixture.WaitFor(() => overlayLanguage.GetSync(osc, ref read, 500) && read.Name == code), "overlay language: " + read.Name);
            }

            var card = new AlwaysShowLightingCardProp.Client();
            string settings = ProfileManager.GetGlobalProfilePath();
            foreach (byte show in new byte[] { 1, 0 })
            {
                card.Set(app, show);
                // Starts at 0xFF, which equals neither 1 nor 0, so the poll passes only once a
                // read really returns the value that was set.
                byte read = 0xFF;
                Assert.True(ServiceFixture.WaitFor(() => card.GetSync(app, ref read, 500) && read == show));
                // The settings file stores the flag as text, so the byte is compared through
                // ToString, e.g. 1 against "1".
                Assert.True(ServiceFixture.WaitFor(() => DeviceProfile.LoadData(settings, []).Any(p => p.Name == "AlwaysShowLightingCardProf" && p.Value?.ToString() == show.ToString())));
            }

            // A feedback whose folder name the service refuses ('%') makes no folder.
            string feedbackFolder = Directory.CreateDirectory(Path.Combine(service.Folder, "feedback")).FullName;
            var feedback = new FeedbackReqProp.Client();
            feedback.Set(app, new FEEDBACK { Guid = Guid.NewGuid().ToString(), Name = "bad%name", Path = feedbackFolder });
            // An absence can only be shown by waiting, so the sleep gives the service time to act
            // on the refused request before the folder is checked.
            Thread.Sleep(500);
            Assert.Empty(Directory.GetFileSystemEntries(feedbackFolder));

            // Two valid ones: each task folder, with the Result.txt of its cmd.exe run (the stand-in beside the tests), is zipped and removed.
            ServiceFixture.SetEnvironment("PATH", AppContext.BaseDirectory + ":" + Environment.GetEnvironmentVariable("PATH"));
            // A name so long that its zip's name is too long for the file system: the zip fails, and the service goes on.
            string failedFolder = Directory.CreateDirectory(Path.Combine(service.Folder, "feedback-failed")).FullName;
            feedback.Set(app, new FEEDBACK { Guid = Guid.NewGuid().ToString(), Name = new string('n', 201), Path = failedFolder });
            // Result.txt stays inside the task folder because its zip failed, and finding exactly
            // one shows that the run happened. The sleep then lets the failed zip finish before
            // more requests follow.
            Assert.True(ServiceFixture.WaitFor(() => Directory.GetFiles(failedFolder, "Result.txt", SearchOption.AllDirectories).Length == 1));
            Thread.Sleep(500);

            string guid = Guid.NewGuid().ToString();
            // A name that is no single folder name is refused too: no folder is made below the feedback folder.
            feedback.Set(app, new FEEDBACK { Guid = guid, Name = "sub/name", Path = feedbackFolder });
            string[] names = ["first", "second"];
            foreach (string name in names)
            {
                feedback.Set(app, new FEEDBACK { Guid = guid, Name = name, Path = feedbackFolder });
            }
            // The wait ends only when no task folder is left and exactly two files exist, which
            // also shows that the refused "sub/name" request added neither a folder nor a zip.
            Assert.True(ServiceFixture.WaitFor(() => Directory.GetDirectories(feedbackFolder).Length == 0 && Directory.GetFiles(feedbackFolder).Length == 2));
            foreach (string name in names)
            {
                string zip = Assert.Single(Directory.GetFiles(feedbackFolder, "*_" + guid + "_" + name + ".zip"));
                using var archive = System.IO.Compression.ZipFile.OpenRead(zip);
                Assert.Contains(archive.Entries, e => e.Name == "Result.txt");
            }
        }
        finally
        {
            // Channels are stopped before the connection they were started on is destroyed, even
            // when an assertion has failed.
            osc.Stop();
            app.Stop();
            ipc.Destroy();
        }
    }

    [Fact]
    public void ASecondServiceRefusesToStartAndHandsItsCommandLineToTheFirst()
    {
        // The lock file lies beside the global profile, and an empty one is written so that its
        // later contents can come only from the second service.
        string share = Path.Combine(Path.GetDirectoryName(ProfileManager.GetGlobalProfilePath())!, "QUANTUM_SERVER_LOCK.share");
        File.WriteAllBytes(share, []);
        var second = new QEService.Service();
        Assert.Equal(QEService.Service.ProgramExitCode.DUAL_INSTANCE, second.Initialize());
        byte[] data = File.ReadAllBytes(share);
        Assert.True(data.Length > 12);
        // After the first 12 bytes, the file holds UTF-8 text that must include this process's
        // program path, which is the command line handed on.
        Assert.Contains(Environment.GetCommandLineArgs()[0], System.Text.Encoding.UTF8.GetString(data, 12, data.Length - 12));
    }

    /// <summary>
    /// Start needs a listener, but the test only reads the URL, so port changes are ignored.
    /// </summary>
    private sealed class NoListener : IConfigListener
    {
        public void OnIPCPortChanged(ushort ipcPort) { }
    }

    [Fact]
    public async Task LocalWebServiceServesThePageAndItsScript()
    {
        var config = new QEConfig.Client();
        config.Initialize();
        Assert.True(config.Start(new NoListener()));
        string url = config.LocalWebServiceUrl;
        // The URL is read while the client runs, and the client is stopped before any request, so
        // the HTTP checks do not depend on it.
        config.Stop();
        config.Uninitialize();
        Assert.StartsWith("http://127.0.0.1:", url);

        using var http = new HttpClient { BaseAddress = new Uri(url) };
        var page = await http.GetAsync("/firebase");
        Assert.Equal("text/html", page.Content.Headers.ContentType?.MediaType);
        Assert.Contains("/firebase/bundle.js", await page.Content.ReadAsStringAsync());
        var script = await http.GetAsync("/firebase/bundle.js");
        Assert.Equal("text/javascript", script.Content.Headers.ContentType?.MediaType);
        Assert.Contains("logEvent", await script.Content.ReadAsStringAsync());
        // A script path under /firebase with no file behind it must give 404 rather than the page.
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("/firebase/missing.js")).StatusCode);
    }
}
