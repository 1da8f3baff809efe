using MacroEditorExample;
using System.Runtime.InteropServices;
using QECommon;
using QECommon.Macro;
using Xunit;

namespace QuantumApp.Tests;

/// <summary>
/// The service's macro job over QE_MACRO as its clients use it: items and their tree changed, published
/// to a subscribed client, read back after a restart, and a macro handed to the overlay's macro feature,
/// whose key input reaches the user32 stand-in's log; a URL and an application macro reach the URL opener and the named program.
/// </summary>
public class MacroServiceTests : IClassFixture<ServiceFixture>, QEIPC.IServiceConnectionListened
{
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    private readonly ServiceFixture m_Fixture;
    private volatile bool m_bOverlayConnected;

    public MacroServiceTests(ServiceFixture fixture)
    {
        m_Fixture = fixture;
    }

    public void OnServiceConnected() => m_bOverlayConnected = true;

    public void OnServiceDisconnected()
    {
    }

    private static MACRO_ITEM Keys(string name, string displayName, params string[] keys) =>
        new(MacroType.KEY_BOARD, name, false,
            keys.SelectMany(k => new[] { new MACRO_ACTION { Type = MacroActionType.KEY_PRESS, StringValue = k }, new MACRO_ACTION { Type = MacroActionType.KEY_RELEASE, StringValue = k } }).ToList(),
            displayName, "", false, 0);

    // A URL or application macro as the app's redirect editor writes it.
    private static MACRO_ITEM Redirect(string name, MacroActionType type, string target) =>
        new(MacroType.REDIRECT, name, false, [new MACRO_ACTION { Type = type, StringValue = target }], name, "", false, 0);

    [Fact]
    public void KeepsMacrosAndTreeAcrossARestartAndHandsPlaybackToTheOverlay()
    {
        string id = Guid.NewGuid().ToString("N")[..8], kept = "kept" + id, gone = "gone" + id, folder = "folder" + id;
        // The program that the application macro names, and the machine's URL opener, log what they were started with.
        string launchDir = Directory.CreateTempSubdirectory("launch").FullName, program = Path.Combine(launchDir, "program");
        File.WriteAllText(program, $"#!/bin/sh\necho $(basename \"$0\") \"$@\" >> {launchDir}/launched.log\n");
        File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        File.CreateSymbolicLink(Path.Combine(launchDir, "xdg-open"), program);
        using (var channel = new MacroChannel())
        {
            channel.Item(MacroOperateType.ADD, Redirect("url" + id, MacroActionType.REDIRECT_URL, "https://example.org/site"));
            channel.Item(MacroOperateType.ADD, Redirect("app" + id, MacroActionType.REDIRECT_APP, program));
            channel.Item(MacroOperateType.ADD, Keys(kept, "Kept", "a"));
            channel.Item(MacroOperateType.ADD, Keys(gone, "Gone", "b"));
            channel.Item(MacroOperateType.MODIFY, Keys(kept, "Renamed", "a", "b"));
            channel.Item(MacroOperateType.ADD, Keys(kept, "Same name again", "c"));
            channel.Node(MacroNodeOperateType.ADD, new(false, kept, "Renamed", [], ""));
            channel.Node(MacroNodeOperateType.ADD, new(true, folder, "Folder", [], ""), relativeId: kept);
            Assert.True(ServiceFixture.WaitFor(() => channel.Folder(folder) != null));
            channel.Node(MacroNodeOperateType.MODIFY, channel.Folder(folder)!.Value with { Name = "Renamed folder" });
            channel.Item(MacroOperateType.DELETE, Keys(gone, "Gone"));
            Assert.True(ServiceFixture.WaitFor(() => channel.Folder(folder)?.Name == "Renamed folder" && channel.Items.Get().All(m => m.Name != gone)));
        }

        m_Fixture.RestartService();

        // The overlay's macro feature, as the overlay program starts it, plays what the service hands it.
        string inputLog = Path.Combine(Path.GetTempPath(), $"input-{id}.log");
        Assert.Equal(0, setenv("USER32_INPUT_LOG", inputLog, 1));
        var overlayClient = EditorHost.Connect("QE_CONTROL");
        overlayClient.BindServiceConnectionListener(this);
        var overlay = new QuantumControlMacroFeature.Client();
        using var restarted = new MacroChannel();
        string path = Environment.GetEnvironmentVariable("PATH")!;
        try
        {
            Assert.True(overlay.Start(overlayClient));
            Assert.True(ServiceFixture.WaitFor(() => restarted.Folder(folder) != null));
            var item = restarted.Items.Get().Single(m => m.Name == kept);
            Assert.Equal("Renamed", item.DisplayName);
            Assert.Equal(4, item.ActionList.Count);
            Assert.DoesNotContain(restarted.Items.Get(), m => m.Name == gone);
            Assert.Equal([kept], restarted.Folder(folder)!.Value.ChildList.Select(n => n.Id));

            Assert.True(ServiceFixture.WaitFor(() => m_bOverlayConnected));
            restarted.Item(MacroOperateType.START, new MACRO_ITEM(MacroType.NONE, kept, ""));
            string[] expected = ["key vk=0x41 down", "key vk=0x41 up", "key vk=0x42 down", "key vk=0x42 up"];
            Assert.True(ServiceFixture.WaitFor(() => File.Exists(inputLog) && File.ReadAllLines(inputLog).SequenceEqual(expected)));

            // The application macro starts its program; the URL macro hands its URL to the machine's opener.
            Environment.SetEnvironmentVariable("PATH", launchDir + ":" + path);
            restarted.Item(MacroOperateType.START, new MACRO_ITEM(MacroType.NONE, "app" + id, ""));
            restarted.Item(MacroOperateType.START, new MACRO_ITEM(MacroType.NONE, "url" + id, ""));
            string launched = Path.Combine(launchDir, "launched.log");
            Assert.True(ServiceFixture.WaitFor(() => File.Exists(launched) && File.ReadAllLines(launched).Order().SequenceEqual(["program", "xdg-open https://example.org/site"])));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            overlay.Stop();
            overlayClient.UnbindServiceConnectionListener(this);
            overlayClient.Destroy();
        }

        // Removing the folder removes the macros in it.
        restarted.Node(MacroNodeOperateType.DELETE, restarted.Folder(folder)!.Value);
        Assert.True(ServiceFixture.WaitFor(() => restarted.Folder(folder) == null && restarted.StoredItems().All(m => m.Name != kept)));
    }
}
