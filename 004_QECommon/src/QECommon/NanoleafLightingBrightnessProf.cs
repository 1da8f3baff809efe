/*
 * Byte-valued profile property whose GetID and GetName overrides return ID (169) and NAME.
 */
namespace QECommon;

public class NanoleafLightingBrightnessProf : ProfileProperty<byte>
{
	public const ushort ID = 169;
	public const string NAME = "NanoleafLightingBrightnessProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
