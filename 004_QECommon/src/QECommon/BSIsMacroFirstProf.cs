/*
 * A ProfileProperty of byte that reports ID 123 and the name BSIsMacroFirstProf.
 */
namespace QECommon;

public class BSIsMacroFirstProf : ProfileProperty<byte>
{
	public const ushort ID = 123;
	public const string NAME = "BSIsMacroFirstProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
