/*
 * Profile property typed ModeType, not the MODE_TYPE used by NanoleafLightingModeTypeProp, and its
 * GetID returns 171.
 */
using QECommon.Nanoleaf;

namespace QECommon;

public class NanoleafModeTypeProf : ProfileProperty<ModeType>
{
	public const ushort ID = 171;
	public const string NAME = "NanoleafModeTypeProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
