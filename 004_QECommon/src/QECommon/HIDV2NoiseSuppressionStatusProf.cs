/*
 * Profile property holding HIDV2_NOISE_SUPPRESSION_STATUS, reported to its base as ID 144 together
 * with its NAME constant.
 */
namespace QECommon;

public class HIDV2NoiseSuppressionStatusProf : ProfileProperty<HIDV2_NOISE_SUPPRESSION_STATUS>
{
	public const ushort ID = 144;
	public const string NAME = "HIDV2NoiseSuppressionStatusProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
