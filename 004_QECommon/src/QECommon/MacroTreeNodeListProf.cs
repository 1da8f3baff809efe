/*
 * Profile property holding a MACRO_TREE_NODE array; the overrides give its base class ID 163 and
 * this name.
 */
namespace QECommon;

public class MacroTreeNodeListProf : ProfileProperty<MACRO_TREE_NODE[]>
{
	public const ushort ID = 163;
	public const string NAME = "MacroTreeNodeListProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
