namespace QECommon;

public class HXHeadSizeDataProf : ProfileProperty<HX_HEAD_SIZE_DATA>
{
	public const ushort ID = 150;
	public const string NAME = "HXHeadSizeDataProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
