/*
 * Profile property holding NANOLEAF_DEVICE_API_INFO; the overrides give its base class ID 166 and
 * this name.
 */
using QECommon.Nanoleaf;

namespace QECommon;

public class NanoleafAPIInfoProf : ProfileProperty<NANOLEAF_DEVICE_API_INFO>
{
	public const ushort ID = 166;
	public const string NAME = "NanoleafAPIInfoProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
