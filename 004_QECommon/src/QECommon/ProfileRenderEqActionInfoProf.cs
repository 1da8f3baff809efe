/*
 * Profile property 197, an array of PROFILE_ACTION_ITEM_INFO, and its ID also backs a
 * ProfileProperty enum member.
 */
namespace QECommon;

public class ProfileRenderEqActionInfoProf : ProfileProperty<PROFILE_ACTION_ITEM_INFO[]>
{
	public const ushort ID = 197;
	public const string NAME = "ProfileRenderEqActionInfoProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
