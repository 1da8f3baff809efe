/*
 * Profile property of STRING whose GetID and GetName return the constants ID and NAME.
 */
namespace QECommon;

public class RenderCurrentEqProf : ProfileProperty<STRING>
{
	public const ushort ID = 204;
	public const string NAME = "RenderCurrentEqProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
