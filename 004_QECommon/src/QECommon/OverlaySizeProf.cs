/*
 * Gives OVERLAY_SIZE profile ID 183 and the name "OverlaySizeProf" through GetID and GetName.
 */
namespace QECommon;

public class OverlaySizeProf : ProfileProperty<OVERLAY_SIZE>
{
	public const ushort ID = 183;
	public const string NAME = "OverlaySizeProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
