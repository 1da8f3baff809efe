/*
 * Profile property of SIDETONE_LEVEL whose GetID and GetName return the constants ID and NAME.
 */
namespace QECommon;

public class SidetoneLevelProf : ProfileProperty<SIDETONE_LEVEL>
{
	public const ushort ID = 206;
	public const string NAME = "SidetoneLevelProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
