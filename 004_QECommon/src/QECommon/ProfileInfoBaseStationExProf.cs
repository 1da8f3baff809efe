/*
 * Profile property 189, and ProfileMSGInfo records ProfileInfoBaseStationEx as its value type.
 */
namespace QECommon;

public class ProfileInfoBaseStationExProf : ProfileProperty<ProfileInfoBaseStationEx>
{
	public const ushort ID = 189;
	public const string NAME = "ProfileInfoBaseStationExProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
