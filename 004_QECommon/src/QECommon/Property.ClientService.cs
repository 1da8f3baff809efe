/*
 * Pairs client and service halves that carry one property value or command over IPC by message ID.
 * In the first regions the client sends: the service registers itself with a ServiceIPC under a
 * message ID and answers through a bound delegate. In the last region the direction flips: the
 * service holds a ServiceIPC and pushes commands or values, while the client registers with its
 * ClientIPC and runs a bound handler. Each receiving half follows the same order: construct with
 * IDs, Register, bind one delegate, handle OnMessage, unbind, Unregister. Values are encoded and
 * decoded by the GetData, SetData and ReplyData helpers inherited from the outer class's base, and
 * _Property makes each property its own closed generic type even when value types match.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using QEDebug;
using QEIPC;

namespace QECommon    // QuantumCommon
{
    #region Method without property

    #region Client(Get Property) & Service(Bind Getter)

    /// <summary>
    /// Synchronous get of an unmanaged value: the client asks with m_GetMsgID and blocks for
    /// m_GetRespMsgID, and the service answers by calling its bound getter and replying with the
    /// result.
    /// </summary>
    public class FuncClientRUnmanaged<_ValueType, _Property> : UnmanagedProperty<_ValueType> where _ValueType : unmanaged
    {
        public class Client
        {
            /// <summary>
            /// Request ID sent by the client; the service registers under the same value, so both
            /// sides must be constructed with matching IDs.
            /// </summary>
            private readonly ushort m_GetMsgID;
            /// <summary>
            /// ID of the reply; SendMessage waits for a message with this ID, and the service's
            /// ReplyData tags its answer with it.
            /// </summary>
            private readonly ushort m_GetRespMsgID;

            public Client(ushort getMsgID, ushort getRespMsgID)
            {
                m_GetMsgID      = getMsgID;
                m_GetRespMsgID  = getRespMsgID;
            }

            /// <summary>
            /// Blocks with a fixed timeout of 200. On a response, value is overwritten and true is
            /// returned; otherwise value keeps what the caller passed in, an error is logged and
            /// false is returned.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Get(ClientIPC ipc, [NotNull] ref _ValueType value)
            {
                IntPtr pResp = ipc.SendMessage(new IPC_MSG((uint)m_GetMsgID), (uint)m_GetRespMsgID, 200);

                if (pResp != IntPtr.Zero)
                {
                    // The value is read out of the response buffer before ReleaseMsg hands that
                    // buffer back, so this order must stay.
                    value = GetData(pResp);
                    ipc.ReleaseMsg(pResp);

                    return true;
                }

                // A zero pointer from SendMessage is the only failure path, logged with readable
                // names of the sent and expected IDs.
                Log.Error($"Send sync message timeout! " +
                          $"Send:{IPCMSGDebugInfo.RetrieveIDName(m_GetMsgID)} " +
                          $"Expected:{IPCMSGDebugInfo.RetrieveIDName(m_GetRespMsgID)}.");

                return false;
            }

            /// <summary>
            /// Same as Get except the caller chooses the wait, which is passed unchanged to
            /// SendMessage; for example, a timeout of 1000 waits 1000 instead of 200.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool GetByTimeout(ClientIPC ipc, [NotNull] ref _ValueType value, uint timeout)
            {
                IntPtr pResp = ipc.SendMessage(new IPC_MSG((uint)m_GetMsgID), (uint)m_GetRespMsgID, timeout);

                if (pResp != IntPtr.Zero)
                {
                    value = GetData(pResp);
                    ipc.ReleaseMsg(pResp);

                    return true;
                }

                Log.Error($"Send sync message timeout! " +
                          $"Send:{IPCMSGDebugInfo.RetrieveIDName(m_GetMsgID)} " +
                          $"Expected:{IPCMSGDebugInfo.RetrieveIDName(m_GetRespMsgID)}.");

                return false;
            }
        }

        public class Service : IIPCService
        {
            private readonly ushort m_GetMsgID;
            private readonly ushort m_GetRespMsgID;

            /// <summary>
            /// Bound getter; volatile so a bind or unbind written on one thread is seen by
            /// OnMessage reading it on another.
            /// </summary>
            private volatile GetResp<_ValueType>? m_pGetter;

            public Service(ushort getMsgID, ushort getRespMsgID)
            {
                m_GetMsgID      = getMsgID;
                m_GetRespMsgID  = getRespMsgID;
            }

            /// <summary>
            /// Registers this object only for requests carrying m_GetMsgID; the response ID is
            /// never registered and is used only when replying.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register([NotNull] ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                ipc.Register(m_GetMsgID, this);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister([NotNull] ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                ipc.Unregister(m_GetMsgID);
            }

            /// <summary>
            /// One getter at a time: binding over an existing one fails the check, so call
            /// UnbindGet first to replace it.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindGet([NotNull] GetResp<_ValueType> resp)
            {
                QE.Verify(m_pGetter == null);
                QE.Verify(resp != null);

                m_pGetter = resp;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindGet()
            {
                QE.Verify(m_pGetter != null);

                m_pGetter = null;
            }

            /// <summary>
            /// Interface implement of IIPCService, you
            /// should call it normally!
            /// </summary>
            public void OnMessage(Target client, IntPtr msgBuf)
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != IntPtr.Zero);

                // Snapshot the volatile field once so the check and the call use the same delegate
                // even if UnbindGet runs in between; the getter's result is then sent back to this
                // client tagged with m_GetRespMsgID.
                GetResp<_ValueType>? pGetter = m_pGetter;
                QE.Verify(pGetter != null);
                // The first two bytes of the buffer hold the message ID; reading them as Int16 and
                // casting back to ushort keeps IDs above 32767 intact, e.g. 0xFFFF reads as -1 and
                // casts back to 65535.
                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_GetMsgID); // check msg id

                // read resp data
                _ValueType resp = pGetter();

                // Reply
                ReplyData(client, m_GetRespMsgID, in resp);
            }
        }
    }

    #endregion

    #region Client(Invoke Command) & Service(Bind Command Executor)

    /// <summary>
    /// Fire-and-forget command with no value: the client sends m_CommandMsgID through
    /// BaseCommand.Execute, and the service runs its bound ExecuteResp when that message arrives.
    /// </summary>
    public class FuncClientC<_Property> : BaseCommand
    {
        public class Client
        {
            private readonly ushort m_CommandMsgID;

            public Client(ushort commandMsgID)
            {
                m_CommandMsgID = commandMsgID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Execute(ClientIPC ipc)
            {
                // Execute returns void, so no result or acknowledgement reaches the caller from
                // here.
                BaseCommand.Execute(ipc, m_CommandMsgID);
            }
        }

        public class Service : IIPCService
        {
            private readonly ushort   m_SetMsgID;
            /// <summary>
            /// Bound command handler, used by both OnMessage and Refresh; volatile as with the
            /// getter above.
            /// </summary>
            private volatile ExecuteResp? m_pExecutor;

            public Service(ushort setMsgID)
            {
                m_SetMsgID = setMsgID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register([NotNull] ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                ipc.Register(m_SetMsgID, this);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister([NotNull] ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                ipc.Unregister(m_SetMsgID);
            }

            /// <summary>
            /// One executor at a time, as with BindGet; unbind before binding a new one.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindExecute([NotNull] ExecuteResp resp)
            {
                QE.Verify(m_pExecutor == null);
                QE.Verify(resp != null);

                m_pExecutor = resp;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindExecute()
            {
                QE.Verify(m_pExecutor != null);

                m_pExecutor = null;
            }

            /// <summary>
            /// This is extended for user to update service.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Refresh()
            {
                // Runs the executor locally without any IPC message, so the service side can
                // trigger the same action a client command would.
                QE.Verify(m_pExecutor != null);

                m_pExecutor.Invoke();
            }

            /// <summary>
            /// Interface implement of IIPCService, you
            /// should call it normally!
            /// </summary>
            public void OnMessage(Target client, IntPtr msgBuf)
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != IntPtr.Zero);

                // Local copy of the handler, then an ID check on the first two bytes; nothing else
                // in the buffer is read, since the command carries no data.
                ExecuteResp? pExecutor = m_pExecutor;
                QE.Verify(pExecutor != null);
                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_SetMsgID); // check msg id

                pExecutor.Invoke();
            }
        }
    }

    #endregion

    #endregion

    #region Method with property

    #region Client(Set Property) & Service(Bind Setter)

    /// <summary>
    /// Fire-and-forget set of a struct value: the client encodes the value into a message with
    /// m_SetMsgID via SetData, and the service decodes it with GetData and passes it to its bound
    /// setter.
    /// </summary>
    public class FuncClientCPManaged<_ValueType, _Property> : ManagedProperty<_ValueType> where _ValueType : struct
    {
        public class Client
        {
            private readonly ushort m_SetMsgID;

            public Client(ushort setMsgID)
            {
                m_SetMsgID = setMsgID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                // The in modifier passes the struct by read-only reference, so large structs are
                // not copied for the call.
                SetData(ipc, m_SetMsgID, in value);
            }
        }

        public class Service : IIPCService
        {
            private readonly ushort m_SetMsgID;
            /// <summary>
            /// Setter that receives each decoded value; bound once and unbound before rebinding.
            /// </summary>
            private volatile SetResp<_ValueType>? m_pSetter;

            public Service(ushort setMsgID)
            {
                m_SetMsgID = setMsgID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register([NotNull] ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                ipc.Register(m_SetMsgID,this);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister([NotNull] ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                ipc.Unregister(m_SetMsgID);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindSet([NotNull] SetResp<_ValueType> resp)
            {
                QE.Verify(m_pSetter == null);
                QE.Verify(resp != null);

                m_pSetter = resp;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindSet()
            {
                QE.Verify(m_pSetter != null);

                m_pSetter = null;
            }

            /// <summary>
            /// Interface implement of IIPCService, you
            /// should call it normally!
            /// </summary>
            public void OnMessage(Target client, IntPtr msgBuf)
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != IntPtr.Zero);

                QE.Verify(m_pSetter != null);
                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_SetMsgID); // check msg id

                SetResp<_ValueType> pSetter = m_pSetter;
                // GetData decodes the value from the received buffer, whose layout is set by
                // SetData on the sending side.
                _ValueType value = GetData(msgBuf);

                pSetter(in value);
            }
        }
    }

    /// <summary>
    /// Unmanaged twin of FuncClientCPManaged with the same flow; only the base class, and so how
    /// the value is encoded, differs.
    /// </summary>
    public class FuncClientCPUnmanaged<_ValueType, _Property> : UnmanagedProperty<_ValueType> where _ValueType : unmanaged
    {
        public class Client
        {
            private readonly ushort m_SetMsgID;

            public Client(ushort setMsgID)
            {
                m_SetMsgID = setMsgID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                SetData(ipc, m_SetMsgID, in value);
            }
        }
        public class Service : IIPCService
        {
            private readonly ushort m_SetMsgID;
            private volatile SetResp<_ValueType>? m_pSetter;

            public Service(ushort setMsgID)
            {
                m_SetMsgID = setMsgID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register([NotNull] ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                ipc.Register(m_SetMsgID, this);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister([NotNull] ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                ipc.Unregister(m_SetMsgID);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindSet([NotNull] SetResp<_ValueType> resp)
            {
                QE.Verify(m_pSetter == null);
                QE.Verify(resp != null);

                m_pSetter = resp;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindSet()
            {
                QE.Verify(m_pSetter != null);

                m_pSetter = null;
            }

            /// <summary>
            /// Interface implement of IIPCService, you
            /// should call it normally!
            /// </summary>
            public void OnMessage(Target client, IntPtr msgBuf)
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != IntPtr.Zero);

                QE.Verify(m_pSetter != null);
                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_SetMsgID); // check msg id

                SetResp<_ValueType> pSetter = m_pSetter;
                _ValueType value = GetData(msgBuf);

                pSetter(in value);
            }
        }
    }

    #endregion

    #region Service(Set Property) & Client(Bind Getter)

    /// <summary>
    /// Holds an in-process IPropService and forwards Set and Get to its OnSet and OnGet; no IPC
    /// message is involved.
    /// </summary>
    public class FuncService<_ValueType, _Property>
    {
        public class Service
        {
            private volatile IPropService<_Property, _ValueType>? m_pService;

            /// <summary>
            /// Finalizer check that Unregister ran before the object became unreachable, catching
            /// services left registered.
            /// </summary>
            ~Service()
            {
                QE.Verify(m_pService == null);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register([NotNull] IPropService<_Property, _ValueType> pService)
            {
                QE.Verify(pService != null);
                // Only one IPropService at a time; Unregister first to swap it.
                QE.Verify(m_pService == null);

                m_pService = pService;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                // Unconditional, so calling it twice or without a prior Register passes without a
                // check.
                m_pService = null;
            }

            public void Set(in _ValueType value)
            {
                QE.Verify(m_pService != null);

                m_pService.OnSet(in value);
            }

            /// <summary>
            /// Returns whatever OnGet produces; calling before Register fails the check.
            /// </summary>
            public _ValueType Get()
            {
                QE.Verify(m_pService != null);

                return m_pService.OnGet();
            }
        }
    }

    /// <summary>
    /// Reverse-direction command: the service sends m_CommandMsgID through its stored ServiceIPC,
    /// and the client, registered on its ClientIPC, runs the bound executor when the message
    /// arrives.
    /// </summary>
    public class FuncServiceC<_Property>  : BaseCommand
    {
        public class Client : IIPCClient
        {
            private readonly ushort m_CommandMsgID;
            private volatile ExecuteResp? m_pExecutor;

            public Client(ushort commandMsgID)
            {
                m_CommandMsgID = commandMsgID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register([NotNull] ClientIPC ipc)
            {
                QE.Verify(ipc != null);

                // Registers with the client-side IPC so that messages with this ID sent by the
                // service reach OnMessage.
                ipc.Register(m_CommandMsgID,this);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister([NotNull] ClientIPC ipc)
            {
                QE.Verify(ipc != null);

                ipc.Unregister(m_CommandMsgID);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindExecute([NotNull] ExecuteResp resp)
            {
                QE.Verify(m_pExecutor == null);
                QE.Verify(resp != null);

                m_pExecutor = resp;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindExecute()
            {
                QE.Verify(m_pExecutor != null);

                m_pExecutor = null;
            }

            /// <summary>
            /// Interface implement of IIPCClient, you
            /// should call it normally!
            /// </summary>
            public void OnMessage(IntPtr msgBuf)
            {
                QE.Verify(msgBuf != IntPtr.Zero);

                // Snapshot, then ID check, as in the forward command; the IIPCClient callback
                // receives only the buffer, so there is no sender to reply to.
                ExecuteResp? pExecutor = m_pExecutor;
                QE.Verify(pExecutor != null);
                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_CommandMsgID); // check msg id

                pExecutor();
            }
        }

        public class Service
        {
            private readonly ushort m_CommandMsgID;
            /// <summary>
            /// IPC used for sending; set by Register and cleared by Unregister, and the finalizer
            /// checks that it was cleared.
            /// </summary>
            private ServiceIPC?     m_pIPC;

            public Service(ushort commandMsgID)
            {
                m_CommandMsgID = commandMsgID;
            }

            ~Service()
            {
                QE.Verify(m_pIPC == null);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register([NotNull] ServiceIPC ipc)
            {
                // Rejects a second Register without an Unregister in between.
                QE.Verify(m_pIPC == null);

                m_pIPC = ipc;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                m_pIPC = null;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Execute()
            {
                QE.Verify(m_pIPC != null);

                // Same BaseCommand.Execute path the forward client uses, here given the ServiceIPC
                // instead of a ClientIPC.
                BaseCommand.Execute(m_pIPC, m_CommandMsgID);
            }
        }
    }

    /// <summary>
    /// Reverse-direction set: the service pushes a value with SetData over its ServiceIPC, and a
    /// client registered for m_SetMsgID decodes it and calls its bound setter.
    /// </summary>
    public class FuncServiceCPManaged<_ValueType, _Property> : ManagedProperty<_ValueType> where _ValueType : struct
    {
        public class Client : IIPCClient
        {
            private readonly ushort m_SetMsgID;
            private volatile SetResp<_ValueType>? m_pSetter;

            public Client(ushort setMsgID)
            {
                m_SetMsgID = setMsgID;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register([NotNull] ClientIPC ipc)
            {
                QE.Verify(ipc != null);

                ipc.Register(m_SetMsgID, this);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister([NotNull] ClientIPC ipc)
            {
                QE.Verify(ipc != null);

                ipc.Unregister(m_SetMsgID);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void BindSet([NotNull] SetResp<_ValueType> resp)
            {
                QE.Verify(m_pSetter == null);
                QE.Verify(resp != null);

                m_pSetter = resp;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UnbindSet()
            {
                QE.Verify(m_pSetter != null);

                m_pSetter = null;
            }

            /// <summary>
            /// Interface implement of IIPCClient, you
            /// should call it normally!
            /// </summary>
            public void OnMessage(IntPtr msgBuf)
            {
                QE.Verify(msgBuf != IntPtr.Zero);

                QE.Verify(m_pSetter != null);
                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_SetMsgID); // check msg id

                SetResp<_ValueType> pSetter = m_pSetter;
                // Decode and hand off exactly as the forward setter service does.
                _ValueType value = GetData(msgBuf);

                pSetter(in value);
            }
        }

        public class Service
        {
            private readonly ushort   m_SetMsgID;
            /// <summary>
            /// Sending IPC, null until Register; Set requires it, and the finalizer expects it to
            /// be null again.
            /// </summary>
            private ServiceIPC? m_pIPC;

            public Service(ushort setMsgID)
            {
                m_SetMsgID = setMsgID;
            }

            ~Service()
            {
                QE.Verify(m_pIPC == null);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register([NotNull] ServiceIPC ipc)
            {
                QE.Verify(m_pIPC == null);

                m_pIPC = ipc;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                m_pIPC = null;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(in _ValueType value)
            {
                // Calling Set before Register or after Unregister fails this check.
                QE.Verify(m_pIPC != null);

                SetData(m_pIPC, m_SetMsgID, in value);
            }
        }
    }

    #endregion

    #endregion
}
