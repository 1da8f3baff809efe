/*
 * A ProfileProperty of ProfileInfoAirohaEqEx that reports ID 110 and the name
 * AirohaEqExProfileInfoProf.
 */
namespace QECommon;

public class AirohaEqExProfileInfoProf : ProfileProperty<ProfileInfoAirohaEqEx>
{
	public const ushort ID = 110;
	public const string NAME = "AirohaEqExProfileInfoProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
