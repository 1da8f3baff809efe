/*
 * Extends the three-property client with a recenter command, head-tracking data, and calibration
 * usage and calibration file properties. Register subscribes the base properties first and then
 * the four new ones. Unregister removes the new ones in reverse order and calls the base last. The
 * listener reaches the base as ISurroundSoundListened and is cast back to that type for each new
 * callback, which the constructor's parameter type makes succeed.
 */
namespace QECommon.Feature;

public class HX3DAndDTSWithHeadTrackingFeature : HX3DAndDTSFeature
{
    public class Client :
        HX3DAndDTSFeature.Client,
        ICommandListened<RecenterProp>,
        IPropListened<HIDV1HeadTrackingDataProp, HEAD_TRACKING_DATA>,
        IPropListened<HXCalibrationUsageProp, HX_CALIBRATION_USAGE>,
        IPropListened<HXCalibrationFileProp, HX_CALIBRATION_FILE>
    {
        public Client(ISurroundSoundListened surroundSoundListener)
            : base(surroundSoundListener)
        {
        }

        /// <summary>
        /// This Register hides the base one, so the four extra subscriptions are made only when it
        /// is called through this class.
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
        /// Tearing down in the reverse order of Register leaves the base subscriptions in place
        /// until the added ones are gone.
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

        public void SetCalibrationUsage(
            ClientIPC ipc,
            in HX_CALIBRATION_USAGE value
        )
        {
            m_CalibrationUsageProp.Set(ipc, in value);
        }

        public void SetCalibrationFile(
            ClientIPC ipc,
            in HX_CALIBRATION_FILE value
        )
        {
            m_CalibrationFileProp.Set(ipc, in value);
        }

        /// <summary>
        /// A recenter notification carries no value; only the event reaches the listener.
        /// </summary>
        void ICommandListened<RecenterProp>.OnExecute()
        {
            ((ISurroundSoundListened)m_Listened).OnRecenterExecuted();
        }

        void IPropListened<HIDV1HeadTrackingDataProp, HEAD_TRACKING_DATA>.OnChanged(
            in HEAD_TRACKING_DATA value
        )
        {
            ((ISurroundSoundListened)m_Listened).OnHeadTrackingDataChanged(in value);
        }

        void IPropListened<HXCalibrationUsageProp, HX_CALIBRATION_USAGE>.OnChanged(
            in HX_CALIBRATION_USAGE value
        )
        {
            ((ISurroundSoundListened)m_Listened).OnCalibrationUsageChanged(in value);
        }

        void IPropListened<HXCalibrationFileProp, HX_CALIBRATION_FILE>.OnChanged(
            in HX_CALIBRATION_FILE value
        )
        {
            ((ISurroundSoundListened)m_Listened).OnCalibrationFileChanged(in value);

        }

        /// <summary>
        /// These property clients are made by field initializers, which run before the base
        /// constructor, unlike the base ones made in its body.
        /// </summary>
        private readonly RecenterProp.Client m_RecenterProp = new RecenterProp.Client();
        private readonly HIDV1HeadTrackingDataProp.Client m_HeadTrackingDataProp = new HIDV1HeadTrackingDataProp.Client();
        private readonly HXCalibrationUsageProp.Client m_CalibrationUsageProp = new HXCalibrationUsageProp.Client();
        private readonly HXCalibrationFileProp.Client m_CalibrationFileProp = new HXCalibrationFileProp.Client();
    }
}
