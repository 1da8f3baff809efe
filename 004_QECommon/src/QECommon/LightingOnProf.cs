/*
 * Profile property of type byte; the overrides give its base class the fixed ID 160 and this name.
 */
namespace QECommon;

public class LightingOnProf : ProfileProperty<byte>
{
	public const ushort ID = 160;
	public const string NAME = "LightingOnProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
