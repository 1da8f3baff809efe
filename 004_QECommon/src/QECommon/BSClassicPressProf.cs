/*
 * A ProfileProperty of CLASSIC_ITEM_CONFIG that reports ID 118 and the name BSClassicPressProf.
 */
namespace QECommon;

public class BSClassicPressProf : ProfileProperty<CLASSIC_ITEM_CONFIG>
{
	public const ushort ID = 118;
	public const string NAME = "BSClassicPressProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
