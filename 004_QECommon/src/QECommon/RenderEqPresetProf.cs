/*
 * Profile property of an EQUALIZER_PRESET_DATA array whose GetID and GetName return the constants
 * ID and NAME.
 */
namespace QECommon;

public class RenderEqPresetProf : ProfileProperty<EQUALIZER_PRESET_DATA[]>
{
	public const ushort ID = 205;
	public const string NAME = "RenderEqPresetProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
