/*
 * Profile property holding the AudioReactiveChannel enum itself, not its AUDIO_REACTIVE_CHANNEL
 * wrapper; ID 167.
 */
using QECommon.Nanoleaf;

namespace QECommon;

public class NanoleafAudioReactiveChannelProf : ProfileProperty<AudioReactiveChannel>
{
	public const ushort ID = 167;
	public const string NAME = "NanoleafAudioReactiveChannelProf";
	protected override ushort GetID()
	{
		return ID;
	}
	protected override string GetName()
	{
		return NAME;
	}
}
