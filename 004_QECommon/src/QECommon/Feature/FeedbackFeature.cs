/*
 * Collects diagnostic data on request. The service side receives a FEEDBACK request over IPC and
 * starts a new thread for it. That thread runs sysinfo_dump.bat, found beside the executable, and
 * writes the output into a timestamped folder under the request path, which it then zips and
 * deletes. Each request adds an AutoResetEvent to a shared list, and its thread sets that event
 * when done; Unregister clears the running flag and then waits on every event, so Register must
 * come before any request. The client side only holds the ClientIPC given to Register and forwards
 * FEEDBACK values through it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace QECommon.Feature
{
    internal class FeedbackFeature
    {
        public class Service
        {
            /// <summary>
            /// Milliseconds per wait on the script process between checks of m_bRunning, so a
            /// shutdown is noticed within about half a second.
            /// </summary>
            private const int CHECK_PROCEESS_TIMEOUT = 500;

            private readonly string m_scriptFile;
            /// <summary>
            /// Volatile because worker threads read it in RunTask's polling loop while Unregister
            /// clears it from another thread.
            /// </summary>
            private volatile bool m_bRunning = false;

            private readonly FeedbackReqProp.Service m_FeedbackReq = new FeedbackReqProp.Service();
            /// <summary>
            /// Holds one event per request accepted by OnFeedback and is cleared only in
            /// Unregister, so it grows with each request while registered.
            /// </summary>
            private readonly List<EventWaitHandle> m_EventList = new();

            public Service()
            {
                m_scriptFile = Path.Combine(UtilPath.GetCurrentProcessFolder(), "sysinfo_dump.bat");
            }

            /// <summary>
            /// Does nothing if the folder is missing. An existing zip is deleted first because
            /// CreateFromDirectory throws when the target file exists, and the true argument stores
            /// the folder itself as the top entry of the archive.
            /// </summary>
            private void CompressFolder(string folderPath, string zipPath)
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

            public void Register(ServiceIPC serviceIPC)
            {
                // The flag is set before the handler is hooked, so the Verify in OnFeedback passes
                // for the first request.
                QEDebug.QE.Verify(!serviceIPC.IsStarted());
                QEDebug.QE.Verify(m_EventList.Count == 0);
                QEDebug.QE.Verify(!m_bRunning);
                m_bRunning = true;

                m_FeedbackReq.Register(serviceIPC, OnFeedback);
            }

            public void Unregister(ServiceIPC serviceIPC)
            {
                QEDebug.QE.Verify(!serviceIPC.IsStarted());
                m_FeedbackReq.Unregister(serviceIPC);

                // Clearing the flag first ends each RunTask polling loop, so WaitAll below returns
                // once every thread has set its event, even if a script is still running.
                m_bRunning = false;
                if (m_EventList.Count > 0)
                {
                    // WaitAll takes an array, so the list is copied into one.
                    WaitHandle[] handles = new WaitHandle[m_EventList.Count];
                    int i = 0;

                    foreach (var handle in m_EventList)
                    {
                        handles[i] = handle;
                        ++i;
                    }

                    WaitHandle.WaitAll(handles);
                }

                m_EventList.Clear();
            }

            private void OnFeedback(in FEEDBACK feedback)
            {
                QEDebug.QE.Verify(m_bRunning);

                // A lambda cannot capture an in parameter, so the value is copied into a local the
                // thread can use.
                FEEDBACK feedbackClone = feedback;

                AutoResetEvent taskDoneEvent = new AutoResetEvent(false);
                m_EventList.Add(taskDoneEvent);
                try
                {
                    new Thread(() =>
                    {
                        try
                        {
                            RunTask(in feedbackClone, taskDoneEvent);
                        }
                        catch (System.Exception e)
                        {
                            QEDebug.Log.Error("Run feedback Task " + feedbackClone.Guid + " failed! " + e.Message);
                            // Setting the event on failure keeps Unregister from waiting forever
                            // on this request.
                            taskDoneEvent.Set();
                        }
                    }).Start();
                }
                catch (System.Exception e)
                {
                    QEDebug.Log.Error("Run feedback Task " + feedback.Guid + " failed! " + e.Message);
                    // Reached when the thread cannot be created or started; the event is set here
                    // for the same reason.
                    taskDoneEvent.Set();
                }
            }

            private void RunTask(in FEEDBACK feedback, AutoResetEvent taskDoneEvent)
            {
                string taskPath = feedback.Path;

                // The timestamp uses the yyyyMMddHHmmss format, so a request named "dump" gets a
                // folder "<timestamp>_<Guid>_dump" under feedback.Path.
                string taskName = DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + feedback.Guid + "_" + feedback.Name;
                string taskFolder = Path.Combine(taskPath, taskName);
                string resultPath = Path.Combine(taskFolder, "Result.txt");
                // A double quote or percent sign would break the quoting or trigger variable
                // expansion in the cmd.exe line built below. A name containing a path separator
                // would place the folder somewhere other than directly under the request path.
                if (taskFolder.IndexOfAny(new[] { '"', '%' }) >= 0 || Path.GetFileName(taskName) != taskName)
                {
                    QEDebug.Log.Error("Run feedback Task " + feedback.Guid + " failed! Invalid task folder.");
                    taskDoneEvent.Set();
                    return;
                }

                if (!Directory.Exists(taskFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(taskFolder);
                    }
                    catch (System.Exception e)
                    {
                        QEDebug.Log.Warning(" Feedback task create directory exception: " + e.Message);
                        taskDoneEvent.Set();
                        return;
                    }
                }

                Process process = new Process();
                process.StartInfo.FileName = "cmd.exe";
                // cmd /c strips the outermost pair of quotes, so the whole command is wrapped once
                // more, leaving the script path and folder argument quoted and stdout redirected
                // into Result.txt inside the task folder.
                process.StartInfo.Arguments = "/c \"\"" + m_scriptFile + "\" \"" + taskFolder + "\" > \"" + resultPath + "\"\"";
                process.StartInfo.WorkingDirectory = UtilPath.GetCurrentProcessFolder();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                if (process.Start())
                {
                    // If m_bRunning turns false before the process exits, the loop ends with no
                    // zip and the folder is left in place.
                    while (m_bRunning)
                    {
                        if (process.WaitForExit(CHECK_PROCEESS_TIMEOUT))
                        {
                            CompressFolder(taskFolder, taskFolder + ".zip");
                            Directory.Delete(taskFolder, true);
                            break;
                        }
                    }
                }
                else
                {
                    QEDebug.Log.Error("Run feedback Task " + feedback.Guid + " failed!");
                }

                // Reached both after a normal finish and after a failed start, so the event is set
                // in either case.
                taskDoneEvent.Set();
            }
        }

        public class Client
        {
            /// <summary>
            /// Null before Register and after Unregister; FeedBack requires it to be set.
            /// </summary>
            ClientIPC? m_pClientIPC;

            private readonly FeedbackReqProp.Client m_FeedbackReq = new FeedbackReqProp.Client();

            public void FeedBack(in FEEDBACK feedback)
            {
                QEDebug.QE.Verify(m_pClientIPC != null);
                m_FeedbackReq.Set(m_pClientIPC, in feedback);
            }

            public void Register(ClientIPC clientIPC)
            {
                // Calling Register a second time without Unregister fails this check.
                QEDebug.QE.Verify(m_pClientIPC == null);

                m_pClientIPC = clientIPC;
            }

            public void Unregister()
            {
                m_pClientIPC = null;
            }
        }
    }
}
