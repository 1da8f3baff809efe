/*
 * Connects managed C# classes to a native UI engine reached through the API.QESUI* calls.
 * SUIClass<_Class> registers a class by passing the static CALLBACKS table to the engine. When the
 * engine creates, destroys, sets or reads an object, it calls the static *Proc methods with a
 * context pointer, and ClassConvert.IntPtrToClass turns that pointer back into the managed object.
 * That context is the IntPtr of a GCHandle allocated in Create or Attach and freed in Destroy or
 * Detach. Custom float, int, uint and color parameters keep their getter and setter delegates in
 * per-class static lists, and a parameter's ID is its index in its list. The nested SUIState types
 * carry each object's states: the class is registered first, then states are registered, and then
 * the engine builds a state object whenever one is entered. While a state is live it creates and
 * binds child objects, timers, placers and resources through its native state handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text.Json;
using QEDebug;
using QECommon;
using static QEDebug.QE;

//==============================================================================
// SUIClass
//==============================================================================
namespace QESUI
{
	/// <summary>
	/// The _Class constraint makes every derived class name itself, so each derived class gets its
	/// own copy of the static ID, parameter lists and CALLBACKS. The new() constraint lets
	/// CreateObjectProc build instances without knowing the concrete type.
	/// </summary>
	public class SUIClass<_Class> where _Class : SUIClass<_Class>, new()
	{
		// STATIC =======================================================================================
		private static uint s_ID = API.INVALID_ID;
		/// <summary>
		/// Each list holds one setter/getter pair per custom float parameter, and a parameter's ID
		/// is its position here. SetFloat32Proc and GetFloat32Proc receive that index back from the
		/// engine.
		/// </summary>
		private static List<PARAM_FLOAT32_CALLBACK> s_ParamFloat32List = new();
		/// <summary>
		/// Int32 parameters are indexed the same way as s_ParamFloat32List, starting at 0 for the
		/// first one bound.
		/// </summary>
		private static List<PARAM_INT32_CALLBACK> s_ParamInt32List = new();
		/// <summary>
		/// Uint32 parameters use their own index space, so a uint parameter and an int parameter
		/// can both have index 0.
		/// </summary>
		private static List<PARAM_UINT32_CALLBACK> s_ParamUint32List = new();
		/// <summary>
		/// Color parameters likewise have their own index space, read by SetColorProc and
		/// GetColorProc.
		/// </summary>
		private static List<PARAM_COLOR_CALLBACK> s_ParamColorList = new();

		/// <summary>
		/// The table handed to QESUIRegisterClass. Holding it in a static readonly field keeps the
		/// delegate instances referenced from managed code for as long as the type is loaded.
		/// </summary>
		private static readonly CLASS_CALLBACKS CALLBACKS = new()
		{
			CreateObject = CreateObjectProc,
			DestroyObject = DestroyObjectProc,
			SetInt32 = SetInt32Proc,
			SetUint32 = SetUint32Proc,
			SetFloat32 = SetFloat32Proc,
			GetInt32 = GetInt32Proc,
			GetUint32 = GetUint32Proc,
			GetFloat32 = GetFloat32Proc,
			SetColor = SetColorProc,
			GetColor = GetColorProc
		};

		// MEMBER =======================================================================================
		// Native HOBJECT
		public IntPtr m_hObject;
		// C# SUIEngine
		private SUIEngine? m_pEngine;
		// C# SUIWindow
		private SUIWindow? m_pWindow;

		// private
		private GCHandle m_GCHandle;
		/// <summary>
		/// True only between Create and Destroy, the path used when the engine creates the object.
		/// Attach leaves it false, which is how Detach and the finalizer tell wrapped objects from
		/// engine-created ones.
		/// </summary>
		private bool m_bCreated;

		// ID ----------------------------------------------------------------------------------------------------------
		public class IDTypeBinder : ClassIDBinder<_Class>
		{
			/// <summary>
			/// Fails the Verify if Register has not run, or if Unregister has reset the class ID.
			/// </summary>
			public uint GetID() { Verify( s_ID != API.INVALID_ID ); return s_ID; }
		};
		/// <summary>
		/// A new binder is built on each access. It holds no state of its own and only reads s_ID
		/// when GetID is called.
		/// </summary>
		public static IDTypeBinder ID => new IDTypeBinder();

		// Constructor / Destructor ------------------------------------------------------------------------------------
		public SUIClass()
		{
			// A fresh instance is in neither mode: it has no engine, no window, no native handle
			// and no GCHandle until Attach or NativeCreate runs.
			m_pWindow = null;
			m_pEngine = null;
			m_hObject = IntPtr.Zero;
			m_bCreated = false;
		}

		/// <summary>
		/// Checks that the object was released before collection. The engine and window must be
		/// cleared in both modes.
		/// </summary>
		~SUIClass()
		{
			Verify( m_pEngine == null );
			Verify( m_pWindow == null );
			// The handle and GCHandle checks apply only when m_bCreated is false, that is, for
			// objects that went through Attach and Detach or never got a native object.
			if ( false == m_bCreated )
			{
				Verify( m_hObject == IntPtr.Zero );
				Verify( false == m_GCHandle.IsAllocated );
			}
		}

		// Methods -----------------------------------------------------------------------------------------------------
		public void Attach( SUIEngine engine, IntPtr hObject )
		{
			// Attach may only be called on an unused instance. A second Attach without a Detach in
			// between fails these checks.
			Verify( m_pEngine == null );
			Verify( hObject != IntPtr.Zero );
			Verify( false == m_bCreated );
			Verify( m_hObject == IntPtr.Zero );
			Verify( false == m_GCHandle.IsAllocated );
			// Allocating the GCHandle roots this instance, so it stays alive until Detach frees
			// the handle. The window stays null, so the Window property is not usable on attached
			// objects.
			m_GCHandle = GCHandle.Alloc( this );
			m_hObject = hObject;
			m_pEngine = engine;
			m_pWindow = null;
		}

		/// <summary>
		/// Reverses Attach and hands the native handle back to the caller. When nothing is attached
		/// it returns IntPtr.Zero and changes nothing, so a repeated Detach does no harm.
		/// </summary>
		public IntPtr Detach()
		{
			if ( m_hObject != IntPtr.Zero )
			{
				// Only objects wrapped with Attach may be detached. An engine-created object,
				// still between Create and Destroy, fails this check.
				Verify( false == m_bCreated );
				Verify( true == m_GCHandle.IsAllocated );
				IntPtr hResult = m_hObject;
				m_hObject = IntPtr.Zero;
				m_pEngine = null;
				m_pWindow = null;
				m_GCHandle.Free();
				return hResult;
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Writes a custom parameter value to this object. The binder carries the parameter index
		/// and picks the typed API call, for example QESUISetClassFloat32 for a float parameter.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		public void Set<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>( SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>.BaseIDTypeBinder paramID, _ValueType value ) where _BindParam : SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>
		{
			Verify( m_hObject != IntPtr.Zero );
			// The object must have a native handle, so Set can't be used before Attach or
			// NativeCreate, or after Detach or Destroy.
			paramID.Set( m_hObject, value );
		}

		/// <summary>
		/// Reads the value back through the binder. For a custom parameter, the engine may call the
		/// getter that was registered in the matching Bind.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		public _ValueType Get<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>( SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>.BaseIDTypeBinder paramID ) where _BindParam : SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>
		{
			Verify( m_hObject != IntPtr.Zero );
			return paramID.Get( m_hObject );
		}

		/// <summary>
		/// Binds a single animation to the parameter. The overload taking a multi-animation works
		/// the same way with the other animation type.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		public void Bind<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>( SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>.BaseIDTypeBinder paramID, in _AnimationType animation ) where _BindParam : SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>
		{
			Verify( m_hObject != IntPtr.Zero );
			paramID.Bind( m_hObject, animation );
		}

		/// <summary>
		/// Same as the single-animation Bind, but hands the engine the multi-animation type for
		/// this parameter's value type.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		public void Bind<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>( SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>.BaseIDTypeBinder paramID, in _MultiAnimationType animation ) where _BindParam : SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>
		{
			Verify( m_hObject != IntPtr.Zero );
			paramID.Bind( m_hObject, animation );
		}

		// Virtual callbacks -------------------------------------------------------------------------------------------
		protected virtual bool OnCreate() { return true; }
		/// <summary>
		/// Runs from NativeDestroy before Destroy, so m_hObject, Engine and Window are still valid
		/// inside an override.
		/// </summary>
		protected virtual void OnDestroy() { }

		// Register ----------------------------------------------------------------------------------------------------
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		protected static bool Register( SUIEngine engine, string name, string constructState )
		{
			// Must run once per class, before any parameter binding or state registration, since
			// those verify s_ID. Registering a second time while registered fails this check.
			Verify( s_ID == API.INVALID_ID );
			Verify( engine.m_hEngine != IntPtr.Zero );
			// The class name, the construct-state string and the static CALLBACKS table go to the
			// engine, which returns the class ID or API.INVALID_ID.
			s_ID = API.QESUIRegisterClass( engine.m_hEngine, name, constructState, CALLBACKS );
			// When the engine refuses, s_ID stays API.INVALID_ID, so Register can be called again.
			return s_ID != API.INVALID_ID;
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		protected static void Unregister( SUIEngine engine )
		{
			// Safe to call when the class is not registered: the body is skipped and nothing
			// changes.
			Verify( engine.m_hEngine != IntPtr.Zero );
			if ( s_ID != API.INVALID_ID )
			{
				// The engine must accept the unregister. Only then are the managed parameter
				// tables emptied.
				Verify( API.QESUIUnregisterClass( engine.m_hEngine, s_ID ) != API.HM_FALSE );
				// Clearing the lists makes parameter indices start from 0 again if the class is
				// registered anew.
				s_ParamFloat32List.Clear();
				s_ParamInt32List.Clear();
				s_ParamUint32List.Clear();
				s_ParamColorList.Clear();
				// Resetting the ID lets Register run again and makes later ID.GetID calls fail the
				// Verify until it does.
				s_ID = API.INVALID_ID;
			}
		}

		// Custom Paramter ---------------------------------------------------------------------------------------------
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private static uint BindParamFloat32( SUIEngine engine, string name, OnSetValueFloat32 setCallback, OnGetValueFloat32 getCallback )
		{
			// The class must already be registered, so parameters are bound after Register and
			// before Unregister.
			Verify( s_ID != API.INVALID_ID );
			Verify( engine.m_hEngine != IntPtr.Zero );
			// The name is not sent to the engine here. Only the delegate pair is stored, and the
			// engine later refers to it by index alone.
			s_ParamFloat32List.Add( new() { OnGetValue = getCallback, OnSetValue = setCallback } );
			// The new entry's index becomes the parameter ID. For example, the first float
			// parameter bound gets 0 and the second gets 1.
			return (uint)(s_ParamFloat32List.Count - 1);
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private static uint BindParamInt32( SUIEngine engine, string name, OnSetValueInt32 setCallback, OnGetValueInt32 getCallback )
		{
			// Same rules as BindParamFloat32, using the int32 list and its own indices.
			Verify( s_ID != API.INVALID_ID );
			Verify( engine.m_hEngine != IntPtr.Zero );
			s_ParamInt32List.Add( new() { OnGetValue = getCallback, OnSetValue = setCallback } );
			return (uint)(s_ParamInt32List.Count - 1);
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private static uint BindParamUint32( SUIEngine engine, string name, OnSetValueUint32 setCallback, OnGetValueUint32 getCallback )
		{
			// Same rules as BindParamFloat32, using the uint32 list and its own indices.
			Verify( s_ID != API.INVALID_ID );
			Verify( engine.m_hEngine != IntPtr.Zero );
			s_ParamUint32List.Add( new() { OnGetValue = getCallback, OnSetValue = setCallback } );
			return (uint)(s_ParamUint32List.Count - 1);
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		private static uint BindParamColor( SUIEngine engine, string name, OnSetValueColor setCallback, OnGetValueColor getCallback )
		{
			// Same rules as BindParamFloat32, using the color list and its own indices.
			Verify( s_ID != API.INVALID_ID );
			Verify( engine.m_hEngine != IntPtr.Zero );
			s_ParamColorList.Add( new() { OnGetValue = getCallback, OnSetValue = setCallback } );
			return (uint)(s_ParamColorList.Count - 1);
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		protected static uint RegisterState( SUIEngine engine, string name, in STATE_CALLBACKS callbacks, bool bFinished = false, uint waitForBreakTimeout = 0, bool bKillWhenTimeout = false )
		{
			Verify( s_ID != API.INVALID_ID );
			Verify( engine.m_hEngine != IntPtr.Zero );
			// Registers a state under this class's ID. The engine takes the bool flags as 1 or 0,
			// so true becomes 1 and false becomes 0, and the timeout is passed unchanged.
			return API.QESUIRegisterState( engine.m_hEngine, s_ID, name, callbacks, bFinished ? 1 : 0, waitForBreakTimeout, bKillWhenTimeout ? 1 : 0 );
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		protected static void UnregisterState( SUIEngine engine, uint stateID )
		{
			Verify( s_ID != API.INVALID_ID );
			Verify( engine.m_hEngine != IntPtr.Zero );
			// The engine must accept the state ID. A state that was never registered, or was
			// already removed, fails the Verify.
			Verify( API.QESUIUnregisterState( engine.m_hEngine, s_ID, stateID ) != API.HM_FALSE );
		}

		// Callbacks ---------------------------------------------------------------------------------------------------
		private static IntPtr CreateObjectProc( IntPtr engineContext, IntPtr hWindow, IntPtr hObject )
		{
			// The engine calls this when it creates an object of this class. engineContext is
			// converted back to the managed SUIEngine.
			Verify( engineContext != IntPtr.Zero );
			var pEngine = ClassConvert.IntPtrToClass<SUIEngine>( engineContext );
			// A fresh managed instance is built for every native object, which is why _Class needs
			// a parameterless constructor.
			var pObject = new _Class();
			// The returned pointer becomes the object's context in later callbacks. It is the
			// GCHandle pointer on success, or zero if OnCreate refused the object.
			return pObject.NativeCreate( pEngine, hWindow, hObject );
		}

		private static void DestroyObjectProc( IntPtr classContext )
		{
			// classContext is the value NativeCreate returned, so it resolves to the same managed
			// instance that the engine created.
			Verify( classContext != IntPtr.Zero );
			var pObject = ClassConvert.IntPtrToClass<_Class>( classContext );
			pObject.NativeDestroy();
		}

		private static void SetInt32Proc( IntPtr context, uint paramIndex, int value )
		{
			Verify( context != IntPtr.Zero );
			// paramIndex is an index handed out by BindParamInt32. An index past the list's end
			// fails here instead of indexing out of range.
			Verify( paramIndex < s_ParamInt32List.Count );
			// The object context is resolved to the managed instance and passed with the value to
			// the setter registered for this parameter.
			s_ParamInt32List[ (int)paramIndex ].OnSetValue( ClassConvert.IntPtrToClass<_Class>( context ), value );
		}

		private static void SetUint32Proc( IntPtr context, uint paramIndex, uint value )
		{
			Verify( context != IntPtr.Zero );
			// Same lookup as SetInt32Proc, using the uint32 list.
			Verify( paramIndex < s_ParamUint32List.Count );
			s_ParamUint32List[ (int)paramIndex ].OnSetValue( ClassConvert.IntPtrToClass<_Class>( context ), value );
		}

		private static void SetFloat32Proc( IntPtr context, uint paramIndex, float value )
		{
			Verify( context != IntPtr.Zero );
			// Same lookup as SetInt32Proc, using the float list.
			Verify( paramIndex < s_ParamFloat32List.Count );
			s_ParamFloat32List[ (int)paramIndex ].OnSetValue( ClassConvert.IntPtrToClass<_Class>( context ), value );
		}

		private static int GetInt32Proc( IntPtr context, uint paramIndex )
		{
			Verify( context != IntPtr.Zero );
			// Calls the getter registered for this index. If Bind was given no getter, this is
			// DefaultGetCallback, which fails its Verify.
			Verify( paramIndex < s_ParamInt32List.Count );
			return s_ParamInt32List[ (int)paramIndex ].OnGetValue( ClassConvert.IntPtrToClass<_Class>( context ) );
		}

		private static uint GetUint32Proc( IntPtr context, uint paramIndex )
		{
			Verify( context != IntPtr.Zero );
			// Same lookup as GetInt32Proc, using the uint32 list.
			Verify( paramIndex < s_ParamUint32List.Count );
			return s_ParamUint32List[ (int)paramIndex ].OnGetValue( ClassConvert.IntPtrToClass<_Class>( context ) );
		}

		private static float GetFloat32Proc( IntPtr context, uint paramIndex )
		{
			Verify( context != IntPtr.Zero );
			// Same lookup as GetInt32Proc, using the float list.
			Verify( paramIndex < s_ParamFloat32List.Count );
			return s_ParamFloat32List[ (int)paramIndex ].OnGetValue( ClassConvert.IntPtrToClass<_Class>( context ) );
		}

		private static void SetColorProc( IntPtr context, uint paramIndex, SUICOLOR value )
		{
			Verify( context != IntPtr.Zero );
			// Same lookup as SetInt32Proc, using the color list.
			Verify( paramIndex < s_ParamColorList.Count );
			s_ParamColorList[ (int)paramIndex ].OnSetValue( ClassConvert.IntPtrToClass<_Class>( context ), value );
		}

		private static SUICOLOR GetColorProc( IntPtr context, uint paramIndex )
		{
			Verify( context != IntPtr.Zero );
			// Same lookup as GetInt32Proc, using the color list.
			Verify( paramIndex < s_ParamColorList.Count );
			return s_ParamColorList[ (int)paramIndex ].OnGetValue( ClassConvert.IntPtrToClass<_Class>( context ) );
		}

		// Native common callbacks -------------------------------------------------------------------------------------
		protected IntPtr NativeCreate( SUIEngine engine, IntPtr hWindow, IntPtr hObject )
		{
			// Shared creation path for engine-created objects. The instance must be unused, so
			// each instance goes through NativeCreate once before NativeDestroy.
			Verify( hObject != IntPtr.Zero );
			Verify( m_pEngine == null );
			Verify( m_pWindow == null );
			// The engine and window are set before Create and OnCreate, so an OnCreate override
			// can already use the Engine and Window properties.
			m_pEngine = engine;
			// A window wrapper is made only when the engine passes a window handle. Without one,
			// m_pWindow stays null and the Window property fails its Verify.
			if ( hWindow != IntPtr.Zero )
			{
				// The wrapper is attached here and detached again in NativeDestroy.
				m_pWindow = new SUIWindow();
				m_pWindow.Attach( hWindow );
			}
			// Create allocates the GCHandle whose pointer is returned below as the object context.
			Create( hObject );
			// OnCreate decides whether the object is accepted. The base version always returns
			// true.
			if ( OnCreate() )
			{
				// This pointer is what DestroyObjectProc and the Set/Get procs later receive as
				// their context.
				return GCHandle.ToIntPtr( m_GCHandle );
			}
			// On refusal, Destroy frees the GCHandle and clears the handle. Zero is returned so
			// the engine knows that creation failed.
			Destroy();
			m_pEngine = null;
			m_pWindow = null;
			return IntPtr.Zero;
		}

		protected void NativeDestroy()
		{
			// Requires a prior successful NativeCreate, which is the only path in this class that
			// sets m_pEngine for engine-created objects.
			Verify( m_pEngine != null );
			// The override runs first, while the native handle and GCHandle are still valid.
			OnDestroy();
			// Frees the GCHandle, so the managed instance is no longer rooted by the engine's
			// context pointer.
			Destroy();
			m_pEngine = null;
			// The window wrapper exists only if NativeCreate was given a window handle, so it is
			// detached only in that case.
			if ( m_pWindow != null )
			{
				m_pWindow.Detach();
				m_pWindow = null;
			}
		}

		// Def ---------------------------------------------------------------------------------------------------------
		protected void Create( IntPtr hObject )
		{
			// The engine-created counterpart of Attach. It requires an unused instance and marks
			// it created, so Detach and the finalizer treat it differently.
			Verify( hObject != IntPtr.Zero );
			Verify( false == m_bCreated );
			Verify( m_hObject == IntPtr.Zero );
			Verify( false == m_GCHandle.IsAllocated );
			// Roots the instance until Destroy. GCHandle.ToIntPtr of this handle is the context
			// the engine keeps.
			m_GCHandle = GCHandle.Alloc( this );
			m_hObject = hObject;
			// Set last, after the handle and GCHandle are both in place.
			m_bCreated = true;
		}

		protected void Destroy()
		{
			// Destroy only undoes Create. Calling it on an attached object, or twice, fails these
			// checks.
			Verify( m_bCreated );
			Verify( m_hObject != IntPtr.Zero );
			Verify( m_GCHandle.IsAllocated );
			// The handle is cleared before the GCHandle is freed. Any later Set, Get or Enter on
			// this instance then fails its Verify.
			m_hObject = IntPtr.Zero;
			m_bCreated = false;
			m_GCHandle.Free();
		}

		// Protected Methods -------------------------------------------------------------------------------------------
		protected void Enter<_TargetEnterParam>( uint stateID, in _TargetEnterParam param ) where _TargetEnterParam : struct
		{
			// Asks the engine to switch this object to stateID, handing over param.
			Verify( stateID != API.INVALID_ID );
			Verify( m_hObject != IntPtr.Zero );
			// The param is wrapped by SUIEngine.AllocParam. The target state's Create reads it
			// back with GCHandle.FromIntPtr and expects a boxed _TargetEnterParam.
			Verify( API.QESUIEnterState( m_hObject, stateID, SUIEngine.AllocParam( param ) ) != API.HM_FALSE );
		}

		protected void Enter( uint stateID )
		{
			// The state ID must be a registered one; an unregistered state's ID getter would
			// already have failed.
			Verify( stateID != API.INVALID_ID );
			Verify( m_hObject != IntPtr.Zero );
			// With a zero param pointer, the target state's OnEnter receives null.
			Verify( API.QESUIEnterState( m_hObject, stateID, IntPtr.Zero ) != API.HM_FALSE );
		}

		protected void Enter<_TargetState, _TargetEnterParam>() where _TargetState : SUIState<_TargetState, _TargetEnterParam>, new() where _TargetEnterParam : struct
		{
			// Uses the target state's registered ID and passes no parameter, so OnEnter gets null
			// even though the state declares a parameter type.
			Enter( SUIState<_TargetState, _TargetEnterParam>.ID );
		}

		protected void Enter<_TargetState>() where _TargetState : SUIState<_TargetState, EmptyParam>, new()
		{
			// Shortcut for states declared with EmptyParam; they too are entered with a null
			// parameter.
			Enter( SUIState<_TargetState, EmptyParam>.ID );
		}

		protected _Parent GetParent<_Parent>( SUIClass<_Parent>.ClassIDBinder<_Parent> parentID ) where _Parent : SUIClass<_Parent>, new()
		{
			// Asks the engine for the nearest parent of the given class. The class is identified
			// by the ID that the binder returns.
			Verify( m_hObject != IntPtr.Zero );
			// parentID.GetID fails its Verify if that parent class is not registered.
			var hParent = API.QESUIGetParent( m_hObject, parentID.GetID() );
			if ( hParent != IntPtr.Zero )
			{
				return ClassConvert.IntPtrToClass<_Parent>( hParent );
			}
			// When the engine finds no such parent, the result is default, which is null for this
			// reference type.
			return default;
		}

		protected _State GetCurState<_State, _EnterParam>() where _State : SUIState<_State, _EnterParam>, new() where _EnterParam : struct
		{
			// The caller names the state type; it is not checked against the object's actual
			// current state.
			Verify( m_hObject != IntPtr.Zero );
			// Returns the current state's context, which is the GCHandle pointer that the state's
			// Create returned.
			var hCurState = API.QESUIGetCurStateContext( m_hObject );
			// The object must be in a state. A zero context fails here instead of returning null.
			Verify( hCurState != IntPtr.Zero );
			return ClassConvert.IntPtrToClass<_State>( hCurState );
		}

		public SUIGraphRes GetGraphResource()
		{
			// Fetches the object's native graph resource. Every call builds a new SUIGraphRes
			// wrapper around it.
			Verify( m_hObject != IntPtr.Zero );
			var hResource = API.QESUIGetGraphRes( m_hObject );
			Verify( hResource != IntPtr.Zero );
			// The wrapper is attached to the handle; this method does not detach or release it.
			var classResource = new SUIGraphRes();
			classResource.Attach( hResource );
			return classResource;
		}

		// Properties ----------------------------------------------------------------------------------
		protected SUIEngine Engine
		{
			get
			{
				// Valid only between NativeCreate or Attach and NativeDestroy or Detach; outside
				// that span the Verify fails.
				Verify( m_pEngine != null );
				return m_pEngine;
			}
		}

		protected SUIWindow Window
		{
			get
			{
				// Only objects created by the engine with a window handle have a window. Attached
				// objects never do.
				Verify( m_pWindow != null );
				return m_pWindow;
			}
		}

		// Classes -----------------------------------------------------------------------------------------------------
		public class SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType> where _BindParam : SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>
		{
			/// <summary>
			/// Holds this parameter's index in its class's list as returned by BindParam*, not an
			/// engine-wide ID. Each _BindParam type has its own copy.
			/// </summary>
			protected static uint s_ID = API.INVALID_ID;

			/// <summary>
			/// Base for the typed binders. SUIClass.Set, Get and Bind call these members without
			/// knowing the value type.
			/// </summary>
			public abstract class BaseIDTypeBinder
			{
				public abstract void Set( IntPtr hObject, _ValueType value );
				public abstract _ValueType Get( IntPtr hObject );
				public abstract void Bind( IntPtr hObject, in _AnimationType animation );
				public abstract void Bind( IntPtr hObject, in _MultiAnimationType animation );
				/// <summary>
				/// Fails its Verify until the parameter's Bind has stored an index.
				/// </summary>
				public uint GetID() { Verify( s_ID != API.INVALID_ID ); return s_ID; }
			};
		}

		public class SUIParamFloat32<_BindParam> : SUIParam<_BindParam, float, ANIMATION_FLOAT, MULTI_ANIMATION_FLOAT> where _BindParam : SUIParamFloat32<_BindParam>
		{
			public class IDTypeBinder : BaseIDTypeBinder
			{
				// BaseIDTypeBinder
				public override void Set( IntPtr hObject, float value )
				{
					// The parameter must be bound, and the object must have a native handle.
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					// The stored list index goes to the engine, which then calls SetFloat32Proc
					// with that index.
					Verify( API.QESUISetClassFloat32( hObject, s_ID, value ) != API.HM_FALSE );
				}
				public override float Get( IntPtr hObject )
				{
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					// The engine answers this read, possibly through GetFloat32Proc and the
					// registered getter.
					return API.QESUIGetClassFloat32( hObject, s_ID );
				}
				public override void Bind( IntPtr hObject, in ANIMATION_FLOAT animation )
				{
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					// Binds a single float animation to this parameter on the given object; the
					// engine must accept it.
					Verify( API.QESUIBindClassFloat32( hObject, s_ID, animation ) != API.HM_FALSE );
				}
				public override void Bind( IntPtr hObject, in MULTI_ANIMATION_FLOAT animation )
				{
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					// The multi-animation overload uses the same API name with the multi-animation
					// struct.
					Verify( API.QESUIBindClassFloat32( hObject, s_ID, animation ) != API.HM_FALSE );
				}
			};
			/// <summary>
			/// A new stateless binder per access, used as the paramID argument of SUIClass.Set, Get
			/// and Bind.
			/// </summary>
			public static IDTypeBinder ID => new IDTypeBinder();

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected static bool Bind( SUIEngine engine, string name, OnSetValueFloat32 setCallback, OnGetValueFloat32? pGetCallback = null )
			{
				// Each parameter type may be bound once. Binding it again fails unless its index
				// has been reset.
				Verify( s_ID == API.INVALID_ID );
				// When no getter is supplied, DefaultGetCallback is stored, which makes any read
				// of the parameter fail its Verify.
				s_ID = BindParamFloat32( engine, name, setCallback, pGetCallback ?? DefaultGetCallback );
				return s_ID != API.INVALID_ID;
			}

			/// <summary>
			/// Placeholder getter for parameters bound without a getter. Reaching it fails the
			/// Verify, and the 0.0f is returned only if Verify does not stop execution.
			/// </summary>
			protected static float DefaultGetCallback( _Class obj )
			{
				// Always fails, so a read of a parameter bound without a getter shows up at once.
				Verify( false );
				return 0.0f;
			}
		};

		public class SUIParamInt32<_BindParam> : SUIParam<_BindParam, int, ANIMATION_INT32, MULTI_ANIMATION_INT32> where _BindParam : SUIParamInt32<_BindParam>
		{
			public class IDTypeBinder : BaseIDTypeBinder
			{
				// BaseIDTypeBinder
				public override void Set( IntPtr hObject, int value )
				{
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					Verify( API.QESUISetClassInt32( hObject, s_ID, value ) != API.HM_FALSE );
				}
				public override int Get( IntPtr hObject )
				{
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					return API.QESUIGetClassInt32( hObject, s_ID );
				}
				public override void Bind( IntPtr hObject, in ANIMATION_INT32 animation )
				{
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					Verify( API.QESUIBindClassInt32( hObject, s_ID, animation ) != API.HM_FALSE );
				}
				public override void Bind( IntPtr hObject, in MULTI_ANIMATION_INT32 animation )
				{
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					Verify( API.QESUIBindClassInt32( hObject, s_ID, animation ) != API.HM_FALSE );
				}
			};
			public static IDTypeBinder ID => new IDTypeBinder();

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected static bool Bind( SUIEngine engine, string name, OnSetValueInt32 setCallback, OnGetValueInt32? pGetCallback = null )
			{
				// Same rules as the float Bind. The index comes from the int32 list, and a missing
				// getter is replaced by DefaultGetCallback.
				Verify( s_ID == API.INVALID_ID );
				s_ID = BindParamInt32( engine, name, setCallback, pGetCallback ?? DefaultGetCallback );
				return s_ID != API.INVALID_ID;
			}

			/// <summary>
			/// Same placeholder as the float version, returning 0 after the failed Verify.
			/// </summary>
			protected static int DefaultGetCallback( _Class obj )
			{
				Verify( false );
				return 0;
			}
		};

		public class SUIParamUint32<_BindParam> : SUIParam<_BindParam, uint, ANIMATION_UINT32, MULTI_ANIMATION_UINT32> where _BindParam : SUIParamUint32<_BindParam>
		{
			public class IDTypeBinder : BaseIDTypeBinder
			{
				// BaseIDTypeBinder
				public override void Set( IntPtr hObject, uint value )
				{
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					Verify( API.QESUISetClassUint32( hObject, s_ID, value ) != API.HM_FALSE );
				}
				public override uint Get( IntPtr hObject )
				{
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					return API.QESUIGetClassUint32( hObject, s_ID );
				}
				public override void Bind( IntPtr hObject, in ANIMATION_UINT32 animation )
				{
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					Verify( API.QESUIBindClassUint32( hObject, s_ID, animation ) != API.HM_FALSE );
				}
				public override void Bind( IntPtr hObject, in MULTI_ANIMATION_UINT32 animation )
				{
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					Verify( API.QESUIBindClassUint32( hObject, s_ID, animation ) != API.HM_FALSE );
				}
			};
			public static IDTypeBinder ID => new IDTypeBinder();

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected static bool Bind( SUIEngine engine, string name, OnSetValueUint32 setCallback, OnGetValueUint32? pGetCallback = null )
			{
				Verify( s_ID == API.INVALID_ID );
				// Same rules as the float Bind, using the uint32 list.
				s_ID = BindParamUint32( engine, name, setCallback, pGetCallback ?? DefaultGetCallback );
				return s_ID != API.INVALID_ID;
			}

			/// <summary>
			/// Same placeholder as the float version, returning 0 after the failed Verify.
			/// </summary>
			protected static uint DefaultGetCallback( _Class obj )
			{
				Verify( false );
				return 0;
			}
		};

		public class SUIParamColor<_BindParam> : SUIParam<_BindParam, SUICOLOR, ANIMATION_COLOR, MULTI_ANIMATION_COLOR> where _BindParam : SUIParamColor<_BindParam>
		{
			public class IDTypeBinder : BaseIDTypeBinder
			{
				// BaseIDTypeBinder
				public override void Set( IntPtr hObject, SUICOLOR value )
				{
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					Verify( API.QESUISetClassColor( hObject, s_ID, value ) != API.HM_FALSE );
				}
				public override SUICOLOR Get( IntPtr hObject )
				{
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					return API.QESUIGetClassColor( hObject, s_ID );
				}
				public override void Bind( IntPtr hObject, in ANIMATION_COLOR animation )
				{
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					Verify( API.QESUIBindClassColor( hObject, s_ID, animation ) != API.HM_FALSE );
				}
				public override void Bind( IntPtr hObject, in MULTI_ANIMATION_COLOR animation )
				{
					Verify( s_ID != API.INVALID_ID );
					Verify( hObject != IntPtr.Zero );
					Verify( API.QESUIBindClassColor( hObject, s_ID, animation ) != API.HM_FALSE );
				}
			};
			public static IDTypeBinder ID => new();

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected static bool Bind( SUIEngine engine, string name, OnSetValueColor setCallback, OnGetValueColor? pGetCallback = null )
			{
				Verify( s_ID == API.INVALID_ID );
				// Same rules as the float Bind, using the color list.
				s_ID = BindParamColor( engine, name, setCallback, pGetCallback ?? DefaultGetCallback );
				return s_ID != API.INVALID_ID;
			}

			/// <summary>
			/// Same placeholder as the float version, returning a default SUICOLOR after the failed
			/// Verify.
			/// </summary>
			protected static SUICOLOR DefaultGetCallback( _Class obj )
			{
				Verify( false );
				return default;
			}
		};

		/// <summary>
		/// Getter delegates receive the managed object resolved from the engine's context pointer
		/// and return the parameter's current value.
		/// </summary>
		public delegate float OnGetValueFloat32( _Class obj );
		public delegate int OnGetValueInt32( _Class obj );
		public delegate uint OnGetValueUint32( _Class obj );
		public delegate SUICOLOR OnGetValueColor( _Class obj );

		/// <summary>
		/// Setter delegates receive the same resolved object together with the value that the
		/// engine is writing.
		/// </summary>
		public delegate void OnSetValueFloat32( _Class obj, float value );
		public delegate void OnSetValueInt32( _Class obj, int value );
		public delegate void OnSetValueUint32( _Class obj, uint value );
		public delegate void OnSetValueColor( _Class obj, SUICOLOR value );

		/// <summary>
		/// One entry of s_ParamFloat32List, pairing the setter and getter for a single parameter
		/// index.
		/// </summary>
		private struct PARAM_FLOAT32_CALLBACK
		{
			public OnSetValueFloat32 OnSetValue;
			public OnGetValueFloat32 OnGetValue;
		};

		/// <summary>
		/// One entry of s_ParamInt32List.
		/// </summary>
		private struct PARAM_INT32_CALLBACK
		{
			public OnSetValueInt32 OnSetValue;
			public OnGetValueInt32 OnGetValue;
		};

		/// <summary>
		/// One entry of s_ParamUint32List.
		/// </summary>
		private struct PARAM_UINT32_CALLBACK
		{
			public OnSetValueUint32 OnSetValue;
			public OnGetValueUint32 OnGetValue;
		};

		/// <summary>
		/// One entry of s_ParamColorList.
		/// </summary>
		private struct PARAM_COLOR_CALLBACK
		{
			public OnSetValueColor OnSetValue;
			public OnGetValueColor OnGetValue;
		};

		// State
		public class SUIState<_State, _EnterParam> where _State : SUIState<_State, _EnterParam>, new() where _EnterParam : struct
		{
			// ID
			public delegate void OnStateEnter<_EnteredParam>( in _EnteredParam? pParam ) where _EnteredParam : struct;
			/// <summary>
			/// Callback for bindings that carry no parameter, as used by BindObjectFinished and the
			/// no-param BindObject.
			/// </summary>
			public delegate void OnStateNoParamEnter();
			/// <summary>
			/// Callback run by OnTimeOutProc when the timer set with BindTimer fires.
			/// </summary>
			public delegate void OnTimeOut();

			/// <summary>
			/// The engine's ID for this state type, set by Register and reset by Unregister. Each
			/// _State type has its own copy.
			/// </summary>
			protected static uint s_ID = API.INVALID_ID;

			/// <summary>
			/// Fails its Verify when read before Register, so Enter&lt;_TargetState&gt; can't
			/// silently pass an invalid ID.
			/// </summary>
			public static uint ID
			{
				get
				{
					Verify( s_ID != API.INVALID_ID );
					return s_ID;
				}
			}

			// Register
			protected static readonly STATE_CALLBACKS CALLBACKS = new()
			{
				CreateState = CreateStateProc,
				OnStateProcess = OnStateProcessProc,
				OnStateBreak = OnStateBreakProc,
				DestroyState = DestroyStateProc
			};

			// BIND_CALLBACK
			private static readonly OBJECT_CALLBACKS OBJECT_CALLBACKS = new()
			{
				pOnStateEntered = OnStateEnteredProc
			};

			// TIMER_CALLBACK
			private static readonly TIMER_CALLBACKS TIMER_CALLBACKS = new()
			{
				pOnAnimationFinished = OnTimeOutProc
			};

			// Member ------------------------------------------------------------------------------------------------------
			public IntPtr m_hState;
			/// <summary>
			/// Roots this state object while the engine holds its context. It is allocated in
			/// Create and freed in Create's failure path or in Destroy.
			/// </summary>
			private GCHandle m_GCHandle;
			/// <summary>
			/// The object that owns this state. It is set only while the state is live, and the
			/// Class, Engine and Window properties read it.
			/// </summary>
			private _Class m_pClassObj;

			/// <summary>
			/// Key for the listener list. Ordering by hTarget first, then TargetStateID, keeps all
			/// entries for one target next to each other, which UnbindObject relies on.
			/// </summary>
			protected struct STATE_LISTEN_ITEM : IComparable<STATE_LISTEN_ITEM>
			{
				public uint TargetStateID;
				public IntPtr hTarget;

				public int CompareTo( STATE_LISTEN_ITEM other )
				{
					// Handles are compared as pointer values. For example, with handle A lower
					// than handle B, the order is (A,1), (A,2), (B,1).
					if ( hTarget > other.hTarget )
					{
						return 1;
					}
					if ( hTarget < other.hTarget )
					{
						return -1;
					}
					// Within one target, the state ID breaks ties. Two keys are equal only when
					// both fields match.
					if ( TargetStateID < other.TargetStateID )
					{
						return -1;
					}
					if ( TargetStateID > other.TargetStateID )
					{
						return 1;
					}
					return 0;
				}
			};

			/// <summary>
			/// The single timeout callback of this state. BindTimer requires it to be null, so only
			/// one timer can be bound at a time.
			/// </summary>
			protected OnTimeOut? m_pOnTimeout;

			/// <summary>
			/// Lets one sorted list hold listeners whose enter parameters have different types.
			/// </summary>
			private interface IStateEntered
			{
				void Enter( IntPtr param );
			};

			/// <summary>
			/// Listener for a target state that takes a parameter. It unboxes the engine's param
			/// pointer into _EnteredParam.
			/// </summary>
			private class StateListener<_EnteredParam> : IStateEntered where _EnteredParam : struct
			{
				private OnStateEnter<_EnteredParam> m_Callback;

				public StateListener( OnStateEnter<_EnteredParam> enterCallback )
				{
					m_Callback = enterCallback;
				}
				public void Enter( IntPtr param )
				{
					// A nonzero pointer must be a GCHandle to a boxed _EnteredParam. A mismatched
					// type fails the Verify instead of throwing on the cast.
					if ( param != IntPtr.Zero )
					{
						// GCHandle.FromIntPtr recovers the handle behind the pointer; this call
						// does not free it.
						var handle = GCHandle.FromIntPtr( param );
						Verify( handle.Target != null );
						Verify( handle.Target is _EnteredParam );
						m_Callback( (_EnteredParam)handle.Target );
					}
					else
					{
						// When the target was entered without a parameter, the callback gets null.
						m_Callback( null );
					}
				}
			};

			/// <summary>
			/// Listener for callbacks that don't want the parameter. Whatever the engine passes is
			/// ignored.
			/// </summary>
			private class StateNoParamListener : IStateEntered
			{
				private OnStateNoParamEnter m_Callback;

				public StateNoParamListener( OnStateNoParamEnter enterCallback )
				{
					m_Callback = enterCallback;
				}
				public void Enter( IntPtr param )
				{
					// The param pointer is never read, so the callback runs the same whether a
					// parameter was passed or not.
					m_Callback();
				}
			};

			/// <summary>
			/// Maps each (target object, target state) binding to its listener. SortedList.Add
			/// throws on a duplicate key, so binding the same target and state twice fails.
			/// </summary>
			private readonly SortedList<STATE_LISTEN_ITEM, IStateEntered> m_StateListenList = new();

			// Constructor / Destructor ------------------------------------------------------------------------------------
			public SUIState()
			{
				// The state object stays inert until the engine calls CreateStateProc and Create
				// fills these fields.
				m_hState = IntPtr.Zero;
				m_pClassObj = default;
				m_pOnTimeout = null;
			}

			/// <summary>
			/// Checks that Destroy or Create's failure path ran before collection. While the
			/// GCHandle is allocated, the instance stays rooted.
			/// </summary>
			~SUIState()
			{
				Verify( m_GCHandle.IsAllocated == false );
				Verify( m_pClassObj == null );
			}

			// Register ----------------------------------------------------------------------------------------------------
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected static bool Register( SUIEngine engine, string name )
			{
				// The owning class must already be registered, because RegisterState verifies the
				// class ID. Each state type may be registered once.
				Verify( s_ID == API.INVALID_ID );
				s_ID = RegisterState( engine, name, CALLBACKS );
				return s_ID != API.INVALID_ID;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected static void Unregister( SUIEngine engine )
			{
				// UnregisterState has the engine drop the state, and resetting s_ID makes ID reads
				// fail until the state is registered again.
				UnregisterState( engine, s_ID );
				s_ID = API.INVALID_ID;
			}

			/// <summary>
			/// The engine calls this when the object enters this state. classContext is the owning
			/// object's context from NativeCreate.
			/// </summary>
			private static IntPtr CreateStateProc( IntPtr hState, IntPtr classContext, IntPtr param )
			{
				Verify( classContext != IntPtr.Zero );
				var clsas = ClassConvert.IntPtrToClass<_Class>( classContext );
				// A new _State instance is built for every entry, so member data starts fresh each
				// time. The return value is its context, or zero if OnEnter refused.
				return new _State().Create( clsas, hState, param );
			}

			/// <summary>
			/// Forwards the engine's per-state process call to the OnProcess override.
			/// </summary>
			private static void OnStateProcessProc( IntPtr stateContext )
			{
				Verify( stateContext != IntPtr.Zero );
				var state = ClassConvert.IntPtrToClass<_State>( stateContext );
				state.OnProcess();
			}

			/// <summary>
			/// Forwards the engine's break notification to the OnBreak override.
			/// </summary>
			private static void OnStateBreakProc( IntPtr stateContext )
			{
				Verify( stateContext != IntPtr.Zero );
				var state = ClassConvert.IntPtrToClass<_State>( stateContext );
				state.OnBreak();
			}

			/// <summary>
			/// Destroy runs OnLeave and then frees the GCHandle, ending the life of this state
			/// instance.
			/// </summary>
			private static void DestroyStateProc( IntPtr stateContext )
			{
				Verify( stateContext != IntPtr.Zero );
				var state = ClassConvert.IntPtrToClass<_State>( stateContext );
				// stateContext is the GCHandle pointer that Create returned for this instance.
				state.Destroy();
			}

			/// <summary>
			/// The engine calls this when an object bound with BindObject or BindObjectFinished
			/// reports the state being watched.
			/// </summary>
			private static void OnStateEnteredProc( IntPtr stateContext, IntPtr hTarget, uint stateEnteredID, IntPtr param )
			{
				Verify( stateContext != IntPtr.Zero );
				var state = ClassConvert.IntPtrToClass<_State>( stateContext );
				// A listener must exist for exactly this (state, target) pair. For
				// BindObjectFinished the key uses API.INVALID_ID, so the lookup matches only if
				// the engine reports that same ID.
				Verify( state.m_StateListenList.ContainsKey( new() { TargetStateID = stateEnteredID, hTarget = hTarget } ) );
				// The param pointer is passed to the listener, which unboxes it or ignores it
				// depending on how the binding was made.
				state.m_StateListenList[ new() { TargetStateID = stateEnteredID, hTarget = hTarget } ].Enter( param );
			}

			/// <summary>
			/// Called by the engine when the state's timer fires.
			/// </summary>
			private static void OnTimeOutProc( IntPtr stateContext )
			{
				Verify( stateContext != IntPtr.Zero );
				var state = ClassConvert.IntPtrToClass<_State>( stateContext );
				// UnbindTimer clears the delegate, so a firing that arrives after unbinding does
				// nothing.
				if ( state.m_pOnTimeout != null )
				{
					state.m_pOnTimeout();
				}
			}

			/// <summary>
			/// Counterpart of CallMethod. The param pointer holds the Action that CallMethod
			/// wrapped with SUIEngine.AllocParam, and it runs when the engine calls back.
			/// </summary>
			private static void OnCallMethodProc( IntPtr context, IntPtr param )
			{
				Verify( param != IntPtr.Zero );
				var action = ClassConvert.IntPtrToClass<Action>( param );
				action();
			}

			// Protected Methods -------------------------------------------------------------------------------------------
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void Enter<_TargetEnterParam>( uint stateID, in _TargetEnterParam param ) where _TargetEnterParam : struct
			{
				// The state must be live, since transitions go through the owning object.
				Verify( stateID != API.INVALID_ID );
				Verify( m_pClassObj != null );
				Verify( m_hState != IntPtr.Zero );
				// The owning object does the switch, so entering a state from inside a state
				// changes the object's current state.
				m_pClassObj.Enter( stateID, param );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void Enter( uint stateID )
			{
				// Same checks as the parameter overload; the target state's OnEnter then receives
				// null.
				Verify( stateID != API.INVALID_ID );
				Verify( m_pClassObj != null );
				Verify( m_hState != IntPtr.Zero );
				m_pClassObj.Enter( stateID );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void Enter<_TargetState, _TargetEnterParam>() where _TargetState : SUIState<_TargetState, _TargetEnterParam>, new() where _TargetEnterParam : struct
			{
				// Resolves the target state's registered ID and enters it without a parameter.
				Enter( SUIState<_TargetState, _TargetEnterParam>.ID );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void Enter<_TargetState>() where _TargetState : SUIState<_TargetState, EmptyParam>, new()
			{
				// Shortcut for EmptyParam states; their OnEnter receives null.
				Enter( SUIState<_TargetState, EmptyParam>.ID );
			}

			// Def ---------------------------------------------------------------------------------------------------------
			private IntPtr Create( _Class classObj, IntPtr hState, IntPtr param )
			{
				// Every state instance is created once, starting with no handle, no owner and no
				// GCHandle.
				Verify( hState != IntPtr.Zero );
				Verify( m_hState == IntPtr.Zero );
				Verify( m_pClassObj == null );
				Verify( false == m_GCHandle.IsAllocated );

				// The handle is allocated before OnEnter, so an override may already use the
				// state's methods that need m_hState.
				m_GCHandle = GCHandle.Alloc( this );
				m_hState = hState;
				m_pClassObj = classObj;

				// A nonzero param came from SUIEngine.AllocParam in the caller's Enter. It must
				// box this state's _EnterParam type, or the Verify fails.
				if ( param != IntPtr.Zero )
				{
					var handle = GCHandle.FromIntPtr( param );
					Verify( handle.Target != null );
					Verify( handle.Target is _EnterParam );
					// The boxed value is cast to _EnterParam and passed to OnEnter. Returning true
					// keeps the state and hands its context to the engine.
					if ( OnEnter( (_EnterParam)handle.Target ) )
					{
						return GCHandle.ToIntPtr( m_GCHandle );
					}
				}
				else
				{
					// Entry without a parameter. OnEnter sees null, and the base version accepts.
					if ( OnEnter( null ) )
					{
						return GCHandle.ToIntPtr( m_GCHandle );
					}
				}

				// When OnEnter refuses, everything set above is undone and zero tells the engine
				// that the state was not created.
				m_pClassObj = default;
				m_hState = IntPtr.Zero;
				m_GCHandle.Free();
				return IntPtr.Zero;
			}

			private void Destroy()
			{
				// Only a successfully created state can be destroyed, and only once.
				Verify( m_hState != IntPtr.Zero );
				Verify( m_pClassObj != null );
				Verify( true == m_GCHandle.IsAllocated );

				// OnLeave runs first, while Class, Engine and m_hState are still usable.
				OnLeave();

				m_pClassObj = default;
				m_hState = IntPtr.Zero;
				// Freeing the handle last unroots the instance and satisfies the finalizer's
				// checks.
				m_GCHandle.Free();
			}

			// Bind --------------------------------------------------------------------------------------------------------
			public void AttachObject<_BindClass>( SUIClass<_BindClass> target ) where _BindClass : SUIClass<_BindClass>, new()
			{
				// Ties the target object to this state in the engine. Both the state and the
				// target must be live.
				Verify( m_hState != IntPtr.Zero );
				Verify( target.m_hObject != IntPtr.Zero );
				// The engine must accept the attach; a refusal fails the Verify.
				Verify( API.QESUIAttachObject( m_hState, target.m_hObject ) != API.HM_FALSE );
			}

			public void DetachObject<_BindClass>( SUIClass<_BindClass> target ) where _BindClass : SUIClass<_BindClass>, new()
			{
				Verify( m_hState != IntPtr.Zero );
				Verify( target.m_hObject != IntPtr.Zero );
				// Reverses AttachObject; the engine must accept it.
				Verify( API.QESUIDetachObject( m_hState, target.m_hObject ) != API.HM_FALSE );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void BindObjectFinished<_BindClass>( SUIClass<_BindClass> target, OnStateNoParamEnter entered ) where _BindClass : SUIClass<_BindClass>, new()
			{
				// Listens for the target reaching its finished condition. The listener is stored
				// before the native bind, so the entry already exists if the engine reports at
				// once.
				Verify( m_hState != IntPtr.Zero );
				Verify( target.m_hObject != IntPtr.Zero );
				// The key uses API.INVALID_ID as its state ID, which is also the ID passed to the
				// engine below.
				m_StateListenList.Add( new STATE_LISTEN_ITEM { TargetStateID = API.INVALID_ID, hTarget = target.m_hObject }, new StateNoParamListener( entered ) );
				// OBJECT_CALLBACKS routes the engine's report to OnStateEnteredProc.
				Verify( API.QESUIBindObject( m_hState, target.m_hObject, API.INVALID_ID, OBJECT_CALLBACKS ) != API.HM_FALSE );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void BindObject<_BindClass, _BindEnterParam>( SUIClass<_BindClass> target, uint listenStateID, OnStateNoParamEnter entered ) where _BindClass : SUIClass<_BindClass>, new() where _BindEnterParam : struct
			{
				Verify( m_hState != IntPtr.Zero );
				Verify( target.m_hObject != IntPtr.Zero );
				// Listens for the target entering listenStateID. The callback takes no parameter,
				// so whatever the target was entered with is ignored.
				m_StateListenList.Add( new STATE_LISTEN_ITEM { TargetStateID = listenStateID, hTarget = target.m_hObject }, new StateNoParamListener( entered ) );
				Verify( API.QESUIBindObject( m_hState, target.m_hObject, listenStateID, OBJECT_CALLBACKS ) != API.HM_FALSE );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void BindObject<_BindClass, _BindEnterParam>( SUIClass<_BindClass> target, uint listenStateID, OnStateEnter<_BindEnterParam> entered ) where _BindClass : SUIClass<_BindClass>, new() where _BindEnterParam : struct
			{
				Verify( m_hState != IntPtr.Zero );
				Verify( target.m_hObject != IntPtr.Zero );
				// Same as the overload above, but the listener unboxes the target state's
				// parameter as _BindEnterParam and hands it to the callback.
				m_StateListenList.Add( new STATE_LISTEN_ITEM { TargetStateID = listenStateID, hTarget = target.m_hObject }, new StateListener<_BindEnterParam>( entered ) );
				Verify( API.QESUIBindObject( m_hState, target.m_hObject, listenStateID, OBJECT_CALLBACKS ) != API.HM_FALSE );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void UnbindObject<_BindClass>( _BindClass target ) where _BindClass : SUIClass<_BindClass>, new()
			{
				// Removes every listener registered for the target, together with the engine-side
				// binding.
				Verify( m_hState != IntPtr.Zero );
				Verify( target.m_hObject != IntPtr.Zero );
				// The list must not be empty, so unbinding a target from a state with no bindings
				// at all fails here.
				Verify( m_StateListenList.Count > 0 );
				// The native binding is removed first. The managed listeners are then removed, so
				// engine reports for this target stop reaching them.
				Verify( API.QESUIUnbindObject( m_hState, target.m_hObject ) != API.HM_FALSE );
				// Scans from the end. Because keys are sorted by hTarget, all of a target's
				// entries sit in one run, and the first match found is the last entry of that run.
				for ( int index = m_StateListenList.Count - 1; index >= 0; index-- )
				{
					// For example, with [(A,1),(B,1),(B,2),(C,1)] and target B, index 3 is skipped
					// and index 2 is the first match.
					if ( m_StateListenList.GetKeyAtIndex( index ).hTarget == target.m_hObject )
					{
						// After removing the last entry of the run, the loop continues downward to
						// remove the rest. In the example, (B,2) and then (B,1) go.
						m_StateListenList.RemoveAt( index );
						index--;
						for ( ; index >= 0; index-- )
						{
							// The first non-matching key ends the run; in the example this is
							// (A,1) at index 0.
							if ( m_StateListenList.GetKeyAtIndex( index ).hTarget != target.m_hObject )
							{
								// Steps past that known non-match, then checks that no earlier
								// entry belongs to the target, which the sort order guarantees.
								index--;
								for ( ; index >= 0; index-- )
								{
									// Each key left below the run must belong to another target.
									Verify( m_StateListenList.GetKeyAtIndex( index ).hTarget != target.m_hObject );
								}
								break;
							}
							else
							{
								m_StateListenList.RemoveAt( index );
							}
						}
						// The run has been handled, so the outer scan stops.
						break;
					}
				}
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void BindTimer( uint timerSpan, OnTimeOut onTimeout, bool bOnce = false )
			{
				// The state must be live and must have no timer bound yet.
				Verify( m_hState != IntPtr.Zero );
				// Only one timeout callback is kept per state. A second BindTimer must be preceded
				// by UnbindTimer.
				Verify( m_pOnTimeout == null );
				m_pOnTimeout = onTimeout;
				// The span is divided by the owning engine's Rate before it reaches the engine.
				// For example, 1000 with a Rate of 10 becomes 100. bOnce becomes HM_TRUE or
				// HM_FALSE.
				Verify( API.QESUIBindTimer( m_hState, timerSpan / Class.Engine.Rate, bOnce ? API.HM_TRUE : API.HM_FALSE, TIMER_CALLBACKS ) != API.HM_FALSE );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void BindTimer( uint timerSpan, OnTimeOut onTimeout, bool? repeat )
			{
				// The nullable flag is inverted into bOnce. true repeats, so bOnce is false; false
				// and null both make a one-shot timer.
				BindTimer( timerSpan, onTimeout, repeat != true );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void UnbindTimer()
			{
				Verify( m_hState != IntPtr.Zero );
				// The callback is cleared before the native unbind, so a late timeout reaching
				// OnTimeOutProc is ignored.
				m_pOnTimeout = null;
				Verify( API.QESUIUnbindTimer( m_hState ) != API.HM_FALSE );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void BindPlacer( SUIPlacer placer, uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				Verify( placer.Handle != IntPtr.Zero );
				// animationLength is divided by the engine's Rate before it is handed to the
				// placer, as the timer span is.
				placer.Bind<_Class, _State, _EnterParam>( this, animationLength / Class.Engine.Rate, pOnAnimationFinished );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void UnbindPlacer( SUIPlacer placer )
			{
				Verify( m_hState != IntPtr.Zero );
				Verify( placer.Handle != IntPtr.Zero );
				placer.Unbind<_Class, _State, _EnterParam>( this );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void CallMethod( Action action )
			{
				Verify( m_hState != IntPtr.Zero );
				// The Action is wrapped by SUIEngine.AllocParam. The engine later passes that
				// pointer to OnCallMethodProc, which invokes it.
				Verify( API.QESUICallMethod( m_hState, OnCallMethodProc, SUIEngine.AllocParam( action ) ) != API.HM_FALSE );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void BindPlacer( SUIHotArea hotArea, uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null,
				SUIHotArea.OnHotAreaLButtonDown? pOnLButtonDown = null, SUIHotArea.OnHotAreaLButtonUp? pOnLButtonUp = null, SUIHotArea.OnHotAreaLButtonDblClick? pOnLButtonDblClick = null,
				SUIHotArea.OnHotAreaRButtonDown? pOnRButtonDown = null, SUIHotArea.OnHotAreaRButtonUp? pOnRButtonUp = null, SUIHotArea.OnHotAreaRButtonDblClick? pOnRButtonDblClick = null,
				SUIHotArea.OnHotAreaMouseMove? pOnMouseMove = null, SUIHotArea.OnHotAreaMouseIn? pOnMouseIn = null, SUIHotArea.OnHotAreaMouseOut? pOnMouseOut = null )
			{
				Verify( m_hState != IntPtr.Zero );
				Verify( hotArea.Handle != IntPtr.Zero );
				// The hot-area overload forwards all mouse callbacks with the animation settings.
				// Each callback left null is passed as null.
				hotArea.Bind<_Class, _State, _EnterParam>( this, animationLength, pOnAnimationFinished, pOnLButtonDown, pOnLButtonUp, pOnLButtonDblClick, pOnRButtonDown, pOnRButtonUp, pOnRButtonDblClick, pOnMouseMove, pOnMouseIn, pOnMouseOut );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void UnbindPlacer( SUIHotArea hotArea )
			{
				Verify( m_hState != IntPtr.Zero );
				Verify( hotArea.Handle != IntPtr.Zero );
				// Reverses the hot-area BindPlacer for this state.
				hotArea.Unbind<_Class, _State, _EnterParam>( this );
			}

			// Placer ------------------------------------------------------------------------------------------------------
			protected _BindClass? AddObject<_BindClass, _ConstructParam>( SUIClass<_BindClass>.ClassIDBinder<_BindClass> classID, in _ConstructParam constructParam ) where _BindClass : SUIClass<_BindClass>, new() where _ConstructParam : struct
			{
				Verify( m_hState != IntPtr.Zero );
				// Creates a child object of the given class inside this state, passing
				// constructParam wrapped by SUIEngine.AllocParam. The class ID must be registered.
				IntPtr hOject = API.QESUICreateObjectWithinState( m_hState, classID.GetID(), SUIEngine.AllocParam( constructParam ) );
				// A zero handle means the engine did not create the object; for example, the
				// class's OnCreate returned false. null is returned then.
				if ( hOject == IntPtr.Zero )
				{
					return null;
				}
				// The object's context is converted back to the managed instance that
				// CreateObjectProc built for it.
				return ClassConvert.IntPtrToClass<_BindClass>( API.QESUIGetObjectContext( hOject ) );
			}

			protected _BindClass? AddObject<_BindClass>( SUIClass<_BindClass>.ClassIDBinder<_BindClass> classID ) where _BindClass : SUIClass<_BindClass>, new()
			{
				Verify( m_hState != IntPtr.Zero );
				IntPtr hOject = API.QESUICreateObjectWithinState( m_hState, classID.GetID(), IntPtr.Zero );
				if ( hOject == IntPtr.Zero )
				{
					return null;
				}
				return ClassConvert.IntPtrToClass<_BindClass>( API.QESUIGetObjectContext( hOject ) );
			}

			protected _BindClass? AddObject<_BindClass>() where _BindClass : SUIClass<_BindClass>, new()
			{
				// Uses the class's static ID binder, so the class must have been registered.
				return AddObject( SUIClass<_BindClass>.ID );
			}

			protected void RemoveObject<_BindClass>( SUIClass<_BindClass> obj ) where _BindClass : SUIClass<_BindClass>, new()
			{
				Verify( m_hState != IntPtr.Zero );
				Verify( obj.m_hObject != IntPtr.Zero );
				// Listeners are removed before the object is released. UnbindObject requires this
				// state to have at least one listener binding, so RemoveObject does as well.
				UnbindObject( (_BindClass)obj );
				// The engine releases the object within this state; the release must succeed.
				Verify( API.QESUIReleaseObject( m_hState, obj.m_hObject ) != API.HM_FALSE );
			}

			// Res ---------------------------------------------------------------------------------------------------------
			protected SUIImage? LoadImage( string path, float centerX = 0.5f, float centerY = 0.5f )
			{
				Verify( m_hState != IntPtr.Zero );
				// Loads an image owned by this state. The center defaults of 0.5 put the anchor in
				// the middle, and a failed load returns null.
				IntPtr hImage = API.QESUILoadImageWithinState( m_hState, path, centerX, centerY );
				if ( hImage == IntPtr.Zero )
				{
					return null;
				}
				// The managed wrapper is created around the loaded handle and released again in
				// UnloadImage.
				SUIImage classImage = new SUIImage();
				classImage.Create( hImage );
				return classImage;
			}

			protected void UnloadImage( SUIImage image )
			{
				Verify( m_hState != IntPtr.Zero );
				Verify( image.m_hResource != IntPtr.Zero );
				// The native release comes before the wrapper's Destroy, while its m_hResource is
				// still set.
				Verify( API.QESUIReleaseImage( m_hState, image.m_hResource ) != API.HM_FALSE );
				image.Destroy();
			}

			protected SUIGIF? LoadGIF( string path, float centerXRate, float centerYRate )
			{
				Verify( m_hState != IntPtr.Zero );
				// Same as LoadImage for GIFs, except that the center rates have no defaults.
				IntPtr hImage = API.QESUILoadGIFWithinState( m_hState, path, centerXRate, centerYRate );
				if ( hImage == IntPtr.Zero )
				{
					return null;
				}
				SUIGIF classImage = new SUIGIF();
				classImage.Create( hImage );
				return classImage;
			}

			protected void UnloadGIF( SUIGIF gif )
			{
				Verify( m_hState != IntPtr.Zero );
				Verify( gif.m_hResource != IntPtr.Zero );
				// Releases the GIF natively, then destroys the wrapper, in the same order as
				// UnloadImage.
				Verify( API.QESUIReleaseGIF( m_hState, gif.m_hResource ) != API.HM_FALSE );
				gif.Destroy();
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIAnimator? AddAnimator( uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				var animator = new SUIAnimator();
				// The animator is created in this state's context. When creation fails, null is
				// returned and nothing is bound.
				if ( false == animator.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}
				// On success the animator is bound to the state with the given animation length
				// and finish callback.
				BindPlacer( animator, animationLength, pOnAnimationFinished );
				return animator;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIHorizontalLayout? AddHorizontalLayout( uint spacing = 0, THICKNESS padding = default, uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				var layout = new SUIHorizontalLayout();
				// Spacing and padding go to the layout's Create, and the layout is bound only if
				// Create succeeds. AddVerticalLayout follows the same steps.
				if ( false == layout.Create<_Class, _State, _EnterParam>( this, spacing, padding ) )
				{
					return null;
				}
				BindPlacer( layout, animationLength, pOnAnimationFinished );
				return layout;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIVerticalLayout? AddVerticalLayout( uint spacing = 0, THICKNESS padding = default, uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				var layout = new SUIVerticalLayout();
				if ( false == layout.Create<_Class, _State, _EnterParam>( this, spacing, padding ) )
				{
					return null;
				}
				BindPlacer( layout, animationLength, pOnAnimationFinished );
				return layout;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIGrid? AddGrid( uint rowCount, uint colCount, uint rowSpacing = 0, uint colSpacing = 0, THICKNESS padding = default, uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				var grid = new SUIGrid();
				// Row and column counts, spacings and padding go to Create; the grid is then bound
				// like the other placers.
				if ( false == grid.Create<_Class, _State, _EnterParam>( this, rowCount, colCount, rowSpacing, colSpacing, padding ) )
				{
					return null;
				}
				BindPlacer( grid, animationLength, pOnAnimationFinished );
				return grid;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUILocator? AddLocator( uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUILocator();
				// Plain locator with no object: created, then bound. null is returned if creation
				// fails.
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}
				BindPlacer( placer, animationLength, pOnAnimationFinished );
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUILocator? AddLocator( int placeholder )
			{
				// The int is cast to uint and used as the animation length. A negative value
				// wraps; for example, -1 becomes 4294967295.
				return AddLocator( (uint)placeholder, null );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUILocator? AddLocator<_BindClass, _ConstructParam>( SUIClass<_BindClass>.ClassIDBinder<_BindClass> classID, in _ConstructParam constructParam, uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null ) where _BindClass : SUIClass<_BindClass>, new() where _ConstructParam : struct
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUILocator();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}
				BindPlacer( placer, animationLength, pOnAnimationFinished );
				// The child object is created only after the placer is bound, so the placer exists
				// even while the object is being constructed.
				var obj = AddObject( classID, constructParam );
				if ( obj == null )
				{
					// If the object can't be created, the placer is unbound and destroyed, so a
					// failed call leaves nothing behind.
					RemovePlacer( placer );
					return null;
				}
				// On success, the placer shows the new object's graph resource.
				placer.Resource = obj.GetGraphResource();
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUILocator? AddLocator<_BindClass>( SUIClass<_BindClass>.ClassIDBinder<_BindClass> classID, uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null ) where _BindClass : SUIClass<_BindClass>, new()
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUILocator();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}
				BindPlacer( placer, animationLength, pOnAnimationFinished );
				var obj = AddObject( classID );
				if ( obj == null )
				{
					RemovePlacer( placer );
					return null;
				}
				placer.Resource = obj.GetGraphResource();
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUILocator? AddLocator<_BindClass>() where _BindClass : SUIClass<_BindClass>, new()
			{
				// Shortcut that uses the class's static ID and the default animation settings.
				return AddLocator( SUIClass<_BindClass>.ID );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIView? AddView( uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				// View without an object, created and bound like the plain locator.
				var placer = new SUIView();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}

				BindPlacer( placer, animationLength, pOnAnimationFinished );
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIView? AddView<_BindClass, _ConstructParam>( SUIClass<_BindClass>.ClassIDBinder<_BindClass> classID, in _ConstructParam constructParam, uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null ) where _BindClass : SUIClass<_BindClass>, new() where _ConstructParam : struct
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUIView();
				// Same create, bind, add-object, roll-back-on-failure steps as the AddLocator
				// overloads.
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}
				BindPlacer( placer, animationLength, pOnAnimationFinished );
				var obj = AddObject( classID, constructParam );
				if ( obj == null )
				{
					RemovePlacer( placer );
					return null;
				}
				placer.Resource = obj.GetGraphResource();
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIView? AddView<_BindClass>( SUIClass<_BindClass>.ClassIDBinder<_BindClass> classID, uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null ) where _BindClass : SUIClass<_BindClass>, new()
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUIView();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}
				BindPlacer( placer, animationLength, pOnAnimationFinished );
				var obj = AddObject( classID );
				if ( obj == null )
				{
					RemovePlacer( placer );
					return null;
				}
				placer.Resource = obj.GetGraphResource();
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIPathView? AddPathView()
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUIPathView();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}
				// Path views are bound with the default arguments: no animation length and no
				// finish callback.
				BindPlacer( placer );
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIPathView? AddPathView<_BindClass, _ConstructParam>( SUIClass<_BindClass>.ClassIDBinder<_BindClass> classID, in _ConstructParam constructParam ) where _BindClass : SUIClass<_BindClass>, new() where _ConstructParam : struct
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUIPathView();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}
				// Bound with defaults, then given an object; failure removes the placer as in the
				// other overloads.
				BindPlacer( placer );
				var obj = AddObject( classID, constructParam );
				if ( obj == null )
				{
					RemovePlacer( placer );
					return null;
				}
				placer.Resource = obj.GetGraphResource();
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIPathView? AddPathView<_BindClass>( SUIClass<_BindClass>.ClassIDBinder<_BindClass> classID ) where _BindClass : SUIClass<_BindClass>, new()
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUIPathView();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}
				BindPlacer( placer );
				var obj = AddObject( classID );
				if ( obj == null )
				{
					RemovePlacer( placer );
					return null;
				}
				placer.Resource = obj.GetGraphResource();
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIPaintStylist? AddPaintStylist( uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				// Paint stylist: same create-then-bind steps. The overloads below also attach an
				// object's graph resource.
				var placer = new SUIPaintStylist();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}

				BindPlacer( placer, animationLength, pOnAnimationFinished );
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIPaintStylist? AddPaintStylist<_BindClass, _ConstructParam>( SUIClass<_BindClass>.ClassIDBinder<_BindClass> classID, in _ConstructParam constructParam, uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null ) where _BindClass : SUIClass<_BindClass>, new() where _ConstructParam : struct
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUIPaintStylist();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}
				BindPlacer( placer, animationLength, pOnAnimationFinished );
				var obj = AddObject( classID, constructParam );
				if ( obj == null )
				{
					RemovePlacer( placer );
					return null;
				}
				placer.Resource = obj.GetGraphResource();
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIPaintStylist? AddPaintStylist<_BindClass>( SUIClass<_BindClass>.ClassIDBinder<_BindClass> classID, uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null ) where _BindClass : SUIClass<_BindClass>, new()
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUIPaintStylist();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}
				BindPlacer( placer, animationLength, pOnAnimationFinished );
				var obj = AddObject( classID );
				if ( obj == null )
				{
					RemovePlacer( placer );
					return null;
				}
				placer.Resource = obj.GetGraphResource();
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIOpacityStylist? AddOpacityStylist( uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				// Opacity stylist: same create-then-bind steps. Its overloads add an object with
				// the same rollback on failure.
				var placer = new SUIOpacityStylist();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}

				BindPlacer( placer, animationLength, pOnAnimationFinished );
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIOpacityStylist? AddOpacityStylist<_BindClass, _ConstructParam>( SUIClass<_BindClass>.ClassIDBinder<_BindClass> classID, in _ConstructParam constructParam, uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null ) where _BindClass : SUIClass<_BindClass>, new() where _ConstructParam : struct
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUIOpacityStylist();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}
				BindPlacer( placer, animationLength, pOnAnimationFinished );
				var obj = AddObject( classID, constructParam );
				if ( obj == null )
				{
					RemovePlacer( placer );
					return null;
				}
				placer.Resource = obj.GetGraphResource();
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIOpacityStylist? AddOpacityStylist<_BindClass>( SUIClass<_BindClass>.ClassIDBinder<_BindClass> classID, uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null ) where _BindClass : SUIClass<_BindClass>, new()
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUIOpacityStylist();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}
				BindPlacer( placer, animationLength, pOnAnimationFinished );
				var obj = AddObject( classID );
				if ( obj == null )
				{
					RemovePlacer( placer );
					return null;
				}
				placer.Resource = obj.GetGraphResource();
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUITextBox? AddTextBox( uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				// Text box placer, created and bound like the other simple placers.
				var textPlacer = new SUITextBox();
				if ( false == textPlacer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}

				BindPlacer( textPlacer, animationLength, pOnAnimationFinished );
				return textPlacer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIRect? AddRect( uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				// The shape placers (rect, round rect, ellipse, arc, line, path) all follow this
				// step: create in this state, bind, or return null if creation fails.
				var placer = new SUIRect();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}

				BindPlacer( placer, animationLength, pOnAnimationFinished );
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIRoundRect? AddRoundRect( uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				// Same step for rounded rectangles.
				var placer = new SUIRoundRect();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}

				BindPlacer( placer, animationLength, pOnAnimationFinished );
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIEllipse? AddEllipse( uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUIEllipse();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}

				BindPlacer( placer, animationLength, pOnAnimationFinished );
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIArc? AddArc( uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUIArc();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}

				BindPlacer( placer, animationLength, pOnAnimationFinished );
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUILine? AddLine( uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUILine();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}

				BindPlacer( placer, animationLength, pOnAnimationFinished );
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIPath? AddPath( uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null )
			{
				Verify( m_hState != IntPtr.Zero );
				var placer = new SUIPath();
				if ( false == placer.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}

				BindPlacer( placer, animationLength, pOnAnimationFinished );
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIRectHotArea? AddRectHotArea( uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null,
				SUIHotArea.OnHotAreaLButtonDown? pOnLButtonDown = null, SUIHotArea.OnHotAreaLButtonUp? pOnLButtonUp = null, SUIHotArea.OnHotAreaLButtonDblClick? pOnLButtonDblClick = null,
				SUIHotArea.OnHotAreaRButtonDown? pOnRButtonDown = null, SUIHotArea.OnHotAreaRButtonUp? pOnRButtonUp = null, SUIHotArea.OnHotAreaRButtonDblClick? pOnRButtonDblClick = null,
				SUIHotArea.OnHotAreaMouseMove? pOnMouseMove = null, SUIHotArea.OnHotAreaMouseIn? pOnMouseIn = null, SUIHotArea.OnHotAreaMouseOut? pOnMouseOut = null )
			{
				Verify( m_hState != IntPtr.Zero );
				var hotArea = new SUIRectHotArea();
				// Hot areas are created like placers but bound through the hot-area BindPlacer
				// overload, so their mouse callbacks are registered.
				if ( false == hotArea.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}
				// All mouse callbacks pass through unchanged; each one left null is passed as
				// null.
				BindPlacer( hotArea, animationLength, pOnAnimationFinished, pOnLButtonDown, pOnLButtonUp, pOnLButtonDblClick, pOnRButtonDown, pOnRButtonUp, pOnRButtonDblClick, pOnMouseMove, pOnMouseIn, pOnMouseOut );
				return hotArea;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUIEllipseHotArea? AddEllipseHotArea( uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null,
				SUIHotArea.OnHotAreaLButtonDown? pOnLButtonDown = null, SUIHotArea.OnHotAreaLButtonUp? pOnLButtonUp = null, SUIHotArea.OnHotAreaLButtonDblClick? pOnLButtonDblClick = null,
				SUIHotArea.OnHotAreaRButtonDown? pOnRButtonDown = null, SUIHotArea.OnHotAreaRButtonUp? pOnRButtonUp = null, SUIHotArea.OnHotAreaRButtonDblClick? pOnRButtonDblClick = null,
				SUIHotArea.OnHotAreaMouseMove? pOnMouseMove = null, SUIHotArea.OnHotAreaMouseIn? pOnMouseIn = null, SUIHotArea.OnHotAreaMouseOut? pOnMouseOut = null )
			{
				Verify( m_hState != IntPtr.Zero );
				var hotArea = new SUIEllipseHotArea();
				// Same as AddRectHotArea, with an elliptical hot area.
				if ( false == hotArea.Create<_Class, _State, _EnterParam>( this ) )
				{
					return null;
				}
				BindPlacer( hotArea, animationLength, pOnAnimationFinished, pOnLButtonDown, pOnLButtonUp, pOnLButtonDblClick, pOnRButtonDown, pOnRButtonUp, pOnRButtonDblClick, pOnMouseMove, pOnMouseIn, pOnMouseOut );
				return hotArea;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void RemovePlacer( SUIHotArea hotArea )
			{
				Verify( m_hState != IntPtr.Zero );
				Verify( hotArea.Handle != IntPtr.Zero );
				// Unbinding comes before Destroy, so the engine drops the binding while the hot
				// area is still valid.
				UnbindPlacer( hotArea );
				// Destroys the hot area in this state's context.
				hotArea.Destroy<_Class, _State, _EnterParam>( this );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected SUICustomPlacer<_Placer, _ConstructParam>? AddCustomPlacer<_Placer, _ConstructParam>( SUICustomPlacer<_Placer, _ConstructParam>.IDTypeBinder customPlacerID, in _ConstructParam constructParam, uint animationLength = 0, SUIPlacer.OnPlacerAnimationFinished? pOnAnimationFinished = null ) where _Placer : SUICustomPlacer<_Placer, _ConstructParam>, new() where _ConstructParam : struct
			{
				Verify( m_hState != IntPtr.Zero );
				// A new custom placer of type _Placer is built and given constructParam in its
				// Create.
				var placer = new _Placer();
				// When Create fails, null is returned and nothing is bound.
				if ( false == placer.Create<_Class, _State, _EnterParam>( this, constructParam ) )
				{
					return null;
				}

				// Bound with the given animation length and finish callback, like the built-in
				// placers.
				BindPlacer( placer, animationLength, pOnAnimationFinished );
				return placer;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			protected void RemovePlacer( SUIPlacer placer )
			{
				Verify( m_hState != IntPtr.Zero );
				Verify( placer.Handle != IntPtr.Zero );
				UnbindPlacer( placer );
				// Unbinding first, then destroying, undoes the Add* methods. The Add* methods also
				// use it to roll back when adding the object fails.
				placer.Destroy<_Class, _State, _EnterParam>( this );
			}

			// Core --------------------------------------------------------------------------------------------------------
			protected _Parent GetParent<_Parent>( SUIClass<_Parent>.ClassIDBinder<_Parent> parentID ) where _Parent : SUIClass<_Parent>, new()
			{
				Verify( m_hState != IntPtr.Zero );
				// Asks the owning object for its parent, so the result follows the object's
				// hierarchy rather than the state's.
				return Class.GetParent( parentID );
			}

			// Protected
			protected virtual bool OnEnter( in _EnterParam? pParam ) { return true; }
			/// <summary>
			/// Called by the engine through OnStateProcessProc while this state is live; the base
			/// version does nothing.
			/// </summary>
			protected virtual void OnProcess() { }
			/// <summary>
			/// Called through OnStateBreakProc; the base version does nothing.
			/// </summary>
			protected virtual void OnBreak() { }
			/// <summary>
			/// Called from Destroy before the owner and handle are cleared, so an override can
			/// still reach Class and Engine.
			/// </summary>
			protected virtual void OnLeave() { }

			// Properties
			protected _Class Class
			{
				get
				{
					// Valid only between a successful Create and Destroy.
					Verify( m_pClassObj != null );
					return m_pClassObj;
				}
			}

			protected SUIEngine Engine
			{
				get
				{
					Verify( m_pClassObj != null );
					// Reads the owning object's engine, so the Verify fails if the owner has none.
					Verify( m_pClassObj.m_pEngine != null );
					return m_pClassObj.m_pEngine;
				}
			}

			protected SUIWindow Window
			{
				get
				{
					Verify( m_pClassObj != null );
					Verify( m_pClassObj.m_pWindow != null );
					// Available only when the owning object was created with a window handle.
					return m_pClassObj.m_pWindow;
				}
			}
		}

		// Constructable
		public class SUIConstructState<_State, _EnterParam> : SUIState<_State, _EnterParam> where _State : SUIConstructState<_State, _EnterParam>, new() where _EnterParam : struct
		{
			// Register
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			private static bool Register( SUIEngine engine, string name )
			{
				// Registers with the default flags, the same as the base Register.
				Verify( s_ID == API.INVALID_ID );
				s_ID = RegisterState( engine, name, CALLBACKS );
				return s_ID != API.INVALID_ID;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			private static void Unregister( SUIEngine engine )
			{
				// Unregistering goes through the base state, which also resets s_ID.
				SUIState<_State, _EnterParam>.Unregister( engine );
			}
		};

		// Finishable
		public class SUIFinishState<_State, _EnterParam> : SUIState<_State, _EnterParam> where _State : SUIFinishState<_State, _EnterParam>, new() where _EnterParam : struct
		{
			// Register
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			private static bool Register( SUIEngine engine, string name )
			{
				Verify( s_ID == API.INVALID_ID );
				// The only registration here that passes bFinished as true to RegisterState.
				s_ID = RegisterState( engine, name, CALLBACKS, true );
				return s_ID != API.INVALID_ID;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			private static void Unregister( SUIEngine engine )
			{
				SUIState<_State, _EnterParam>.Unregister( engine );
			}
		};

		// States entered without a parameter
		public class SUIState<_State> : SUIState<_State, EmptyParam> where _State : SUIState<_State, EmptyParam>, new()
		{
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			new protected static bool Register( SUIEngine engine, string name )
			{
				// Forwards to the EmptyParam base, so states declared without a parameter register
				// the same way as those with one.
				return SUIState<_State, EmptyParam>.Register( engine, name );
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			new protected static void Unregister( SUIEngine engine )
			{
				// Forwards to the base Unregister, which also resets the ID.
				SUIState<_State, EmptyParam>.Unregister( engine );
			}
		};

		public class SUIConstructState<_State> : SUIConstructState<_State, EmptyParam> where _State : SUIConstructState<_State, EmptyParam>, new()
		{
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			private static bool Register( SUIEngine engine, string name )
			{
				// Registers with the default flags, as the generic SUIConstructState does.
				Verify( s_ID == API.INVALID_ID );
				s_ID = RegisterState( engine, name, CALLBACKS );
				return s_ID != API.INVALID_ID;
			}

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			private static void Unregister( SUIEngine engine )
			{
				SUIState<_State, EmptyParam>.Unregister( engine );
			}
		};

		/// <summary>
		/// Anything that yields a registered class ID. IDTypeBinder implements it, so AddObject,
		/// AddLocator, AddView and GetParent accept a class's ID binder.
		/// </summary>
		public interface ClassIDBinder<_BindClass>
		{
			/// <summary>
			/// Returns the class ID; the IDTypeBinder version fails its Verify when the class is
			/// not registered.
			/// </summary>
			uint GetID();
		};
	}
}
