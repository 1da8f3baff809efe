/*
 * A profile property typed on HIDV3_AUTO_POWER_OFF rather than a status level, with GetID
 * returning 17 and GetName returning NAME.
 */
namespace QECommon;

public class HIDV3AutoPowerOffProf : ProfileProperty<HIDV3_AUTO_POWER_OFF>
{
	public const ushort ID = 17;
	public const string NAME = "HIDV3AutoPowerOffProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
