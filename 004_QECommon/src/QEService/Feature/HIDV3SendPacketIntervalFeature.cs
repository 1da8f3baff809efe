/*
 * Reads a device's send-packet interval over an HID sync channel by refreshing a property and
 * waiting for its change callback, and forwards unrequested interval changes to a caller-supplied
 * action. The two AutoResetEvents exist only while GetSendPacketInterval runs.
 * OnSendPacketIntervalChanged checks them under m_LockObj to decide whether a change answers that
 * read or is passed on. BreakOperation can cut the wait short.
 */
using QEDebug;
using QECommon;
using System;
using System.Threading;

namespace QEService.Feature
{
    internal class HIDV3SendPacketIntervalFeature
    {
        private const ushort MINIMUM_SEND_PACKET_INTERVAL_MS = 10;
        /// <summary>
        /// Upper bound on how long GetSendPacketInterval waits for the device's answer or a break.
        /// </summary>
        private const ushort SEND_PACKET_INTERVAL_TIMEOUT_MS = 500;

        private readonly HIDV3Device m_HIDSync = new();
        private readonly HIDV3SendPacketIntervalProp.Service m_HIDV3SendPacketIntervalProp = new();

        /// <summary>
        /// Guards the two events and their null state, which the reading thread, BreakOperation and
        /// the property callback all share.
        /// </summary>
        private object m_LockObj = new();
        private AutoResetEvent? m_pIntervalResponseEvent;
        private AutoResetEvent? m_pBreakEvent;
        private Action<ushort>? m_pOnSendPacketIntervalChanged;

        public bool GetSendPacketInterval(string hidDeviceID, out ushort packetInterval)
        {
            if (!m_HIDSync.OpenSync(hidDeviceID))
            {
                Log.Error($"Open HID sync channel failed! hidDeviceID={hidDeviceID}");
                packetInterval = 0;
                return false;
            }

            lock (m_LockObj)
            {
                // The events are created before Refresh, so a response that arrives right away
                // finds a non-null event and signals it instead of going to the forwarded
                // callback.
                m_pIntervalResponseEvent = new AutoResetEvent(false);
                m_pBreakEvent = new AutoResetEvent(false);
            }
            int waitResult = -1;
            m_HIDV3SendPacketIntervalProp.Refresh();
            try
            {
                // Index 0 means BreakOperation fired, 1 means the response arrived, and
                // WaitHandle.WaitTimeout means 500 ms passed; waitResult stays -1 if the wait
                // threw.
                waitResult = WaitHandle.WaitAny(new WaitHandle[] { m_pBreakEvent, m_pIntervalResponseEvent }, SEND_PACKET_INTERVAL_TIMEOUT_MS);
            }
            catch (ObjectDisposedException e)
            {
                Log.Error("WaitHandle WaitAny failed! " + e.Message);
            }

            lock (m_LockObj)
            {
                // Clearing the fields under the lock puts OnSendPacketIntervalChanged back into
                // forwarding mode and turns a later BreakOperation into a no-op.
                m_pBreakEvent!.Dispose();
                m_pBreakEvent = null;
                m_pIntervalResponseEvent!.Dispose();
                m_pIntervalResponseEvent = null;
            }
            m_HIDSync.CloseSync();

            // The property's value is read however the wait ended.
            packetInterval = m_HIDV3SendPacketIntervalProp.Get();

            // False only when the break event won; a response, a timeout and a caught exception
            // all return true.
            return waitResult != 0;
        }

        public void Register(ServiceIPC ipc, Action<ushort>? onSendPacketIntervalChanged = null, ushort sendPacketInterval = MINIMUM_SEND_PACKET_INTERVAL_MS)
        {
            m_pOnSendPacketIntervalChanged = onSendPacketIntervalChanged;
            // sendPacketInterval goes into the property registration and defaults to the 10 ms
            // minimum.
            m_HIDV3SendPacketIntervalProp.Register(ipc, m_HIDSync, OnSendPacketIntervalChanged, sendPacketInterval);
            m_HIDV3SendPacketIntervalProp.Enable();
        }

        public void Unregister(ServiceIPC ipc)
        {
            m_HIDV3SendPacketIntervalProp.Disable();
            m_HIDV3SendPacketIntervalProp.Unregister(ipc, m_HIDSync);
            m_pOnSendPacketIntervalChanged = null;
        }

        public void BreakOperation()
        {
            lock (m_LockObj)
            {
                m_pBreakEvent?.Set();
            }

            Log.Info("BreakOperation invoked!");
        }

        /// <summary>
        /// While a read is pending, a change only wakes that read and the user callback is not
        /// called; otherwise the value is forwarded.
        /// </summary>
        private void OnSendPacketIntervalChanged(in ushort packetInterval)
        {
            lock (m_LockObj)
            {
                if (m_pIntervalResponseEvent is null)
                {
                    m_pOnSendPacketIntervalChanged?.Invoke(packetInterval);
                    return;
                }
                m_pIntervalResponseEvent.Set();
            }
        }
    }
}
