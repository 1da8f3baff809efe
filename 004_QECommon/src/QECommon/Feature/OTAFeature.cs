/*
 * Checks a server for a newer build and stages its update package, recording progress in a JSON
 * file kept in the process folder. CheckOTAStatus downloads the server description file and
 * compares versions. It then downloads the server OTA config and its what's-new files, and writes
 * release notes and the target version. GetMergedPackage downloads the delta or full packages,
 * copies them into a staging folder and records the result. The download step reads
 * m_ServerConfigInfo, m_ServerOTAConfigPath and m_bFullMode, which the check stores on the same
 * instance, so the check must run first. Only one operation holds m_pCurrentHttpClientCTS at a
 * time, and CancelAction cancels it.
 */
using System.Text.Json;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Text.Json.Nodes;
using QuantumServer;

namespace QECommon.Feature;

/// <summary>
/// Owns one HttpClient and the temporary download root OTA_ROOT_PATH. Disposing, or finalizing, the
/// object deletes that root. Packages staged in PATCH_MERGED_PATH and PATCH_INSTALL_PATH live under
/// the service data folder, so they survive that cleanup.
/// </summary>
internal class OTAFeature : IDisposable
{
    //thread count to download OTA packages
    private const int MAX_DOWNLOAD_THREAD_COUNT = 4;
    private const int MIN_DOWNLOAD_CHUNK_SIZE = 1024 * 1024;
    /// <summary>
    /// Buffer size used by SingleThreadDownload for each read, 80 * 1024 = 81,920 bytes.
    /// </summary>
    private const int DEFAULT_SIZE = 80 * 1024; // default chunk size 80K
    /// <summary>
    /// Default for max_retry_count when the local JSON lacks it. CheckOTAStatus stops downloading
    /// once failed_count reaches that value.
    /// </summary>
    private const int MAX_RETRY_COUNT = 3;
    
    /**
     * the package of product that need to be updated
     */
    private static readonly string PATCH_MERGED_PATH = Path.Combine(UtilPath.GetServiceDataFolder(), "PatchMerged");
    /**
     * the installation folder that need download the OTA updater to.
     */
    private static readonly string PATCH_INSTALL_PATH = Path.Combine(UtilPath.GetServiceDataFolder(), "Installer");

    /**
     * the update backup path, for recovery usage.
     */
    private static readonly string BACKUP_PATH = Path.Combine(Path.GetTempPath(), "Backup"); // use macos path as default

     /**
    * mapping different ota servers with upgrade mode
    */
    private static readonly Dictionary<UpgradeMode, OTAServerConfig> OTA_SERVER_CONFG = new Dictionary<UpgradeMode, OTAServerConfig>
    {
        {
            UpgradeMode.UPDATE_PUBLIC,
            new OTAServerConfig
            {
                URL = SwUpdateConfig.UPDATE_UPGRADE_URL[0],
                Path = SwUpdateConfig.SW_UPDATE_DESCRIPTION_DIRECTORY
            }
        },
        {
            UpgradeMode.UPDATE_DEV,
            new OTAServerConfig
            {
                URL = SwUpdateConfig.UPDATE_UPGRADE_URL[2],
                Path = SwUpdateConfig.SW_UPDATE_DESCRIPTION_DIRECTORY
            }
        },
        {
            UpgradeMode.UPDATE_TEST,
            new OTAServerConfig
            {
                URL = SwUpdateConfig.UPDATE_UPGRADE_URL[1],
                Path = SwUpdateConfig.SW_UPDATE_DESCRIPTION_DIRECTORY
            }
        }
    };

    /*
     * Takes lower priority, we need a special folder to download packages. we cannot use the installation folder.
     * So, we use the system temp folder.
     */
    private static readonly string OTA_ROOT_PATH = Path.Combine(Path.GetTempPath(), "QEOTA_PACKAGE");
    /// <summary>
    /// Token source of the operation in flight. Each operation first verifies that it is null, then
    /// creates it, then disposes and nulls it in a finally block. This lets CancelAction reach
    /// whichever download is running.
    /// </summary>
    private CancellationTokenSource? m_pCurrentHttpClientCTS = null;
    
    /// <summary>
    /// Shared by every request in this class. It is set up once in the constructor and disposed
    /// only through Dispose(true).
    /// </summary>
    private readonly HttpClient m_HttpClient = new HttpClient();
    /// <summary>
    /// Holds (version, url, sha) entries. DownloadFiles replaces each url with the local file or
    /// extracted folder path, and AssembleOTAPackage reads the second item as that local path.
    /// </summary>
    private readonly List<(string, string, string)> m_DownloadList = new List<(string, string, string)>();  //used to store a list of tuples of packages to download. version, url, sha
    /// <summary>
    /// localPath first holds the server URL of a what's-new file. DownloadOTAConfigPackage
    /// overwrites it with the downloaded path before WriteReleaseNotesAndTargetVersion opens it.
    /// </summary>
    private readonly List<(string version, string dateFromServer, string localPath)> m_WhatsNewList = new List<(string version, string dateFromServer, string localPath)>(); // version, date, download_url

    /// <summary>
    /// Stored in the local config's "result". The constructor keeps an existing temp root only when
    /// the saved result equals this value.
    /// </summary>
    private readonly string RESULT_READY = "ready";
    private readonly string RESULT_DOWNLOAD_FAILED = "download_failed";
    private readonly string m_OTAConfigKey = string.Empty;
    /// <summary>
    /// Replaced by DownloadOTAConfigPackage while CheckOTAStatus runs. DownloadOTAPackage later
    /// uses it to pick the mode and the package URLs.
    /// </summary>
    private OTAServerConfigInfo m_ServerConfigInfo = new OTAServerConfigInfo();
    
    private readonly string m_OTALocalConfigFileName = "OTALocalConfig.json";
    /// <summary>
    /// Full path of OTALocalConfig.json beside the running process. LoadConfigFromFile throws
    /// FileNotFoundException when the file is absent, and most callers catch that and log it.
    /// </summary>
    private readonly string m_LocalConfigPath;

    /// <summary>
    /// Root and path together form every server URL by string concatenation. For example, root
    /// "&lt;root&gt;/" with path "sota" gives "&lt;root&gt;/sota/&lt;description file&gt;".
    /// SwitchOTAServer replaces both.
    /// </summary>
    private string m_ServerRootURL = SwUpdateConfig.UPDATE_UPGRADE_URL[0];
    private string m_QuantumSotaPath = SwUpdateConfig.SW_UPDATE_DESCRIPTION_DIRECTORY;
    private string m_SotaConfigURL = string.Empty;
    /// <summary>
    /// Directory part of the server's OTA config path, set by CheckOTAStatus. For example, OTAPath
    /// "v2/ota.json" gives "v2". DownloadOTAPackage resolves package URLs under it.
    /// </summary>
    private string m_ServerOTAConfigPath = string.Empty;
    /// <summary>
    /// Set either from the saved config when CheckOTAStatus returns ReadyToInstall, or by
    /// DownloadOTAPackage in full mode. SetStatus then persists it.
    /// </summary>
    private string m_FullPackagePath = string.Empty;
    /// <summary>
    /// Sits inside OTA_ROOT_PATH, so every deletion of the root also removes downloaded packages
    /// and what's-new files.
    /// </summary>
    private static readonly string OTA_PACKAGE_PATH = Path.Combine(OTA_ROOT_PATH, "packages");  //an tmp folder (based on different product platform) to store the OTA packages
    /// <summary>
    /// Lies under OTA_PACKAGE_PATH, so it is removed together with the temp root.
    /// </summary>
    public static readonly string OTA_UPDATER_PATH = Path.Combine(OTA_PACKAGE_PATH, "QuantumUpdaterUI.app/Contents/MacOS/QuantumUpdater"); // the executable path in the OTA package
    /// <summary>
    /// Set by DownloadOTAConfigPackage and again by DownloadOTAPackage, using the same
    /// minimum-version rule. When the server config has a null delta section, the previous value is
    /// kept.
    /// </summary>
    private bool m_bFullMode=false;
    private bool m_bDisposed = false;
    private SOTAVersion m_TargetVersion;
    /// <summary>
    /// Fixes the platform key that GetServerSotaConfig looks up, builds the local config path and
    /// the description URL, and sets up the temp root.
    /// </summary>
    public OTAFeature()
    {
        m_OTAConfigKey = "windows_x64";

        m_LocalConfigPath = UtilPath.GetCurrentProcessFolder();
        // The HttpClient is configured before any request is sent, because every later download
        // uses it.
        HttpClientExtensions.ConfigureHttpClientAsBrowser(m_HttpClient);
        m_LocalConfigPath = Path.Combine(m_LocalConfigPath, m_OTALocalConfigFileName);
        // The description file name is appended after a slash, for example "<root>" + "sota" + "/"
        // + file name.
        m_SotaConfigURL = m_ServerRootURL + m_QuantumSotaPath + "/" + SwUpdateConfig.SW_UPDATE_DESCRIPTION_FILENAME;

        // An existing temp root is reused only when the saved result is "ready". Any other result
        // wipes the root and recreates it empty. In this branch LoadConfigFromFile throws if
        // OTALocalConfig.json is missing, and nothing here catches that.
        if (Directory.Exists(OTA_ROOT_PATH))
        {
            string otaConfigResult = LoadConfigFromFile<OTALocalConfigInfo>(m_LocalConfigPath).Result;
            if (otaConfigResult != RESULT_READY)
            {
                Directory.Delete(OTA_ROOT_PATH, true);
                Directory.CreateDirectory(OTA_ROOT_PATH);
            }
        }
        else
        {
            // Created up front so later downloads into OTA_ROOT_PATH have a folder to write into.
            Directory.CreateDirectory(OTA_ROOT_PATH);
        }
    }

