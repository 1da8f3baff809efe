/*
 * Profile property 186, an array of PROFILE_ACTION_ITEM_INFO, and its ID also backs a
 * ProfileProperty enum member.
 */
namespace QECommon;

public class ProfileCreateActionInfoProf : ProfileProperty<PROFILE_ACTION_ITEM_INFO[]>
{
	public const ushort ID = 186;
	public const string NAME = "ProfileCreateActionInfoProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
