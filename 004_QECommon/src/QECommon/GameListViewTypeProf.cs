/*
 * Profile entry holding one byte, identified by ID 140 and NAME through the overrides.
 */
namespace QECommon;

public class GameListViewTypeProf : ProfileProperty<byte>
{
	public const ushort ID = 140;
	public const string NAME = "GameListViewTypeProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
