/*
 * Profile property of OVERLAY_DURATION with ID 178, the same value type OverlayDurationProp
 * carries.
 */
namespace QECommon;

public class OverlayDurationProf : ProfileProperty<OVERLAY_DURATION>
{
	public const ushort ID = 178;
	public const string NAME = "OverlayDurationProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
