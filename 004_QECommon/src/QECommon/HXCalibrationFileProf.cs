namespace QECommon;

public class HXCalibrationFileProf : ProfileProperty<HX_CALIBRATION_FILE>
{
	public const ushort ID = 148;
	public const string NAME = "HXCalibrationFileProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
