namespace QECommon;

public class Lighting2DataListProf : ProfileProperty<LIGHTING2_DATA[]>
{
	public const ushort ID = 157;
	public const string NAME = "Lighting2DataListProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
