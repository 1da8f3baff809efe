/*
 * Exposes write, command and input handling for an unmanaged value through one service object that
 * owns a set service, a command service and an input service. At construction FuncLocalC is bound
 * to the command service's Execute and FuncLocalW to the set service's Set, so the public Execute
 * and Set reach the device only through those local objects. Registration fans out to all three
 * services, but enabling and response subscription involve only the set and command services. The
 * finalizer unbinds the two local objects.
 */
using System.Runtime.CompilerServices;


namespace QECommon;

public class HIDV3DevInfoLocalRWNUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
{
	public class BaseService
	{
		private readonly FuncHIDV3SetDevInfoUnmanaged<_ValueType, _Property>.Service m_FuncHIDV3SetDevInfo;
		private readonly FuncHIDV3DevInfoCommand<_Property>.Service m_FuncHIDV3DevInfoCommand;
		private readonly FuncHIDV3InputDevInfoUnmanaged<_ValueType, _Property>.Service m_FuncHIDV3InputDevInfo;
		private readonly FuncLocalC<_Property>.Local m_FuncLocalC;
		private readonly FuncLocalW<_ValueType, _Property>.Local m_FuncLocalW;

		/// <summary>
		/// CommandID is used only by the command service and is passed ahead of FeatureID;
		/// FeatureID alone configures the set and input services.
		/// </summary>
		protected BaseService( ushort FeatureID, ushort CommandID )
		{
			m_FuncHIDV3SetDevInfo = new FuncHIDV3SetDevInfoUnmanaged<_ValueType, _Property>.Service( FeatureID );
			m_FuncHIDV3DevInfoCommand = new FuncHIDV3DevInfoCommand<_Property>.Service( CommandID, FeatureID );
			m_FuncHIDV3InputDevInfo = new FuncHIDV3InputDevInfoUnmanaged<_ValueType, _Property>.Service( FeatureID );
			m_FuncLocalC = new FuncLocalC<_Property>.Local();
			m_FuncLocalW = new FuncLocalW<_ValueType, _Property>.Local();
			m_FuncLocalC.BindExecute( m_FuncHIDV3DevInfoCommand.Execute );
			m_FuncLocalW.BindSet( m_FuncHIDV3SetDevInfo.Set );
		}

		~BaseService()
		{
			m_FuncLocalC.UnbindExecute();
			m_FuncLocalW.UnbindSet();
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Enable()
		{
			m_FuncHIDV3SetDevInfo.Enable();
			m_FuncHIDV3DevInfoCommand.Enable();
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Disable()
		{
			m_FuncHIDV3SetDevInfo.Disable();
			m_FuncHIDV3DevInfoCommand.Disable();
		}

		/// <summary>
		/// The set service gets pListener and bSyncCommand, the input service gets pInputListener,
		/// pValidator and pLogListener, and identifier and logInterval go to every service.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Register( HIDV3Device device, SetResp<_ValueType> pListener = null , ushort identifier = 56576, bool bSyncCommand = false, uint logInterval = 0, SetResp<_ValueType> pInputListener = null, Validator<_ValueType> pValidator = null, ILogOutputListener pLogListener = null )
		{
			m_FuncHIDV3SetDevInfo.Register( device, pListener, identifier, bSyncCommand, logInterval );
			m_FuncHIDV3DevInfoCommand.Register( device, identifier, logInterval );
			m_FuncHIDV3InputDevInfo.Register( device, pInputListener, pValidator, identifier, logInterval, pLogListener );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void DirectSet( IntPtr data, int length)
		{
			m_FuncHIDV3SetDevInfo.DirectSet( data, length );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Unregister( HIDV3Device device )
		{
			m_FuncHIDV3SetDevInfo.Unregister();
			m_FuncHIDV3DevInfoCommand.Unregister();
			m_FuncHIDV3InputDevInfo.Unregister( device );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void SubscribeResponse( ExecuteResp<byte> pResp = null )
		{
			m_FuncHIDV3SetDevInfo.SubscribeResponse( pResp );
			m_FuncHIDV3DevInfoCommand.SubscribeResponse( pResp );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void UnsubscribeResponse()
		{
			m_FuncHIDV3SetDevInfo.UnsubscribeResponse();
			m_FuncHIDV3DevInfoCommand.UnsubscribeResponse();
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Execute()
		{
			m_FuncLocalC.Execute();
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void Set( in _ValueType value )
		{
			m_FuncLocalW.Set( in value );
		}
	}
}
