/*
 * Like HIDV3AAProf, a HIDV3_STATUS_LEVEL profile property, but its overrides report ID 19 and this
 * NAME.
 */
namespace QECommon;

public class HIDV3ANCProf : ProfileProperty<HIDV3_STATUS_LEVEL>
{
	public const ushort ID = 19;
	public const string NAME = "HIDV3ANCProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
