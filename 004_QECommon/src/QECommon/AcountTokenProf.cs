/*
 * A ProfileProperty of ACCOUNT_TOKEN_INFO that reports ID 109 and the name AcountTokenProf.
 */
namespace QECommon;

public class AcountTokenProf : ProfileProperty<ACCOUNT_TOKEN_INFO>
{
	public const ushort ID = 109;
	public const string NAME = "AcountTokenProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
