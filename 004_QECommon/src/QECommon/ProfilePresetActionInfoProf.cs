/*
 * Profile property 192, an array of PROFILE_ACTION_ITEM_INFO, which ProfileMSGInfo lists under its
 * NAME string.
 */
namespace QECommon;

public class ProfilePresetActionInfoProf : ProfileProperty<PROFILE_ACTION_ITEM_INFO[]>
{
	public const ushort ID = 192;
	public const string NAME = "ProfilePresetActionInfoProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
