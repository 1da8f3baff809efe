namespace QECommon;

public class HXCalibrationUsageProf : ProfileProperty<HX_CALIBRATION_USAGE>
{
	public const ushort ID = 149;
	public const string NAME = "HXCalibrationUsageProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
