/*
 * Drives the app's macro page through EditorHost as a user would, by clicking rows, popups and the
 * editor. Each change is checked on the page's view model and in the list that the service hands
 * to a second client. All tests share one EditorFixture, so macros from earlier tests stay in
 * place. CreateNamed gives every macro a name unique to the run, and Rename, CreateNamed and
 * AddFrom are the steps the tests build on.
 */
using MacroEditorExample;
using QECommon;
using QuantumApp.Macro;
using Xunit;

namespace QuantumApp.Tests;

/// <summary>
/// The macro page's jobs, on the app as MauiProgram builds it, against the service started
/// in-process as its program starts it; each change is checked in the list that the service hands to a second client.
/// </summary>
public class MacroEditPageTests : IClassFixture<EditorFixture>
{
    private readonly EditorFixture m_Fixture;
    private EditorHost Editor => m_Fixture.Editor;
    private MacroEditPageViewModel ViewModel => m_Fixture.Editor.ViewModel;

    public MacroEditPageTests(EditorFixture fixture)
    {
        m_Fixture = fixture;
    }

    [Fact]
    public void ReceivesTheServiceListAndSelectsTheFirst()
    {
        string name = CreateNamed(MacroType.KEY_BOARD, "Received");
        // Waits until the service list holds the new macro and lists the same names in the same
        // order as the page, then expects the service's selection to be that list's first item.
        var (items, selected) = m_Fixture.ServiceList(l => l.Any(m => m.DisplayName == name) && l.Select(m => m.Name).SequenceEqual(ViewModel.MacrosData.Select(m => m.Name)));

        Assert.Equal(items[0].Name, selected);
    }

    [Fact]
    public void CreatesKeyboardAndUrlMacrosThroughThePopup()
    {
        int count = ViewModel.MacrosData.Count;
        Editor.CreateMacro(MacroType.KEY_BOARD);
        Editor.CreateMacro(MacroType.REDIRECT);

        // New macros are appended, so skipping the earlier count leaves just the two created here,
        // in their order.
        var created = ViewModel.MacrosData.Skip(count).ToList();
        Assert.Equal(new[] { MacroType.KEY_BOARD, MacroType.REDIRECT }, created.Select(m => m.Type));
        // The macro created last is the selected one.
        Assert.Equal(created[1].Name, ViewModel.SelectedMacroName);
        var (items, _) = m_Fixture.ServiceList(l => created.All(c => l.Any(m => m.Name == c.Name)));
        Assert.Equal(MacroType.REDIRECT, items.Single(m => m.Name == created[1].Name).Type);
    }

    [Fact]
    public void RenameRefusesAnEmptyOrTakenNameAndKeepsANewOne()
    {
        string name = CreateNamed(MacroType.KEY_BOARD, "Rename me");
        string other = CreateNamed(MacroType.KEY_BOARD, "Taken");

        // A blank name and a name already in use are both refused, so the macro keeps its first
        // name.
        Rename(name, "  ");
        Rename(name, other);
        Assert.Contains(ViewModel.MacrosData, m => m.DisplayName == name);

        // Only the prefix changes, so the new name keeps the run's GUID part and stays unique.
        string renamed = name.Replace("Rename me", "Renamed");
        Rename(name, renamed);
        m_Fixture.ServiceList(l => l.Any(m => m.DisplayName == renamed) && l.All(m => m.DisplayName != name));
    }

    [Fact]
    public void DuplicatesAndDeletesThroughItsPopup()
    {
        string name = CreateNamed(MacroType.REDIRECT, "Copied");
        var row = Editor.Row(name);
        Editor.Click(row, "...");
        Editor.Click(row, "Duplicate");
        // The copy is named after the original with " (1)" appended.
        m_Fixture.ServiceList(l => l.Any(m => m.DisplayName == name + " (1)"));

        row = Editor.Row(name + " (1)");
        Editor.Click(row, "...");
        Editor.Click(row, "Delete");
        // Cancel keeps the copy; the same row is then deleted for real with Remove.
        Editor.Click(Editor.Find<DeleteMacroPopup>(), "Cancel");
        Assert.Contains(ViewModel.MacrosData, m => m.DisplayName == name + " (1)");

        Editor.Click(row, "...");
        Editor.Click(row, "Delete");
        Editor.Click(Editor.Find<DeleteMacroPopup>(), "Remove");
        m_Fixture.ServiceList(l => l.Any(m => m.DisplayName == name) && l.All(m => m.DisplayName != name + " (1)"));
    }

    [Fact]
    public void DeletingTheSelectedMacroSelectsTheLastOne()
    {
        string name = CreateNamed(MacroType.KEY_BOARD, "Selected");
        CreateNamed(MacroType.KEY_BOARD, "Last");
        // Tapping selects the earlier macro, so the macro being deleted is the selected one and
        // not the last.
        Editor.Tap(Editor.Row(name));

        var row = Editor.Row(name);
        Editor.Click(row, "...");
        Editor.Click(row, "Delete");
        Editor.Click(Editor.Find<DeleteMacroPopup>(), "Remove");

        Assert.Equal(ViewModel.MacrosData.Last().Name, ViewModel.SelectedMacroName);
        m_Fixture.ServiceList(l => l.All(m => m.DisplayName != name));
    }

