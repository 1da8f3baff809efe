using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using QEDebug;
using QEIPC;

namespace QECommon
{
    public class FuncClientManaged<_ValueType, _Property> : ManagedProperty<_ValueType>
        where _ValueType : struct
    {
        public FuncClientManaged()
        {
        }

        public class Client
        {
            private readonly ushort m_SetMsgID;
            private readonly ushort m_GetMsgID;
            private readonly ushort m_GetRespMsgID;

            public Client(ushort setMsgID, ushort getMsgID, ushort getRespMsgID)
            {
                m_SetMsgID = setMsgID;
                m_GetMsgID = getMsgID;
                m_GetRespMsgID = getRespMsgID;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                SetData(ipc, m_SetMsgID, value);
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public bool Get(ClientIPC ipc, ref _ValueType value)
            {
                var pResp = ipc.SendMessage(new IPC_MSG(m_GetMsgID), m_GetRespMsgID, 200);
                if (pResp != IntPtr.Zero)
                {
                    value = GetData(pResp);
                    ipc.ReleaseMsg(pResp);
                    return true;
                }

                Log.Error($"Send sync message timeout! Send:{IPCMSGDebugInfo.RetrieveIDName(m_GetMsgID)} Expected:{IPCMSGDebugInfo.RetrieveIDName(m_GetRespMsgID)}.");
                return false;
            }
        }

        public class Service : IIPCService
        {
            private readonly ushort m_SetMsgID;
            private readonly ushort m_GetMsgID;
            private readonly ushort m_GetRespMsgID;

            private volatile SetResp<_ValueType> m_pSetter = null;
            private volatile GetResp<_ValueType> m_pGetter = null;

            public Service(ushort setMsgID, ushort getMsgID, ushort getRespMsgID)
            {
                m_SetMsgID = setMsgID;
                m_GetMsgID = getMsgID;
                m_GetRespMsgID = getRespMsgID;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Register(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                // register the ipc messages.
                ipc.Register(m_SetMsgID, this);
                ipc.Register(m_GetMsgID, this);
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Unregister(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                // unregister the ipc messages.
                ipc.Unregister(m_SetMsgID);
                ipc.Unregister(m_GetMsgID);
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void BindSet(SetResp<_ValueType> resp)
            {
                QE.Verify(m_pSetter == null);
                QE.Verify(resp != null);

                // hook the call-back.
                m_pSetter = resp;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void UnbindSet()
            {
                QE.Verify(m_pSetter != null);

                // unhook the call-back.
                m_pSetter = null;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void BindGet(GetResp<_ValueType> resp)
            {
                QE.Verify(m_pGetter == null);
                QE.Verify(resp != null);

                // hook the call-back.
                m_pGetter = resp;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void UnbindGet()
            {
                QE.Verify(m_pGetter != null);

                // unhook the call-back.
                m_pGetter = null;
            }

#if !QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void OnMessage(Target client, IntPtr msgBuf)
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != IntPtr.Zero);
                QE.Verify(m_pSetter != null);
                QE.Verify(m_pGetter != null);

                var msgID = (ushort)Marshal.ReadInt16(msgBuf);
                if (msgID == m_SetMsgID)
                {
                    _ValueType value = GetData(msgBuf);
                    m_pSetter(value);
                }
                else
                {
                    QE.Verify(msgID == m_GetMsgID);
                    _ValueType value = m_pGetter();
                    ReplyData(client, m_GetRespMsgID, value);
                }
            }
        }
    }

    public class FuncClientUnmanaged<_ValueType, _Property> : UnmanagedProperty<_ValueType>
        where _ValueType : unmanaged
    {
        public FuncClientUnmanaged()
        {
        }

        public class Client
        {
            private readonly ushort m_SetMsgID;
            private readonly ushort m_GetMsgID;
            private readonly ushort m_GetRespMsgID;

            public Client(ushort setMsgID, ushort getMsgID, ushort getRespMsgID)
            {
                m_SetMsgID = setMsgID;
                m_GetMsgID = getMsgID;
                m_GetRespMsgID = getRespMsgID;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                SetData(ipc, m_SetMsgID, value);
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public bool Get(ClientIPC ipc, ref _ValueType value)
            {
                var pResp = ipc.SendMessage(new IPC_MSG(m_GetMsgID), m_GetRespMsgID, 200);
                if (pResp != IntPtr.Zero)
                {
                    value = GetData(pResp);
                    ipc.ReleaseMsg(pResp);
                    return true;
                }

                Log.Error($"Send sync message timeout! Send:{IPCMSGDebugInfo.RetrieveIDName(m_GetMsgID)} Expected:{IPCMSGDebugInfo.RetrieveIDName(m_GetRespMsgID)}.");
                return false;
            }
        }

        public class Service : IIPCService
        {
            private readonly ushort m_SetMsgID;
            private readonly ushort m_GetMsgID;
            private readonly ushort m_GetRespMsgID;

            private volatile SetResp<_ValueType> m_pSetter = null;
            private volatile GetResp<_ValueType> m_pGetter = null;

            public Service(ushort setMsgID, ushort getMsgID, ushort getRespMsgID)
            {
                m_SetMsgID = setMsgID;
                m_GetMsgID = getMsgID;
                m_GetRespMsgID = getRespMsgID;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Register(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                // register the ipc messages.
                ipc.Register(m_SetMsgID, this);
                ipc.Register(m_GetMsgID, this);
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Unregister(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                // unregister the ipc messages.
                ipc.Unregister(m_SetMsgID);
                ipc.Unregister(m_GetMsgID);
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void BindSet(SetResp<_ValueType> resp)
            {
                QE.Verify(m_pSetter == null);
                QE.Verify(resp != null);

                // hook the call-back.
                m_pSetter = resp;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void UnbindSet()
            {
                QE.Verify(m_pSetter != null);

                // unhook the call-back.
                m_pSetter = null;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void BindGet(GetResp<_ValueType> resp)
            {
                QE.Verify(m_pGetter == null);
                QE.Verify(resp != null);

                // hook the call-back.
                m_pGetter = resp;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void UnbindGet()
            {
                QE.Verify(m_pGetter != null);

                // unhook the call-back.
                m_pGetter = null;
            }

#if !QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void OnMessage(Target client, IntPtr msgBuf)
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != IntPtr.Zero);
                QE.Verify(m_pSetter != null);
                QE.Verify(m_pGetter != null);

                var msgID = (ushort)Marshal.ReadInt16(msgBuf);
                if (msgID == m_SetMsgID)
                {
                    _ValueType value = GetData(msgBuf);
                    m_pSetter(value);
                }
                else
                {
                    QE.Verify(msgID == m_GetMsgID);
                    _ValueType value = m_pGetter();
                    ReplyData(client, m_GetRespMsgID, value);
                }
            }
        }
    }

    public class FuncClientWManaged<_ValueType, _Property> : ManagedProperty<_ValueType>
        where _ValueType : struct
    {
        public FuncClientWManaged()
        {
        }

        public class Client
        {
            private readonly ushort m_SetMsgID;

            public Client(ushort setMsgID)
            {
                m_SetMsgID = setMsgID;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                SetData(ipc, m_SetMsgID, value);
            }
        }

        public class Service : IIPCService
        {
            private readonly ushort m_SetMsgID;

            private volatile SetResp<_ValueType> m_pSetter = null;

            public Service(ushort setMsgID)
            {
                m_SetMsgID = setMsgID;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Register(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                // register the ipc messages.
                ipc.Register(m_SetMsgID, this);
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Unregister(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                // unregister the ipc messages.
                ipc.Unregister(m_SetMsgID);
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void BindSet(SetResp<_ValueType> resp)
            {
                QE.Verify(m_pSetter == null);
                QE.Verify(resp != null);

                // hook the call-back.
                m_pSetter = resp;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void UnbindSet()
            {
                QE.Verify(m_pSetter != null);

                // unhook the call-back.
                m_pSetter = null;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Set(in _ValueType value)
            {
                QE.Verify(m_pSetter != null);

                m_pSetter(value);
            }

#if !QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void OnMessage(Target client, IntPtr msgBuf)
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != IntPtr.Zero);
                QE.Verify(m_pSetter != null);

                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_SetMsgID);

                _ValueType value = GetData(msgBuf);
                m_pSetter(value);
            }
        }
    }

    public class FuncClientWUnmanaged<_ValueType, _Property> : UnmanagedProperty<_ValueType>
        where _ValueType : unmanaged
    {
        public FuncClientWUnmanaged()
        {
        }

        public class Client
        {
            private readonly ushort m_SetMsgID;

            public Client(ushort setMsgID)
            {
                m_SetMsgID = setMsgID;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                SetData(ipc, m_SetMsgID, value);
            }
        }

        public class Service : IIPCService
        {
            private readonly ushort m_SetMsgID;

            private volatile SetResp<_ValueType> m_pSetter = null;

            public Service(ushort setMsgID)
            {
                m_SetMsgID = setMsgID;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Register(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                // register the ipc messages.
                ipc.Register(m_SetMsgID, this);
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Unregister(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                // unregister the ipc messages.
                ipc.Unregister(m_SetMsgID);
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void BindSet(SetResp<_ValueType> resp)
            {
                QE.Verify(m_pSetter == null);
                QE.Verify(resp != null);

                // hook the call-back.
                m_pSetter = resp;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void UnbindSet()
            {
                QE.Verify(m_pSetter != null);

                // unhook the call-back.
                m_pSetter = null;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Set(in _ValueType value)
            {
                QE.Verify(m_pSetter != null);

                m_pSetter(value);
            }

#if !QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void OnMessage(Target client, IntPtr msgBuf)
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != IntPtr.Zero);
                QE.Verify(m_pSetter != null);

                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_SetMsgID);

                _ValueType value = GetData(msgBuf);
                m_pSetter(value);
            }
        }
    }

    public class FuncClientRManaged<_ValueType, _Property> : ManagedProperty<_ValueType>
        where _ValueType : struct
    {
        public FuncClientRManaged()
        {
        }

        public class Client
        {
            private readonly ushort m_GetMsgID;
            private readonly ushort m_GetRespMsgID;

            public Client(ushort getMsgID, ushort getRespMsgID)
            {
                m_GetMsgID = getMsgID;
                m_GetRespMsgID = getRespMsgID;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public bool Get(ClientIPC ipc, ref _ValueType value)
            {
                var pResp = ipc.SendMessage(new IPC_MSG(m_GetMsgID), m_GetRespMsgID, 200);
                if (pResp != IntPtr.Zero)
                {
                    value = GetData(pResp);
                    ipc.ReleaseMsg(pResp);
                    return true;
                }

                Log.Error($"Send sync message timeout! Send:{IPCMSGDebugInfo.RetrieveIDName(m_GetMsgID)} Expected:{IPCMSGDebugInfo.RetrieveIDName(m_GetRespMsgID)}.");
                return false;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public bool GetByTimeout(ClientIPC ipc, ref _ValueType value, uint timeout)
            {
                var pResp = ipc.SendMessage(new IPC_MSG(m_GetMsgID), m_GetRespMsgID, timeout);
                if (pResp != IntPtr.Zero)
                {
                    value = GetData(pResp);
                    ipc.ReleaseMsg(pResp);
                    return true;
                }

                Log.Error($"Send sync message timeout! Send:{IPCMSGDebugInfo.RetrieveIDName(m_GetMsgID)} Expected:{IPCMSGDebugInfo.RetrieveIDName(m_GetRespMsgID)}.");
                return false;
            }
        }

        public class Service : IIPCService
        {
            private readonly ushort m_GetMsgID;
            private readonly ushort m_GetRespMsgID;

            private volatile GetResp<_ValueType> m_pGetter = null;

            public Service(ushort getMsgID, ushort getRespMsgID)
            {
                m_GetMsgID = getMsgID;
                m_GetRespMsgID = getRespMsgID;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Register(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                // register the ipc messages.
                ipc.Register(m_GetMsgID, this);
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void Unregister(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                // unregister the ipc messages.
                ipc.Unregister(m_GetMsgID);
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void BindGet(GetResp<_ValueType> resp)
            {
                QE.Verify(m_pGetter == null);
                QE.Verify(resp != null);

                // hook the call-back.
                m_pGetter = resp;
            }

#if QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void UnbindGet()
            {
                QE.Verify(m_pGetter != null);

                // unhook the call-back.
                m_pGetter = null;
            }

#if !QE_PLATFORM_WINDOWS
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
#endif
            public void OnMessage(Target client, IntPtr msgBuf)
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != IntPtr.Zero);
                QE.Verify(m_pGetter != null);

                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_GetMsgID);
                _ValueType value = m_pGetter();
                ReplyData(client, m_GetRespMsgID, value);
            }
        }
    }
}
