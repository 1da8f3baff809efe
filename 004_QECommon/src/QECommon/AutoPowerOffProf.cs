/*
 * A ProfileProperty of byte that reports ID 114 and the name AutoPowerOffProf.
 */
namespace QECommon;

public class AutoPowerOffProf : ProfileProperty<byte>
{
	public const ushort ID = 114;
	public const string NAME = "AutoPowerOffProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
