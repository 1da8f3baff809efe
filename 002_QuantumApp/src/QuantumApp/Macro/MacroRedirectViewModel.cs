/*
 * Holds one redirect macro for editing. Load reads the first stored action into IsUrl and Target,
 * SaveModify turns them back into at most one action, and CancelModify reloads from the stored
 * item.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QECommon;

namespace QuantumApp.Macro
{
    /// <summary>
    /// Editor of a URL / application macro: one target, opened as a URL or started as an
    /// application. Modify opens editing, Save hands the edited macro on, Cancel brings back the
    /// stored one.
    /// </summary>
    public partial class MacroRedirectViewModel : ObservableObject
    {
        public Action<MACRO_ITEM> SaveAction;

        private MACRO_ITEM m_Item;

        [ObservableProperty]
        private string m_DisplayName = string.Empty;

        [ObservableProperty]
        private bool m_IsModifying;

        [ObservableProperty]
        private bool m_IsUrl = true;

        [ObservableProperty]
        private string m_Target = string.Empty;

        public void Reset(MACRO_ITEM item, bool bIsModifying)
        {
            m_Item = item.Clone();
            DisplayName = item.DisplayName;
            IsModifying = bIsModifying;
            Load();
        }

        [RelayCommand]
        private void Modify()
        {
            IsModifying = true;
        }

        [RelayCommand]
        private void SelectUrl()
        {
            IsUrl = true;
        }

        [RelayCommand]
        private void SelectApp()
        {
            IsUrl = false;
        }

        [RelayCommand]
        private void SaveModify()
        {
            MACRO_ITEM item = m_Item.Clone();
            // For example, "  notes.exe " with IsUrl false saves one REDIRECT_APP action with
            // "notes.exe"; a blank or null target saves an empty action list.
            string target = Target?.Trim() ?? string.Empty;
            item.ActionList = target.Length == 0
                ? new List<MACRO_ACTION>()
                : new List<MACRO_ACTION> { new MACRO_ACTION { Type = IsUrl ? MacroActionType.REDIRECT_URL : MacroActionType.REDIRECT_APP, StringValue = target } };
            m_Item = item;
            IsModifying = false;
            SaveAction?.Invoke(item.Clone());
        }

        [RelayCommand]
        private void CancelModify()
        {
            // Discards the typed target and the type choice by reloading both from m_Item.
            IsModifying = false;
            Load();
        }

        private void Load()
        {
            // A null or empty list gives the default action. Any type other than REDIRECT_APP
            // shows as URL, and a null StringValue shows as an empty target.
            MACRO_ACTION action = m_Item.ActionList?.FirstOrDefault() ?? default;
            IsUrl = action.Type != MacroActionType.REDIRECT_APP;
            Target = action.StringValue ?? string.Empty;
        }
    }
}
