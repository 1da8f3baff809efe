/*
 * Connects a managed placer type to the native SUI engine's custom-placer API through a
 * self-referencing generic base. Because statics exist once per closed generic type, each derived
 * placer type gets its own registration ID, callback lists and parameter IDs. Register hands the
 * engine a static table of callbacks. Those callbacks turn the context pointer back into the
 * managed placer and call its virtual hooks, or the setter and getter delegates stored for a
 * parameter. Nested parameter classes bind a typed setter and getter, and the entry's index in the
 * matching static list becomes that parameter's ID. Register must succeed before any parameter
 * Bind or engine-level Create, since both verify the placer's registration ID.
 */
#region Disable warnings

#pragma warning disable CS3001 // Warning: Argument type is not CLS-compliant
#pragma warning disable CS1591 // Warning: Missing XML comment for publicly visible type or member

#endregion

using QEDebug;
using QECommon;
using HCUSTOMPLACER = System.IntPtr;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime;

using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using System.Runtime.InteropServices.JavaScript;
using System.Text.Json;

using QESUI_API = QESUI.API;
using HENGINE = System.IntPtr;
using HSTATE = System.IntPtr;

namespace QESUI
{
	/// <summary>
	/// _CustomPlacer must be the deriving class itself, so CreateProc can construct it and the
	/// procs can cast contexts to it; every static below is separate for each such closed type.
	/// </summary>
	public class SUICustomPlacer<_CustomPlacer, _ConstructParam> : SUIPlacer
		where _CustomPlacer : SUICustomPlacer<_CustomPlacer, _ConstructParam>, new()
		where _ConstructParam : struct
	{
		public static uint ID => 0;

		/// <summary>
		/// Asks the engine to create a native placer of this registered type, passing the construct
		/// parameter through SUIEngine.AllocParam; on a zero handle the handle field is freed if
		/// allocated and false is returned.
		/// </summary>
		public bool Create( SUIEngine engine, in _ConstructParam param = default )
		{
			QE.Verify( engine.m_hEngine != HENGINE.Zero );
			// Creating a placer requires that Register already succeeded for this placer type.
			QE.Verify( s_ID != API.INVALID_ID );

			m_hPlacer = API.QESUICreateCustomPlacer( engine.m_hEngine, s_ID, SUIEngine.AllocParam( param ) );

			if ( m_hPlacer == HCUSTOMPLACER.Zero )
			{
				if ( m_GCHandle.IsAllocated ) m_GCHandle.Free();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same as the engine overload, but the placer is created inside the given state's handle;
		/// this path checks the state handle rather than s_ID.
		/// </summary>
		public bool Create<_Class, _State, _EnterParam>( SUIClass<_Class>.SUIState<_State, _EnterParam> state, in _ConstructParam param = default )
			where _Class : SUIClass<_Class>, new()
			where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new()
			where _EnterParam : struct
		{
			QE.Verify( state.m_hState != HSTATE.Zero );

			m_hPlacer = API.QESUICreateCustomPlacerWithinState( state.m_hState, s_ID, SUIEngine.AllocParam( param ) );

			if ( m_hPlacer == HCUSTOMPLACER.Zero )
			{
				if ( m_GCHandle.IsAllocated ) m_GCHandle.Free();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Set, Get and both Bind overloads only forward this placer's handle to the parameter's
		/// binder, so each of them needs a successful Create first.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Set<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>( SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>.BaseIDTypeBinder paramID, _ValueType value )
			where _BindParam : SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>
		{
			QE.Verify( m_hPlacer != HCUSTOMPLACER.Zero );

			paramID.Set( m_hPlacer, value );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public _ValueType Get<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>( SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>.BaseIDTypeBinder paramID )
			where _BindParam : SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>
		{
			QE.Verify( m_hPlacer != HCUSTOMPLACER.Zero );

			return paramID.Get( m_hPlacer );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Bind<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>( SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>.BaseIDTypeBinder paramID, in _AnimationType animation )
			where _BindParam : SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>
		{
			QE.Verify( m_hPlacer != HCUSTOMPLACER.Zero );

			paramID.Bind( m_hPlacer, animation );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Bind<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>( SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>.BaseIDTypeBinder paramID, in _MultiAnimationType animation )
			where _BindParam : SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>
		{
			QE.Verify( m_hPlacer != HCUSTOMPLACER.Zero );

			paramID.Bind( m_hPlacer, animation );

		}

		/// <summary>
		/// Overridable hooks; OnCreate gets null when no construct parameter was passed, and
		/// returning false makes Create undo its handle allocation and report failure.
		/// </summary>
		protected virtual bool OnCreate( in _ConstructParam? pParam ) { return true; }
		protected virtual void OnDestroy() { }

		protected virtual void OnBind() { }
		protected virtual void OnUnbind() { }

		/// <summary>
		/// The base version fails its verify, so any placer type that receives Refresh callbacks
		/// has to override it.
		/// </summary>
		protected virtual void OnRefresh() { QE.Verify(false); }
		protected virtual void OnEnable( bool bEnabled ) { }

		// -----

		public delegate void OnSetValueUint32( _CustomPlacer customPlacer, uint value );
		/// <summary>
		/// Setter and getter signatures stored per parameter; each receives the managed placer the
		/// engine call was made for.
		/// </summary>
		public delegate void OnSetValueInt32( _CustomPlacer customPlacer, int value );
		public delegate void OnSetValueFloat32( _CustomPlacer customPlacer, float value );

		public delegate uint OnGetValueUint32( _CustomPlacer customPlacer );
		public delegate int OnGetValueInt32( _CustomPlacer customPlacer );
		public delegate float OnGetValueFloat32( _CustomPlacer customPlacer );

		public delegate void OnSetValueColor( _CustomPlacer customPlacer, SUICOLOR value );
		public delegate SUICOLOR OnGetValueColor( _CustomPlacer customPlacer );

		// -----

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		protected static bool Register( SUIEngine engine, string name )
		{
			// Registering the same placer type twice trips this verify; s_ID becomes usable only
			// when the call below returns a valid ID.
			QE.Verify( s_ID == API.INVALID_ID );
			QE.Verify( engine.m_hEngine != HENGINE.Zero );

			// The callback table is a static readonly field, so the delegates in it stay reachable
			// for as long as the native side may call them.
			s_ID = API.QESUIRegisterCustomPlacer( engine.m_hEngine, name, in CUSTOM_PLACER_CALLBACKS );

			return s_ID != API.INVALID_ID;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		protected static void Unregister( SUIEngine engine )
		{
			QE.Verify( engine.m_hEngine != HENGINE.Zero );

			// Unregistering a type that is not registered does nothing, so a repeated call is
			// harmless.
			if ( s_ID != API.INVALID_ID )
			{
				int l_ret = API.QESUIUnregisterCustomPlacer( engine.m_hEngine, s_ID );
				QE.Verify( l_ret != API.HM_FALSE );

				// Emptying the lists resets numbering, so parameters bound after a later Register
				// start again at index zero.
				s_ParamFloat32List.Clear();
				s_ParamInt32List.Clear();
				s_ParamUint32List.Clear();
				s_ParamColorList.Clear();

				s_ID = API.INVALID_ID;
			}
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Destroy( SUIEngine engine )
		{
			QE.Verify( engine.m_hEngine != HENGINE.Zero );

			// Only a placer with a live handle is destroyed; the handle passed to the native
			// destroy comes from Detach.
			if ( m_hPlacer != HCUSTOMPLACER.Zero )
			{
				int l_ret = API.QESUIDestroyCustomPlacer( engine.m_hEngine, Detach() );
				QE.Verify( l_ret != API.HM_FALSE );
			}
		}

		/// <summary>
		/// Appends the setter and getter pair and returns its list position as the parameter ID.
		/// The first float parameter bound for a placer type gets 0 and the second gets 1. The int,
		/// uint and colour lists count separately, so the first int parameter also gets 0.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		static uint BindParamFloat32( SUIEngine engine, string name, OnSetValueFloat32 setCallback, OnGetValueFloat32 getCallback )
		{
			// Parameters can be bound only after the placer type itself is registered.
			QE.Verify( s_ID != API.INVALID_ID );
			QE.Verify( engine.m_hEngine != HENGINE.Zero );

			s_ParamFloat32List.Add( new PARAM_FLOAT32_CALLBACK() { OnSetValue = setCallback, OnGetValue = getCallback } );

			return (uint)( s_ParamFloat32List.Count - 1 );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		static uint BindParamInt32( SUIEngine engine, string name, OnSetValueInt32 setCallback, OnGetValueInt32 getCallback )
		{
			QE.Verify( s_ID != API.INVALID_ID );
			QE.Verify( engine.m_hEngine != HENGINE.Zero );

			s_ParamInt32List.Add( new PARAM_INT32_CALLBACK() { OnSetValue = setCallback, OnGetValue = getCallback } );

			return (uint)( s_ParamInt32List.Count - 1 );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		static uint BindParamUint32( SUIEngine engine, string name, OnSetValueUint32 setCallback, OnGetValueUint32 getCallback )
		{
			QE.Verify( s_ID != API.INVALID_ID );
			QE.Verify( engine.m_hEngine != HENGINE.Zero );

			s_ParamUint32List.Add( new PARAM_UINT32_CALLBACK() { OnSetValue = setCallback, OnGetValue = getCallback } );

			return (uint)( s_ParamUint32List.Count - 1 );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		static uint BindParamColor( SUIEngine engine, string name, OnSetValueColor setCallback, OnGetValueColor getCallback )
		{
			QE.Verify( s_ID != API.INVALID_ID );
			QE.Verify( engine.m_hEngine != HENGINE.Zero );

			s_ParamColorList.Add( new PARAM_COLOR_CALLBACK() { OnSetValue = setCallback, OnGetValue = getCallback } );

			return (uint)( s_ParamColorList.Count - 1 );
		}

		/// <summary>
		/// One entry per bound parameter; its position in the list is the index the engine passes
		/// back as paramIndex.
		/// </summary>
		struct PARAM_UINT32_CALLBACK
		{
			public OnSetValueUint32? OnSetValue;
			public OnGetValueUint32? OnGetValue;
		}

		struct PARAM_INT32_CALLBACK
		{
			public OnSetValueInt32? OnSetValue;
			public OnGetValueInt32? OnGetValue;
		}

		struct PARAM_FLOAT32_CALLBACK
		{
			public OnSetValueFloat32? OnSetValue;
			public OnGetValueFloat32? OnGetValue;
		}

		struct PARAM_COLOR_CALLBACK
		{
			public OnSetValueColor? OnSetValue;
			public OnGetValueColor? OnGetValue;
		}

		/// <summary>
		/// Registration ID of this closed placer type; it is INVALID_ID until Register succeeds and
		/// again after Unregister.
		/// </summary>
		static uint s_ID = API.INVALID_ID;

		/// <summary>
		/// Per-type callback tables, each indexed by the parameter IDs returned from the matching
		/// BindParam method.
		/// </summary>
		static List<PARAM_FLOAT32_CALLBACK> s_ParamFloat32List = new();
		static List<PARAM_INT32_CALLBACK> s_ParamInt32List = new();
		static List<PARAM_UINT32_CALLBACK> s_ParamUint32List = new();
		static List<PARAM_COLOR_CALLBACK> s_ParamColorList = new();

		// -----

		static IntPtr CreateProc( IntPtr hCustomPlacer, IntPtr param )
		{
			// Each native placer gets a fresh managed instance; the pointer its Create returns, or
			// 0 on failure, is what the engine receives as the placer's context.
			return new _CustomPlacer().Create( hCustomPlacer, param );
		}
		static void DestroyProc( IntPtr context )
		{
			QE.Verify( context != IntPtr.Zero );

			// Recovers the managed placer from the context pointer and runs its Destroy, which
			// calls OnDestroy before the base teardown.
			var customPlacer = ClassConvert.IntPtrToClass<_CustomPlacer>( context );
			customPlacer.Destroy();
		}

		static void BindProc( IntPtr context )
		{
			QE.Verify( context != IntPtr.Zero );

			var customPlacer = ClassConvert.IntPtrToClass<_CustomPlacer>( context );
			customPlacer.OnBind();
		}
		static void UnbindProc( IntPtr context )
		{
			QE.Verify( context != IntPtr.Zero );

			var customPlacer = ClassConvert.IntPtrToClass<_CustomPlacer>( context );
			customPlacer.OnUnbind();
		}

		// -----

		static void SetInt32Proc( IntPtr context, uint paramIndex, int value )
		{
			QE.Verify( context != IntPtr.Zero );
			// The index must name a parameter bound for this placer type; the verify checks it
			// before the list is indexed.
			QE.Verify( paramIndex < s_ParamInt32List.Count );

			var customPlacer = ClassConvert.IntPtrToClass<_CustomPlacer>( context );
			// The delegate stored at that index receives the placer and the new value.
			s_ParamInt32List[(int)paramIndex].OnSetValue.Invoke( customPlacer, value );
		}
		static void SetUint32Proc( IntPtr context, uint paramIndex, uint value )
		{
			QE.Verify( context != IntPtr.Zero );
			QE.Verify( paramIndex < s_ParamUint32List.Count );

			var customPlacer = ClassConvert.IntPtrToClass<_CustomPlacer>( context );
			s_ParamUint32List[(int)paramIndex].OnSetValue.Invoke( customPlacer, value );
		}
		static void SetFloat32Proc( IntPtr context, uint paramIndex, float value )
		{
			QE.Verify( context != IntPtr.Zero );
			QE.Verify( paramIndex < s_ParamFloat32List.Count );

			var customPlacer = ClassConvert.IntPtrToClass<_CustomPlacer>( context );
			s_ParamFloat32List[(int)paramIndex].OnSetValue.Invoke( customPlacer, value );
		}

		static int GetInt32Proc( IntPtr context, uint paramIndex )
		{
			QE.Verify( context != IntPtr.Zero );
			QE.Verify( paramIndex < s_ParamInt32List.Count );

			var customPlacer = ClassConvert.IntPtrToClass<_CustomPlacer>( context );
			// When no getter was supplied at bind time, this is DefaultGetCallback, whose verify
			// fails.
			return s_ParamInt32List[(int)paramIndex].OnGetValue.Invoke( customPlacer );
		}
		static uint GetUint32Proc( IntPtr context, uint paramIndex )
		{
			QE.Verify( context != IntPtr.Zero );
			QE.Verify( paramIndex < s_ParamUint32List.Count );

			var customPlacer = ClassConvert.IntPtrToClass<_CustomPlacer>( context );
			return s_ParamUint32List[(int)paramIndex].OnGetValue.Invoke( customPlacer );
		}
		static float GetFloat32Proc( IntPtr context, uint paramIndex )
		{
			QE.Verify( context != IntPtr.Zero );
			QE.Verify( paramIndex < s_ParamFloat32List.Count );

			var customPlacer = ClassConvert.IntPtrToClass<_CustomPlacer>( context );
			return s_ParamFloat32List[(int)paramIndex].OnGetValue.Invoke( customPlacer );
		}
		static void RefreshProc( IntPtr context )
		{
			QE.Verify( context != IntPtr.Zero );

			var customPlacer = ClassConvert.IntPtrToClass<_CustomPlacer>( context );
			customPlacer.OnRefresh();
		}

		/// <summary>
		/// The engine passes the flag as an int, and any nonzero value counts as enabled: both 1
		/// and -1 become true.
		/// </summary>
		static void EnableProc( IntPtr context, int bEnabled /* boolean */ )
		{
			QE.Verify( context != IntPtr.Zero );

			var customPlacer = ClassConvert.IntPtrToClass<_CustomPlacer>( context );
			customPlacer.OnEnable( bEnabled != 0 );
		}

		static void SetColorProc( IntPtr context, uint paramIndex, SUICOLOR value )
		{
			QE.Verify( context != IntPtr.Zero );
			QE.Verify( paramIndex < s_ParamColorList.Count );

			var customPlacer = ClassConvert.IntPtrToClass<_CustomPlacer>( context );
			s_ParamColorList[(int)paramIndex].OnSetValue.Invoke( customPlacer, value );
		}

		static SUICOLOR GetColorProc( IntPtr context, uint paramIndex )
		{
			QE.Verify( context != IntPtr.Zero );
			QE.Verify( paramIndex < s_ParamColorList.Count );

			var customPlacer = ClassConvert.IntPtrToClass<_CustomPlacer>( context );
			return s_ParamColorList[(int)paramIndex].OnGetValue.Invoke( customPlacer );
		}

		/// <summary>
		/// Each slot maps to one static proc above; being static, they need no instance and
		/// dispatch through the context pointer instead.
		/// </summary>
		static readonly CUSTOM_PLACER_CALLBACKS CUSTOM_PLACER_CALLBACKS = new CUSTOM_PLACER_CALLBACKS
		{
			Create = CreateProc,
			Destroy = DestroyProc,

			Bind = BindProc,
			Unbind = UnbindProc,

			SetInt32 = SetInt32Proc,
			SetUint32 = SetUint32Proc,
			SetFloat32 = SetFloat32Proc,

			GetInt32 = GetInt32Proc,
			GetUint32 = GetUint32Proc,
			GetFloat32 = GetFloat32Proc,

			Refresh = RefreshProc,
			Enable = EnableProc,

			SetColor = SetColorProc,
			GetColor = GetColorProc,
		};

		/// <summary>
		/// Runs on the instance made by CreateProc. The GCHandle keeps the object from being
		/// collected while the native placer refers to it, and its IntPtr form is returned as the
		/// context.
		/// </summary>
		protected nint Create( IntPtr hCustomPlacer, IntPtr param )
		{
			QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );
			// An instance can be created only once: it must not yet hold a placer handle or a
			// GCHandle.
			QE.Verify( m_hPlacer == HCUSTOMPLACER.Zero );
			QE.Verify( !m_GCHandle.IsAllocated );

			m_GCHandle = GCHandle.Alloc( this );
			m_hPlacer = hCustomPlacer;

			// A nonzero param is itself a GCHandle pointer whose target must be a boxed
			// _ConstructParam; it is read here but not freed.
			if ( param != IntPtr.Zero )
			{
				var handle = GCHandle.FromIntPtr( param );

				QE.Verify( handle.Target != null );
				QE.Verify( handle.Target is _ConstructParam );

				// The cast unboxes a copy, which reaches OnCreate as a nullable that has a value.
				if ( OnCreate( ( _ConstructParam )handle.Target ) ) return GCHandle.ToIntPtr( m_GCHandle );
			}
			else
			{
				if ( OnCreate( null ) ) return GCHandle.ToIntPtr( m_GCHandle );
			}

			// When OnCreate returns false, the instance is reset and its handle freed, and 0 tells
			// the engine that creation failed.
			m_hPlacer = HCUSTOMPLACER.Zero;
			m_GCHandle.Free();

			return 0;
		}
		/// <summary>
		/// Called from DestroyProc; OnDestroy runs first, so the derived class still sees its own
		/// state before the base teardown.
		/// </summary>
		protected void Destroy()
		{
			OnDestroy();

			base.Destroy();
		}

		// -----

		public interface IDBinder<_BindClass, _BindConstructParam>
		{
			uint GetID();
		}

		/// <summary>
		/// Exposes the placer type's registration ID and verifies that Register has run.
		/// </summary>
		public class IDTypeBinder : IDBinder<_CustomPlacer, _ConstructParam>
		{
			public uint GetID()
			{
				QE.Verify( s_ID != API.INVALID_ID );

				return s_ID;
			}
		}

		// -----

		public class SUIParamFloat32<_BindParam> : SUIParam<_BindParam, float, ANIMATION_FLOAT, MULTI_ANIMATION_FLOAT>
			where _BindParam : SUIParamFloat32<_BindParam>
		{
			/// <summary>
			/// Each access returns a new binder; the binder holds no state and reads the static
			/// s_ID.
			/// </summary>
			public static IDTypeBinder ID => new IDTypeBinder();

			/// <summary>
			/// Inside this class, s_ID is the inherited SUIParam field for this _BindParam type,
			/// not the placer's registration ID. Each parameter class therefore binds once and
			/// keeps its list index as its ID. A missing getter is replaced with
			/// DefaultGetCallback.
			/// </summary>
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			protected static bool Bind( SUIEngine engine, string name, OnSetValueFloat32 setCallback, OnGetValueFloat32? pGetCallback = null )
			{
				QE.Verify( s_ID == API.INVALID_ID );

				OnGetValueFloat32 getCallback = pGetCallback ?? DefaultGetCallback;

				s_ID = BindParamFloat32( engine, name, setCallback, getCallback );

				return s_ID != API.INVALID_ID;
			}

			/// <summary>
			/// Fallback getter for parameters bound without one; reading such a parameter trips the
			/// verify and yields 0.
			/// </summary>
			protected static float DefaultGetCallback( _CustomPlacer customPlacer )
			{
				QE.Verify(false);

				return 0;
			}

			/// <summary>
			/// Forwards writes, reads and animation binds for one parameter to the native API,
			/// keyed by the placer handle and this parameter's index.
			/// </summary>
			public class IDTypeBinder : BaseIDTypeBinder
			{
				public override void Set( HCUSTOMPLACER hCustomPlacer, float value )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					int l_ret = API.QESUISetCustomPlacerFloat32( hCustomPlacer, s_ID, value );
					QE.Verify( l_ret != API.HM_FALSE );
				}
				public override float Get( HCUSTOMPLACER hCustomPlacer )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					return API.QESUIGetCustomPlacerFloat32( hCustomPlacer, s_ID );
				}
				public override void Bind( HCUSTOMPLACER hCustomPlacer, in ANIMATION_FLOAT animation )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					int l_ret = API.QESUIBindCustomPlacerFloat32( hCustomPlacer, s_ID, animation );
					QE.Verify( l_ret != API.HM_FALSE );
				}
				public override void Bind( HCUSTOMPLACER hCustomPlacer, in MULTI_ANIMATION_FLOAT animation )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					int l_ret = API.QESUIBindCustomPlacerFloat32( hCustomPlacer, s_ID, animation );
					QE.Verify( l_ret != API.HM_FALSE );
				}
			}
		}

		/// <summary>
		/// Same scheme as the float parameter, for int values with their own index list.
		/// </summary>
		public class SUIParamInt32<_BindParam> : SUIParam<_BindParam, int, ANIMATION_INT32, MULTI_ANIMATION_INT32>
			where _BindParam : SUIParamInt32<_BindParam>
		{
			public static IDTypeBinder ID => new IDTypeBinder();

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			protected static bool Bind( SUIEngine engine, string name, OnSetValueInt32 setCallback, OnGetValueInt32? pGetCallback = null )
			{
				QE.Verify( s_ID == API.INVALID_ID );

				OnGetValueInt32 getCallback = pGetCallback ?? DefaultGetCallback;

				s_ID = BindParamInt32( engine, name, setCallback, getCallback );
				return s_ID != API.INVALID_ID;
			}

			protected static int DefaultGetCallback( _CustomPlacer customPlacer )
			{
				QE.Verify( false );

				return 0;
			}

			public class IDTypeBinder : BaseIDTypeBinder
			{
				public override void Set( HCUSTOMPLACER hCustomPlacer, int value )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					int l_ret = API.QESUISetCustomPlacerInt32( hCustomPlacer, s_ID, value );
					QE.Verify( l_ret != API.HM_FALSE );
				}
				public override int Get( HCUSTOMPLACER hCustomPlacer )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					return API.QESUIGetCustomPlacerInt32( hCustomPlacer, s_ID );
				}
				public override void Bind( HCUSTOMPLACER hCustomPlacer, in ANIMATION_INT32 animation )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					int l_ret = API.QESUIBindCustomPlacerInt32( hCustomPlacer, s_ID, animation );
					QE.Verify( l_ret != API.HM_FALSE );
				}
				public override void Bind( HCUSTOMPLACER hCustomPlacer, in MULTI_ANIMATION_INT32 animation )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					int l_ret = API.QESUIBindCustomPlacerInt32( hCustomPlacer, s_ID, animation );
					QE.Verify( l_ret != API.HM_FALSE );
				}
			}
		}

		/// <summary>
		/// Same scheme as the float parameter, for uint values with their own index list.
		/// </summary>
		public class SUIParamUint32<_BindParam> : SUIParam<_BindParam, uint, ANIMATION_UINT32, MULTI_ANIMATION_UINT32>
			where _BindParam : SUIParamUint32<_BindParam>
		{
			public static IDTypeBinder ID => new IDTypeBinder();

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			protected static bool Bind( SUIEngine engine, string name, OnSetValueUint32 setCallback, OnGetValueUint32? pGetCallback = null )
			{
				QE.Verify( s_ID == API.INVALID_ID );

				OnGetValueUint32 getCallback = pGetCallback ?? DefaultGetCallback;

				s_ID = BindParamUint32( engine, name, setCallback, getCallback );
				return s_ID != API.INVALID_ID;
			}

			protected static uint DefaultGetCallback( _CustomPlacer customPlacer )
			{
				QE.Verify( false );

				return 0;
			}

			public class IDTypeBinder : BaseIDTypeBinder
			{
				public override void Set( HCUSTOMPLACER hCustomPlacer, uint value )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					int l_ret = API.QESUISetCustomPlacerUint32( hCustomPlacer, s_ID, value );
					QE.Verify( l_ret != API.HM_FALSE );
				}
				public override uint Get( HCUSTOMPLACER hCustomPlacer )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					return API.QESUIGetCustomPlacerUint32( hCustomPlacer, s_ID );
				}
				public override void Bind( HCUSTOMPLACER hCustomPlacer, in ANIMATION_UINT32 animation )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					int l_ret = API.QESUIBindCustomPlacerUint32( hCustomPlacer, s_ID, animation );
					QE.Verify( l_ret != API.HM_FALSE );
				}
				public override void Bind( HCUSTOMPLACER hCustomPlacer, in MULTI_ANIMATION_UINT32 animation )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					int l_ret = API.QESUIBindCustomPlacerUint32( hCustomPlacer, s_ID, animation );
					QE.Verify( l_ret != API.HM_FALSE );
				}
			}
		}

