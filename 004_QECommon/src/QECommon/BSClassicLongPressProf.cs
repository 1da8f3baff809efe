/*
 * A ProfileProperty of CLASSIC_ITEM_CONFIG that reports ID 116 and the name
 * BSClassicLongPressProf.
 */
namespace QECommon;

public class BSClassicLongPressProf : ProfileProperty<CLASSIC_ITEM_CONFIG>
{
	public const ushort ID = 116;
	public const string NAME = "BSClassicLongPressProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
