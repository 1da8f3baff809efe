/*
 * Profile property 195, a plain string array, whose GetID and GetName return the constants.
 */
namespace QECommon;

public class ProfileProductNameListProf : ProfileProperty<string[]>
{
	public const ushort ID = 195;
	public const string NAME = "ProfileProductNameListProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
