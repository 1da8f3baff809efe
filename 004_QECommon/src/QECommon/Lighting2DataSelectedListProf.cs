namespace QECommon;

public class Lighting2DataSelectedListProf : ProfileProperty<LIGHTING2_EFFECT[]>
{
	public const ushort ID = 158;
	public const string NAME = "Lighting2DataSelectedListProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
