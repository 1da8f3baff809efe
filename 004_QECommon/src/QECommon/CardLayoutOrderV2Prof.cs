/*
 * Names a second profile property of CARD_INFO arrays, under ID 130.
 */
namespace QECommon;

public class CardLayoutOrderV2Prof : ProfileProperty<CARD_INFO[]>
{
	public const ushort ID = 130;
	public const string NAME = "CardLayoutOrderV2Prof";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
