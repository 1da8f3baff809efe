/*
 * Wraps one native SUI engine and fills it with class descriptions that are found by reflection.
 * Create keeps this object alive through a GCHandle and creates the native engine, passing
 * ParamCleanerProc along. It then registers every type in the loaded program assemblies whose base
 * is a generic SUIClass, SUITask or SUIInterfaceClass, with their nested constructor, state,
 * finish-state and param types. The Start overloads run the engine, with or without an adapter and
 * a construct parameter; Stop releases the adapter. The expected order is Create, Start, object
 * calls, Stop, Destroy, and the finalizer verifies that every handle was released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using QECommon;
using QEDebug;

namespace QESUI
{
	public class SUIEngine
	{
		/// <summary>
		/// Native engine handle; IntPtr.Zero means Create has not succeeded or Destroy has run, and
		/// most public members verify it is set.
		/// </summary>
		public IntPtr m_hEngine;
		/// <summary>
		/// Allocated only between a successful Create and Destroy; its IntPtr is the context given
		/// to the native engine, and as a strong handle it keeps this object from being collected
		/// meanwhile.
		/// </summary>
		private GCHandle m_GCHandle;
		/// <summary>
		/// Animation rate from the running Start call; zero while stopped, which the Rate getter
		/// rejects.
		/// </summary>
		private uint m_Rate;
		/// <summary>
		/// Set only by the adapter overloads of Start and cleared by Stop; null also marks that
		/// Start may be called again.
		/// </summary>
		private SUIAdapter? m_pAdapter;

		public SUIEngine()
		{
			m_hEngine = IntPtr.Zero;
			m_pAdapter = null;
			m_Rate = 0;
		}

		/// <summary>
		/// Reaching finalization with a live engine, adapter or handle means Stop or Destroy was
		/// skipped.
		/// </summary>
		~SUIEngine()
		{
			QE.Verify( m_hEngine == IntPtr.Zero );
			QE.Verify( m_pAdapter == null );
			QE.Verify( !m_GCHandle.IsAllocated );
		}

		//'Register' List must be topologically sorted by 'Base' Type
		private bool Register()
		{
			// Types are visited in the order ClassTypes yields them, and no sorting is done here.
			// When a class fails, RegisterClass has already undone its own partial work, so only
			// the classes listed before it are unregistered.
			List<Type> RegisterList = new List<Type>();
			Type[] AllTypes = ClassTypes();

			foreach( Type Class in AllTypes )
			{
				// Generic names carry an arity suffix, so a class Foo : SUIClass<Foo> has base
				// name "SUIClass`1" and passes this test, while non-generic SUI bases do not.
				if( Class.BaseType != null && Class.BaseType.Name.StartsWith( "SUI" ) )
				{
					if( Class.BaseType.Name.StartsWith( "SUIClass`" ) ||
						Class.BaseType.Name.StartsWith( "SUITask`" ) ||
						Class.BaseType.Name.StartsWith( "SUIInterfaceClass`" ) )
					{
						// Types whose own name is a generic SUIInterfaceClass or SUITask are
						// skipped: these have no constructor, and RegisterClass verifies that they
						// are excluded.
						if( !Class.Name.StartsWith( "SUIInterfaceClass`" ) &&
							!Class.Name.StartsWith( "SUITask`" ) )
						{
							if( RegisterClass( Class ) )
								RegisterList.Add( Class );
							else
							{
								foreach( Type RegistedClass in RegisterList )
									UnregisterClass( RegistedClass );

								return false;
							}
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Uses the same filter as Register, so it visits the same set of types in the same order,
		/// and it calls UnregisterClass for each one without checking any result.
		/// </summary>
		private void Unregister()
		{
			Type[] AllTypes		= ClassTypes();

			foreach( Type Class in AllTypes )
			{
				if( Class.BaseType != null && Class.BaseType.Name.StartsWith( "SUI" ) )
				{
					if(	Class.BaseType.Name.StartsWith( "SUIClass`" )		||
						Class.BaseType.Name.StartsWith( "SUITask`" )		||
						Class.BaseType.Name.StartsWith( "SUIInterfaceClass`" ) )
					{
						if( !Class.Name.StartsWith( "SUIInterfaceClass`" )	&&
							!Class.Name.StartsWith( "SUITask`" ) )
						{
							UnregisterClass( Class );
						}
					}
				}
			}
		}

		// The classes stand in the loaded assemblies that build on this one (the programs), not in this library.
		private static Type[] ClassTypes()
		{
			// Only assemblies already loaded when this runs are searched, so a program assembly
			// loaded later adds no classes.
			Assembly self = Assembly.GetExecutingAssembly();
			return AppDomain.CurrentDomain.GetAssemblies()
				.Where( assembly => assembly == self || assembly.GetReferencedAssemblies().Any( name => name.Name == self.GetName().Name ) )
				.SelectMany( assembly => assembly.GetTypes() ).ToArray();
		}

		/// <summary>
		/// Needs exactly one nested SUIConstructState type. The class is registered through its
		/// closed generic base, then the constructor, then each nested state and finish state
		/// through their bases, then each param type through its own static Register. Any null or
		/// false result stops the process, and everything recorded so far is unregistered.
		/// </summary>
		private bool RegisterClass( Type classType )
		{
			QE.Verify( classType.BaseType != null );
			QE.Verify(	classType.BaseType.Name.StartsWith( "SUIClass`" ) ||
						classType.BaseType.Name.StartsWith( "SUIInterfaceClass`" ) ||
						classType.BaseType.Name.StartsWith( "SUITask`" ) );
			QE.Verify(	!classType.Name.StartsWith( "SUIInterfaceClass`" ) &&
						!classType.Name.StartsWith( "SUITask`" ) );				//SUIInterfaceClass and SUITask can not have constructor

			Type?	pConstructor	= null;
			object? pResult;

			foreach( Type NestedType in classType.GetNestedTypes( BindingFlags.Public | BindingFlags.NonPublic ) )
			{
				Type? NestedBaseType = NestedType.BaseType;

				if( NestedBaseType != null )
				{
					if( NestedBaseType.Name.StartsWith( "SUIConstructState`" ) )
					{
						// A second constructor fails this check; its message names both nested
						// types.
						QE.Verify( pConstructor == null, $": There are {NestedType.Name} and {pConstructor?.Name} are both constructor." );
						pConstructor	= NestedType;
					}
				}
			}

			QE.Verify( pConstructor != null, ": Forget to add constant SUI_CONSTRUCTOR." );

			// Passes the engine, the full type name (or the short name when FullName is null) and
			// the constructor type name. A null result, for example from a method that returns
			// nothing, counts as failure.
			pResult	= classType.BaseType.InvokeMember( "Register", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod,
													null, null, new object[]{ this, classType.FullName ?? classType.Name, pConstructor.Name } );
			if( pResult == null )
				return false;

			QE.Verify( pResult is bool );

			if( (bool)pResult == false )
				return false;

			// Records only what must be undone on failure: the constructor and the state and
			// finish-state types. Param types are not added, so rollback makes no Unregister call
			// for them.
			List<Type>	RegisterList	= new List<Type>();

			QE.Verify( pConstructor.BaseType != null );
			pResult	= pConstructor.BaseType.InvokeMember( "Register", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod,
																System.Type.DefaultBinder, null,
																new object[]{ this, pConstructor.Name } );
			// A null constructor result skips straight to rollback, which then only unregisters
			// the class base.
			if( pResult != null )
			{
				QE.Verify( pResult is bool );

				if( (bool)pResult )
				{
					RegisterList.Add( pConstructor );

					foreach( Type NestedType in classType.GetNestedTypes( BindingFlags.Public | BindingFlags.NonPublic ) )
					{
						Type? NestedBaseType = NestedType.BaseType;

						if( NestedBaseType != null )
						{
							if( NestedBaseType.Name.StartsWith( "SUIState`" ) )
							{
								pResult	= NestedBaseType.InvokeMember( "Register", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod,
																		System.Type.DefaultBinder, null,
																		new object[]{ this, NestedType.Name } );
								if( pResult == null )
									break;

								QE.Verify( pResult is bool );

								if( (bool)pResult == false )
									break;

								RegisterList.Add( NestedType );
							}
							else if( NestedBaseType.Name.StartsWith( "SUIFinishState`" ) )
							{
								pResult	= NestedBaseType.InvokeMember( "Register", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod,
																		System.Type.DefaultBinder, null,
																		new object[]{ this, NestedType.Name } );
								if( pResult == null )
									break;

								QE.Verify( pResult is bool );

								if( (bool)pResult == false )
									break;

								RegisterList.Add( NestedType );
							}
							else if( NestedBaseType.Name.StartsWith( "SUIParam" ) )
							{
								// Param types are called on the nested type itself, not its base,
								// with only the engine as argument, and public methods are also
								// accepted.
								pResult	= NestedType.InvokeMember( "Register", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod,
																		System.Type.DefaultBinder, null,
																		new object[]{ this } );
								if( pResult == null )
									break;

								QE.Verify( pResult is bool );

								if( (bool)pResult == false )
									break;
							}
						}
					}

					// pResult holds the last call's result. After a break it is null or false. If
					// no nested state or param type exists, it is still true from the constructor
					// call, so the class counts as registered.
					if( pResult != null && (bool)pResult )
						return true;
				}
			}

			// Unregister calls go through each recorded type's base, in registration order, and
			// the class base is unregistered last.
			foreach( Type registedClassType in RegisterList )
			{
				Type? pBase = registedClassType.BaseType;
				QE.Verify( pBase != null );
				pBase.InvokeMember( "Unregister", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod,
									System.Type.DefaultBinder, null, new object?[]{ this } );
			}

			classType.BaseType.InvokeMember( "Unregister", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod,
											System.Type.DefaultBinder, null, new object?[]{ this } );

			return false;
		}

		/// <summary>
		/// Unregisters nested state, constructor and finish-state types through their bases, then
		/// the class base. Param types get no Unregister call here.
		/// </summary>
		private void UnregisterClass( Type classType )
		{
			QE.Verify( classType.BaseType != null );
			QE.Verify(	classType.BaseType.Name.StartsWith( "SUIClass`" ) ||
						classType.BaseType.Name.StartsWith( "SUIInterfaceClass`" ) ||
						classType.BaseType.Name.StartsWith( "SUITask`" ) );
			QE.Verify(	!classType.Name.StartsWith( "SUIInterfaceClass`" ) &&
						!classType.Name.StartsWith( "SUITask`" ) );				//SUIInterfaceClass and SUITask can not have constructor

			foreach( Type NestedType in classType.GetNestedTypes( BindingFlags.Public | BindingFlags.NonPublic ) )
			{
				Type? NestedBaseType = NestedType.BaseType;

				if( NestedBaseType != null )
				{
					if( NestedBaseType.Name.StartsWith( "SUIState`" ) )
						NestedBaseType.InvokeMember( "Unregister", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod,
														System.Type.DefaultBinder, null, new object?[]{ this } );
					else if( NestedBaseType.Name.StartsWith( "SUIConstructState`" ) )
						NestedBaseType.InvokeMember( "Unregister", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod,
														System.Type.DefaultBinder, null, new object?[]{ this } );
					else if( NestedBaseType.Name.StartsWith( "SUIFinishState`" ) )
						NestedBaseType.InvokeMember( "Unregister", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod,
														System.Type.DefaultBinder, null, new object?[]{ this } );
				}
			}

			classType.BaseType.InvokeMember( "Unregister", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod,
											System.Type.DefaultBinder, null, new object?[]{ this } );
		}

		/// <summary>
		/// On any failure the native engine and the GCHandle are released, so the object returns to
		/// its constructed state and Create may be tried again.
		/// </summary>
		public bool Create()
		{
			QE.Verify( m_hEngine == IntPtr.Zero );
			QE.Verify( !m_GCHandle.IsAllocated );

			m_GCHandle	= GCHandle.Alloc( this );
			m_hEngine	= API.QESUICreateEngine( GCHandle.ToIntPtr( m_GCHandle ), ParamCleanerProc );

			if( m_hEngine != IntPtr.Zero )
			{
				// Classes can only be registered against a native engine that already exists,
				// which is why this comes after QESUICreateEngine.
				if( Register() )
					return true;

				API.QESUIDestroyEngine( m_hEngine );
				m_hEngine	= IntPtr.Zero;
			}

			m_GCHandle.Free();
			return false;
		}

		/// <summary>
		/// Does nothing when no engine exists. Classes are unregistered before the native engine is
		/// destroyed. The adapter and rate are left untouched, so Stop should run first or the
		/// finalizer's checks fail.
		/// </summary>
		public void Destroy()
		{
			if( m_hEngine != IntPtr.Zero )
			{
				Unregister();

				QE.Verify( API.QESUIDestroyEngine( m_hEngine ) != API.HM_FALSE );
				m_hEngine		= IntPtr.Zero;
				m_GCHandle.Free();
			}
		}

		/// <summary>
		/// Unlike the overloads without an adapter, this does not verify animationRate. The adapter
		/// is stored before its native handle is created, and on failure it is destroyed and both
		/// fields are reset so Start can be retried. The construct parameter is boxed into a
		/// GCHandle by AllocParam.
		/// </summary>
		public bool Start<_ConstructParam>( SUIAdapter adapter, UInt32 animationRate, UInt32 rootClassID,
											in _ConstructParam constructParam, bool bTask = false,
											uint stackLength = 0x100000 )
											where _ConstructParam : struct
		{
			QE.Verify( rootClassID != API.INVALID_ID );
			QE.Verify( m_hEngine != IntPtr.Zero );
			QE.Verify( m_pAdapter == null );

			m_Rate		= animationRate;
			m_pAdapter	= adapter;

			IntPtr	hAdapter	= m_pAdapter.Create();

			if( API.QESUIStartEngineWithAdapter( m_hEngine, SUIAdapter.CALLBACKS, hAdapter, animationRate, rootClassID,
													AllocParam( constructParam ), bTask ? 1 : 0, stackLength ) != API.HM_FALSE )
				return true;

			m_pAdapter.Destroy();
			m_Rate		= 0;
			m_pAdapter	= null;
			return false;
		}

		/// <summary>
		/// Passes IntPtr.Zero as the construct parameter, which ParamCleanerProc ignores.
		/// </summary>
		public bool Start( SUIAdapter adapter, UInt32 animationRate, UInt32 rootClassID,  bool bTask = false, uint stackLength = 0x100000 )
		{
			QE.Verify( rootClassID != API.INVALID_ID );
			QE.Verify( m_hEngine != IntPtr.Zero );
			QE.Verify( m_pAdapter == null );

			m_Rate		= animationRate;
			m_pAdapter	= adapter;

			IntPtr	hAdapter	= m_pAdapter.Create();

			if( API.QESUIStartEngineWithAdapter( m_hEngine, SUIAdapter.CALLBACKS, hAdapter,
												animationRate, rootClassID, IntPtr.Zero, bTask ? 1 : 0, stackLength ) != API.HM_FALSE )
				return true;

			m_pAdapter.Destroy();
			m_Rate		= 0;
			m_pAdapter	= null;
			return false;
		}

		/// <summary>
		/// Requires a nonzero rate. Without an adapter, m_pAdapter stays null, so Stop has no
		/// adapter to release.
		/// </summary>
		public bool Start<_ConstructParam>( UInt32 animationRate, UInt32 rootClassID, in _ConstructParam constructParam, bool bTask = false, uint stackLength = 0x100000 )
											where _ConstructParam : struct
		{
			QE.Verify( rootClassID != API.INVALID_ID );
			QE.Verify( animationRate != 0 );
			QE.Verify( m_hEngine != IntPtr.Zero );
			QE.Verify( m_pAdapter == null );

			m_Rate		= animationRate;

			if( API.QESUIStartEngine( m_hEngine, animationRate, rootClassID, AllocParam( constructParam ), bTask ? 1 : 0, stackLength ) != API.HM_FALSE )
				return true;

			m_Rate		= 0;
			return false;
		}

		public bool Start( UInt32 animationRate, UInt32 rootClassID,  bool bTask = false, uint stackLength = 0x100000 )
		{
			QE.Verify( rootClassID != API.INVALID_ID );
			QE.Verify( animationRate != 0 );
			QE.Verify( m_hEngine != IntPtr.Zero );
			QE.Verify( m_pAdapter == null );

			m_Rate		= animationRate;

			if( API.QESUIStartEngine( m_hEngine, animationRate, rootClassID, IntPtr.Zero, bTask ? 1 : 0, stackLength ) != API.HM_FALSE )
				return true;

			m_Rate		= 0;
			return false;
		}

		/// <summary>
		/// The native engine is stopped before the adapter is destroyed, since the engine was
		/// handed the adapter's native handle at Start.
		/// </summary>
		public void Stop()
		{
			if( m_hEngine == IntPtr.Zero )
				return;

			QE.Verify( API.QESUIStopEngine( m_hEngine ) != API.HM_FALSE );

			if( m_pAdapter != null )
			{
				m_pAdapter.Destroy();
				m_pAdapter	= null;
			}

			m_Rate			= 0;
		}

		/// <summary>
		/// Converts the native root context pointer back to the managed object; it verifies that a
		/// root exists, so the engine must have been started.
		/// </summary>
		public _Class GetRootObject<_Class>() where _Class : SUIClass<_Class>,new()
		{
			QE.Verify( m_hEngine != IntPtr.Zero );

			IntPtr	hRoot	= API.QESUIGetRootObjectContext( m_hEngine );

			QE.Verify( hRoot != IntPtr.Zero );

			return ClassConvert.IntPtrToClass< _Class >( hRoot );
		}

		/// <summary>
		/// Returns default, which is null for this class type, when the native engine cannot create
		/// the object. Otherwise it maps the object's context pointer back to the managed instance.
		/// The parameter is boxed through AllocParam.
		/// </summary>
		public _Class CreateObject<_Class,_ConstructParam>( SUIClass<_Class>.ClassIDBinder<_Class> classID, in _ConstructParam constructParam )
															where _Class : SUIClass<_Class>, new() where _ConstructParam : struct
		{
			QE.Verify( m_hEngine != IntPtr.Zero );

			IntPtr	hClass	= API.QESUICreateObject( m_hEngine, classID.GetID(), AllocParam( constructParam ) );

			if( hClass == IntPtr.Zero )
				return default(_Class);

			return ClassConvert.IntPtrToClass<_Class>( API.QESUIGetObjectContext( hClass ) );
		}

		/// <summary>
		/// Same as the overload above, but passes IntPtr.Zero as the construct parameter.
		/// </summary>
		public _Class CreateObject<_Class>( SUIClass<_Class>.ClassIDBinder<_Class> classID ) where _Class : SUIClass<_Class>, new()
		{
			QE.Verify( m_hEngine != IntPtr.Zero );

			IntPtr	hClass	= API.QESUICreateObject( m_hEngine, classID.GetID(), IntPtr.Zero );

			if( hClass == IntPtr.Zero )
				return default(_Class);

			return ClassConvert.IntPtrToClass<_Class>( API.QESUIGetObjectContext( hClass ) );
		}

		/// <summary>
		/// After the native destroy call the object's m_hObject is expected to be zero, so the
		/// destroy path must clear it before returning.
		/// </summary>
		public void DestroyObject<_Class>( _Class classObj ) where _Class : SUIClass<_Class>, new()
		{
			QE.Verify( m_hEngine != IntPtr.Zero );
			QE.Verify( classObj.m_hObject != IntPtr.Zero );

			QE.Verify( API.QESUIDestroyObject( m_hEngine, classObj.m_hObject ) != API.HM_FALSE );
			QE.Verify( classObj.m_hObject == IntPtr.Zero );
		}

		/// <summary>
		/// Builds a fresh placer and lets it create itself against this engine; on failure it
		/// returns null rather than a half-built instance.
		/// </summary>
		public SUICustomPlacer<_CustomPlacer,_ConstructParam>? CreateCustomPlacer<_CustomPlacer, _ConstructParam>(	SUICustomPlacer<_CustomPlacer, _ConstructParam>.IDTypeBinder customPlacerID,
																													in _ConstructParam constructParam )
																																where _CustomPlacer : SUICustomPlacer<_CustomPlacer, _ConstructParam>, new()
																																where _ConstructParam : struct
		{
			QE.Verify( m_hEngine != IntPtr.Zero );

			_CustomPlacer pCustomPlacer	= new _CustomPlacer();

			if( pCustomPlacer.Create( this, constructParam ) )
				return pCustomPlacer;

			return null;
		}

		public void DestroyCustomPlacer<_CustomPlacer, _ConstructParam>( SUICustomPlacer<_CustomPlacer,_ConstructParam> customPlacer )
																			where _CustomPlacer : SUICustomPlacer<_CustomPlacer, _ConstructParam>, new()
																			where _ConstructParam : struct
		{
			QE.Verify( m_hEngine != IntPtr.Zero );

			customPlacer.Destroy( this );
		}

		/// <summary>
		/// Reading this while the engine is not started fails verification, because m_Rate is zero
		/// then.
		/// </summary>
		public UInt32 Rate
		{
			get {
				QE.Verify( m_Rate != 0 );
				return m_Rate;
			}
		}

		/// <summary>
		/// Boxes the value into a strong GCHandle, so a struct argument is copied. The returned
		/// pointer stays valid until FreeParam frees that handle, which should happen exactly once.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IntPtr AllocParam<_Param>( _Param param )
		{
			return GCHandle.ToIntPtr( GCHandle.Alloc( param ) );
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void FreeParam( IntPtr param )
		{
			GCHandle.FromIntPtr( param ).Free();
		}

		/// <summary>
		/// Skips IntPtr.Zero, the value passed by the parameterless Start and CreateObject
		/// overloads, because GCHandle.FromIntPtr throws on a zero pointer.
		/// </summary>
		private static void ParamCleanerProc( IntPtr param )
		{
			if( param != IntPtr.Zero )
			{
				FreeParam( param );
			}
		}
	}

}
