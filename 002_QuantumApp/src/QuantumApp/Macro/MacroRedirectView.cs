/*
 * Builds the redirect editor in code and binds each control to MacroRedirectViewModel by property
 * name, so the BindingContext must be such a view model. IsModifying drives the controls: the URL
 * and Application buttons and the target entry are enabled, and Save and Cancel are visible, only
 * while it is true. Modify has no such binding.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using QECommon.Localization;

namespace QuantumApp.Macro
{
    /// <summary>
    /// The URL / application macro editor, bound to a MacroRedirectViewModel: the choice of URL
    /// or application, the target and the Modify / Save / Cancel buttons.
    /// </summary>
    public class MacroRedirectView : ContentView
    {
        public MacroRedirectView()
        {
            var title = new Label();
            title.SetBinding(Label.TextProperty, nameof(MacroRedirectViewModel.DisplayName));
            // The style comes from a dynamic resource key, so it follows changes to that resource
            // at run time.
            title.SetDynamicResource(StyleProperty, "Heading2_Lbl");

            var urlButton = CreateButton("URL", nameof(MacroRedirectViewModel.SelectUrlCommand));
            var appButton = CreateButton("Application", nameof(MacroRedirectViewModel.SelectAppCommand));
            urlButton.SetBinding(IsEnabledProperty, nameof(MacroRedirectViewModel.IsModifying));
            appButton.SetBinding(IsEnabledProperty, nameof(MacroRedirectViewModel.IsModifying));
            // The label reads Application by default; the trigger below switches it to URL while
            // IsUrl is true and restores the default when IsUrl turns false.
            var typeLabel = new Label { VerticalTextAlignment = TextAlignment.Center, Text = Localized.Str("Application") };
            typeLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(MacroRedirectViewModel.IsUrl)),
                Value = true,
                Setters = { new Setter { Property = Label.TextProperty, Value = Localized.Str("URL") } }
            });

            var targetEntry = new Entry { Placeholder = Localized.Str("https:// or application path") };
            // Entry.Text binds two-way by default, so typing writes Target straight into the view
            // model.
            targetEntry.SetBinding(Entry.TextProperty, nameof(MacroRedirectViewModel.Target));
            targetEntry.SetBinding(IsEnabledProperty, nameof(MacroRedirectViewModel.IsModifying));

            var modifyButton = CreateButton("Modify", nameof(MacroRedirectViewModel.ModifyCommand));
            var saveButton = CreateButton("Save", nameof(MacroRedirectViewModel.SaveModifyCommand));
            var cancelButton = CreateButton("Cancel", nameof(MacroRedirectViewModel.CancelModifyCommand));
            saveButton.SetBinding(IsVisibleProperty, nameof(MacroRedirectViewModel.IsModifying));
            cancelButton.SetBinding(IsVisibleProperty, nameof(MacroRedirectViewModel.IsModifying));

            // Rows from top to bottom: the title, the type choice, the target, then Modify, Cancel
            // and Save.
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(32),
                Spacing = 16,
                Children =
                {
                    title,
                    new HorizontalStackLayout { Spacing = 16, Children = { typeLabel, urlButton, appButton } },
                    targetEntry,
                    new HorizontalStackLayout { Spacing = 16, Children = { modifyButton, cancelButton, saveButton } }
                }
            };
        }

        /// <summary>
        /// Localizes the text and binds Command by path. A wrong command name only shows up as a
        /// binding error, not at compile time; the nameof at each call site guards against that.
        /// </summary>
        private static Button CreateButton(string text, string commandPath)
        {
            var button = new Button { Text = Localized.Str(text) };
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }
    }
}
