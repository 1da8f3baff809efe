/*
 * Names the profile property that stores a plain string, not a STRING struct, under ID 131.
 */
namespace QECommon;

public class CurrentLanguageCodeProp : ProfileProperty<string>
{
	public const ushort ID = 131;
	public const string NAME = "CurrentLanguageCodeProp";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
