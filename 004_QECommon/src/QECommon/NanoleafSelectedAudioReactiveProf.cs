/*
 * String-valued profile property whose GetID and GetName overrides return ID (174) and NAME.
 */
namespace QECommon;

public class NanoleafSelectedAudioReactiveProf : ProfileProperty<string>
{
	public const ushort ID = 174;
	public const string NAME = "NanoleafSelectedAudioReactiveProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
