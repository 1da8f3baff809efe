/*
 * Connects the updater to a host service over inter-process messaging. Register brings up the
 * logging, HID, shared-memory and IPC globals, the config client and the process channel, then
 * binds incoming device and stop notices to the service listener. Unregister undoes the same
 * stages in reverse. Start pulls the start settings from the host and seeds per-chip status,
 * progress and finish lists, which Stop, ChipUpdateProgress and Finish later publish. Most calls
 * lock the instance, so publishing and the channel rebuild on a port change never interleave.
 */
using System;
using System.IO;

namespace QEFOTA
{
    public class Processor : QECommon.IConfigListener
    {
        /// <summary>
        /// These are the two channel names: the first names the IPC client connection and the
        /// second names the process channel started on top of it.
        /// </summary>
        private const string IPC_PATH = "QE_FOTA";
        private const string IPC_PROCESS_PATH = "QE_FOTA_PROCESS";
        private const uint GET_PROCESSOR_INFO_TIMEOUT = 2000; // in milliseconds
        /// <summary>
        /// This is passed to Thread.Sleep, so it is 30000 ms, a 30 second pause before each
        /// cycle-upgrade log backup.
        /// </summary>
        private const int WAIT_NEXT_CYCLE_UPGRADE_TIME = 30000;

        /// <summary>
        /// Start fills this from the host. Its chip count becomes the Count of the three lists
        /// below, and Start rebuilds their entries chip by chip.
        /// </summary>
        private QECommon.FOTA.FOTA_PROCESSOR_START_INFO m_StartInfo = new QECommon.FOTA.FOTA_PROCESSOR_START_INFO();
        private QECommon.FOTA.FOTA_CHIP_PROGRESS_LIST m_ProgressList = new QECommon.FOTA.FOTA_CHIP_PROGRESS_LIST();
        private QECommon.FOTA.FOTA_CHIP_START_INFO_LIST m_ChipStartInfoList = new QECommon.FOTA.FOTA_CHIP_START_INFO_LIST();
        private QECommon.FOTA.FOTA_CHIP_FINISH_INFO_LIST m_ChipFinishInfoList = new QECommon.FOTA.FOTA_CHIP_FINISH_INFO_LIST();

        private readonly QECommon.QEConfig.Client m_Config = new QECommon.QEConfig.Client();
        private readonly QEIPC.Client m_IPC = new QEIPC.Client();
        private readonly QECommon.ClientIPC m_ProcessIPC = new QECommon.ClientIPC();

        private readonly QECommon.FOTA.FOTAProcessorStartInfoProp.Client m_FOTAProcessorStartInfoProp = new QECommon.FOTA.FOTAProcessorStartInfoProp.Client();
        private readonly QECommon.FOTA.FOTAProcessorStatusInfoProp.Client m_FOTAProcessorStatusInfoProp = new QECommon.FOTA.FOTAProcessorStatusInfoProp.Client();
        private readonly QECommon.FOTA.FOTAProcessorFinishedProp.Client m_FOTAProcessorFinishedProp = new QECommon.FOTA.FOTAProcessorFinishedProp.Client();
        private readonly QECommon.FOTA.FOTAProcessorChipStartedProp.Client m_FOTAProcessorChipStartedProp = new QECommon.FOTA.FOTAProcessorChipStartedProp.Client();
        private readonly QECommon.FOTA.FOTAProcessorChipProgressProp.Client m_FOTAProcessorChipProgressProp = new QECommon.FOTA.FOTAProcessorChipProgressProp.Client();
        private readonly QECommon.FOTA.FOTAProcessorChipFinishedProp.Client m_FOTAProcessorChipFinishedProp = new QECommon.FOTA.FOTAProcessorChipFinishedProp.Client();
        private readonly QECommon.FOTA.FOTAProcessorDeviceDisconnectedProp.Client m_FOTAProcessorDeviceDisconnectedProp = new QECommon.FOTA.FOTAProcessorDeviceDisconnectedProp.Client();
        private readonly QECommon.FOTA.FOTAProcessorDeviceConnectedProp.Client m_FOTAProcessorDeviceConnectedProp = new QECommon.FOTA.FOTAProcessorDeviceConnectedProp.Client();
        private readonly QECommon.FOTAStopOTANotifyProp.Client m_FOTAStopOTANotifyProp = new QECommon.FOTAStopOTANotifyProp.Client();
        private readonly QECommon.FOTAStopOTANotifyAckProp.Client m_FOTAStopOTANotifyAckProp = new QECommon.FOTAStopOTANotifyAckProp.Client();

