/*
 * Exposes one value property over IPC in two halves. BaseClient pairs a get requester with a
 * subscription client, so a caller can fetch the value with Get or GetByTimeout, or attach an
 * IPropListened listener through Subscribe. BaseService owns four parts: a get service and a
 * subscription service on the IPC side, a local buffer seeded with DefaultValue, and a bridge
 * responser. A value that arrives through the bridge goes first to the subscription service and
 * then into the buffer. Remote gets are answered from that same buffer.
 */
using System;
using System.Runtime.CompilerServices;

namespace QECommon
{
    /// <summary>
    /// The struct constraint applies to every part built below, and each part takes the same two
    /// type arguments.
    /// </summary>
    public class BridgeMultListenedPropManaged<_ValueType, _Property> where _ValueType : struct
    {
        public BridgeMultListenedPropManaged()
        {

        }

        public class BaseClient
        {
            private readonly FuncClientRManaged<_ValueType, _Property>.Client m_FuncClientR;
            private readonly FuncClientListenedManaged<_ValueType, _Property>.Client m_FuncClientListened;

            /// <summary>
            /// The five IDs are split between two objects: the first two go to the get path, and
            /// the last three go to the subscription path.
            /// </summary>
            protected BaseClient(ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID)
            {
                m_FuncClientR = new FuncClientRManaged<_ValueType, _Property>.Client(GetMsgID, GetRespMsgID);
                m_FuncClientListened = new FuncClientListenedManaged<_ValueType, _Property>.Client(SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
            }

            ~BaseClient()
            {

            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Get(ClientIPC ipc, ref _ValueType value)
            {
                // The value is passed by ref so that the get requester can write the fetched value
                // into the caller's variable.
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
                // Unsubscribe takes only the IPC, not the listener.
                m_FuncClientListened.Unsubscribe(ipc);
            }
        }

        public class BaseService
        {
            private readonly FuncClientRManaged<_ValueType, _Property>.Service m_FuncClientR;
            private readonly FuncClientListenedManaged<_ValueType, _Property>.Service m_FuncClientListened;
            /// <summary>
            /// The buffer is the service's only copy of the value, and both the local Get and the
            /// remote get handler read it.
            /// </summary>
            private readonly FuncBuffer<_ValueType, _Property>.Buffer m_FuncBuffer;
            private readonly FuncBridgeSet<_ValueType, _Property>.Responser m_FuncBridgeSet;

            protected BaseService(ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID, ushort NotifyMsgID, _ValueType DefaultValue)
            {
                m_FuncClientR = new FuncClientRManaged<_ValueType, _Property>.Service(GetMsgID, GetRespMsgID);
                m_FuncClientListened = new FuncClientListenedManaged<_ValueType, _Property>.Service(SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
                // The buffer must exist before the get handler is bound below, because building a
                // delegate from m_FuncBuffer.Get while the field is null throws
                // NullReferenceException.
                m_FuncBuffer = new FuncBuffer<_ValueType, _Property>.Buffer(DefaultValue);

                m_FuncBridgeSet = new FuncBridgeSet<_ValueType, _Property>.Responser();

                // The responser's set handler is this class's own FuncBridgeSetSet, so every
                // bridged value runs the two-step update at the end of the class.
                m_FuncBridgeSet.BindSet(new SetResp<_ValueType>(FuncBridgeSetSet));
                m_FuncClientR.BindGet(new GetResp<_ValueType>(m_FuncBuffer.Get));
            }

            ~BaseService()
            {
                // The finalizer detaches both handlers only when the garbage collector finalizes
                // the object, and it does not call Unregister, so the IPC side is detached only
                // through an explicit Unregister.
                m_FuncBridgeSet.UnbindSet();
                m_FuncClientR.UnbindGet();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc)
            {
                // Both the get handler and the subscription handler are attached to the same
                // ServiceIPC.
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
                // This local read needs no IPC. It returns what the buffer holds, and the buffer
                // starts from DefaultValue.
                return m_FuncBuffer.Get();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public SetResp<_ValueType> GetBridge()
            {
                // The returned SetResp is the delegate type that BindBridge on the requester
                // service accepts, so the two services can be joined.
                return m_FuncBridgeSet.GetBridge();
            }

            protected void FuncBridgeSetSet(in _ValueType value)
            {
                // The subscription service receives the value before the buffer does. Once both
                // calls return, they hold the same value.
                m_FuncClientListened.Set(in value);
                m_FuncBuffer.Set(in value);
            }
        }
    }
}
