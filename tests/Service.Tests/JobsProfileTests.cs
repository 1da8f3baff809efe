/*
 * Checks the profile manager through the channel at ProfileManager.IPC_PATH and also by calling it
 * directly. ProfileClient wraps that channel and polls the preset list and the current preset,
 * while Setting reads single values from profile files on disk. Manager and the last test reach
 * private fields of the fixture, the Service and ProfileManager by reflection, so renaming those
 * fields breaks these tests. Preset names get a random six-character suffix because the tests
 * share one service and its profile files. A wired aux headset is listed to give the qaux product
 * a profile whose files are inspected.
 */
using System.Reflection;
using QECommon;
using QEService;
using Xunit;

namespace Service.Tests;

/// <summary>
/// The profile job on QE_PROFILE: presets added, renamed, copied, switched, reset and removed by a client,
/// kept in the profile files (Service.ini and one file a preset of each product) and read back from them.
/// </summary>
[Collection("Service")]
public sealed class JobsProfileTests(ServiceFixture service)
{
    private sealed class ProfileClient : IDisposable
    {
        private readonly QEIPC.Client m_Client;
        public readonly ClientIPC IPC = new();

        public ProfileClient(ServiceFixture service)
        {
            m_Client = service.Connect();
            Assert.True(IPC.Start(m_Client, ProfileManager.IPC_PATH));
        }

        public PROFILE_PRESET_DATA[] Presets()
        {
            PROFILE_PRESET_DATA[] list = [];
            // Polls until a GetSync succeeds, not until a value matches, so it returns whatever
            // list the service holds at that moment. Callers wait on their own conditions.
            Assert.True(ServiceFixture.WaitFor(() => new ProfilePresetsProp.Client().GetSync(IPC, ref list, 500)));
            return list;
        }

        public string Current()
        {
            STRING name = default;
            Assert.True(ServiceFixture.WaitFor(() => new ProfileCurrentPresetProp.Client().GetSync(IPC, ref name, 500)));
            return name.Name;
        }

        public string[] Names() => Presets().Select(p => p.Name).ToArray();

        /// <summary>
        /// The channel is stopped before the connection it runs on is destroyed.
        /// </summary>
        public void Dispose()
        {
            IPC.Stop();
            m_Client.Destroy();
        }
    }

    private string DataFolder => Path.Combine(service.Folder, "data", "QuantumENGINE");

    private static object? Setting(string path, string name)
    {
        var item = DeviceProfile.LoadData(path, []).FirstOrDefault(p => p.Name == name);
        // Object-valued settings load as JsonElement and are compared by their Name property, e.g.
        // the current equalizer preset. Other values are compared through ToString.
        return item.Value is System.Text.Json.JsonElement e ? e.GetProperty("Name").GetString() : item.Value?.ToString();
    }

