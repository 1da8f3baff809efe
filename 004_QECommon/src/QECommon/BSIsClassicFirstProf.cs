/*
 * A ProfileProperty of byte that reports ID 122 and the name BSIsClassicFirstProf.
 */
namespace QECommon;

public class BSIsClassicFirstProf : ProfileProperty<byte>
{
	public const ushort ID = 122;
	public const string NAME = "BSIsClassicFirstProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
