/*
 * Declares a profile property over HIDV3_STATUS_LEVEL whose GetID and GetName overrides return ID
 * 20 and NAME.
 */
namespace QECommon;

public class HIDV3AAProf : ProfileProperty<HIDV3_STATUS_LEVEL>
{
	public const ushort ID = 20;
	public const string NAME = "HIDV3AAProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
