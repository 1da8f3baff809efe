/*
 * A ProfileProperty of byte that reports ID 113 and the name AudioVoiceBalanceProf.
 */
namespace QECommon;

public class AudioVoiceBalanceProf : ProfileProperty<byte>
{
	public const ushort ID = 113;
	public const string NAME = "AudioVoiceBalanceProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
