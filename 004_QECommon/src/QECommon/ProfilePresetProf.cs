/*
 * Profile property 193, an array of PROFILE_PRESET_DATA, and its ID also sets a ProfileProperty
 * enum member.
 */
namespace QECommon;

public class ProfilePresetProf : ProfileProperty<PROFILE_PRESET_DATA[]>
{
	public const ushort ID = 193;
	public const string NAME = "ProfilePresetProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
