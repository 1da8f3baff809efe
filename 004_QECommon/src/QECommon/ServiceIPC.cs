/*
 * ServiceIPC reads the message id from the start of each client message and forwards the message
 * to the IIPCService registered for that id, logging a warning when none is registered.
 * AsyncServiceIPC starts with its own callbacks, which post the dispatch to a MessageProcessor and
 * release the message when posting fails.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using QEDebug;

namespace QECommon
{
    /// <summary>
    /// Service side IPC channel that hands each client message to the property registered for its message id.
    /// </summary>
    public class ServiceIPC : QEIPC.ServiceIPC
    {
        private readonly Dictionary<ushort, IIPCService> m_Handlers = new Dictionary<ushort, IIPCService>();

        public void Register(ushort msgID, IIPCService handler)
        {
            QE.Verify(handler != null);
            lock (m_Handlers)
            {
                // Each id may have only one handler, so a second Register of the same id fails
                // verification.
                QE.Verify(!m_Handlers.ContainsKey(msgID), $"message id registered twice: {msgID}");
                m_Handlers[msgID] = handler;
            }
        }

        public void Unregister(ushort msgID)
        {
            lock (m_Handlers)
            {
                // Removing an id that is not registered leaves the table unchanged.
                m_Handlers.Remove(msgID);
            }
        }

        protected override void OnMessage(QEIPC.Target target, IntPtr msg)
        {
            Dispatch(target, msg);
        }

        protected void Dispatch(QEIPC.Target target, IntPtr msg)
        {
            // The id is the first 16-bit value of the message, and the cast to ushort keeps its
            // bits.
            ushort msgID = (ushort)Marshal.ReadInt16(msg);
            IIPCService handler;
            lock (m_Handlers)
            {
                m_Handlers.TryGetValue(msgID, out handler);
            }

            // The handler runs outside the lock, so Register and Unregister on other threads are
            // not held up while it works.
            if (handler != null)
            {
                handler.OnMessage(target, msg);
            }
            else
            {
                Log.Warning($"IPC message not handled: {msgID}");
            }
        }
    }

    /// <summary>
    /// Service IPC channel whose messages are handled on the thread of a message processor.
    /// </summary>
    public class AsyncServiceIPC : ServiceIPC
    {
        private readonly MessageProcessor m_MessageProcessor;

        public AsyncServiceIPC(MessageProcessor messageProcessor)
        {
            QE.Verify(messageProcessor != null);
            m_MessageProcessor = messageProcessor;
        }

        /// <summary>
        /// Declared new, so this overload is chosen only when Start is called through an
        /// AsyncServiceIPC reference.
        /// </summary>
        public new bool Start(QEIPC.Service service, string ipcName)
        {
            return Start(service, ipcName, ASYNC_CALLBACKS, false);
        }

        private static readonly QEIPC.SERVICE_IPC_CALLBACKS ASYNC_CALLBACKS = new QEIPC.SERVICE_IPC_CALLBACKS {
            OnClientMessage =
                static (context, hClient, msg) =>
                {
                    QE.Verify(context != IntPtr.Zero);
                    // The context pointer is turned back into the AsyncServiceIPC instance that
                    // owns these callbacks.
                    var pThis = context.IntPtrToClass<AsyncServiceIPC>();
                    var target = new QEIPC.Target(hClient);
                    // Post receives the dispatch and a release action. When Post returns false,
                    // the message is released at once.
                    if (!pThis.m_MessageProcessor.Post(() => pThis.Dispatch(target, msg), () => pThis.ReleaseMessage(target, msg)))
                    {
                        pThis.ReleaseMessage(target, msg);
                    }
                }
        };
    }
}
