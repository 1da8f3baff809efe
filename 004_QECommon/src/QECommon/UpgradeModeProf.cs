/*
 * Profile entry with fixed id 209 and its name, holding a SOTAMode value.
 */
namespace QECommon;

public class UpgradeModeProf : ProfileProperty<SOTAMode>
{
	public const ushort ID = 209;
	public const string NAME = "UpgradeModeProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
