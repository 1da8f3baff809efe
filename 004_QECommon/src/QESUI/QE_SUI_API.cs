/*
 * Declares the interop contract for a UI engine as tables of Cdecl delegates. IStartAdapter
 * receives an ADAPTER_ENGINE_CALLBACKS table and an engineContext, through which the adapter
 * reports start, stop, timeouts and message handling. Class, state and custom-placer tables create
 * contexts and read or write parameters by a uint index. Hot-area and timer tables carry mouse and
 * animation events. Most delegates take an opaque nint context first, and booleans cross as 32-bit
 * ints through the QEBoolean alias.
 */
using System;
using System.Runtime.InteropServices;

namespace QESUI
{
    using QEBoolean = Int32;
    /// <summary>
    /// Single notification carrying a target handle, the entered state's ID and a param.
    /// </summary>
    public struct OBJECT_CALLBACKS
    {
        public OnStateEntered pOnStateEntered;
    };
    /// <summary>
    /// Passed by read-only reference to IStartAdapter alongside an engineContext; every member
    /// takes an engineContext as its first argument.
    /// </summary>
    public struct ADAPTER_ENGINE_CALLBACKS
    {
        public OnStart pOnStart;
        public OnStop pOnStop;
        public OnTimeout pOnTimeout;
        public OnMessageProcess pOnMessageProcess;
        public OnMessageClear pOnMessageClear;
    };
    /// <summary>
    /// IStartTimer returns an nint that matches the hTimer parameter of IStopTimer, and SendMessage
    /// has the same messageID-plus-two-params shape as OnMessageProcess.
    /// </summary>
    public struct ADAPTER_CALLBACKS
    {
        public IStartAdapter Start;
        public IStopAdapter Stop;
        public IStartTimer StartTimer;
        public IStopTimer StopTimer;
        public ISendMessage SendMessage;
    };

    /// <summary>
    /// ICreateState returns an nint context, and the other three members each take a context of
    /// that type.
    /// </summary>
    public struct STATE_CALLBACKS
    {
        public ICreateState CreateState;
        public IOnStateProcess OnStateProcess;
        public IOnStateBreak OnStateBreak;
        public IDestroyState DestroyState;
    };
    /// <summary>
    /// Parameters are addressed by a uint index with one getter and setter per value type; colours
    /// pass SUICOLOR by value.
    /// </summary>
    public struct CLASS_CALLBACKS
    {
        public ICreateObject CreateObject;
        public IDestroyObject DestroyObject;
        public ICustomParamSetInt32 SetInt32;
        public ICustomParamSetUint32 SetUint32;
        public ICustomParamSetFloat32 SetFloat32;
        public ICustomParamGetInt32 GetInt32;
        public ICustomParamGetUint32 GetUint32;
        public ICustomParamGetFloat32 GetFloat32;
        public ICustomParamSetColor SetColor;
        public ICustomParamGetColor GetColor;
    }

    /// <summary>
    /// Field order is the layout that unmanaged code reads, so members must not be reordered or
    /// inserted. The table repeats the class parameter accessors and adds bind, unbind, refresh and
    /// enable.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct CUSTOM_PLACER_CALLBACKS
    {
        public ICustomPlacerCreate Create;
        public ICustomPlacerDestroy Destroy;
        public ICustomPlacerBind Bind;
        public ICustomPlacerUnbind Unbind;
        public ICustomParamSetInt32 SetInt32;
        public ICustomParamSetUint32 SetUint32;
        public ICustomParamSetFloat32 SetFloat32;
        public ICustomParamGetInt32 GetInt32;
        public ICustomParamGetUint32 GetUint32;
        public ICustomParamGetFloat32 GetFloat32;
        public ICustomPlacerRefresh Refresh;
        public ICustomPlacerEnable Enable;
        public ICustomParamSetColor SetColor;
        public ICustomParamGetColor GetColor;
    };

    public struct PLACER_CALLBACKS
    {
        public OnAnimationFinished pOnAnimationFinished;
    };

    /// <summary>
    /// Base comes first, so the table's layout starts with the placer's animation callback and is
    /// followed by the mouse handlers, each taking integer x and y.
    /// </summary>
    public struct HOT_AREA_CALLBACKS
    {
        public PLACER_CALLBACKS Base;
        public OnLButtonDown pOnLButtonDown;
        public OnLButtonUp pOnLButtonUp;
        public OnLButtonDblClick pOnLButtonDblClick;
        public OnRButtonDown pOnRButtonDown;
        public OnRButtonUp pOnRButtonUp;
        public OnRButtonDblClick pOnRButtonDblClick;
        public OnMouseMove pOnMouseMove;
        public OnMouseIn pOnMouseIn;
        public OnMouseOut pOnMouseOut;
    }

    /// <summary>
    /// Same single-member shape as PLACER_CALLBACKS.
    /// </summary>
    public struct TIMER_CALLBACKS
    {
        public OnAnimationFinished pOnAnimationFinished;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnStart(nint engineContext);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnStop(nint engineContext);

    /// <summary>
    /// param is an nint, the same type IStartTimer accepts as its param.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnTimeout(nint engineContext, nint param);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnMessageProcess(nint engineContext, uint messageID, nint param1, nint param2);

    /// <summary>
    /// bProcessed is a 4-byte Int32 through the QEBoolean alias, not a managed bool.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnMessageClear(nint engineContext, QEBoolean bProcessed, uint messageID, nint param1, nint param2);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnStateEntered(nint context, nint hTarget, uint stateEnteredID, nint param);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnLButtonDown(nint context, int x, int y);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnLButtonUp(nint context, int x, int y);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnLButtonDblClick(nint context, int x, int y);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnRButtonDown(nint context, int x, int y);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnRButtonUp(nint context, int x, int y);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnRButtonDblClick(nint context, int x, int y);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnMouseMove(nint context, int x, int y);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnMouseIn(nint context, int x, int y);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnMouseOut(nint context, int x, int y);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnAnimationFinished(nint context);

