namespace QECommon;

public class IsVisibleGameDetectionOverlayProf : ProfileProperty<GAME_INFO>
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
