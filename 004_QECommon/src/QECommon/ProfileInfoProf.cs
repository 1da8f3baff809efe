/*
 * Profile property 190, whose value type ProfileMSGInfo takes from the generic argument.
 */
namespace QECommon;

public class ProfileInfoProf : ProfileProperty<ProfileInfo>
{
	public const ushort ID = 190;
	public const string NAME = "ProfileInfoProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
