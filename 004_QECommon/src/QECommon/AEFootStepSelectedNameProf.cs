/*
 * Ties a string profile value to ID 102 and the name AEFootStepSelectedNameProf.
 */
namespace QECommon;

public class AEFootStepSelectedNameProf : ProfileProperty<string>
{
	public const ushort ID = 102;
	public const string NAME = "AEFootStepSelectedNameProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
