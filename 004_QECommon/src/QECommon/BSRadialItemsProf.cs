/*
 * A ProfileProperty of RADIAL_ITEMS that reports ID 125 and the name BSRadialItemsProf.
 */
namespace QECommon;

public class BSRadialItemsProf : ProfileProperty<RADIAL_ITEMS>
{
	public const ushort ID = 125;
	public const string NAME = "BSRadialItemsProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
