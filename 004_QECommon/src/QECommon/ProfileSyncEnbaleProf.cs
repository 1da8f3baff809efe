/*
 * Boolean profile property 199; ProfileMSGInfo keys it by this exact NAME string, so editing the
 * string changes the lookup key.
 */
namespace QECommon;

public class ProfileSyncEnbaleProf : ProfileProperty<bool>
{
	public const ushort ID = 199;
	public const string NAME = "ProfileSyncEnbaleProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
