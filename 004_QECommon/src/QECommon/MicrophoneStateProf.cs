/*
 * Profile property of type byte; the overrides give its base class ID 165 and this name.
 */
namespace QECommon;

public class MicrophoneStateProf : ProfileProperty<byte>
{
	public const ushort ID = 165;
	public const string NAME = "MicrophoneStateProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
