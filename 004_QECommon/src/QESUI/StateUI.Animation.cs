/*
 * Converts animation objects into native pointers, supplies easing curves that map a 0..1 progress
 * value to an eased value, and gives native code a way to drive a managed adapter object.
 * SUIAnimationMarshaler asks each animation for its native form through CustomMarshal and frees
 * that memory with FreeHGlobal. SUIAdapter pins itself with a GCHandle in Create; the handle's
 * IntPtr is the context that native code passes back into the static procs in CALLBACKS, which
 * turn it back into the instance. The expected order is Create, Start, Stop, Destroy: Start stores
 * the engine callbacks, Stop clears them, and the finalizer asserts both the handle and the
 * callbacks are gone.
 */
using System;
using System.Runtime.InteropServices;
using QECommon;
using QEDebug;

#pragma warning disable 1591

namespace QESUI
{
    //=========================================================================
    public class SUIAnimationMarshaler<_DataType> : ICustomMarshaler
        where _DataType : BaseMultiAnimation
    {
        /// <summary>
        /// The cookie is ignored and every call returns a new marshaler instance.
        /// </summary>
        static public ICustomMarshaler GetInstance(string cookie)
        {
            return new SUIAnimationMarshaler<_DataType>();
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        /// <summary>
        /// The pointer must come from AllocHGlobal inside CustomMarshal, since FreeHGlobal is what
        /// releases it here.
        /// </summary>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            QE.Verify(pNativeData != IntPtr.Zero);
            Marshal.FreeHGlobal(pNativeData);
        }

        /// <summary>
        /// The native side receives a single pointer, so the size is the platform pointer width (4
        /// or 8 bytes).
        /// </summary>
        public int GetNativeDataSize()
        {
            return IntPtr.Size;
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            // The cast below would throw on any other type; the check turns that into a Verify
            // failure first.
            QE.Verify(managedObj is _DataType);
            return ((_DataType)managedObj).CustomMarshal();
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            QE.Verify(pNativeData != IntPtr.Zero);
            QE.Verify(false);
            return new object();
        }
    }

    //=========================================================================
    public class SUIEasing
    {
        static public readonly QESUIEasing Linear = (double progress) => { return progress; };
        /// <summary>
        /// Rises fast and flattens near the end, e.g. progress 0.5 gives sin(pi/4), about 0.707.
        /// </summary>
        static public readonly QESUIEasing SinOut = (double progress) => { return Math.Sin(progress * Math.PI * 0.5f); };
        static public readonly QESUIEasing SinIn = (double progress) => { return 1.0f - Math.Cos(progress * Math.PI * 0.5f); };
        static public readonly QESUIEasing SinInOut = (double progress) => { return -Math.Cos(Math.PI * progress) / 2.0f + 0.5f; };
        static public readonly QESUIEasing CubicIn = (double progress) => { return progress * progress * progress; };
        static public readonly QESUIEasing CubicOut = (double progress) => { return Math.Pow(progress - 1.0f, 3.0f) + 1.0f; };
        /// <summary>
        /// Runs the cubic on each half scaled to 0..1: 0.25 gives 0.5^3/2 = 0.0625 and 0.75 gives
        /// (-0.125+2)/2 = 0.9375.
        /// </summary>
        static public readonly QESUIEasing CubicInOut = (double progress) => { return (double)((progress < 0.5f) ? Math.Pow(progress * 2.0f, 3.0f) / 2.0f : (Math.Pow((progress - 1.0f) * 2.0f, 3.0f) + 2.0f) / 2.0f); };
        /// <summary>
        /// Dips below zero before rising to 1, e.g. 0.3 gives 0.09*(0.8105-1.7016), about -0.080; 0
        /// maps to 0 and 1 maps to 1.
        /// </summary>
        static public readonly QESUIEasing SpringIn = (double progress) => { return (double)(progress * progress * (2.70158f * progress - 1.70158f)); };
        /// <summary>
        /// Goes above 1 before settling, e.g. 0.7 gives 0.09*(-0.8105+1.7016)+1, about 1.080.
        /// </summary>
        static public readonly QESUIEasing SpringOut = (double progress) => { return (double)((progress - 1.0f) * (progress - 1.0f) * (2.70158f * (progress - 1) + 1.70158f) + 1.0f); };
        static public readonly QESUIEasing BounceOut = (double p) =>
        {
            // Four parabolic arcs with the same 121/16 factor; each one reaches exactly 1 at its
            // right edge, e.g. at 4/11 the first arc gives 7.5625*16/121 = 1.
            if (p < 4.0f / 11.0f)
            {
                return 121.0f / 16.0f * p * p;
            }
            else if (p < 8.0f / 11.0f)
            {
                // Recenters on the arc's vertex; at p = 8/11 the offset is 2/11, giving
                // 7.5625*4/121 + 0.75 = 1.
                p -= 6.0f / 11.0f;
                return (121.0f / 16.0f * p * p) + 0.75f;
            }
            else if (p < 10.0f / 11.0f)
            {
                p -= 9.0f / 11.0f;
                return (121.0f / 16.0f * p * p) + 0.9375f;
            }
            // The last arc covers 10/11..1; at p = 1 the offset is 1/22, giving 0.015625 +
            // 0.984375 = 1.
            p -= 21.0f / 22.0f;
            return (121.0f / 16.0f * p * p) + 0.984375f;
        };

