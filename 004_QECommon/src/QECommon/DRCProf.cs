/*
 * Declares the DRCProf profile property, a byte, under ID 134 and its name.
 */
namespace QECommon;

public class DRCProf : ProfileProperty<byte>
{
	public const ushort ID = 134;
	public const string NAME = "DRCProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