        /// <summary>
        /// Register sets this and Unregister clears it. The device and stop callbacks check that it
        /// is set before forwarding.
        /// </summary>
        private IServiceListener? m_pServiceListener;

        /// <summary>
        /// Must be called once, before Start. The checks require that the config client and process
        /// channel are not yet started and that no listener is set.
        /// </summary>
        public bool Register(IServiceListener serviceListener)
        {
            QEDebug.QE.Verify(!m_Config.IsStarted());
            QEDebug.QE.Verify(!m_ProcessIPC.IsStarted());
            QEDebug.QE.Verify(m_pServiceListener == null);

            m_pServiceListener = serviceListener;

            // Every log set up here, and the cycle-upgrade backups made in Finish, live under this
            // folder.
            string logFolder = QECommon.UtilPath.GetLogFolder();
            // debug log
            if (!QEDebug.Log.Initialize(Path.Combine(logFolder, "QuantumFWUpdater.log"),
                                        "QuantumFWUpdater",
                                        QEDebug.Log.OutputType.ONLY_FILE,
                                        5 * 1024 * 1024))
            {
                // A failure anywhere in this chain skips the stages after it and falls through to
                // the shared teardown below, which returns false.
                QEDebug.Log.Error("QuantumFWUpdater log initialize failed!");
            }
            else if (!QEHID.Global.Initialize(Path.Combine(logFolder, "QuantumServerHID.log")))
            {
                QEDebug.Log.Error("QE HID initialize failed!");
            }
            else if (!QESHM.Global.Initialize(Path.Combine(logFolder, "QuantumFWUpdaterSHM.log")))
            {
                QEDebug.Log.Error("QE SHM initialize failed!");
            }
            else if (!QEIPC.Global.Initialize(Path.Combine(logFolder, "QuantumFWUpdaterIPC.log")))
            {
                QEDebug.Log.Error("QE ipc log initialize failed!");
            }
            else
            {
                // initialize config
                m_Config.Initialize();

                // start config
                if (!m_Config.Start(this))
                {
                    QEDebug.Log.Error("QE client config start failed!");
                }
                else if (!m_IPC.Create(m_Config.IPCPort, Environment.ProcessId.ToString("X16"), IPC_PATH, true))
                {
                    QEDebug.Log.Error($"IPC client create failed. {m_Config.IPCPort}");
                }
                else if (!m_ProcessIPC.Start(m_IPC, IPC_PROCESS_PATH))
                {
                    QEDebug.Log.Error("processor ipc start failed. QE_FOTA_PROCESS");
                }
                else
                {
                    // Status and progress are registered without the channel argument. The three
                    // incoming notices are each bound to a handler and then registered on the
                    // process channel.
                    m_FOTAProcessorStatusInfoProp.Register();
                    m_FOTAProcessorChipProgressProp.Register();
                    m_FOTAProcessorDeviceDisconnectedProp.Bind(OnDeviceDisconnected);
                    m_FOTAProcessorDeviceDisconnectedProp.Register(m_ProcessIPC);
                    m_FOTAProcessorDeviceConnectedProp.Bind(OnDeviceConnected);
                    m_FOTAProcessorDeviceConnectedProp.Register(m_ProcessIPC);
                    m_FOTAStopOTANotifyProp.Bind(OnFOTAStopOTANotify);
                    m_FOTAStopOTANotifyProp.Register(m_ProcessIPC);

                    // Only full success returns here, leaving everything running for Start and
                    // Unregister.
                    return true;
                }
            }

            // This is the shared teardown for any failed stage. The process channel stops before
            // the IPC client it runs on is destroyed, the config client stops before it is
            // uninitialized, and the globals are released in reverse of their setup order.
            m_ProcessIPC.Stop();
            m_IPC.Destroy();
            m_Config.Stop();
            m_Config.Uninitialize();
            QEIPC.Global.Uninitialize();
            QESHM.Global.Uninitialize();
            QEHID.Global.Uninitialize();
            QEDebug.Log.Uninitialize();

            return false;
        }