    private ProfileManager Manager()
    {
        // Goes from ServiceFixture.m_Service to Service.m_ProfileManager, so the tests call the
        // same manager the running service uses.
        var pService = typeof(ServiceFixture).GetField("m_Service", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(service)!;
        return (ProfileManager)typeof(QEService.Service).GetField("m_ProfileManager", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(pService)!;
    }

    private void AddAuxHeadset()
    {
        // The device line is listed only when the qaux settings file is missing. If an earlier
        // test left that file, only the wait below runs.
        if (!File.Exists(ProfileManager.GetDatProfilePath("qaux")))
        {
            service.AddDevice("aux 0 0 jobs-aux-1 hwid=AUX\\JOBS1 name=Wired capture=0");
        }
        Assert.True(ServiceFixture.WaitFor(() => File.Exists(ProfileManager.GetDatProfilePath("qaux")), 10000), "the wired headset's profile was not started");
    }

    [Fact]
    public void PresetsChangeThroughTheClientAndStayInTheProfileFiles()
    {
        using var client = new ProfileClient(service);
        // The suffix keeps names unique across tests sharing the service, so leftover presets can
        // neither satisfy nor break the checks.
        string s = Guid.NewGuid().ToString("N")[..6];
        string a = "A" + s, b = "B" + s, c = "C" + s, copyA = "D" + s, copyCS2 = "E" + s;

        // A copy of a game preset made before the product was ever seen.
        new ProfileCopyPresetProp.Client().Set(client.IPC, new PRESET_COPY<PROFILE_PRESET_DATA> { SourceName = "CS2", Data = new PROFILE_PRESET_DATA { Name = copyCS2, Id = "", SourceId = "" } });
        Assert.True(ServiceFixture.WaitFor(() => client.Names().Contains(copyCS2)));
        AddAuxHeadset();

        var add = new ProfileAddPresetProp.Client();
        add.Set(client.IPC, new USER_PROFILE_CREATION_PRESET { Name = a, Color = 1 });
        add.Set(client.IPC, new USER_PROFILE_CREATION_PRESET { Name = b, Color = 2 });
        add.Set(client.IPC, new USER_PROFILE_CREATION_PRESET { Name = a, Color = 3 });   // a second preset of that name is refused
        Assert.True(ServiceFixture.WaitFor(() => client.Names().Contains(b)));
        // The refused duplicate leaves exactly one preset named a, and its color stays 1 from the
        // first add rather than 3.
        Assert.Single(client.Presets(), p => p.Name == a);
        Assert.Equal(1u, client.Presets().Single(p => p.Name == a).Color);
        // Each added preset gets a custom profile file for the qaux product, named after the
        // preset.
        Assert.True(File.Exists(ProfileManager.GetCustomProfilePath("qaux", b)));

        var rename = new ProfileRenamePresetProp.Client();
        rename.Set(client.IPC, new PRESET_RENAME { SourceName = b, DestName = c });
        rename.Set(client.IPC, new PRESET_RENAME { SourceName = c, DestName = a });   // refused: the name is taken
        // Waiting for c also shows that the first rename was applied. The refused second rename
        // must leave b gone and a single preset named a.
        Assert.True(ServiceFixture.WaitFor(() => client.Names().Contains(c)));
        Assert.DoesNotContain(b, client.Names());
        Assert.Single(client.Presets(), p => p.Name == a);
        // The custom file follows the rename: the one for c appears and the one for b is gone.
        Assert.True(ServiceFixture.WaitFor(() => File.Exists(ProfileManager.GetCustomProfilePath("qaux", c))));
        Assert.False(File.Exists(ProfileManager.GetCustomProfilePath("qaux", b)));

        new ProfileCopyPresetProp.Client().Set(client.IPC, new PRESET_COPY<PROFILE_PRESET_DATA> { SourceName = a, Data = new PROFILE_PRESET_DATA { Name = copyA, Id = "", SourceId = "" } });
        Assert.True(ServiceFixture.WaitFor(() => client.Names().Contains(copyA)));
        Assert.True(File.Exists(ProfileManager.GetCustomProfilePath("qaux", copyA)));

        // Switching to the copy of the game preset gives the headset that preset's equalizer.
        var sw = new ProfileSwitchPresetProp.Client();
        sw.Set(client.IPC, new STRING(copyCS2));
        Assert.True(ServiceFixture.WaitFor(() => client.Current() == copyCS2));
        string dat = ProfileManager.GetDatProfilePath("qaux");
        // The headset's settings file must hold the game preset's equalizer name "CS2", which
        // Setting reads through the JSON Name property.
        Assert.True(ServiceFixture.WaitFor(() => (string?)Setting(dat, "RenderCurrentEqProf") == "CS2"), "equalizer: " + Setting(dat, "RenderCurrentEqProf"));

        // Reset to the default settings: the headset's equalizer goes back to its default.
        new ProfileRestorePresetProp.Client().Set(client.IPC, new PROFILE_RESET_INFO { Name = copyCS2, Type = PresetResetType.DEFAULT });
        // The preset being reset is the current one, so its DEFAULT reset shows at once in the
        // headset's equalizer.
        Assert.True(ServiceFixture.WaitFor(() => (string?)Setting(dat, "RenderCurrentEqProf") == EqDefaultPresets.AUX_DEFAULT_RENDER_EQ_PRESET.Name));

        sw.Set(client.IPC, new STRING(a));
        Assert.True(ServiceFixture.WaitFor(() => client.Current() == a));
        // c is removed while a is current, so a preset that is not in use goes away, and its
        // custom file must go with it.
        new ProfileRemovePresetProp.Client().Set(client.IPC, new STRING(c));
        Assert.True(ServiceFixture.WaitFor(() => !client.Names().Contains(c)));
        Assert.False(File.Exists(ProfileManager.GetCustomProfilePath("qaux", c)));

        // The global profile file holds the presets and the current one, as the service reads it at its start.
        var profile = new DeviceProfile("");
        var presets = new ProfilePresetProf();
        var current = new CurrentProfileProf();
        presets.Register(profile, ProfilePreset.PRESETS, null, false, null, true);
        current.Register(profile, ProfilePreset.DEFAULT_SELECTED, null, false, null, true);
        try
        {
            // The file is loaded only after it shows a as current and no trace of c, so Start
            // reads the state after these changes.
            Assert.True(ServiceFixture.WaitFor(() => (string?)Setting(ProfileManager.GetGlobalProfilePath(), "CurrentProfileProf") == a && !File.ReadAllText(ProfileManager.GetGlobalProfilePath()).Contains(c)));
            Assert.True(profile.Start(ProfileManager.GetGlobalProfilePath(), true));
            Assert.Equal(a, current.Get().Name);
            string[] names = presets.Get().Select(p => p.Name).ToArray();
            // Passes when a, copyA and copyCS2 are all among the loaded names; other presets may
            // be present as well.
            Assert.Subset(names.ToHashSet(), new HashSet<string> { a, copyA, copyCS2 });
            Assert.DoesNotContain(c, names);
        }
        finally
        {
            // Properties are unregistered before the profile stops, and the aux line is removed
            // even when an assertion has failed.
            current.Unregister();
            presets.Unregister();
            profile.Stop();
            service.RemoveDevice("jobs-aux-1");
        }
    }

    [Fact]
    public void TrySwitchPresetAsyncSwitchesByIdAndRefusesWhatItCannot()
    {
        var manager = Manager();
        using var client = new ProfileClient(service);
        string name = "S" + Guid.NewGuid().ToString("N")[..6];
        new ProfileAddPresetProp.Client().Set(client.IPC, new USER_PROFILE_CREATION_PRESET { Name = name });
        Assert.True(ServiceFixture.WaitFor(() => client.Names().Contains(name)));
        // TrySwitchPresetAsync takes the preset's Id, not its name, so the id is looked up in the
        // list.
        string id = client.Presets().Single(p => p.Name == name).Id;

        var finished = new System.Collections.Concurrent.BlockingCollection<string>();
        var failed = new System.Collections.Concurrent.BlockingCollection<ProfileSwitchError>();
        // The callbacks push outcomes into blocking collections, so the test thread can wait for
        // the asynchronous result with a timeout.
        var callbacks = new ProfileSwitchCallbacks
        {
            OnProfileSwitchStarted = (in PROFILE_SWITCH_STATUS _) => { },
            OnProfileSwitchFinished = (in PROFILE_SWITCH_STATUS status) => finished.Add(status.ProfileName),
            OnProfileSwitchFailed = (in PROFILE_SWITCH_FAIL fail) => failed.Add(fail.Error)
        };
        Assert.True(manager.TrySwitchPresetAsync(new PROFILE_SWITCH_INFO(id, callbacks)));
        Assert.True(finished.TryTake(out var switched, 10000));
        Assert.Equal(name, switched);
        Assert.Equal(name, client.Current());

        // Switching again to the current preset fails with PROFILE_ACTIVED through the callback.
        // The return value of this call is not checked.
        manager.TrySwitchPresetAsync(new PROFILE_SWITCH_INFO(id, callbacks));
        Assert.True(failed.TryTake(out var error, 5000));
        Assert.Equal(ProfileSwitchError.PROFILE_ACTIVED, error);
        manager.TrySwitchPresetAsync(new PROFILE_SWITCH_INFO(Guid.NewGuid().ToString(), callbacks));
        Assert.True(failed.TryTake(out error, 5000));
        Assert.Equal(ProfileSwitchError.PROFILE_NOT_FOUND, error);
        // An id that is only whitespace is refused at once with false, yet it still reports
        // PROFILE_INVALID_ID through the failure callback.
        Assert.False(manager.TrySwitchPresetAsync(new PROFILE_SWITCH_INFO(" ", callbacks)));
        Assert.True(failed.TryTake(out error, 5000));
        Assert.Equal(ProfileSwitchError.PROFILE_INVALID_ID, error);
    }

    [Fact]
    public void SwitchFinishesWhenAnOfflineProductsProfileCannotBeOpened()
    {
        var manager = Manager();
        // The active-profile dictionary and its lock are read by reflection. The wait below takes
        // that same lock, so it never reads the dictionary while the manager changes it.
        var active = (System.Collections.IDictionary)typeof(ProfileManager).GetField("m_ActivatedProfileList", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(manager)!;
        object listLock = typeof(ProfileManager).GetField("m_ProfileListLock", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(manager)!;
        using var client = new ProfileClient(service);
        string name = "F" + Guid.NewGuid().ToString("N")[..6];
        new ProfileAddPresetProp.Client().Set(client.IPC, new USER_PROFILE_CREATION_PRESET { Name = name });
        Assert.True(ServiceFixture.WaitFor(() => client.Names().Contains(name)));
        AddAuxHeadset();
        service.RemoveDevice("jobs-aux-1");
        // Removing the aux line must take qaux out of the active list. That leaves an offline
        // product whose profile the switch must open from disk.
        Assert.True(ServiceFixture.WaitFor(() => { lock (listLock) { return !active.Contains("qaux"); } }, 10000), "the wired headset's profile stayed active");

        // the offline headset's settings file cannot be opened (a folder stands in its place)
        string dat = ProfileManager.GetDatProfilePath("qaux");
        // The real file is moved aside and a directory is created under its name, so opening that
        // path as a file fails.
        File.Move(dat, dat + ".kept");
        Directory.CreateDirectory(dat);
        try
        {
            var finished = new System.Collections.Concurrent.BlockingCollection<string>();
            var callbacks = new ProfileSwitchCallbacks
            {
                OnProfileSwitchStarted = (in PROFILE_SWITCH_STATUS _) => { },
                OnProfileSwitchFinished = (in PROFILE_SWITCH_STATUS status) => finished.Add(status.ProfileName),
                OnProfileSwitchFailed = (in PROFILE_SWITCH_FAIL _) => { }
            };
            Assert.True(manager.TrySwitchPresetAsync(new PROFILE_SWITCH_INFO(client.Presets().Single(p => p.Name == name).Id, callbacks)));
            // The switch must still report finished, with the preset's name, rather than never
            // calling back because of the offline product.
            Assert.True(finished.TryTake(out var switched, 10000), "the switch never finished");
            Assert.Equal(name, switched);
        }
        finally
        {
            // The directory is deleted first so that the kept file can move back to its path for
            // later tests.
            Directory.Delete(dat);
            File.Move(dat + ".kept", dat);
        }
    }
}
