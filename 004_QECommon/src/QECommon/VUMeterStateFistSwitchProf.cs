/*
 * Profile entry with fixed id 210 and its name, holding a single byte.
 */
namespace QECommon;

public class VUMeterStateFistSwitchProf : ProfileProperty<byte>
{
	public const ushort ID = 210;
	public const string NAME = "VUMeterStateFistSwitchProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
