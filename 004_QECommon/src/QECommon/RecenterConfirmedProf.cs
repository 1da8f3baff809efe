/*
 * Profile property of int whose GetID and GetName return the constants ID and NAME.
 */
namespace QECommon;

public class RecenterConfirmedProf : ProfileProperty<int>
{
	public const ushort ID = 203;
	public const string NAME = "RecenterConfirmedProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
