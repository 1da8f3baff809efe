/*
 * Profile property 198 holding a PROFILE_SYNC_RESULT, whose GetID and GetName return the
 * constants.
 */
namespace QECommon;

public class ProfileSaveResultProf : ProfileProperty<PROFILE_SYNC_RESULT>
{
	public const ushort ID = 198;
	public const string NAME = "ProfileSaveResultProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
