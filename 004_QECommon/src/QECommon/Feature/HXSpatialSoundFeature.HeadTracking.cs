
/*
 * Client classes that add head tracking data, calibration usage and calibration file properties to
 * the spatial sound feature, together with a service-side heartbeat. Each client variant
 * subscribes its property clients over IPC after the base registration and passes every change
 * unchanged to an ISurroundSoundListened. The first variant uses a recenter command and HIDV1 head
 * tracking data, while the second uses HIDV3 head tracking data and recenters by writing a status
 * property. The heartbeat refreshes its property each time a timer fires.
 */
using static QEDebug.QE;

namespace QECommon.Feature;

public class HXSpatialSoundWithHeadTrackingFeature : HXSpatialSoundFeature
{
	public class Client : HXSpatialSoundFeature.Client,
	ICommandListened<RecenterProp>,
	IPropListened<HIDV1HeadTrackingDataProp, HEAD_TRACKING_DATA>,
	IPropListened<HXCalibrationUsageProp, HX_CALIBRATION_USAGE>,
	IPropListened<HXCalibrationFileProp, HX_CALIBRATION_FILE>
	{
		public Client(ISurroundSoundListened surroundSoundListener) : base(surroundSoundListener) { }

		/// <summary>
		/// Casts the base class's m_Listened to the surround interface, so a listener of any other
		/// type makes each forwarding call below throw InvalidCastException.
		/// </summary>
		private ISurroundSoundListened SurroundListened => (ISurroundSoundListened)m_Listened;

		/// <summary>
		/// The base registers first, then each property subscribes with this instance as listener,
		/// so the explicit interface methods below receive its changes.
		/// </summary>
		public void Register(ClientIPC ipc)
		{
			base.Register(ipc);
			m_RecenterProp.Subscribe(ipc, this);
			m_HeadTrackingDataProp.Subscribe(ipc, this);
			m_CalibrationUsageProp.Subscribe(ipc, this);
			m_CalibrationFileProp.Subscribe(ipc, this);
		}

		/// <summary>
		/// Unsubscribes in the reverse of Register's order and tears down the base last, mirroring
		/// the setup.
		/// </summary>
		public void Unregister(ClientIPC ipc)
		{
			m_CalibrationFileProp.Unsubscribe(ipc);
			m_CalibrationUsageProp.Unsubscribe(ipc);
			m_HeadTrackingDataProp.Unsubscribe(ipc);
			m_RecenterProp.Unsubscribe(ipc);
			base.Unregister(ipc);
		}

		public void Recenter(ClientIPC ipc)
		{
			m_RecenterProp.Execute(ipc);
		}

		public void SetCalibrationUsage(ClientIPC ipc, in HX_CALIBRATION_USAGE value)
		{ m_CalibrationUsageProp.Set(ipc, value); }

		public void SetCalibrationFile(ClientIPC ipc, in HX_CALIBRATION_FILE value)
		{ m_CalibrationFileProp.Set(ipc, value); }

		/// <summary>
		/// Each explicit interface method forwards the received notification or value to the
		/// surround listener without changing it.
		/// </summary>
		void ICommandListened<RecenterProp>.OnExecute()
		{ SurroundListened.OnRecenterExecuted(); }

		void IPropListened<HIDV1HeadTrackingDataProp, HEAD_TRACKING_DATA>.OnChanged(in HEAD_TRACKING_DATA value)
		{ SurroundListened.OnHeadTrackingDataChanged(value); }

		void IPropListened<HXCalibrationUsageProp, HX_CALIBRATION_USAGE>.OnChanged(in HX_CALIBRATION_USAGE value)
		{ SurroundListened.OnCalibrationUsageChanged(value); }

		void IPropListened<HXCalibrationFileProp, HX_CALIBRATION_FILE>.OnChanged(in HX_CALIBRATION_FILE value)
		{ SurroundListened.OnCalibrationFileChanged(value); }

		private readonly RecenterProp.Client m_RecenterProp = new RecenterProp.Client();
		private readonly HIDV1HeadTrackingDataProp.Client m_HeadTrackingDataProp = new HIDV1HeadTrackingDataProp.Client();
		private readonly HXCalibrationUsageProp.Client m_CalibrationUsageProp = new HXCalibrationUsageProp.Client();
		private readonly HXCalibrationFileProp.Client m_CalibrationFileProp = new HXCalibrationFileProp.Client();
	}
}

