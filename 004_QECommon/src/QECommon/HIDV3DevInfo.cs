/*
 * Wraps small helper objects into client and service base classes for values that are read from or
 * written to an HIDV3Device. Each outer generic class appears twice, once with _ValueType
 * constrained to struct and once to unmanaged, and the two copies are otherwise parallel. Each
 * service constructor builds its helpers and then binds one helper's method as another's callback:
 * a buffer read is answered by the device-info getter, and device input or notifications write
 * into the buffer through its Set. Finalizers undo those bindings. Every other public member only
 * forwards to one or more helpers, and Register and Unregister fan out to the same helpers in the
 * same order.
 */
using System;
using System.Runtime.CompilerServices;

namespace QECommon
{
	/// <summary>
	/// Pairs a client and a service base for one readable value. _ValueType is only constrained to
	/// struct, so the Managed helper variants are used; HIDV3DevInfoRNUnmanaged below mirrors this
	/// member for member.
	/// </summary>
	public class HIDV3DevInfoRNManaged<_ValueType, _Property> where _ValueType : struct
	{
		/// <summary>
		/// The client side holds only a buffer helper and reaches the service through ClientIPC; it
		/// has no device access.
		/// </summary>
		public class BaseClient
		{
			private readonly FuncClientBufferRManaged<_ValueType, _Property>.Client m_FuncClientBufferR;

