/*
 * Gives OVERLAY_OPACITY profile ID 181 and the name "OverlayOpacityProf" through the GetID and
 * GetName overrides.
 */
namespace QECommon;

public class OverlayOpacityProf : ProfileProperty<OVERLAY_OPACITY>
{
	public const ushort ID = 181;
	public const string NAME = "OverlayOpacityProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
