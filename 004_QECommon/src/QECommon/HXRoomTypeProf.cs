namespace QECommon;

public class HXRoomTypeProf : ProfileProperty<HX_ROOM_TYPE>
{
	public const ushort ID = 151;
	public const string NAME = "HXRoomTypeProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
