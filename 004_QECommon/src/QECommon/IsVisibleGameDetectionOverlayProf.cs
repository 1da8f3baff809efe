namespace QECommon;

public class IsVisibleGameDetectionOverlayProf : ProfileProperty<byte>
{
	public const ushort ID = 155;
	public const string NAME = "IsVisibleGameDetectionOverlayProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
