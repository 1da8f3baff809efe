/*
 * Hosts macro handling on its own IPC path, with a repository, an executor and three IPC
 * properties all wired to one MacroManager. Register binds the profile-backed repository and the
 * operation properties to manager handlers. Start then opens the IPC channel, starts the executor,
 * listens for client disconnects and publishes stored nodes, items and the macro-first setting.
 * Other services call the public methods, which forward to the manager.
 */
#define QE_DEBUG_L1

using QECommon;
using QEDebug;
using QEIPC;
using ServiceIPC = QECommon.ServiceIPC;

namespace QEService;

public class MacroService : IClientConnectionListener
{
    private const string IPC_CONTROL_PATH = "QE_MACRO";
    private readonly MacroManager m_Manager;
    private readonly ServiceIPC m_IPC = new();
    private readonly MacroItemOperateProp.Service m_MacroItemOperateProp = new();
    private readonly MacroNodeOperateProp.Service m_MacroNodeOperateProp = new();
    private readonly MacroRecordStatusProp.Service m_MacroRecordStatusProp = new();
    private readonly MacroRepository m_Repository = new();
    private readonly MacroExecutor m_Executor = new();

    public MacroService()
    {
        m_Manager = new MacroManager(m_Repository, m_Executor);
    }

    public bool Register(IProfile macroProfile)
    {
        // Registration has to happen before the IPC channel starts.
        QEDebug.QE.Verify(!m_IPC.IsStarted());

        m_Repository.Register(m_IPC, macroProfile, m_Manager.PublishMacros, m_Manager.PublishNodes);

        m_MacroItemOperateProp.Register(m_IPC, m_Manager.HandleMacroOperation);
        m_MacroNodeOperateProp.Register(m_IPC, m_Manager.HandleNodeOperation);
        m_MacroRecordStatusProp.Register(m_IPC, m_Manager.HandleRecordingStateChanged);

        return true;
    }

    public void Unregister()
    {
        m_Manager.Reset();

        m_Repository.Unregister(m_IPC);

        m_MacroItemOperateProp.Unregister(m_IPC);
        m_MacroNodeOperateProp.Unregister(m_IPC);
        m_MacroRecordStatusProp.Unregister(m_IPC);
    }

    public bool Start(QEIPC.Service ipcService)
    {
        QEDebug.QE.Verify(!m_IPC.IsStarted());

        if (!m_IPC.Start(ipcService, IPC_CONTROL_PATH))
        {
            Log.Error($"control ipc start failed. {IPC_CONTROL_PATH}");
            return false;
        }

        // If the executor fails, the IPC channel started just before is stopped, so a failed Start
        // leaves neither running.
        if (!m_Executor.Start(ipcService))
        {
            Log.Error("OSCMacroFeature start failed.");
            m_IPC.Stop();
            return false;
        }

        ipcService.BindClientConnectionListener(this);

        // Stored state is published only after the channel and executor are up.
        m_Manager.PublishStoredNodes();
        m_Manager.PublishStoredItems();
        m_Repository.PublishStoredIsMacroFirst();

        return true;
    }

    public void Stop(QEIPC.Service ipcService)
    {
        m_Manager.Reset();

        // Unbinding and stopping are skipped when the IPC channel is not running.
        if (m_IPC.IsStarted())
        {
            ipcService.UnbindClientConnectionListener(this);
            m_IPC.Stop();
        }

        // Running macros are stopped after the IPC channel closes, and the executor is stopped
        // last.
        m_Manager.StopAllMacros();
        m_Executor.Stop();
    }

    public void OnClientConnected(string id, string info)
    {
    }

    public void OnClientDisconnected(string id, string info)
    {
        // Passes the connection info, not the client id, to the manager.
        m_Manager.HandleClientDisconnected(info);
    }

    public void ExecuteMacro(string name, Action<string>? onMacroStopped)
    {
        m_Manager.ExecuteMacro(name, onMacroStopped);
    }

    public void StopMacro(string name)
    {
        m_Manager.StopMacro(name);
    }

    public void MediaControl(MacroActionType type)
    {
        m_Manager.MediaControl(type);
    }

    public void Action(in MACRO_ITEM item)
    {
        m_Manager.Action(in item);
    }

    public bool IsLoopMacroItem(string name)
    {
        return m_Manager.IsLoopMacroItem(name);
    }

    public string MacroRunning()
    {
        return m_Manager.MacroRunning();
    }
}
