/*
 * Tests ProfileValidator on a single profile entry loaded from a JSON file, and the merge that
 * limits custom equalizers. LoadProfileFile writes the JSON to a temporary file and reads it
 * through DeviceProfile.LoadData. Validate runs the validator with no shared items and fresh
 * settings and returns whether the product is known, the settings it filled, and the local items
 * it may have changed.
 */
using QECommon;
using QEService;
using UserProfile;
using Xunit;

namespace QECommon.Tests;

public class ProfileValidatorTests
{
    private static PROPERTY_ITEM[] LoadProfileFile(string json)
    {
        // The JSON goes through a real file because LoadData reads from a path.
        string path = Path.GetTempFileName();
        try
        {
            File.WriteAllText(path, json);
            return DeviceProfile.LoadData(path, new HashSet<string>());
        }
        finally
        {
            // The temporary file is deleted in finally, so it is removed even when LoadData
            // throws.
            File.Delete(path);
        }
    }

    private static (bool, DeviceCustomSetting, PROPERTY_ITEM[]) Validate(string productName, string profileFile)
    {
        PROPERTY_ITEM[] shared = [];
        PROPERTY_ITEM[] local = LoadProfileFile(profileFile);
        var custom = new DeviceCustomSetting();
        // Both arrays are passed by ref because the validator may change them; the tests check
        // what it left in local.
        bool known = new ProfileValidator().CustomPropertysValidator(ref shared, ref local, productName, new DeviceSharedSetting(), custom);
        return (known, custom, local);
    }

    [Fact]
    public void NewerLocalPolarPatternIsAcceptedIntoTheServerSettings()
    {
        // A local polar pattern of 2 with timestamp 100 is expected to be copied into the custom
        // settings with both values.
        var (known, custom, _) = Validate("qstream", """[{"Name":"PolarPatternProf","Value":{"eValue":2},"LastTimestamp":100}]""");

        Assert.True(known);
        Assert.Equal(2, custom.Microphone.PolarPattern.Value);
        Assert.Equal(100, custom.Microphone.PolarPattern.LastUpdateTime);
    }

    [Fact]
    public void PolarPatternOutOfRangeIsRejected()
    {
        // The value 9 is expected to fail the polar pattern range check.
        var (known, custom, local) = Validate("qstream", """[{"Name":"PolarPatternProf","Value":{"eValue":9},"LastTimestamp":100}]""");

        Assert.True(known);
        Assert.Null(custom.Microphone);
        // The rejected entry stays in the local list but its name is cleared to empty.
        Assert.Equal(string.Empty, local.Single().Name);
    }

    [Fact]
    public void ProfileOfAnUnknownProductIsRejected()
    {
        var (known, custom, local) = Validate("unknown", """[{"Name":"PolarPatternProf","Value":{"eValue":2},"LastTimestamp":100}]""");

        // For an unknown product the validator returns false and leaves the local entry with its
        // name.
        Assert.False(known);
        Assert.Null(custom.Microphone);
        Assert.Equal("PolarPatternProf", local.Single().Name);
    }

    [Fact]
    public void CustomEqualizersOverTheLimitLoseTheOldestCustomOneAndKeepTheSystemOnes()
    {
        // Each test equalizer has the same created and update time.
        static DeviceSharedSetting.EQSettings.EQInfo Eq(string id, string name, long time) => new() { ID = id, Name = name, CreatedTime = time, LastUpdateTime = time };
        var merged = SyncRawDataList.Merge(new MERGE_CONFIG<DeviceSharedSetting.EQSettings.EQInfo>
        {
            RemoteDataList = [Eq("system", EqDefaultPresets.BASS_BOOST, 1), Eq("older", "Mine 1", 5), Eq("newer", "Mine 2", 6)],
            SystemNameToIDList = new() { [EqDefaultPresets.BASS_BOOST] = "system" },
            LimitCustomCount = 1,
        });

        Assert.Equal([EqDefaultPresets.BASS_BOOST, "Mine 2"], merged.Select(eq => eq.Name));
    }
}
