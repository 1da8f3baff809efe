/*
 * Profile entry with fixed id 208 and its name, holding a SWITCH_PROFILE_REMINDER value.
 */
namespace QECommon;

public class SwitchProfileReminderProf : ProfileProperty<SWITCH_PROFILE_REMINDER>
{
	public const ushort ID = 208;
	public const string NAME = "SwitchProfileReminderProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
