/*
 * Gives POLAR_PATTERN profile ID 184 and the name "PolarPatternProf" through GetID and GetName.
 */
namespace QECommon;

public class PolarPatternProf : ProfileProperty<POLAR_PATTERN>
{
	public const ushort ID = 184;
	public const string NAME = "PolarPatternProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
