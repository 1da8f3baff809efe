/*
 * Gives OVERLAY_FRAME the profile ID 180 and the name "OverlayFrameProf" through its GetID and
 * GetName overrides.
 */
namespace QECommon;

public class OverlayFrameProf : ProfileProperty<OVERLAY_FRAME>
{
	public const ushort ID = 180;
	public const string NAME = "OverlayFrameProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
