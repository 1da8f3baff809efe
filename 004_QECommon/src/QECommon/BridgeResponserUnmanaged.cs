/*
 * Pairs a client and a service for one property of an unmanaged type that clients can read and
 * watch but cannot set, while the service takes new values through a bridge. Reads, with or
 * without a timeout, go to an unmanaged read helper, and subscriptions go to an unmanaged listen
 * helper, each built from the given message IDs. The service keeps the value in a buffer that
 * starts at DefaultValue and answers reads from it. A value arriving at the bridge's set handler
 * is passed to subscribers before it is stored.
 */
using System.Runtime.CompilerServices;

namespace QECommon;
public class BridgeResponserUnmanaged<_ValueType, _Property>
    where _ValueType : unmanaged
{
    public class BaseClient
    {
        private readonly FuncClientRUnmanaged<_ValueType, _Property>.Client m_FuncClientR;
        private readonly FuncClientListenedUnmanaged<_ValueType, _Property>.Client m_FuncClientListened;
        protected BaseClient(
            ushort GetMsgID,
            ushort GetRespMsgID,
            ushort SubscribeMsgID,
            ushort UnsubscribeMsgID,
            ushort NotifyMsgID)
        {
            m_FuncClientR = new(
                GetMsgID,
                GetRespMsgID);
            m_FuncClientListened = new(
                SubscribeMsgID,
                UnsubscribeMsgID,
                NotifyMsgID);
        }
        ~BaseClient()
        {
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Get(ClientIPC ipc, ref _ValueType value)
        {
            return m_FuncClientR.Get(ipc, ref value);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetByTimeout(ClientIPC iPC, ref _ValueType value, uint timeout)
        {
            return m_FuncClientR.GetByTimeout(iPC, ref value, timeout);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
        {
            return m_FuncClientListened.Subscribe(ipc, listener);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Unsubscribe(ClientIPC ipc)
        {
            m_FuncClientListened.Unsubscribe(ipc);
        }
    }
    public class BaseService
    {
        private readonly FuncClientRUnmanaged<_ValueType, _Property>.Service m_FuncClientR;
        private readonly FuncClientListenedUnmanaged<_ValueType, _Property>.Service m_FuncClientListened;
        /// <summary>
        /// Current value, seeded with DefaultValue; read by Get and by remote get requests, and
        /// written within this class only by FuncBridgeSetSet.
        /// </summary>
        private readonly FuncBuffer<_ValueType, _Property>.Buffer m_FuncBuffer;
        private readonly FuncBridgeSet<_ValueType, _Property>.Responser m_FuncBridgeSet;
        protected BaseService(
            ushort GetMsgID,
            ushort GetRespMsgID,
            ushort SubscribeMsgID,
            ushort UnsubscribeMsgID,
            ushort NotifyMsgID,
            _ValueType DefaultValue)
        {
            m_FuncClientR = new(
                GetMsgID,
                GetRespMsgID);
            m_FuncClientListened = new(
                SubscribeMsgID,
                UnsubscribeMsgID,
                NotifyMsgID);
            m_FuncBuffer = new(
                DefaultValue);
            m_FuncBridgeSet = new();
            // The bridge handler and the getter are bound here, before any Register call; the
            // finalizer releases these same two.
            m_FuncBridgeSet.BindSet(new(FuncBridgeSetSet));
            m_FuncClientR.BindGet(new(m_FuncBuffer.Get));
        }
        /// <summary>
        /// Does not detach from IPC; Unregister still has to be called to remove the registrations.
        /// </summary>
        ~BaseService()
        {
            m_FuncBridgeSet.UnbindSet();
            m_FuncClientR.UnbindGet();
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Register(ServiceIPC ipc)
        {
            m_FuncClientR.Register(ipc);
            m_FuncClientListened.Register(ipc);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Unregister(ServiceIPC ipc)
        {
            m_FuncClientR.Unregister(ipc);
            m_FuncClientListened.Unregister(ipc);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public _ValueType Get()
        {
            return m_FuncBuffer.Get();
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public SetResp<_ValueType> GetBridge()
        {
            // The SetResp given out here matches the type that ProfileMultListenedProp services
            // take in BindBridge; its responser's set handler is FuncBridgeSetSet.
            return m_FuncBridgeSet.GetBridge();
        }
        /// <summary>
        /// Listeners are updated before the buffer, so during m_FuncClientListened.Set a call to
        /// Get still yields the old value.
        /// </summary>
        protected void FuncBridgeSetSet(in _ValueType value)
        {
            m_FuncClientListened.Set(in value);
            m_FuncBuffer.Set(in value);
        }
    }
}
