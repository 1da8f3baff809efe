/*
 * String-valued profile property whose GetID and GetName overrides return ID (175) and NAME.
 */
namespace QECommon;

public class NanoleafSelectedSceneProf : ProfileProperty<string>
{
	public const ushort ID = 175;
	public const string NAME = "NanoleafSelectedSceneProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
