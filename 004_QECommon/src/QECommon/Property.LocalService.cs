using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using QEDebug;
using QEIPC;

namespace QECommon
{
	/***********************************************************/
	//Func - Unmanaged cs-cpp cross-process property
	public class FuncServiceCPUnmanaged<_ValueType, _Property> : UnmanagedProperty<_ValueType> where _ValueType : unmanaged
	{
		//client part, usually imported to CS through DLL
		public class Client : IIPCClient
		{
			//hardcoded into _Property and internal to the property
			//set msg
			private readonly ushort m_SetMsgID;

			//callbacks, only potected by multithread zone, no additonal threadlock
			private volatile SetResp<_ValueType> m_pSetter;

			//client part, no notifying message sent fromm local
			public Client( ushort setMsgID )
			{
				m_SetMsgID = setMsgID;
			}

			//MUST! register the para before using the property
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Register( ClientIPC ipc )
			{
				QE.Verify( ipc != null );
				ipc.Register( m_SetMsgID, this );
			}

			//not neccessarily needed after calling the unregister for the ipc
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Unregister( ClientIPC ipc )
			{
				QE.Verify( ipc != null );
				ipc.Unregister( m_SetMsgID );
			}

			//pair, multi-thread, mtc
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void BindSet( SetResp<_ValueType> resp )
			{
				QE.Verify( m_pSetter == null );
				QE.Verify( resp != null );
				m_pSetter = resp;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void UnbindSet()
			{
				QE.Verify( m_pSetter != null );
				m_pSetter = null;
			}

			//IPC callback
			public void OnMessage( IntPtr msgBuf )
			{
				QE.Verify( msgBuf != IntPtr.Zero );
				QE.Verify( m_pSetter != null );

				var msgID = (ushort)Marshal.ReadInt16( msgBuf );
				QE.Verify( msgID == m_SetMsgID );

				var pSetter = m_pSetter;
				var data = GetData( msgBuf );
				pSetter( in data );
			}
		}

		//service part, need to import dll
		//Need For CPP|CS SERIALIZATION CORERESPENCE to make sure a byte aligned exchange for unmanaged data type
		public class Service
		{
			//IPC Object Pointer
			private readonly ushort m_SetMsgID;

			private ServiceIPC m_pIPC;

			//service part, require notifying message sent from local
			public Service( ushort setMsgID )
			{
				m_SetMsgID = setMsgID;
			}

			~Service()
			{
				QE.Verify( m_pIPC == null );
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Register( ServiceIPC ipc )
			{
				QE.Verify( m_pIPC == null );
				m_pIPC = ipc;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Unregister()
			{
				m_pIPC = null;
			}

			//Set request notify
#pragma warning disable CS0108 // 成员隐藏继承的成员；缺少关键字 new
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Set( in _ValueType value )
#pragma warning restore CS0108 // 成员隐藏继承的成员；缺少关键字 new
			{
				QE.Verify( m_pIPC != null );
				SetData( m_pIPC, m_SetMsgID, in value );
			}
		}
	}

	/***********************************************************/
	//Func - Local c# private-to-object property
	//Function( void 0 param )  response( void )
	public class FuncLocalC<_Property>
	{
		public class Local
		{

			//multi-thread, staged, 2-step transaction: usually for preprocessing or buffering
			private volatile ExecuteResp m_pExecutor;
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void BindExecute( ExecuteResp resp )
			{
				QE.Verify( m_pExecutor == null );
				QE.Verify( resp != null );
				m_pExecutor = resp;
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void UnbindExecute()
			{
				QE.Verify( m_pExecutor != null );
				m_pExecutor = null;
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Execute()
			{
				QE.Verify( m_pExecutor != null );
				m_pExecutor();
			}
		}
	}

	//Function( void 0 param )  response( TYPE )
	public class FuncLocalR<_ValueType, _Property>
	{
		public class Local
		{
			//multi-thread, staged, 2-step transaction: usually for preprocessing or buffering
			private volatile GetResp<_ValueType> m_pGetter;
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void BindGet( GetResp<_ValueType> resp )
			{
				QE.Verify( m_pGetter == null );
				QE.Verify( resp != null );
				m_pGetter = resp;
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void UnbindGet()
			{
				QE.Verify( m_pGetter != null );
				m_pGetter = null;
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public _ValueType Get()
			{
				QE.Verify( m_pGetter != null );
				return m_pGetter();
			}
		}
	}

