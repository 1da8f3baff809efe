/*
 * Forwards macro control to one owned QuantumControlMacroFeature.Service. Start binds it to the
 * IPC service. Until IsStarted reports true, StartMacro and StopMacro only log a warning and
 * return. A stop request is sent as a START/STOP operation carrying a MACRO_ITEM.
 */
using QECommon;
using QEDebug;
using QEIPC;
using static QECommon.Macro.QuantumControlMacroFeature;

// === OSC-macros  ===
namespace QEService
{
    // ======================= Macro-Executor class =======================
  public class MacroExecutor
  {
    /// <summary>Startup and bind message and response channel.</summary>
    public bool Start(QEIPC.Service ipcService)
    {
      return m_OSCMacroFeature.Start(ipcService);
    }

    /// <summary>Stop and release implementation.</summary>
    public void Stop()
    {
      m_OSCMacroFeature.Stop();
    }

    public bool IsStarted()
    {
      return m_OSCMacroFeature.IsStarted();
    }

    /// <summary>Start a macro.</summary>
    public void StartMacro(in MACRO_ITEM item) {
        if (!m_OSCMacroFeature.IsStarted()) {
            Log.Warning($"Macro start ignored (OSCMacroFeature not started). Name={item.Name}");
            return;
        }

        m_OSCMacroFeature.Operate(MacroOperateType.START, item);
    }

    /// <summary> Stop a running macro</summary>
    public void StopMacro(string name) {
        Log.Info($"StopMacroItem called. Name={name}");

        if (!m_OSCMacroFeature.IsStarted()) {
            Log.Warning($"Macro stop ignored (OSCMacroFeature not started). Name={name}");
            return;
        }

        // A stop needs only the name, so the other fields are blank and a null name is turned into
        // an empty string before the item is built.
        MACRO_ITEM simpleItem = new MACRO_ITEM(MacroType.NONE, name ?? string.Empty, "", "", false);
        m_OSCMacroFeature.Operate(MacroOperateType.STOP, simpleItem);
    }

    /// <summary>Stop all running macros immediately.</summary>
    public void StopAllMacros()
    {
      StopMacro(string.Empty);
    }

    #region attribute

    // OSC-macro管理
    readonly QECommon.Macro.QuantumControlMacroFeature.Service m_OSCMacroFeature = new();

    #endregion

  };
}