			/// <summary>
			/// Protected, so only a derived type can build it. It must supply all five message IDs,
			/// which are passed unchanged to the buffer helper.
			/// </summary>
			protected BaseClient(ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID,
				ushort NotifyMsgID)
			{
				m_FuncClientBufferR = new FuncClientBufferRManaged<_ValueType, _Property>.Client(GetMsgID, GetRespMsgID,
					SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
			}

			/// <summary>
			/// Empty finalizer: the client binds nothing in its constructor, so unlike the service
			/// there is nothing to unbind.
			/// </summary>
			~BaseClient()
			{
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public _ValueType Get()
			{
				// Reads whatever the helper currently holds locally, with no ipc argument; GetSync
				// is the variant that goes through ipc.
				return m_FuncClientBufferR.Get();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool GetSync(ClientIPC ipc, ref _ValueType value, uint timeout)
			{
				// The bool comes straight from the helper; value is passed by ref so the helper
				// can fill the caller's variable, and timeout is forwarded unchanged.
				return m_FuncClientBufferR.GetSync(ipc, ref value, timeout);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
			{
				// ipc and listener go to the helper as given; the success flag is the helper's
				// own.
				return m_FuncClientBufferR.Subscribe(ipc, listener);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unsubscribe(ClientIPC ipc)
			{
				m_FuncClientBufferR.Unsubscribe(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UpdateBuffer(in _ValueType value)
			{
				m_FuncClientBufferR.UpdateBuffer(value);
			}
		}

		/// <summary>
		/// The service side owns four helpers that together move values between the device, a
		/// shared buffer and IPC clients.
		/// </summary>
		public class BaseService
		{
			/// <summary>
			/// The buffer that IPC clients read. Its Get is fed by m_FuncHIDV3GetDevInfo, and its
			/// Set is the target of both the input helper and the notifier.
			/// </summary>
			private readonly FuncClientBufferRManaged<_ValueType, _Property>.Service m_FuncClientBufferR;
			/// <summary>
			/// Fetches device info for FeatureID; the constructor binds its Get as the buffer's
			/// getter.
			/// </summary>
			private readonly FuncHIDV3GetDevInfoManaged<_ValueType, _Property>.Service m_FuncHIDV3GetDevInfo;
			/// <summary>
			/// Handles device input for FeatureID and pushes each accepted value through the bound
			/// buffer Set.
			/// </summary>
			private readonly FuncHIDV3InputDevInfoManaged<_ValueType, _Property>.Service m_FuncHIDV3InputDevInfo;
			/// <summary>
			/// Notifier whose Notify reaches the buffer through the Set bound in the constructor.
			/// </summary>
			private readonly FuncServiceN<_ValueType, _Property>.Service m_FuncServiceN;

			protected BaseService(ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID,
				ushort NotifyMsgID, ushort FeatureID)
			{
				m_FuncClientBufferR = new FuncClientBufferRManaged<_ValueType, _Property>.Service(GetMsgID, GetRespMsgID,
					SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
				m_FuncHIDV3GetDevInfo = new FuncHIDV3GetDevInfoManaged<_ValueType, _Property>.Service(FeatureID);
				m_FuncHIDV3InputDevInfo = new FuncHIDV3InputDevInfoManaged<_ValueType, _Property>.Service(FeatureID);
				m_FuncServiceN = new FuncServiceN<_ValueType, _Property>.Service();
				// All helpers are constructed before any Bind call because each binding takes a
				// method group of another helper. Reading the buffer is routed to the device-info
				// getter.
				m_FuncClientBufferR.BindGet(m_FuncHIDV3GetDevInfo.Get);
				// Device input and Notify (next line) are bound to the same buffer Set, so both
				// paths write through one method.
				m_FuncHIDV3InputDevInfo.BindSet(m_FuncClientBufferR.Set);
				m_FuncServiceN.BindSet(m_FuncClientBufferR.Set);
			}


			/// <summary>
			/// Releases the three bindings made in the constructor. This runs on the finalizer
			/// thread when the object is collected, not when Unregister is called.
			/// </summary>
			~BaseService()
			{
				m_FuncClientBufferR.UnbindGet();
				m_FuncHIDV3InputDevInfo.UnbindSet();
				m_FuncServiceN.UnbindSet();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public _ValueType Get()
			{
				// Goes through the buffer helper, whose getter was bound to
				// m_FuncHIDV3GetDevInfo.Get in the constructor.
				return m_FuncClientBufferR.Get();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(ServiceIPC ipc, HIDV3Device device, SetResp<_ValueType>? pListener = null,
				in _ValueType defaultValue = default,
				ushort identifier = 56576, uint logInterval = 0,
				SetResp<_ValueType>? pInputListener = null, Validator<_ValueType>? pValidator = null,
				ILogOutputListener? pLogListener = null)
			{
				// The buffer is registered first, on ipc, with pListener and defaultValue. The
				// getter and the input helper then register on device with the same identifier and
				// logInterval. pInputListener, pValidator and pLogListener go only to the input
				// helper.
				m_FuncClientBufferR.Register(ipc, pListener, defaultValue);
				m_FuncHIDV3GetDevInfo.Register(device, identifier, logInterval);
				m_FuncHIDV3InputDevInfo.Register(device, pInputListener, pValidator,
					identifier, logInterval, pLogListener);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister(ServiceIPC ipc, HIDV3Device device)
			{
				// Unregisters in the same order as Register. The getter's Unregister takes no
				// device; the input helper's takes one.
				m_FuncClientBufferR.Unregister(ipc);
				m_FuncHIDV3GetDevInfo.Unregister();
				m_FuncHIDV3InputDevInfo.Unregister(device);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UpdateBuffer(in _ValueType value)
			{
				// Writes straight into the buffer helper, without going through the notifier or
				// the device.
				m_FuncClientBufferR.UpdateBuffer(value);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Enable()
			{
				// Enable, Disable and Refresh act only on the device-info getter; the buffer and
				// the input helper are not touched.
				m_FuncHIDV3GetDevInfo.Enable();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Disable()
			{
				m_FuncHIDV3GetDevInfo.Disable();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Refresh()
			{
				m_FuncHIDV3GetDevInfo.Refresh();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void SubscribeResponse(ExecuteResp<byte>? pResp = null)
			{
				// pResp, null by default, is passed as-is to the getter as its byte response
				// callback.
				m_FuncHIDV3GetDevInfo.SubscribeResponse(pResp);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UnsubscribeResponse()
			{
				m_FuncHIDV3GetDevInfo.UnsubscribeResponse();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Notify(in _ValueType value)
			{
				// Goes through the notifier, whose bound Set routes the value into
				// m_FuncClientBufferR.
				m_FuncServiceN.Notify(value);
			}
		}
	}

	/// <summary>
	/// Same layout as HIDV3DevInfoRNManaged, but _ValueType must be unmanaged, which admits the
	/// Unmanaged helper variants. FuncServiceN is the same type in both twins.
	/// </summary>
	public class HIDV3DevInfoRNUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
	{
		public class BaseClient
		{
			private readonly FuncClientBufferRUnmanaged<_ValueType, _Property>.Client m_FuncClientBufferR;

			protected BaseClient(ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID,
				ushort NotifyMsgID)
			{
				// Message IDs are passed in the same order as in the Managed client; a derived
				// type must keep that order.
				m_FuncClientBufferR = new FuncClientBufferRUnmanaged<_ValueType, _Property>.Client(GetMsgID, GetRespMsgID,
					SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
			}

			~BaseClient()
			{
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public _ValueType Get()
			{
				return m_FuncClientBufferR.Get();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool GetSync(ClientIPC ipc, ref _ValueType value, uint timeout)
			{
				return m_FuncClientBufferR.GetSync(ipc, ref value, timeout);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool Subscribe(ClientIPC ipc, IPropListened<_Property, _ValueType> listener)
			{
				return m_FuncClientBufferR.Subscribe(ipc, listener);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unsubscribe(ClientIPC ipc)
			{
				m_FuncClientBufferR.Unsubscribe(ipc);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UpdateBuffer(in _ValueType value)
			{
				m_FuncClientBufferR.UpdateBuffer(value);
			}
		}

		public class BaseService
		{
			private readonly FuncClientBufferRUnmanaged<_ValueType, _Property>.Service m_FuncClientBufferR;
			private readonly FuncHIDV3GetDevInfoUnmanaged<_ValueType, _Property>.Service m_FuncHIDV3GetDevInfo;
			private readonly FuncHIDV3InputDevInfoUnmanaged<_ValueType, _Property>.Service m_FuncHIDV3InputDevInfo;
			private readonly FuncServiceN<_ValueType, _Property>.Service m_FuncServiceN;

			protected BaseService(ushort GetMsgID, ushort GetRespMsgID, ushort SubscribeMsgID, ushort UnsubscribeMsgID,
				ushort NotifyMsgID, ushort FeatureID)
			{
				// Built in the same order as the Managed service, so each Bind call below has a
				// constructed target.
				m_FuncClientBufferR = new FuncClientBufferRUnmanaged<_ValueType, _Property>.Service(GetMsgID, GetRespMsgID,
					SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID);
				m_FuncHIDV3GetDevInfo = new FuncHIDV3GetDevInfoUnmanaged<_ValueType, _Property>.Service(FeatureID);
				m_FuncHIDV3InputDevInfo = new FuncHIDV3InputDevInfoUnmanaged<_ValueType, _Property>.Service(FeatureID);
				m_FuncServiceN = new FuncServiceN<_ValueType, _Property>.Service();
				// The bindings match the Managed twin: reads come from the device getter, and
				// input and Notify write into the buffer.
				m_FuncClientBufferR.BindGet(m_FuncHIDV3GetDevInfo.Get);
				m_FuncHIDV3InputDevInfo.BindSet(m_FuncClientBufferR.Set);
				m_FuncServiceN.BindSet(m_FuncClientBufferR.Set);
			}


			/// <summary>
			/// Mirrors the Managed finalizer and undoes exactly the three bindings made above.
			/// </summary>
			~BaseService()
			{
				m_FuncClientBufferR.UnbindGet();
				m_FuncHIDV3InputDevInfo.UnbindSet();
				m_FuncServiceN.UnbindSet();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public _ValueType Get()
			{
				return m_FuncClientBufferR.Get();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(ServiceIPC ipc, HIDV3Device device, SetResp<_ValueType>? pListener = null,
				in _ValueType defaultValue = default,
				ushort identifier = 56576, uint logInterval = 0,
				SetResp<_ValueType>? pInputListener = null, Validator<_ValueType>? pValidator = null,
				ILogOutputListener? pLogListener = null)
			{
				// Argument routing matches the Managed Register: the buffer on ipc first, then
				// both device helpers with a shared identifier and logInterval.
				m_FuncClientBufferR.Register(ipc, pListener, defaultValue);
				m_FuncHIDV3GetDevInfo.Register(device, identifier, logInterval);
				m_FuncHIDV3InputDevInfo.Register(device, pInputListener, pValidator,
					identifier, logInterval, pLogListener);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister(ServiceIPC ipc, HIDV3Device device)
			{
				// Same teardown order as Register; only the input helper needs device here.
				m_FuncClientBufferR.Unregister(ipc);
				m_FuncHIDV3GetDevInfo.Unregister();
				m_FuncHIDV3InputDevInfo.Unregister(device);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UpdateBuffer(in _ValueType value)
			{
				m_FuncClientBufferR.UpdateBuffer(value);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Enable()
			{
				// As in the Managed twin, Enable, Disable and Refresh reach only the getter.
				m_FuncHIDV3GetDevInfo.Enable();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Disable()
			{
				m_FuncHIDV3GetDevInfo.Disable();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Refresh()
			{
				m_FuncHIDV3GetDevInfo.Refresh();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void SubscribeResponse(ExecuteResp<byte>? pResp = null)
			{
				m_FuncHIDV3GetDevInfo.SubscribeResponse(pResp);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UnsubscribeResponse()
			{
				m_FuncHIDV3GetDevInfo.UnsubscribeResponse();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Notify(in _ValueType value)
			{
				// The value reaches the buffer through the notifier's bound Set.
				m_FuncServiceN.Notify(value);
			}
		}
	}

	/// <summary>
	/// A service-only variant with no IPC and no buffer. A local command object is bound to a
	/// device-info command helper, and an input helper sits alongside it; both device helpers share
	/// FeatureID.
	/// </summary>
	public class HIDV3DevInfoLocalRNManaged<_ValueType, _Property> where _ValueType : struct
	{
		public class BaseService
		{
			/// <summary>
			/// The local entry point whose Execute is bound to m_FuncHIDV3DevInfoCommand.Execute.
			/// </summary>
			private readonly FuncLocalC<_Property>.Local m_FuncLocalC;
			/// <summary>
			/// Built from CommandID and FeatureID; Enable, Disable and the response subscription
			/// act on it.
			/// </summary>
			private readonly FuncHIDV3DevInfoCommand<_Property>.Service m_FuncHIDV3DevInfoCommand;
			/// <summary>
			/// Input helper for FeatureID. Nothing is bound to it here, so its input goes only to
			/// the listener, validator and log listener given in Register.
			/// </summary>
			private readonly FuncHIDV3InputDevInfoManaged<_ValueType, _Property>.Service m_FuncHIDV3InputDevInfo;

			protected BaseService(ushort CommandID, ushort FeatureID)
			{
				m_FuncLocalC = new FuncLocalC<_Property>.Local();
				m_FuncHIDV3DevInfoCommand =
					new FuncHIDV3DevInfoCommand<_Property>.Service(CommandID, FeatureID);
				m_FuncHIDV3InputDevInfo = new FuncHIDV3InputDevInfoManaged<_ValueType, _Property>.Service(FeatureID);
				// The only binding in this class: calling Execute on the local object runs the
				// command helper's Execute.
				m_FuncLocalC.BindExecute(m_FuncHIDV3DevInfoCommand.Execute);
			}

			~BaseService()
			{
				// Undoes the single binding made in the constructor.
				m_FuncLocalC.UnbindExecute();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Execute()
			{
				// Runs the command through the local object rather than calling
				// m_FuncHIDV3DevInfoCommand directly, so the bound route is used.
				m_FuncLocalC.Execute();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Enable()
			{
				// Enable and Disable affect only the command helper, not the input helper.
				m_FuncHIDV3DevInfoCommand.Enable();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Disable()
			{
				m_FuncHIDV3DevInfoCommand.Disable();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(HIDV3Device device,
				ushort identifier = 56576, uint logInterval = 0,
				SetResp<_ValueType>? pInputListener = null, Validator<_ValueType>? pValidator = null,
				ILogOutputListener? pLogListener = null)
			{
				// The command helper and the input helper register on the same device with the
				// same identifier, default 56576, and logInterval; the callbacks go only to the
				// input helper.
				m_FuncHIDV3DevInfoCommand.Register(device, identifier, logInterval);
				m_FuncHIDV3InputDevInfo.Register(device, pInputListener, pValidator, identifier, logInterval,
					pLogListener);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister(HIDV3Device device)
			{
				// Unregisters in the same order as Register; only the input helper takes device.
				m_FuncHIDV3DevInfoCommand.Unregister();
				m_FuncHIDV3InputDevInfo.Unregister(device);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void SubscribeResponse(ExecuteResp<byte>? pResp = null)
			{
				// pResp receives the command helper's byte responses; null is the default.
				m_FuncHIDV3DevInfoCommand.SubscribeResponse(pResp);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UnsubscribeResponse()
			{
				m_FuncHIDV3DevInfoCommand.UnsubscribeResponse();
			}
		}
	}

	/// <summary>
	/// Unmanaged twin of HIDV3DevInfoLocalRNManaged; only the input helper type differs, and the
	/// command and local helpers are shared types.
	/// </summary>
	public class HIDV3DevInfoLocalRNUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
	{
		public class BaseService
		{
			private readonly FuncLocalC<_Property>.Local m_FuncLocalC;
			private readonly FuncHIDV3DevInfoCommand<_Property>.Service m_FuncHIDV3DevInfoCommand;
			private readonly FuncHIDV3InputDevInfoUnmanaged<_ValueType, _Property>.Service m_FuncHIDV3InputDevInfo;

			protected BaseService(ushort CommandID, ushort FeatureID)
			{
				m_FuncLocalC = new FuncLocalC<_Property>.Local();
				m_FuncHIDV3DevInfoCommand =
					new FuncHIDV3DevInfoCommand<_Property>.Service(CommandID, FeatureID);
				m_FuncHIDV3InputDevInfo = new FuncHIDV3InputDevInfoUnmanaged<_ValueType, _Property>.Service(FeatureID);
				// Same single binding as the Managed twin: the local Execute runs the command
				// helper's Execute.
				m_FuncLocalC.BindExecute(m_FuncHIDV3DevInfoCommand.Execute);
			}

			~BaseService()
			{
				m_FuncLocalC.UnbindExecute();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Execute()
			{
				// Dispatches through the local object to the bound command Execute.
				m_FuncLocalC.Execute();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Enable()
			{
				m_FuncHIDV3DevInfoCommand.Enable();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Disable()
			{
				m_FuncHIDV3DevInfoCommand.Disable();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(HIDV3Device device,
				ushort identifier = 56576, uint logInterval = 0,
				SetResp<_ValueType>? pInputListener = null, Validator<_ValueType>? pValidator = null,
				ILogOutputListener? pLogListener = null)
			{
				// Registration order and argument routing match
				// HIDV3DevInfoLocalRNManaged.Register.
				m_FuncHIDV3DevInfoCommand.Register(device, identifier, logInterval);
				m_FuncHIDV3InputDevInfo.Register(device, pInputListener, pValidator, identifier, logInterval,
					pLogListener);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister(HIDV3Device device)
			{
				m_FuncHIDV3DevInfoCommand.Unregister();
				m_FuncHIDV3InputDevInfo.Unregister(device);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void SubscribeResponse(ExecuteResp<byte>? pResp = null)
			{
				m_FuncHIDV3DevInfoCommand.SubscribeResponse(pResp);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UnsubscribeResponse()
			{
				m_FuncHIDV3DevInfoCommand.UnsubscribeResponse();
			}
		}
	}

	/// <summary>
	/// The write-side pair. The client sends values with SetMsgID, and the service forwards each
	/// received value to a device setter for FeatureID.
	/// </summary>
	public class HIDV3DevInfoWManaged<_ValueType, _Property> where _ValueType : struct
	{
		/// <summary>
		/// Holds only a write helper; it keeps no buffer and has no read methods.
		/// </summary>
		public class BaseClient
		{
			private readonly FuncClientWManaged<_ValueType, _Property>.Client m_FuncClientW;

			protected BaseClient(ushort SetMsgID)
			{
				m_FuncClientW = new FuncClientWManaged<_ValueType, _Property>.Client(SetMsgID);
			}

			~BaseClient()
			{
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Set(ClientIPC ipc, in _ValueType value)
			{
				// Sends value over ipc through the write helper. It returns nothing, so no result
				// reaches the caller from here.
				m_FuncClientW.Set(ipc, value);
			}
		}

		/// <summary>
		/// Links a write helper for IPC with a device setter.
		/// </summary>
		public class BaseService
		{
			private readonly FuncClientWManaged<_ValueType, _Property>.Service m_FuncClientW;
			private readonly FuncHIDV3SetDevInfoManaged<_ValueType, _Property>.Service m_FuncHIDV3SetDevInfo;

			protected BaseService(ushort SetMsgID, ushort FeatureID)
			{
				m_FuncClientW = new FuncClientWManaged<_ValueType, _Property>.Service(SetMsgID);
				m_FuncHIDV3SetDevInfo = new FuncHIDV3SetDevInfoManaged<_ValueType, _Property>.Service(FeatureID);
				// Values that arrive at m_FuncClientW, whether from IPC or from Set below, are
				// handed to the device setter.
				m_FuncClientW.BindSet(m_FuncHIDV3SetDevInfo.Set);
			}

			~BaseService()
			{
				// Releases the one binding made in the constructor.
				m_FuncClientW.UnbindSet();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Set(in _ValueType value)
			{
				// A local write takes the same bound path to the device setter as a client write.
				m_FuncClientW.Set(value);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(ServiceIPC ipc, HIDV3Device device, SetResp<_ValueType>? pListener = null,
				ushort identifier = 56576, bool bSyncCommand = false,
				uint logInterval = 0)
			{
				// Registers on ipc first, then on device. bSyncCommand, identifier and logInterval
				// go only to the device setter.
				m_FuncClientW.Register(ipc);
				m_FuncHIDV3SetDevInfo.Register(device, pListener, identifier, bSyncCommand, logInterval);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister(ServiceIPC ipc)
			{
				// Unlike the read service, Unregister takes no device, since the setter's
				// Unregister takes none.
				m_FuncClientW.Unregister(ipc);
				m_FuncHIDV3SetDevInfo.Unregister();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Enable()
			{
				// Enable and Disable act only on the device setter.
				m_FuncHIDV3SetDevInfo.Enable();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Disable()
			{
				m_FuncHIDV3SetDevInfo.Disable();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void DirectSet(nint data, int length)
			{
				// Skips the typed value and the IPC path and hands the raw pointer and byte length
				// straight to the device setter.
				m_FuncHIDV3SetDevInfo.DirectSet(data, length);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void SubscribeResponse(ExecuteResp<byte>? pResp = null)
			{
				m_FuncHIDV3SetDevInfo.SubscribeResponse(pResp);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UnsubscribeResponse()
			{
				m_FuncHIDV3SetDevInfo.UnsubscribeResponse();
			}
		}
	}

	/// <summary>
	/// Unmanaged twin of HIDV3DevInfoWManaged, using the Unmanaged write and setter helpers.
	/// </summary>
	public class HIDV3DevInfoWUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
	{
		public class BaseClient
		{
			private readonly FuncClientWUnmanaged<_ValueType, _Property>.Client m_FuncClientW;

			protected BaseClient(ushort SetMsgID)
			{
				m_FuncClientW = new FuncClientWUnmanaged<_ValueType, _Property>.Client(SetMsgID);
			}

			~BaseClient()
			{
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Set(ClientIPC ipc, in _ValueType value)
			{
				m_FuncClientW.Set(ipc, value);
			}
		}

		public class BaseService
		{
			private readonly FuncClientWUnmanaged<_ValueType, _Property>.Service m_FuncClientW;
			private readonly FuncHIDV3SetDevInfoUnmanaged<_ValueType, _Property>.Service m_FuncHIDV3SetDevInfo;

			protected BaseService(ushort SetMsgID, ushort FeatureID)
			{
				m_FuncClientW = new FuncClientWUnmanaged<_ValueType, _Property>.Service(SetMsgID);
				m_FuncHIDV3SetDevInfo = new FuncHIDV3SetDevInfoUnmanaged<_ValueType, _Property>.Service(FeatureID);
				// Same wiring as the Managed service: client writes go to the device setter.
				m_FuncClientW.BindSet(m_FuncHIDV3SetDevInfo.Set);
			}

			~BaseService()
			{
				m_FuncClientW.UnbindSet();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Set(in _ValueType value)
			{
				// Follows the same bound path as an incoming client write.
				m_FuncClientW.Set(value);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(ServiceIPC ipc, HIDV3Device device, SetResp<_ValueType>? pListener = null,
				ushort identifier = 56576, bool bSyncCommand = false,
				uint logInterval = 0)
			{
				// ipc is registered first, then the device setter with its options, as in the
				// Managed twin.
				m_FuncClientW.Register(ipc);
				m_FuncHIDV3SetDevInfo.Register(device, pListener, identifier, bSyncCommand, logInterval);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister(ServiceIPC ipc)
			{
				m_FuncClientW.Unregister(ipc);
				m_FuncHIDV3SetDevInfo.Unregister();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Enable()
			{
				m_FuncHIDV3SetDevInfo.Enable();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Disable()
			{
				m_FuncHIDV3SetDevInfo.Disable();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void DirectSet(nint data, int length)
			{
				// Raw pointer and length go straight to the device setter, bypassing
				// m_FuncClientW.
				m_FuncHIDV3SetDevInfo.DirectSet(data, length);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void SubscribeResponse(ExecuteResp<byte>? pResp = null)
			{
				m_FuncHIDV3SetDevInfo.SubscribeResponse(pResp);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UnsubscribeResponse()
			{
				m_FuncHIDV3SetDevInfo.UnsubscribeResponse();
			}
		}
	}

	/// <summary>
	/// A write service with no IPC. A local writer is bound to the device setter, so Set here ends
	/// in the same device Set as the W service's client path.
	/// </summary>
	public class HIDV3DevInfoLocalWManaged<_ValueType, _Property> where _ValueType : struct
	{
		public class BaseService
		{
			/// <summary>
			/// The device setter for FeatureID. It is the target of m_FuncLocalW and also serves
			/// DirectSet directly.
			/// </summary>
			private readonly FuncHIDV3SetDevInfoManaged<_ValueType, _Property>.Service m_FuncHIDV3SetDevInfo;
			/// <summary>
			/// Local writer; its Set is bound to the device setter in the constructor.
			/// </summary>
			private readonly FuncLocalW<_ValueType, _Property>.Local m_FuncLocalW;

			protected BaseService(ushort FeatureID)
			{
				m_FuncHIDV3SetDevInfo = new FuncHIDV3SetDevInfoManaged<_ValueType, _Property>.Service(FeatureID);
				m_FuncLocalW = new FuncLocalW<_ValueType, _Property>.Local();
				// The setter is constructed before the local writer binds to its Set.
				m_FuncLocalW.BindSet(m_FuncHIDV3SetDevInfo.Set);
			}

			~BaseService()
			{
				// Undoes the single binding made in the constructor.
				m_FuncLocalW.UnbindSet();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Enable()
			{
				m_FuncHIDV3SetDevInfo.Enable();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Disable()
			{
				m_FuncHIDV3SetDevInfo.Disable();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Register(HIDV3Device device, SetResp<_ValueType>? pListener = null,
				ushort identifier = 56576, bool bSyncCommand = false,
				uint logInterval = 0)
			{
				// Only the device setter registers; the local writer needs no registration because
				// its binding is made in the constructor.
				m_FuncHIDV3SetDevInfo.Register(device, pListener, identifier, bSyncCommand, logInterval);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void DirectSet(nint data, int length)
			{
				// Writes raw bytes to the device setter without passing through m_FuncLocalW.
				m_FuncHIDV3SetDevInfo.DirectSet(data, length);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Unregister()
			{
				// Takes no arguments because this class registers no ipc and the setter's
				// Unregister needs no device.
				m_FuncHIDV3SetDevInfo.Unregister();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void SubscribeResponse(ExecuteResp<byte>? pResp = null)
			{
				// pResp receives the setter's byte responses; null is the default.
				m_FuncHIDV3SetDevInfo.SubscribeResponse(pResp);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void UnsubscribeResponse()
			{
				m_FuncHIDV3SetDevInfo.UnsubscribeResponse();
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Set(in _ValueType value)
			{
				// Routed through the local writer, which calls the bound device setter's Set.
				m_FuncLocalW.Set(value);
			}
		}
	}
}
