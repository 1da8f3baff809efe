/*
 * Routes each incoming message to the handler registered for the id in its first two bytes.
 * Register and Unregister edit the map of ids to handlers. Every access to that map is taken under
 * a lock on it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using QEDebug;

namespace QECommon
{
    /// <summary>
    /// Client side IPC channel that hands each service message to the property registered for its message id.
    /// </summary>
    public class ClientIPC : QEIPC.ClientIPC
    {
        private readonly Dictionary<ushort, IIPCClient> m_Handlers = new Dictionary<ushort, IIPCClient>();

        public void Register(ushort msgID, IIPCClient handler)
        {
            QE.Verify(handler != null);
            lock (m_Handlers)
            {
                // Verify checks that no handler holds this id yet; the assignment below would
                // otherwise replace it.
                QE.Verify(!m_Handlers.ContainsKey(msgID), $"message id registered twice: {msgID}");
                m_Handlers[msgID] = handler;
            }
        }

        public void Unregister(ushort msgID)
        {
            lock (m_Handlers)
            {
                m_Handlers.Remove(msgID);
            }
        }

        public void ReleaseMsg(IntPtr msg)
        {
            ReleaseMessage(msg);
        }

        protected override void OnMessage(IntPtr msg)
        {
            // The id is the first 16 bits at msg in machine byte order; on little-endian, bytes
            // 0x24 0x10 give 0x1024.
            ushort msgID = (ushort)Marshal.ReadInt16(msg);
            IIPCClient handler;
            lock (m_Handlers)
            {
                // Only the lookup is locked. The handler runs after release, so a slow handler
                // does not block Register or Unregister.
                m_Handlers.TryGetValue(msgID, out handler);
            }

            // An id with no handler is skipped.
            if (handler != null)
            {
                handler.OnMessage(msg);
            }
        }
    }
}
