/*
 * Profile property of SIDETONE_LEVEL whose GetID and GetName return the constants ID and NAME.
 */
namespace QECommon;

public class SoftwareSidetoneLevelProf : ProfileProperty<SIDETONE_LEVEL>
{
	public const ushort ID = 207;
	public const string NAME = "SoftwareSidetoneLevelProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
