/*
 * Profile property 187 holding one byte, whose GetID and GetName return its two constants.
 */
namespace QECommon;

public class ProfileDataChangedProf : ProfileProperty<byte>
{
	public const ushort ID = 187;
	public const string NAME = "ProfileDataChangedProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
