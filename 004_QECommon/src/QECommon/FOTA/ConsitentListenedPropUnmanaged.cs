/*
 * Same client and service pairing as the managed variant, but for unmanaged value types and built
 * on FuncConsistentUnmanaged. The client side stores whatever its consistency channel delivers in
 * a buffer seeded with defaultValue and reads it back in Get. The service side routes delivered
 * values into a listener whose ExecuteResp is attached by Bind. Each constructor calls BindSet
 * only after both helpers exist, and each finalizer undoes it with UnbindSet.
 */
using System.Runtime.CompilerServices;

namespace QECommon.FOTA
{
    public class ConsitentListenedPropUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
    {
        public class BaseClient
        {
            private readonly FuncConsistentUnmanaged<_ValueType, _Property>.Client m_FuncConsistent;
            private readonly FuncBuffer<_ValueType, _Property>.Buffer m_FuncBuffer;

            protected BaseClient(ushort SetMsgID, _ValueType defaultValue)
            {
                m_FuncConsistent = new FuncConsistentUnmanaged<_ValueType, _Property>.Client(SetMsgID);
                m_FuncBuffer = new FuncBuffer<_ValueType, _Property>.Buffer(defaultValue);

                // Ties incoming values to the private buffer; without this binding, Get would keep
                // returning defaultValue.
                m_FuncConsistent.BindSet(m_FuncBuffer.Set);
            }

            /// <summary>
            /// Runs only when the garbage collector finalizes the object, so unbinding is not tied
            /// to any Unregister call.
            /// </summary>
            ~BaseClient()
            {
                m_FuncConsistent.UnbindSet();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                m_FuncConsistent.Set(ipc, value);
            }

            // 功能：此过程应与属性对应的IPC主链接域绑定的回调函数内调用，仅发送请求
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register()
            {
                m_FuncConsistent.Register();
            }

            // 功能：需在节点退出前调用此函数，仅发送请求
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                m_FuncConsistent.Unregister();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public _ValueType Get()
            {
                return m_FuncBuffer.Get();
            }
        }
        public class BaseService
        {
            private readonly FuncConsistentUnmanaged<_ValueType, _Property>.Service m_FuncConsistent;
            private readonly FuncLocalListenedCP<_ValueType, _Property>.Listener m_FuncLocalListenedCP;

            protected BaseService(ushort SetMsgID)
            {
                m_FuncConsistent = new FuncConsistentUnmanaged<_ValueType, _Property>.Service(SetMsgID);
                m_FuncLocalListenedCP = new FuncLocalListenedCP<_ValueType, _Property>.Listener();
                // Values set through the service channel go to the listener; until Bind supplies
                // an ExecuteResp, this class gives the listener no handler.
                m_FuncConsistent.BindSet(m_FuncLocalListenedCP.Set);
            }

            ~BaseService()
            {
                m_FuncConsistent.UnbindSet();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ServiceIPC ipc) // 在主入口节点@必须调用
            {
                m_FuncConsistent.Register(ipc);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                m_FuncConsistent.Unregister(ipc);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Bind(ExecuteResp<_ValueType> resp)
            {
                m_FuncLocalListenedCP.Bind(resp);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unbind()
            {
                m_FuncLocalListenedCP.Unbind();
            }
        }
    }
}
