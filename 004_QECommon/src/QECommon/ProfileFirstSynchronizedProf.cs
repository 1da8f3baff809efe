/*
 * Boolean profile property 188; renaming ID or NAME would hide it from ProfileMSGInfo's
 * reflection.
 */
namespace QECommon;

public class ProfileFirstSynchronizedProf : ProfileProperty<bool>
{
	public const ushort ID = 188;
	public const string NAME = "ProfileFirstSynchronizedProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
