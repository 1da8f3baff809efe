/*
 * Declares the profile property under ID 135 that holds a list of DEVICE_ID.
 */
namespace QECommon;

public class DeviceIDListProp : ProfileProperty<List<DEVICE_ID>>
{
	public const ushort ID = 135;
	public const string NAME = "DeviceIDListProp";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