	//Execute - Local - Write only ( withoug callback for the return value )
	//Function( TYPE param ) response( void )
	public class FuncLocalW<_ValueType, _Property>
	{
		public class Local
		{
			//multi-thread, kill-me-if-you-want-your-thread-safe transaction: usually for steam control specially those from MMI to CSGO
			private volatile SetResp<_ValueType> m_pSetter;
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void BindSet( SetResp<_ValueType> resp )
			{
				QE.Verify( m_pSetter == null );
				QE.Verify( resp != null );
				m_pSetter = resp;
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void UnbindSet()
			{
				QE.Verify( m_pSetter != null );
				m_pSetter = null;
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Set( in _ValueType value )
			{
				QE.Verify( m_pSetter != null );
				m_pSetter( in value );
			}
		}
	}

	//Execute - LocalListened - Write only ( withoug callback for the return value )
	public class FuncLocalListenedW<_ValueType, _Property>
	{
		//Listener
		public class Listener
		{
			private volatile IPropListened<_Property, _ValueType> m_pListener;
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Register( IPropListened<_Property, _ValueType> listener )
			{
				QE.Verify( m_pListener == null );
				QE.Verify( listener != null );
				m_pListener = listener;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Unregister()
			{
				m_pListener = null;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Set( in _ValueType value )
			{
				QE.Verify( m_pListener != null );
				m_pListener.OnChanged( in value );
			}
		}
	}

	//For C# pusher-caller
	public class FuncLocalListenedC<_Property>
	{
		//Listener
		public class Listener
		{
			private volatile ExecuteResp m_pListener;
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Bind( ExecuteResp listener )
			{
				QE.Verify( m_pListener == null );
				QE.Verify( listener != null );
				m_pListener = listener;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Unbind()
			{
				m_pListener = null;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Execute()
			{
				m_pListener?.Invoke();
			}
		}
	}

	//Execute - LocalListened - Write only ( withoug callback for the return value )
	public class FuncLocalListenedCP<_ValueType, _Property>
	{
		//Listener
		public class Listener
		{
			private volatile ExecuteResp<_ValueType> m_pListener;
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Bind( ExecuteResp<_ValueType> resp )
			{
				QE.Verify( m_pListener == null );
				QE.Verify( resp != null );
				m_pListener = resp;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Unbind()
			{
				m_pListener = null;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Set( in _ValueType value )
			{
				m_pListener?.Invoke( in value );
			}
		}
	}

	/***********************************************************/
	//Bridge - Forward a refresh to multi requesters
	//1 service to N requesters: setter only, watcher|reciver for requesters
	public class FuncServiceN<_ValueType, _Property>
	{
		public class Service
		{
			//value & trigger
			private volatile SetResp<_ValueType> m_pSetter;

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void BindSet( SetResp<_ValueType> resp )
			{
				QE.Verify( m_pSetter == null );
				QE.Verify( resp != null );
				m_pSetter = resp;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void UnbindSet()
			{
				QE.Verify( m_pSetter != null );
				m_pSetter = null;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Notify( in _ValueType value )
			{
				QE.Verify( m_pSetter != null );
				m_pSetter( in value );
			}
		}
	}

	//1 service to N requesters: setter only, watcher|reciver for requesters
	public class FuncServiceListN<_ValueType, _Property>
	{
		public class Service
		{
			//value & trigger
			private volatile SetListResp<_ValueType> m_pSetter;

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void BindSet( SetListResp<_ValueType> resp )
			{
				QE.Verify( m_pSetter == null );
				QE.Verify( resp != null );
				m_pSetter = resp;
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void UnbindSet()
			{
				QE.Verify( m_pSetter != null );
				m_pSetter = null;
			}


			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Notify( in _ValueType[] valueList )
			{
				QE.Verify( m_pSetter != null );
				m_pSetter( in valueList );
			}
		}
	}

