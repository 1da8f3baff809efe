/*
 * Byte-valued profile property whose GetID and GetName overrides return ID (170) and NAME.
 */
namespace QECommon;

public class NanoleafLightingStateProf : ProfileProperty<byte>
{
	public const ushort ID = 170;
	public const string NAME = "NanoleafLightingStateProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
