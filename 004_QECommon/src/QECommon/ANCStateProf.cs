/*
 * A ProfileProperty of ANC_STATE that reports ID 105 and the name ANCStateProf.
 */
namespace QECommon;

public class ANCStateProf : ProfileProperty<ANC_STATE>
{
	public const ushort ID = 105;
	public const string NAME = "ANCStateProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
