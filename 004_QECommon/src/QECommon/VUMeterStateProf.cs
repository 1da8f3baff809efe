/*
 * Profile entry with fixed id 211 and its name, holding a VUMETER_STATE.
 */
namespace QECommon;

public class VUMeterStateProf : ProfileProperty<VUMETER_STATE>
{
	public const ushort ID = 211;
	public const string NAME = "VUMeterStateProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
