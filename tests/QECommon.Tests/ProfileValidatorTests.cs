using QECommon;
using QEService;
using UserProfile;
using Xunit;

namespace QECommon.Tests;

public class ProfileValidatorTests
{
    private static PROPERTY_ITEM[] LoadProfileFile(string json)
    {
        string path = Path.GetTempFileName();
        try
        {
            File.WriteAllText(path, json);
            return DeviceProfile.LoadData(path, new HashSet<string>());
        }
        finally
        {
            File.Delete(path);
        }
    }

    private static (bool, DeviceCustomSetting, PROPERTY_ITEM[]) Validate(string productName, string profileFile)
    {
        PROPERTY_ITEM[] shared = [];
        PROPERTY_ITEM[] local = LoadProfileFile(profileFile);
        var custom = new DeviceCustomSetting();
        bool known = new ProfileValidator().CustomPropertysValidator(ref shared, ref local, productName, new DeviceSharedSetting(), custom);
        return (known, custom, local);
    }

    [Fact]
    public void NewerLocalPolarPatternIsAcceptedIntoTheServerSettings()
    {
        var (known, custom, _) = Validate("qstream", """[{"Name":"PolarPatternProf","Value":{"eValue":2},"LastTimestamp":100}]""");

        Assert.True(known);
        Assert.Equal(2, custom.Microphone.PolarPattern.Value);
        Assert.Equal(100, custom.Microphone.PolarPattern.LastUpdateTime);
    }

    [Fact]
    public void PolarPatternOutOfRangeIsRejected()
    {
        var (known, custom, local) = Validate("qstream", """[{"Name":"PolarPatternProf","Value":{"eValue":9},"LastTimestamp":100}]""");

        Assert.True(known);
        Assert.Null(custom.Microphone);
        Assert.Equal(string.Empty, local.Single().Name);
    }

    [Fact]
    public void ProfileOfAnUnknownProductIsRejected()
    {
        var (known, custom, local) = Validate("unknown", """[{"Name":"PolarPatternProf","Value":{"eValue":2},"LastTimestamp":100}]""");

        Assert.False(known);
        Assert.Null(custom.Microphone);
        Assert.Equal("PolarPatternProf", local.Single().Name);
    }
}
