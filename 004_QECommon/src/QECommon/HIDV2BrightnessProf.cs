/*
 * Profile property holding HIDV2_LED_BRIGHTNESS, identified to its base by ID 143 and the NAME
 * constant.
 */
namespace QECommon;

public class HIDV2BrightnessProf : ProfileProperty<HIDV2_LED_BRIGHTNESS>
{
	public const ushort ID = 143;
	public const string NAME = "HIDV2BrightnessProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
