/*
 * Builds the keyboard macro editor in code. Its bindings have no source, so the view model must be
 * set as the BindingContext. Commands, texts and visibility all follow view-model properties, so
 * the view keeps no state of its own.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using QECommon.Localization;

namespace QuantumApp.Macro
{
    /// <summary>
    /// The keyboard macro editor, bound to a MacroKeyboardViewModel: name, loop switch, the
    /// recorded actions and the Modify / Record / Save / Cancel buttons.
    /// </summary>
    public class MacroKeyboardView : ContentView
    {
        public MacroKeyboardView()
        {
            var title = new Label();
            title.SetBinding(Label.TextProperty, nameof(MacroKeyboardViewModel.DisplayName));
            title.SetDynamicResource(StyleProperty, "Heading2_Lbl");

            var loopSwitch = new Switch();
            loopSwitch.SetBinding(Switch.IsToggledProperty, nameof(MacroKeyboardViewModel.IsLoop));
            // The loop switch can be changed only while IsModifying is true.
            loopSwitch.SetBinding(IsEnabledProperty, nameof(MacroKeyboardViewModel.IsModifying));
            var loopRow = new HorizontalStackLayout { Spacing = 8, Children = { new Label { Text = Localized.Str("Loop"), VerticalTextAlignment = TextAlignment.Center }, loopSwitch } };

            var records = new CollectionView { HeightRequest = 400, ItemTemplate = new DataTemplate(() =>
            {
                var label = new Label { Padding = new Thickness(0, 4) };
                // The path "." binds each record item itself as the label's text.
                label.SetBinding(Label.TextProperty, ".");
                return label;
            }) };
            records.SetBinding(ItemsView.ItemsSourceProperty, nameof(MacroKeyboardViewModel.Records));

            var modifyButton = CreateButton("Modify", nameof(MacroKeyboardViewModel.ModifyCommand));
            var recordButton = CreateButton("Record", nameof(MacroKeyboardViewModel.RecordCommand));
            // While IsRecording is true, the trigger replaces the Record text with "Stop
            // recording". The text returns to "Record" when IsRecording becomes false.
            recordButton.Triggers.Add(new DataTrigger(typeof(Button))
            {
                Binding = new Binding(nameof(MacroKeyboardViewModel.IsRecording)),
                Value = true,
                Setters = { new Setter { Property = Button.TextProperty, Value = Localized.Str("Stop recording") } }
            });
            var saveButton = CreateButton("Save", nameof(MacroKeyboardViewModel.SaveModifyCommand));
            var cancelButton = CreateButton("Cancel", nameof(MacroKeyboardViewModel.CancelModifyCommand));
            // Save and Cancel appear only while IsModifying is true.
            saveButton.SetBinding(IsVisibleProperty, nameof(MacroKeyboardViewModel.IsModifying));
            cancelButton.SetBinding(IsVisibleProperty, nameof(MacroKeyboardViewModel.IsModifying));

            Content = new VerticalStackLayout
            {
                Padding = new Thickness(32),
                Spacing = 16,
                Children = { title, loopRow, records, new HorizontalStackLayout { Spacing = 16, Children = { modifyButton, recordButton, cancelButton, saveButton } } }
            };
        }

        /// <summary>
        /// Localizes the label and binds Command by path, so each button's enabled state follows
        /// its command's CanExecute.
        /// </summary>
        private static Button CreateButton(string text, string commandPath)
        {
            var button = new Button { Text = Localized.Str(text) };
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }
    }
}
