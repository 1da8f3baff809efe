/*
 * Lets a service notify subscribed clients over IPC, either of a bare command or of a changed
 * value, and also offers direct in-process listeners with no IPC. Each Client/Service pair is
 * built from the same three message IDs. A Client registers a handler for the notify ID, then
 * creates a consistent message carrying the subscribe ID. The Service hands subscribe and
 * unsubscribe messages to its Subscriber, and on Execute or Set gives the Subscriber a callback
 * that sends the notify message to a client. Clients must call Unsubscribe before they are
 * collected, because their finalizers check that both subscription fields are null.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using QEDebug;
using QEIPC;


namespace QECommon
{
    /// <summary>
    /// Variant for a command without a value. Client and Service must be constructed with the same
    /// three IDs, or notifications and subscription requests will not reach the other side's
    /// handlers.
    /// </summary>
    public class FuncClientListenedC<
        _Property> : BaseCommand
    {
        public class Client : IIPCClient
        {
            /// <summary>
            /// These IDs are compared with the first 16 bits of incoming buffers and used to build
            /// outgoing messages; a mismatch with the Service trips the Verify in OnMessage.
            /// </summary>
            readonly private ushort m_SubscribeMsgID;
            readonly private ushort m_UnsubscribeMsgID;
            readonly private ushort m_NotifyMsgID;


            /// <summary>
            /// Serves as the subscribed flag: non-null only from a successful Subscribe until
            /// Unsubscribe. It is volatile because OnMessage reads it on the IPC delivery path
            /// while Subscribe and Unsubscribe write it.
            /// </summary>
            private volatile ICommandListened<_Property> m_pListener = null;

            /// <summary>
            /// Handle from CreateConsistentMessage, kept so Unsubscribe can release it; it is
            /// non-null exactly when m_pListener is non-null once Subscribe has returned.
            /// </summary>
            private ConsistentMsg? m_pConsistentMsg = null;


            public Client(
                ushort subscribeMsgID,
                ushort unsubscribeMsgID,
                ushort notifyMsgID
                )
            {
                m_SubscribeMsgID = subscribeMsgID;
                m_UnsubscribeMsgID = unsubscribeMsgID;
                m_NotifyMsgID = notifyMsgID;
            }

            /// <summary>
            /// Reaching finalization while still subscribed fails these checks, so every successful
            /// Subscribe needs a matching Unsubscribe.
            /// </summary>
            ~Client()
            {
                QE.Verify(m_pListener == null);
                QE.Verify(m_pConsistentMsg == null);
            }


            /// <summary>
            /// Only one subscription at a time: a second Subscribe without Unsubscribe fails the
            /// check on m_pListener. The listener and the notify handler are set up before the
            /// subscribe message is created, so a notify that arrives right away passes OnMessage's
            /// listener check. If CreateConsistentMessage returns null, both steps are rolled back
            /// and false is returned, leaving the client unsubscribed and able to try again.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(
                ClientIPC ipc,
                ICommandListened<_Property> listener
            )
            {
                QE.Verify(ipc != null);
                QE.Verify(listener != null);

                QE.Verify(m_pListener == null);

                m_pListener = listener;

                ipc.Register(m_NotifyMsgID, this);

                m_pConsistentMsg = ipc.CreateConsistentMessage(
                    new IPC_MSG(m_SubscribeMsgID) {
                        }
                    );

                if (m_pConsistentMsg == null) {
                    ipc.Unregister(m_NotifyMsgID);

                    m_pListener = null;

                    return false;
                }

                return true;
            }

            /// <summary>
            /// Does nothing when not subscribed, so a second call or a call after a failed
            /// Subscribe has no effect. Otherwise it releases the consistent message, tells the
            /// service to drop this client, stops notify delivery and only then clears both fields,
            /// which restores the state the finalizer expects.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(
                ClientIPC ipc
            )
            {
                QE.Verify(ipc != null);

                if (m_pListener != null) {
                    QE.Verify(m_pConsistentMsg != null);

                    m_pConsistentMsg.Release();

                    ipc.SendMessage(
                        new IPC_MSG(m_UnsubscribeMsgID) {
                        }
                    );

                    ipc.Unregister(m_NotifyMsgID);

                    m_pConsistentMsg = null;

                    m_pListener = null;
                }
            }

            /// <summary>
            /// The message ID is the first 16 bits of the buffer, read in native byte order and
            /// reinterpreted as unsigned. This variant carries no payload, so the listener is only
            /// told that the command fired.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void OnMessage(
                nint msgBuf
            )
            {
                QE.Verify(msgBuf != IntPtr.Zero);

                QE.Verify(m_pListener != null);

                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_NotifyMsgID);

                // The null-conditional call covers an Unsubscribe that clears the field between
                // the check above and this call.
                m_pListener?.OnExecute();
            }
        };


        /// <summary>
        /// Service side: Register must come before any subscribe message can arrive, and Unregister
        /// removes both handlers before stopping the Subscriber. Every Subscriber call in this
        /// class is made under lock(this).
        /// </summary>
        public class Service : IIPCService
        {
            readonly private ushort m_SubscribeMsgID;
            readonly private ushort m_UnsubscribeMsgID;
            readonly private ushort m_NotifyMsgID;


            readonly Subscriber m_Subscriber = new Subscriber();


            public Service(
                ushort subscribeMsgID,
                ushort unsubscribeMsgID,
                ushort notifyMsgID
                )
            {
                m_SubscribeMsgID = subscribeMsgID;
                m_UnsubscribeMsgID = unsubscribeMsgID;
                m_NotifyMsgID = notifyMsgID;
            }


            public void Register(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);


                // Start runs before the handlers are registered, so the first subscribe message
                // finds the Subscriber already started.
                lock (this) {
                    m_Subscriber.Start();
                }

                ipc.Register(
                    m_SubscribeMsgID,
                    this
                );

                ipc.Register(
                    m_UnsubscribeMsgID,
                    this
                );
            }

            public void Unregister(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                ipc.Unregister(m_SubscribeMsgID);

                ipc.Unregister(m_UnsubscribeMsgID);

                // Handlers are removed first, so no subscribe or unsubscribe message should reach
                // a stopped Subscriber.
                lock (this) {
                    m_Subscriber.Stop();
                }
            }

            /// <summary>
            /// Sends the notify ID to clients through BaseCommand.Execute. The lock stops
            /// OnMessage's Subscribe and Unsubscribe calls, which take the same lock, from running
            /// during this pass.
            /// </summary>
            public void Execute()
            {
                lock (this) {
                    m_Subscriber.Execute(
                        (
                            Target client
                        ) => {
                            BaseCommand.Execute(
                                client,
                                m_NotifyMsgID
                            );
                        }
                    );
                }
            }


            /// <summary>
            /// Only two IDs are registered for this handler. The subscribe ID adds the sending
            /// Target, and anything else is checked to be the unsubscribe ID and removes it. For
            /// example, a buffer starting with m_SubscribeMsgID calls Subscribe(client).
            /// </summary>
            public void OnMessage(
                Target client,
                nint msgBuf
            )
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != IntPtr.Zero);


                var msgID = (ushort)Marshal.ReadInt16(msgBuf);

                if (msgID == m_SubscribeMsgID) {
                    lock (this) {
                        m_Subscriber.Subscribe(client);
                    }
                }
                else {
                    QE.Verify(msgID == m_UnsubscribeMsgID);

                    lock (this) {
                        m_Subscriber.Unsubscribe(client);
                    }
                }
            }
        };
    };




    /// <summary>
    /// Same protocol as FuncClientListenedC, but the notify message carries a struct value. It is
    /// written with SetData and read with GetData, both from the ManagedProperty base.
    /// </summary>
    public class FuncClientListenedCPManaged<
        _ValueType,
        _Property> : ManagedProperty<_ValueType>
    where _ValueType : struct
    {
        public class Client : IIPCClient
        {
            readonly private ushort m_SubscribeMsgID;
            readonly private ushort m_UnsubscribeMsgID;
            readonly private ushort m_NotifyMsgID;


            /// <summary>
            /// The same rules as the command variant hold: non-null only while subscribed, volatile
            /// for OnMessage.
            /// </summary>
            private volatile ICommandListened<_Property, _ValueType>? m_pListener = null;

            private ConsistentMsg? m_pConsistentMsg = null;


            public Client(
                ushort subscribeMsgID,
                ushort unsubscribeMsgID,
                ushort notifyMsgID
                )
            {
                m_SubscribeMsgID = subscribeMsgID;
                m_UnsubscribeMsgID = unsubscribeMsgID;
                m_NotifyMsgID = notifyMsgID;
            }

            ~Client()
            {
                QE.Verify(m_pListener == null);
                QE.Verify(m_pConsistentMsg == null);
            }


            /// <summary>
            /// The same ordering and rollback as the command variant: register the listener and
            /// notify handler first, and undo both and return false if no consistent message is
            /// created.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(
                ClientIPC ipc,
                ICommandListened<_Property, _ValueType> listener
            )
            {
                QE.Verify(ipc != null);
                QE.Verify(listener != null);

                QE.Verify(m_pListener == null);

                m_pListener = listener;

                ipc.Register(m_NotifyMsgID, this);

                m_pConsistentMsg = ipc.CreateConsistentMessage(
                    new IPC_MSG(m_SubscribeMsgID) {
                        }
                    );

                if (m_pConsistentMsg == null) {
                    ipc.Unregister(m_NotifyMsgID);

                    m_pListener = null;

                    return false;
                }

                return true;
            }

            /// <summary>
            /// No effect when not subscribed; the release, unsubscribe message, handler removal and
            /// clearing follow the same order as in the command variant.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(
                ClientIPC ipc
            )
            {
                QE.Verify(ipc != null);

                if (m_pListener != null) {
                    QE.Verify(m_pConsistentMsg != null);

                    m_pConsistentMsg.Release();

                    ipc.SendMessage(
                        new IPC_MSG(m_UnsubscribeMsgID) {
                        }
                    );

                    ipc.Unregister(m_NotifyMsgID);

                    m_pConsistentMsg = null;

                    m_pListener = null;
                }
            }

            /// <summary>
            /// Checks the buffer, the subscription and the message ID before reading the payload.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void OnMessage(
                nint msgBuf
            )
            {
                QE.Verify(msgBuf != IntPtr.Zero);

                QE.Verify(m_pListener != null);

                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_NotifyMsgID);

                // The field is read once into a local, so the null check above and the call below
                // use the same reference even if Unsubscribe clears the field meanwhile.
                var pListener = m_pListener;

                // Decodes the value from the notify buffer; the buffer is read before the listener
                // is called and is not kept afterward.
                var value = GetData(msgBuf);

                pListener.OnExecute(
                    in value
                );
            }
        };


        /// <summary>
        /// Unlike FuncClientListenedC.Service, this class calls m_Subscriber without taking a lock.
        /// </summary>
        public class Service : IIPCService
        {
            readonly private ushort m_SubscribeMsgID;
            readonly private ushort m_UnsubscribeMsgID;
            readonly private ushort m_NotifyMsgID;


            readonly Subscriber m_Subscriber = new Subscriber();


            public Service(
                ushort subscribeMsgID,
                ushort unsubscribeMsgID,
                ushort notifyMsgID
                )
            {
                m_SubscribeMsgID = subscribeMsgID;
                m_UnsubscribeMsgID = unsubscribeMsgID;
                m_NotifyMsgID = notifyMsgID;
            }


            public void Register(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);


                // Started before the message handlers are registered, so subscribe messages find a
                // running Subscriber.
                m_Subscriber.Start();

                ipc.Register(
                    m_SubscribeMsgID,
                    this
                );

                ipc.Register(
                    m_UnsubscribeMsgID,
                    this
                );
            }

            public void Unregister(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                ipc.Unregister(m_SubscribeMsgID);

                ipc.Unregister(m_UnsubscribeMsgID);

                // Stopped only after both handlers are removed.
                m_Subscriber.Stop();
            }


            /// <summary>
            /// Passes the value and a callback to Subscriber.Notify. The callback writes the value
            /// it is given into a notify message for one client through SetData, and the outer
            /// value is passed by reference via in.
            /// </summary>
            public void Set(
                in _ValueType value
            )
            {
                m_Subscriber.Notify<_ValueType>(
                    (
                        Target client,
                        in _ValueType value
                    ) => {
                        SetData(
                            client,
                            m_NotifyMsgID,
                            in value
                        );
                    },
                    in value
                );
            }

            /// <summary>
            /// Routes by the first 16 bits: the subscribe ID adds the client, and any other ID must
            /// equal the unsubscribe ID and removes it.
            /// </summary>
            public void OnMessage(
                Target client,
                nint msgBuf
            )
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != IntPtr.Zero);


                var msgID = (ushort)Marshal.ReadInt16(msgBuf);

                if (msgID == m_SubscribeMsgID) {
                    m_Subscriber.Subscribe(client);
                }
                else {
                    QE.Verify(msgID == m_UnsubscribeMsgID);

                    m_Subscriber.Unsubscribe(client);
                }
            }
        };
    };




    /// <summary>
    /// Same as FuncClientListenedCPManaged, but restricted to unmanaged value types. The payload is
    /// read and written through the UnmanagedProperty base.
    /// </summary>
    public class FuncClientListenedCPUnmanaged<
        _ValueType,
        _Property> : UnmanagedProperty<_ValueType>
    where _ValueType : unmanaged
    {
        public class Client : IIPCClient
        {
            readonly private ushort m_SubscribeMsgID;
            readonly private ushort m_UnsubscribeMsgID;
            readonly private ushort m_NotifyMsgID;


            /// <summary>
            /// Non-null only between a successful Subscribe and Unsubscribe; volatile because
            /// OnMessage reads it while other calls write it.
            /// </summary>
            private volatile ICommandListened<_Property, _ValueType>? m_pListener = null;

            private ConsistentMsg? m_pConsistentMsg = null;


            public Client(
                ushort subscribeMsgID,
                ushort unsubscribeMsgID,
                ushort notifyMsgID
                )
            {
                m_SubscribeMsgID = subscribeMsgID;
                m_UnsubscribeMsgID = unsubscribeMsgID;
                m_NotifyMsgID = notifyMsgID;
            }

            ~Client()
            {
                QE.Verify(m_pListener == null);
                QE.Verify(m_pConsistentMsg == null);
            }


            /// <summary>
            /// Registers the listener and notify handler before the subscribe message exists. If
            /// creation returns null, both are undone and false is returned.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Subscribe(
                ClientIPC ipc,
                ICommandListened<_Property, _ValueType> listener
            )
            {
                QE.Verify(ipc != null);
                QE.Verify(listener != null);

                QE.Verify(m_pListener == null);

                m_pListener = listener;

                ipc.Register(m_NotifyMsgID, this);

                m_pConsistentMsg = ipc.CreateConsistentMessage(
                    new IPC_MSG(m_SubscribeMsgID) {
                        }
                    );

                if (m_pConsistentMsg == null) {
                    ipc.Unregister(m_NotifyMsgID);

                    m_pListener = null;

                    return false;
                }

                return true;
            }

            /// <summary>
            /// A no-op unless subscribed. Otherwise it releases, sends unsubscribe, unregisters the
            /// notify handler, then clears both fields.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unsubscribe(
                ClientIPC ipc
            )
            {
                QE.Verify(ipc != null);

                if (m_pListener != null) {
                    QE.Verify(m_pConsistentMsg != null);

                    m_pConsistentMsg.Release();

                    ipc.SendMessage(
                        new IPC_MSG(m_UnsubscribeMsgID) {
                        }
                    );

                    ipc.Unregister(m_NotifyMsgID);

                    m_pConsistentMsg = null;

                    m_pListener = null;
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void OnMessage(
                nint msgBuf
            )
            {
                QE.Verify(msgBuf != IntPtr.Zero);

                QE.Verify(m_pListener != null);

                QE.Verify((ushort)Marshal.ReadInt16(msgBuf) == m_NotifyMsgID);

                // A single read of the field, so the payload read and the call use one listener
                // reference.
                var pListener = m_pListener;

                // Payload decoding is done by the UnmanagedProperty base from the raw buffer.
                var value = GetData(msgBuf);

                pListener.OnExecute(
                    in value
                );
            }
        };


        public class Service : IIPCService
        {
            readonly private ushort m_SubscribeMsgID;
            readonly private ushort m_UnsubscribeMsgID;
            readonly private ushort m_NotifyMsgID;


            readonly Subscriber m_Subscriber = new Subscriber();


            public Service(
                ushort subscribeMsgID,
                ushort unsubscribeMsgID,
                ushort notifyMsgID
                )
            {
                m_SubscribeMsgID = subscribeMsgID;
                m_UnsubscribeMsgID = unsubscribeMsgID;
                m_NotifyMsgID = notifyMsgID;
            }


            /// <summary>
            /// Starts the Subscriber, then registers this object for both the subscribe and
            /// unsubscribe IDs; no lock is taken here.
            /// </summary>
            public void Register(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);


                m_Subscriber.Start();

                ipc.Register(
                    m_SubscribeMsgID,
                    this
                );

                ipc.Register(
                    m_UnsubscribeMsgID,
                    this
                );
            }

            public void Unregister(ServiceIPC ipc)
            {
                QE.Verify(ipc != null);

                ipc.Unregister(m_SubscribeMsgID);

                ipc.Unregister(m_UnsubscribeMsgID);

                m_Subscriber.Stop();
            }


            /// <summary>
            /// Notify receives the value and a callback that sends it to a client with
            /// m_NotifyMsgID via SetData.
            /// </summary>
            public void Set(
                in _ValueType value
            )
            {
                m_Subscriber.Notify<_ValueType>(
                    (
                        Target client,
                        in _ValueType value
                    ) => {
                        SetData(
                            client,
                            m_NotifyMsgID,
                            in value
                        );
                    },
                    in value
                );
            }

            /// <summary>
            /// Treats the subscribe ID as a join; any other ID is checked to be the unsubscribe ID
            /// and is treated as a leave.
            /// </summary>
            public void OnMessage(
                Target client,
                nint msgBuf
            )
            {
                QE.Verify(client != null);
                QE.Verify(msgBuf != IntPtr.Zero);


                var msgID = (ushort)Marshal.ReadInt16(msgBuf);

                if (msgID == m_SubscribeMsgID) {
                    m_Subscriber.Subscribe(client);
                }
                else {
                    QE.Verify(msgID == m_UnsubscribeMsgID);

                    m_Subscriber.Unsubscribe(client);
                }
            }
        };
    };


    /// <summary>
    /// In-process counterpart with no IPC: one listener per Service, called directly on the setting
    /// thread.
    /// </summary>
    public class FuncServiceListened<
        _ValueType,
        _Property>
    {
        public class Service
        {
            /// <summary>
            /// At most one listener; null means Set will fail its check.
            /// </summary>
            private IPropListened<_Property, _ValueType>? m_pListener = null;


            /// <summary>
            /// Register is allowed only when no listener is held. Unregister clears without any
            /// check, so Register may follow Unregister again.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(IPropListened<_Property, _ValueType> listener)
            {
                QE.Verify(listener != null);

                QE.Verify(m_pListener == null);

                m_pListener = listener;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                m_pListener = null;
            }


            /// <summary>
            /// Calling Set before Register or after Unregister fails the check, and otherwise calls
            /// OnChanged synchronously with the value.
            /// </summary>
            public void Set(in _ValueType value)
            {
                QE.Verify(m_pListener != null);

                m_pListener.OnChanged(in value);
            }
        }
    }


    /// <summary>
    /// In-process command variant: Execute calls the single registered listener's OnExecute
    /// directly.
    /// </summary>
    public class FuncServiceListenedC<
        _Property>
    {
        public class Service
        {
            private ICommandListened<_Property>? m_pListener = null;


            /// <summary>
            /// A second Register without an Unregister in between fails the null check.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ICommandListened<_Property> listener)
            {
                QE.Verify(listener != null);

                QE.Verify(m_pListener == null);

                m_pListener = listener;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                m_pListener = null;
            }


            /// <summary>
            /// Requires a registered listener; the call runs synchronously on the caller's thread.
            /// </summary>
            public void Execute()
            {
                QE.Verify(m_pListener != null);

                m_pListener.OnExecute();
            }
        }
    }


    /// <summary>
    /// In-process variant whose listener is a CommandListened taking the value, called through
    /// Invoke.
    /// </summary>
    public class FuncServiceListenedCP<
        _ValueType,
        _Property> 
    {
        public class Service
        {
            private CommandListened<_ValueType>? m_pListener = null;


            /// <summary>
            /// Same single-listener rule: Register needs an empty slot, and Unregister empties it
            /// unconditionally.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(CommandListened<_ValueType> listener)
            {
                QE.Verify(listener != null);

                QE.Verify(m_pListener == null);

                m_pListener = listener;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister()
            {
                m_pListener = null;
            }


            /// <summary>
            /// Fails the check when no listener is registered; otherwise passes the value by
            /// reference to Invoke.
            /// </summary>
            public void Set(in _ValueType value)
            {
                QE.Verify(m_pListener != null);

                m_pListener.Invoke(in value);
            }
        }
    }
}