	//1 service to N requesters: bridge ( variable delegate )
	public class FuncServiceRefresh<_ValueType, _Property>
	{
		public class Service
		{
			//get and set for never forgotton refreshing
			private volatile SetResp<_ValueType> m_pSetter;
			private volatile GetResp<_ValueType> m_pGetter;

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void BindSet( SetResp<_ValueType> resp )
			{
				QE.Verify( m_pSetter == null );
				QE.Verify( resp != null );
				m_pSetter = resp;
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void UnbindSet()
			{
				QE.Verify( m_pSetter != null );
				m_pSetter = null;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void BindGet( GetResp<_ValueType> resp )
			{
				QE.Verify( m_pGetter == null );
				QE.Verify( resp != null );
				m_pGetter = resp;
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void UnbindGet()
			{
				QE.Verify( m_pGetter != null );
				m_pGetter = null;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Refresh()
			{
				QE.Verify( m_pSetter != null );
				QE.Verify( m_pGetter != null );
				var pSetter = m_pSetter;
				var value = m_pGetter();
				pSetter( in value );
			}
		}
	}

	//Hierarchical, Set/Get, Asynchronous, Buffer
	//ProfileProperty Set/Get
	//Hierarchical - specially for profile hot restart
	//Asynchronized - needed for SCT Request Return, keep the SCT process smooth during restarting
	public class FuncProfile<_ValueType, _Property>
	{
		public class Service
		{
			private ProfileProperty<_ValueType> m_pProp;

			~Service()
			{
				QE.Verify( m_pProp == null );
			}
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Register( ProfileProperty<_ValueType> prop )
			{
				QE.Verify( prop != null );
				QE.Verify( m_pProp == null );
				m_pProp = prop;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void Unregister()
			{
				m_pProp = null;
			}

			public void Set( in _ValueType value )
			{
				QE.Verify( m_pProp != null );
				QE.Verify( value != null );
				m_pProp.Set( in value );
			}

			//result of the property can only be treaded as reference only
			public _ValueType Get()
			{
				QE.Verify( m_pProp != null );
				return m_pProp.Get();
			}
		}
	};

	//Simple Buffer for single-thread simple usage like propFeature - which is concurrently used by sct and qeoptmc
	//(thread unsafe is needed for speed, propFeature is involved in dynamic process and multiple components)
	public class FuncBuffer<_ValueType, _Property>
	{
		//Hierarchical - specially for profile hot restart
		public class Buffer
		{
			private _ValueType m_Value;

			public Buffer( _ValueType defaultValue )
			{
				m_Value = defaultValue;
			}

			public void Set( in _ValueType value )
			{
				QE.Verify( value != null );
				m_Value = value;
			}

			//result of the property can only be treaded as reference only
			public _ValueType Get()
			{
				return m_Value;
			}
		}
	}

	/***********************************************************/
	//Bridge - Forward a refresh to multi requesters
	public class FuncBridgeSet<_ValueType, _Property>
	{
		//Distributed Cycle Bridge one-to-N: requester to multi simple handles
		public class Requester
		{
			//multi responsers
			private readonly List<SetResp<_ValueType>> m_Bridges = new List<SetResp<_ValueType>>();

			//requester refresh call
			public void Set( in _ValueType value )
			{
				QE.Verify( value != null );
				foreach ( var pBridge in m_Bridges )
				{
					//value will be referred by several modules
					//might cause value over-modified if we let the return value be writable
					pBridge( in value );
				}
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void BindBridge( SetResp<_ValueType> bridge )
			{
				QE.Verify( !m_Bridges.Contains( bridge ) );
				m_Bridges.Add( bridge );
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void UnbindBridge( SetResp<_ValueType> bridge )
			{
				QE.Verify( m_Bridges.Contains( bridge ) );
				m_Bridges.Remove( bridge );
			}
		}

		//SimpleBridge one-to-1 : simplified bridge
		public class Responser
		{
			private volatile SetResp<_ValueType> m_pSetter;

			//fast forwarding as a simple bridge
			public void Set( in _ValueType value )
			{
				QE.Verify( m_pSetter != null );
				m_pSetter( in value );
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void BindSet( SetResp<_ValueType> resp )
			{
				QE.Verify( m_pSetter == null );
				QE.Verify( resp != null );
				m_pSetter = resp;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void UnbindSet()
			{
				QE.Verify( m_pSetter != null );
				m_pSetter = null;
			}

			public SetResp<_ValueType> GetBridge()
			{
				return new SetResp<_ValueType>( Set );
			}
		}
	}

	public class FuncBridgeGet<_ValueType, _Property>
	{
		//Distribution one-to-multi : Simple Cycle Bridge
		//Get is synchronized and returned one-to-1, different from Set
		public class Requester
		{
			private volatile GetResp<_ValueType> m_pGetter;

			public _ValueType Get()
			{
				QE.Verify( m_pGetter != null );
				return m_pGetter();
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void BindBridge( GetResp<_ValueType> bridge )
			{
				QE.Verify( m_pGetter == null );
				QE.Verify( bridge != null );
				m_pGetter = bridge;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void UnbindBridge()
			{
				m_pGetter = null;
			}
		}

		//Distribution  one-1 : Simple Cycle Bridge
		public class Responser
		{
			private volatile GetResp<_ValueType> m_pGetter;

			public _ValueType Get()
			{
				QE.Verify( m_pGetter != null );
				return m_pGetter();
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void BindGet( GetResp<_ValueType> resp )
			{
				QE.Verify( m_pGetter == null );
				QE.Verify( resp != null );
				m_pGetter = resp;
			}

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public void UnbindSet()
			{
				m_pGetter = null;
			}

			public GetResp<_ValueType> GetBridge()
			{
				return new GetResp<_ValueType>( Get );
			}
		}
	}
}
