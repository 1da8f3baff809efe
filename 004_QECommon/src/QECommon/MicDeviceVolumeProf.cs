/*
 * Profile property holding a float; the overrides give its base class ID 164 and this name.
 */
namespace QECommon;

public class MicDeviceVolumeProf : ProfileProperty<float>
{
	public const ushort ID = 164;
	public const string NAME = "MicDeviceVolumeProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
