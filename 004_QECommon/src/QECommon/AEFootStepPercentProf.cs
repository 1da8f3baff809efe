/*
 * Ties a uint profile value to ID 101 and the name AEFootStepPercentProf.
 */
namespace QECommon;

public class AEFootStepPercentProf : ProfileProperty<uint>
{
	public const ushort ID = 101;
	public const string NAME = "AEFootStepPercentProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
