/*
 * A ProfileProperty of AUX_BIND that reports ID 107 and the name AUXBindStatusV2Prof.
 */
namespace QECommon;

public class AUXBindStatusV2Prof : ProfileProperty<AUX_BIND>
{
	public const ushort ID = 107;
	public const string NAME = "AUXBindStatusV2Prof";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
