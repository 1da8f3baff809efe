using System.Runtime.InteropServices;
using QECommon;
using QECommon.Macro;
using Xunit;

namespace QuantumApp.Tests;

/// <summary>
/// The service's macro job over QE_MACRO as its clients use it: items and their tree changed, published
/// to a subscribed client, read back after a restart, and a macro handed to the overlay's macro feature,
/// whose key input reaches the user32 stand-in's log.
/// </summary>
[Collection("Service")]
public class MacroServiceTests
{
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    private readonly EditorFixture m_Fixture;

    public MacroServiceTests(EditorFixture fixture)
    {
        m_Fixture = fixture;
    }

    private static MACRO_ITEM Keys(string name, string displayName, params string[] keys) =>
        new(MacroType.KEY_BOARD, name, false,
            keys.SelectMany(k => new[] { new MACRO_ACTION { Type = MacroActionType.KEY_PRESS, StringValue = k }, new MACRO_ACTION { Type = MacroActionType.KEY_RELEASE, StringValue = k } }).ToList(),
            displayName, "", false, 0);

    [Fact]
    public void KeepsMacrosAndTreeAcrossARestartAndHandsPlaybackToTheOverlay()
    {
        string id = Guid.NewGuid().ToString("N")[..8], kept = "kept" + id, gone = "gone" + id, folder = "folder" + id;
        using (var channel = new MacroChannel(m_Fixture.Editor))
        {
            channel.Item(MacroOperateType.ADD, Keys(kept, "Kept", "a"));
            channel.Item(MacroOperateType.ADD, Keys(gone, "Gone", "b"));
            channel.Item(MacroOperateType.MODIFY, Keys(kept, "Renamed", "a", "b"));
            channel.Item(MacroOperateType.ADD, Keys(kept, "Same name again", "c"));
            channel.Node(MacroNodeOperateType.ADD, new(false, kept, "Renamed", [], ""));
            channel.Node(MacroNodeOperateType.ADD, new(true, folder, "Folder", [], ""), relativeId: kept);
            Assert.True(m_Fixture.Editor.WaitFor(() => channel.Folder(folder) != null));
            channel.Node(MacroNodeOperateType.MODIFY, channel.Folder(folder)!.Value with { Name = "Renamed folder" });
            channel.Item(MacroOperateType.DELETE, Keys(gone, "Gone"));
            Assert.True(m_Fixture.Editor.WaitFor(() => channel.Folder(folder)?.Name == "Renamed folder" && channel.Items.Get().All(m => m.Name != gone)));
        }

        m_Fixture.RestartService();

        using var restarted = new MacroChannel(m_Fixture.Editor);
        Assert.True(m_Fixture.Editor.WaitFor(() => restarted.Folder(folder) != null));
        var item = restarted.Items.Get().Single(m => m.Name == kept);
        Assert.Equal("Renamed", item.DisplayName);
        Assert.Equal(4, item.ActionList.Count);
        Assert.DoesNotContain(restarted.Items.Get(), m => m.Name == gone);
        Assert.Equal([kept], restarted.Folder(folder)!.Value.ChildList.Select(n => n.Id));

        // The overlay's macro feature plays what the service hands it; its keys reach user32.
        string inputLog = Path.Combine(Path.GetTempPath(), $"input-{id}.log");
        Assert.Equal(0, setenv("USER32_INPUT_LOG", inputLog, 1));
        var overlayClient = m_Fixture.Editor.Connect("QE_CONTROL");
        var overlay = new QuantumControlMacroFeature.Client();
        try
        {
            Assert.True(overlay.Start(overlayClient));
            Assert.True(m_Fixture.Editor.WaitFor(() => overlay.IsStarted()));
            restarted.Item(MacroOperateType.START, new MACRO_ITEM(MacroType.NONE, kept, ""));
            string[] expected = ["key vk=0x41 down", "key vk=0x41 up", "key vk=0x42 down", "key vk=0x42 up"];
            Assert.True(m_Fixture.Editor.WaitFor(() => File.Exists(inputLog) && File.ReadAllLines(inputLog).SequenceEqual(expected)));
        }
        finally
        {
            overlay.Stop();
            overlayClient.Destroy();
        }

        // Removing the folder removes the macros in it.
        restarted.Node(MacroNodeOperateType.DELETE, restarted.Folder(folder)!.Value);
        Assert.True(m_Fixture.Editor.WaitFor(() => restarted.Folder(folder) == null && restarted.StoredItems().All(m => m.Name != kept)));
    }
}
