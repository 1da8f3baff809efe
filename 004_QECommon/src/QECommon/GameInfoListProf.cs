/*
 * Profile entry holding a GAME_INFO array, identified by ID 139 and NAME through the overrides.
 */
namespace QECommon;

public class GameInfoListProf : ProfileProperty<GAME_INFO[]>
{
	public const ushort ID = 139;
	public const string NAME = "GameInfoListProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
