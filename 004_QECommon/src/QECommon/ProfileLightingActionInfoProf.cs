/*
 * Profile property 191, an array of PROFILE_ACTION_ITEM_INFO, and its ID also backs a
 * ProfileProperty enum member.
 */
namespace QECommon;

public class ProfileLightingActionInfoProf : ProfileProperty<PROFILE_ACTION_ITEM_INFO[]>
{
	public const ushort ID = 191;
	public const string NAME = "ProfileLightingActionInfoProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