        /// <summary>
        /// Reverses Register under the instance lock. Incoming notices are unhooked first, then the
        /// published properties, the channels, the config client and the globals. The logger goes
        /// last so every earlier stage can still log.
        /// </summary>
        public void Unregister()
        {
            lock (this)
            {
                m_FOTAStopOTANotifyProp.Unregister(m_ProcessIPC);
                m_FOTAStopOTANotifyProp.Unbind();
                m_FOTAProcessorDeviceConnectedProp.Unbind();
                m_FOTAProcessorDeviceConnectedProp.Unregister(m_ProcessIPC);
                m_FOTAProcessorDeviceDisconnectedProp.Unbind();
                m_FOTAProcessorDeviceDisconnectedProp.Unregister(m_ProcessIPC);
                m_FOTAProcessorChipProgressProp.Unregister();
                m_FOTAProcessorStatusInfoProp.Unregister();
                m_ProcessIPC.Stop();
                m_IPC.Destroy();
                m_Config.Stop();
                m_Config.Uninitialize();
                QEIPC.Global.Uninitialize();
                QESHM.Global.Uninitialize();
                QEHID.Global.Uninitialize();
                QEDebug.Log.Uninitialize();
                m_pServiceListener = null;
            }
        }

        private void OnDeviceDisconnected(in QECommon.FOTA.FOTA_DEVICE_DISCONNECT value)
        {
            // These callbacks come from the process channel and forward to the service listener.
            // They are bound only between Register and Unregister.
            QEDebug.QE.Verify(m_pServiceListener != null);

            m_pServiceListener.OnDeviceDisconnected(in value);
        }

        private void OnDeviceConnected(in QECommon.FOTA.FOTA_DEVICE_CONNECT value)
        {
            QEDebug.QE.Verify(m_pServiceListener != null);

            m_pServiceListener.OnDeviceConnected(in value);
        }

        private void OnFOTAStopOTANotify()
        {
            QEDebug.QE.Verify(m_pServiceListener != null);

            m_pServiceListener.OnFOTAStopOTANotify();
        }

        /// <summary>
        /// Answers a stop notice by executing the acknowledgement property on the process channel,
        /// which must be running.
        /// </summary>
        public void FOTAStopOTANotifyFinished()
        {
            QEDebug.QE.Verify(m_ProcessIPC.IsStarted());

            m_FOTAStopOTANotifyAckProp.Execute(m_ProcessIPC);
        }

        public QECommon.FOTA.FOTA_PROCESSOR_START_INFO GetConfigInfo()
        {
            lock (this)
            {
                return m_StartInfo;
            }
        }

        /// <summary>
        /// Waits up to GET_PROCESSOR_INFO_TIMEOUT for the host's start settings. If none arrive it
        /// returns false and leaves the lists untouched.
        /// </summary>
        public bool Start()
        {
            lock (this)
            {
                bool ret = m_FOTAProcessorStartInfoProp.GetByTimeout(m_ProcessIPC, ref m_StartInfo, GET_PROCESSOR_INFO_TIMEOUT);

                if (ret)
                {
                    // The host must send valid product info and a chip count from 1 up to the
                    // number of chip slots in ChipInfo.
                    QEDebug.QE.Verify(m_StartInfo.ProductInfo.Valid());
                    QEDebug.QE.Verify(m_StartInfo.ChipsCount > 0);
                    QEDebug.QE.Verify(m_StartInfo.ChipsCount <= m_StartInfo.ChipInfo.Length);

                    QECommon.FOTA.FOTA_PROCESSOR_STATUS_INFO statusInfo = new QECommon.FOTA.FOTA_PROCESSOR_STATUS_INFO();
                    statusInfo.ProductInfo = m_StartInfo.ProductInfo;
                    statusInfo.eChipGroupType = m_StartInfo.eChipGroupType;
                    // All three lists take the same count. For example, ChipsCount 2 gives two
                    // status IDs, two progress entries at 0.0, and two finish entries with zero
                    // error codes and an empty message.
                    m_ProgressList.Count = m_StartInfo.ChipsCount;
                    m_ChipStartInfoList.Count = m_StartInfo.ChipsCount;
                    m_ChipFinishInfoList.Count = m_StartInfo.ChipsCount;

                    // These arrays must match ChipInfo in length so the per-chip indexes below
                    // stay in range.
                    QEDebug.QE.Verify(statusInfo.ChipIDs.Length == m_StartInfo.ChipInfo.Length);
                    QEDebug.QE.Verify(m_ProgressList.ProgressList.Length == m_StartInfo.ChipInfo.Length);

                    for (uint i = 0; i < m_StartInfo.ChipsCount; i++)
                    {
                        m_ChipStartInfoList.InfoList[i] = m_StartInfo.ChipInfo[i].eChipID;
                        statusInfo.ChipIDs[i] = m_StartInfo.ChipInfo[i].eChipID;
                        m_ProgressList.ProgressList[i] = new QECommon.FOTA.FOTA_CHIP_PROGRESS() { eChipID = m_StartInfo.ChipInfo[i].eChipID, Progress = 0.0f };
                        m_ChipFinishInfoList.InfoList[i] = new QECommon.FOTA.FOTA_CHIP_FINISH_INFO() { eChipID = m_StartInfo.ChipInfo[i].eChipID, ErrorCode = 0, EngineErrorCode = 0, Message = "" };
                    }

                    // The host receives the product, chip group and chip IDs first, then the zero
                    // progress, then the list of started chips.
                    m_FOTAProcessorStatusInfoProp.Set(m_ProcessIPC, in statusInfo);
                    m_FOTAProcessorChipProgressProp.Set(m_ProcessIPC, in m_ProgressList);
                    ChipStart(in m_ChipStartInfoList);
                }

                return ret;
            }
        }

