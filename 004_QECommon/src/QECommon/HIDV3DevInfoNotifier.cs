/*
 * Walks HID V3 device information payloads block by block and caches a copy of each feature's
 * bytes under a version number that keeps rising. When the payload comes through OnMessage, each
 * block also goes to the dispatcher registered for its feature, while Keep runs the same walk
 * silently and only caches. Request holds the cache lock while it sends, then waits on that lock
 * until the feature gets a newer version or the timeout runs out. Walk pulses every waiter each
 * time it stores a block.
 */
using System.Runtime.InteropServices;

namespace QECommon
{
    /// <summary>
    /// Payload of a HID V3 device information response or notification: a status byte, then one block per
    /// feature (feature id, value length, value). Each block goes to the dispatcher registered for its feature;
    /// the last value of each feature is kept for the requests that wait for it.
    /// </summary>
    public class HIDV3DevInfoNotifier : HIDPayloadManager
    {
        /// <summary>
        /// Header size read once, since every block of every payload uses it.
        /// </summary>
        private static readonly int FEATURE_HEAD_LENGTH = Marshal.SizeOf<HID_V3_DEV_INFO_FEATURE_HEAD>();

        private readonly int m_CommandID;
        private readonly GetDeviceHandle m_GetHandle;
        /// <summary>
        /// Maps feature id to its last copied value and the version it was stored at. The
        /// dictionary is guarded by locking itself, and it is also the monitor that Request waits
        /// on.
        /// </summary>
        private readonly Dictionary<ushort, (byte[] Value, long Version)> m_LastValues = new();
        /// <summary>
        /// Global counter, raised under the lock for every stored block of any feature, so Request
        /// can tell a fresh reply from a cached one even when the bytes are identical.
        /// </summary>
        private long m_Version;

        public HIDV3DevInfoNotifier(int commandID, GetDeviceHandle getHandle)
        {
            m_CommandID = commandID;
            m_GetHandle = getHandle;
        }

        public override void OnMessage(uint dataLength, IntPtr data)
        {
            Walk(dataLength, data, true);
        }

        /// <summary>
        /// Keeps the values of a payload for the requests that wait for them, without dispatching them.
        /// </summary>
        public void Keep(IntPtr data, int dataLength)
        {
            Walk((uint)dataLength, data, false);
        }

        /// <summary>
        /// With dispatch false, warnings and dispatching are suppressed, but valid blocks are still
        /// cached and waiters are still woken.
        /// </summary>
        private void Walk(uint dataLength, IntPtr data, bool dispatch)
        {
            if (dataLength < Marshal.SizeOf<HID_V3_DEV_INFO_PAYLOAD_INFO>())
            {
                if (dispatch) QEDebug.Log.Warning($"Handle={m_GetHandle()} [HIDV3] [DevInfo] 0x{m_CommandID:X8} empty payload.");
                return;
            }

            var info = Marshal.PtrToStructure<HID_V3_DEV_INFO_PAYLOAD_INFO>(data);
            // A non-success status drops the whole payload, so the cache keeps its older values
            // and no waiter is woken.
            if (info.StatusCode != HID_V3_DEV_INFO_STATUS_CODE.SUCCESS)
            {
                if (dispatch) QEDebug.Log.Warning($"Handle={m_GetHandle()} [HIDV3] [DevInfo] 0x{m_CommandID:X8} status={info.StatusCode}.");
                return;
            }

            int offset = Marshal.SizeOf<HID_V3_DEV_INFO_PAYLOAD_INFO>();
            // The loop continues only while a whole header fits, so trailing bytes shorter than a
            // header are ignored.
            while (offset + FEATURE_HEAD_LENGTH <= dataLength)
            {
                var head = Marshal.PtrToStructure<HID_V3_DEV_INFO_FEATURE_HEAD>(data + offset);
                offset += FEATURE_HEAD_LENGTH;
                // Blocks before an oversized one have already been cached and dispatched; the walk
                // stops here and later blocks are lost.
                if (offset + head.FeatureLength > dataLength)
                {
                    if (dispatch) QEDebug.Log.Warning($"Handle={m_GetHandle()} [HIDV3] [DevInfo] feature 0x{head.FeatureID:X4} length {head.FeatureLength} exceeds the payload.");
                    return;
                }

                IntPtr value = data + offset;
                offset += head.FeatureLength;

                // The value is copied because the cached bytes must outlive the caller's buffer,
                // which the pointer refers into.
                var copy = new byte[head.FeatureLength];
                Marshal.Copy(value, copy, 0, copy.Length);
                lock (m_LastValues)
                {
                    m_LastValues[head.FeatureID] = (copy, ++m_Version);
                    // Every waiting Request wakes and rechecks its own feature and version, so a
                    // block for another feature only makes it wait again.
                    Monitor.PulseAll(m_LastValues);
                }

                // Features with no registered dispatcher are still cached above.
                if (dispatch && m_Dispatchers.TryGetValue(head.FeatureID, out var process))
                {
                    void log() => QEDebug.Log.Info($"Handle={m_GetHandle()} [HIDV3] [DevInfo] 0x{m_CommandID:X8} feature=0x{head.FeatureID:X4} 0x{StringConvert.IntptrToHexString(value, head.FeatureLength)}");
                    // Without a LogProcessor the line is logged directly and the listener is
                    // notified. Otherwise the listener is notified only when OutputLog returns
                    // true. Dispatch follows in either case.
                    if (process.LogProcessor == null ? Run(log) : process.LogProcessor.OutputLog(log))
                    {
                        process.LogListener?.OutputLog();
                    }
                    process.Dispatcher.OnMessage(head.FeatureLength, value);
                }
            }
        }

        /// <summary>
        /// Makes direct logging return true, matching the shape of OutputLog in the conditional.
        /// </summary>
        private static bool Run(Action action)
        {
            action();
            return true;
        }

        /// <summary>
        /// Sends a request and waits for the next value of the feature (or for the timeout).
        /// </summary>
        public byte[]? Request(ushort featureID, Func<bool> send, int timeout)
        {
            // Holding the lock across send means Walk, from another thread, cannot store the reply
            // until Monitor.Wait releases the lock, so the reply is never missed.
            lock (m_LastValues)
            {
                // Only values stored after this point count as the answer.
                long version = m_Version;
                // When the send fails, the method returns null at once without waiting.
                if (!send())
                {
                    return null;
                }

                // The timeout is in milliseconds, like Environment.TickCount64.
                var deadline = Environment.TickCount64 + timeout;
                while (true)
                {
                    if (m_LastValues.TryGetValue(featureID, out var last) && last.Version > version)
                    {
                        return last.Value;
                    }
                    long left = deadline - Environment.TickCount64;
                    // After each wake-up only the remaining time is waited; for example, with a
                    // timeout of 500 and a wake-up for another feature at 200, the next wait is
                    // about 300. Wait returns false on timeout.
                    if (left <= 0 || !Monitor.Wait(m_LastValues, (int)left))
                    {
                        // On timeout this returns the feature's last cached value even if it
                        // predates the request, or null if the feature was never seen.
                        return m_LastValues.TryGetValue(featureID, out last) ? last.Value : null;
                    }
                }
            }
        }
    }
}
