/*
 * Pairs a read-only client with a service that owns a struct-typed value. The client can only
 * fetch the value, with or without a timeout, through a read helper built from the two message
 * IDs. The service keeps the value in a buffer seeded with DefaultValue and answers reads from it.
 * It changes the value through Notify, whose FuncServiceN set handler is the buffer's Set. No
 * subscription messages exist here, so clients see a change only by reading again.
 */
using System.Runtime.CompilerServices;

namespace QECommon;
public class ClientRPropManaged<_ValueType, _Property>
    where _ValueType : struct
{
    public class BaseClient
    {
        private readonly FuncClientRManaged<_ValueType, _Property>.Client m_FuncClientR;
        protected BaseClient(
            ushort GetMsgID,
            ushort GetRespMsgID)
        {
            m_FuncClientR = new(
                GetMsgID,
                GetRespMsgID);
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
    }
    public class BaseService
    {
        private readonly FuncClientRManaged<_ValueType, _Property>.Service m_FuncClientR;
        private readonly FuncServiceN<_ValueType, _Property>.Service m_FuncServiceN;
        private readonly FuncBuffer<_ValueType, _Property>.Buffer m_FuncBuffer;
        protected BaseService(
            ushort GetMsgID,
            ushort GetRespMsgID,
            _ValueType DefaultValue)
        {
            m_FuncClientR = new(
                GetMsgID,
                GetRespMsgID);
            m_FuncServiceN = new();
            m_FuncBuffer = new(
                DefaultValue);
            // The buffer's Set becomes FuncServiceN's handler; this is how Notify's value reaches
            // the buffer.
            m_FuncServiceN.BindSet(new(m_FuncBuffer.Set));
            m_FuncClientR.BindGet(new(m_FuncBuffer.Get));
        }
        /// <summary>
        /// Undoes both constructor bindings but leaves the IPC registration in place.
        /// </summary>
        ~BaseService()
        {
            m_FuncServiceN.UnbindSet();
            m_FuncClientR.UnbindGet();
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Register(ServiceIPC ipc)
        {
            // Only the read helper is attached to IPC; FuncServiceN is never registered.
            m_FuncClientR.Register(ipc);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Unregister(ServiceIPC ipc)
        {
            m_FuncClientR.Unregister(ipc);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Notify(in _ValueType value)
        {
            m_FuncServiceN.Notify(in value);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public _ValueType Get()
        {
            return m_FuncBuffer.Get();
        }
    }
}
