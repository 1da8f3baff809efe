/*
 * Names the profile property that stores a CARD_INFO array under ID 129.
 */
namespace QECommon;

public class CardLayoutOrderProf : ProfileProperty<CARD_INFO[]>
{
	public const ushort ID = 129;
	public const string NAME = "CardLayoutOrderProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
