/*
 * A ProfileProperty of byte that reports ID 108 and the name AcountSupportStateProf.
 */
namespace QECommon;

public class AcountSupportStateProf : ProfileProperty<byte>
{
	public const ushort ID = 108;
	public const string NAME = "AcountSupportStateProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
