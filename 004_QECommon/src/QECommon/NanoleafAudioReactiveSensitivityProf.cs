/*
 * Byte-valued profile property whose GetID and GetName overrides return the constants ID (168) and
 * NAME.
 */
namespace QECommon;

public class NanoleafAudioReactiveSensitivityProf : ProfileProperty<byte>
{
	public const ushort ID = 168;
	public const string NAME = "NanoleafAudioReactiveSensitivityProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
