/*
 * A ProfileProperty of byte that reports ID 124 and the name BSIsRadialFirstProf.
 */
namespace QECommon;

public class BSIsRadialFirstProf : ProfileProperty<byte>
{
	public const ushort ID = 124;
	public const string NAME = "BSIsRadialFirstProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
