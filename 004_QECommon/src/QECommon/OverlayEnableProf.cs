/*
 * Profile property of OVERLAY_ENABLE with ID 179, the same value type OverlayEnableProp carries.
 */
namespace QECommon;

public class OverlayEnableProf : ProfileProperty<OVERLAY_ENABLE>
{
	public const ushort ID = 179;
	public const string NAME = "OverlayEnableProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
