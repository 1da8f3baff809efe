/*
 * Ties an int profile value to ID 100 and the name AEFootStepEnableProf.
 */
namespace QECommon;

public class AEFootStepEnableProf : ProfileProperty<int>
{
	public const ushort ID = 100;
	public const string NAME = "AEFootStepEnableProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
