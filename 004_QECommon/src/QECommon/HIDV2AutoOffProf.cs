/*
 * Profile property holding HIDV2_AUTO_OFF, identified to its base by ID 142 and the NAME constant.
 */
namespace QECommon;

public class HIDV2AutoOffProf : ProfileProperty<HIDV2_AUTO_OFF>
{
	public const ushort ID = 142;
	public const string NAME = "HIDV2AutoOffProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
