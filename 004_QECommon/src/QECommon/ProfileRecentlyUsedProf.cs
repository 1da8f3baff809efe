/*
 * Profile property 196, an array of STRING rather than of string.
 */
namespace QECommon;

public class ProfileRecentlyUsedProf : ProfileProperty<STRING[]>
{
	public const ushort ID = 196;
	public const string NAME = "ProfileRecentlyUsedProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
