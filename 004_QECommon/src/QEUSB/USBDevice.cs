/*
 * Wraps the native USBDevice library's listener, binder and device handles in managed classes and
 * routes native callbacks into virtual methods. A Listener is opened on an IPC port. A Binder then
 * attaches to that listener for one vendor and product ID and receives OnDeviceConnected with a
 * device handle. A Device registers callbacks on such a handle to hear of disconnection and of
 * audio or HID interfaces. Binder and Device each hold a GCHandle to themselves whose pointer
 * serves as the native callback context, and static callback procs turn that pointer back into the
 * instance. Listener, Binder and Device must be torn down with Destroy or Unbind, because their
 * finalizers only verify that this happened.
 */
using QECommon;
using QEDebug;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;

namespace QEUSB
{
    internal partial class API
    {
        /// <summary>
        /// Native BOOL results; callers in this file treat any value other than HM_FALSE as
        /// success.
        /// </summary>
        public const int HM_TRUE = 1;
        public const int HM_FALSE = 0;

        private const string DLL_NAME = "USBDevice";

        /// <summary>
        /// Some entry points use source-generated LibraryImport, which needs the partial class, and
        /// others use classic DllImport; both bind stdcall exports of the same library.
        /// </summary>
        [LibraryImport(DLL_NAME)]
        [UnmanagedCallConv(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        public static partial void QEUDUninitialize();

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEUDCreateListener(IntPtr hService, UInt32 tryActivateAudioDeviceTimes);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 QEUDDestroyListener(IntPtr hListener);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEUDBindUSB(IntPtr hListener, UInt16 vendorID, UInt16 productID, in BINDER_CALLBACKS callbacks, IntPtr context);

        [LibraryImport(DLL_NAME)]
        [UnmanagedCallConv(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        public static partial Int32 QEUDUnbindUSB(IntPtr hBinder);

        /// <summary>
        /// A DllImport Boolean return uses the default 4-byte Win32 BOOL marshalling.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern Boolean QEUDGetBindDeviceID(IntPtr hBinder, out UInt16 vendorID, out UInt16 productID);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QEUDGetDeviceInfo(IntPtr hDevice);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 QEUDRegisterDeviceCallback(IntPtr hDevice, in DEVICE_CALLBACKS callbacks, IntPtr context);

        [LibraryImport(DLL_NAME)]
        [UnmanagedCallConv(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        public static partial Int32 QEUDUnregisterDeviceCallback(IntPtr hDevice);

        /// <summary>
        /// Utf8StringMarshaller passes logPath as a null-terminated UTF-8 string.
        /// </summary>
        [LibraryImport(DLL_NAME)]
        [UnmanagedCallConv(CallConvs = new Type[] { typeof(CallConvStdcall) })]
        internal static unsafe partial Int32 QEUDInitialize([MarshalUsing(typeof(Utf8StringMarshaller))] string logPath);
    }

    /// <summary>
    /// USB设备插拔监听的全局管理
    /// </summary>
    public class Global
    {
        //
        // 要使用Quantum USB设备的库，调用全局初始化函数
        //
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Boolean Initialize(string logPath)
        {
            // Any nonzero native result counts as success, not only HM_TRUE.
            return (API.QEUDInitialize(logPath) != API.HM_FALSE);
        }

        //
        // 要使用Quantum USB设备的库，调用全局反初始化函数
        //
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Uninitialize()
        {
            API.QEUDUninitialize();
        }
    }

    /// <summary>
    /// Owns one native listener handle. The finalizer asserts that Destroy ran, since it does not
    /// release the handle itself.
    /// </summary>
    public class Listener
    {
        /// <summary>
        /// Public so that Binder.Create can read it and pass it to QEUDBindUSB.
        /// </summary>
        public IntPtr /* HUSBLISTENER */ m_hListener;

        public Listener()
        {
            m_hListener = IntPtr.Zero;
        }

        ~Listener()
        {
            QEDebug.QE.Verify(m_hListener == IntPtr.Zero);
        }

        public Boolean Create(UInt16 ipcPort, UInt32 tryActivateAudioDeviceTimes = 0)
        {
            // The port number travels in the hService slot as a pointer-sized integer, so port
            // 5000 becomes (IntPtr)5000. An earlier m_hListener is overwritten without being
            // destroyed, so call Destroy before creating again.
            m_hListener = API.QEUDCreateListener((IntPtr)ipcPort, tryActivateAudioDeviceTimes);
            return (m_hListener != IntPtr.Zero);
        }

        public void Destroy()
        {
            // Resetting the field after destruction makes a second Destroy a no-op.
            if (m_hListener != IntPtr.Zero)
            {
                QEDebug.QE.Verify(API.QEUDDestroyListener(m_hListener) != API.HM_FALSE);

                m_hListener = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// Binds a listener to one USB vendor and product pair and forwards device arrivals to the
    /// overridable OnDeviceConnected.
    /// </summary>
    public class Binder
    {
        public IntPtr /* HBINDER */ m_hBinder;
        /// <summary>
        /// A normal GCHandle to this Binder. Its IntPtr is the native callback context, and while
        /// it is allocated it roots the object, so the finalizer can run only after the handle is
        /// freed or if it was never allocated.
        /// </summary>
        private GCHandle m_GCHandle;

        public Binder()
        {
            m_hBinder = IntPtr.Zero;
        }

        ~Binder()
        {
            QEDebug.QE.Verify(m_hBinder == IntPtr.Zero);
            QEDebug.QE.Verify(m_GCHandle.IsAllocated == false);
        }

        public Boolean Create(Listener listener, UInt16 vendorID, UInt16 productID)
        {
            // A Binder binds once, and its listener must already be created; calling Create again
            // without Destroy fails these checks.
            QEDebug.QE.Verify(m_hBinder == IntPtr.Zero);
            QEDebug.QE.Verify(m_GCHandle.IsAllocated == false);
            QEDebug.QE.Verify(listener.m_hListener != IntPtr.Zero);

            // Allocated before the call because its pointer is the context argument; if the bind
            // fails, it is freed again so the object is not left rooted.
            m_GCHandle = GCHandle.Alloc(this);

            // CALLBACKS lives in a static field, so its delegates stay reachable for the life of
            // the process and the function pointers given to native code remain valid.
            IntPtr hBinder = API.QEUDBindUSB(
                listener.m_hListener,
                vendorID, productID,
                in CALLBACKS,
                GCHandle.ToIntPtr(m_GCHandle));
            if (hBinder != IntPtr.Zero)
            {
                m_hBinder = hBinder;
                return true;
            }
            else
            {
                m_GCHandle.Free();
                return false;
            }
        }

        public void Destroy()
        {
            if (m_hBinder != IntPtr.Zero)
            {
                // The unbind runs before Free, so the context pointer stays valid for as long as
                // the native binder holds it.
                QEDebug.QE.Verify(API.QEUDUnbindUSB(m_hBinder) != API.HM_FALSE);
                m_hBinder = IntPtr.Zero;

                m_GCHandle.Free();
            }
        }

        public void GetID(out UInt16 VendorID, out UInt16 ProductID)
        {
            // The IDs are read back from the native binder, so this call is valid only while
            // bound.
            QEDebug.QE.Verify(m_hBinder != IntPtr.Zero);
            QEDebug.QE.Verify(API.QEUDGetBindDeviceID(m_hBinder, out VendorID, out ProductID));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Boolean IsCreated()
        {
            return m_hBinder != IntPtr.Zero;
        }

        //
        // Binder的回调函数
        //
        protected virtual void OnDeviceConnected(IntPtr hDevice) { }

        //
        // 包含有static变量的回调函数
        //
        private static void OnDeviceConnectedProc(IntPtr context, IntPtr hDevice)
        {
            // Recovers the Binder from the GCHandle context and dispatches virtually, so the
            // subclass's OnDeviceConnected override runs.
            QEDebug.QE.Verify(context != IntPtr.Zero);
            ClassConvert.IntPtrToClass<Binder>(context).OnDeviceConnected(hDevice);
        }

        //
        // 静态的类成员变量
        //
        private static BINDER_CALLBACKS CALLBACKS = new BINDER_CALLBACKS()
        {
            OnDeviceConnected = OnDeviceConnectedProc,
        };
    }

    /// <summary>
    /// Registers callbacks on a device handle supplied by native code, such as the one passed to
    /// Binder.OnDeviceConnected, and turns them into overridable notifications.
    /// </summary>
    public class Device
    {
        public IntPtr /* HDEVICE */ m_hDevice;
        /// <summary>
        /// Same self-handle pattern as in Binder: it serves as the callback context and keeps the
        /// Device alive while registered.
        /// </summary>
        private GCHandle m_GCHandle;

        public Device()
        {
            m_hDevice = IntPtr.Zero;
        }

        ~Device()
        {
            QEDebug.QE.Verify(m_hDevice == IntPtr.Zero);
            QEDebug.QE.Verify(m_GCHandle.IsAllocated == false);
        }

        //
        // 绑定为USB设备。
        //
        public Boolean Bind(IntPtr hDevice)
        {
            // Uses the class's static readonly callback table, whose delegates stay reachable for
            // the process lifetime; subclasses can pass their own table to the protected overload.
            return Bind(hDevice, in CALLBACKS);
        }

        public void Unbind()
        {
            if (m_hDevice != IntPtr.Zero)
            {
                // Only the callback registration is undone and the handle is then forgotten; the
                // GCHandle is freed after unregistering, so the context is valid throughout the
                // registration.
                QEDebug.QE.Verify(API.QEUDUnregisterDeviceCallback(m_hDevice) != API.HM_FALSE);
                m_hDevice = IntPtr.Zero;

                m_GCHandle.Free();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DEVICE_INFO GetDeviceInfo()
        {
            QEDebug.QE.Verify(m_hDevice != IntPtr.Zero);
            return GetDeviceInfo(m_hDevice);
        }

        //
        // Device的回调函数
        //
        protected virtual void OnDeviceDisconnected() { }

        /// <summary>
        /// The default implementations ignore the notification; subclasses override the ones they
        /// need.
        /// </summary>
        protected virtual void OnAudioDeviceConnected(String audioDeviceID, UInt32 /* QUANTUM_MEDIA_INTERFACE */ mediaInterface, Boolean bCapture) { }
        protected virtual void OnAudioDeviceDisconnected(String audioDeviceID, Boolean bCapture) { }

        protected virtual void OnHIDDeviceConnected(String hidDeviceID,
        UInt32 /* QUANTUM_MEDIA_INTERFACE */ mediaInterface,
        UInt16 usagePage,
        UInt16 usage) { }

        protected virtual void OnHIDDeviceDisconnected(String hidDeviceID) { }

        //
        // 绑定为USB设备。
        //
        protected Boolean Bind(IntPtr hDevice, in DEVICE_CALLBACKS callbacks)
        {
            // A Device holds one registration at a time, so Unbind must run before binding another
            // handle.
            QEDebug.QE.Verify(m_hDevice == IntPtr.Zero);
            QEDebug.QE.Verify(m_GCHandle.IsAllocated == false);

            m_GCHandle = GCHandle.Alloc(this);

            if (API.QEUDRegisterDeviceCallback(hDevice,
                                                in callbacks,
                                                GCHandle.ToIntPtr(m_GCHandle)) != API.HM_FALSE)
            {
                m_hDevice = hDevice;
                return true;
            }
            else
            {
                // A failed registration frees the handle immediately, so the object is not kept
                // alive by an unused root.
                m_GCHandle.Free();
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DEVICE_INFO GetDeviceInfo(IntPtr /* HDEVICE */ device)
        {
            QEDebug.QE.Verify(device != IntPtr.Zero);
            IntPtr pDeviceInfo = API.QEUDGetDeviceInfo(device);
            QEDebug.QE.Verify(pDeviceInfo != IntPtr.Zero);

            // Marshal.PtrToStructure copies the native data into a new DEVICE_INFO, so later
            // changes in native memory are not reflected in the returned value.
            return Marshal.PtrToStructure<DEVICE_INFO>(pDeviceInfo);
        }

        //
        // 包含有static变量的回调函数
        //
        private static void OnDeviceDisconnectedProc(IntPtr context)
        {
            QEDebug.QE.Verify(context != IntPtr.Zero);
            // The context is the pointer from m_GCHandle, so this resolves to the Device that
            // registered these callbacks.
            ClassConvert.IntPtrToClass<Device>(context).OnDeviceDisconnected();
        }

        private static void OnAudioDeviceConnectedProc(IntPtr context, String audioDeviceID, UInt32 /* QUANTUM_MEDIA_INTERFACE */ mediaInterface, int bCapture)
        {
            QEDebug.QE.Verify(context != IntPtr.Zero);
            Device device = ClassConvert.IntPtrToClass<Device>(context);
            QEDebug.QE.Verify(audioDeviceID != null);
            // Any nonzero bCapture becomes true; for example, both 1 and -1 map to true.
            device.OnAudioDeviceConnected(audioDeviceID, mediaInterface, (bCapture != API.HM_FALSE));
        }

        private static void OnAudioDeviceDisconnectedProc(IntPtr context, String audioDeviceID, int bCapture)
        {
            QEDebug.QE.Verify(context != IntPtr.Zero);
            Device device = ClassConvert.IntPtrToClass<Device>(context);
            QEDebug.QE.Verify(audioDeviceID != null);
            device.OnAudioDeviceDisconnected(audioDeviceID, (bCapture != API.HM_FALSE));
        }

        private static void OnHIDDeviceConnectedProc(IntPtr context, String hidDeviceID,
            UInt32 /* QUANTUM_MEDIA_INTERFACE */ mediaInterface,
            UInt16 usagePage,
            UInt16 usage)
        {
            QEDebug.QE.Verify(context != IntPtr.Zero);
            Device device = ClassConvert.IntPtrToClass<Device>(context);
            // The ID string must be non-null before it reaches the override.
            QEDebug.QE.Verify(hidDeviceID != null);
            device.OnHIDDeviceConnected(hidDeviceID, mediaInterface, usagePage, usage);
        }

        private static void OnHIDDeviceDisconnectedProc(IntPtr context, String hidDeviceID)
        {
            QEDebug.QE.Verify(context != IntPtr.Zero);
            Device device = ClassConvert.IntPtrToClass<Device>(context);
            QEDebug.QE.Verify(hidDeviceID != null);
            // The override receives the same ID string it was given on connection, if native code
            // reports it unchanged.
            device.OnHIDDeviceDisconnected(hidDeviceID);
        }

        //
        // 静态的类成员变量
        //
        private static readonly DEVICE_CALLBACKS CALLBACKS = new DEVICE_CALLBACKS()
        {
            OnDeviceDisconnected = OnDeviceDisconnectedProc,
            OnAudioDeviceConnected = OnAudioDeviceConnectedProc,
            OnAudioDeviceDisconnected = OnAudioDeviceDisconnectedProc,
            OnHIDDeviceConnected = OnHIDDeviceConnectedProc,
            OnHIDDeviceDisconnected = OnHIDDeviceDisconnectedProc,
        };
    }
}
