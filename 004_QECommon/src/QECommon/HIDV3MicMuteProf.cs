/*
 * Profile property holding HIDV3_STATE, identified to its base by ID 146 and the NAME constant.
 */
namespace QECommon;

public class HIDV3MicMuteProf : ProfileProperty<HIDV3_STATE>
{
	public const ushort ID = 146;
	public const string NAME = "HIDV3MicMuteProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
