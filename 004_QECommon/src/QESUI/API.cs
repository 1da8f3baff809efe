/*
 * Declares the managed entry points into the native StateUI library: one static extern per
 * exported function, all using the StdCall convention and marshaled by the runtime from the
 * attributes on each parameter. Every native object crosses the boundary as an opaque IntPtr
 * handle, and the parameters show how these chain. The engine handle from QESUICreateEngine feeds
 * registration, start, stop, window creation and the engine-level create calls. A window handle
 * from QESUICreateWindow feeds image and GIF loading and the grid, locator, view, stylist, text
 * box, shape and hot-area creators. A state handle feeds the WithinState creators and the Attach,
 * Bind and Release calls. Callbacks reach native code as delegates, either passed directly or
 * inside the *_CALLBACKS structs, which go by readonly reference.
 */
using System;
using System.Runtime.InteropServices;

namespace QESUI
{
    /// <summary>
    /// Holds only constants and extern declarations and keeps no state of its own, so all state
    /// lives behind the native handles. It has no access modifier, which makes it internal to its
    /// assembly.
    /// </summary>
    class API
    {
        /// <summary>
        /// HM_TRUE and HM_FALSE are the values for the int flag parameters whose names start with
        /// b, such as bFinished, bTask, bShow, bEnable, bOnce and bDynamic. Those parameters are
        /// int rather than bool, so no bool marshaling conversion happens. Passing HM_TRUE for
        /// bShow puts exactly 1 in that argument.
        /// </summary>
        public const int HM_TRUE = 1;
        public const int HM_FALSE = 0;
        /// <summary>
        /// 0xffffffff is uint.MaxValue, 4294967295. It is typed uint so it compares without a cast
        /// against the uint ids from the Register* calls. It is also the value a uint holding 0
        /// becomes after being decremented once in an unchecked context.
        /// </summary>
        public const uint INVALID_ID = 0xffffffff;
        /// <summary>
        /// Same bit pattern as INVALID_ID but a separate constant, so index comparisons for grid
        /// rows, grid columns and GIF frames read as index checks, and changing one constant leaves
        /// the other untouched.
        /// </summary>
        public const uint INVALID_INDEX = 0xffffffff;

        /// <summary>
        /// The name has no extension, so the runtime adds the platform's usual prefix and suffix
        /// when probing, for example StateUI.dll on Windows. Every DllImport below uses this
        /// constant, so renaming the native binary needs only this one change. The library is
        /// resolved on the first call to any of these externs, not when the class is first touched.
        /// </summary>
        private const string DLL_NAME = "StateUI";

        /// <summary>
        /// The log path is marshaled as LPStr, a null-terminated narrow string, whereas every other
        /// string parameter in this class goes as UTF-16 LPWStr. Characters the narrow encoding
        /// cannot represent do not survive that conversion. The marshaled buffer is valid only
        /// during the call.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIInitialize([MarshalAs(UnmanagedType.LPStr)] string logPath);

        /// <summary>
        /// Takes and returns nothing, so no failure from the native shutdown is visible to managed
        /// code.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern void QESUIUninitialize();

        /// <summary>
        /// Returns the engine handle that the registration, start, stop and window-creation calls
        /// below take as hEngine. pCleaner is a delegate marshaled to a function pointer, and the
        /// runtime keeps it alive only for the duration of this call. If native code calls it
        /// later, the caller must hold its own reference to the delegate for as long as the engine
        /// exists. context goes through unchanged as a raw pointer.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateEngine(IntPtr context, ParamCleaner pCleaner);

        /// <summary>
        /// Returns a uint class id, the value taken by QESUIRegisterState, QESUIUnregisterClass,
        /// the rootClassID of the start calls and the classID of the object creators. callbacks is
        /// passed by readonly reference, so native code receives a pointer to the struct. Any
        /// delegates inside that struct follow the same lifetime rule as pCleaner. Both names
        /// travel as UTF-16.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIRegisterClass(
            IntPtr hEngine,
            [MarshalAs(UnmanagedType.LPWStr)] string className,
            [MarshalAs(UnmanagedType.LPWStr)] string constructStateName,
            in CLASS_CALLBACKS callbacks);