        /// <summary>
        /// Mirrors BounceOut in both time and value, so the bounces happen at the start.
        /// </summary>
        static public readonly QESUIEasing BounceIn = (double p) => { return 1.0f - BounceOut(1.0f - p); };
    }

    //=========================================================================
    public abstract class SUIAdapter
    {
        /// <summary>
        /// Keeps this object reachable while native code holds the IntPtr that Create returned.
        /// </summary>
        GCHandle m_GCHandle;
        /// <summary>
        /// Non-null callbacks mean the adapter is started; Start sets all five and Stop clears
        /// them.
        /// </summary>
        ADAPTER_ENGINE_CALLBACKS m_EngineCallbacks;
        IntPtr m_EngineContext;

        public SUIAdapter()
        {
            m_EngineCallbacks.pOnStart = null;
            m_EngineCallbacks.pOnStop = null;
            m_EngineCallbacks.pOnTimeout = null;
            m_EngineCallbacks.pOnMessageProcess = null;
            m_EngineCallbacks.pOnMessageClear = null;
        }

        /// <summary>
        /// Runs only after Destroy has freed the handle, since an allocated handle keeps the object
        /// alive; the checks assert that Stop was also called.
        /// </summary>
        ~SUIAdapter()
        {
            QE.Verify(!m_GCHandle.IsAllocated);
            QE.Verify(m_EngineCallbacks.pOnStart == null);
            QE.Verify(m_EngineCallbacks.pOnStop == null);
            QE.Verify(m_EngineCallbacks.pOnTimeout == null);
            QE.Verify(m_EngineCallbacks.pOnMessageProcess == null);
            QE.Verify(m_EngineCallbacks.pOnMessageClear == null);
        }

        public IntPtr Create()
        {
            // A second Create without Destroy would leak the first handle, so it is rejected.
            QE.Verify(!m_GCHandle.IsAllocated);
            m_GCHandle = GCHandle.Alloc(this);
            return GCHandle.ToIntPtr(m_GCHandle);
        }

        /// <summary>
        /// After this the context pointer given to native code no longer resolves to this object.
        /// </summary>
        public void Destroy()
        {
            QE.Verify(m_GCHandle.IsAllocated);
            m_GCHandle.Free();
        }

        protected bool Start(in ADAPTER_ENGINE_CALLBACKS callbacks, IntPtr engineContext)
        {
            QE.Verify(m_GCHandle.IsAllocated);
            // Start is only allowed from the stopped state.
            QE.Verify(m_EngineCallbacks.pOnStart == null);
            QE.Verify(m_EngineCallbacks.pOnStop == null);
            QE.Verify(m_EngineCallbacks.pOnTimeout == null);
            QE.Verify(m_EngineCallbacks.pOnMessageProcess == null);
            QE.Verify(m_EngineCallbacks.pOnMessageClear == null);
            m_EngineCallbacks = callbacks;
            m_EngineContext = engineContext;
            QE.Verify(m_EngineCallbacks.pOnStart != null);
            QE.Verify(m_EngineCallbacks.pOnStop != null);
            QE.Verify(m_EngineCallbacks.pOnTimeout != null);
            QE.Verify(m_EngineCallbacks.pOnMessageProcess != null);
            QE.Verify(m_EngineCallbacks.pOnMessageClear != null);
            // If the subclass refuses to start, the callbacks are cleared so the adapter counts as
            // stopped and can be started again.
            if (OnInternalStart() == true)
                return true;
            m_EngineCallbacks.pOnStart = null;
            m_EngineCallbacks.pOnStop = null;
            m_EngineCallbacks.pOnTimeout = null;
            m_EngineCallbacks.pOnMessageProcess = null;
            m_EngineCallbacks.pOnMessageClear = null;
            return false;
        }

