/*
 * Keeps a macro's key actions for editing and recording. Reset loads a stored item,
 * KeyMonitorInput keeps key events only while recording, SaveModify writes the edited list into
 * the stored item and hands it to SaveAction, and CancelModify reloads the stored one. m_Actions
 * and Records change together, so entry i of Records describes m_Actions[i].
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QECommon;
using QECommon.Localization;

namespace QuantumApp.Macro
{
    /// <summary>
    /// Editor of a keyboard macro: shows its key actions; Modify opens editing, Record replaces
    /// the actions by the keys that the monitor reports until recording stops, Save hands the
    /// edited macro on, Cancel brings back the stored one.
    /// </summary>
    public partial class MacroKeyboardViewModel : ObservableObject
    {
        public Action<MACRO_ITEM> SaveAction;
        public Action<bool> RecordingMonitorAction;
        public Action<string> StopRunningMacroAction;
        public Action<string> ShowToastAction;

        /// <summary>
        /// The stored macro that CancelModify goes back to; only Reset and SaveModify replace it.
        /// </summary>
        private MACRO_ITEM m_Item;
        private readonly List<MACRO_ACTION> m_Actions = new List<MACRO_ACTION>();

        [ObservableProperty]
        private string m_DisplayName = string.Empty;

        [ObservableProperty]
        private bool m_IsModifying;

        [ObservableProperty]
        private bool m_IsRecording;

        [ObservableProperty]
        private bool m_IsLoop;

        public ObservableCollection<string> Records { get; } = new ObservableCollection<string>();

        public IReadOnlyList<MACRO_ACTION> Actions => m_Actions;

        public void Reset(MACRO_ITEM item, bool bIsModifying)
        {
            // Stops a recording in progress before the item changes, so key events meant for the
            // old macro aren't added to the new one.
            SetRecording(false);
            m_Item = item.Clone();
            DisplayName = item.DisplayName;
            IsLoop = item.IsLoop;
            IsModifying = bIsModifying;
            LoadActions(m_Item.ActionList);
        }

        public void ClearRecords()
        {
            // Sets the flag directly rather than through SetRecording, so RecordingMonitorAction
            // isn't called here; m_Item is kept, so CancelModify still brings its actions back.
            IsRecording = false;
            IsModifying = false;
            LoadActions(null);
        }

        public void KeyMonitorInput(MACRO_ACTION action)
        {
            if (!IsRecording)
            {
                return;
            }
            m_Actions.Add(action);
            Records.Add(Describe(action));
        }

        [RelayCommand]
        private void Modify()
        {
            IsModifying = true;
        }

        [RelayCommand]
        private void Record()
        {
            // Record acts as a toggle: pressed again while recording, it stops and keeps what was
            // captured.
            if (IsRecording)
            {
                SetRecording(false);
                return;
            }
            // A running macro would type into its own recording.
            StopRunningMacroAction?.Invoke(m_Item.Name);
            IsModifying = true;
            // Recording starts from an empty list; the stored actions stay in m_Item until a save.
            LoadActions(null);
            SetRecording(true);
        }

        [RelayCommand]
        private void SaveModify()
        {
            SetRecording(false);
            MACRO_ITEM item = m_Item.Clone();
            item.IsLoop = IsLoop;
            // A new list, so a later recording that clears m_Actions leaves the saved list alone.
            item.ActionList = new List<MACRO_ACTION>(m_Actions);
            m_Item = item;
            IsModifying = false;
            // DisplayName is not written back, and the receiver gets a further Clone rather than
            // m_Item itself.
            SaveAction?.Invoke(item.Clone());
        }

        [RelayCommand]
        private void CancelModify()
        {
            SetRecording(false);
            IsLoop = m_Item.IsLoop;
            IsModifying = false;
            LoadActions(m_Item.ActionList);
        }

        private void SetRecording(bool bRecording)
        {
            // Only real changes reach RecordingMonitorAction; for example, Reset while idle does
            // not send false again.
            if (IsRecording == bRecording)
            {
                return;
            }
            IsRecording = bRecording;
            RecordingMonitorAction?.Invoke(bRecording);
        }

        private void LoadActions(List<MACRO_ACTION> actions)
        {
            m_Actions.Clear();
            Records.Clear();
            // Null loads as an empty list, which is how Record and ClearRecords clear the editor.
            foreach (var action in actions ?? new List<MACRO_ACTION>())
            {
                m_Actions.Add(action);
                Records.Add(Describe(action));
            }
        }

        private static string Describe(MACRO_ACTION action)
        {
            // For example, a KEY_DELAY with IntValue 50 shows as "50 ms"; any other type than the
            // three listed falls back to its enum name.
            return action.Type switch
            {
                MacroActionType.KEY_PRESS => Localized.Str("Press") + " " + action.StringValue,
                MacroActionType.KEY_RELEASE => Localized.Str("Release") + " " + action.StringValue,
                MacroActionType.KEY_DELAY => $"{action.IntValue} ms",
                _ => action.Type.ToString()
            };
        }
    }
}
