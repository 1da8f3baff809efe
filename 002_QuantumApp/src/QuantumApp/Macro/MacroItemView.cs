/*
 * Shows one macro row and turns its buttons and taps into events carrying the macro's name. The
 * owner answers these events and supplies values through bindable properties. Renaming switches
 * the label for an entry in the same grid cell. When the entry completes, the new name is checked
 * before RenameClicked is raised. The row never changes its own names; it waits for the owner to
 * update MacroDisplayName.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using QECommon;
using QECommon.Localization;

namespace QuantumApp.Macro
{
    /// <summary>
    /// Gives the handler both the macro's name and its type, so it can act on the tap without
    /// looking the macro up.
    /// </summary>
    public delegate void MacroItemTappedHandler(object sender, string name, MacroType type);
    /// <summary>
    /// Carries the macro's name and a display name: the new one for rename, the current one for
    /// delete.
    /// </summary>
    public delegate void MacroItemNameHandler(object sender, string name, string displayName);

    /// <summary>
    /// One row of the macro list: icon and name, a "more" button that opens the row's toolbar
    /// (rename, duplicate, delete). Rename edits the name in place; an empty name or one that
    /// another macro already has is refused and the old name stays.
    /// </summary>
    public class MacroItemView : ContentView
    {
        public static readonly BindableProperty MacroNameProperty = BindableProperty.Create(nameof(MacroName), typeof(string), typeof(MacroItemView), string.Empty);
        public static readonly BindableProperty MacroDisplayNameProperty = BindableProperty.Create(nameof(MacroDisplayName), typeof(string), typeof(MacroItemView), string.Empty);
        public static readonly BindableProperty MacroIconProperty = BindableProperty.Create(nameof(MacroIcon), typeof(string), typeof(MacroItemView), string.Empty);
        public static readonly BindableProperty MacroTypeProperty = BindableProperty.Create(nameof(MacroType), typeof(MacroType), typeof(MacroItemView), MacroType.NONE);
        /// <summary>
        /// Selection only swaps the background resource between "bg6" and "bg3".
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(MacroItemView), false,
            propertyChanged: (bindable, _, newValue) => ((MacroItemView)bindable).SetDynamicResource(BackgroundColorProperty, (bool)newValue ? "bg6" : "bg3"));
        public static readonly BindableProperty CanDuplicateProperty = BindableProperty.Create(nameof(CanDuplicate), typeof(bool), typeof(MacroItemView), true);

        public event MacroItemTappedHandler ItemTapped;
        public event EventHandler<string> MoreClicked;
        public event MacroItemNameHandler RenameClicked;
        public event EventHandler<string> DuplicateClicked;
        public event MacroItemNameHandler DeleteClicked;
        /// <summary>
        /// A Func event returns only the last subscriber's result. With no subscriber, the rename
        /// check treats every name as free.
        /// </summary>
        public event Func<string, bool> IsExistDisplayNameDelegate;

        private readonly Label m_NameLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
        /// <summary>
        /// The entry shares the label's grid cell and stays hidden except while renaming.
        /// </summary>
        private readonly Entry m_NameEntry = new Entry { IsVisible = false };
        private readonly HorizontalStackLayout m_Toolbar = new HorizontalStackLayout { IsVisible = false, Spacing = 4 };

        public MacroItemView()
        {
            var icon = new Image { WidthRequest = 24, HeightRequest = 24 };
            // These bindings use the row itself as their source, so they work whatever the
            // BindingContext is.
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(MacroIcon), source: this));
            m_NameLabel.SetBinding(Label.TextProperty, new Binding(nameof(MacroDisplayName), source: this));
            m_NameEntry.Completed += OnNameEntryCompleted;

            var moreButton = new Button { Text = "..." };
            // Each click toggles the toolbar and raises MoreClicked, including the click that
            // hides it.
            moreButton.Clicked += (_, _) =>
            {
                SetToolbarVisible(!m_Toolbar.IsVisible);
                MoreClicked?.Invoke(this, MacroName);
            };

            var renameButton = new Button { Text = Localized.Str("Rename") };
            renameButton.Clicked += (_, _) => BeginRename();
            var duplicateButton = new Button { Text = Localized.Str("Duplicate") };
            // Duplicate is enabled only while CanDuplicate is true; the default is true.
            duplicateButton.SetBinding(IsEnabledProperty, new Binding(nameof(CanDuplicate), source: this));
            duplicateButton.Clicked += (_, _) =>
            {
                SetToolbarVisible(false);
                DuplicateClicked?.Invoke(this, MacroName);
            };
            var deleteButton = new Button { Text = Localized.Str("Delete") };
            deleteButton.Clicked += (_, _) =>
            {
                // Delete only hides the toolbar and reports; any confirmation is left to the
                // handler.
                SetToolbarVisible(false);
                DeleteClicked?.Invoke(this, MacroName, MacroDisplayName);
            };
            m_Toolbar.Add(renameButton);
            m_Toolbar.Add(duplicateButton);
            m_Toolbar.Add(deleteButton);

            var grid = new Grid
            {
                Padding = new Thickness(16, 0),
                ColumnSpacing = 8,
                ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto))
            };
            grid.Add(icon, 0, 0);
            grid.Add(m_NameLabel, 1, 0);
            // Label and entry occupy the same cell, and BeginRename and OnNameEntryCompleted keep
            // exactly one of them visible.
            grid.Add(m_NameEntry, 1, 0);
            grid.Add(m_Toolbar, 2, 0);
            grid.Add(moreButton, 3, 0);

            var tap = new TapGestureRecognizer();
            // Tapping the row outside its buttons reports the macro's name and type.
            tap.Tapped += (_, _) => ItemTapped?.Invoke(this, MacroName, MacroType);
            GestureRecognizers.Add(tap);
            Content = grid;
            // The initial background is set here because the IsSelected callback does not run for
            // the default value of false.
            SetDynamicResource(BackgroundColorProperty, "bg3");
        }

        public string MacroName { get => (string)GetValue(MacroNameProperty); set => SetValue(MacroNameProperty, value); }
        public string MacroDisplayName { get => (string)GetValue(MacroDisplayNameProperty); set => SetValue(MacroDisplayNameProperty, value); }
        public string MacroIcon { get => (string)GetValue(MacroIconProperty); set => SetValue(MacroIconProperty, value); }
        public MacroType MacroType { get => (MacroType)GetValue(MacroTypeProperty); set => SetValue(MacroTypeProperty, value); }
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public bool CanDuplicate { get => (bool)GetValue(CanDuplicateProperty); set => SetValue(CanDuplicateProperty, value); }

        public void SetToolbarVisible(bool bVisible)
        {
            m_Toolbar.IsVisible = bVisible;
        }

        private void BeginRename()
        {
            SetToolbarVisible(false);
            // The entry starts from the current display name, so completing without edits changes
            // nothing.
            m_NameEntry.Text = MacroDisplayName;
            m_NameLabel.IsVisible = false;
            m_NameEntry.IsVisible = true;
            m_NameEntry.Focus();
        }

        private void OnNameEntryCompleted(object sender, EventArgs e)
        {
            // The text is trimmed, and a null Text counts as empty.
            string newName = m_NameEntry.Text?.Trim() ?? string.Empty;
            // Rename mode ends before any check, so a refused name also returns the row to its
            // label.
            m_NameEntry.IsVisible = false;
            m_NameLabel.IsVisible = true;
            // An empty or unchanged result raises nothing. For example, " Foo " entered when the
            // display name is "Foo" trims to "Foo" and is ignored.
            if (newName.Length == 0 || newName == MacroDisplayName)
            {
                return;
            }
            // A refused name is only logged; the label still shows the old name.
            if (IsExistDisplayNameDelegate?.Invoke(newName) == true)
            {
                QEDebug.Log.Warning("[Macro] Rename refused, name exists: " + newName);
                return;
            }
            // The label is not updated here. It keeps showing MacroDisplayName until the owner
            // sets the new value.
            RenameClicked?.Invoke(this, MacroName, newName);
        }
    }
}