        protected void Stop()
        {
            QE.Verify(m_GCHandle.IsAllocated);
            // pOnTimeout serves as the started flag, so calling Stop when not started, or twice,
            // does nothing.
            if (m_EngineCallbacks.pOnTimeout != null)
            {
                OnInternalStop();
                m_EngineCallbacks.pOnStart = null;
                m_EngineCallbacks.pOnStop = null;
                m_EngineCallbacks.pOnTimeout = null;
                m_EngineCallbacks.pOnMessageProcess = null;
                m_EngineCallbacks.pOnMessageClear = null;
            }
        }

        virtual protected bool OnInternalStart()
        {
            return true;
        }

        virtual protected void OnInternalStop()
        {
        }

        /// <summary>
        /// These forwarders call the engine with the context it supplied to Start and may only be
        /// used while started.
        /// </summary>
        protected void OnStart()
        {
            QE.Verify(m_EngineCallbacks.pOnStart != null);
            m_EngineCallbacks.pOnStart(m_EngineContext);
        }

        protected void OnStop()
        {
            QE.Verify(m_EngineCallbacks.pOnStop != null);
            m_EngineCallbacks.pOnStop(m_EngineContext);
        }

        protected void OnTimeout(IntPtr param)
        {
            QE.Verify(m_EngineCallbacks.pOnTimeout != null);
            m_EngineCallbacks.pOnTimeout(m_EngineContext, param);
        }

        protected void OnMessage(uint msgID, IntPtr param1, IntPtr param2)
        {
            QE.Verify(m_EngineCallbacks.pOnMessageProcess != null);
            m_EngineCallbacks.pOnMessageProcess(m_EngineContext, msgID, param1, param2);
        }

        protected void ClearMessage(int bProcessed, uint messageID, IntPtr param1, IntPtr param2)
        {
            // Unlike the other forwarders this tolerates a stopped adapter and silently skips the
            // call.
            if (m_EngineCallbacks.pOnMessageClear != null)
                m_EngineCallbacks.pOnMessageClear(m_EngineContext, bProcessed, messageID, param1, param2);
        }

        //=========================================================================
        static int StartProc(IntPtr context, in ADAPTER_ENGINE_CALLBACKS callbacks, IntPtr engineContext)
        {
            QE.Verify(context != IntPtr.Zero);

            // The context is the IntPtr from Create, which maps back to the adapter instance.
            SUIAdapter instance = ClassConvert.IntPtrToClass<SUIAdapter>(context);
            // Native code receives 1 for success and 0 for failure.
            return instance.Start(in callbacks, engineContext) ? 1 : 0;
        }

        //=========================================================================
        static void StopProc(IntPtr context)
        {
            QE.Verify(context != IntPtr.Zero);

            SUIAdapter instance = ClassConvert.IntPtrToClass<SUIAdapter>(context);
            instance.Stop();
        }

        //=========================================================================
        static IntPtr StartTimerProc(IntPtr context, uint timerLength, IntPtr param)
        {
            // The timer handle comes from the subclass and is passed back unchanged to
            // StopTimerProc.
            QE.Verify(context != IntPtr.Zero);

            SUIAdapter instance = ClassConvert.IntPtrToClass<SUIAdapter>(context);
            return instance.StartTimer(timerLength, param);
        }

        //=========================================================================
        static void StopTimerProc(IntPtr context, IntPtr hTimer)
        {
            QE.Verify(context != IntPtr.Zero);

            SUIAdapter instance = ClassConvert.IntPtrToClass<SUIAdapter>(context);
            instance.StopTimer(hTimer);
        }

        //=========================================================================
        static int SendMessageProc(IntPtr context, uint messageID, IntPtr param1, IntPtr param2)
        {
            QE.Verify(context != IntPtr.Zero);

            SUIAdapter instance = ClassConvert.IntPtrToClass<SUIAdapter>(context);
            // The subclass's bool result is returned as 1 or 0.
            return instance.SendMessage(messageID, param1, param2) ? 1 : 0;
        }

        //=========================================================================
        protected abstract IntPtr StartTimer(uint timerLength, IntPtr param);
        protected abstract void StopTimer(IntPtr hTimer);
        protected abstract bool SendMessage(uint messageID, IntPtr param1, IntPtr param2);

        /// <summary>
        /// Native code receives this table once; each entry resolves the context to an instance and
        /// calls the matching method, and the static readonly field keeps the delegates reachable.
        /// </summary>
        public static readonly ADAPTER_CALLBACKS CALLBACKS = new ADAPTER_CALLBACKS
        {
            Start = StartProc,
            Stop = StopProc,
            StartTimer = StartTimerProc,
            StopTimer = StopTimerProc,
            SendMessage = SendMessageProc
        };
    }
}
