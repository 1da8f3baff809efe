/*
 * Profile property of NOISEREDUCTION_LEVEL with ID 177, the same value type NoiseReductionProp
 * carries.
 */
namespace QECommon;

public class NoiseReductionProf : ProfileProperty<NOISEREDUCTION_LEVEL>
{
	public const ushort ID = 177;
	public const string NAME = "NoiseReductionProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
