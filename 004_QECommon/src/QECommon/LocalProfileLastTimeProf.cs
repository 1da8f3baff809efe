/*
 * Profile property holding a long; the overrides give its base class ID 161 and this name.
 */
namespace QECommon;

public class LocalProfileLastTimeProf : ProfileProperty<long>
{
	public const ushort ID = 161;
	public const string NAME = "LocalProfileLastTimeProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
