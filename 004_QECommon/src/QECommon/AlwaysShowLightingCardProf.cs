/*
 * A ProfileProperty of byte that reports ID 112 and the name AlwaysShowLightingCardProf.
 */
namespace QECommon;

public class AlwaysShowLightingCardProf : ProfileProperty<byte>
{
	public const ushort ID = 112;
	public const string NAME = "AlwaysShowLightingCardProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
