/*
 * Builds a delete confirmation from the shared popup body and reports the chosen button to a
 * callback.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using QECommon.Localization;
using QuantumApp.Controls;

namespace QuantumApp.Macro
{
    /// <summary>
    /// Asks whether to delete a macro; closing it or Cancel reports Cancel.
    /// </summary>
    public class DeleteMacroPopup : QEPopup
    {
        private readonly Action<DeleteMacroPopupResult> m_OnResult;

        /// <summary>
        /// Passes false, so a tap on the dimmed background does not close this popup.
        /// </summary>
        public DeleteMacroPopup(string displayName, Action<DeleteMacroPopupResult> onResult) : base(false)
        {
            m_OnResult = onResult;
            var cancelButton = new Button { Text = Localized.Str("Cancel") };
            cancelButton.Clicked += (_, _) => Finish(DeleteMacroPopupResult.Cancel);
            var removeButton = new Button { Text = Localized.Str("Remove") };
            removeButton.Clicked += (_, _) => Finish(DeleteMacroPopupResult.Remove);

            // The display name fills the {0} slot of the localized pattern, so a translation can
            // place the name anywhere in the sentence.
            MainArea = PopupLayout.Create(Localized.Str("DELETE MACRO"),
                string.Format(Localized.Str("Delete \"{0}\"?"), displayName), cancelButton, removeButton);
        }

        /// <summary>
        /// Finish is the only path that calls the callback. It closes the popup first, so the popup
        /// is already removed and IsOpen is false when the callback runs.
        /// </summary>
        private void Finish(DeleteMacroPopupResult result)
        {
            Close();
            // A null callback is allowed; the popup then only closes.
            m_OnResult?.Invoke(result);
        }
    }

    /// <summary>
    /// The body shared by the macro page's question popups: a title, a message and a row of
    /// buttons.
    /// </summary>
    internal static class PopupLayout
    {
        /// <summary>
        /// Buttons appear left to right in the order they are passed, centred in one row.
        /// </summary>
        public static View Create(string title, string message, params Button[] buttons)
        {
            var titleLabel = new Label { Text = title, HorizontalTextAlignment = TextAlignment.Center };
            titleLabel.SetDynamicResource(VisualElement.StyleProperty, "Heading2_Lbl");
            var messageLabel = new Label { Text = message, HorizontalTextAlignment = TextAlignment.Center };
            messageLabel.SetDynamicResource(VisualElement.StyleProperty, "Body1_Lbl");
            var buttonRow = new HorizontalStackLayout { Spacing = 16, HorizontalOptions = LayoutOptions.Center };
            foreach (var button in buttons)
            {
                buttonRow.Add(button);
            }

            // The body has a fixed width of 480 with 32 padding on every side, and the title,
            // message and buttons stack with 24 between them.
            var border = new Border { WidthRequest = 480, Padding = new Thickness(32), Content = new VerticalStackLayout { Spacing = 24, Children = { titleLabel, messageLabel, buttonRow } } };
            // The background is a dynamic resource, so it follows later changes to "bg3".
            border.SetDynamicResource(Border.BackgroundColorProperty, "bg3");
            return border;
        }
    }
}
