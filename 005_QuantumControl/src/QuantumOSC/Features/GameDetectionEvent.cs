namespace QuantumOSC.Features
{
	// GameDetectionStateChange describes state that actually changed in
	// GameDetection. These types exist only for the GameDetection
	// contract; they are not a generic app event bus type.
	public abstract class GameDetectionStateChange
	{
		public string GamePath { get; }

		protected GameDetectionStateChange(string gamePath)
		{
			GamePath = gamePath;
		}
	}

	public sealed class InstalledGameDetectionStateChange : GameDetectionStateChange
	{
		public InstalledGameDetectionStateChange(string gamePath)
			: base(gamePath)
		{
		}
	}

	public sealed class InstalledGameInfoDetectionStateChange : GameDetectionStateChange
	{
		public QECommon.GAME_INFO GameInfo { get; }

		public InstalledGameInfoDetectionStateChange(in QECommon.GAME_INFO gameInfo)
			: base(gameInfo.Path)
		{
			GameInfo = gameInfo;
		}
	}

	public sealed class UninstalledGameDetectionStateChange : GameDetectionStateChange
	{
		public UninstalledGameDetectionStateChange(string gamePath)
			: base(gamePath)
		{
		}
	}

	// GameDetectionEvent describes an effective public event. These types are
	// only for the GameDetection contract; they are not a generic app event-bus
	// type.
	public abstract class GameDetectionEvent
	{
		public string Platform { get; }
		public string GamePath { get; }

		protected GameDetectionEvent(string platform, string gamePath)
		{
			Platform = platform;
			GamePath = gamePath;
		}
	}

	public sealed class InstalledGameDetectionEvent : GameDetectionEvent
	{
		public InstalledGameDetectionEvent(string platform, string gamePath)
			: base(platform, gamePath)
		{
		}
	}

	public sealed class InstalledGameInfoDetectionEvent : GameDetectionEvent
	{
		public QECommon.GAME_INFO GameInfo { get; }

		public InstalledGameInfoDetectionEvent(
			string platform,
			string gamePath,
			in QECommon.GAME_INFO gameInfo)
			: base(platform, gamePath)
		{
			GameInfo = gameInfo;
		}
	}

	public sealed class UninstalledGameDetectionEvent : GameDetectionEvent
	{
		public UninstalledGameDetectionEvent(string platform, string gamePath)
			: base(platform, gamePath)
		{
		}
	}

	public sealed class RescanAckGameDetectionEvent : GameDetectionEvent
	{
		public RescanAckGameDetectionEvent()
			: base(string.Empty, string.Empty)
		{
		}
	}
}
