/*
 * Pairs an IPC client for an unmanaged value with a service that connects a client buffer to HID
 * device set, get and input services. The client forwards every call unchanged to its
 * FuncClientBufferUnmanaged client. The service's constructor wires the pieces together: the
 * buffer's set is bound to the device set service and its get to the device get service, input and
 * FuncServiceN sets are bound to the buffer's Set, and FuncLocalW's set is bound to FuncLocalWSet.
 * The finalizer removes all five bindings.
 */
using System.Runtime.CompilerServices;


namespace QECommon;

public class HIDV3DevInfoRWNUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
{
	public class BaseClient
	{
		private readonly FuncClientBufferUnmanaged<_ValueType, _Property>.Client m_FuncClientBuffer;

		/// <summary>
		/// The service side takes the same six IDs in the same order, followed by a FeatureID.
		/// </summary>
		protected BaseClient( ushort SetMsgID, ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID,
			ushort UnsubscribeMsgID, ushort NotifyMsgID )
		{
			m_FuncClientBuffer = new FuncClientBufferUnmanaged<_ValueType, _Property>.Client( SetMsgID, GetMsgID,
				GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID );
		}

		~BaseClient()
		{
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public _ValueType Get()
		{
			return m_FuncClientBuffer.Get();
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Set( ClientIPC ipc, in _ValueType value )
		{
			m_FuncClientBuffer.Set( ipc, in value );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool GetSync( ClientIPC ipc, ref _ValueType value, uint timeout )
		{
			return m_FuncClientBuffer.GetSync( ipc, ref value, timeout );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public bool Subscribe( ClientIPC ipc, IPropListened<_Property, _ValueType> listener )
		{
			return m_FuncClientBuffer.Subscribe( ipc, listener );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Unsubscribe( ClientIPC ipc )
		{
			m_FuncClientBuffer.Unsubscribe( ipc );
		}
	}

	public class BaseService
	{
		private readonly FuncClientBufferUnmanaged<_ValueType, _Property>.Service m_FuncClientBuffer;
		private readonly FuncHIDV3SetDevInfoUnmanaged<_ValueType, _Property>.Service m_FuncHIDV3SetDevInfo;
		private readonly FuncHIDV3GetDevInfoUnmanaged<_ValueType, _Property>.Service m_FuncHIDV3GetDevInfo;
		private readonly FuncHIDV3InputDevInfoUnmanaged<_ValueType, _Property>.Service m_FuncHIDV3InputDevInfo;
		private readonly FuncServiceN<_ValueType, _Property>.Service m_FuncServiceN;
		private readonly FuncLocalW<_ValueType, _Property>.Local m_FuncLocalW;

		protected BaseService( ushort SetMsgID, ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID,
			ushort UnsubscribeMsgID, ushort NotifyMsgID, ushort FeatureID )
		{
			m_FuncClientBuffer = new FuncClientBufferUnmanaged<_ValueType, _Property>.Service( SetMsgID, GetMsgID,
				GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID );
			m_FuncHIDV3SetDevInfo = new FuncHIDV3SetDevInfoUnmanaged<_ValueType, _Property>.Service( FeatureID );
			m_FuncHIDV3GetDevInfo = new FuncHIDV3GetDevInfoUnmanaged<_ValueType, _Property>.Service( FeatureID );
			m_FuncHIDV3InputDevInfo = new FuncHIDV3InputDevInfoUnmanaged<_ValueType, _Property>.Service( FeatureID );
			m_FuncServiceN = new FuncServiceN<_ValueType, _Property>.Service();
			m_FuncLocalW = new FuncLocalW<_ValueType, _Property>.Local();
			// Bind order sets the data paths: buffer writes go to the device set service, while
			// device input and FuncServiceN writes go into the buffer.
			m_FuncClientBuffer.BindSet( m_FuncHIDV3SetDevInfo.Set );
			m_FuncHIDV3InputDevInfo.BindSet( m_FuncClientBuffer.Set );
			m_FuncServiceN.BindSet( m_FuncClientBuffer.Set );
			m_FuncLocalW.BindSet( FuncLocalWSet );
			// The buffer's get is served by the device get service.
			m_FuncClientBuffer.BindGet( m_FuncHIDV3GetDevInfo.Get );
		}

		~BaseService()
		{
			m_FuncClientBuffer.UnbindSet();
			m_FuncHIDV3InputDevInfo.UnbindSet();
			m_FuncServiceN.UnbindSet();
			m_FuncLocalW.UnbindSet();
			m_FuncClientBuffer.UnbindGet();
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public _ValueType Get()
		{
			return m_FuncClientBuffer.Get();
		}

		/// <summary>
		/// ipc, pClientListener and defaultValue are used only by the buffer; pListener goes to
		/// both the buffer and the set service; identifier and logInterval go to the three device
		/// services; bSyncCommand only to the set service; inputResponse, pValidator and
		/// pLogListener only to the input service.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Register( ServiceIPC ipc, HIDV3Device device, SetResp<_ValueType> pListener = null, SetResp<_ValueType> pClientListener = null, in _ValueType defaultValue = default, ushort identifier = 56576, bool bSyncCommand = false, uint logInterval = 0, SetResp<_ValueType> inputResponse = null, Validator<_ValueType> pValidator = null, ILogOutputListener pLogListener = null )
		{
			m_FuncClientBuffer.Register( ipc, pListener, pClientListener, in defaultValue );
			m_FuncHIDV3SetDevInfo.Register( device, pListener, identifier, bSyncCommand, logInterval );
			m_FuncHIDV3GetDevInfo.Register( device, identifier, logInterval );
			m_FuncHIDV3InputDevInfo.Register( device, inputResponse, pValidator, identifier, logInterval, pLogListener );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Unregister( ServiceIPC ipc, HIDV3Device device )
		{
			// The buffer alone takes the ipc and the input service alone takes the device.
			m_FuncClientBuffer.Unregister( ipc );
			m_FuncHIDV3SetDevInfo.Unregister();
			m_FuncHIDV3GetDevInfo.Unregister();
			m_FuncHIDV3InputDevInfo.Unregister( device );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Enable()
		{
			// Only the set and get services are switched; the buffer and the input service are not
			// touched.
			m_FuncHIDV3SetDevInfo.Enable();
			m_FuncHIDV3GetDevInfo.Enable();
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Disable()
		{
			m_FuncHIDV3SetDevInfo.Disable();
			m_FuncHIDV3GetDevInfo.Disable();
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void DirectSet( IntPtr data, int length )
		{
			m_FuncHIDV3SetDevInfo.DirectSet( data, length );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void SubscribeResponse( ExecuteResp<byte> pResp = null )
		{
			m_FuncHIDV3SetDevInfo.SubscribeResponse( pResp );
			m_FuncHIDV3GetDevInfo.SubscribeResponse( pResp );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void UnsubscribeResponse()
		{
			m_FuncHIDV3SetDevInfo.UnsubscribeResponse();
			m_FuncHIDV3GetDevInfo.UnsubscribeResponse();
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Refresh()
		{
			// Refresh is handled by the get service alone.
			m_FuncHIDV3GetDevInfo.Refresh();
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Notify( in _ValueType value )
		{
			// This path goes to FuncServiceN, whose set was bound to the buffer's Set, rather than
			// through FuncLocalWSet.
			m_FuncServiceN.Notify( in value );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Set( in _ValueType value )
		{
			// FuncLocalW's set is bound to FuncLocalWSet in the constructor, so this ends there.
			m_FuncLocalW.Set( in value );
		}

		/// <summary>
		/// Writes the device set service first and the buffer second, so the buffer is updated only
		/// after the device write has been issued.
		/// </summary>
		protected void FuncLocalWSet( in _ValueType value )
		{
			m_FuncHIDV3SetDevInfo.Set( in value );
			m_FuncClientBuffer.Set( in value );
		}
	}
}
