/*
 * Names the profile property that stores an EQUALIZER_PRESET_DATA array under ID 128.
 */
namespace QECommon;

public class CaptureEqPresetProf : ProfileProperty<EQUALIZER_PRESET_DATA[]>
{
	public const ushort ID = 128;
	public const string NAME = "CaptureEqPresetProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