    /// <summary>
    /// If Dispose already ran, this only repeats the temp-root deletion through Dispose(false).
    /// Otherwise it calls Dispose(), which also disposes the HttpClient and suppresses further
    /// finalization.
    /// </summary>
    ~OTAFeature()
    {
        if( m_bDisposed)
        {
            Dispose(false);
        }
        else
        {
            Dispose();
        }
    }
    /// <summary>
    /// Suppressing finalization after Dispose(true) keeps the finalizer from running the cleanup a
    /// second time.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    
    /// <summary>
    /// Reflects the last check or download, or the mode restored from the config when
    /// CheckOTAStatus returned ReadyToInstall.
    /// </summary>
    public bool IsFullMode()
    {
        return m_bFullMode;
    }

#region Release Notes
    /// <summary>
    /// Reads target_version from the local config, so it reflects whatever the last successful
    /// check wrote. The release notes text is fixed. Exceptions from loading the config are not
    /// caught here.
    /// </summary>
    public SOTAVersion GetTargetVersion()
    {
        var localConfig = LoadConfigFromFile<OTALocalConfigInfo>(m_LocalConfigPath);
        m_TargetVersion.Version = localConfig.TargetVersion;
        m_TargetVersion.ReleaseNotes = @"this is a demo notes.";
        return m_TargetVersion;
    }
    

