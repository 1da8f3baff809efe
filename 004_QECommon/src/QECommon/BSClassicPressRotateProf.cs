/*
 * A ProfileProperty of CLASSIC_ITEM_CONFIG that reports ID 119 and the name
 * BSClassicPressRotateProf.
 */
namespace QECommon;

public class BSClassicPressRotateProf : ProfileProperty<CLASSIC_ITEM_CONFIG>
{
	public const ushort ID = 119;
	public const string NAME = "BSClassicPressRotateProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