    /// <summary>
    /// The returned nint is the context that IDestroyObject and the parameter accessors take.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate nint ICreateObject(nint engineContext, nint windowContext, nint hObject);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void IDestroyObject(nint context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate nint ICreateState(nint hState, nint objectContext, nint param);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void IOnStateProcess(nint context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void IOnStateBreak(nint context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void IDestroyState(nint context);

    /// <summary>
    /// Returns an int status; the callbacks table arrives by reference and is not copied into the
    /// delegate's signature.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int IStartAdapter(nint context, in ADAPTER_ENGINE_CALLBACKS callbacks, nint engineContext);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void IStopAdapter(nint context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate nint IStartTimer(nint context, uint timerLength, nint param);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void IStopTimer(nint context, nint hTimer);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ISendMessage(nint context, uint messageID, nint param1, nint param2);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ICustomPlacerDestroy(nint context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ICustomPlacerBind(nint context);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ICustomPlacerUnbind(nint context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ICustomParamSetInt32(nint context, uint paramIndex, int value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ICustomParamSetUint32(nint context, uint paramIndex, uint value);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ICustomParamSetFloat32(nint context, uint paramIndex, float value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ICustomParamGetInt32(nint context, uint paramIndex);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint ICustomParamGetUint32(nint context, uint paramIndex);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate float ICustomParamGetFloat32(nint context, uint paramIndex);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ICustomPlacerRefresh(nint context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ICustomPlacerEnable(nint context, QEBoolean bEnabled);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ICustomParamSetColor(nint context, uint paramIndex, SUICOLOR value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate SUICOLOR ICustomParamGetColor(nint context, uint paramIndex);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate nint ICustomPlacerCreate(nint hCustomPlacer, nint param);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OnCallMethod(nint context, nint param);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void SetAnimatorFloat(nint context, float value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void SetAnimatorUint32(nint context, uint value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void SetAnimatorInt32(nint context, int value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void SetAnimatorColor(nint context, SUICOLOR value);

    /// <summary>
    /// LPWStr fields are pointers to null-terminated UTF-16 strings, not inline buffers, so the
    /// struct holds only two pointers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DYNAMIC_TEXT_MAP_ITEM
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Key;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Value;
    }

    /// <summary>
    /// Passed by read-only reference to IOnDynamicTextUpdate together with a separate
    /// mapperContext.
    /// </summary>
    public struct TEXT_BOX_TEXT_MAPPER
    {
        public TextBoxMapText MapText;
    }

    /// <summary>
    /// The returned string is marshalled as LPWStr, so the marshaller allocates the native copy
    /// with CoTaskMemAlloc and the receiving side owns it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.LPWStr)]
    public delegate string IOnDynamicTextUpdate(nint context, [MarshalAs(UnmanagedType.LPWStr)] string textBoxText, in TEXT_BOX_TEXT_MAPPER textMapper, nint mapperContext);

    /// <summary>
    /// Returns a raw nint rather than a marshalled string, so the result is not converted to a
    /// managed string automatically.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate nint TextBoxMapText(nint context, [MarshalAs(UnmanagedType.LPWStr)] string text);

    /// <summary>
    /// Takes only the param, with no context argument.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void ParamCleaner(nint param);

    /// <summary>
    /// Values are single bits, so styles combine with OR; for example, BOLD | UNDERLINE is 5. No
    /// Flags attribute is set.
    /// </summary>
    public enum FontStyle
    {
        FONT_STYLE_NONE = 0,
        FONT_STYLE_BOLD = 1 << 0,
        FONT_STYLE_ITALIC = 1 << 1,
        FONT_STYLE_UNDERLINE = 1 << 2,
        FONT_STYLE_STRIKEOUT = 1 << 3,
    }

    /// <summary>
    /// Values run from QESUI_LNONE = 0 to QESUI_L_FILL_END = 7 in declaration order.
    /// </summary>
    public enum Layout
    {
        QESUI_LNONE,
        QESUI_L_START,
        QESUI_L_CENTER,
        QESUI_L_END,
        QESUI_L_STRETCH,

        QESUI_L_FILL_START,
        QESUI_L_FILL_CENTER,
        QESUI_L_FILL_END,
    }

    /// <summary>
    /// LUT_EVEN takes the next value after −2, which is −1, so the three members are −2, −1 and 0.
    /// </summary>
    public enum LayoutUnitType
    {
        LUT_AUTO = -2,
        LUT_EVEN,
        LUT_FIX = 0,
    }

    public enum LineBreakMode
    {
        // QESUI_LBM_NONE means no break. LineBreakMode will follow parent node's LineBreakMode
        QESUI_LBM_NONE,
        // No line break
        QESUI_LBM_NO_WRAP,
        // no word be splited, but long word will be clipped
        QESUI_LBM_WORD_WRAP,
        // word could be splited, no word will be clipped.
        QESUI_LBM_CHARACTER_WRAP
    };

    /// <summary>
    /// Values are FLAT = 0, SQUARE = 1 and ROUND = 2.
    /// </summary>
    public enum LineCap
    {
        QESUI_LC_FLAT,
        QESUI_LC_SQUARE,
        QESUI_LC_ROUND,
    };

    public enum LineJoin
    {
        QESUI_LJ_MITER,
        QESUI_LJ_BEVEL,
        QESUI_LJ_ROUND,
    };

    /// <summary>
    /// Maps one double to another with no context argument.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate double QESUIEasing(double input);
}
