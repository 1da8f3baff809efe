/*
 * A HIDV3_STATUS_LEVEL profile property whose GetID and GetName overrides return ID 18 and this
 * NAME.
 */
namespace QECommon;

public class HIDV3GameChatBalanceProf : ProfileProperty<HIDV3_STATUS_LEVEL>
{
	public const ushort ID = 18;
	public const string NAME = "HIDV3GameChatBalanceProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
