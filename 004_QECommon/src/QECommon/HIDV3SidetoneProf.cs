/*
 * Profile property holding HIDV3_STATUS_LEVEL, identified to its base by ID 147 and the NAME
 * constant.
 */
namespace QECommon;

public class HIDV3SidetoneProf : ProfileProperty<HIDV3_STATUS_LEVEL>
{
	public const ushort ID = 147;
	public const string NAME = "HIDV3SidetoneProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