        /// <summary>
        /// Registers a state under a class id from QESUIRegisterClass and returns a uint state id,
        /// the kind QESUIEnterState, QESUIUnregisterState and QESUIBindObject's listenStateID take.
        /// bFinished and bKillWhenTimeout use HM_TRUE or HM_FALSE. waitForBreakTimeout is unsigned,
        /// so an int of -1 cast into it arrives as 4294967295.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIRegisterState(
            IntPtr hEngine,
            uint classID,
            [MarshalAs(UnmanagedType.LPWStr)] string stateName,
            in STATE_CALLBACKS callbacks,
            int bFinished,
            uint waitForBreakTimeout,
            int bKillWhenTimeout);

        /// <summary>
        /// Takes the class id together with the state id, so unregistering a state needs both
        /// values kept from registration.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIUnregisterState(
            IntPtr hEngine,
            uint classID,
            uint stateID);

        /// <summary>
        /// Takes only the engine and the uint class id. Like the other int results in this class,
        /// its return value is passed back unchanged and nothing here checks it.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIUnregisterClass(IntPtr hEngine, uint classID);

        /// <summary>
        /// Registers a custom placer type and returns the uint id that QESUICreateCustomPlacer,
        /// QESUICreateCustomPlacerWithinState and QESUIUnregisterCustomPlacer take. The name goes
        /// as UTF-16 and the callbacks struct by reference, as in QESUIRegisterClass.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIRegisterCustomPlacer(
            IntPtr hEngine,
            [MarshalAs(UnmanagedType.LPWStr)] string customPlacerName,
            in CUSTOM_PLACER_CALLBACKS callbacks);

        /// <summary>
        /// Takes the id returned by QESUIRegisterCustomPlacer, not a placer handle; placer handles
        /// are given back through QESUIDestroyCustomPlacer or QESUIReleasePlacer.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIUnregisterCustomPlacer(IntPtr hEngine, uint customPlacerID);

        /// <summary>
        /// IntPtr handles are plain values: nothing in managed code clears copies of this engine
        /// handle, or of handles obtained through it, after this call, so stale copies still
        /// compile and can still be passed in.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIDestroyEngine(IntPtr hEngine);

        /// <summary>
        /// Has the same parameters as QESUIStartEngine plus an adapter callbacks struct passed by
        /// reference and an adapterContext pointer passed through unchanged. rootClassID is a class
        /// id from QESUIRegisterClass and constructParam is an opaque pointer. bTask uses HM_TRUE
        /// or HM_FALSE, while animationRate and stackLength are unsigned 32-bit values.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIStartEngineWithAdapter(IntPtr hEngine,
            in ADAPTER_CALLBACKS callbacks,
            IntPtr adapterContext,

            uint animationRate,
            uint rootClassID,
            IntPtr constructParam,
            int bTask,
            uint stackLength);

        /// <summary>
        /// The adapter-free variant. The five values after hEngine come in the same order as in
        /// QESUIStartEngineWithAdapter, so switching between the two only means inserting or
        /// removing the callbacks and adapterContext arguments.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIStartEngine(IntPtr hEngine,
            uint animationRate,
            uint rootClassID,
            IntPtr constructParam,
            int bTask,
            uint stackLength);

        /// <summary>
        /// QESUIGetRootObject and QESUIGetRootObjectContext both read from the engine handle. The
        /// first returns an object handle of the shape the hObject parameters below accept; the
        /// second returns an IntPtr context value.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetRootObject(IntPtr hEngine);

        /// <summary>
        /// Returns a raw pointer; nothing in this class turns it back into a managed object, so any
        /// conversion is the caller's job.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetRootObjectContext(IntPtr hEngine);

        /// <summary>
        /// Returns an IntPtr of the same type as the context argument given to QESUICreateEngine;
        /// no conversion happens on the way back.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetEngineContext(IntPtr hEngine);

        /// <summary>
        /// Engine-level counterpart to QESUIReleasePlacer: it takes hEngine plus the placer handle,
        /// matching QESUICreateCustomPlacer, which also takes hEngine.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIDestroyCustomPlacer(IntPtr hEngine, IntPtr hCustomPlacer);

        /// <summary>
        /// Creates a window under the engine from an existing native window handle, a uint window
        /// class id and an opaque construct pointer. The returned window handle is the hWindow
        /// taken by the window-level creators, the image and GIF loaders, QESUIMeasureString and
        /// QESUISwitchDynamicText.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateWindow(IntPtr hEngine, IntPtr nativeWindow, uint windowClassID, IntPtr constructParam);

        /// <summary>
        /// Returns void, so nothing signals whether the window handle was accepted.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern void QESUIDestroyWindow(IntPtr hWindow);

        /// <summary>
        /// bEnable takes HM_TRUE or HM_FALSE. As with QESUIMoveWindow and QESUIRefreshWindow, the
        /// return is void, so no result is available.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern void QESUIEnableMouseThrough(IntPtr hWindow, int bEnable);

        /// <summary>
        /// Writes the four values through out parameters; the runtime passes pointers to them and
        /// the values are read after the call returns. x and y are signed and width and height are
        /// unsigned, matching the argument types of QESUIMoveWindow.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIGetWindowPos(IntPtr hWindow, out int x, out int y, out uint width, out uint height);

        /// <summary>
        /// Width and height are uint. An int width computed as 100 - 150 = -50 and cast unchecked
        /// becomes 4294967246, so sizes need clamping to zero before the cast.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern void QESUIMoveWindow(IntPtr hWindow, int x, int y, uint width, uint height);

        /// <summary>
        /// bShow uses HM_TRUE or HM_FALSE, and the result comes back as int rather than a marshaled
        /// bool.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIShowWindow(IntPtr hWindow, int bShow);

        /// <summary>
        /// Returns void and takes only the window handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern void QESUIRefreshWindow(IntPtr hWindow);

        /// <summary>
        /// Creates an instance of a registered class inside a window rather than at engine level as
        /// QESUICreateObject does. QESUIDestroyObjectGDI takes the same hWindow together with the
        /// object handle, so the window handle has to be kept until then.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateObjectGDI(IntPtr hWindow, uint classID, IntPtr constructParam);

        /// <summary>
        /// Takes both the window handle and the object handle, unlike QESUIDestroyObject, which
        /// takes the engine handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIDestroyObjectGDI(IntPtr hWindow, IntPtr hObject);

        /// <summary>
        /// Reads a context pointer from a window handle, the window-level counterpart of
        /// QESUIGetRootObjectContext.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetWindowRootObjectContext(IntPtr hWindow);

        /// <summary>
        /// Takes a window handle with the placer handle, unlike QESUIReleasePlacer (state handle)
        /// and QESUIDestroyCustomPlacer (engine handle).
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIDestroyPlacer(IntPtr hWindow, IntPtr hPlacer);

        /// <summary>
        /// The array is marshaled as a pointer to its first element, so itemCount is the only
        /// length native code receives. itemCount must therefore not exceed itemList.Length;
        /// passing 3 with a 2-element array would make native code read past the array.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISwitchDynamicText(IntPtr hWindow, uint itemCount, DYNAMIC_TEXT_MAP_ITEM[] itemList);

        /// <summary>
        /// Takes only hEngine, like QESUIDestroyEngine, and is a separate entry point from it.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIStopEngine(IntPtr hEngine);

        /// <summary>
        /// Loads an image for a window from a UTF-16 path. centerXRate and centerYRate are floats
        /// passed straight through, as in QESUILoadGIF and the WithinState loaders. The returned
        /// handle feeds QESUIGetImageWidth, QESUIGetImageHeight and QESUIUnloadImage.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUILoadImage(IntPtr hWindow,
            [MarshalAs(UnmanagedType.LPWStr)] string path,
            float centerXRate,
            float centerYRate);

        /// <summary>
        /// Needs the same window handle the image was loaded with, as well as the image handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIUnloadImage(IntPtr hWindow, IntPtr hImage);

        /// <summary>
        /// Image size comes back as float, the same type as the shape, view and text box
        /// coordinates, so it can be passed to QESUISetViewWidth or QESUISetRectWidth without
        /// conversion.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetImageWidth(IntPtr hImage);

        /// <summary>
        /// Returns float, like QESUIGetImageWidth, and takes only the image handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetImageHeight(IntPtr hImage);

        /// <summary>
        /// Takes the same arguments as QESUILoadImage but returns a GIF handle for the play, pause,
        /// frame and size calls below. Those calls take only the GIF handle, while QESUIUnloadGIF
        /// also takes the window.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUILoadGIF(IntPtr hWindow,
            [MarshalAs(UnmanagedType.LPWStr)] string path,
            float centerXRate,
            float centerYRate);

        /// <summary>
        /// Takes the window handle as well as the GIF handle, so the window used for loading has to
        /// be kept until unload.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIUnloadGIF(IntPtr hWindow, IntPtr hGIF);

        /// <summary>
        /// Play and pause take only the GIF handle and return an int result.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIPlayGIF(IntPtr hGIF);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIPauseGIF(IntPtr hGIF);

        /// <summary>
        /// index is unsigned. Computing the last frame as QESUIGetGIFFrameCount(h) - 1 on a GIF
        /// reporting 0 frames wraps to 4294967295, which equals INVALID_INDEX, so the count has to
        /// be checked before subtracting.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetGIFFrameIndex(IntPtr hGIF, uint index);

        /// <summary>
        /// Returns the current frame as uint, the same type QESUISetGIFFrameIndex takes, so a value
        /// read here can be written back unchanged.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIGetGIFFrameIndex(IntPtr hGIF);

        /// <summary>
        /// The frame count is uint. A loop written as for (uint i = 0; i &lt; count; i++) simply
        /// does not run when count is 0, while count - 1 would wrap.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIGetGIFFrameCount(IntPtr hGIF);

        /// <summary>
        /// Returns the GIF's width and height as float, matching the image size getters.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetGIFWidth(IntPtr hGIF);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetGIFHeight(IntPtr hGIF);

        /// <summary>
        /// Engine-level creation of an instance of a registered class. classID is a uint from
        /// QESUIRegisterClass and constructParam is an opaque pointer passed through.
        /// QESUIDestroyObject takes the engine handle and the object handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateObject(IntPtr hEngine, uint classID, IntPtr constructParam);

        /// <summary>
        /// Takes hEngine rather than a window or state handle; objects made with
        /// QESUICreateObjectGDI or QESUICreateObjectWithinState use their own counterparts instead.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIDestroyObject(IntPtr hEngine, IntPtr hObject);

        /// <summary>
        /// Switches the object to a state id from QESUIRegisterState. enterParam is an opaque
        /// pointer, so anything managed it refers to must stay valid, for example pinned or held by
        /// a GCHandle, for as long as native code may read it.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIEnterState(IntPtr hObject, uint stateID, IntPtr enterParam);

        /// <summary>
        /// Returns a state handle, the same IntPtr shape the hState parameters of the state-scoped
        /// calls below take.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetCurState(IntPtr hObject);

        /// <summary>
        /// Returns the current state's context pointer directly from the object, without first
        /// fetching the state handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetCurStateContext(IntPtr hObject);

        /// <summary>
        /// Returns the object's context as a raw pointer, unconverted.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetObjectContext(IntPtr hObject);

        /// <summary>
        /// parentID is a uint passed through unchanged, and the result is an IntPtr.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetParent(IntPtr hObject, uint parentID);

        /// <summary>
        /// Class parameters are addressed by a uint paramIndex, with one setter, one getter and two
        /// Bind calls per value type: Int32, Uint32, Float32 and Color. Nothing in these
        /// declarations records which type a paramIndex holds, so using a consistent type family
        /// for each index is up to the caller.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetClassInt32(IntPtr hObject, uint paramIndex, int value);

        /// <summary>
        /// Same as the Int32 setter but writes an unsigned 32-bit value; a negative int cast into
        /// it, such as -1, arrives as 4294967295.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetClassUint32(IntPtr hObject, uint paramIndex, uint value);

        /// <summary>
        /// Float variant of the indexed class setter; it returns an int result like the other
        /// setters.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetClassFloat32(IntPtr hObject, uint paramIndex, float value);

        /// <summary>
        /// The class getters return the value itself with no separate status, so the return carries
        /// no success flag, and 0 is an ordinary result.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIGetClassInt32(IntPtr hObject, uint paramIndex);

        /// <summary>
        /// Returns uint for the same paramIndex addressing.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIGetClassUint32(IntPtr hObject, uint paramIndex);

        /// <summary>
        /// Returns the float value directly.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetClassFloat32(IntPtr hObject, uint paramIndex);

        /// <summary>
        /// Binds a single animation. The ANIMATION_INT32 struct goes by readonly reference, so
        /// native code receives a pointer to it that is valid for the duration of the call.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindClassInt32(IntPtr hObject, uint paramIndex, in ANIMATION_INT32 animation);

        /// <summary>
        /// This overload has the same export name but sends a MULTI_ANIMATION_INT32 through the
        /// custom marshaler named in the MarshalType string, where the `1[...] form denotes a
        /// generic type with one type argument. The runtime looks that name up when the call is
        /// first marshaled, so renaming or moving the marshaler or the MULTI_* type breaks the call
        /// at run time, not at compile time. The marshaler hands native code an IntPtr, so both
        /// overloads reach the export with a pointer.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindClassInt32(IntPtr hObject, uint paramIndex, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_INT32]")] MULTI_ANIMATION_INT32 animation);

        /// <summary>
        /// Uint32 pair of the class Bind calls: the single form goes by reference, and the multi
        /// form below goes through the same generic custom marshaler with MULTI_ANIMATION_UINT32 as
        /// its type argument.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindClassUint32(IntPtr hObject, uint paramIndex, in ANIMATION_UINT32 animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindClassUint32(IntPtr hObject, uint paramIndex, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_UINT32]")] MULTI_ANIMATION_UINT32 animation);

        /// <summary>
        /// Float pair of the class Bind calls. The overload is chosen at compile time by whether an
        /// ANIMATION_FLOAT or a MULTI_ANIMATION_FLOAT is passed.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindClassFloat32(IntPtr hObject, uint paramIndex, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindClassFloat32(IntPtr hObject, uint paramIndex, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// QESUIGetGraphRes maps an object handle to an IntPtr resource handle, and
        /// QESUIGetClassFromGraphRes maps a resource handle to an IntPtr. The resource handle has
        /// the same shape as the hResource parameters of the locator, view and stylist setters.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetGraphRes(IntPtr hObject);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetClassFromGraphRes(IntPtr hResource);

        /// <summary>
        /// SUICOLOR crosses by value here and comes back by value from the getter, so its managed
        /// layout must match the native color type field for field. The same holds for every Set
        /// and Get color pair in this class.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetClassColor(IntPtr hObject, uint paramIndex, SUICOLOR value);

        /// <summary>
        /// Returns the struct by value with no status, like the numeric getters.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetClassColor(IntPtr hObject, uint paramIndex);

        /// <summary>
        /// The color animation follows the same two-overload pattern: ANIMATION_COLOR by reference,
        /// or MULTI_ANIMATION_COLOR through the custom marshaler.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindClassColor(IntPtr hObject, uint paramIndex, in ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindClassColor(IntPtr hObject, uint paramIndex, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        /// <summary>
        /// QESUIGetStateContext and QESUIGetStateOwner both read from a state handle and return raw
        /// IntPtr values; the owner has the same shape as an object handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetStateContext(IntPtr hState);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetStateOwner(IntPtr hState);

        /// <summary>
        /// State-scoped counterpart of QESUICreateObject: it takes hState instead of hEngine.
        /// QESUIReleaseObject needs that same hState together with the object, so the creating
        /// state handle has to be kept alongside the object.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateObjectWithinState(IntPtr hState, uint classID, IntPtr constructParam);

        /// <summary>
        /// Takes the state handle and the object handle; both must be the values used or returned
        /// at creation.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIReleaseObject(IntPtr hState, IntPtr hObject);

        /// <summary>
        /// The callback delegate is marshaled to a function pointer that the runtime keeps alive
        /// only for this call. If native code invokes it after returning, the caller must keep the
        /// delegate referenced until then. param is passed through unchanged.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUICallMethod(
            IntPtr hState,
            OnCallMethod callback,
            IntPtr param);

        /// <summary>
        /// Animators made here or with QESUICreateAnimator are driven through the
        /// QESUIBindAnimator* calls, which report each value through a delegate instead of writing
        /// a property.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateAnimatorWithinState(IntPtr hState, IntPtr context);

        /// <summary>
        /// Like QESUILoadImage but scoped to a state handle. QESUIReleaseImage takes hState and the
        /// image handle, whereas QESUIUnloadImage takes a window handle instead.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUILoadImageWithinState(
            IntPtr hState,
            [MarshalAs(UnmanagedType.LPWStr)] string path,
            float centerXRate,
            float centerYRate);

        /// <summary>
        /// Takes the state handle used by QESUILoadImageWithinState together with the image handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIReleaseImage(IntPtr hState, IntPtr hImage);

        /// <summary>
        /// GIF loader scoped to a state handle, with the same UTF-16 path and float center rates as
        /// QESUILoadGIF.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUILoadGIFWithinState(
            IntPtr hState,
            [MarshalAs(UnmanagedType.LPWStr)] string path,
            float centerXRate,
            float centerYRate);

        /// <summary>
        /// Takes the state handle and the GIF handle, mirroring QESUIReleaseImage.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIReleaseGIF(IntPtr hState, IntPtr hGIF);

        //resources begin
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateGridWithinState(IntPtr hState, IntPtr context, uint rowCount, uint colCount, uint rowSpacing, uint colSpacing, THICKNESS padding);

        /// <summary>
        /// The WithinState creators from QESUICreateGridWithinState to
        /// QESUICreateEllipseHotAreaWithinState mirror the window-level QESUICreate* calls further
        /// down. They take hState in place of hWindow and keep the remaining arguments, so the grid
        /// form still takes counts, spacings and a THICKNESS padding. The handles they return are
        /// IntPtrs of the same shape the hLocator, hView, hRect and similar parameters below take.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateLocatorWithinState(IntPtr hState, IntPtr context);

        /// <summary>
        /// View creator scoped to a state; context is an opaque pointer passed through.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateViewWithinState(IntPtr hState, IntPtr context);

        /// <summary>
        /// Path view creator scoped to a state, with the same two-argument shape as the other
        /// resource creators.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreatePathViewWithinState(IntPtr hState, IntPtr context);

        /// <summary>
        /// Paint stylist creator scoped to a state.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreatePaintStylistWithinState(IntPtr hState, IntPtr context);

        /// <summary>
        /// Opacity stylist creator scoped to a state.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateOpacityStylistWithinState(IntPtr hState, IntPtr context);

        /// <summary>
        /// Text box creator scoped to a state; the text, font and layout calls below take its
        /// handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateTextBoxWithinState(IntPtr hState, IntPtr context);

        /// <summary>
        /// Rectangle creator scoped to a state.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateRectWithinState(IntPtr hState, IntPtr context);

        /// <summary>
        /// Rounded rectangle creator scoped to a state.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateRoundRectWithinState(IntPtr hState, IntPtr context);

        /// <summary>
        /// Ellipse creator scoped to a state.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateEllipseWithinState(IntPtr hState, IntPtr context);

        /// <summary>
        /// Arc creator scoped to a state.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateArcWithinState(IntPtr hState, IntPtr context);

        /// <summary>
        /// Line creator scoped to a state.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateLineWithinState(IntPtr hState, IntPtr context);

        /// <summary>
        /// Path creator scoped to a state; elements are added afterwards with QESUIAddPathElement.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreatePathWithinState(IntPtr hState, IntPtr context);

        /// <summary>
        /// Rectangular hot area creator scoped to a state; QESUIBindHotArea, declared next, takes a
        /// hot area handle with a state handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateRectHotAreaWithinState(IntPtr hState, IntPtr context);

        /// <summary>
        /// Elliptical hot area creator scoped to a state, the last of the state-scoped resource
        /// creators.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateEllipseHotAreaWithinState(IntPtr hState, IntPtr context);
        //resources end

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindHotArea(
            IntPtr hState,
            IntPtr hHotArea,
            uint animationLength,
            in HOT_AREA_CALLBACKS callbacks);

        /// <summary>
        /// Takes a state handle and an object handle; QESUIDetachObject takes the same pair.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIAttachObject(IntPtr hState, IntPtr hObject);

        /// <summary>
        /// Counterpart of QESUIAttachObject, with the same two handle arguments.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIDetachObject(IntPtr hState, IntPtr hObject);

        /// <summary>
        /// listenStateID is a uint state id from QESUIRegisterState. callbacks goes by reference as
        /// a struct, and any delegates in it stay alive through the runtime only for this call, so
        /// they must be held elsewhere if native code keeps them. QESUIUnbindObject takes just
        /// hState and hObject.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindObject(
            IntPtr hState,
            IntPtr hObject,
            uint listenStateID,
            in OBJECT_CALLBACKS callbacks);

        /// <summary>
        /// Takes the same two handles as the bind call, without the callbacks.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIUnbindObject(IntPtr hState, IntPtr hObject);

        /// <summary>
        /// timerSpan is an unsigned 32-bit span and bOnce uses HM_TRUE or HM_FALSE.
        /// QESUIUnbindTimer takes only hState and carries no timer identifier.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindTimer(
            IntPtr hState,
            uint timerSpan,
            int bOnce,
            in TIMER_CALLBACKS callbacks);

        /// <summary>
        /// Takes only the state handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIUnbindTimer(IntPtr hState);

        /// <summary>
        /// Same shape as QESUIBindHotArea: a state handle, the target handle, a uint
        /// animationLength and a callbacks struct passed by reference.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindPlacer(
            IntPtr hState,
            IntPtr hPlacer,
            uint animationLength,
            in PLACER_CALLBACKS callbacks);

        /// <summary>
        /// Takes the state handle and the placer handle that were bound together.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIUnbindPlacer(IntPtr hState, IntPtr hPlacer);

        /// <summary>
        /// customPlacerID comes from QESUIRegisterCustomPlacer. QESUIReleasePlacer takes this
        /// hState with the placer handle, while the engine-level QESUICreateCustomPlacer result
        /// pairs with QESUIDestroyCustomPlacer, which takes hEngine.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateCustomPlacerWithinState(
            IntPtr hState,
            uint customPlacerID,
            IntPtr constructParam);

        /// <summary>
        /// Takes the state handle and the placer handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIReleasePlacer(IntPtr hState, IntPtr hPlacer);

        /// <summary>
        /// Returns the placer's context as a raw pointer.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetPlacerContext(IntPtr hPlacer);

        /// <summary>
        /// bEnable takes HM_TRUE or HM_FALSE.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIEnablePlacer(IntPtr hPlacer, int bEnable);

        /// <summary>
        /// Returns an int, not a marshaled bool. Comparing it with HM_FALSE (0) treats every
        /// nonzero value as enabled, whereas comparing it with HM_TRUE accepts only 1.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIIsPlacerEnabled(IntPtr hPlacer);

        /// <summary>
        /// Engine-level placer creation from a registered custom placer id and an opaque construct
        /// pointer.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateCustomPlacer(IntPtr hEngine, uint customPlacerID, IntPtr constructParam);

        /// <summary>
        /// Custom placers use the same indexed parameter model as class objects: one Set, one Get
        /// and two Bind calls per value type, addressed by a uint paramIndex, with a custom placer
        /// handle in place of the object handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetCustomPlacerInt32(IntPtr hCustomPlacer, uint paramIndex, int value);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetCustomPlacerUint32(IntPtr hCustomPlacer, uint paramIndex, uint value);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetCustomPlacerFloat32(IntPtr hCustomPlacer, uint paramIndex, float value);

        /// <summary>
        /// Getters return the value directly, with no status, as the class getters do.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIGetCustomPlacerInt32(IntPtr hCustomPlacer, uint paramIndex);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIGetCustomPlacerUint32(IntPtr hCustomPlacer, uint paramIndex);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetCustomPlacerFloat32(IntPtr hCustomPlacer, uint paramIndex);

        /// <summary>
        /// Single-animation form: ANIMATION_INT32 goes by readonly reference.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindCustomPlacerInt32(IntPtr hCustomPlacer, uint paramIndex, in ANIMATION_INT32 animation);

        /// <summary>
        /// As with the class Bind calls, the single and multi forms share one export name and
        /// differ only in how the argument is marshaled; the multi form depends on the marshaler
        /// type name resolving at run time.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindCustomPlacerInt32(IntPtr hCustomPlacer, uint paramIndex, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_INT32]")] MULTI_ANIMATION_INT32 animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindCustomPlacerUint32(IntPtr hCustomPlacer, uint paramIndex, in ANIMATION_UINT32 animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindCustomPlacerUint32(IntPtr hCustomPlacer, uint paramIndex, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_UINT32]")] MULTI_ANIMATION_UINT32 animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindCustomPlacerFloat32(IntPtr hCustomPlacer, uint paramIndex, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindCustomPlacerFloat32(IntPtr hCustomPlacer, uint paramIndex, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// SUICOLOR goes by value, so the same layout rule as for the class color calls applies.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetCustomPlacerColor(IntPtr hCustomPlacer, uint paramIndex, SUICOLOR value);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetCustomPlacerColor(IntPtr hCustomPlacer, uint paramIndex);

        /// <summary>
        /// Color Bind pair for custom placers, with the same single and multi split.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindCustomPlacerColor(IntPtr hCustomPlacer, uint paramIndex, in ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindCustomPlacerColor(IntPtr hCustomPlacer, uint paramIndex, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        /// <summary>
        /// Engine-level animator, created from hEngine rather than from a state; context is passed
        /// as an opaque pointer.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateAnimator(IntPtr hEngine, IntPtr context);

        /// <summary>
        /// Drives a callback instead of a property: pCallback is a delegate marshaled to a function
        /// pointer, and context is an opaque value passed alongside it. The runtime keeps the
        /// delegate alive only during this call. If the animation invokes it after the call
        /// returns, the delegate must be held in a field or similar for the whole animation.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindAnimatorUint32(
            IntPtr hAnimator,
            in ANIMATION_UINT32 animation,
            SetAnimatorUint32 pCallback,
            IntPtr context);

        /// <summary>
        /// The multi-animation overload follows the same delegate rule. The animation object goes
        /// through the custom marshaler, while pCallback and context are marshaled as in the single
        /// form.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindAnimatorUint32(
            IntPtr hAnimator,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_UINT32]")] MULTI_ANIMATION_UINT32 animation,
            SetAnimatorUint32 pCallback,
            IntPtr context);

        /// <summary>
        /// Int32 variant; the delegate type SetAnimatorInt32 has to match the value type of the
        /// animation passed.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindAnimatorInt32(
            IntPtr hAnimator,
            in ANIMATION_INT32 animation,
            SetAnimatorInt32 pCallback,
            IntPtr context);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindAnimatorInt32(
            IntPtr hAnimator,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_INT32]")] MULTI_ANIMATION_INT32 animation,
            SetAnimatorInt32 pCallback,
            IntPtr context);

        /// <summary>
        /// Float variant, using the SetAnimatorFloat delegate type even though the export name ends
        /// in Float32.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindAnimatorFloat32(
            IntPtr hAnimator,
            in ANIMATION_FLOAT animation,
            SetAnimatorFloat pCallback,
            IntPtr context);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindAnimatorFloat32(
            IntPtr hAnimator,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation,
            SetAnimatorFloat pCallback,
            IntPtr context);

        /// <summary>
        /// Color variant; the SetAnimatorColor delegate receives the animated color values.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindAnimatorColor(
            IntPtr hAnimator,
            in ANIMATION_COLOR animation,
            SetAnimatorColor pCallback,
            IntPtr context);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindAnimatorColor(
            IntPtr hAnimator,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation,
            SetAnimatorColor pCallback,
            IntPtr context);

        /// <summary>
        /// Reads the layout of a bound box through three out parameters. The two Layout values and
        /// the THICKNESS margin are written by native code through pointers and are available after
        /// the call returns.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIGetLayoutBoundInfo(
            IntPtr hBound,
            out Layout horizontalLayout,
            out Layout verticalLayout,
            out THICKNESS margin);

        /// <summary>
        /// Takes the layout handle and the bound handle; the bound handle is the kind
        /// QESUIBindGridBox returns.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIUnbindLayoutBox(
            IntPtr hLayout,
            IntPtr hBound);

        /// <summary>
        /// rowCount, colCount, rowSpacing and colSpacing are unsigned. padding is a THICKNESS
        /// passed by value, so its managed layout must match the native one field for field.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateGrid(IntPtr hWindow, IntPtr context, uint rowCount, uint colCount, uint rowSpacing, uint colSpacing, THICKNESS padding);

        /// <summary>
        /// Grid position and size are floats animated with ANIMATION_FLOAT or
        /// MULTI_ANIMATION_FLOAT. The Set, Get and two Bind declarations repeat for X, Y, Width and
        /// Height.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetGridX(IntPtr hGrid, float x);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetGridX(IntPtr hGrid);

        /// <summary>
        /// Single float animation passed by reference; the multi form follows with the custom
        /// marshaler.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindGridX(IntPtr hGrid, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindGridX(IntPtr hGrid, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetGridY(IntPtr hGrid, float y);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetGridY(IntPtr hGrid);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindGridY(IntPtr hGrid, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindGridY(IntPtr hGrid, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Width and height of the grid are float here, whereas its spacings at creation are uint,
        /// so values moving between the two need an explicit conversion.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetGridWidth(IntPtr hGrid, float width);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetGridWidth(IntPtr hGrid);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindGridWidth(IntPtr hGrid, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindGridWidth(IntPtr hGrid, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetGridHeight(IntPtr hGrid, float height);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetGridHeight(IntPtr hGrid);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindGridHeight(IntPtr hGrid, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindGridHeight(IntPtr hGrid, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Two overloads share one export: one passes a LayoutUnitType and the other a uint length
        /// in the same argument slot. Native code receives only the value in that slot, and which
        /// overload a call uses is decided at compile time by the argument's C# type. An int
        /// variable converts implicitly to neither type, so it needs a cast to uint or to
        /// LayoutUnitType.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetGridRowDefinition(IntPtr hGrid, uint index, LayoutUnitType type);

        /// <summary>
        /// Length form of the row definition, using the same export as the LayoutUnitType form
        /// above.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetGridRowDefinition(IntPtr hGrid, uint index, uint length);

        /// <summary>
        /// Column definitions repeat the row pair: one LayoutUnitType form and one uint length
        /// form, sharing one export.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetGridColumnDefinition(IntPtr hGrid, uint index, LayoutUnitType type);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetGridColumnDefinition(IntPtr hGrid, uint index, uint length);

        /// <summary>
        /// Returns uint rather than an int status, and its length and LayoutUnitType overloads
        /// mirror the row definition pair. index and count are unsigned, so a count computed as 2 -
        /// 3 and cast becomes 4294967295.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIInsertGridRow(IntPtr hGrid, uint index, uint count, uint length);

        /// <summary>
        /// LayoutUnitType form of row insertion, sharing the export with the length form above.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIInsertGridRow(IntPtr hGrid, uint index, uint count, LayoutUnitType type);

        /// <summary>
        /// index and count are uint, and the result is also uint.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIRemoveGridRow(IntPtr hGrid, uint index, uint count);

        /// <summary>
        /// Row and column counts come back as uint. A loop with index &lt; count runs zero times
        /// for a count of 0, while count - 1 would wrap to INVALID_INDEX.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIGetGridRowCount(IntPtr hGrid);

        /// <summary>
        /// Column insertion mirrors row insertion, with uint index, count and length and a uint
        /// result.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIInsertGridColumn(IntPtr hGrid, uint index, uint count, uint length);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIInsertGridColumn(IntPtr hGrid, uint index, uint count, LayoutUnitType type);

        /// <summary>
        /// Column removal mirrors QESUIRemoveGridRow.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIRemoveGridColumn(IntPtr hGrid, uint index, uint count);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIGetGridColumnCount(IntPtr hGrid);

        /// <summary>
        /// Places a box handle into a cell range given by row and column indexes and spans, with
        /// per-axis Layout values and a THICKNESS margin passed by value. Unlike the other grid
        /// calls it returns an IntPtr handle, the kind taken by the hBound parameters of
        /// QESUIGetGridBoundInfo, QESUIGetLayoutBoundInfo and QESUIUnbindLayoutBox.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIBindGridBox(
            IntPtr hGrid,
            IntPtr hBox,
            uint rowIndex,
            uint colIndex,
            uint rowSpan,
            uint colSpan,
            Layout horizontalLayout,
            Layout verticalLayout,
            THICKNESS margin);

        /// <summary>
        /// Reads the four cell values back through out parameters. QESUIGetLayoutBoundInfo returns
        /// the Layout and margin parts for the same kind of handle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIGetGridBoundInfo(
            IntPtr hBound,
            out uint rowIndex,
            out uint colIndex,
            out uint rowSpan,
            out uint colSpan);

        /// <summary>
        /// A locator wraps one resource handle set through QESUISetLocatorResource and carries
        /// position, scale, angle and shear values, each with Set, Get and Bind calls.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateLocator(IntPtr hWindow, IntPtr context);

        /// <summary>
        /// hResource is any IntPtr; the declaration does not restrict which kind of handle is set.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLocatorResource(IntPtr hLocator, IntPtr hResource);

        /// <summary>
        /// Returns the resource handle last set, as a raw IntPtr.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetLocatorResource(IntPtr hLocator);

        /// <summary>
        /// X and Y of a locator are floats, animated with the FLOAT animation forms.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLocatorX(IntPtr hLocator, float x);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetLocatorX(IntPtr hLocator);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorX(IntPtr hLocator, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorX(IntPtr hLocator, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLocatorY(IntPtr hLocator, float y);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetLocatorY(IntPtr hLocator);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorY(IntPtr hLocator, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorY(IntPtr hLocator, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Scale, ScaleX and ScaleY are three separate entry points, each with its own setter,
        /// getter and Bind pair. How the combined value relates to the per-axis ones is decided
        /// natively, not here.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLocatorScale(IntPtr hLocator, float scale);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetLocatorScale(IntPtr hLocator);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorScale(IntPtr hLocator, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorScale(IntPtr hLocator, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Per-axis horizontal scale; it is separate from QESUISetLocatorScale.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLocatorScaleX(IntPtr hLocator, float scaleX);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetLocatorScaleX(IntPtr hLocator);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorScaleX(IntPtr hLocator, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorScaleX(IntPtr hLocator, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Per-axis vertical scale, with the same float Set, Get and Bind shape.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLocatorScaleY(IntPtr hLocator, float scaleY);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetLocatorScaleY(IntPtr hLocator);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorScaleY(IntPtr hLocator, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorScaleY(IntPtr hLocator, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// The angle is a plain float; its unit is not expressed in this declaration.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLocatorAngle(IntPtr hLocator, float angle);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetLocatorAngle(IntPtr hLocator);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorAngle(IntPtr hLocator, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorAngle(IntPtr hLocator, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Shear follows the same pattern as scale: one combined entry point plus ShearX and
        /// ShearY, each with its own Set, Get and Bind calls.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLocatorShear(IntPtr hLocator, float shear);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetLocatorShear(IntPtr hLocator);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorShear(IntPtr hLocator, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorShear(IntPtr hLocator, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Horizontal shear, separate from QESUISetLocatorShear.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLocatorShearX(IntPtr hLocator, float shearX);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetLocatorShearX(IntPtr hLocator);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorShearX(IntPtr hLocator, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorShearX(IntPtr hLocator, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Vertical shear, the last of the locator properties.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLocatorShearY(IntPtr hLocator, float shearY);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetLocatorShearY(IntPtr hLocator);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorShearY(IntPtr hLocator, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLocatorShearY(IntPtr hLocator, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Views, like locators, wrap a resource through QESUISetViewResource and
        /// QESUIGetViewResource. They add a size and a separate offset, each with float Set, Get
        /// and Bind calls.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateView(IntPtr hWindow, IntPtr context);

        /// <summary>
        /// The resource handle goes in unchanged as an IntPtr.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetViewResource(IntPtr hView, IntPtr hResource);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetViewResource(IntPtr hView);

        /// <summary>
        /// View position, animated with the FLOAT forms.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetViewX(IntPtr hView, float x);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetViewX(IntPtr hView);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindViewX(IntPtr hView, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindViewX(IntPtr hView, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetViewY(IntPtr hView, float y);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetViewY(IntPtr hView);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindViewY(IntPtr hView, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindViewY(IntPtr hView, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// View width and height are float, the same type the image and GIF size getters return.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetViewWidth(IntPtr hView, float width);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetViewWidth(IntPtr hView);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindViewWidth(IntPtr hView, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindViewWidth(IntPtr hView, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetViewHeight(IntPtr hView, float height);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetViewHeight(IntPtr hView);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindViewHeight(IntPtr hView, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindViewHeight(IntPtr hView, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// OffsetX and OffsetY are their own entry points, separate from X and Y, with the same
        /// float Set, Get and Bind pattern.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetViewOffsetX(IntPtr hView, float x);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetViewOffsetX(IntPtr hView);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindViewOffsetX(IntPtr hView, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindViewOffsetX(IntPtr hView, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetViewOffsetY(IntPtr hView, float y);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetViewOffsetY(IntPtr hView);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindViewOffsetY(IntPtr hView, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindViewOffsetY(IntPtr hView, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// A path view holds a resource and an element handle, set through the two setters below.
        /// Neither of these has a Bind call.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreatePathView(IntPtr hWindow, IntPtr context);

        /// <summary>
        /// The resource handle goes in unchanged.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetPathViewResource(IntPtr hView, IntPtr hResource);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetPathViewResource(IntPtr hView);

        /// <summary>
        /// Takes an element handle; QESUIAddPathElement also takes an hElement.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetPathViewElement(IntPtr hView, IntPtr hElement);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetPathViewElement(IntPtr hView);

        /// <summary>
        /// Wraps a resource like a locator and adds stroke width, stroke color and fill color.
        /// Stroke width is uint and animates with the UINT32 forms, not FLOAT; the colors use the
        /// COLOR forms.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreatePaintStylist(IntPtr hWindow, IntPtr context);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetPaintStylistResource(IntPtr hPaintStylist, IntPtr hResource);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetPaintStylistResource(IntPtr hPaintStylist);

        /// <summary>
        /// The stroke width setter takes a uint, so it matches the border widths of the shapes
        /// below rather than their float coordinates.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetPaintStylistStrokeWidth(IntPtr hPaintStylist, uint strokeWidth);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIGetPaintStylistStrokeWidth(IntPtr hPaintStylist);

        /// <summary>
        /// In this group the multi-animation overload is declared before the single one.
        /// Declaration order has no effect on overload choice, which depends only on the argument's
        /// type.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindPaintStylistStrokeWidth(IntPtr hPaintStylist, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_UINT32]")] MULTI_ANIMATION_UINT32 animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindPaintStylistStrokeWidth(IntPtr hPaintStylist, in ANIMATION_UINT32 animation);

        /// <summary>
        /// The stroke color goes by value as SUICOLOR, with its multi and single Bind forms
        /// following.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetPaintStylistStroke(IntPtr hPaintStylist, SUICOLOR color);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetPaintStylistStroke(IntPtr hPaintStylist);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindPaintStylistStroke(IntPtr hPaintStylist, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindPaintStylistStroke(IntPtr hPaintStylist, in ANIMATION_COLOR animation);

        /// <summary>
        /// The fill color uses the same by-value SUICOLOR and the two Bind forms.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetPaintStylistFillColor(IntPtr hPaintStylist, SUICOLOR color);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetPaintStylistFillColor(IntPtr hPaintStylist);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindPaintStylistFillColor(IntPtr hPaintStylist, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindPaintStylistFillColor(IntPtr hPaintStylist, in ANIMATION_COLOR animation);

        /// <summary>
        /// Wraps a resource and adds one float opacity with Set, Get and the two Bind forms.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateOpacityStylist(IntPtr hWindow, IntPtr context);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetOpacityStylistResource(IntPtr hOpacityStylist, IntPtr hResource);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetOpacityStylistResource(IntPtr hOpacityStylist);

        /// <summary>
        /// Opacity is a plain float passed through; no range is enforced in this declaration.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetOpacityStylistOpacity(IntPtr hOpacityStylist, float opacity);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetOpacityStylistOpacity(IntPtr hOpacityStylist);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindOpacityStylistOpacity(IntPtr hOpacityStylist, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindOpacityStylistOpacity(IntPtr hOpacityStylist, in ANIMATION_FLOAT animation);

        /// <summary>
        /// Created from a window; the calls below set its text, font, size, position, colors,
        /// alignment and line breaking.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateTextBox(IntPtr hWindow, IntPtr context);

        /// <summary>
        /// The text goes as UTF-16, and the marshaled buffer is valid only during the call.
        /// bDynamic uses HM_TRUE or HM_FALSE.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetTextBoxText(IntPtr hTextBox, [MarshalAs(UnmanagedType.LPWStr)] string text, int bDynamic);

        /// <summary>
        /// Returned as a raw IntPtr rather than a string, so the runtime neither converts nor frees
        /// the buffer; a caller has to copy the text out itself.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUIGetTextBoxText(IntPtr hTextBox);

        /// <summary>
        /// Sets a delegate of type IOnDynamicTextUpdate together with a context pointer. The
        /// runtime keeps the delegate alive only during this call. If the text box calls it later,
        /// the caller must hold a reference for the text box's lifetime.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetTextBoxTextCB(IntPtr hTextBox, IOnDynamicTextUpdate pCallback, IntPtr context);

        /// <summary>
        /// FONT goes by readonly reference, so native code receives a pointer valid during the
        /// call. QESUIMeasureString takes the same struct the same way, so text can be measured
        /// with the font that will be set. bDynamic uses HM_TRUE or HM_FALSE.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetTextBoxFont(IntPtr hTextBox, in FONT font, int bDynamic);

        /// <summary>
        /// Font size is uint and animates with ANIMATION_UINT32 or MULTI_ANIMATION_UINT32, unlike
        /// the float position and size calls that follow.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetTextBoxFontSize(IntPtr hTextBox, uint size);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIGetTextBoxFontSize(IntPtr hTextBox);

        /// <summary>
        /// Single uint animation for the font size; passing an ANIMATION_FLOAT does not compile
        /// against these overloads.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindTextBoxFontSize(IntPtr hTextBox, in ANIMATION_UINT32 animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindTextBoxFontSize(IntPtr hTextBox, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_UINT32]")] MULTI_ANIMATION_UINT32 animation);

        /// <summary>
        /// Text box position and size are float, with the usual Set, Get and two Bind forms.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetTextBoxX(IntPtr hTextBox, float x);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetTextBoxX(IntPtr hTextBox);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindTextBoxX(IntPtr hTextBox, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindTextBoxX(IntPtr hTextBox, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetTextBoxY(IntPtr hTextBox, float y);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetTextBoxY(IntPtr hTextBox);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindTextBoxY(IntPtr hTextBox, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindTextBoxY(IntPtr hTextBox, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Width and height take floats, the type QESUIMeasureString writes out, so measured sizes
        /// can be applied directly.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetTextBoxWidth(IntPtr hTextBox, float width);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetTextBoxWidth(IntPtr hTextBox);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindTextBoxWidth(IntPtr hTextBox, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindTextBoxWidth(IntPtr hTextBox, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetTextBoxHeight(IntPtr hTextBox, float height);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetTextBoxHeight(IntPtr hTextBox);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindTextBoxHeight(IntPtr hTextBox, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindTextBoxHeight(IntPtr hTextBox, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Text color goes by value as SUICOLOR and can be animated with either color form.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetTextBoxTextColor(IntPtr hTextBox, SUICOLOR color);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetTextBoxTextColor(IntPtr hTextBox);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindTextBoxTextColor(IntPtr hTextBox, in ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindTextBoxTextColor(IntPtr hTextBox, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        /// <summary>
        /// The fill color is separate from the text color and has its own Set, Get and Bind calls.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetTextBoxFillColor(IntPtr hTextBox, SUICOLOR color);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetTextBoxFillColor(IntPtr hTextBox);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindTextBoxFillColor(IntPtr hTextBox, in ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindTextBoxFillColor(IntPtr hTextBox, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        /// <summary>
        /// Text alignment reuses the Layout type that grid binding uses for box placement, so the
        /// same enum values serve both. Layout crosses by value in both directions.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetTextBoxVerticalTextAlignment(IntPtr hTextBox, Layout verticalTextAlignment);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern Layout QESUIGetTextBoxVerticalTextAlignment(IntPtr hTextBox);

        /// <summary>
        /// Horizontal alignment has the same Layout type and the same Set and Get shape as the
        /// vertical one.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetTextBoxHorizontalTextAlignment(IntPtr hTextBox, Layout horizontalTextAlignment);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern Layout QESUIGetTextBoxHorizontalTextAlignment(IntPtr hTextBox);

        /// <summary>
        /// Set and Get only: line breaking, alignment and font have no Bind form.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetTextBoxLineBreakMode(IntPtr hTextBox, LineBreakMode mode);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern LineBreakMode QESUIGetTextBoxLineBreakMode(IntPtr hTextBox);

        /// <summary>
        /// Measures text for a window without creating a text box. The string goes as UTF-16 and
        /// the FONT by reference, and the width and height come back through out floats, the same
        /// type QESUISetTextBoxWidth and QESUISetTextBoxHeight take.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIMeasureString(IntPtr hWindow, [MarshalAs(UnmanagedType.LPWStr)] string text, in FONT font, out float width, out float height);

        /// <summary>
        /// Rectangles carry float X, Y, Width and Height, a uint border width, and border and fill
        /// colors. Each has Set, Get and both Bind forms, with the animation type following the
        /// value type.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateRect(IntPtr hWindow, IntPtr context);

        /// <summary>
        /// X and Y are floats animated with the FLOAT forms.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRectX(IntPtr hRect, float x);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetRectX(IntPtr hRect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectX(IntPtr hRect, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectX(IntPtr hRect, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRectY(IntPtr hRect, float y);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetRectY(IntPtr hRect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectY(IntPtr hRect, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectY(IntPtr hRect, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRectWidth(IntPtr hRect, float width);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetRectWidth(IntPtr hRect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectWidth(IntPtr hRect, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectWidth(IntPtr hRect, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRectHeight(IntPtr hRect, float height);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetRectHeight(IntPtr hRect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectHeight(IntPtr hRect, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectHeight(IntPtr hRect, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Border width is uint in every shape here, so it binds with the UINT32 animation types;
        /// an ANIMATION_FLOAT does not match any of these overloads.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRectBorderWidth(IntPtr hRect, uint width);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIGetRectBorderWidth(IntPtr hRect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectBorderWidth(IntPtr hRect, in ANIMATION_UINT32 animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectBorderWidth(IntPtr hRect, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_UINT32]")] MULTI_ANIMATION_UINT32 animation);

        /// <summary>
        /// The border color goes by value as SUICOLOR, like the other color setters.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRectBorderColor(IntPtr hRect, SUICOLOR color);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetRectBorderColor(IntPtr hRect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectBorderColor(IntPtr hRect, in ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectBorderColor(IntPtr hRect, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        /// <summary>
        /// The fill color has its own entry points, separate from the border color.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRectFillColor(IntPtr hRect, SUICOLOR color);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetRectFillColor(IntPtr hRect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectFillColor(IntPtr hRect, in ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectFillColor(IntPtr hRect, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        /// <summary>
        /// Has the same members as the rectangle plus a float corner radius with its own Set, Get
        /// and Bind calls.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateRoundRect(IntPtr hWindow, IntPtr context);

        /// <summary>
        /// Position and size follow the rectangle's float pattern.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRoundRectX(IntPtr hRoundRect, float x);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetRoundRectX(IntPtr hRoundRect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectX(IntPtr hRoundRect, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectX(IntPtr hRoundRect, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRoundRectY(IntPtr hRoundRect, float y);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetRoundRectY(IntPtr hRoundRect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectY(IntPtr hRoundRect, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectY(IntPtr hRoundRect, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRoundRectWidth(IntPtr hRoundRect, float width);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetRoundRectWidth(IntPtr hRoundRect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectWidth(IntPtr hRoundRect, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectWidth(IntPtr hRoundRect, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRoundRectHeight(IntPtr hRoundRect, float height);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetRoundRectHeight(IntPtr hRoundRect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectHeight(IntPtr hRoundRect, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectHeight(IntPtr hRoundRect, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// The corner radius is float and animates with the FLOAT forms, while the border width
        /// below is uint.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRoundRectCornerRadius(IntPtr hRoundRect, float radius);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetRoundRectCornerRadius(IntPtr hRoundRect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectCornerRadius(IntPtr hRoundRect, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectCornerRadius(IntPtr hRoundRect, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// uint border width, bound with the UINT32 forms.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRoundRectBorderWidth(IntPtr hRoundRect, uint width);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIGetRoundRectBorderWidth(IntPtr hRoundRect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectBorderWidth(IntPtr hRoundRect, in ANIMATION_UINT32 animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectBorderWidth(IntPtr hRoundRect, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_UINT32]")] MULTI_ANIMATION_UINT32 animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRoundRectBorderColor(IntPtr hRoundRect, SUICOLOR color);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetRoundRectBorderColor(IntPtr hRoundRect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectBorderColor(IntPtr hRoundRect, in ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectBorderColor(IntPtr hRoundRect, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRoundRectFillColor(IntPtr hRoundRect, SUICOLOR color);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetRoundRectFillColor(IntPtr hRoundRect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectFillColor(IntPtr hRoundRect, in ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRoundRectFillColor(IntPtr hRoundRect, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        /// <summary>
        /// An ellipse has X, Y, Radius, RadiusX and RadiusY as separate float entry points rather
        /// than a width and height, plus a uint border width and two colors.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateEllipse(IntPtr hWindow, IntPtr context);

        /// <summary>
        /// The X and Y of an ellipse are floats with Set, Get and both Bind forms.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetEllipseX(IntPtr hEllipse, float x);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetEllipseX(IntPtr hEllipse);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseX(IntPtr hEllipse, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseX(IntPtr hEllipse, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetEllipseY(IntPtr hEllipse, float y);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetEllipseY(IntPtr hEllipse);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseY(IntPtr hEllipse, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseY(IntPtr hEllipse, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Radius, RadiusX and RadiusY each reach their own export. This class does not keep them
        /// in step, so any link between them lies in the native library.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetEllipseRadius(IntPtr hEllipse, float radius);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetEllipseRadius(IntPtr hEllipse);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseRadius(IntPtr hEllipse, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseRadius(IntPtr hEllipse, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Horizontal radius; a separate entry point from QESUISetEllipseRadius.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetEllipseRadiusX(IntPtr hEllipse, float radius);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetEllipseRadiusX(IntPtr hEllipse);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseRadiusX(IntPtr hEllipse, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseRadiusX(IntPtr hEllipse, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Vertical radius, with the same float Set, Get and Bind shape.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetEllipseRadiusY(IntPtr hEllipse, float radius);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetEllipseRadiusY(IntPtr hEllipse);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseRadiusY(IntPtr hEllipse, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseRadiusY(IntPtr hEllipse, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// uint border width, bound with the UINT32 forms like the other shapes.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetEllipseBorderWidth(IntPtr hEllipse, uint width);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIGetEllipseBorderWidth(IntPtr hEllipse);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseBorderWidth(IntPtr hEllipse, in ANIMATION_UINT32 animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseBorderWidth(IntPtr hEllipse, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_UINT32]")] MULTI_ANIMATION_UINT32 animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetEllipseBorderColor(IntPtr hEllipse, SUICOLOR color);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetEllipseBorderColor(IntPtr hEllipse);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseBorderColor(IntPtr hEllipse, in ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseBorderColor(IntPtr hEllipse, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetEllipseFillColor(IntPtr hEllipse, SUICOLOR color);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetEllipseFillColor(IntPtr hEllipse);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseFillColor(IntPtr hEllipse, in ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseFillColor(IntPtr hEllipse, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        /// <summary>
        /// An arc is sized by X, Y, Width and Height like a rectangle. It adds float start and
        /// sweep angles, a uint border width, a border color, and LineCap and LineJoin settings,
        /// and has no fill color calls.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateArc(IntPtr hWindow, IntPtr context);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetArcX(IntPtr hArc, float x);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetArcX(IntPtr hArc);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcX(IntPtr hArc, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcX(IntPtr hArc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetArcY(IntPtr hArc, float y);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetArcY(IntPtr hArc);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcY(IntPtr hArc, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcY(IntPtr hArc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Width and height of the arc are float and animate with the FLOAT forms.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetArcWidth(IntPtr hArc, float width);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetArcWidth(IntPtr hArc);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcWidth(IntPtr hArc, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcWidth(IntPtr hArc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetArcHeight(IntPtr hArc, float height);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetArcHeight(IntPtr hArc);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcHeight(IntPtr hArc, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcHeight(IntPtr hArc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// uint border width, bound with the UINT32 forms.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetArcBorderWidth(IntPtr hArc, uint width);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIGetArcBorderWidth(IntPtr hArc);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcBorderWidth(IntPtr hArc, in ANIMATION_UINT32 animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcBorderWidth(IntPtr hArc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_UINT32]")] MULTI_ANIMATION_UINT32 animation);

        /// <summary>
        /// The border color is the only color an arc has here.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetArcBorderColor(IntPtr hArc, SUICOLOR color);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetArcBorderColor(IntPtr hArc);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcBorderColor(IntPtr hArc, in ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcBorderColor(IntPtr hArc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        /// <summary>
        /// Start and sweep angles are independent floats, each with Set, Get and Bind; their unit
        /// is not stated in these declarations.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetArcStartAngle(IntPtr hArc, float angle);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetArcStartAngle(IntPtr hArc);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcStartAngle(IntPtr hArc, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcStartAngle(IntPtr hArc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// The sweep angle is separate from the start angle; changing one does not touch the other
        /// in this class.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetArcSweepAngle(IntPtr hArc, float angle);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetArcSweepAngle(IntPtr hArc);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcSweepAngle(IntPtr hArc, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindArcSweepAngle(IntPtr hArc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// LineCap and LineJoin cross by value as enums and have only Set and Get forms. The same
        /// pair appears for lines and paths.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetArcLineCap(IntPtr hArc, LineCap cap);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern LineCap QESUIGetArcLineCap(IntPtr hArc);

        /// <summary>
        /// The join setting is set and read independently of the cap.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetArcLineJoin(IntPtr hArc, LineJoin join);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern LineJoin QESUIGetArcLineJoin(IntPtr hArc);

        /// <summary>
        /// A line is given by begin and end points as four floats, each animatable, plus a uint
        /// border width, a border color and LineCap and LineJoin. It has no fill color.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateLine(IntPtr hWindow, IntPtr context);

        /// <summary>
        /// Begin X and Y are separate float entry points, each with Set, Get and both Bind forms.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLineBeginX(IntPtr hLine, float x);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetLineBeginX(IntPtr hLine);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLineBeginX(IntPtr hLine, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLineBeginX(IntPtr hLine, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLineBeginY(IntPtr hLine, float y);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetLineBeginY(IntPtr hLine);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLineBeginY(IntPtr hLine, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLineBeginY(IntPtr hLine, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// End X and Y repeat the begin-point pattern.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLineEndX(IntPtr hLine, float x);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetLineEndX(IntPtr hLine);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLineEndX(IntPtr hLine, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLineEndX(IntPtr hLine, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLineEndY(IntPtr hLine, float y);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetLineEndY(IntPtr hLine);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLineEndY(IntPtr hLine, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLineEndY(IntPtr hLine, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// uint border width, bound with the UINT32 forms.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLineBorderWidth(IntPtr hLine, uint width);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIGetLineBorderWidth(IntPtr hLine);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLineBorderWidth(IntPtr hLine, in ANIMATION_UINT32 animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLineBorderWidth(IntPtr hLine, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_UINT32]")] MULTI_ANIMATION_UINT32 animation);

        /// <summary>
        /// The border color is the line's only color.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLineBorderColor(IntPtr hLine, SUICOLOR color);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetLineBorderColor(IntPtr hLine);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLineBorderColor(IntPtr hLine, in ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindLineBorderColor(IntPtr hLine, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        /// <summary>
        /// No EntryPoint is set on any of these imports, so the C# method name is the export name
        /// looked up; renaming a method such as this one breaks its binding at the first call
        /// rather than at compile time.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLineLineCap(IntPtr hLine, LineCap cap);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern LineCap QESUIGetLineLineCap(IntPtr hLine);

        /// <summary>
        /// The join setting for lines, with Set and Get only, like the arc's.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetLineLineJoin(IntPtr hLine, LineJoin join);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern LineJoin QESUIGetLineLineJoin(IntPtr hLine);

        /// <summary>
        /// A path collects element handles, added one at a time with QESUIAddPathElement and
        /// emptied with QESUIClearPathElements. It has border width, border color, fill color,
        /// LineCap and LineJoin, but no position calls of its own.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreatePath(IntPtr hWindow, IntPtr context);

        /// <summary>
        /// Adds one element handle per call; the element is a plain IntPtr.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIAddPathElement(IntPtr hPath, IntPtr hElement);

        /// <summary>
        /// Takes only the path handle and removes the elements in one call.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIClearPathElements(IntPtr hPath);

        /// <summary>
        /// uint border width, bound with the UINT32 forms.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetPathBorderWidth(IntPtr hPath, uint width);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern uint QESUIGetPathBorderWidth(IntPtr hPath);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindPathBorderWidth(IntPtr hPath, in ANIMATION_UINT32 animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindPathBorderWidth(IntPtr hPath, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_UINT32]")] MULTI_ANIMATION_UINT32 animation);

        /// <summary>
        /// Border color and fill color of a path each have their own Set, Get and two Bind calls.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetPathBorderColor(IntPtr hPath, SUICOLOR color);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetPathBorderColor(IntPtr hPath);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindPathBorderColor(IntPtr hPath, in ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindPathBorderColor(IntPtr hPath, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        /// <summary>
        /// The fill color is separate from the border color.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetPathFillColor(IntPtr hPath, SUICOLOR color);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern SUICOLOR QESUIGetPathFillColor(IntPtr hPath);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindPathFillColor(IntPtr hPath, in ANIMATION_COLOR animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindPathFillColor(IntPtr hPath, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_COLOR]")] MULTI_ANIMATION_COLOR animation);

        /// <summary>
        /// Cap and join for paths, Set and Get only, matching the arc and line pairs.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetPathLineCap(IntPtr hPath, LineCap cap);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern LineCap QESUIGetPathLineCap(IntPtr hPath);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetPathLineJoin(IntPtr hPath, LineJoin join);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern LineJoin QESUIGetPathLineJoin(IntPtr hPath);

        /// <summary>
        /// Rectangular hot areas have float position and size with Set, Get and Bind calls, but no
        /// colors and no border.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateRectHotArea(IntPtr hWindow, IntPtr context);

        /// <summary>
        /// X and Y of the hot area are floats animated with the FLOAT forms.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRectHotAreaX(IntPtr hRectHotArea, float x);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetRectHotAreaX(IntPtr hRectHotArea);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectHotAreaX(IntPtr hRectHotArea, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectHotAreaX(IntPtr hRectHotArea, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRectHotAreaY(IntPtr hRectHotArea, float y);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetRectHotAreaY(IntPtr hRectHotArea);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectHotAreaY(IntPtr hRectHotArea, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectHotAreaY(IntPtr hRectHotArea, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Width and height follow the same float pattern as the drawn rectangle.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRectHotAreaWidth(IntPtr hRectHotArea, float width);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetRectHotAreaWidth(IntPtr hRectHotArea);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectHotAreaWidth(IntPtr hRectHotArea, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectHotAreaWidth(IntPtr hRectHotArea, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetRectHotAreaHeight(IntPtr hRectHotArea, float height);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetRectHotAreaHeight(IntPtr hRectHotArea);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectHotAreaHeight(IntPtr hRectHotArea, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindRectHotAreaHeight(IntPtr hRectHotArea, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// The ellipse hot area has a single Radius instead of the drawn ellipse's Radius, RadiusX
        /// and RadiusY trio.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern IntPtr QESUICreateEllipseHotArea(IntPtr hWindow, IntPtr context);

        /// <summary>
        /// X and Y of the elliptical hot area are floats with the usual Set, Get and Bind calls.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetEllipseHotAreaX(IntPtr hEllipseHotArea, float x);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetEllipseHotAreaX(IntPtr hEllipseHotArea);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseHotAreaX(IntPtr hEllipseHotArea, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseHotAreaX(IntPtr hEllipseHotArea, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetEllipseHotAreaY(IntPtr hEllipseHotArea, float y);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetEllipseHotAreaY(IntPtr hEllipseHotArea);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseHotAreaY(IntPtr hEllipseHotArea, in ANIMATION_FLOAT animation);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseHotAreaY(IntPtr hEllipseHotArea, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);

        /// <summary>
        /// Parameter names play no part in marshaling: the float in the second slot is the value
        /// the export receives, whatever the parameter is called.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUISetEllipseHotAreaRadius(IntPtr hEllipseHotArea, float x);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern float QESUIGetEllipseHotAreaRadius(IntPtr hEllipseHotArea);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseHotAreaRadius(IntPtr hEllipseHotArea, in ANIMATION_FLOAT animation);

        /// <summary>
        /// Closes the per-type Set, Get and Bind pattern. A new native property needs a matching
        /// set of externs here, with export names and argument types that exactly match the native
        /// library.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        static public extern int QESUIBindEllipseHotAreaRadius(IntPtr hEllipseHotArea, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "QESUI.SUIAnimationMarshaler`1[QESUI.MULTI_ANIMATION_FLOAT]")] MULTI_ANIMATION_FLOAT animation);
    }
}
