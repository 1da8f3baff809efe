namespace QECommon;

public class IsMacroFirstProf : ProfileProperty<byte>
{
	public const ushort ID = 154;
	public const string NAME = "IsMacroFirstProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
