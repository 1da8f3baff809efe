// Example: the macro editor app on the host stand-in, against the running service (start it first:
// dotnet run --project 004_QECommon/service). Goes through the page's jobs and prints what the list shows.
// Usage: dotnet run --project examples/MacroEditor
using MacroEditorExample;
using QECommon;
using QuantumApp.Macro;

var editor = new EditorHost();
editor.OpenMacroPage();
var vm = editor.ViewModel;
string Text(IEnumerable<MACRO_ITEM> items) =>
    $"[{string.Join(", ", items.Select(m => $"{m.DisplayName} ({m.Type}, {string.Join(" ", (m.ActionList ?? []).Select(a => string.IsNullOrEmpty(a.StringValue) ? $"{a.IntValue}ms" : a.StringValue))})"))}]";
// Each step prints the list that the service hands to a second client, once it matches the page's.
void Show(string step)
{
    var (items, _, same) = editor.ServiceList(l => Text(l) == Text(vm.MacrosData));
    Console.WriteLine($"{step}: service {Text(items)}{(same ? "" : $"; page differs: {Text(vm.MacrosData)}")}; page selects {vm.MacrosData.FirstOrDefault(m => m.Name == vm.SelectedMacroName).DisplayName}");
}
// A name of this run: the service keeps the macros of earlier runs.
var greeting = $"Greeting {DateTime.Now:HHmmss}";

editor.WaitFor(() => vm.MacrosData.Count > 0, 2000);
Show("received");

editor.CreateMacro(MacroType.KEY_BOARD);
editor.CreateMacro(MacroType.REDIRECT);
Show("created a keyboard and a URL macro");

var keyboardName = vm.MacrosData.Last(m => m.Type == MacroType.KEY_BOARD).DisplayName;
var row = editor.Row(keyboardName);
editor.Click(row, "...");
editor.Click(row, "Rename");
editor.Type(row, "");
Show("rename to an empty name (refused)");
editor.Click(row, "...");
editor.Click(row, "Rename");
editor.Type(row, greeting);
Show("renamed");

row = editor.Row(greeting);
editor.Click(row, "...");
editor.Click(row, "Duplicate");
Show("duplicated");
row = editor.Row(greeting + " (1)");
editor.Click(row, "...");
editor.Click(row, "Delete");
editor.Click(editor.Find<DeleteMacroPopup>(), "Remove");
Show("deleted the copy");

editor.Tap(editor.Row(greeting));
editor.Click(editor.Editor, "Record");
editor.Keys(("h", true), ("h", false), ("i", true), ("i", false));
editor.Click(editor.Editor, "Save");
Show("recorded keys");

var urlName = vm.MacrosData.Last(m => m.Type == MacroType.REDIRECT).DisplayName;
editor.Tap(editor.Row(urlName));
editor.Click(editor.Editor, "Modify");
editor.Type(editor.Editor, "https://example.org");
editor.Click(editor.Editor, "Save");
Show("edited the URL");

editor.Click(editor.Editor, "Modify");
editor.Type(editor.Editor, "https://example.org/macros");
editor.Tap(editor.Row(greeting));
editor.Click(editor.Find<SwitchMacroPopup>(), "Save");
Show("switched with unsaved changes, saved");

editor.Tap(editor.Row(urlName));
editor.Click(editor.Editor, "Modify");
editor.Type(editor.Editor, "https://example.org/unsaved");
editor.Back();
editor.Click(editor.Find<SwitchMacroPopup>(), "Don't save");
Show($"left the page (on the page: {editor.MainPage.RouterView.CurrentPage != null}), unsaved change dropped");

// Playback: the service hands the macro to the overlay process (run it with USER32_INPUT_LOG set to see the keys).
vm.MacroItemOperateAction?.Invoke(new MACRO_ITEM_OPERATE { Type = MacroOperateType.START, Item = vm.MacrosData.First(m => m.DisplayName == greeting) });
editor.Run(1000);
Console.WriteLine($"asked the service to play {greeting}");

// The platform closes the window: the app disconnects from the service.
((IWindow)editor.Window).Destroying();
