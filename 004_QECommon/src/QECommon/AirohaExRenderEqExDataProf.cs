/*
 * A ProfileProperty holding AIROHA_EQ_EX_DATA records keyed by string, which reports ID 111 and
 * its class name.
 */
namespace QECommon;

public class AirohaExRenderEqExDataProf : ProfileProperty<Dictionary<string, AIROHA_EQ_EX_DATA>>
{
	public const ushort ID = 111;
	public const string NAME = "AirohaExRenderEqExDataProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
