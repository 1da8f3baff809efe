/*
 * A ProfileProperty of bool that reports ID 115 and the name AutoUpdateProf.
 */
namespace QECommon;

public class AutoUpdateProf : ProfileProperty<bool>
{
	public const ushort ID = 115;
	public const string NAME = "AutoUpdateProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
