namespace QECommon;

public class LightingBirghtnessProf : ProfileProperty<byte>
{
	public const ushort ID = 159;
	public const string NAME = "LightingBirghtnessProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
