/*
 * Names the profile property that stores a STRING under ID 133.
 */
namespace QECommon;

public class CurrentProfileProf : ProfileProperty<STRING>
{
	public const ushort ID = 133;
	public const string NAME = "CurrentProfileProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
