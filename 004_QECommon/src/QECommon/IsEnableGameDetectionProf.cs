namespace QECommon;

public class IsEnableGameDetectionProf : ProfileProperty<byte>
{
	public const ushort ID = 153;
	public const string NAME = "IsEnableGameDetectionProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
