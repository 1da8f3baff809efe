/*
 * Profile entry holding a string, identified by ID 138 and NAME through the two overrides.
 */
namespace QECommon;

public class GameDetectionCloudConfigProf : ProfileProperty<string>
{
	public const ushort ID = 138;
	public const string NAME = "GameDetectionCloudConfigProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
