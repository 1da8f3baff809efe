/*
 * A ProfileProperty of CONTROL_MODE that reports ID 121 and the name BSControlModeProf.
 */
namespace QECommon;

public class BSControlModeProf : ProfileProperty<CONTROL_MODE>
{
	public const ushort ID = 121;
	public const string NAME = "BSControlModeProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
