/*
 * Profile entry for an array of PRODUCT_INFO, identified by ID 137 and NAME, which the two
 * overrides return unchanged.
 */
namespace QECommon;

public class GameCentricLightingConnectedDeviceListProf : ProfileProperty<GameCentricLighting.PRODUCT_INFO[]>
{
	public const ushort ID = 137;
	public const string NAME = "GameCentricLightingConnectedDeviceListProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