        /// <summary>
        /// Copies the given chip's error codes and message into every entry of the finish list and
        /// publishes the whole list, so each call reports one result for all chips. Start must
        /// already have set a nonzero count.
        /// </summary>
        public void Stop(in QECommon.FOTA.FOTA_CHIP_FINISH_INFO chipFInishInfo)
        {
            lock (this)
            {
                QEDebug.QE.Verify(m_ChipFinishInfoList.Count > 0);

                for(int i = 0;i < m_ChipFinishInfoList.Count;i++)
                {
                    m_ChipFinishInfoList.InfoList[i].ErrorCode = chipFInishInfo.ErrorCode;
                    m_ChipFinishInfoList.InfoList[i].EngineErrorCode = chipFInishInfo.EngineErrorCode;
                    m_ChipFinishInfoList.InfoList[i].Message = chipFInishInfo.Message;
                }

                ChipFinish(in m_ChipFinishInfoList);
            }
        }

        /// <summary>
        /// Publishes the overall result. In a cycle-upgrade run it first waits and then backs up
        /// the updater log, all while holding the lock, so other locked calls block for the whole
        /// wait.
        /// </summary>
        public void Finish(in QECommon.FOTA.FOTA_FINISHED_INFO info)
        {
            lock (this)
            {
                if(m_StartInfo.bIsCycleUpgrade)
                {
                    System.Threading.Thread.Sleep(WAIT_NEXT_CYCLE_UPGRADE_TIME);

                    // Back up current time upgrade log.
                    try
                    {
                        string logFolder = QECommon.UtilPath.GetLogFolder();
                        // Backups go into one folder per day, named by the yyyyMMdd date, under
                        // CycleUpgradeLog.
                        string folder = Path.Combine(logFolder, "CycleUpgradeLog/" + DateTime.Now.ToString("yyyyMMdd"));

                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }

                        // The name carries the time to the millisecond plus CurrentTime and
                        // TotalTimes. For example, 3 and 10 at 14:05:09.123 give
                        // QuantumFWCycleUpdater-140509123-[3-10].log. File.Copy without overwrite
                        // throws if that name already exists.
                        string destFile = Path.Combine(folder, $"QuantumFWCycleUpdater-{DateTime.Now.ToString("HHmmssfff")}-[{m_StartInfo.CurrentTime}-{m_StartInfo.TotalTimes}].log");

                        File.Copy(Path.Combine(logFolder, "QuantumFWUpdater.log"), destFile);
                    }
                    catch (Exception ex)
                    {
                        // A failed backup is only logged, and the finished result is still
                        // published below.
                        QEDebug.Log.Warning("[FOTA] Backup current time upgrade log failed.-" + ex.Message);
                    }
                }

                m_FOTAProcessorFinishedProp.Set(m_ProcessIPC, in info);
            }
        }

