/*
 * Profile property holding a NANOLEAF_PRESET array, and its GetID and GetName return ID (173) and
 * NAME.
 */
using QECommon.Nanoleaf;

namespace QECommon;

public class NanoleafScenePresetListProf : ProfileProperty<NANOLEAF_PRESET[]>
{
	public const ushort ID = 173;
	public const string NAME = "NanoleafScenePresetListProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
