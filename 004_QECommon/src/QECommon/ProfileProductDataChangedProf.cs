/*
 * Profile property 194, a string array, which ProfileMSGInfo keys by its NAME constant.
 */
namespace QECommon;

public class ProfileProductDataChangedProf : ProfileProperty<string[]>
{
	public const ushort ID = 194;
	public const string NAME = "ProfileProductDataChangedProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
