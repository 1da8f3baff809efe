/*
 * A ProfileProperty of AUX_BIND that reports ID 106 and the name AUXBindStatusProf.
 */
namespace QECommon;

public class AUXBindStatusProf : ProfileProperty<AUX_BIND>
{
	public const ushort ID = 106;
	public const string NAME = "AUXBindStatusProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
