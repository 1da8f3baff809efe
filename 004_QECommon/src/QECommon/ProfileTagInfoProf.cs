/*
 * Profile property 200 whose value is a single string.
 */
namespace QECommon;

public class ProfileTagInfoProf : ProfileProperty<string>
{
	public const ushort ID = 200;
	public const string NAME = "ProfileTagInfoProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
