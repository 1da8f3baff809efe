/*
 * Pairs a client and a service for an unmanaged-typed property stored in a ProfileProperty, which
 * clients can read, set and subscribe to. The client's Set and Get go through one unmanaged
 * helper, and subscriptions go through an unmanaged listen helper. On the service, set requests
 * call FuncClientSet. It updates subscribers, writes the profile and forwards the value to a
 * bridge requester, while gets read the profile. A BridgeResponser service's SetResp can be
 * attached through BindBridge and detached through UnbindBridge.
 */
using System.Runtime.CompilerServices;

namespace QECommon;
public class ProfileMultListenedPropUnmanaged<_ValueType, _Property>
    where _ValueType : unmanaged
{
    public class BaseClient
    {
        private readonly FuncClientUnmanaged<_ValueType, _Property>.Client m_FuncClient;
        private readonly FuncClientListenedUnmanaged<_ValueType, _Property>.Client m_FuncClientListened;
        protected BaseClient(
            ushort SetMsgID,
            ushort GetMsgID,
            ushort GetRespMsgID,
            ushort SubscribeMsgID,
            ushort UnsubscribeMsgID,
            ushort NotifyMsgID)
        {
            m_FuncClient = new(
                SetMsgID,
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
            return m_FuncClient.Get(ipc, ref value);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Set(ClientIPC ipc, in _ValueType value)
        {
            m_FuncClient.Set(ipc, in value);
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
        /// <summary>
        /// Wraps the ProfileProperty given to Register; gets read from it and each value handled by
        /// FuncClientSet is written to it.
        /// </summary>
        private readonly FuncProfile<_ValueType, _Property>.Service m_FuncProfile;
        private readonly FuncClientUnmanaged<_ValueType, _Property>.Service m_FuncClient;
        private readonly FuncClientListenedUnmanaged<_ValueType, _Property>.Service m_FuncClientListened;
        private readonly FuncBridgeSet<_ValueType, _Property>.Requester m_FuncBridgeSet;
        protected BaseService(
            ushort SetMsgID,
            ushort GetMsgID,
            ushort GetRespMsgID,
            ushort SubscribeMsgID,
            ushort UnsubscribeMsgID,
            ushort NotifyMsgID)
        {
            m_FuncProfile = new();
            m_FuncClient = new(
                SetMsgID,
                GetMsgID,
                GetRespMsgID);
            m_FuncClientListened = new(
                SubscribeMsgID,
                UnsubscribeMsgID,
                NotifyMsgID);
            m_FuncBridgeSet = new();
            // There is no DefaultValue here, so what a get returns before Register is up to
            // m_FuncProfile.
            m_FuncClient.BindSet(new(FuncClientSet));
            m_FuncClient.BindGet(new(m_FuncProfile.Get));
        }
        /// <summary>
        /// Undoes only the set and get bindings; the profile, the IPC and the bridge each need
        /// their own Unregister or UnbindBridge call.
        /// </summary>
        ~BaseService()
        {
            m_FuncClient.UnbindSet();
            m_FuncClient.UnbindGet();
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Register(
            ProfileProperty<_ValueType> prop,
            ServiceIPC ipc)
        {
            // The profile is attached ahead of the IPC helpers, and Unregister also detaches it
            // before them.
            m_FuncProfile.Register(prop);
            m_FuncClient.Register(ipc);
            m_FuncClientListened.Register(ipc);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Unregister(ServiceIPC ipc)
        {
            m_FuncProfile.Unregister();
            m_FuncClient.Unregister(ipc);
            m_FuncClientListened.Unregister(ipc);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void BindBridge(SetResp<_ValueType> bridge)
        {
            m_FuncBridgeSet.BindBridge(bridge);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UnbindBridge(SetResp<_ValueType> bridge)
        {
            m_FuncBridgeSet.UnbindBridge(bridge);
        }
        /// <summary>
        /// Subscribers come first, then the profile, then the bridge, so a bridge target is reached
        /// only after m_FuncProfile.Set has been called.
        /// </summary>
        protected void FuncClientSet(in _ValueType value)
        {
            m_FuncClientListened.Set(in value);
            m_FuncProfile.Set(in value);
            m_FuncBridgeSet.Set(in value);
        }
    }
}
