namespace QECommon;

/// <summary>
/// Profile property holding HIDV2_SOUND_EFFECT, identified to its base by ID 145 and the NAME
/// constant.
/// </summary>
public class HIDV2SoundEffectProf : ProfileProperty<HIDV2_SOUND_EFFECT>
{
	public const ushort ID = 145;
	public const string NAME = "HIDV2SoundEffectProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
