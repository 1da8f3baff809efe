/*
 * A ProfileProperty of STRING that reports ID 117 and the name BSClassicMacroSelectionProf.
 */
namespace QECommon;

public class BSClassicMacroSelectionProf : ProfileProperty<STRING>
{
	public const ushort ID = 117;
	public const string NAME = "BSClassicMacroSelectionProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
