/*
 * Profile property of NOISEGATE_LEVEL with ID 176, the same value type NoiseGateProp carries.
 */
namespace QECommon;

public class NoiseGateProf : ProfileProperty<NOISEGATE_LEVEL>
{
	public const ushort ID = 176;
	public const string NAME = "NoiseGateProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
