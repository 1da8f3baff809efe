/*
 * Profile property 185, an array of PROFILE_ACTION_ITEM_INFO, which ProfileMSGInfo finds through
 * its public ID and NAME.
 */
namespace QECommon;

public class ProfileCaptureEqActionInfoProf : ProfileProperty<PROFILE_ACTION_ITEM_INFO[]>
{
	public const ushort ID = 185;
	public const string NAME = "ProfileCaptureEqActionInfoProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
