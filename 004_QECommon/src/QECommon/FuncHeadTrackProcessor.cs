/*
 * Turns head tracker orientation samples into an orientation relative to a captured centre, with a
 * corrective rotation applied afterwards. After Register or any reset, samples are counted until
 * the wait count is reached, and the first sample past that point that is not UNRELIABLE becomes
 * the centre. Recenter makes the next reliable sample the centre immediately. All state changes
 * happen under lock(this), while the bound setter is called outside the lock with the corrected
 * value.
 */
using System.Numerics;

namespace QECommon
{
    /// <summary>
    /// Turns the orientation that the head tracker reports into the orientation relative to the centre:
    /// the centre is the orientation after the first sensor samples (or at the last recenter), and the
    /// product's corrective rotation is applied on top.
    /// </summary>
    public class FuncHeadTrackProcessor<_Property>
    {
        public class Service
        {
            private SetResp<HEAD_TRACKING_DATA>? m_pSet;
            /// <summary>
            /// This is the number of reliable samples needed before a centre is taken. With 3, the
            /// first two reliable samples are dropped and the third becomes the centre; with 0, the
            /// first reliable sample does.
            /// </summary>
            private byte m_WaitSensorDataMaxCount;
            private Quaternion m_CorrectiveRotation = Quaternion.Identity;
            private Quaternion? m_Center;
            private int m_SampleCount;
            /// <summary>
            /// Holds the last corrected output, which is reset to INIT_ROTATION whenever the centre
            /// is cleared.
            /// </summary>
            private HEAD_TRACKING_DATA m_LastData = HEAD_TRACKING_DATA.INIT_ROTATION;

            public void BindSet(SetResp<HEAD_TRACKING_DATA> set) { m_pSet = set; }

            public void UnbindSet() { m_pSet = null; }

            public void Register(byte waitSensorDataMaxCount, in HEAD_TRACKING_DATA correctiveRotation, IProfile profile, MessageOwner messageOwner)
            {
                lock (this)
                {
                    m_WaitSensorDataMaxCount = waitSensorDataMaxCount;
                    m_CorrectiveRotation = ToQuaternion(correctiveRotation);
                    Reset();
                }
            }

            public void Unregister()
            {
                lock (this)
                {
                    Reset();
                }
            }

            /// <summary>
            /// The next reliable sample becomes the centre.
            /// </summary>
            public void Recenter()
            {
                lock (this)
                {
                    m_Center = null;
                    // Setting the count to the limit means the next reliable sample makes
                    // ++m_SampleCount exceed it, so that sample becomes the centre at once.
                    m_SampleCount = m_WaitSensorDataMaxCount;
                }
            }

            /// <summary>
            /// Starts over (a profile was loaded): the centre is taken again after the first samples.
            /// </summary>
            public void LoadResource()
            {
                lock (this)
                {
                    Reset();
                }
            }

            public void OutputCorrectData()
            {
                var data = m_LastData;
                QEDebug.Log.Info($"[HeadTrack] {typeof(_Property).Name} X={data.X} Y={data.Y} Z={data.Z} W={data.W}");
            }

            public void Set(in HEAD_TRACKING_DEVICE_DATA value)
            {
                HEAD_TRACKING_DATA data;
                lock (this)
                {
                    // Normalizing keeps a non-unit device quaternion from scaling the result.
                    var rotation = Quaternion.Normalize(new Quaternion(value.X, value.Y, value.Z, value.W));
                    if (m_Center == null)
                    {
                        // UNRELIABLE samples short-circuit before the increment, so they are
                        // neither counted nor used, and they produce no output.
                        if (value.Accuracy == SensorDataAccuracy.UNRELIABLE || ++m_SampleCount < m_WaitSensorDataMaxCount)
                        {
                            return;
                        }
                        m_Center = rotation;
                    }

                    // At the centre sample itself, Inverse(centre) times the rotation is the
                    // identity, so the output equals the corrective rotation.
                    var corrected = Quaternion.Inverse(m_Center.Value) * rotation * m_CorrectiveRotation;
                    data = new HEAD_TRACKING_DATA { X = corrected.X, Y = corrected.Y, Z = corrected.Z, W = corrected.W };
                    m_LastData = data;
                }
                // The setter is invoked after the lock is released. Samples that returned early
                // above never reach it.
                m_pSet?.Invoke(in data);
            }

            private void Reset()
            {
                m_Center = null;
                m_SampleCount = 0;
                m_LastData = HEAD_TRACKING_DATA.INIT_ROTATION;
            }

            private static Quaternion ToQuaternion(in HEAD_TRACKING_DATA data)
            {
                var q = new Quaternion(data.X, data.Y, data.Z, data.W);
                // Normalizing a zero quaternion would divide by zero, so an all-zero corrective
                // rotation falls back to the identity.
                return q.LengthSquared() == 0 ? Quaternion.Identity : Quaternion.Normalize(q);
            }
        }
    }
}