		/// <summary>
		/// Same scheme as the float parameter, for SUICOLOR values with their own index list.
		/// </summary>
		public class SUIParamColor<_BindParam> : SUIParam<_BindParam, SUICOLOR, ANIMATION_COLOR, MULTI_ANIMATION_COLOR>
			where _BindParam : SUIParamColor<_BindParam>
		{
			public static IDTypeBinder ID => new IDTypeBinder();

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			protected static bool Bind( SUIEngine engine, string name, OnSetValueColor setCallback, OnGetValueColor? pGetCallback = null )
			{
				QE.Verify( s_ID == API.INVALID_ID );

				OnGetValueColor getCallback = pGetCallback ?? DefaultGetCallback;

				s_ID = BindParamColor( engine, name, setCallback, getCallback );
				return s_ID != API.INVALID_ID;
			}

			/// <summary>
			/// After the failed verify, this fallback returns a default-constructed colour.
			/// </summary>
			protected static SUICOLOR DefaultGetCallback( _CustomPlacer customPlacer )
			{
				QE.Verify( false );

				return new SUICOLOR();
			}

			public class IDTypeBinder : BaseIDTypeBinder
			{
				public override void Set( HCUSTOMPLACER hCustomPlacer, SUICOLOR value )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					int l_ret = API.QESUISetCustomPlacerColor( hCustomPlacer, s_ID, value );
					QE.Verify( l_ret != API.HM_FALSE );
				}
				public override SUICOLOR Get( HCUSTOMPLACER hCustomPlacer )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					return API.QESUIGetCustomPlacerColor( hCustomPlacer, s_ID );
				}
				public override void Bind( HCUSTOMPLACER hCustomPlacer, in ANIMATION_COLOR animation )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					int l_ret = API.QESUIBindCustomPlacerColor( hCustomPlacer, s_ID, animation );
					QE.Verify( l_ret != API.HM_FALSE );
				}
				public override void Bind( HCUSTOMPLACER hCustomPlacer, in MULTI_ANIMATION_COLOR animation )
				{
					QE.Verify( s_ID != API.INVALID_ID );
					QE.Verify( hCustomPlacer != HCUSTOMPLACER.Zero );

					int l_ret = API.QESUIBindCustomPlacerColor( hCustomPlacer, s_ID, animation );
					QE.Verify( l_ret != API.HM_FALSE );
				}
			}
		}

		/// <summary>
		/// Common base whose protected static s_ID exists once per closed type, so each concrete
		/// parameter class keeps its own ID.
		/// </summary>
		public class SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>
			where _BindParam : SUIParam<_BindParam, _ValueType, _AnimationType, _MultiAnimationType>
		{
			protected static uint s_ID = API.INVALID_ID;

			/// <summary>
			/// The placer's Set, Get and Bind take this abstract binder, so one generic method
			/// serves all four value kinds.
			/// </summary>
			public abstract class BaseIDTypeBinder
			{
				public uint GetID()
				{
					QE.Verify( s_ID != API.INVALID_ID );

					return s_ID;
				}

				public abstract void Set( HCUSTOMPLACER hCustomPlacer, _ValueType value );
				public abstract _ValueType Get( HCUSTOMPLACER hCustomPlacer );

				public abstract void Bind( HCUSTOMPLACER hCustomPlacer, in _AnimationType animation );
				public abstract void Bind( HCUSTOMPLACER hCustomPlacer, in _MultiAnimationType animation );
			}
		}
	}
}

#pragma warning restore CS1591 // Warning: Missing XML comment for publicly visible type or member
#pragma warning restore CS3001 // Warning: Argument type is not CLS-compliant
