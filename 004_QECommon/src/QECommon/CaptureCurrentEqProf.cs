/*
 * Names the profile property that stores a STRING under ID 127.
 */
namespace QECommon;

public class CaptureCurrentEqProf : ProfileProperty<STRING>
{
	public const ushort ID = 127;
	public const string NAME = "CaptureCurrentEqProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
