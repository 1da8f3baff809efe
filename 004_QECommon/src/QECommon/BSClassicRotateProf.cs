/*
 * A ProfileProperty of CLASSIC_ITEM_CONFIG that reports ID 120 and the name BSClassicRotateProf.
 */
namespace QECommon;

public class BSClassicRotateProf : ProfileProperty<CLASSIC_ITEM_CONFIG>
{
	public const ushort ID = 120;
	public const string NAME = "BSClassicRotateProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
