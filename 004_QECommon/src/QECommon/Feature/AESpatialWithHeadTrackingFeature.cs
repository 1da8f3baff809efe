/*
 * Extends the spatial client with a recenter command and head-tracking data. Register subscribes
 * the base properties first and then the two new ones, and Unregister removes the new ones in
 * reverse before calling the base. The listener reaches the base as IAESurroundSoundListened and
 * is cast back to that type for each new callback.
 */
namespace QECommon.Feature;

public class AESpatialWithHeadTrackingFeature : AESpatialFeature
{
    public class Client :
        AESpatialFeature.Client,
        ICommandListened<RecenterProp>,
        IPropListened<HIDV1HeadTrackingDataProp, HEAD_TRACKING_DATA>
    {
        public Client(IAESurroundSoundListened surroundSoundListener)
            : base(surroundSoundListener)
        {
        }

        /// <summary>
        /// This Register hides the base one, so the recenter and head-tracking subscriptions are
        /// made only when it is called through this class.
        /// </summary>
        public void Register(ClientIPC ipc)
        {
            base.Register(ipc);
            m_RecenterProp.Subscribe(ipc, this);
            m_HeadTrackingDataProp.Subscribe(ipc, this);
        }

        public void Unregister(ClientIPC ipc)
        {
            m_HeadTrackingDataProp.Unsubscribe(ipc);
            m_RecenterProp.Unsubscribe(ipc);
            base.Unregister(ipc);
        }

        public void Recenter(ClientIPC ipc)
        {
            m_RecenterProp.Execute(ipc);
        }

        /// <summary>
        /// The cast succeeds because the constructor accepts only an IAESurroundSoundListened; a
        /// recenter carries no value, so only the event is passed on.
        /// </summary>
        void ICommandListened<RecenterProp>.OnExecute()
        {
            ((IAESurroundSoundListened)m_Listener).OnRecenterExecuted();
        }

        void IPropListened<HIDV1HeadTrackingDataProp, HEAD_TRACKING_DATA>.OnChanged(in HEAD_TRACKING_DATA value)
        {
            ((IAESurroundSoundListened)m_Listener).OnHeadTrackingDataChanged(value);
        }

        private readonly RecenterProp.Client m_RecenterProp = new RecenterProp.Client();
        private readonly HIDV1HeadTrackingDataProp.Client m_HeadTrackingDataProp = new HIDV1HeadTrackingDataProp.Client();
    }
}
