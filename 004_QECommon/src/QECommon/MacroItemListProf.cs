/*
 * Profile property holding a MACRO_ITEM array; the overrides give its base class ID 162 and this
 * name.
 */
namespace QECommon;

public class MacroItemListProf : ProfileProperty<MACRO_ITEM[]>
{
	public const ushort ID = 162;
	public const string NAME = "MacroItemListProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
