/*
 * Profile property holding a NANOLEAF_MOTION_CONFIG array, with ID (172) and NAME returned by its
 * overrides.
 */
using QECommon.Nanoleaf;

namespace QECommon;

public class NanoleafMotionConfigProf : ProfileProperty<NANOLEAF_MOTION_CONFIG[]>
{
	public const ushort ID = 172;
	public const string NAME = "NanoleafMotionConfigProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
