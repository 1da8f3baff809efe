/*
 * Defines a property pair for unmanaged values that combines request-based get and set with
 * subscription, backed by a profile store. The client side keeps two separate parts: one for set
 * and get on the first three message IDs, and one for subscribe, unsubscribe and notify on the
 * last three. On the service side, a set from the request part runs FuncClientSet, which passes
 * the value to the subscription part and then to the profile, while gets are answered from the
 * profile. Register attaches the profile property and gives the same IPC handle to both service
 * parts.
 */
using System;
using System.Runtime.CompilerServices;


namespace QECommon
{
    public class ProfileListenedPropUnmanaged<_ValueType, _Property> where _ValueType : unmanaged //告诉编译器 _ValueType 只能是值类型
    {

        /// <summary>
        /// Client side: Get and Set go through one part, and Subscribe and Unsubscribe through the
        /// other.
        /// </summary>
        public class BaseClient
        {
            private readonly FuncClientUnmanaged<_ValueType, _Property>.Client m_FuncClient;
            /// <summary>
            /// Subscription part, built from the last three message IDs only.
            /// </summary>
            private readonly FuncClientListenedUnmanaged<_ValueType, _Property>.Client
                m_FuncClientListened;

            protected BaseClient(UInt16 SetMsgID,
                UInt16 GetMsgID,
                UInt16 GetRespMsgID,
                UInt16 SubscribeMsgID,
                UInt16 UnsubscribeMsgID,
                UInt16 NotifyMsgID)
            {
                m_FuncClient = new FuncClientUnmanaged<_ValueType, _Property>.Client(SetMsgID, GetMsgID, GetRespMsgID);
                m_FuncClientListened =
                    new FuncClientListenedUnmanaged<_ValueType, _Property>.Client(SubscribeMsgID, UnsubscribeMsgID,
                        NotifyMsgID);
            }

            ~BaseClient()
            {
            }

            /// <summary>
            /// Goes through ipc, writes the value by reference and returns a success flag.
            /// </summary>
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

            /// <summary>
            /// Uses the subscription part, not the set/get part, and returns its result.
            /// </summary>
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

        /// <summary>
        /// Service side: a profile store, a request part and a subscription part; only the request
        /// part has bindings.
        /// </summary>
        public class BaseService
        {
            private readonly FuncProfile<_ValueType, _Property>.Service m_FuncProfile;
            private readonly FuncClientUnmanaged<_ValueType, _Property>.Service m_FuncClient;
            private readonly FuncClientListenedUnmanaged<_ValueType, _Property>.Service m_FuncClientListened;

            protected BaseService(UInt16 SetMsgID,
                UInt16 GetMsgID,
                UInt16 GetRespMsgID,
                UInt16 SubscribeMsgID,
                UInt16 UnsubscribeMsgID,
                UInt16 NotifyMsgID)
            {
                m_FuncProfile = new FuncProfile<_ValueType, _Property>.Service();
                m_FuncClient = new FuncClientUnmanaged<_ValueType, _Property>.Service(SetMsgID, GetMsgID, GetRespMsgID);
                m_FuncClientListened =
                    new FuncClientListenedUnmanaged<_ValueType, _Property>.Service(SubscribeMsgID, UnsubscribeMsgID,
                        NotifyMsgID);

                // Sets go to FuncClientSet rather than straight to the profile, so the
                // subscription part also receives each set value.
                m_FuncClient.BindSet(FuncClientSet);
                m_FuncClient.BindGet(m_FuncProfile.Get);
            }

            /// <summary>
            /// Undoes both bindings on the request part.
            /// </summary>
            ~BaseService()
            {
                m_FuncClient.UnbindSet();
                m_FuncClient.UnbindGet();
            }

            /// <summary>
            /// The profile is registered first, then the same ipc goes to the request part and to
            /// the subscription part.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ProfileProperty<_ValueType> prop, ServiceIPC ipc)
            {
                m_FuncProfile.Register(prop);
                m_FuncClient.Register(ipc);
                m_FuncClientListened.Register(ipc);
            }

            /// <summary>
            /// Same order as Register, not reversed.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                m_FuncProfile.Unregister();
                m_FuncClient.Unregister(ipc);
                m_FuncClientListened.Unregister(ipc);
            }

            /// <summary>
            /// The subscription part is told before the profile is written, the opposite of the
            /// order in ClientBufferProfilePropManaged's FuncClientBufferSet.
            /// </summary>
            protected void FuncClientSet(in _ValueType value)
            {
                m_FuncClientListened.Set(in value);
                m_FuncProfile.Set(in value);
            }
        }
    }
}
