/*
 * Gives OVERLAY_POSITION profile ID 182 and the name "OverlayPositionProf" through GetID and
 * GetName.
 */
namespace QECommon;

public class OverlayPositionProf : ProfileProperty<OVERLAY_POSITION>
{
	public const ushort ID = 182;
	public const string NAME = "OverlayPositionProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
