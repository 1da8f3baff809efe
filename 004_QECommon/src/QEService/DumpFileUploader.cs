/*
 * Collects crash dumps from IPC messages and server crashes into a queue persisted as JSON, then
 * uploads each dump with a zip of collected logs as a multipart POST. Initialize loads the saved
 * queue and starts a dedicated upload thread. Start opens the IPC channel, whose messages feed
 * AddDumpFile. The upload loop first waits for a remote-config refresh, then takes one signal from
 * m_RefreshSem per queued entry. For each entry it collects logs if needed, uploads, and removes
 * or retries the entry. Every queue access goes through lock(this), so IPC callbacks and the
 * upload loop never interleave edits.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using QECommon;
using static QECommon.UtilEncrypt;
using QEDebug;


namespace QEService
{
    public class DumpFileUploader
    {
        private const string IPC_CRASH_DUMP_PATH = "QE_IPC_CRASH_DUMP";
        /// <summary>
        /// Milliseconds the loop pauses after each entry, whatever the outcome; Uninitialize can
        /// cut the pause short through the cancellation token.
        /// </summary>
        private const int UPLOAD_INTERVAL = 10000;
        /// <summary>
        /// Queue cap; adding the 101st entry drops and deletes the oldest dump.
        /// </summary>
        private const int DUMP_FILE_MAX_COUNT = 100;
        /// <summary>
        /// Failed attempts allowed per entry before it is dropped; AdjustLogFile also compares
        /// characters against this value (10).
        /// </summary>
        private const int DUMP_FILE_UPLOAD_MAX_TIMES = 10;
        private const long MAX_DUMP_FILE_SIZE = 18874368L; // 18 Mb
        /// <summary>
        /// Milliseconds between checks of the log script process, so a quit request is noticed
        /// within about half a second.
        /// </summary>
        private const int CHECK_PROCEESS_TIMEOUT = 500;

        /// <summary>
        /// Number of trailing lines AdjustLogFile keeps in each collected log file.
        /// </summary>
        private const int MAX_FILE_LINE_NUMBER = 500;

        private readonly QERemoteConfig m_QERemoteConfig;

        /// <summary>
        /// Its count tracks queue entries still waiting to be processed: one Release per added
        /// entry, plus one per retry and one to wake the loop on quit.
        /// </summary>
        private readonly SemaphoreSlim m_RefreshSem;
        /// <summary>
        /// Holds the upload loop until the first remote-config refresh, or until Uninitialize
        /// releases it to unblock shutdown.
        /// </summary>
        private readonly SemaphoreSlim m_WaitConfigHandle;

        private readonly DeviceProfile m_Profile;
        private readonly DumpFileInfoProf m_DumpFileInfoProf;

        private CancellationTokenSource? m_pCancellationTokenSource;

        private Thread? m_pUploadThread;
        private Task? m_pUploadTask;

        private volatile bool m_bQuit;

        private readonly ServiceIPC m_ServiceIPC;
        private readonly CrashDumpInfoProp.Service m_CrashDumpInfoProp;

        /// <summary>
        /// Last session id handed out; it is incremented before each enqueue, so ids rise through
        /// the queue and RemoveDumpFile can match the head by id.
        /// </summary>
        private int m_SessionID;
        
        /// <summary>
        /// Path of the log collection script next to the running executable; CollectLogs runs it
        /// through cmd.exe.
        /// </summary>
        private readonly string m_scriptFile;

        public DumpFileUploader(QERemoteConfig remoteConfig)
        {
            m_QERemoteConfig = remoteConfig;
            m_RefreshSem = new SemaphoreSlim(0);
            m_WaitConfigHandle = new SemaphoreSlim(0);

            m_Profile = new DeviceProfile();
            m_DumpFileInfoProf = new DumpFileInfoProf();

            m_ServiceIPC = new ServiceIPC();
            m_CrashDumpInfoProp = new CrashDumpInfoProp.Service();
            m_scriptFile = Path.Combine(UtilPath.GetCurrentProcessFolder(), "log_dump.bat");
        }

        /// <summary>
        /// Checks that Stop and Uninitialize ran before collection: the IPC is stopped, the thread
        /// is joined and the quit flag is cleared.
        /// </summary>
        ~DumpFileUploader()
        {
            QE.Verify(m_bQuit == false);
            QE.Verify(m_ServiceIPC.IsStarted() == false);
            QE.Verify(m_pUploadThread == null);
            QE.Verify(m_pUploadTask == null);
        }

        /// <summary>
        /// The queue instance is registered with the profile before Start, so Start loads the saved
        /// JSON into it. On failure, every step taken so far is undone, so Initialize can be called
        /// again. Session ids continue past the last saved entry: if the tail has id 7, the next
        /// added entry gets 9, since AddDumpFile increments first.
        /// </summary>
        public bool Initialize()
        {
            QE.Verify(m_bQuit == false);
            QE.Verify(m_pUploadThread == null);
            QE.Verify(m_pUploadTask == null);
            QE.Verify(m_pCancellationTokenSource == null);

            m_pCancellationTokenSource = new CancellationTokenSource();

            var queue = new Queue<DUMP_FILE_INFO_EX>();
            m_DumpFileInfoProf.Register(m_Profile, queue);
            var filePath = Path.Combine(UtilPath.GetServiceDataFolder(), "DumpFileInfo.json");
            if (m_Profile.Start(filePath) == false)
            {
                m_DumpFileInfoProf.Unregister();
                m_pCancellationTokenSource = null;
                return false;
            }
            var dumpFileInfoexQueue = m_DumpFileInfoProf.Get();
            if (dumpFileInfoexQueue.Count > 0)
            {
                m_SessionID = dumpFileInfoexQueue.Last().SessionID + 1;
            }

            try
            {
                m_pUploadThread = new Thread(UploadThread);
                m_pUploadThread.Start();

                // The event is subscribed only after the thread starts, so a refresh can only
                // release the config gate once something is waiting on it.
                m_QERemoteConfig.RemoteConfigRefreshed += OnRefreshRemoteConfig;
                return true;
            }
            catch (Exception e)
            {
                Log.Fatal($"[DumpFileUploader] Start exception: {e.Message}");

                m_QERemoteConfig.RemoteConfigRefreshed -= OnRefreshRemoteConfig;
                m_pUploadThread = null;
                m_pUploadTask = null;
                m_Profile.Stop();
                m_DumpFileInfoProf.Unregister();
                m_pCancellationTokenSource = null;
            }

            return false;
        }

        /// <summary>
        /// The order matters. The quit flag is set before the semaphores are released, so the woken
        /// loop sees it. Cancel aborts any pending delay or HTTP POST. Releasing the config gate
        /// frees a loop still waiting for the first refresh. Join then waits for the loop to end.
        /// After that the flag is cleared so a later Initialize passes its checks.
        /// </summary>
        public void Uninitialize()
        {
            if (m_pUploadThread != null)
            {
                m_QERemoteConfig.RemoteConfigRefreshed -= OnRefreshRemoteConfig;

                m_bQuit = true;
                m_RefreshSem.Release();

                QE.Verify(m_pCancellationTokenSource != null);
                m_pCancellationTokenSource.Cancel();
                
                m_WaitConfigHandle.Release();
                m_pUploadThread.Join();

                m_bQuit = false;
                m_pUploadThread = null;
                m_Profile.Stop();
                m_DumpFileInfoProf.Unregister();
                m_pCancellationTokenSource = null;
            }
            else
            {
                QE.Verify(m_bQuit == false);
                QE.Verify(m_pCancellationTokenSource == null);
                QE.Verify(m_pUploadTask == null);
            }
        }

        /// <summary>
        /// The OnDumpInfo handler is registered before the channel opens, so no message arrives
        /// without a handler. If opening fails, the registration is undone.
        /// </summary>
        public bool Start(QEIPC.Service ipc)
        {
            QE.Verify(m_ServiceIPC.IsStarted() == false);

            m_CrashDumpInfoProp.Register(m_ServiceIPC, OnDumpInfo);
            if (m_ServiceIPC.Start(ipc, IPC_CRASH_DUMP_PATH) == false)
            {
                Log.Fatal("[DumpFileUploader] IPC Start success.");
                m_CrashDumpInfoProp.Unregister(m_ServiceIPC);
                return false;
            }

            return true;
        }

        public void Stop()
        {
            if (m_ServiceIPC.IsStarted())
            {
                m_ServiceIPC.Stop();
                m_CrashDumpInfoProp.Unregister(m_ServiceIPC);
            }
        }
        

        /// <summary>
        /// Records the dump like AddDumpFile but gives no upload signal, then stops IPC and the
        /// upload thread. The entry stays in the persisted queue for a later Initialize to pick up.
        /// Stop and Uninitialize run outside the lock because Uninitialize joins the thread, and
        /// that thread may need the lock.
        /// </summary>
        public void OnServerCrashed(string filePath)
        {
            lock (this)
            {
                var queue = m_DumpFileInfoProf.Get();
                m_SessionID++;

                queue.Enqueue(new DUMP_FILE_INFO_EX
                {
                    SessionID = m_SessionID,
                    Info = new DUMP_FILE_INFO
                    {
                        Source = DumpSource.SERVER,
                        FilePath = filePath
                    },
                    Timestamp = DateTime.Now,
                    LogPath = GenerateLogFileName(filePath)
                });
                Log.Info($"[DumpFileUploader] add {filePath}, session id={m_SessionID}");

                // Only the dump file of the dropped entry is deleted here; its log zip is left as
                // is.
                if (queue.Count > DUMP_FILE_MAX_COUNT)
                {
                    var removeItem = queue.Dequeue();
                    DeleteFile(removeItem.Info.FilePath);
                    Log.Warning($"[DumpFileUploader] remove by max count {removeItem.Info.FilePath}, session id={removeItem.SessionID}");
                }

                m_DumpFileInfoProf.Set(queue);
            }
            
            Stop();
            Uninitialize();
        }

        public void AddDumpFile(DumpSource dmpSource, string filePath)
        {
            lock (this)
            {
                var queue = m_DumpFileInfoProf.Get();
                m_SessionID++;
                // Stays true unless an old entry is dropped. In that case the number of pending
                // entries is unchanged (100 before, 101 after enqueue, 100 after drop), so no new
                // signal is needed.
                var bInvokeSem = true;
                queue.Enqueue(new DUMP_FILE_INFO_EX
                {
                    SessionID = m_SessionID,
                    Info = new DUMP_FILE_INFO
                    {
                        Source = dmpSource,
                        FilePath = filePath,
                    },
                    Timestamp = DateTime.Now,
                    LogPath = GenerateLogFileName(filePath)
                });
                Log.Info($"[DumpFileUploader] add {filePath}, session id={m_SessionID}");

                if (queue.Count > DUMP_FILE_MAX_COUNT)
                {
                    var removeItem = queue.Dequeue();
                    DeleteFile(removeItem.Info.FilePath);
                    Log.Warning($"[DumpFileUploader] remove by max count {removeItem.Info.FilePath}, session id={removeItem.SessionID}");
                    bInvokeSem = false;
                }

                // The queue is written back through the profile after each change so the change
                // reaches the JSON file.
                m_DumpFileInfoProf.Set(queue);

                if (bInvokeSem)
                {
                    m_RefreshSem.Release();
                }
            }
        }

        private void OnDumpInfo(in DUMP_FILE_INFO info)
        {
            AddDumpFile(info.Source, info.FilePath);
        }

        private void OnRefreshRemoteConfig()
        {
            m_WaitConfigHandle.Release();
        }

        /// <summary>
        /// Peeks rather than dequeues, so the entry stays persisted until RemoveDumpFile confirms
        /// it is done. The check relies on a semaphore signal having been given for an existing
        /// entry.
        /// </summary>
        private DUMP_FILE_INFO_EX GetDumpFile()
        {
            lock (this)
            {
                var queue = m_DumpFileInfoProf.Get();
                QE.Verify(queue.Count > 0);

                return queue.Peek();
            }
        }

        /// <summary>
        /// Deletes both files, but dequeues only when the head still carries the same session id.
        /// An overflow drop in AddDumpFile or OnServerCrashed may already have removed that entry.
        /// Without the check, a newer entry would be dropped by mistake.
        /// </summary>
        private void RemoveDumpFile(in DUMP_FILE_INFO_EX targetInfo)
        {
            lock (this)
            {
                DeleteFile(targetInfo.Info.FilePath);
                DeleteFile(targetInfo.LogPath);

                var queue = m_DumpFileInfoProf.Get();
                QE.Verify(queue.Count > 0);

                if (queue.Peek().SessionID == targetInfo.SessionID)
                {
                    queue.Dequeue();
                    m_DumpFileInfoProf.Set(queue);
                }
            }
        }

        private static void DeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception e)
            {
                Log.Warning("[DumpFileUploader] Delete file exception, file=" + filePath + $" Exception: {e.Message}");
            }
        }

        /// <summary>
        /// DumpExpiredTime is read as seconds; with 3600, a dump queued more than an hour ago
        /// counts as expired.
        /// </summary>
        private bool IsExpired(in DUMP_FILE_INFO_EX info)
        {
            return DateTime.Now - info.Timestamp > TimeSpan.FromSeconds(m_QERemoteConfig.Sentry.DumpExpiredTime);
        }

        /// <summary>
        /// Turns "x\app.dmp" into "&lt;log folder&gt;\app_yyyyMMddHHmmss.zip" with the current
        /// time. If the path cannot be parsed, only the timestamp is used as the name.
        /// </summary>
        private static string GenerateLogFileName(string filePath)
        {
            try
            {
                var fileInfo = new FileInfo(filePath);
                return Path.Combine(UtilPath.GetLogFolder(), fileInfo.Name.Replace(fileInfo.Extension, "") + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");
            }
            catch
            {
                return Path.Combine(UtilPath.GetLogFolder(), DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");
            }
        }
        
        /// <summary>
        /// An existing zip is deleted first because CreateFromDirectory fails when the target
        /// exists. With includeBaseDirectory set to true, the folder itself becomes the top entry
        /// in the archive. A missing folder still returns true with no zip created.
        /// </summary>
        private static bool CompressFolder(string folderPath, string zipPath)
        {
            Log.Info("CompressFolder folderPath:" + folderPath + ", zipPath:" + zipPath);
            try
            {
                if (Directory.Exists(folderPath))
                {
                    if (File.Exists(zipPath))
                    {
                        File.Delete(zipPath);
                    }
                    ZipFile.CreateFromDirectory(folderPath, zipPath, CompressionLevel.Optimal, true);
                }
            }
            catch (Exception e)
            {
                Log.Error("[DumpFileUploader] Log collect compress failed! Message=" + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the script into a folder named after the zip, minus its extension, beside it. Each
        /// resulting file is trimmed, the folder is zipped to logfile, and then the folder is
        /// removed. Returns false on any failure or on a quit request, so the caller can tell a
        /// shutdown from a real failure by checking m_bQuit.
        /// </summary>
        private bool CollectLogs(string logfile)
        {
            string collectFolder;
            try
            {
                var fileInfo = new FileInfo(logfile);
                QE.Verify(fileInfo.Directory != null);
                collectFolder = Path.Combine(fileInfo.Directory.FullName, fileInfo.Name.Replace(fileInfo.Extension, "") ?? "");

                if (!Directory.Exists(collectFolder))
                {
                    Directory.CreateDirectory(collectFolder);
                }
            }
            catch (Exception e)
            {
                Log.Warning(" collect folder create exception: " + e.Message);
                return false;
            }

            using var p = new Process();
            var resultFile = Path.Combine(collectFolder, "Result.txt");
            var tempPath = UserPath.GetTempPath();
            p.StartInfo.FileName = "cmd.exe";
            // The outer quotes wrap the whole command for cmd /c. The script gets the collect
            // folder and the temp path as arguments, and its console output is redirected into
            // Result.txt inside the collect folder, so that output is zipped too.
            p.StartInfo.Arguments = $"/c \"\"{m_scriptFile}\" \"{collectFolder}\" \"{tempPath}\" > \"{resultFile}\"\"";
            p.StartInfo.WorkingDirectory = UtilPath.GetCurrentProcessFolder();
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;

            Log.Info("[DumpFileUploader] Log collect start.");
            try
            {
                if (p.Start())
                {
                    // Polls instead of waiting without limit, so Uninitialize is not blocked
                    // behind a long-running script.
                    while (!m_bQuit)
                    {
                        if (p.WaitForExit(CHECK_PROCEESS_TIMEOUT))
                        {
                            var files = GetFiles(new DirectoryInfo(collectFolder));
                            foreach (var file in files)
                            {
                                AdjustLogFile(file);
                            }
                            
                            // Checked again because trimming can be cut short by a quit, and then
                            // the files are left unwritten.
                            if (m_bQuit)
                            {
                                Directory.Delete(collectFolder, true);
                                return false;
                            }
                            
                            if (!CompressFolder(collectFolder, logfile))
                            {
                                Log.Error("[DumpFileUploader] Log collect failed!");
                                Directory.Delete(collectFolder,true);
                                return false;
                            }
                            
                            Directory.Delete(collectFolder, true);
                            break;
                        }
                    }
                    // Reached when quitting while the script still runs; Kill(true) ends the whole
                    // process tree started by cmd.exe.
                    if (m_bQuit && !p.HasExited)
                    {
                        p.Kill(true);
                        return false;
                    }
                    Log.Info("[DumpFileUploader] Log collect finished.");
                }
                else
                {
                    Log.Error("[DumpFileUploader] Log collect failed!");
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Error("[DumpFileUploader] Log collect exception! Message=" + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks subfolders depth first and returns full paths of all files, those at the top level
        /// first.
        /// </summary>
        private static List<string> GetFiles(DirectoryInfo dirInfo)
        {
            var ret = dirInfo.GetFiles().Select(dir => dir.FullName).ToList();
            foreach (var dir in dirInfo.GetDirectories())
            {
                QE.Verify(dir != null);
                ret.AddRange(GetFiles(dir));
            }
            return ret;
        }
        
        /// <summary>
        /// Keeps only the last lines of the file. Text is read one character at a time and a line
        /// closes at each character with code 10, the line feed. Once a 501st complete line is
        /// added, the oldest is dropped, so 1200 lines become the last 500, plus any unterminated
        /// tail.
        /// </summary>
        private void AdjustLogFile(string fileName)
        {
            Log.Info("AdjustLogFile file:" + fileName);
            var lines = new List<string>();
            using (var file = new FileStream(fileName, FileMode.Open))
            {
                using (var sr = new StreamReader(file, Encoding.UTF8))
                {
                    StringBuilder str = new StringBuilder();
                    int charRead;
                    while ((charRead = sr.Read()) != -1 && !m_bQuit)
                    {
                        str.Append((char)charRead);
                        if (charRead == DUMP_FILE_UPLOAD_MAX_TIMES)
                        {
                            lines.Add(str.ToString());
                            str.Clear();

                            if (lines.Count > MAX_FILE_LINE_NUMBER)
                            {
                                lines.RemoveAt(0);
                            }
                        }
                    }

                    if (str.Length > 0)
                    {
                        lines.Add(str.ToString());
                    }
                }
            }

            // When quitting, the file is left untouched rather than overwritten with a partly read
            // copy.
            if (!m_bQuit)
            {
                File.WriteAllText(fileName, string.Concat(lines), Encoding.UTF8);
            }
        }

        /// <summary>
        /// True means the entry is finished and can be removed. This covers a successful upload and
        /// also the cases that are skipped for good: uploads disabled, dump expired, dump missing,
        /// or dump over the size limit. False means the upload loop should retry it, which includes
        /// exceptions, a missing log zip and cancellation.
        /// </summary>
        private async Task<bool> UploadDumpFile(DUMP_FILE_INFO_EX info)
        {
            try
            {
                if (m_QERemoteConfig.Sentry.Enable == false)
                {
                    Log.Warning("[DumpFileUploader] Remote disabled. Path=" + info.Info.FilePath);
                    return true;
                }

                if (IsExpired(info))
                {
                    Log.Warning("[DumpFileUploader] File expired. Path=" + info.Info.FilePath);
                    return true;
                }

                if (File.Exists(info.Info.FilePath) == false)
                {
                    Log.Warning("[DumpFileUploader] File is not exist. Path=" + info.Info.FilePath);
                    return true;
                }

                var fileInfo = new FileInfo(info.Info.FilePath);
                if (fileInfo.Length > MAX_DUMP_FILE_SIZE)
                {
                    Log.Warning($"[DumpFileUploader] File size large than {MAX_DUMP_FILE_SIZE} bytes, current is {fileInfo.Length}. Path={info.Info.FilePath}");
                    return true;
                }

                Log.Info($"[DumpFileUploader] File uploaded start. Path={info.Info.FilePath}");

                using var client = new HttpClient();
                using var form = new MultipartFormDataContent();
                await using var mdmpStream = new FileStream(info.Info.FilePath, FileMode.Open, FileAccess.Read);
                var mdmpContent = new StreamContent(mdmpStream);
                await using var logStream = new FileStream(info.LogPath, FileMode.Open, FileAccess.Read);
                var logContent = new StreamContent(logStream);
                var url = "";
                var sentryApiInfo = m_QERemoteConfig.Sentry.ApiInfo;
                // Uses the cloud server URL first and falls back to decrypting the URL from the
                // remote config; the upload fails only when neither gives a URL.
                if (QEACCOUNT.CloudServer.DumpUploadUrl(out url) == false && AesEncryption.Decrypt(sentryApiInfo.Url, out url) == false)
                {
                    Log.Warning("[DumpFileUploader] Remote url invalid.");
                    return false;
                }
                mdmpContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/octet-stream");
                // The form has three parts: the dump as octet-stream under "upload_file_minidump",
                // the log zip under "log_file", and the event metadata as JSON under "sentry".
                form.Add(mdmpContent, "upload_file_minidump", Path.GetFileName(info.Info.FilePath));
                form.Add(logContent, "log_file", Path.GetFileName(info.LogPath));

                var all_custom = new SENTRY_DUMP_CUSTOM_CONFIG
                {
                    Source = $"{info.Info.Source}"
                };

                var sentry = new SENTRY_DUMP_CONFIG
                {
                    ID = Guid.NewGuid().ToString(),
                    Version = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? "",
                    Environment = "Prod",
                    Custom = all_custom
                };
                var jsonSentry = JsonSerializer.Serialize(sentry);
                form.Add(new StringContent(jsonSentry, Encoding.UTF8, "application/json"), "sentry");

                QE.Verify(m_pCancellationTokenSource != null);
                // The shared token lets Uninitialize abort an in-flight POST, which shows up as
                // TaskCanceledException below.
                using var response = await client.PostAsync(url, form, m_pCancellationTokenSource.Token);
                url = "";
                var responseContent = await response.Content.ReadAsStringAsync();
                response.Dispose();
                if (response.IsSuccessStatusCode)
                {
                    Log.Info($"[DumpFileUploader] File uploaded successfully. Path={info.Info.FilePath}, EventID={responseContent}");
                    return true;
                }
                else
                {
                    Log.Warning($"[DumpFileUploader] Failed to upload file. Status code: {response.StatusCode}, response content: {responseContent}");
                    return false;
                }
            }
            catch (TaskCanceledException)
            {
                Log.Info("[DumpFileUploader] Upload operation canceled.");
                return false;
            }
            catch (Exception e)
            {
                Log.Error("[DumpFileUploader] Upload dump file exception: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Runs the async loop on its own thread and blocks until the loop ends, so Uninitialize
        /// can Join the thread and know the loop has finished.
        /// </summary>
        private void UploadThread()
        {
            QE.Verify(m_pUploadTask == null);
            m_pUploadTask = UploadTask();
            m_pUploadTask.Wait();
            m_pUploadTask = null;
        }

        private async Task UploadTask()
        {
            try
            {
                await m_WaitConfigHandle.WaitAsync();
            }
            catch (Exception e)
            {
                Log.Warning($"[DumpFileUploader] Upload interval wait exception={e.Message}.");
                return;
            }

            Log.Info($"[DumpFileUploader] Remote config ready, start upload crash dump task.");

            QE.Verify(m_pCancellationTokenSource != null);
            if (m_pCancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            // Entries loaded from disk at Initialize never got signals. This tops the semaphore up
            // to the queue length: with 5 saved entries and 2 signals already given by
            // AddDumpFile, it releases 3.
            lock (this)
            {
                var queue = m_DumpFileInfoProf.Get();
                var pending = queue.Count - m_RefreshSem.CurrentCount;
                if (pending > 0)
                {
                    m_RefreshSem.Release(pending);
                }

                Log.Warning($"[DumpFileUploader] Upload file count={queue.Count}.");
            }

            var retryUploadTimes = 0;
            while (m_bQuit == false)
            {
                await m_RefreshSem.WaitAsync();
                if (m_bQuit)
                {
                    break;
                }

                var info = GetDumpFile();
                bool bcollect = true;
                // A log zip is made only once per entry; a retry reuses the zip from the earlier
                // attempt.
                if(!File.Exists(info.LogPath))
                {
                    // Covers entries whose saved log path is empty. The new name is set only on
                    // this local copy, so the saved entry keeps its empty path.
                    if (info.LogPath.Length == 0)
                    {
                        info.LogPath = GenerateLogFileName(info.Info.FilePath);
                    }
                    if (!CollectLogs(info.LogPath))
                    {
                        // A failure caused by shutdown keeps the entry queued instead of
                        // discarding it.
                        if (m_bQuit)
                        {
                            break;
                        }
                        Log.Warning("[DumpFileUploader] Collect logs failed!");
                        RemoveDumpFile(info);
                        bcollect = false;
                    }
                }
                
                if (bcollect)
                {
                    if (await UploadDumpFile(info))
                    {
                        RemoveDumpFile(info);
                    }
                    else
                    {
                        // The 11th failure in a row drops the entry and resets the counter. Until
                        // then, the entry stays at the head and one signal is put back so the next
                        // pass retries it.
                        if (++retryUploadTimes > DUMP_FILE_UPLOAD_MAX_TIMES)
                        {
                            retryUploadTimes = 0;
                            Log.Warning("[DumpFileUploader] Upload interval retry times exceed, ignore current file=" + info.Info.FilePath + ".");
                            RemoveDumpFile(info);
                        }
                        else
                        {
                            m_RefreshSem.Release();
                        }
                    }
                }

                try
                {
                    QE.Verify(m_pCancellationTokenSource != null);
                    await Task.Delay(UPLOAD_INTERVAL, m_pCancellationTokenSource.Token);
                }
                catch (TaskCanceledException)
                {
                    Log.Info("[DumpFileUploader] Upload interval wait canceled.");
                    break;
                }
            }
        }

        /// <summary>
        /// Serialized as the "tags" object of the event JSON. The constructor sets an empty source,
        /// which is still written, because only null values are left out.
        /// </summary>
        public struct SENTRY_DUMP_CUSTOM_CONFIG
        {

            private string m_source;
            public SENTRY_DUMP_CUSTOM_CONFIG()
            {
                m_source = string.Empty;
            }

            
            [JsonPropertyName("source")]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public string Source { get => m_source; set => m_source = value; }
        }

        /// <summary>
        /// Event metadata sent as the "sentry" form part. Properties are written under the JSON
        /// names given. Transaction, environment and level are left out only when null; the
        /// constructor sets them to empty strings, so unset ones appear as "". A
        /// default-initialized Custom holds a null source, which is left out of "tags".
        /// </summary>
        public struct SENTRY_DUMP_CONFIG
        {
            private string m_eventID;
            private string m_version;
            private string m_transaction;
            private string m_environment;
            private string m_level;
            private SENTRY_DUMP_CUSTOM_CONFIG m_custom;
            public SENTRY_DUMP_CONFIG()
            {
                m_eventID = string.Empty;
                m_version = string.Empty;
                m_transaction = string.Empty;
                m_environment = string.Empty;
                m_level = string.Empty;
                m_custom = default;
            }

            [JsonPropertyName("event_id")]
            public string ID { get => m_eventID; set => m_eventID = value; }

            [JsonPropertyName("release")]
            public string Version { get => m_version; set => m_version = value; }

            [JsonPropertyName("transaction")]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public string Transaction { get => m_transaction; set => m_transaction = value; }

            [JsonPropertyName("environment")]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public string Environment { get => m_environment; set => m_environment = value; }

            [JsonPropertyName("level")]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public string Level { get => m_level; set => m_level = value; }

            [JsonPropertyName("tags")]
            public SENTRY_DUMP_CUSTOM_CONFIG Custom { get => m_custom; set => m_custom = value; }
        }
    }
}