        public void ChipStart(in QECommon.FOTA.FOTA_CHIP_START_INFO_LIST infoList)
        {
            lock (this)
            {
                m_FOTAProcessorChipStartedProp.Set(m_ProcessIPC, in infoList);
            }
        }

        /// <summary>
        /// Publishes a progress list built by the caller, for any number of chips.
        /// </summary>
        public void ChipUpdateProgress(in QECommon.FOTA.FOTA_CHIP_PROGRESS_LIST progressList)
        {
            lock (this)
            {
                m_FOTAProcessorChipProgressProp.Set(m_ProcessIPC, in progressList);
            }
        }

        /// <summary>
        /// This shortcut is for a single chip. The count check runs before the lock; then slot 0 of
        /// the stored list is updated and the whole list is republished.
        /// </summary>
        public void ChipUpdateProgress(float progress)
        {
            QEDebug.QE.Verify(m_StartInfo.ChipsCount == 1);

            lock (this)
            {
                m_ProgressList.ProgressList[0].Progress = progress;
                m_FOTAProcessorChipProgressProp.Set(m_ProcessIPC, in m_ProgressList);
            }
        }

        public void ChipFinish(in QECommon.FOTA.FOTA_CHIP_FINISH_INFO_LIST infoList)
        {
            lock (this)
            {
                m_FOTAProcessorChipFinishedProp.Set(m_ProcessIPC, in infoList);
            }
        }

        /// <summary>
        /// Rebuilds the IPC client and process channel on the current config port while keeping the
        /// last published status and progress. If the channel was running, those values are read,
        /// the two properties are unregistered and the channel is torn down; after recreation they
        /// are registered and republished. If the channel was not running, fresh values are created
        /// but never published. The ipcPort argument appears only in the log messages, and the
        /// connection uses m_Config.IPCPort.
        /// </summary>
        private bool Restart(ushort ipcPort)
        {
            lock (this)
            {
                // Nothing is rebuilt once the config client has stopped, as it is after
                // Unregister.
                if (!m_Config.IsStarted())
                {
                    QEDebug.Log.Error("[FOTA] Restart ipc warning. config is stopped.");
                    return false;
                }

                bool bIpcStarted = m_ProcessIPC.IsStarted();

                QECommon.FOTA.FOTA_PROCESSOR_STATUS_INFO statusInfo;
                QECommon.FOTA.FOTA_CHIP_PROGRESS_LIST progressList;

                if (bIpcStarted)
                {
                    statusInfo = m_FOTAProcessorStatusInfoProp.Get();
                    progressList = m_FOTAProcessorChipProgressProp.Get();

                    m_FOTAProcessorChipProgressProp.Unregister();
                    m_FOTAProcessorStatusInfoProp.Unregister();
                    m_ProcessIPC.Stop();
                    m_IPC.Destroy();
                }
                else
                {
                    statusInfo = new QECommon.FOTA.FOTA_PROCESSOR_STATUS_INFO();
                    progressList = new QECommon.FOTA.FOTA_CHIP_PROGRESS_LIST();
                }

                if (!m_IPC.Create(m_Config.IPCPort, Environment.ProcessId.ToString("X16"), IPC_PATH, true))
                {
                    QEDebug.Log.Error($"[FOTA] Restart ipc failed. ipc create failed. ipc port={ipcPort}.");
                    return false;
                }
                else if (!m_ProcessIPC.Start(m_IPC, IPC_PROCESS_PATH))
                {
                    QEDebug.Log.Error($"[FOTA] Restart ipc failed. ipc start failed. ipc port={ipcPort}.");
                    m_IPC.Destroy();
                    return false;
                }

                m_FOTAProcessorStatusInfoProp.Register();
                m_FOTAProcessorChipProgressProp.Register();

                if (bIpcStarted)
                {
                    m_FOTAProcessorStatusInfoProp.Set(m_ProcessIPC, in statusInfo);
                    m_FOTAProcessorChipProgressProp.Set(m_ProcessIPC, in progressList);
                }

                return true;
            }
        }

        /// <summary>
        /// The config client calls this when the IPC port changes, because Register started it with
        /// this instance as its listener. A failed rebuild is logged and otherwise ignored.
        /// </summary>
        public void OnIPCPortChanged(ushort ipcPort)
        {
            if (!Restart(ipcPort))
            {
                QEDebug.Log.Error("restart client failed.");
            }
        }
    }
}
