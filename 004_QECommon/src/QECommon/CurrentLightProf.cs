/*
 * Names the profile property that stores a STRING under ID 132.
 */
namespace QECommon;

public class CurrentLightProf : ProfileProperty<STRING>
{
	public const ushort ID = 132;
	public const string NAME = "CurrentLightProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
