/*
 * Carries writes of one value from IPC clients into a bridge. BaseClient sends a value with Set
 * over a ClientIPC using one message ID. In BaseService, the write service's set handler is bound
 * to a bridge requester, and BindBridge attaches the SetResp delegate that the requester works
 * with. One such delegate is the one GetBridge returns on a bridged multi-listened property
 * service. Register attaches the write service to a ServiceIPC.
 */
using System.Runtime.CompilerServices;

namespace QECommon
{
    public class BridgeRequesterManaged<_ValueType, _Property> where _ValueType : struct
    {
        public BridgeRequesterManaged()
        {

        }

        public class BaseClient
        {
            private readonly FuncClientWManaged<_ValueType, _Property>.Client m_FuncClientW;

            protected BaseClient(ushort SetMsgID)
            {
                // The client needs only the single set ID.
                m_FuncClientW = new FuncClientWManaged<_ValueType, _Property>.Client(SetMsgID);
            }

            ~BaseClient()
            {

            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                m_FuncClientW.Set(ipc, in value);
            }

        }

        public class BaseService
        {
            private readonly FuncClientWManaged<_ValueType, _Property>.Service m_FuncClientW;
            private readonly FuncBridgeSet<_ValueType, _Property>.Requester m_FuncBridgeSet;

            protected BaseService(ushort SetMsgID)
            {
                m_FuncClientW = new FuncClientWManaged<_ValueType, _Property>.Service(SetMsgID);
                m_FuncBridgeSet = new FuncBridgeSet<_ValueType, _Property>.Requester();

                // The requester is created first because a delegate cannot be built from
                // m_FuncBridgeSet.Set while the field is null.
                m_FuncClientW.BindSet(new SetResp<_ValueType>(m_FuncBridgeSet.Set));
            }

            ~BaseService()
            {
                // The finalizer removes only the write service's handler. A bridge attached with
                // BindBridge is removed only through UnbindBridge.
                m_FuncClientW.UnbindSet();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value)
            {
                // This local Set goes to the write service without an IPC argument.
                m_FuncClientW.Set(in value);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc)
            {
                m_FuncClientW.Register(ipc);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                m_FuncClientW.Unregister(ipc);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindBridge(SetResp<_ValueType> bridge)
            {
                // The bridge delegate is attached to the requester, which is the write service's
                // bound set target.
                m_FuncBridgeSet.BindBridge(bridge);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindBridge(SetResp<_ValueType> bridge)
            {
                // The delegate to detach is passed in, so give one equal to the one bound earlier.
                m_FuncBridgeSet.UnbindBridge(bridge);
            }
        }
    }
}