    /// <summary>
    /// switch the ota server to use, for internal usage
    /// </summary>
    /// <param name="mode">OTAServiceType to used</param>
    public void SwitchOTAServer(UpgradeMode mode)
    {
        // An unknown mode is only logged; the URLs and the local config stay unchanged.
        if (OTA_SERVER_CONFG.TryGetValue(mode, out var config))
        {
            QEDebug.Log.Info($"OTAFeature: switch server to {mode}");
            m_ServerRootURL = config.URL;
            m_QuantumSotaPath = config.Path;
            // Rebuilt so the next check fetches the description from the newly selected server.
            m_SotaConfigURL = m_ServerRootURL + m_QuantumSotaPath + "/" + SwUpdateConfig.SW_UPDATE_DESCRIPTION_FILENAME;

            // reset local config
            var localConfig = LoadConfigFromFile<OTALocalConfigInfo>(m_LocalConfigPath);
            //clean temp data
            if (Directory.Exists(OTA_ROOT_PATH))
            {
                // Downloaded data from the previous server is dropped. The reset below also clears
                // target_version, so the next check treats any newer server version as a new
                // target. version, failed_count and max_retry_count are kept.
                Directory.Delete(OTA_ROOT_PATH, true);
            }
            //clean localconfig
            localConfig.IsFullMode = false;
            localConfig.FullPkgPath = "";
            localConfig.DownloadFolderSha = "";
            localConfig.PackageFolder = "";
            localConfig.Result = "";
            localConfig.ReleaseNotes = new List<ReleaseNote>();
            localConfig.TargetVersion = "";
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                WriteIndented = true
            };
            // Written back with indentation. This method has no try block, so a missing or invalid
            // config file throws to the caller.
            File.WriteAllText(m_LocalConfigPath, JsonSerializer.Serialize(localConfig, options));
        }
        else
        {
            QEDebug.Log.Error($"OTAFeature: unknown OTAServiceType {mode}");
        }
    }

    /// <summary>
    /// Fetches the server description and requires its version to equal currentVersion, or the
    /// local version when currentVersion is empty. It then downloads the OTA config into
    /// ota_patch.json and the full package's release notes next to it, and stores them sorted by
    /// version in the local config. AssembleOTAPackage calls it with the target version after
    /// copying a full package. Any failure returns false.
    /// </summary>
    public bool UpdateReleaseNotes(string currentVersion="")
    {
        try
        {
            // When called from AssembleOTAPackage, the finally block in DownloadOTAPackage has
            // already cleared the token source, so this check holds.
            QEDebug.QE.Verify(m_pCurrentHttpClientCTS == null);
            m_pCurrentHttpClientCTS = new CancellationTokenSource();
            var serverConfig = DownloadServerSotaConfig(m_pCurrentHttpClientCTS.Token);
            if (serverConfig == null)
            {
                QEDebug.Log.Error($"OTAFeature: DownloadServerSotaConfig failed");
                return false;
            }

            var localConfig = LoadConfigFromFile<OTALocalConfigInfo>(m_LocalConfigPath);
            // For example, if currentVersion is empty and the local version is "1.3.0", the server
            // must report exactly "1.3.0" under CompareVersion.
            string checkVersion = string.IsNullOrEmpty(currentVersion) ? localConfig.Version : currentVersion;
            // Any difference fails, whether the server version is newer or older.
            if (CompareVersion(serverConfig.Version, checkVersion) != 0)
            {
                QEDebug.Log.Error($"OTAFeature: local version {localConfig.Version} != server version {serverConfig.Version}");
                return false;
            }
            var otaConfigURL = m_ServerRootURL + m_QuantumSotaPath + "/" + serverConfig.OTAPath;
            // Fixed name inside the temp root. DownloadConfigFile deletes an older copy before
            // downloading.
            var otaConfigPath = Path.Combine(OTA_ROOT_PATH, "ota_patch.json");
            if (!DownloadConfigFile(otaConfigURL, otaConfigPath, m_pCurrentHttpClientCTS.Token))
            {
                QEDebug.Log.Error($"Download patch.json failed");
                return false;
            }

            var otaDownloadCfgInfo = LoadConfigFromFile<OTAServerConfigInfo>(otaConfigPath);
            if (string.IsNullOrEmpty(otaDownloadCfgInfo.OTAConfig.FullPackage.ReleaseNotePath))
            {
                QEDebug.Log.Error("OTAFeature: no release note path");
                return false;
            }
            // The trailing slash makes relative paths resolve inside the folder. Without it, the
            // last path segment would be replaced.
            var baseOTAConfgURL = new Uri(new Uri(m_ServerRootURL), $"{m_QuantumSotaPath}/");

            _ = LoadConfigFromFile<OTALocalConfigInfo>(m_LocalConfigPath);
            string fullpath =  Path.GetDirectoryName(serverConfig.OTAPath) ?? String.Empty;
            // For example, OTAPath "v2/ota.json" and release note path
            // "whats_new/release_notes.json" resolve to
            // "<root>/sota/v2/whats_new/release_notes.json".
            Uri fullReleaseNoteURL = new Uri(baseOTAConfgURL, Path.Combine(fullpath, otaDownloadCfgInfo.OTAConfig.FullPackage.ReleaseNotePath));
            var releaseNotePath = Path.Combine(OTA_ROOT_PATH, "release_notes.json");
            if (!DownloadConfigFile(fullReleaseNoteURL.ToString(), releaseNotePath, m_pCurrentHttpClientCTS.Token))
            {
                QEDebug.Log.Error("OTAFeature: download release_notes.json failed");
                return false;
            }
            var fullPackageReleaseNote = LoadConfigFromFile<FullPackageReleaseNotes>(releaseNotePath);
            //sort the full package's release note
            localConfig.ReleaseNotes=fullPackageReleaseNote.ReleaseNotes;
            localConfig.ReleaseNotes.Sort((x, y) => CompareVersion(x.Version, y.Version));
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                WriteIndented = true
            };
            File.WriteAllText(m_LocalConfigPath, JsonSerializer.Serialize(localConfig, options));
            QEDebug.Log.Info($"OTAFeature: LocalConfig ReleaseNotes Updated");
            return true;
        }
        catch (Exception ex)
        {
            // Any exception, including a version segment that CompareVersion cannot parse, ends
            // here as false.
            QEDebug.Log.Info($"OTAFeature: UpdateReleaseNotes exception {ex.Message}");
            return false;
        }
        finally
        {
            // Always runs, so a later operation can create its own token source even after a
            // failure.
            m_pCurrentHttpClientCTS?.Dispose();
            m_pCurrentHttpClientCTS = null;
        }
    }

    /// <summary>
    /// Returns null when cancellation is already requested, when GetServerSotaConfig returns null
    /// or a config with an empty version or path, or when it throws.
    /// </summary>
    private ServerSotaConfig? DownloadServerSotaConfig(CancellationToken token)
    {
        try
        {
            if (token.IsCancellationRequested)
            {
                QEDebug.Log.Info("OTAFeature: DownloadServerSotaConfig cancelled!");
                return null;
            }
            var serverConfig = GetServerSotaConfig(token);
            if (serverConfig == null || string.IsNullOrEmpty(serverConfig.OTAPath) || string.IsNullOrEmpty(serverConfig.Version))
            {
                QEDebug.Log.Error("OTAFeature: Invalid ServerSotaConfig");
                return null;
            }
            return serverConfig;
        }
        catch (Exception ex)
        {
            QEDebug.Log.Error("OTAFeature DownloadServerSotaConfig exception " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Deletes any existing copy first, so a success always leaves a freshly downloaded file. The
    /// call blocks on the async download, and only DOWNLOAD_SUCCEED counts as success.
    /// </summary>
    private bool DownloadConfigFile(string url, string filePath, CancellationToken token)
    {
        try
        {
            if (token.IsCancellationRequested)
            {
                QEDebug.Log.Info($"OTAFeature: DownloadConfigFile cancelled!");
                return false;
            }
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            UtilDownload.DownloadState s = UtilDownload.DownloadFileAsync(url, filePath, null, int.MaxValue, token).Result;
            if (s != UtilDownload.DownloadState.DOWNLOAD_SUCCEED)
            {
                QEDebug.Log.Error($"OTAFeature: download patch.json failed {s}");
                return false;
            }
            return true;
            
        }catch(Exception ex)
        {
            QEDebug.Log.Error("OTAFeature: download url exception " + ex.Message);
            return false;
        }
    }
    #endregion

    /// <summary>
    /// Records the outcome of GetMergedPackage. DownloadFailed also increments failed_count, which
    /// CheckOTAStatus compares with max_retry_count. The staged location is saved too: the full
    /// package path in full mode, otherwise the merged folder.
    /// </summary>
    private void SetStatus(Status status)
    {
        try
        {
            var localConfig = LoadConfigFromFile<OTALocalConfigInfo>(m_LocalConfigPath);
            switch (status)
            {
                case Status.Ready:
                    localConfig.Result = RESULT_READY;
                    break;
                case Status.DownloadFailed:
                    localConfig.Result = RESULT_DOWNLOAD_FAILED;
                    localConfig.FailedCount++;
                    break;
                default:
                    // Only Ready and DownloadFailed have a meaning here; Idle and Failed are not
                    // expected.
                    QEDebug.QE.Verify(false, "OTAFeature: only set Ready or DownloadFailed status");
                    break;
            }
            if(m_bFullMode)
            {
                localConfig.FullPkgPath = GetFullPackagePath();
            }
            else
            {
                localConfig.PackageFolder = GetMergedPath();
            }
            //save to json
            var options = new JsonSerializerOptions { WriteIndented = true };
            string updatedJson = JsonSerializer.Serialize(localConfig, options);
            File.WriteAllText(m_LocalConfigPath, updatedJson);

        }catch( Exception ex)
        {
            // Failures are only logged, so callers cannot tell whether the status was saved.
            QEDebug.Log.Error("OTAFeature: SetStatus failed. " + ex.Message);
        }
    }
    
    /// <summary>
    /// check if an ota needed or not
    /// </summary>
    /// <returns>ota status</returns>
    public OTAStatus CheckOTAStatus()
    {
        // Steps: fetch the server version, compare it with the local one, clear or reuse staged
        // data, then download the OTA config and what's-new files. Each early return passes
        // through the finally block that releases the token source.
        QEDebug.QE.Verify(m_pCurrentHttpClientCTS == null);
        QEDebug.Log.Info($"OTAFeature: CheckOTAStatus started. " + OTA_ROOT_PATH);
        try
        {
            // Create a new cancellation token source
            m_pCurrentHttpClientCTS = new CancellationTokenSource();
            //
            // 1. Download server version
            var serverConfig = GetServerSotaConfig(m_pCurrentHttpClientCTS.Token);

            // A description missing the platform entry, url or version yields CheckFailed. The
            // temp root is left as it is here.
            if (serverConfig == null || string.IsNullOrEmpty(serverConfig.OTAPath) || string.IsNullOrEmpty(serverConfig.Version))
            {
                return OTAStatus.CheckFailed;
            }
            //
            // 2. Compare versions
            //
            var localConfig = LoadConfigFromFile<OTALocalConfigInfo>(m_LocalConfigPath);
            // Only a strictly newer server version continues. For example, server "1.3" and local
            // "1.3.0" compare equal and return NoNewVersion. The description was just downloaded
            // into OTA_ROOT_PATH, so the root exists when it is deleted.
            if (CompareVersion(serverConfig.Version, localConfig.Version)!=1)
            {
                QEDebug.Log.Info(@$"OTAFeature: No new version available. Local version: {localConfig.Version}, Server version: {serverConfig.Version}");
                Directory.Delete(OTA_ROOT_PATH, true);
                return OTAStatus.NoNewVersion;
            }

            //
            // 3. Server have a new version, if OTA folder change, we need to redownload the OTA data
            // 
            if (serverConfig.Version != localConfig.TargetVersion)
            {
                if(Directory.Exists(localConfig.PackageFolder))
                {
                    Directory.Delete(localConfig.PackageFolder, true);
                }
                // The full package path can be a folder, for an extracted zip copied into the
                // install folder, or a plain file. Each case needs its own delete call.
                if(Directory.Exists(localConfig.FullPkgPath))
                {
                    Directory.Delete(localConfig.FullPkgPath, true);
                }
                else if (File.Exists(localConfig.FullPkgPath))
                {
                    File.Delete(localConfig.FullPkgPath);
                }
            }
            else
            {
                // 4. Check the retry count and whether a package is already ready
                if (localConfig.FailedCount >= localConfig.MaxRetryCount)
                {
                    QEDebug.Log.Error("OTAFeature: Reached max retry count, no more OTA attempts.");
                    if(Directory.Exists(localConfig.PackageFolder))
                    {
                        Directory.Delete(OTA_ROOT_PATH, true);
                    }
                    return OTAStatus.NoNewVersion;
                }
                // A package already staged for this target is reused. Mode and path are restored
                // from the config, so SetStatus and GetFullPackagePath return the saved values
                // without downloading again.
                if (localConfig.Result == RESULT_READY)
                {
                    if (Directory.Exists(localConfig.PackageFolder) || File.Exists(localConfig.FullPkgPath))
                    {
                        QEDebug.Log.Info("OTAFeature: OTA package already ready for installation.");
                        // Only the temp root is deleted; the staged package sits outside it.
                        Directory.Delete(OTA_ROOT_PATH, true);
                        m_bFullMode = localConfig.IsFullMode;
                        m_FullPackagePath = localConfig.FullPkgPath;
                        return OTAStatus.ReadyToInstall;
                    }
                }
            }
            //
            // 5. Download client ota configuration json file
            var serverOTAConfigURI = m_ServerRootURL + m_QuantumSotaPath + "/" + serverConfig.OTAPath;
            m_ServerOTAConfigPath = Path.GetDirectoryName(serverConfig.OTAPath) ?? string.Empty;
            // An OTAPath without a folder, such as "ota.json", yields an empty directory. That is
            // rejected because DownloadOTAPackage resolves packages under that folder.
            if( string.IsNullOrEmpty(m_ServerOTAConfigPath))
            {
                QEDebug.Log.Error("OTAFeature: Invalid server OTA config path.");
                return OTAStatus.CheckFailed;
            }
            //
            // 6. Download OTA config and release notes
            //
            if (!DownloadOTAConfigPackage(localConfig, serverOTAConfigURI, null, m_pCurrentHttpClientCTS.Token))
            {
                QEDebug.Log.Error("OTAFeature: DownloadOTAConfigPackage failed.");
                return OTAStatus.CheckFailed;
            }

            // The caller is expected to call GetMergedPackage next, on this same instance.
            return OTAStatus.NeedToUpdate;

        }catch(Exception ex)
        {
            QEDebug.Log.Error("OTAFeature: CheckOTAStatus exception: " + ex.Message);
            // Any exception, including a bad version string in CompareVersion, removes the temp
            // root.
            Directory.Delete(OTA_ROOT_PATH, true);  // Clean up temp directory if check failed
            return OTAStatus.CheckFailed;
        }
        finally
        {
            m_pCurrentHttpClientCTS?.Dispose();
            m_pCurrentHttpClientCTS = null;
        }
    }

    /// <summary>
    /// Get a merged package if OTA needed
    /// </summary>
    /// <param name="pAction">download progress callback</param>
    /// <returns></returns>
    public bool GetMergedPackage(Action<int>? pAction = null)
    {
        // Downloads the packages, then stages them. If either step fails, the temp root is wiped
        // and DownloadFailed is recorded, which counts toward max_retry_count. An exception
        // returns false without changing the saved status.
        try
        {
            if (DownloadOTAPackage(pAction))
            {
                if (AssembleOTAPackage())
                {   
                    // SetStatus reads m_bFullMode and m_FullPackagePath, which DownloadOTAPackage
                    // set during this call.
                    SetStatus(Status.Ready);
                    return true;
                }
                else
                {   
                    if (Directory.Exists(OTA_ROOT_PATH))
                    {
                        Directory.Delete(OTA_ROOT_PATH, true);
                    }
                    SetStatus(Status.DownloadFailed);
                    return false;
                }
            }
            else
            {
                if (Directory.Exists(OTA_ROOT_PATH))
                {
                    Directory.Delete(OTA_ROOT_PATH, true);
                }
                SetStatus(Status.DownloadFailed);
                return false;
            }
        }
        catch (Exception ex)
        {
            QEDebug.Log.Error($"GetMergedPackage exception {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// cancel the ongoing download process.
    /// </summary>
    /// <returns></returns>
    public void CancelAction()
    {
        // Copies the field into a local first, so a finally block that nulls it concurrently
        // cannot cause a null dereference. If the source is disposed between the read and Cancel,
        // the resulting ObjectDisposedException is ignored.
        var cts = m_pCurrentHttpClientCTS;
        try
        {
            cts?.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
    }
    
    /// <summary>
    /// Get the merged patch path
    /// </summary>
    /// <returns></returns>
    public string GetMergedPath()
    {
        // Fixed folder under the service data folder where delta packages are merged. SetStatus
        // stores it as package_folder in delta mode.
        return PATCH_MERGED_PATH;
    }

    public string GetFullPackagePath()
    {
        // Empty until a full-mode download runs or a ReadyToInstall check restores it from the
        // config.
        return m_FullPackagePath;
    }

    /// <summary>
    /// On success the local version becomes the target version, so the next check compares the
    /// server against the installed build. On failure the version is kept. Either result differs
    /// from "ready", so the next constructor wipes the temp root.
    /// </summary>
    public void UpdateLocalConfigAfterInstall(bool bSuccess=true)
    {
        try
        {
            var localConfig = LoadConfigFromFile<OTALocalConfigInfo>(m_LocalConfigPath);
            localConfig.Result = bSuccess ? "Succeed" : "Failed";
            localConfig.Version = bSuccess ? localConfig.TargetVersion : localConfig.Version;
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, WriteIndented = true };
            string updatedJson = JsonSerializer.Serialize(localConfig, options);
            File.WriteAllText(m_LocalConfigPath, updatedJson);
        }
        catch (Exception ex)
        {
            QEDebug.Log.Error("OTAFeature: UpdateLocalConfigAfterFailure failed " + ex.Message);
        }
    }

    /// <summary>
    /// Copies the local config into BACKUP_PATH under the system temp folder, overwriting an older
    /// backup. RecoverLocalConfig restores from that copy.
    /// </summary>
    public void BackupLocalConfig()
    {
        try
        {
            if (!Path.Exists(BACKUP_PATH))
            {
                Directory.CreateDirectory(BACKUP_PATH);
            }

            string destPath = Path.Combine(BACKUP_PATH, m_OTALocalConfigFileName);
            File.Copy(m_LocalConfigPath, destPath, true);
            QEDebug.Log.Info("OTAFeature: Backup local config to " + destPath);
        }
        catch (Exception ex)
        {
            QEDebug.Log.Error("OTAFeature: BackupLocalConfig failed " + ex.Message);
        }
    }
    /// <summary>
    /// this method only use for install failed, because after install successes, the os reboot automatically.
    /// </summary>
    public void RecoverLocalConfig()
    {
        try
        {
            // check if backup file is exist
            string backupFilePath = Path.Combine(BACKUP_PATH, m_OTALocalConfigFileName);
            // Without a backup nothing changes. After restoring, the backup folder is deleted, so
            // a second call does nothing.
            if (File.Exists(backupFilePath))
            {
                // recover backup config file to install location
                File.Copy(backupFilePath, m_LocalConfigPath, true);
                QEDebug.Log.Info("OTAFeature: Recover local config from " + backupFilePath);

                //clean 
                Directory.Delete(BACKUP_PATH, true);
            }
        }
        catch (Exception ex)
        {
            QEDebug.Log.Error("OTAFeature: RecoverLocalConfig failed " + ex.Message);
        }
    }

    
    #region private functions
    //
    // this function are being called after the download process success. (download the version file and OTA package)
    // OTA Package include the meta information and folder content.
    //
    private bool AssembleOTAPackage()
    {
        // Expects m_DownloadList after DownloadFiles, where the second tuple item is a local path.
        // An empty list fails immediately.
        if(m_DownloadList.Count==0)
        {
            return false;
        }
        
        try
        {
            // Cleared first so files from an earlier target cannot mix with this merge.
            if(Directory.Exists(PATCH_MERGED_PATH))
            {
                Directory.Delete(PATCH_MERGED_PATH, true);
            }
            bool bRet = true;
            //
            // if it is full mode, just copy the downloaded package to PATCH_INSTALL_PATH
            //
            if (m_bFullMode)
            {
                // In full mode DownloadOTAPackage adds only the full package entry.
                QEDebug.QE.Verify(m_DownloadList.Count == 1);

                var (version, downloadedPath, _) = m_DownloadList[0];
                // An extracted zip is a folder and is copied to PATCH_INSTALL_PATH/<folder name>;
                // a plain file is copied into PATCH_INSTALL_PATH. Both end at PATCH_INSTALL_PATH
                // plus the file name of downloadedPath, which is the value DownloadOTAPackage
                // stored in m_FullPackagePath.
                bool bCopied = Directory.Exists(downloadedPath)
                    ? CopyFolder(downloadedPath, Path.Combine(PATCH_INSTALL_PATH, Path.GetFileName(downloadedPath)))
                    : CopyFileToFolder(downloadedPath, PATCH_INSTALL_PATH);
                if(!bCopied)
                {
                    QEDebug.Log.Error($"Copy folder failed: {downloadedPath} to {PATCH_INSTALL_PATH}");
                    bRet = false;
                }
                else
                {
                    //update release note
                    var localConfig = LoadConfigFromFile<OTALocalConfigInfo>(m_LocalConfigPath);
                    // Replaces the release notes with the full package's release note file. The
                    // boolean result is not checked.
                    UpdateReleaseNotes(localConfig.TargetVersion);
                }
            }
            else
            {
                // The list is sorted ascending, so later versions overwrite files from earlier
                // ones. For example, with 1.3.1 and then 1.3.5, a file present in both ends as the
                // 1.3.5 copy.
                foreach (var (_, downloadedPath, _) in m_DownloadList)
                {
                    //copy folder to merged path
                    if(!CopyFolder(downloadedPath, PATCH_MERGED_PATH))
                    {
                        QEDebug.Log.Error($"Copy folder failed: {downloadedPath} to {PATCH_MERGED_PATH}");
                        bRet = false;
                        break;
                    }
                }
            }

            // A partial merge is removed so that package_folder never points to incomplete
            // content.
            if(!bRet)
            {
                if(Directory.Exists(PATCH_MERGED_PATH))
                {
                    Directory.Delete(PATCH_MERGED_PATH, true);
                }
                return false;
            }

            // Runs only after a successful copy. Staged files live outside the temp root, so only
            // downloads are removed.
            Directory.Delete(OTA_ROOT_PATH, true); // clean the temp folder
            return true;
        }
        catch (Exception ex)
        {
            QEDebug.Log.Error("OTAFeature AssembleOTAPackage exception: " + ex.Message);
            return false;
        }
    }
    
    // 
    // Dispose function for pattern
    // 
    protected virtual void Dispose(bool disposing)
    {
        // Managed objects are disposed only on an explicit Dispose. The temp root below is deleted
        // in both paths.
        if (disposing)
        {
            // Dispose managed resources
            try
            {
                m_HttpClient.Dispose();
                m_pCurrentHttpClientCTS?.Dispose();
            }
            catch (Exception ex)
            {
                QEDebug.Log.Error("OTAFeature: Dispose exception " + ex.Message);
            }
        }

        // clean the temp download folder when happen something like close.
        try
        {
            // Deleting the root also removes OTA_PACKAGE_PATH and any files left half-downloaded
            // there.
            if (Directory.Exists(OTA_ROOT_PATH)) 
            {
                QEDebug.Log.Info("OTAFeature: Cleaning up temporary directory: " + OTA_ROOT_PATH);
                Directory.Delete(OTA_ROOT_PATH, true);
            }
        }
        catch (Exception ex)
        {
            QEDebug.Log.Error("OTAFeature: Failed to clean up temp directory: " + ex.Message);
        }
        
        m_bDisposed = true;
    }
    
    /// <summary>
    /// Sends a GET and reads only the headers to pick a file name. It tries Content-Disposition
    /// first, then the last segment of the final URI after redirects. A cancellation before the
    /// call throws; any later failure, including cancellation during the request, is logged and
    /// returns null.
    /// </summary>
    private static string? GetFileNameFromUrl(HttpClient httpClient, string url, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        try
        {
            using HttpResponseMessage headResponse = httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token).GetAwaiter().GetResult();
            headResponse.EnsureSuccessStatusCode();

            //
            // 3. Check Content-Disposition for filename
            //    e.g. "Content-Disposition: attachment; filename=example.zip"
            //
            if (headResponse.Content.Headers.ContentDisposition != null)
            {
                string? cdFileName = headResponse.Content.Headers.ContentDisposition.FileName;
                if (!string.IsNullOrEmpty(cdFileName))
                {
                    // Quotes and directory parts are stripped. For example, "\"../pkg.zip\""
                    // becomes "pkg.zip".
                    string cdName = Path.GetFileName(cdFileName.Trim('\"')); // Strip quotes and any directory part
                    if (IsPlainFileName(cdName))
                    {
                        return cdName;
                    }
                }
            }

            //
            // 4. Fall back on the final URI (after any redirects)
            //    e.g. if RequestMessage.RequestUri is "https://example.com/files/example.zip"
            //
            var finalUri = headResponse.RequestMessage?.RequestUri;
            if (finalUri != null)
            {
                // For example, a final path "/files/pkg.zip" gives "pkg.zip". A path ending in "/"
                // gives an empty name, which is rejected.
                string fileNameFromUri = Path.GetFileName(finalUri.LocalPath);
                if (IsPlainFileName(fileNameFromUri))
                {
                    return fileNameFromUri;
                }
            }
        }
        catch (Exception ex)
        {
            QEDebug.Log.Error("OTAFeature: Could not determine file name from URL/Headers: " + ex.Message);
        }

        // As a last resort, return null so the caller can supply a fallback
        return null;
    }

    /// <summary>
    /// Accepts only a non-empty name that is neither "." nor "..", has no characters invalid in
    /// file names, and has no slash or backslash.
    /// </summary>
    private static bool IsPlainFileName(string? name)
    {
        return !string.IsNullOrEmpty(name)
               && name != "." && name != ".."
               && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
               && name.IndexOfAny(new[] { '/', '\\' }) < 0;
    }
    
    /// <summary>
    /// Streams the body to destPath in DEFAULT_SIZE chunks and reports each chunk's byte count.
    /// File.Create truncates an existing file. A non-success status returns null before the file is
    /// created.
    /// </summary>
    private static string? SingleThreadDownload(HttpClient httpClient, string url, string destPath, CancellationToken token, Action<long>? pOnBytesDownloaded = null)
    {
        using var response = httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token).GetAwaiter().GetResult();
        if (!response.IsSuccessStatusCode)
        {
            QEDebug.Log.Error($"OTAFeature: Download failed, status {response.StatusCode}");
            return null;
        }

        using var downloadStream = response.Content.ReadAsStreamAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        using var fileStream = File.Create(destPath);
        var buffer = new byte[DEFAULT_SIZE];
        int bytesRead;
        while ((bytesRead = downloadStream.Read(buffer, 0, buffer.Length)) > 0)
        {
            fileStream.Write(buffer, 0, bytesRead);
            pOnBytesDownloaded?.Invoke(bytesRead);
        }
        return destPath;
    }

    /// <summary>
    /// Picks a local name, downloads the file and, when sha is non-empty, verifies its SHA-256. It
    /// returns the local path, or null on cancellation, failed download, checksum mismatch or
    /// exception.
    /// </summary>
    private static string? DownloadFile(HttpClient httpClient, string url, string sha, string destDir, string defaultName, CancellationToken token,  Action<long>? pOnBytesDownloaded = null )
    {
        // Helper function to compute the SHA256 checksum of a file
        string? ComputeSha256(string filePath)
        {
            using SHA256 sha256 = SHA256.Create();
            using FileStream fileStream = File.OpenRead(filePath);
            byte[] hash = sha256.ComputeHash(fileStream);
            // Produces lowercase hex without separators. The comparison below is ordinal, so the
            // expected sha must use the same form.
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
        }

        try
        {
            if (token.IsCancellationRequested)
            {
                QEDebug.Log.Info($"OTAFeature: DownloadFile has been cancelled");
                return null;
            }
            // DownloadFileUtil is a local function declared after the return below, which C#
            // allows.
            string? localPath = DownloadFileUtil();
            if (string.IsNullOrEmpty(localPath))
            {
                return null;
            }

            if (!string.IsNullOrEmpty(sha))
            {   
                var calculatedSha = ComputeSha256(localPath);
                if (calculatedSha != sha)
                {
                    QEDebug.Log.Error($"OTAFeature ChuckSum256 failed");
                    return null;
                }
            }
            return localPath;

            //
            // function to download a file with validation
            //
            string? DownloadFileUtil()
            {
                try
                {
                    Directory.CreateDirectory(destDir);
                    // 1) Try to get a sensible file name from URL or Content-Disposition
                    var guessedName = GetFileNameFromUrl(httpClient, url, token);
                    // When no header or URI name is usable, defaultName is used, for example
                    // "delta_0.zip".
                    string localPath = Path.Combine(destDir, guessedName ?? defaultName);

                    //
                    // 2) download file
                    //
                    if (File.Exists(localPath))
                    {
                        QEDebug.Log.Warning("OTAFeature: "+localPath+" exited, just remove it");
                        File.Delete(localPath);
                    }
                    // Blocks until the download finishes; the callback receives byte counts for
                    // progress.
                    UtilDownload.DownloadState s = UtilDownload.DownloadFileAsyncReportDownloadBytes(url, localPath, pOnBytesDownloaded, int.MaxValue, token).Result;
                    if (s != UtilDownload.DownloadState.DOWNLOAD_SUCCEED)
                    {
                        QEDebug.Log.Error($"OTAFeature Download failed {s}");
                        return null;
                    }
                    QEDebug.Log.Info("OTAFeature Download file to " +localPath);
                    return localPath;
                }
                catch (Exception ex)
                {
                    QEDebug.Log.Error("OTAFeature download file exception : " + ex.Message);
                    return null;
                }
            }
        }
        catch (OperationCanceledException)
        {
            QEDebug.Log.Error($"OTAFeature: Download cancelled");
            return null;
        }
        catch (Exception ex)
        {
            QEDebug.Log.Error($"OTAFeature: Download exception: {ex}");
            return null;
        }
    }

    /// <summary>
    /// Extracts into a folder named after the zip without its extension. For example,
    /// "&lt;outDir&gt;/delta_0.zip" goes to "&lt;outDir&gt;/delta_0". ExtractToDirectory throws if
    /// an extracted file already exists. Because outDir is absolute here, the final Path.Combine
    /// returns outputDirName unchanged.
    /// </summary>
    private static string ExtractFromZip(string zipPath, string outDir)
    {
        // extract file to tmp folder
        string outputDirName = Path.Combine(outDir, Path.GetFileNameWithoutExtension(zipPath));
        ZipFile.ExtractToDirectory(zipPath, outputDirName);
        return Path.Combine(outDir, outputDirName);
    }
    /// <summary>
    /// Downloads the description file into the temp root, then reads OTAConfig.&lt;platform
    /// key&gt;.url and .version. For example,
    /// {"OTAConfig":{"windows_x64":{"url":"v2/ota.json","version":"1.3.5"}}} yields Version "1.3.5"
    /// and OTAPath "v2/ota.json". Invalid JSON makes JsonDocument.Parse throw to the caller.
    /// </summary>
    private ServerSotaConfig? GetServerSotaConfig(CancellationToken cancelToken)
    {
        string? localVersionPath = DownloadFile(m_HttpClient, m_SotaConfigURL, string.Empty, OTA_ROOT_PATH,
            SwUpdateConfig.SW_UPDATE_DESCRIPTION_FILENAME, cancelToken);
        if (localVersionPath == null)
        {
            QEDebug.Log.Error("OTAFeature: Download OTA config failed");
            return null;
        }

        var jsonStr = File.ReadAllText(localVersionPath);
        using var doc = JsonDocument.Parse(jsonStr);
        JsonElement root = doc.RootElement;

        if (root.ValueKind != JsonValueKind.Object)
        {
            QEDebug.Log.Error("OTAFeature: Invalid OTA config format");
            return null;
        }

        if (!root.TryGetProperty("OTAConfig", out var otaConfig))
        {
            QEDebug.Log.Error("OTAFeature: QTAConfig not found");
            return null;
        }

        if (!otaConfig.TryGetProperty(m_OTAConfigKey, out var platformConfig))
        {
            QEDebug.Log.Error($"OTAFeature: Platform {m_OTAConfigKey} not found");
            return null;
        }

        // GetStringProperty returns null for missing or non-string values, so a numeric version is
        // rejected as well.
        string? url = GetStringProperty(platformConfig, "url");
        string? version = GetStringProperty(platformConfig, "version");

        if (url == null || version == null)
        {
            QEDebug.Log.Error($"OTAFeature: Invalid OTA config for platform {m_OTAConfigKey}");
            return null;
        }

        var serverSotaConfig = new ServerSotaConfig
        {
            Version = version,
            OTAPath = url
        };
        return serverSotaConfig;
    }

    /// <summary>
    /// Reads each downloaded what's-new file, requires a whats_new property, and builds the release
    /// notes in list order. It then stores them, the mode and the target version in the local
    /// config. Any missing file or property stops it with false, before anything is written.
    /// </summary>
    private bool WriteReleaseNotesAndTargetVersion()
    {
        var options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true, // Allows for case-insensitive property matching
            WriteIndented = true               // Formats the file nicely (optional)
        };
        try
        {
            var localConfig = LoadConfigFromFile<OTALocalConfigInfo>(m_LocalConfigPath);
            var releaseNotes = new List<ReleaseNote>();
            string targetVersion = string.Empty;
            foreach (var (version, dateFromServer, localPath) in m_WhatsNewList)
            {
                if (!File.Exists(localPath))
                {
                    // Use specific exception types for better error handling upstream.
                    throw new FileNotFoundException($"Source file not found at '{localPath}'.");
                }
                var sourceJson = File.ReadAllText(localPath);
                var sourceNode = JsonNode.Parse(sourceJson);
                if (sourceNode?["whats_new"] == null)
                {
                    // Use InvalidOperationException for logical errors in the data.
                    throw new InvalidOperationException($"'whats_new' not found in '{localPath}'.");
                }
                // m_WhatsNewList is sorted ascending, so the final assignment is the highest
                // version. An empty list leaves the target as an empty string.
                targetVersion = version; //always save the latest version
                releaseNotes.Add(new ReleaseNote
                {
                    Version = version,
                    Date = dateFromServer,
                    WhatsNew = sourceNode["whats_new"]!.DeepClone()
                });
            }

            localConfig.IsFullMode = m_bFullMode;
            // A new target starts with zero failures. Retries for the same target keep counting
            // toward max_retry_count.
            if (localConfig.TargetVersion != targetVersion)
            {
                localConfig.FailedCount = 0;
            }
            localConfig.TargetVersion = targetVersion;
            localConfig.ReleaseNotes = releaseNotes;
            string newJsonString = JsonSerializer.Serialize(localConfig, options);
            File.WriteAllText(m_LocalConfigPath, newJsonString);

            // Log success
            QEDebug.Log.Info($"\nSuccessfully updated '{m_LocalConfigPath}' with {releaseNotes.Count} release notes.");
            return true;
        }
        catch (Exception ex)
        {
            QEDebug.Log.Error($"OTAFeature: WriteReleaseNotes failed " + ex.Message);
            return false;
        }
       
    }
    /// <summary>
    /// Downloads the server OTA config as server_ota_config.json and keeps it in
    /// m_ServerConfigInfo. It then chooses delta or full mode and downloads the matching what's-new
    /// files into OTA_PACKAGE_PATH. Finally it writes release notes and the target version.
    /// </summary>
    private bool DownloadOTAConfigPackage(OTALocalConfigInfo localConfigInfo, string serverOTAConfigURI, Action<int>? pAction, CancellationToken cancellationToken)
    {
        try
        {
            if (cancellationToken.IsCancellationRequested)
            {
                QEDebug.Log.Info($"OTAFeature: DownloadOTAConfigPackage has been cancelled");
                return false;
            }
            // Cleared so entries from an earlier check are not reused.
            m_WhatsNewList.Clear();
            //
            // 1. Download localized client config
            //
            string? oTAConfigFilePath = DownloadFile(m_HttpClient, serverOTAConfigURI, string.Empty, OTA_ROOT_PATH, "server_ota_config.json", cancellationToken);
            if (oTAConfigFilePath == null)
            {
                QEDebug.Log.Error("OTAFeature: Download OTA config failed");
                return false;
            }
            //
            // 2. Parse localized OTA config and collect the whats new files to download
            //
            m_ServerConfigInfo = LoadConfigFromFile<OTAServerConfigInfo>(oTAConfigFilePath);
            // "./" resolves to the config's folder. For example, "<root>/sota/v2/ota.json" gives
            // "<root>/sota/v2/", and what's-new paths resolve under it.
            var serverConfigBaseOTAConfigURI = new Uri(new Uri(serverOTAConfigURI), $"./").ToString();
            List<(string version, string dateFromServer, string localPath)> whatsNewForDownload;
            //try delta patch firstly
            if (m_ServerConfigInfo.OTAConfig.Delta != null)
            {
                //if user version >= minVersion supported, we use delta mode
                if (!string.IsNullOrEmpty(m_ServerConfigInfo.OTAConfig.Delta.MinVersionRequired) &&
                    CompareVersion(localConfigInfo.Version, m_ServerConfigInfo.OTAConfig.Delta.MinVersionRequired) >=
                    0)
                {
                    m_bFullMode = false;
                    foreach (var pkg in m_ServerConfigInfo.OTAConfig.Delta.Packages)
                    {
                        // find packages that version greater than local version
                        int nRet = CompareVersion(localConfigInfo.Version, pkg.Version);
                        // CompareVersion returns only -1, 0 or 1, so -1 selects packages newer
                        // than the local version. Packages without a what's-new path are skipped.
                        if (nRet == -1 &&
                            !string.IsNullOrEmpty(pkg.WhatsNewPath))
                        {
                            m_WhatsNewList.Add((pkg.Version, pkg.Date, new Uri(new Uri(serverConfigBaseOTAConfigURI), pkg.WhatsNewPath).ToString()));
                        }
                    }
                }
                else //use full package mode
                {
                    m_bFullMode = true;
                }
            }
            // The full package's notes are added only in full mode, and only when it names a
            // what's-new file.
            if(m_bFullMode &&
                m_ServerConfigInfo.OTAConfig.FullPackage != null && // at least, we need ota_config.full_package.url.
               !string.IsNullOrEmpty(m_ServerConfigInfo.OTAConfig.FullPackage.WhatsNewPath))
            {
                m_WhatsNewList.Add((m_ServerConfigInfo.OTAConfig.FullPackage.Version, m_ServerConfigInfo.OTAConfig.FullPackage.Date, new Uri(new Uri(serverConfigBaseOTAConfigURI), m_ServerConfigInfo.OTAConfig.FullPackage.WhatsNewPath).ToString()));
            }
            //sort the whats new list by version
            m_WhatsNewList.Sort((x, y) => CompareVersion(x.version, y.version));
            //
            // 3. Download whats new files and write Release Notes
            //
            whatsNewForDownload = m_WhatsNewList.Select(item => (item.version, item.localPath, string.Empty)).ToList();
            if (!DownloadFiles(m_HttpClient, whatsNewForDownload, OTA_PACKAGE_PATH, cancellationToken))
            {
                QEDebug.Log.Error("OTAFeature: download whatsnew packages failed");
                return false;
            }

            QEDebug.QE.Verify(whatsNewForDownload.Count == m_WhatsNewList.Count);
            //
            // change total whats new list from server url to real downloaded path
            //
            for(int i = 0; i < m_WhatsNewList.Count; i++)
            {
                // DownloadFiles keeps the list order and length, so index i still matches between
                // the two lists.
                m_WhatsNewList[i] = (m_WhatsNewList[i].version, m_WhatsNewList[i].dateFromServer  ,whatsNewForDownload[i].Item2);
            }
            return WriteReleaseNotesAndTargetVersion();
        }
        catch (Exception ex)
        {
            QEDebug.Log.Error("OTAFeature: Download OTA package exception: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Applies the same minimum-version rule as DownloadOTAConfigPackage to build m_DownloadList.
    /// In delta mode every package newer than the local version is included, even those without
    /// what's-new notes. The packages are then downloaded with progress, and in full mode the
    /// future install path is recorded.
    /// </summary>
    private bool DownloadOTAPackage(Action<int>? pAction)
    {
        try
        {
            QEDebug.QE.Verify(m_pCurrentHttpClientCTS == null);
            m_pCurrentHttpClientCTS = new CancellationTokenSource();
            m_DownloadList.Clear();

            // For example, root "<root>", path "sota" and OTA folder "v2" give "<root>/sota/v2/".
            // Package urls resolve relative to it.
            var serverRootPath = new Uri(new Uri(m_ServerRootURL), $"{m_QuantumSotaPath}/{m_ServerOTAConfigPath}/");
            //
            // 2. Parse version
            //
            var localConfigInfo = LoadConfigFromFile<OTALocalConfigInfo>(m_LocalConfigPath);
            if(m_ServerConfigInfo== null)
            {
                QEDebug.Log.Error("OTAFeature: m_ServerConfigInfo is null");
                return false;
            }
            if (m_ServerConfigInfo.OTAConfig.Delta != null)
            {
                //if user version >= minVersion supported, we use delta mode
                if (!string.IsNullOrEmpty(m_ServerConfigInfo.OTAConfig.Delta.MinVersionRequired) &&
                    CompareVersion(localConfigInfo.Version, m_ServerConfigInfo.OTAConfig.Delta.MinVersionRequired) >=
                    0)
                {
                    m_bFullMode = false;
                    foreach (var pkg in m_ServerConfigInfo.OTAConfig.Delta.Packages)
                    {
                        // find packages that version greater than local version
                        int nRet = CompareVersion(localConfigInfo.Version, pkg.Version);
                        if (nRet == -1)
                        {
                            m_DownloadList.Add((pkg.Version,
                                new Uri(serverRootPath ,pkg.Path).ToString(),
                                pkg.Sha));
                        }
                    }
                }
                else
                {
                    m_bFullMode = true;
                }
            }

            //
            // use full mode
            //
            if (m_bFullMode && m_ServerConfigInfo.OTAConfig.FullPackage != null)
            {
                var fullPackageUrl= new Uri(serverRootPath, m_ServerConfigInfo.OTAConfig.FullPackage.Url).ToString();
                m_DownloadList.Add((m_ServerConfigInfo.OTAConfig.FullPackage.Version,  
                    fullPackageUrl,
                    m_ServerConfigInfo.OTAConfig.FullPackage.Sha));
            }

            if (m_DownloadList.Count == 0)
            {
                QEDebug.Log.Error($"OTAFeature: no packages to download");
                return false;
            }

            // sort downloadList
            m_DownloadList.Sort((x, y) => CompareVersion(x.Item1, y.Item1));

            // The percentage from DownloadFiles is already rounded, so the cast to int keeps its
            // value.
            if (!DownloadFiles(m_HttpClient, m_DownloadList, OTA_PACKAGE_PATH, m_pCurrentHttpClientCTS.Token, progress => {pAction?.Invoke((int)progress);}))
            {
                QEDebug.Log.Error($"OTAFeature: download packages failed");
                return false;
            }

            // save full mode 
            if( m_bFullMode &&  m_DownloadList.Count >= 1)
            {
                // The second item now holds the local path. Its file name matches where
                // AssembleOTAPackage copies the package.
                m_FullPackagePath = Path.Combine(PATCH_INSTALL_PATH ,Path.GetFileName(m_DownloadList[0].Item2));
            }
            return true;

        }
        catch(Exception ex)
        {
            QEDebug.Log.Error("OTAFeature: Download OTA package exception: " + ex.Message);
            return false;
        }
        finally
        {
            m_pCurrentHttpClientCTS?.Dispose();
            m_pCurrentHttpClientCTS = null;
        }
    }
       
    /// <summary>
    /// Returns the string only when e is an object with a string-valued property of that name. Any
    /// other case, including a null or numeric value, returns null.
    /// </summary>
    private static string? GetStringProperty(JsonElement e, string name)
    {
        if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var dir) && dir.ValueKind == JsonValueKind.String)
        {
            return dir.GetString();
        }
        return null;
    }

    /// <summary>
    /// A file with a ".zip" extension, in any letter case, is extracted next to it and then
    /// deleted, and the folder is returned. Any other file path is returned unchanged.
    /// </summary>
    private static string? ProcessDownloadedPackage(string dowloadedFilePath, string destFileDir)
    {
        if (Path.GetExtension(dowloadedFilePath).ToLowerInvariant() == ".zip")
        {

            var unzippedFolder = ExtractFromZip(dowloadedFilePath, destFileDir);
            File.Delete(dowloadedFilePath);
            return unzippedFolder;
        }
        else
        {
            QEDebug.Log.Info("OTAFeature: not zip file " + dowloadedFilePath);
            return dowloadedFilePath;
        }
    }
    /// <summary>
    /// Sums sizes with HEAD requests, then downloads the entries one at a time. It reports the
    /// overall percentage and overwrites each entry's url with the local file or extracted folder,
    /// which callers read afterwards. The first failure stops the loop.
    /// </summary>
    private static bool DownloadFiles(HttpClient httpClient, List<(string version, string url, string sha)> list, string downloadDir, CancellationToken cancellationToken, Action<double>? pAction = null)
    {
        // Create a directory to download the files if it doesn't exist
        Directory.CreateDirectory(downloadDir);

        // Get the list of download URLs from the input list
        var downloadList = list.Select(item => item.url).ToList();
        
        // Calculate the total number of bytes to be downloaded
        long totalBytes = 0;
        long totalDownloadedBytes = 0;

        // Get the total bytes to download
        totalBytes = GetTotalBytes(downloadList);
        totalDownloadedBytes = 0;

        // A failed HEAD request for any entry aborts before anything is downloaded.
        if (totalBytes < 0)
        {
            QEDebug.Log.Error("OTAFeature: GetTotalBytes failed");
            return false;
        }

        //
        // download delta package one by one. download_{i}.zip for each entry
        //
        for (int i = 0; i < list.Count; i++)
        {
            var item = list[i];
            var downloadItem = item.version;
            var downloadPath = item.url;
            string sha = item.sha;
            
            // note: we need download files one by one, if we change order, need to fix m_DownloadList cross list
            string? downloadedFilePath = DownloadFile(httpClient, downloadPath, sha, downloadDir, $"delta_{i}.zip", cancellationToken, (bytes) => 
            {
                // A running total across all files. For example, totalBytes 200 with 50 downloaded
                // reports 25. If no response has a Content-Length, totalBytes stays 0 and progress
                // stays 0.
                totalDownloadedBytes += bytes;
                pAction?.Invoke(totalBytes > 0 ? Math.Round(totalDownloadedBytes / (double)totalBytes * 100) : 0);
            });
            
            // If download failed, stop and report failure
            if(downloadedFilePath == null)
            {
                QEDebug.Log.Error($"OTAFeature: Download OTA package failed for version={downloadItem}");
                return false;
            }
            // process zip file (merge or full copy)
            string? realFilePath = ProcessDownloadedPackage(downloadedFilePath, downloadDir);
            if (realFilePath != null)
            {
                // Writes back into the caller's list, which is how m_DownloadList and the
                // what's-new list receive local paths.
                list[i] = (downloadItem, realFilePath , item.sha) ;
            }
            else
            {
                return false;
            }
        }

        return true;
        
        // Helper method to get the total number of bytes to be downloaded
        long GetTotalBytes(List<string> downloadList)
        {
            long total = 0;

            // Loop through each file in the download list
            foreach (var ul in downloadList)
            {
                try
                {
                    // Create a HEAD request to get the file size without downloading the content
                    var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Head, ul);
                    // A blocking HEAD request. A response without Content-Length adds nothing to
                    // the total.
                    var response = httpClient.Send(request, HttpCompletionOption.ResponseHeadersRead);
                    response.EnsureSuccessStatusCode();

                    // Get the file size from the response headers
                    if (response.Content.Headers.ContentLength.HasValue)
                    {
                        total += response.Content.Headers.ContentLength.Value;
                    }
                }
                catch (Exception ex)
                {
                    QEDebug.Log.Error("OTAFeature: Get url size exception " + ex.Message);
                    return -1;
                }

            }
            return total;
        }
    }
    
    /// <summary>
    /// exchange version number to int
    /// only support <num>.<num>.<num>, we need a better solution to compare version
    /// </summary>
    /// <param name="v1"></param>
    /// <param name="v2"></param>
    /// <returns></returns>
    private static int CompareVersion(string v1, string v2)
    {
        // Identical strings return 0 without parsing, even when they are not numeric.
        if (string.Equals(v1, v2, StringComparison.Ordinal))
            return 0;          // 完全相同

        // ------------- 2. 分段比较 ----------------
        var seg1 = string.IsNullOrEmpty(v1) ? [] : v1.Split(new[] { '.' });
        var seg2 = string.IsNullOrEmpty(v2) ? [] : v2.Split(new[] { '.' });

        int len = Math.Max(seg1.Length, seg2.Length);
        for (int i = 0; i < len; i++)
        {
            string s1 = i < seg1.Length ? seg1[i] : "0";
            string s2 = i < seg2.Length ? seg2[i] : "0";

            if (!int.TryParse(s1, out int n1))
                throw new FormatException($"Invalid version segment '{s1}' in v1");

            if (!int.TryParse(s2, out int n2))
                throw new FormatException($"Invalid version segment '{s2}' in v2");

            if (n1 != n2)
                return n1 > n2 ? 1 : -1;
        }

        return 0;  // 逐段都相同（通常是重复或 0 占位）
    }
    
    /// <summary>
    /// load a config object from a json file
    /// </summary>
    /// <typeparam name="T">return class, need to the same on json</typeparam>
    /// <param name="jsonFilePath">json file</param>
    /// <returns></returns>
    /// <exception cref="FileNotFoundException"></exception>
    /// <exception cref="InvalidOperationException"></exception>
    public static T LoadConfigFromFile<T>(string jsonFilePath) where T : class
    {
        // 1. Check if the file exists. Throw an exception if it doesn't.
        if (!File.Exists(jsonFilePath))
        {
            // Thrown instead of returning a default, so callers either catch it or let it
            // propagate.
            throw new FileNotFoundException($"cannot find config file: {jsonFilePath}");
        }

        // 2. Read the entire JSON string from the file.
        string jsonString = File.ReadAllText(jsonFilePath);
        
        // Property names match case-insensitively, alongside the JsonPropertyName attributes on
        // the target types.
        var options = new JsonSerializerOptions
        {
            // Allows for case-insensitive property matching
            PropertyNameCaseInsensitive = true
        };
        // 3. Deserialize the JSON string into an object.
        var result = JsonSerializer.Deserialize<T>(jsonString, options);  

        // 4. Check if deserialization produced a null result, which can happen on invalid JSON.
        if (result == null)
        {
            // Throw an exception to indicate a failure in the process.
            throw new InvalidOperationException($"JSON content in file '{jsonFilePath}' is invalid.");
        }

        // 5. Return the successfully loaded configuration info.
        return result;
    }

    /// <summary>
    /// copy source folder files to destins
    /// </summary>
    /// <param name="sourceDir"></param>
    /// <param name="destDir"></param>
    /// <param name="overwrite"></param>
    /// <returns></returns>
    /// while copy folder, some file may in use, overwrite it will raise a exception.
    private static bool CopyFolder(string sourceDir, string destDir, bool overwrite=true)
    {
        // Copies files, then subfolders recursively, merging into any existing destination and
        // overwriting files by default. A failure partway returns false and leaves what was
        // already copied.
        try
        {
            // 如果源目录不存在，则记录错误
            if (!Directory.Exists(sourceDir))
            {
                QEDebug.Log.Error("Source file does not exists - " + sourceDir);
                return false;
            }

            // 确保目标目录存在
            Directory.CreateDirectory(destDir);

            // 复制当前文件夹下的所有文件到目标目录
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string destFile = Path.Combine(destDir, Path.GetFileName(file));
                File.Copy(file, destFile, overwrite);  // true 表示覆盖已存在文件
            }

            // 遍历当前文件夹下的所有子文件夹，递归复制
            foreach (string subDir in Directory.GetDirectories(sourceDir))
            {
                // 构建子目录对应的目标路径
                string destSubDir = Path.Combine(destDir, Path.GetFileName(subDir));
                if (!CopyFolder(subDir, destSubDir, overwrite))  // 递归调用
                {
                    return false;
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            QEDebug.Log.Error("copy files error: " + ex.Message);
            return false;
        }
    }
    
    /// <summary>
    /// copy a file to folder
    /// </summary>
    /// <param name="file"></param>
    /// <param name="destFolder"></param>
    /// <returns></returns>
    private static bool CopyFileToFolder(string file, string destFolder)
    {
        // Creates the destination folder when needed and copies the file under its own name,
        // overwriting any existing copy. Any exception returns false.
        try
        {
            // Ensure destination folder exists
            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }
        
            string fileName = Path.GetFileName(file);
            string destPath = Path.Combine(destFolder, fileName);

            // Copy file, overwrite if exists
            File.Copy(file, destPath, true);
            QEDebug.Log.Info(" copy " + file+ " to: "+destPath);
            return true;
        }
        catch(Exception e)
        {
            QEDebug.Log.Error("copy file exception:"+ e + " ");
            return false;
        }

    }
    #endregion
    
    #region structs
    /// <summary>
    /// One release note entry. WhatsNew keeps the server's whats_new JSON as is, whatever its
    /// shape.
    /// </summary>
    public class ReleaseNote
    {
        [System.Text.Json.Serialization.JsonPropertyName("version")]
        public string Version
    {
        get; set;
    } = string.Empty;

        [System.Text.Json.Serialization.JsonPropertyName("date")]
        public string Date
        {
            get; set;
        }
        
        [System.Text.Json.Serialization.JsonPropertyName("whats_new")]
        public JsonNode? WhatsNew
        {
            get; set;
        }
    }

    /// <summary>
    /// Shape of OTALocalConfig.json. Properties absent from the file keep the initializers here, so
    /// a missing max_retry_count becomes MAX_RETRY_COUNT.
    /// </summary>
    class OTALocalConfigInfo
    {
        /// <summary>
        /// 本地版本号
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("version")]
        public string Version
    {
        get; set;
    } = string.Empty;

        /// <summary>
        /// 失败次数
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("failed_count")]
        public int FailedCount
        {
            // Incremented by SetStatus(DownloadFailed) and reset to 0 when
            // WriteReleaseNotesAndTargetVersion sees a new target.
            get; set;
        }

        /// <summary>
        /// if true,device should download a full package, not delta package
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("is_full_mode")]
        public bool IsFullMode
    {
        get; set;
    }

    /// <summary>
    /// 更目标版本号
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("target_version")]
        public string TargetVersion
        {
            // Compared with the server version in CheckOTAStatus, and copied into version after a
            // successful install.
            get; set;
        } = string.Empty;

        /// <summary>
        /// 结果
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("result")]
        public string Result
        {
            // Holds "ready", "download_failed", "Succeed", "Failed" or an empty string, depending
            // on the last writer.
            get; set;
        } = string.Empty;

        /// <summary>
        /// 最大尝试次数
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("max_retry_count")]
        public int MaxRetryCount
        {
            get; set;
        } = MAX_RETRY_COUNT;

        /// <summary>
        /// 已合并的补丁包目录
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("package_folder")]
        public string PackageFolder
        {
            // Set to PATCH_MERGED_PATH by SetStatus in delta mode.
            get; set;
        } = string.Empty;

        /// <summary>
        /// 已下载内容的sha
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("download_folder_sha256")]
        public string DownloadFolderSha
        {
            get; set;
        } = string.Empty;

        /// <summary>
        /// 完整包的路径
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("full_pkg_path")]
        public string FullPkgPath
        {
            // Set by SetStatus in full mode. It may name a folder or a file.
            get; set;
        } = string.Empty;

        /// <summary>
        /// 版本信息
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("release_notes")]
        public List<ReleaseNote> ReleaseNotes { get; set; } = new List<ReleaseNote>();
        
    }
    
    /// <summary>
    /// Sections absent from the JSON keep their non-null defaults. Delta or FullPackage is null
    /// only when the JSON holds an explicit null, which is the case the null checks handle.
    /// </summary>
    class OTAServerConfigInfo
    {
        //
        // "OTAConfig": {
        //     "delta": {
        //       "min_version_required": "1.3.0",
        //       "packages": [
        //         {
        //           "version": "1.3.5",
        //           "date": "...",
        //           "url": "delta/1.3.0_to_1.3.5.zip",
        //           "whats_new": "...",
        //           "sha": "..."
        //         }
        //       ]
        //     },
        //     "full_package": {
        //       "version": "1.5.0",
        //       "date": "...",
        //       "url": "full/Quantum-1.5.0.zip",
        //       "whats_new": "...",
        //       "release_notes": "whats_new/release_notes.json",
        //       "sha": "..."
        //     }
        // }
        [System.Text.Json.Serialization.JsonPropertyName("OTAConfig")]
        public OTAConfigData OTAConfig { get; set; } = new OTAConfigData();
        public class OTAConfigData
        {
            [System.Text.Json.Serialization.JsonPropertyName("delta")]
            public DeltaInfo Delta { get; set; } = new DeltaInfo();

            [System.Text.Json.Serialization.JsonPropertyName("full_package")]
            public FullPackageInfo FullPackage { get; set; } = new FullPackageInfo();
        }
        
        public class DeltaInfo
        {   
            // the assumption is any package that > MinVersionRequired need download the delta, the client will calculate delta directly without this delta.
            [System.Text.Json.Serialization.JsonPropertyName("min_version_required")]
            public string MinVersionRequired { get; set; } = string.Empty;

            [System.Text.Json.Serialization.JsonPropertyName("packages")]
            public List<PackageInfo> Packages { get; set; } = new List<PackageInfo>();
        }
        
        public class FullPackageInfo
        {
            [System.Text.Json.Serialization.JsonPropertyName("version")]
            public string Version { get; set; } = string.Empty;
            
            [System.Text.Json.Serialization.JsonPropertyName("date")]
            public string Date { get; set; } = string.Empty;

            [System.Text.Json.Serialization.JsonPropertyName("url")]
            public string Url { get; set; } = string.Empty;

            [System.Text.Json.Serialization.JsonPropertyName("whats_new")]
            public string WhatsNewPath { get; set; } = string.Empty;

            [System.Text.Json.Serialization.JsonPropertyName("release_notes")]
            public string ReleaseNotePath { get; set; } = string.Empty;

            [System.Text.Json.Serialization.JsonPropertyName("sha")]
            public string Sha { get; set; } = string.Empty;
        }
        
        public class PackageInfo
        {
            [System.Text.Json.Serialization.JsonPropertyName("version")]
            public string Version { get; set; } = string.Empty;

            [System.Text.Json.Serialization.JsonPropertyName("date")]
            public string Date { get; set; } = string.Empty;

            /// <summary>
            /// The JSON "url" maps to Path and is resolved relative to the OTA config's folder.
            /// </summary>
            [System.Text.Json.Serialization.JsonPropertyName("url")]
            public string Path { get; set; } = string.Empty;

            [System.Text.Json.Serialization.JsonPropertyName("whats_new")]
            public string WhatsNewPath { get; set; } = string.Empty;

            [System.Text.Json.Serialization.JsonPropertyName("sha")]
            public string Sha { get; set; } = string.Empty;
        }
    }

    /// <summary>
    /// Built by hand in GetServerSotaConfig from the platform entry's "version" and "url".
    /// </summary>
    class ServerSotaConfig
    {
        public string Version { get; set; } = string.Empty;
        public string OTAPath { get; set; } = string.Empty;
    }

    /// <summary>
    /// Shape of the release note file that UpdateReleaseNotes downloads for the full package.
    /// </summary>
    class FullPackageReleaseNotes
    {
        [System.Text.Json.Serialization.JsonPropertyName("release_notes")]
        public List<ReleaseNote> ReleaseNotes { get; set; } = new();
    }
    
    /// <summary>
    /// One entry of OTA_SERVER_CONFG, pairing a server root with its description path.
    /// </summary>
    private class OTAServerConfig
    {
        public string URL  { get; set; } = string.Empty;
        public string Path { get; set; } = string.Empty;
    }
    #endregion
    
    #region Enums

    /// <summary>
    /// SetStatus handles only Ready and DownloadFailed.
    /// </summary>
    public enum Status
    {
        Idle,
        Ready,
        DownloadFailed,
        Failed
    }
    
    /// <summary>
    /// Result of CheckOTAStatus. NeedToUpdate means the next step is GetMergedPackage;
    /// ReadyToInstall means a staged package from an earlier run is reused.
    /// </summary>
    public enum OTAStatus
    {
        NoNewVersion,   //no newer version.
        ReadyToInstall, //OTA pacakge are ready, and let user decide to install. TTOA has called getMergegPackage before.
        NeedToUpdate,   // need to call GetMergedPackage to download OTA packages.
        CheckFailed     // check failed
    }

    #endregion
}
