namespace QECommon;

public class LightPresetProf : ProfileProperty<LIGHTING_PRESET_DATA[]>
{
	public const ushort ID = 156;
	public const string NAME = "LightPresetProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