    [Fact]
    public void RecordsKeysIntoAKeyboardMacroAndSavesIt()
    {
        string name = CreateNamed(MacroType.KEY_BOARD, "Recorded");
        Editor.Click(Editor.Editor, "Record");
        // Each pair is a key and whether it goes down; the press and release of "a" are recorded,
        // and the "b" press after Save must not be, since only three actions are expected.
        Editor.Keys(("a", true), ("a", false));
        Editor.Click(Editor.Editor, "Save");
        Editor.Keys(("b", true));

        var (items, _) = m_Fixture.ServiceList(l => l.Any(m => m.DisplayName == name && m.ActionList?.Count > 0));
        var actions = items.Single(m => m.DisplayName == name).ActionList;
        Assert.Equal(new[] { MacroActionType.KEY_PRESS, MacroActionType.KEY_DELAY, MacroActionType.KEY_RELEASE }, actions.Select(a => a.Type));
        // The third action, the release, carries the key "a".
        Assert.Equal("a", actions[2].StringValue);
    }

    [Fact]
    public void EditsAUrlMacro()
    {
        string name = CreateNamed(MacroType.REDIRECT, "Site");
        Editor.Click(Editor.Editor, "Modify");
        Editor.Type(Editor.Editor, "https://example.org/site");
        Editor.Click(Editor.Editor, "Save");

        var (items, _) = m_Fixture.ServiceList(l => l.Any(m => m.DisplayName == name && m.ActionList?.Count > 0));
        // The URL macro holds exactly one action, of type REDIRECT_URL, with the typed text.
        var action = Assert.Single(items.Single(m => m.DisplayName == name).ActionList);
        Assert.Equal(MacroActionType.REDIRECT_URL, action.Type);
        Assert.Equal("https://example.org/site", action.StringValue);
    }

    [Fact]
    public void MacrosAddedByAnotherClientLeaveTheOpenEditorAsItIs()
    {
        string name = CreateNamed(MacroType.REDIRECT, "Open");
        // A second client on QE_MACRO adds macros while this macro is selected: the first addition
        // comes before Modify, and the second comes while the typed text is unsaved.
        using var channel = new MacroChannel();
        // The first list from the service after the rename brings the selected macro's new name.
        AddFrom(channel);
        Editor.Click(Editor.Editor, "Modify");
        Editor.Type(Editor.Editor, "https://example.org/open");

        // The selected macro is unchanged, so its editor keeps what was typed.
        AddFrom(channel);
        Editor.Click(Editor.Editor, "Save");
        m_Fixture.ServiceList(l => l.Any(m => m.DisplayName == name && m.ActionList?.FirstOrDefault().StringValue == "https://example.org/open"));
    }

    [Fact]
    public void SwitchingWithUnsavedChangesAsksAndSaves()
    {
        string first = CreateNamed(MacroType.KEY_BOARD, "Switch target");
        string name = CreateNamed(MacroType.REDIRECT, "Switch source");
        Editor.Click(Editor.Editor, "Modify");
        Editor.Type(Editor.Editor, "https://example.org/switch");

        Editor.Tap(Editor.Row(first));
        // Cancel keeps the source selected with its edit pending; Save then stores the edit and
        // moves to the target.
        Editor.Click(Editor.Find<SwitchMacroPopup>(), "Cancel");
        Assert.Equal(name, ViewModel.MacrosData.Single(m => m.Name == ViewModel.SelectedMacroName).DisplayName);

        Editor.Tap(Editor.Row(first));
        Editor.Click(Editor.Find<SwitchMacroPopup>(), "Save");

        Assert.Equal(first, ViewModel.MacrosData.Single(m => m.Name == ViewModel.SelectedMacroName).DisplayName);
        m_Fixture.ServiceList(l => l.Any(m => m.DisplayName == name && m.ActionList?.FirstOrDefault().StringValue == "https://example.org/switch"));
    }

    [Fact]
    public void LeavingWithUnsavedChangesAsksAndDiscards()
    {
        string name = CreateNamed(MacroType.REDIRECT, "Leave");
        Editor.Click(Editor.Editor, "Modify");
        Editor.Type(Editor.Editor, "https://example.org/unsaved");

        Editor.Back();
        // With unsaved changes, Back leaves the page current until the popup is answered; "Don't
        // save" closes the page and the macro keeps no actions.
        Assert.Same(Editor.Page, Editor.MainPage.RouterView.CurrentPage);
        Editor.Click(Editor.Find<SwitchMacroPopup>(), "Don't save");

        Assert.Null(Editor.MainPage.RouterView.CurrentPage);
        Assert.Empty(ViewModel.MacrosData.Single(m => m.DisplayName == name).ActionList);
        // The page is reopened, as the shared fixture opened it, for the tests that follow.
        Editor.OpenMacroPage();
    }

    /// <summary>Creates a macro through the popup and renames it to a name of this run.</summary>
    private string CreateNamed(MacroType type, string prefix)
    {
        Editor.CreateMacro(type);
        // The prefix, a space and the first eight hex digits of a GUID: "Taken" gives a
        // 14-character name, "Taken " followed by eight digits.
        string name = $"{prefix} {Guid.NewGuid():N}"[..(prefix.Length + 9)];
        // The created macro is the last in the list and is found by its default display name.
        Rename(ViewModel.MacrosData.Last().DisplayName, name);
        Assert.Equal(name, ViewModel.MacrosData.Last().DisplayName);
        return name;
    }

    private void Rename(string displayName, string newName)
    {
        var row = Editor.Row(displayName);
        Editor.Click(row, "...");
        Editor.Click(row, "Rename");
        Editor.Type(row, newName);
    }

    /// <summary>Adds a macro from another client and waits until the page has it.</summary>
    private void AddFrom(MacroChannel channel)
    {
        // A fresh GUID name, so the wait matches only this addition.
        string name = Guid.NewGuid().ToString("N");
        channel.Item(MacroOperateType.ADD, new MACRO_ITEM(MacroType.REDIRECT, name, name));
        Assert.True(Editor.WaitFor(() => ViewModel.MacrosData.Any(m => m.Name == name)));
    }
}
