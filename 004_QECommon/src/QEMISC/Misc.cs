/*
 * Wraps a native library, reached through the API static import, in managed classes: a window
 * attachment that forwards window and mouse events, process launching, monitor and power-state
 * listeners, and an OS-level window with the main event loop. Each listener or window class pins
 * itself with a GCHandle and passes the handle's pointer to native code as the context of its
 * callbacks. Static callback procs turn that context back into the instance and forward to its
 * managed delegates. Create or Attach must be paired with Destroy or Detach, because the
 * finalizers check that the handle was freed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using QEDebug;
using QECommon;
using static QEMISC.API;

namespace QEMISC
{
    public class NativeWindow
    {
        /// <summary>
        /// Allocated in Attach and freed in Detach; its pointer is the context every native
        /// callback receives.
        /// </summary>
        private GCHandle m_GCHandle;
        private IntPtr m_hNativeWindow;
        private WindowEventDelegates m_Callbacks;
        /// <summary>
        /// Held in a field so the delegates inside stay referenced for as long as the window is
        /// attached.
        /// </summary>
        private WINDOW_EVENT_CALLBACKS m_NativeCallbacks;
        public delegate int OnWindowEventDelegate();
        public delegate int OnMouseEventDelegate(POINT point);
        public struct WindowEventDelegates
        {
            public OnWindowEventDelegate OnAppClose;
            public OnWindowEventDelegate OnReady;
            public OnWindowEventDelegate OnDeactivate;
            public OnMouseEventDelegate OnMouseLeftButtonDown;
            public OnMouseEventDelegate OnMouseRightButtonDown;
        }
        ~NativeWindow()
        {
            QE.Verify(!m_GCHandle.IsAllocated);
        }
        /// <summary>
        /// Returns false, with every field reset, when the native attach returns a null handle, so
        /// Attach can then be called again.
        /// </summary>
        public bool Attach(IntPtr windowHandle, in WindowEventDelegates callbacks)
        {
            QE.Verify(windowHandle != IntPtr.Zero);
            QE.Verify(!m_GCHandle.IsAllocated);
            QE.Verify(m_hNativeWindow==IntPtr.Zero);
            m_Callbacks = callbacks;

            // The handle keeps this object alive while native code holds its pointer, which is
            // what lets the static procs find it again.
            m_GCHandle = GCHandle.Alloc(this);
            // Only events that have a managed delegate get a native proc, so native code sees null
            // for the rest.
            m_NativeCallbacks = BuildNativeCallbacks(m_Callbacks);
            IntPtr hNativeWindow = QEMISCAttachWindow(windowHandle, m_NativeCallbacks, GCHandle.ToIntPtr(m_GCHandle));
            if (hNativeWindow == IntPtr.Zero) 
            {
                m_GCHandle.Free();
                m_Callbacks = default;
                m_NativeCallbacks = default;
                return false;
            }
            m_hNativeWindow = hNativeWindow;
            return true;
        }
        public void Detach()
        {
            // Does nothing when not attached, so calling it twice is harmless.
            if (m_hNativeWindow != IntPtr.Zero) 
            {
                QE.Verify(m_GCHandle.IsAllocated);
                // The native side is detached before the handle is freed, so no callback can
                // arrive with a context that no longer maps to a live object.
                QEMISCDetachWindow(m_hNativeWindow);
                m_hNativeWindow = IntPtr.Zero;
                m_Callbacks = default;
                m_NativeCallbacks = default;
                m_GCHandle.Free ();
            }
        }
        public bool IsAttached()
        {
            return (m_hNativeWindow != IntPtr.Zero);
        }
        public void Activate()
        {
            QE.Verify(m_hNativeWindow != IntPtr.Zero);
            QEMISCActivateWindow(m_hNativeWindow);
        }
        public void Deactivate()
        {
            QE.Verify(m_hNativeWindow != IntPtr.Zero);
            QEMISCDeactivateWindow(m_hNativeWindow);
        }
        public SIZE GetMinSize()
        {
            QE.Verify(m_hNativeWindow != IntPtr.Zero);
            return QEMISCGetWindowMinSize(m_hNativeWindow);
        }
        public void SetMinSize(in SIZE size)
        {
            QE.Verify(m_hNativeWindow != IntPtr.Zero);
            QEMISCSetWindowMinSize(m_hNativeWindow, size);
        }
        public RECT GetFrame()
        {
            QE.Verify(m_hNativeWindow != IntPtr.Zero);
            return QEMISCGetWindowFrame(m_hNativeWindow);
        }
        public void SetFrame(in RECT frame)
        {
            QE.Verify(m_hNativeWindow != IntPtr.Zero);
            QEMISCSetWindowFrame(m_hNativeWindow, frame);
        }
        public double GetTitleBarHeight()
        {
            QE.Verify(m_hNativeWindow != IntPtr.Zero);
            return QEMISCGetWindowTitleBarHeight(m_hNativeWindow);
        }
        public void SetBorderless()
        {
            QE.Verify(m_hNativeWindow != IntPtr.Zero);
            QEMISCSetWindowBorderless(m_hNativeWindow);
        }
        public void SetCornerRadius(double radius)
        {
            QE.Verify(m_hNativeWindow != IntPtr.Zero);
            QEMISCSetWindowCornerRadius(m_hNativeWindow, radius);
        }
        /// <summary>
        /// Each proc returns the delegate's result, or QE_TRUE when the delegate is null, which can
        /// happen once Detach has cleared m_Callbacks.
        /// </summary>
        private static int OnAppCloseProc(IntPtr context)
        {
            QE.Verify(context != IntPtr.Zero);
            var obj = ClassConvert.IntPtrToClass<NativeWindow>(context);
            return obj.m_Callbacks.OnAppClose?.Invoke() ?? QE_TRUE;
        }
        private static int OnReadyProc(IntPtr context)
        {
            QE.Verify(context != IntPtr.Zero);
            var obj = ClassConvert.IntPtrToClass<NativeWindow>(context);
            return obj.m_Callbacks.OnReady?.Invoke() ?? QE_TRUE;
        }
        private static int OnDeactivateProc(IntPtr context)
        {
            QE.Verify(context != IntPtr.Zero);
            var obj = ClassConvert.IntPtrToClass<NativeWindow>(context);
            return obj.m_Callbacks.OnDeactivate?.Invoke() ?? QE_TRUE;
        }
        private static int OnMouseLeftButtonDownProc(IntPtr context, POINT point)
        {
            QE.Verify(context != IntPtr.Zero);
            var obj = ClassConvert.IntPtrToClass<NativeWindow>(context);
            return obj.m_Callbacks.OnMouseLeftButtonDown?.Invoke(point) ?? QE_TRUE;
        }
        private static int OnMouseRightButtonDownProc(IntPtr context, POINT point)
        {
            QE.Verify(context != IntPtr.Zero);
            var obj = ClassConvert.IntPtrToClass<NativeWindow>(context);
            return obj.m_Callbacks.OnMouseRightButtonDown?.Invoke(point) ?? QE_TRUE;
        }
        /// <summary>
        /// Builds the native struct from the managed delegates: for example, if only OnReady and
        /// OnDeactivate are set, just those two entries are filled and the three others stay at
        /// their default.
        /// </summary>
        private static WINDOW_EVENT_CALLBACKS BuildNativeCallbacks(in WindowEventDelegates m)
        {
            WINDOW_EVENT_CALLBACKS callbacks = new WINDOW_EVENT_CALLBACKS();
            if (m.OnAppClose != null)
            {
                callbacks.OnAppClose = OnAppCloseProc;
            }
            if (m.OnReady != null) 
            {
                callbacks.OnReady = OnReadyProc;
            }
            if (m.OnDeactivate != null)
            {
                callbacks.OnDeactivate = OnDeactivateProc;
            }
            if (m.OnMouseLeftButtonDown != null)
            {
                callbacks.OnMouseLeftButtonDown = OnMouseLeftButtonDownProc;
            }
            if (m.OnMouseRightButtonDown != null)
            {
                callbacks.OnMouseRightButtonDown = OnMouseRightButtonDownProc;
            }
            return callbacks;
        }
    }
    public class ProcessLauncher
    {
        /// <summary>
        /// Passes IntPtr.Zero where the other overload receives the exit code, and returns true for
        /// any nonzero native result.
        /// </summary>
        public static bool Launch(string path, string? args, bool bShow)
        {
            return (QEMISCLaunchProcess(path, args, bShow ? QE_TRUE : QE_FALSE, IntPtr.Zero) != QE_FALSE);
        }
        /// <summary>
        /// The exit code comes back through the out parameter; the result is true for any nonzero
        /// native return.
        /// </summary>
        public static bool Launch(string path, string? args, bool bShow, out uint exitCode)
        {
            return (QEMISCLaunchProcess(path, args, bShow ? QE_TRUE : QE_FALSE, out exitCode) != QE_FALSE);
        }
    }
    public class OSCProcess
    {
        public static bool Launch(string name)
        {
            return (QEMISCLaunchOSCProcess(name) != QE_FALSE);
        }
    }
    public class OSCMonitorListener
    {
        private GCHandle m_GCHandle;
        private OnMonitorChangedDelegate m_pMonitorChanged;
        ~OSCMonitorListener()
        {
            QE.Verify(!m_GCHandle.IsAllocated);
        }
        public delegate void OnMonitorChangedDelegate();
        /// <summary>
        /// The native listener is created before pNotify is stored, and pNotify is only stored when
        /// creation succeeds; on failure the handle is freed and false is returned.
        /// </summary>
        public bool Create(OnMonitorChangedDelegate pNotify = null)
        {
            QE.Verify(!m_GCHandle.IsAllocated);
            QE.Verify(m_hListener == IntPtr.Zero);

            m_GCHandle = GCHandle.Alloc(this);
            m_hListener = QEMISCCreateMonitorListener(CALLBACKS, GCHandle.ToIntPtr(m_GCHandle));
            if (m_hListener == IntPtr.Zero)
            {
                m_GCHandle.Free();
                return false;
            }
            m_pMonitorChanged = pNotify;
            return true;
        }
        /// <summary>
        /// Unlike Create, expects a live listener, so it must not be called twice or without a
        /// successful Create.
        /// </summary>
        public void Destroy()
        {
            QE.Verify(m_GCHandle.IsAllocated);
            QE.Verify(m_hListener != IntPtr.Zero);
            if (m_pMonitorChanged != null) 
            {
                m_pMonitorChanged = null;
            }
            QEMISCDestroyMonitorListener(m_hListener);
            m_hListener = IntPtr.Zero;
            m_GCHandle.Free();
        }
        /// <summary>
        /// Returns null when the native side gives no list, and an empty list when Count is zero or
        /// negative or the array pointer is null.
        /// </summary>
        public List<MONITOR> GetMonitors()
        {
            IntPtr pMonitorList = QEMISCGetMonitors(m_hListener);
            if (pMonitorList == IntPtr.Zero) 
            {
                return null;
            }
            List<MONITOR> monitors = new List<MONITOR>();
            MONITOR_LIST list = Marshal.PtrToStructure<MONITOR_LIST>(pMonitorList);
            if (list.Monitors != IntPtr.Zero && list.Count > 0) 
            {
                int size = Marshal.SizeOf<MONITOR>();
                // Entries sit back to back, so entry i is read at Monitors plus i times the
                // marshalled size; if MONITOR marshals to 20 bytes, the third entry (i = 2) is
                // read at Monitors + 40.
                for (int i = 0; i < list.Count; i++) 
                {
                    MONITOR monitor = Marshal.PtrToStructure<MONITOR>(list.Monitors + (i * size));
                    monitors.Add (monitor);
                }
            }
            // Every entry is copied into managed structs before the native list is released, so
            // nothing in the returned list points at native memory.
            QEMISCReleaseMonitors(m_hListener, pMonitorList);
            return monitors;
        }
        /// <summary>
        /// Does nothing when no delegate was given to Create.
        /// </summary>
        public void MonitorChangedProc()
        {
            if (m_pMonitorChanged != null)
            {
                m_pMonitorChanged();
            }
        }
        private static void OnMonitorChangedProc(IntPtr context)
        {
            QE.Verify(context != IntPtr.Zero);
            var obj = ClassConvert.IntPtrToClass<OSCMonitorListener>(context);
            obj.MonitorChangedProc();
        }
        /// <summary>
        /// Declared with Pack = 1, so Monitors sits right after the 4-byte Count with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct MONITOR_LIST
        {
            public int Count;
            public IntPtr Monitors;
        }
        private IntPtr m_hListener = IntPtr.Zero;
        /// <summary>
        /// One static struct serves all instances, and its delegate stays referenced for the life
        /// of the process; the context pointer tells instances apart.
        /// </summary>
        private static readonly MONITOR_CALLBACKS CALLBACKS = new MONITOR_CALLBACKS() { OnMonitorChanged = OnMonitorChangedProc };
    }
    public class OSCWindow
    {
        /// <summary>
        /// Returns false when the native call gives a null handle, which leaves the object ready
        /// for another Create.
        /// </summary>
        public bool Create(uint x, uint y, uint width, uint height)
        {
            QE.Verify(m_hWindow == IntPtr.Zero);
            m_hWindow = QEMISCCreateOSCWindow(x, y, width, height);
            return (m_hWindow != IntPtr.Zero);
        }
        /// <summary>
        /// Does nothing when no window exists, and clears the handle so a later Create is allowed.
        /// </summary>
        public void Destory()
        {
            if (m_hWindow != IntPtr.Zero) 
            {
                QEMISCDestoryOSCWindow(m_hWindow);
                m_hWindow = IntPtr.Zero;
            }
        }
        public IntPtr GetHandle()
        {
            return m_hWindow;
        }
        /// <summary>
        /// No window handle is passed, so this acts on the process's main loop and not on this
        /// window.
        /// </summary>
        public void StartMainEventLoop()
        {
            QEMISCStartMainEventLoop();
        }
        public void StopMainEventLoop()
        {
            QEMISCStopMainEventLoop();
        }
        private IntPtr m_hWindow = IntPtr.Zero;
    }
    public class PowerStateListener
    {
        private GCHandle m_GCHandle;
        private OnPowerStateChangedDelegate m_pPowerStateChanged;
        public delegate void OnPowerStateChangedDelegate(QEPowerState eState);
        ~PowerStateListener()
        {
            QE.Verify(m_hListener == IntPtr.Zero);
            QE.Verify(!m_GCHandle.IsAllocated);
        }
        /// <summary>
        /// The delegate is stored before the native listener exists, so a callback that arrives
        /// during creation already finds it; if creation fails, the handle and the delegate are
        /// both cleared again.
        /// </summary>
        public bool Create(OnPowerStateChangedDelegate onChanged)
        {
            QE.Verify(!m_GCHandle.IsAllocated);
            QE.Verify(m_hListener == IntPtr.Zero);
            QE.Verify(m_pPowerStateChanged == null);

            m_pPowerStateChanged = onChanged;
            m_GCHandle = GCHandle.Alloc(this);
            m_hListener = QEMISCCreatePowerStateListener(CALLBACKS, GCHandle.ToIntPtr(m_GCHandle));
            if (m_hListener == IntPtr.Zero)
            {
                Log.Error($"Power state listener create failed.");
                m_GCHandle.Free();
                m_pPowerStateChanged = null;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Keyed on the GCHandle, so calling it twice or without a successful Create does nothing.
        /// </summary>
        public void Destroy()
        {
            if (m_GCHandle.IsAllocated) 
            {
                QE.Verify(m_hListener != IntPtr.Zero);
                QEMISCDestroyMonitorListener(m_hListener);
                m_hListener = IntPtr.Zero;
                m_GCHandle.Free();
                m_pPowerStateChanged = null;
            }
        }
        public QEPowerState GetCurrentPowerState()
        {
            QE.Verify(m_hListener != IntPtr.Zero);
            return QEMISCQueryPowerState(m_hListener);
        }
        /// <summary>
        /// Subclasses can override this to handle changes; the base version requires that Create
        /// was given a delegate.
        /// </summary>
        protected virtual void OnPowerStateChanged(QEPowerState eState)
        {
            QE.Verify(m_pPowerStateChanged != null);
            m_pPowerStateChanged(eState);
        }

        private static void OnPowerStateChangedProc(IntPtr context, QEPowerState eState)
        {
            QE.Verify(context != IntPtr.Zero);
            var obj=ClassConvert.IntPtrToClass<PowerStateListener>(context);
            obj.OnPowerStateChanged(eState);
        }
        private IntPtr m_hListener = IntPtr.Zero;
        /// <summary>
        /// Shared by all instances and kept alive by the static field, like the monitor listener's
        /// callbacks.
        /// </summary>
        private static readonly QE_POWER_STATE_CALLBACKS CALLBACKS = new QE_POWER_STATE_CALLBACKS { OnPowerStateChanged = OnPowerStateChangedProc };
    }
}
