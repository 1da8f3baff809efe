/*
 * Profile entry holding a GESTURE_CONTROL_ITEM array, identified by ID 141 and NAME through the
 * overrides.
 */
namespace QECommon;

public class GestureControlListProf : ProfileProperty<GESTURE_CONTROL_ITEM[]>
{
	public const ushort ID = 141;
	public const string NAME = "GestureControlListProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
