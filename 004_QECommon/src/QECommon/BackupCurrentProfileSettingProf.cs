/*
 * Names the profile property that stores PROFILE_PRESET_DATA under ID 126.
 */
namespace QECommon;

public class BackupCurrentProfileSettingProf : ProfileProperty<PROFILE_PRESET_DATA>
{
	public const ushort ID = 126;
	public const string NAME = "BackupCurrentProfileSettingProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
