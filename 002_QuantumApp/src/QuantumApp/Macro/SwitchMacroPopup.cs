using Microsoft.Maui.Controls;
using QECommon;
using QECommon.Localization;
using QuantumApp.Controls;

namespace QuantumApp.Macro
{
    /// <summary>
    /// Asks what to do with the unsaved changes of the macro being left: Save or Don't save
    /// report the choice, Cancel stays on the macro.
    /// </summary>
    public class SwitchMacroPopup : QEPopup
    {
        public SwitchMacroPopup(Action<SWITCH_MACRO_REMINDER> onConfirmed, Action onCanceled) : base(false)
        {
            var cancelButton = new Button { Text = Localized.Str("Cancel") };
            cancelButton.Clicked += (_, _) =>
            {
                Close();
                onCanceled?.Invoke();
            };
            var discardButton = new Button { Text = Localized.Str("Don't save") };
            discardButton.Clicked += (_, _) => Confirm(onConfirmed, MacroSwitchStatus.NOT_SAVE);
            var saveButton = new Button { Text = Localized.Str("Save") };
            saveButton.Clicked += (_, _) => Confirm(onConfirmed, MacroSwitchStatus.SAVE);

            MainArea = PopupLayout.Create(Localized.Str("UNSAVED CHANGES"),
                Localized.Str("Save the changes of this macro?"), cancelButton, discardButton, saveButton);
        }

        private void Confirm(Action<SWITCH_MACRO_REMINDER> onConfirmed, MacroSwitchStatus status)
        {
            Close();
            onConfirmed?.Invoke(new SWITCH_MACRO_REMINDER { Status = status });
        }
    }
}
