/*
 * Handles keyboard macro items for the shared macro feature; other item types are passed to the
 * base implementation. One view model and one key monitor are reused for every keyboard item. The
 * view model calls back through assigned actions to start or stop recording, stop a running macro
 * and show a toast. Monitor events are posted to the main thread and fed into the view model.
 * DestroyItemView stops monitoring and clears records.
 */
using System;
using QECommon;

namespace QuantumApp.Macro
{
    public class MacroKeyboardFeature : MacroItemFeature
    {
        private bool m_StartedRecording;
        private MacroKeyboardMonitor m_Monitor = new MacroKeyboardMonitor();
        private MacroKeyboardViewModel m_ViewModel = new MacroKeyboardViewModel();

        public MacroKeyboardFeature() : base()
        {
            m_ViewModel.RecordingMonitorAction = UpdateRecordingMonitor;
            m_ViewModel.StopRunningMacroAction = OnStopRunningMacro;
            // The toast appears only when the current main page is a MainPage; otherwise the
            // message is dropped.
            m_ViewModel.ShowToastAction = message =>
            {
                if (Microsoft.Maui.Controls.Application.Current?.MainPage is MainPage mainPage)
                {
                    mainPage.ActivateInfoTips(message, 2000);
                }
            };
        }

        public override void ShowItemView(MACRO_ITEM item, bool bIsModifying)
        {
            QEDebug.Log.Info($"[MacroKeyboardFeature] ShowItemView: item name={item.Name}, is modifying={bIsModifying}");
            if (item.Type != MacroType.KEY_BOARD)
            {
                base.ShowItemView(item, bIsModifying);
                return;
            }
            // SaveAction is set before Reset, so the view model already has the save callback when
            // it loads the item.
            m_ViewModel.SaveAction = SaveItemAction;
            m_ViewModel.Reset(item, bIsModifying);
        }

        public override void DestroyItemView(MACRO_ITEM item)
        {
            if (item.Type != MacroType.KEY_BOARD)
            {
                base.DestroyItemView(item);
                return;
            }

            // Stops and unsubscribes the monitor even if recording was never started, then clears
            // the flag and the recorded actions.
            m_Monitor.Stop();
            m_Monitor.MacroActionGenerated -= OnMacroActionGenerated;
            m_StartedRecording = false;
            m_ViewModel.ClearRecords();
        }

        public override Microsoft.Maui.Controls.View CreateContentView()
        {
            // Each call builds a new view, but all views bind to the same view model.
            return new MacroKeyboardView
            {
                BindingContext = m_ViewModel
            };
        }

        public override bool ShouldConfirmBeforeLeaving()
        {
            // Leaving needs confirmation while an edit or a recording is in progress.
            return m_ViewModel.IsModifying || m_ViewModel.IsRecording;
        }

        public override void ProcessLeaveConfirmation(in SWITCH_MACRO_REMINDER value)
        {
            // NOT_SAVE discards and SAVE saves through the view model's commands; any other status
            // is only logged.
            switch (value.Status)
            {
                case MacroSwitchStatus.NOT_SAVE:
                    QEDebug.Log.Info("[MacroKeyboardFeature] Discard change");
                    m_ViewModel.CancelModifyCommand.Execute(null);
                    break;
                case MacroSwitchStatus.SAVE:
                    QEDebug.Log.Info("[MacroKeyboardFeature] Save change");
                    m_ViewModel.SaveModifyCommand.Execute(null);
                    break;
                default:
                    QEDebug.Log.Fatal("MacroSwitchStatus is undefined.");
                    break;
            }
        }

        private void UpdateRecordingMonitor(bool isRecording)
        {
            if (isRecording)
            {
                // The flag stops a repeated start request from subscribing the handler twice.
                if (m_StartedRecording)
                {
                    return;
                }

                m_Monitor.MacroActionGenerated += OnMacroActionGenerated;
                m_StartedRecording = m_Monitor.Start();
                // If Start fails, the handler is removed again and RecordingStatus is not raised.
                if (!m_StartedRecording)
                {
                    QEDebug.Log.Error("Failed to start macro keyboard monitor.");
                    m_Monitor.MacroActionGenerated -= OnMacroActionGenerated;
                    return;
                }
            }
            else
            {
                // Stopping always clears the flag, unsubscribes and stops the monitor, even when
                // recording never started.
                m_StartedRecording = false;
                m_Monitor.MacroActionGenerated -= OnMacroActionGenerated;
                m_Monitor.Stop();
            }

            RecordingStatus?.Invoke(isRecording);
        }

        private void OnStopRunningMacro(string macroName)
        {
            StopRunningMacroAction?.Invoke(macroName);
        }

        private void OnMacroActionGenerated(MACRO_ACTION action)
        {
            // Key actions reach the view model through the main thread; the returned task is not
            // awaited.
            Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
            {
                m_ViewModel?.KeyMonitorInput(action);
            });
        }
    }
}
