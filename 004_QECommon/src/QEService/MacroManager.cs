using System;
using System.Collections.Generic;
using QECommon;
using QEDebug;

namespace QEService;

/// <summary>
/// Manages macro item and node lifecycle on the server side.
/// Coordinates macro repository updates, playback, recording-state changes, and client broadcasts.
/// </summary>
public partial class MacroManager
{
	private readonly MacroRepository m_Repository;
	private readonly MacroExecutor m_Executor;
	private readonly object m_StateGate = new();

	private bool m_bInRecordMode;
	private MACRO_ITEM? m_pRunningStandardMacro = null;

	private Action<string>? OnStandardMacroStopped = null;

	public MacroManager(MacroRepository repository, MacroExecutor executor)
	{
		m_Repository = repository;
		m_Executor = executor;
	}

	public void Reset()
	{
		lock (m_StateGate) {
			m_bInRecordMode = false;
		}
	}

	/// <summary>
	/// Called when a client disconnects. Resets the recording flag when the macro editor
	/// (QE_APPLICATION) drops, so a stuck record-mode state cannot block playback forever.
	/// </summary>
	public void HandleClientDisconnected(string info)
	{
		if (info != "QE_APPLICATION") {
			return;
		}

		Reset();
	}

	public void ExecuteMacro(string name, Action<string>? pOnStopped = null)
	{
		Log.Info($"ExecuteMacro called. Name={name}");

		var item = new MACRO_ITEM(MacroType.NONE, name, string.Empty, string.Empty, false);
		OnStandardMacroStopped = pOnStopped;
		TryStartMacro(item);
	}

	public void StopMacro(string name)
	{
		Log.Info($"StopMacro called. Name={name}");

		MACRO_ITEM? stoppedStandardMacro = null;
		lock (m_StateGate) {
			if (m_pRunningStandardMacro.HasValue) {
				if (string.IsNullOrEmpty(name) || string.Equals(m_pRunningStandardMacro.Value.Name, name, StringComparison.Ordinal)) {
					stoppedStandardMacro = m_pRunningStandardMacro;
					m_pRunningStandardMacro = null;
				}
			}
		}

		m_Executor.StopMacro(name);

		if (stoppedStandardMacro is not null) {
			OnStandardMacroStopped?.Invoke(stoppedStandardMacro.Value.Name);
		}
	}

	public void StopAllMacros()
	{
		MACRO_ITEM? stoppedStandardMacro;
		lock (m_StateGate) {
			// Snapshot and clear the running macro under the lock so the stopped callback below
			// fires only for the macro that was actually running.
			stoppedStandardMacro = m_pRunningStandardMacro;
			m_pRunningStandardMacro = null;
		}

		m_Executor.StopAllMacros();

		if (stoppedStandardMacro is not null) {
			OnStandardMacroStopped?.Invoke(stoppedStandardMacro.Value.Name);
		}
	}

	/// <summary>
	/// Executes a media-control macro action (play/pause/volume) through the standard macro flow.
	/// Builds a single-action macro item and dispatches it to the macro executor.
	/// </summary>
	public void MediaControl(MacroActionType type)
	{
		Log.Info($"[MacroManager] MediaControl called. Type={type}");

		if (type < MacroActionType.MEDIA_PLAY || type > MacroActionType.MEDIA_VOLUME_DOWN) {
			Log.Warning($"[MacroManager] MediaControl ignored (unsupported type). Type={type}");
			return;
		}

		var action = new MACRO_ACTION {
			Type = type,
		};

		var item = new MACRO_ITEM(
			MacroType.SOFTWARE_MEDIA,
			action.Type.ToString(),
			false,
			new List<MACRO_ACTION> { action },
			string.Empty,
			string.Empty,
			false,
			50);

		TryStartMacro(item);
	}

	public void Action(in MACRO_ITEM item)
	{
		TryStartMacro(item);
	}

	public string? MacroRunning()
	{
		lock (m_StateGate) {
			if (m_pRunningStandardMacro is null) {
				return null;
			}

			return m_pRunningStandardMacro.Value.Name;
		}
	}

	public bool IsLoopMacroItem(string name)
	{
		lock (m_StateGate) {
			if (!m_bInRecordMode && m_Repository.TryGetItemByName(name, out var item)) {
				return item.IsLoop;
			}
		}

		return false;
	}

	public void PublishStoredItems()
	{
		lock (m_StateGate) {
			m_Repository.PublishStoredItems();
		}
	}

	public void PublishMacros(in MACRO_ITEM[] value)
	{
		m_Repository.PublishItems(value);
	}

	public void PublishStoredNodes()
	{
		lock (m_StateGate) {
			m_Repository.PublishStoredNodes();
		}
	}

	public void PublishNodes(in MACRO_TREE_NODE[] value)
	{
		m_Repository.PublishNodes(value);
	}

	/// <summary>
	/// Updates the recording flag; starting a recording stops every running macro.
	/// </summary>
	public void HandleRecordingStateChanged(in MACRO_RECORD_STATUS value)
	{
		Log.Info($"Macro record status changed. IsRecording={value.bIsRecording}");

		lock (m_StateGate) {
			m_bInRecordMode = value.bIsRecording;
		}

		if (value.bIsRecording) {
			StopAllMacros();
		}
	}

	private void TryStartMacro(in MACRO_ITEM item)
	{
		Log.Info($"TryStartMacro called. Name={item.Name}, Type={item.Type}");

		bool bIsFound = false;
		MACRO_ITEM macroToStart = default;
		string name = item.Name;

		lock (m_StateGate) {
			if (item.Type == MacroType.SOFTWARE_MEDIA || item.Type == MacroType.SOFTWARE_SYSTEM || item.Type == MacroType.SOFTWARE_BASIC) {
				// Software macros run as given and are not tracked as the running standard macro.
				macroToStart = item.Clone();
				bIsFound = true;
			}
			else {
				if (m_bInRecordMode) {
					Log.Warning($"Macro start ignored (in record mode). Name={item.Name}");
					return;
				}

				if (m_Repository.TryGetItemByName(name, out var storedItem)) {
					macroToStart = storedItem;
					m_pRunningStandardMacro = macroToStart.Clone();
					bIsFound = true;
				}
			}
		}

		if (!bIsFound) {
			Log.Warning($"Macro start ignored (not found). Name={item.Name}");
			return;
		}

		m_Executor.StartMacro(macroToStart);
	}
}