public class HIDV3HXSurroundSoundFeature : HXSpatialSoundFeature
{
	public class Client : HXSpatialSoundFeature.Client,
		IPropListened<HIDV3HeadTrackingDataProp, HEAD_TRACKING_DATA>,
		IPropListened<HXCalibrationUsageProp, HX_CALIBRATION_USAGE>,
		IPropListened<HXCalibrationFileProp, HX_CALIBRATION_FILE>
	{
		public Client(ISurroundSoundListened surroundSoundListener) : base(surroundSoundListener) { }

		private ISurroundSoundListened SurroundListened => (ISurroundSoundListened)m_Listened;

		public void Register(ClientIPC ipc)
		{
			base.Register(ipc);
			m_HIDV3HeadTrackingDataProp.Subscribe(ipc, this);
			m_CalibrationUsageProp.Subscribe(ipc, this);
			m_CalibrationFileProp.Subscribe(ipc, this);
		}

		public void Unregister(ClientIPC ipc)
		{
			m_CalibrationFileProp.Unsubscribe(ipc);
			m_CalibrationUsageProp.Unsubscribe(ipc);
			m_HIDV3HeadTrackingDataProp.Unsubscribe(ipc);
			base.Unregister(ipc);
		}

		/// <summary>
		/// Unlike the HIDV1 client, recenter here is a property write rather than a command,
		/// sending a status built from true and HIDV3Status.SUCCESS.
		/// </summary>
		public void Recenter(ClientIPC ipc)
		{
			HIDV3_OPERATION_STATUS _value = new HIDV3_OPERATION_STATUS(true, HIDV3Status.SUCCESS);
			m_HIDV3SpatialSoundRecenterProp.Set(ipc, in _value);
		}

		public void SetCalibrationUsage(ClientIPC ipc, in HX_CALIBRATION_USAGE value)
		{ m_CalibrationUsageProp.Set(ipc, value); }

		public void SetCalibrationFile(ClientIPC ipc, in HX_CALIBRATION_FILE value)
		{ m_CalibrationFileProp.Set(ipc, value); }

		void IPropListened<HIDV3HeadTrackingDataProp, HEAD_TRACKING_DATA>.OnChanged(in HEAD_TRACKING_DATA value)
		{ SurroundListened.OnHeadTrackingDataChanged(value); }

		void IPropListened<HXCalibrationUsageProp, HX_CALIBRATION_USAGE>.OnChanged(in HX_CALIBRATION_USAGE value)
		{ SurroundListened.OnCalibrationUsageChanged(value); }

		void IPropListened<HXCalibrationFileProp, HX_CALIBRATION_FILE>.OnChanged(in HX_CALIBRATION_FILE value)
		{ SurroundListened.OnCalibrationFileChanged(value); }

		private readonly HIDV3SpatialSoundRecenterProp.Client m_HIDV3SpatialSoundRecenterProp = new HIDV3SpatialSoundRecenterProp.Client();
		private readonly HIDV3HeadTrackingDataProp.Client m_HIDV3HeadTrackingDataProp = new HIDV3HeadTrackingDataProp.Client();
		private readonly HXCalibrationUsageProp.Client m_CalibrationUsageProp = new HXCalibrationUsageProp.Client();
		private readonly HXCalibrationFileProp.Client m_CalibrationFileProp = new HXCalibrationFileProp.Client();
	}
}

/// <summary>
/// Adds no members and inherits the HIDV1 head tracking client unchanged.
/// </summary>
public class HXSurroundSoundFeature : HXSpatialSoundWithHeadTrackingFeature { }

/// <summary>
/// Also adds no members, so it has the same client as HXSurroundSoundFeature.
/// </summary>
public class HXSurroundSoundWithHeartbeatFeature : HXSpatialSoundWithHeadTrackingFeature { }

/// <summary>
/// Service-side helper that drives a heartbeat property from a System.Timers.Timer.
/// </summary>
internal class HIDV3HeartbeatFeature
{
	/// <summary>
	/// System.Timers.Timer takes its interval in milliseconds, so 1000 gives one refresh per
	/// second.
	/// </summary>
	private const int HEARTBEAT_INTERVAL = 1000;

	public void Register(ServiceIPC ipc, HIDV3Device device, ushort identifier = HIDV3Device.DIRECT)
	{
		// Register only configures the timer and does not start it, so Start must follow. Each
		// call adds the handler again, so a second Register without Unregister makes every tick
		// refresh twice.
		m_HeartbreatTimer.Interval = HEARTBEAT_INTERVAL;
		m_HeartbreatTimer.Elapsed += OnHeartbeatTimeout;
		m_HIDV3DynamicSurroundHeartbeatProp.Register(ipc, device, identifier);
	}

	public void Unregister(ServiceIPC ipc)
	{
		// Requires Stop to have been called before Unregister, so no tick can reach the property
		// after it is unregistered.
		Verify(!m_HeartbreatTimer.Enabled);
		m_HeartbreatTimer.Elapsed -= OnHeartbeatTimeout;
		m_HIDV3DynamicSurroundHeartbeatProp.Unregister(ipc);
	}

	/// <summary>
	/// With no SynchronizingObject set, System.Timers.Timer raises Elapsed on a thread-pool thread,
	/// so Refresh runs off the caller's thread.
	/// </summary>
	private void OnHeartbeatTimeout(object? pSender, System.Timers.ElapsedEventArgs e)
	{
		m_HIDV3DynamicSurroundHeartbeatProp.Refresh();
	}

	public void Start()
	{
		m_HeartbreatTimer.Start();
		QEDebug.Log.Info($"Heartbeat start.");
	}

	/// <summary>
	/// Stop only halts the timer. Whether the property is enabled is controlled separately by
	/// Enable and Disable.
	/// </summary>
	public void Stop()
	{
		m_HeartbreatTimer.Stop();
		QEDebug.Log.Info($"Heartbeat stop.");
	}

	/// <summary>
	/// Enable and Disable change only the heartbeat property and leave the timer running or stopped
	/// as it was.
	/// </summary>
	public void Enable()
	{ m_HIDV3DynamicSurroundHeartbeatProp.Enable(); }

	public void Disable()
	{ m_HIDV3DynamicSurroundHeartbeatProp.Disable(); }

	private readonly System.Timers.Timer m_HeartbreatTimer = new System.Timers.Timer();
	private readonly HIDV3DynamicSurroundHeartbeatProp.Service m_HIDV3DynamicSurroundHeartbeatProp = new HIDV3DynamicSurroundHeartbeatProp.Service();
}
