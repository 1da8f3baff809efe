/*
 * Generic adapter classes, each joining one or more property services to a client IPC channel, a
 * stored profile, a HID device of version 1, 2 or 3, or several of these, behind the common
 * IFeature or IHIDFeature calls. Each constructor stores the endpoints and creates its own
 * property service objects through the new() constraint, and Register wires change callbacks into
 * them. When one endpoint reports a change, the handler forwards the value to the other endpoints
 * and to an optional listener delegate. Callers construct, then Register, then use OnHIDOpened,
 * OnHIDClosed and Refresh while registered, and finally Unregister. Every Register here returns
 * true unconditionally.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QECommon;
using QECommon.Feature;
using FeatureRoute;
using static FeatureRoute.FRBSControlFeature;

namespace QEService.Feature
{
    /// <summary>
    /// Has no access modifier, so it is internal; it holds no state of its own and only groups the
    /// nested generic templates, which callers name as FeatureTemplate.X&lt;...&gt;.
    /// </summary>
    class FeatureTemplate
    {
        /// <summary>
        /// Makes a command property act as a feature: once registered, the property service calls
        /// back through ICommandListened, and that call runs the stored listener. The new()
        /// constraint on _PropertyService is what lets the constructor create the service itself.
        /// </summary>
        public class CommandService<_Property, _PropertyService> : IFeature, ICommandListened<_Property>
            where _Property : CommandProp<_Property>
            where _PropertyService : CommandProp<_Property>.BaseService, new()
        {
            /// <summary>
            /// Created once per template instance and readonly, so Register and Unregister always
            /// act on the same service object.
            /// </summary>
            readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            ExecuteResp m_Listener;

            /// <summary>
            /// Nothing is registered here. The listener must be non-null, because OnExecute invokes
            /// it without a null check and a null delegate call throws NullReferenceException.
            /// </summary>
            public CommandService(ServiceIPC ipc, ExecuteResp listener)
            {
                m_IPC = ipc;
                m_Listener = listener;
                m_PropertyService = new _PropertyService();
            }

            /// <summary>
            /// Passes this as the command listener, which is how the property service reaches the
            /// explicit OnExecute below; virtual so derived features can add steps around it.
            /// </summary>
            public virtual bool Register()
            {
                m_PropertyService.Register(m_IPC, this);
                return true;
            }

            public virtual void Unregister()
            {
                m_PropertyService.Unregister(m_IPC);
            }

            /// <summary>
            /// Explicit interface implementation keeps OnExecute off the class's public surface; it
            /// can only be called through the ICommandListened reference handed over in Register.
            /// </summary>
            void ICommandListened<_Property>.OnExecute()
            {
                m_Listener();
            }
        }

        // Readonly Unmanaged
        public class ReadUnmanagedService<_ValueType, _Property, _PropertyService> : IFeature
         where _ValueType : unmanaged
         where _Property : ClientBufferRPropUnmanaged<_ValueType, _Property>
         where _PropertyService : ClientBufferRPropUnmanaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// Read-only toward clients: Register passes null where a change callback would go, so
            /// values move only outward, through Notify. Protected so derived classes can use the
            /// service directly.
            /// </summary>
            protected readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            _ValueType m_Default;

            /// <summary>
            /// The default argument gives default(_ValueType) when the caller omits it; the value
            /// is kept in m_Default until Register uses it as the initial value.
            /// </summary>
            public ReadUnmanagedService(ServiceIPC ipc, _ValueType defaultValue = default)
            {
                m_IPC = ipc;
                m_Default = defaultValue;
                m_PropertyService = new _PropertyService();
            }

            public bool Register()
            {
                // The initial value is passed with in, a readonly reference to the m_Default field
                // rather than a copy of it.
                m_PropertyService.Register(m_IPC, null, in m_Default);
                return true;
            }

            public void Unregister()
            {
                m_PropertyService.Unregister(m_IPC);
            }

            /// <summary>
            /// The only way a new value reaches clients in this class: the owner calls it whenever
            /// the source changes, and the value goes through by readonly reference.
            /// </summary>
            public void Notify(in _ValueType value)
            {
                m_PropertyService.Notify(in value);
            }
        }

        // Readonly Managed
        public class ReadManagedService<_ValueType, _Property, _PropertyService> : IFeature
          where _ValueType : struct
          where _Property : ClientBufferRPropManaged<_ValueType, _Property>
          where _PropertyService : ClientBufferRPropManaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// Same shape as the unmanaged read-only template, but _ValueType is only constrained
            /// to struct, so values may carry reference-type fields; it pairs with the managed
            /// client buffer property.
            /// </summary>
            readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            _ValueType m_Default;

            public ReadManagedService(ServiceIPC ipc, _ValueType defaultValue = default)
            {
                m_IPC = ipc;
                m_Default = defaultValue;
                m_PropertyService = new _PropertyService();
            }

            public bool Register()
            {
                m_PropertyService.Register(m_IPC, null, in m_Default);
                return true;
            }

            public void Unregister()
            {
                m_PropertyService.Unregister(m_IPC);
            }

            public void Notify(in _ValueType value)
            {
                m_PropertyService.Notify(in value);
            }
        }

        // R/W Unmanaged
        public class ReadWriteUmanagedService<_ValueType, _ProfileProperty, _Property, _PropertyService> : IFeature
          where _ValueType : unmanaged
          where _ProfileProperty : ProfileProperty<_ValueType>, new()
          where _Property : ClientBufferPropUnmanaged<_ValueType, _Property>
          where _PropertyService : ClientBufferPropUnmanaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// Two-way bridge between a stored profile value and a client-facing IPC property:
            /// profile changes are published with Notify, and client writes are stored with the
            /// profile's Set. There is no device in this path.
            /// </summary>
            readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            _ValueType m_Default;
            readonly _ProfileProperty m_ProfileProperty;
            IProfile m_Profile;

            /// <summary>
            /// One default serves both sides: the profile property and the IPC property are both
            /// registered with m_Default.
            /// </summary>
            public ReadWriteUmanagedService(ServiceIPC ipc, IProfile profile, _ValueType defaultValue = default)
            {
                m_IPC = ipc;
                m_Profile = profile;
                m_Default = defaultValue;
                m_PropertyService = new _PropertyService();
                m_ProfileProperty = new _ProfileProperty();
            }

            public bool Register()
            {
                // The profile property is registered first, so by the time the IPC side is wired
                // with OnIPCPropertyChanged, the profile property that handler writes to is
                // already registered.
                m_ProfileProperty.Register(m_Profile, m_Default, OnProfilePropertyChanged);
                m_PropertyService.Register(m_IPC, null, OnIPCPropertyChanged, in m_Default);
                return true;
            }

            public void Unregister()
            {
                // Teardown runs in reverse of Register: the IPC side, which feeds Set calls into
                // the profile property, is detached before the profile property itself.
                m_PropertyService.Unregister(m_IPC);
                m_ProfileProperty.Unregister();
            }

            /// <summary>
            /// Reads the profile's current value at this moment and publishes it to clients;
            /// Register itself never pushes the stored value.
            /// </summary>
            public void OnProfileStarted()
            {
                m_PropertyService.Notify(m_ProfileProperty.Get());
            }

            /// <summary>
            /// Profile to clients. Overriding without calling base stops the profile from reaching
            /// the IPC side.
            /// </summary>
            protected virtual void OnProfilePropertyChanged(in _ValueType value)
            {
                m_PropertyService.Notify(in value);
            }

            /// <summary>
            /// Clients to profile. Overriding without calling base means client writes are no
            /// longer stored.
            /// </summary>
            protected virtual void OnIPCPropertyChanged(in _ValueType value)
            {
                m_ProfileProperty.Set(in value);
            }
        }

        /// <summary>
        /// Same wiring as ReadWriteUmanagedService, for struct values that may hold references,
        /// paired with the managed client buffer and profile property types.
        /// </summary>
        public class ReadWriteManagedService<_ValueType, _ProfileProperty, _Property, _PropertyService> : IFeature
          where _ValueType : struct
          where _ProfileProperty : ProfileProperty<_ValueType>, new()
          where _Property : ClientBufferPropManaged<_ValueType, _Property>
          where _PropertyService : ClientBufferPropManaged<_ValueType, _Property>.BaseService, new()
        {
            readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            _ValueType m_Default;
            readonly _ProfileProperty m_ProfileProperty;
            IProfile m_Profile;

            public ReadWriteManagedService(ServiceIPC ipc, IProfile profile, _ValueType defaultValue = default)
            {
                m_IPC = ipc;
                m_Profile = profile;
                m_Default = defaultValue;
                m_PropertyService = new _PropertyService();
                m_ProfileProperty = new _ProfileProperty();
            }

            public bool Register()
            {
                // As in the unmanaged variant, the profile property is registered before the IPC
                // handler that writes into it.
                m_ProfileProperty.Register(m_Profile, m_Default, OnProfilePropertyChanged);
                m_PropertyService.Register(m_IPC, null, OnIPCPropertyChanged, in m_Default);
                return true;
            }

            public void Unregister()
            {
                m_PropertyService.Unregister(m_IPC);
                m_ProfileProperty.Unregister();
            }

            public void OnProfileStarted()
            {
                // Seeds clients with the stored profile value when a profile starts.
                m_PropertyService.Notify(m_ProfileProperty.Get());
            }

            protected virtual void OnProfilePropertyChanged(in _ValueType value)
            {
                m_PropertyService.Notify(in value);
            }

            protected virtual void OnIPCPropertyChanged(in _ValueType value)
            {
                m_ProfileProperty.Set(in value);
            }
        }

        // R/W Unmanaged List
        public class ReadWriteUnmanagedListService<_ValueType, _ProfileProperty, _Property, _PropertyService> : IFeature
            where _ValueType : unmanaged
            where _ProfileProperty : ProfileProperty<_ValueType[]>, new()
            where _Property : ClientBufferListPropUnmanaged<_ValueType, _Property>
            where _PropertyService : ClientBufferListPropUnmanaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// Profile-to-IPC bridge for arrays: the profile property stores _ValueType[] and the
            /// list IPC property carries the same array, one element type of unmanaged values.
            /// </summary>
            readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            _ValueType[] m_pDefaultValue;
            readonly _ProfileProperty m_ProfileProperty;
            IProfile m_Profile;

            /// <summary>
            /// pDefaultValue may be null. The array reference is stored, not copied, so any change
            /// the caller makes to its elements before Register is seen at Register.
            /// </summary>
            public ReadWriteUnmanagedListService(ServiceIPC ipc, IProfile profile, _ValueType[] pDefaultValue)
            {
                m_IPC = ipc;
                m_Profile = profile;
                m_pDefaultValue = pDefaultValue;
                m_PropertyService = new _PropertyService();
                m_ProfileProperty = new _ProfileProperty();
            }

            public bool Register()
            {
                // A null default is replaced with Array.Empty<_ValueType>(): passing null
                // registers a zero-length array, so this call never hands the profile a null
                // default.
                m_ProfileProperty.Register(m_Profile, m_pDefaultValue ?? Array.Empty<_ValueType>(), OnProfilePropertyChanged);
                // Unlike the scalar templates, the list IPC service is registered without an
                // initial value.
                m_PropertyService.Register(m_IPC, null, OnIPCPropertyChanged);
                return true;
            }

            public void Unregister()
            {
                m_PropertyService.Unregister(m_IPC);
                m_ProfileProperty.Unregister();
            }

            public void OnProfileStarted()
            {
                // The array returned by the profile is passed on as is, with no copy made here.
                m_PropertyService.Notify(m_ProfileProperty.Get());
            }

            /// <summary>
            /// in on an array parameter only fixes the reference; the callee can still change
            /// elements of the array it receives.
            /// </summary>
            protected virtual void OnProfilePropertyChanged(in _ValueType[] value)
            {
                m_PropertyService.Notify(in value);
            }

            /// <summary>
            /// Client writes replace the stored profile array through Set.
            /// </summary>
            protected virtual void OnIPCPropertyChanged(in _ValueType[] value)
            {
                m_ProfileProperty.Set(in value);
            }
        }

        // R/W Managed List
        public class ReadWriteManagedListService<_ValueType, _ProfileProperty, _Property, _PropertyService> : IFeature
            where _ValueType : struct
            where _ProfileProperty : ProfileProperty<_ValueType[]>, new()
            where _Property : ClientBufferListPropManaged<_ValueType, _Property>
            where _PropertyService : ClientBufferListPropManaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// Same array bridge as the unmanaged list template, for struct elements that may carry
            /// references.
            /// </summary>
            readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            _ValueType[] m_pDefaultValue;
            readonly _ProfileProperty m_ProfileProperty;
            IProfile m_Profile;

            public ReadWriteManagedListService(ServiceIPC ipc, IProfile profile, _ValueType[] pDefaultValue)
            {
                m_IPC = ipc;
                m_Profile = profile;
                m_pDefaultValue = pDefaultValue;
                m_PropertyService = new _PropertyService();
                m_ProfileProperty = new _ProfileProperty();
            }

            public bool Register()
            {
                // Null defaults become an empty array here as well, so the profile side always
                // starts with a non-null array.
                m_ProfileProperty.Register(m_Profile, m_pDefaultValue ?? Array.Empty<_ValueType>(), OnProfilePropertyChanged);
                m_PropertyService.Register(m_IPC, null, OnIPCPropertyChanged);
                return true;
            }

            public void Unregister()
            {
                m_PropertyService.Unregister(m_IPC);
                m_ProfileProperty.Unregister();
            }

            public void OnProfileStarted()
            {
                m_PropertyService.Notify(m_ProfileProperty.Get());
            }

            protected virtual void OnProfilePropertyChanged(in _ValueType[] value)
            {
                m_PropertyService.Notify(in value);
            }

            protected virtual void OnIPCPropertyChanged(in _ValueType[] value)
            {
                m_ProfileProperty.Set(in value);
            }
        }

        // Command
        public class HIDV1CommandParameterService<_ValueType, _Property, _PropertyService> : IHIDFeature
                          where _ValueType : unmanaged
                          where _Property : HIDV1CPUnmanaged<_ValueType, _Property>
                          where _PropertyService : HIDV1CPUnmanaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// Binds a HIDV1 command-with-parameter property to IPC and the device; the optional
            /// listener receives the command's parameter value through Bind.
            /// </summary>
            readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            HIDV1Device m_HID;
            ExecuteResp<_ValueType> m_pListener;

            /// <summary>
            /// The listener defaults to null, and in that case Bind and Unbind are skipped
            /// entirely.
            /// </summary>
            public HIDV1CommandParameterService(ServiceIPC ipc, HIDV1Device hid, ExecuteResp<_ValueType> pListener = null)
            {
                m_IPC = ipc;
                m_HID = hid;
                m_pListener = pListener;
                m_PropertyService = new _PropertyService();
            }

            public virtual bool Register()
            {
                // Bind runs before Register, so the listener is already attached when the property
                // service goes live.
                if (m_pListener != null)
                    m_PropertyService.Bind(m_pListener);

                // The third argument is null; the listener is attached only through Bind above.
                m_PropertyService.Register(m_IPC, m_HID, null);
                return true;
            }

            public virtual void Unregister()
            {
                // Unregister first, then Unbind, the mirror of Register's order; the same null
                // check keeps the two calls symmetric.
                m_PropertyService.Unregister(m_IPC);

                if (m_pListener != null)
                    m_PropertyService.Unbind();
            }

            /// <summary>
            /// Device availability gates the property: enabled on open, disabled on close. It
            /// always reports success.
            /// </summary>
            public bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            /// <summary>
            /// Empty: this command has no readable state to pull from the device.
            /// </summary>
            public void Refresh()
            {
            }
        }

        // Write-only HIDV1
        public class WriteOnlyHIDV1Service<_ValueType, _Property, _PropertyService> : IHIDFeature
          where _ValueType : unmanaged
          where _Property : HIDV1OperatorWUnmanaged<_ValueType, _Property>
          where _PropertyService : HIDV1OperatorWUnmanaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// Write-only HIDV1 bridge: clients write through IPC to the device, and nothing is
            /// read back, so Refresh is empty and no listener exists.
            /// </summary>
            readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            HIDV1Device m_HID;

            public WriteOnlyHIDV1Service(ServiceIPC ipc, HIDV1Device hid)
            {
                m_IPC = ipc;
                m_HID = hid;
                m_PropertyService = new _PropertyService();
            }

            public virtual bool Register()
            {
                // No listener is passed (null).
                m_PropertyService.Register(m_IPC, m_HID, null);
                return true;
            }

            public virtual void Unregister()
            {
                m_PropertyService.Unregister(m_IPC);
            }

            public bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            public void Refresh()
            {
            }
        }

        // Read-write HIDV1
        public class ReadWriteHIDV1Service<_ValueType, _Property, _PropertyService> : IHIDFeature
          where _ValueType : unmanaged
          where _Property : HIDV1OperatorRWUnmanaged<_ValueType, _Property>
          where _PropertyService : HIDV1OperatorRWUnmanaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// Read/write HIDV1 property whose listener is handed to the property service at
            /// Register and is also called from Refresh through OnHIDPropertyChanged.
            /// </summary>
            protected readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            HIDV1Device m_HID;
            /// <summary>
            /// Optional; null means no one is told about values.
            /// </summary>
            SetResp<_ValueType> m_pListener;

            public ReadWriteHIDV1Service(ServiceIPC ipc, HIDV1Device hid, SetResp<_ValueType> pListener = null)
            {
                m_IPC = ipc;
                m_HID = hid;
                m_pListener = pListener;
                m_PropertyService = new _PropertyService();
            }

            public virtual bool Register()
            {
                // The listener goes in as the fourth argument, so the property service itself may
                // invoke it in addition to the Refresh path below.
                m_PropertyService.Register(m_IPC, m_HID, null, m_pListener);
                return true;
            }

            public virtual void Unregister()
            {
                m_PropertyService.Unregister(m_IPC);
            }

            public bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            /// <summary>
            /// Refresh runs first so that the following Get returns the value after refreshing;
            /// that value is then reported even if it did not change.
            /// </summary>
            public void Refresh()
            {
                m_PropertyService.Refresh();
                _ValueType value = m_PropertyService.Get();
                OnHIDPropertyChanged(in value);
            }

            /// <summary>
            /// Virtual hook for the value read in Refresh; the base only forwards to the optional
            /// listener.
            /// </summary>
            protected virtual void OnHIDPropertyChanged(in _ValueType value)
            {
                m_pListener?.Invoke(in value);
            }
        }

        // Local reaadable and actively notify HIDV1
        public class ReadWriteNotifyProfileHIDV1Service<_ValueType, _ProfileProperty, _IPCProperty, _IPCPropertyService, _HIDProperty, _HIDPropertyService> : FRBSControlFeature.FRBSProvider.FRBSFeature, IHIDFeature
          where _ValueType : unmanaged
          where _ProfileProperty : ProfileProperty<_ValueType>, new()
          where _IPCProperty : ClientBufferPropUnmanaged<_ValueType, _IPCProperty>
          where _IPCPropertyService : ClientBufferPropUnmanaged<_ValueType, _IPCProperty>.BaseService, new()
          where _HIDProperty : HIDV1OperatorLocalRWNUnmanaged<_ValueType, _HIDProperty>
          where _HIDPropertyService : HIDV1OperatorLocalRWNUnmanaged<_ValueType, _HIDProperty>.BaseService, new()
        {
            /// <summary>
            /// Three-way sync among profile, IPC and a HIDV1 property that notifies on its own,
            /// plus FRBS feature registration through the base class. Each change handler writes
            /// the value to the two other endpoints, calls the listener, then calls the
            /// OnPropertyChanged hook.
            /// </summary>
            readonly IProfile m_Profile;
            readonly MessageOwner m_MessageOwner;
            readonly HIDV1Device m_HID;
            /// <summary>
            /// Passed to the HID property at Register; 0 when the caller omits hidLength.
            /// </summary>
            readonly int m_nHIDLength;
            _ValueType m_Default;
            /// <summary>
            /// Given to the HID property at Register; null when omitted.
            /// </summary>
            Validator<_ValueType> m_pDeviceValidator;
            SetResp<_ValueType> m_pListener;

            protected readonly _ProfileProperty m_ProfileProperty;
            protected readonly _IPCPropertyService m_IPCPropertyService;
            protected readonly _HIDPropertyService m_HIDPropertyService;
            protected readonly ServiceIPC m_IPC;

            /// <summary>
            /// The FRBS base receives featureID and pProvider, which default to
            /// BSControlFeature.NONE and null.
            /// </summary>
            public ReadWriteNotifyProfileHIDV1Service(IProfile profile, MessageOwner messageOwner, ServiceIPC ipc, HIDV1Device hid, int hidLength = 0, _ValueType defaultValue = default, Validator<_ValueType> pDeviceValidator = null,
                                    SetResp<_ValueType> pListener = null, FRBSProvider pProvider = null, BSControlFeature featureID = BSControlFeature.NONE) : base (featureID, pProvider)
            {
                m_Profile = profile;
                m_MessageOwner = messageOwner;
                m_HID = hid;
                m_nHIDLength = hidLength;
                m_Default = defaultValue;
                m_pDeviceValidator = pDeviceValidator;
                m_pListener = pListener;

                // All three property objects are created here, but none is wired until Register.
                m_ProfileProperty = new _ProfileProperty();
                m_IPCPropertyService = new _IPCPropertyService();
                m_HIDPropertyService = new _HIDPropertyService();
                m_IPC = ipc;
            }

            public virtual bool Register()
            {
                // Setting
                m_ProfileProperty.Register(m_Profile, m_Default, OnProfilePropertyChanged, false, m_MessageOwner);
                // The IPC side starts from default(_ValueType), not from m_Default; clients get
                // the profile value only once OnProfileStarted pushes it.
                m_IPCPropertyService.Register(m_IPC, null, OnIPCPropertyChanged, default);
                // The HID property gets the length, the device validator and OnHIDPropertyChanged,
                // so values the device pushes enter through that handler.
                m_HIDPropertyService.Register(m_HID, m_nHIDLength, m_pDeviceValidator, null, 0, OnHIDPropertyChanged);
                // Feature registration comes after all three properties are wired.
                OnFeatureRegister();
                return true;
            }

            public virtual void Unregister()
            {
                // Exact reverse of Register: the feature is detached first, then HID, IPC and
                // profile.
                OnFeatureUnregister();

                m_HIDPropertyService.Unregister(m_HID);
                m_IPCPropertyService.Unregister(m_IPC);
                m_ProfileProperty.Unregister();
            }

            public bool OnHIDOpened()
            {
                m_HIDPropertyService.Enable();
                return true;
            }

            public void OnHIDClosed()
            {
                m_HIDPropertyService.Disable();
            }

            /// <summary>
            /// Pushes the stored profile value to clients only; the device is not written here.
            /// </summary>
            public virtual void OnProfileStarted()
            {
                m_IPCPropertyService.Notify(m_ProfileProperty.Get());
            }

            public virtual void OnProfileStopped()
            {
            }

            /// <summary>
            /// Reads the HID property's current value and runs it through the device path, so IPC
            /// and profile catch up with the device.
            /// </summary>
            public void Refresh()
            {
                OnHIDPropertyChanged(m_HIDPropertyService.Get());
            }

            /// <summary>
            /// Profile path. Example: profile becomes 7, so HID Set(7), IPC Notify(7), listener(7),
            /// hook(7); the profile itself is not written back.
            /// </summary>
            protected virtual void OnProfilePropertyChanged(in _ValueType value)
            {
                m_HIDPropertyService.Set(in value);
                m_IPCPropertyService.Notify(in value);
                m_pListener?.Invoke(in value);

                OnPropertyChanged(in value);
            }

            /// <summary>
            /// Client path. A client write of 5 sets the device and the profile to 5 and calls the
            /// listener and the hook; IPC is not notified again of its own value.
            /// </summary>
            protected virtual void OnIPCPropertyChanged(in _ValueType value)
            {
                m_HIDPropertyService.Set(in value);
                m_ProfileProperty.Set(in value);
                m_pListener?.Invoke(in value);

                OnPropertyChanged(in value);
            }

            /// <summary>
            /// Device path. The device's value goes to clients and to the profile; the HID property
            /// is not written back.
            /// </summary>
            protected virtual void OnHIDPropertyChanged(in _ValueType value)
            {
                m_IPCPropertyService.Notify(in value);
                m_ProfileProperty.Set(in value);
                m_pListener?.Invoke(in value);

                OnPropertyChanged(in value);
            }
            /// <summary>
            /// Helper for derived classes that need to know if the device is open before acting.
            /// </summary>
            protected bool IsHIDDeviceOpened()
            {
                return m_HID.IsOpened();
            }
            /// <summary>
            /// The parameters are ignored; the value arrives through the HID property's own
            /// notification.
            /// </summary>
            public override void OnFeatureRouteAction(int value, bool bAction)
            {
                // Read notified value from firmware, don't need anything here
            }

            /// <summary>
            /// Empty extension point, called last by each of the three change handlers.
            /// </summary>
            protected virtual void OnPropertyChanged(in _ValueType value)
            {
            }

            /// <summary>
            /// Takes value by value because a lambda cannot capture an in parameter; the struct
            /// copy is captured. The work is queued on the message owner and runs in the order
            /// profile, IPC, HID, listener, without calling OnPropertyChanged.
            /// </summary>
            protected void SetProperty(_ValueType value)
            {
                m_MessageOwner.AsyncExecute(() =>
                {
                    m_ProfileProperty.Set(in value);
                    m_IPCPropertyService.Notify(in value);
                    m_HIDPropertyService.Set(in value);
                    m_pListener?.Invoke(in value);
                });
            }
        }

        // Local readable and actively notify IPC
        public class ReadWriteProfileService<_ValueType, _ProfileProperty, _IPCProperty, _IPCPropertyService> : IFeature
         where _ValueType : unmanaged
         where _ProfileProperty : ProfileProperty<_ValueType>, new()
         where _IPCProperty : ClientBufferPropUnmanaged<_ValueType, _IPCProperty>
         where _IPCPropertyService : ClientBufferPropUnmanaged<_ValueType, _IPCProperty>.BaseService, new()
        {
            /// <summary>
            /// Profile-to-IPC bridge with a listener called on both directions; there is no device.
            /// </summary>
            readonly MessageOwner m_MessageOwner;
            readonly ServiceIPC m_IPC;

            _ValueType m_Default;
            /// <summary>
            /// Forwarded to the profile property's Register; this is the only template here that
            /// lets the caller choose it, since the others pass false.
            /// </summary>
            bool m_bSharedProfile;

            protected readonly _ProfileProperty m_ProfileProperty;
            protected readonly _IPCPropertyService m_IPCPropertyService;
            protected readonly SetResp<_ValueType> m_pListener;
            protected readonly IProfile m_Profile;

            public ReadWriteProfileService(IProfile profile, MessageOwner messageOwner, ServiceIPC ipc, _ValueType defaultValue = default(_ValueType), SetResp<_ValueType> pListener = null, bool bSharedProfile = false)
            {
                m_MessageOwner = messageOwner;
                m_IPC = ipc;

                m_Default = defaultValue;
                m_bSharedProfile = bSharedProfile;

                m_ProfileProperty = new _ProfileProperty();
                m_IPCPropertyService = new _IPCPropertyService();
                m_pListener = pListener;

                m_Profile = profile;
            }

            public bool Register()
            {
                // Profile first, then the IPC side whose handler writes into it.
                m_ProfileProperty.Register(m_Profile, m_Default, OnProfilePropertyChanged, m_bSharedProfile, m_MessageOwner);
                m_IPCPropertyService.Register(m_IPC, null, OnIPCPropertyChanged);
                return true;
            }

            public void Unregister()
            {
                // Reverse order of Register.
                m_IPCPropertyService.Unregister(m_IPC);
                m_ProfileProperty.Unregister();
            }

            /// <summary>
            /// Seeds clients with the profile's current value.
            /// </summary>
            public void OnProfileStarted()
            {
                m_IPCPropertyService.Notify(m_ProfileProperty.Get());
            }

            /// <summary>
            /// The listener sees profile-side changes after clients are notified.
            /// </summary>
            protected virtual void OnProfilePropertyChanged(in _ValueType value)
            {
                m_IPCPropertyService.Notify(in value);
                m_pListener?.Invoke(in value);
            }

            /// <summary>
            /// The listener sees client writes after they are stored in the profile.
            /// </summary>
            protected virtual void OnIPCPropertyChanged(in _ValueType value)
            {
                m_ProfileProperty.Set(in value);
                m_pListener?.Invoke(in value);
            }
        }

        // Local readable and actively notify HIDV1
        public class ReadWriteHIDV1LocalService<_ValueType, _HIDProperty, _HIDPropertyService> : IHIDFeature
          where _ValueType : unmanaged
          where _HIDProperty : HIDV1OperatorLocalRWUnmanaged<_ValueType, _HIDProperty>
          where _HIDPropertyService : HIDV1OperatorLocalRWUnmanaged<_ValueType, _HIDProperty>.BaseService, new()
        {
            /// <summary>
            /// HIDV1 property only, with no IPC and no profile; the owner writes values directly
            /// with Set, and no change callback is registered.
            /// </summary>
            readonly HIDV1Device m_HID;
            readonly int m_nHIDLength;

            protected readonly _HIDPropertyService m_HIDPropertyService;

            public ReadWriteHIDV1LocalService(HIDV1Device hid, int hidLength = 0)
            {
                m_HID = hid;
                m_nHIDLength = hidLength;
                m_HIDPropertyService = new _HIDPropertyService();
            }

            public bool Register()
            {
                // Registered with a null third argument and no change handler, so device values
                // are never reported by this class.
                m_HIDPropertyService.Register(m_HID, m_nHIDLength, null);
                return true;
            }

            public void Unregister()
            {
                // This HID property's Unregister takes no device argument, unlike the IPC-style
                // services above.
                m_HIDPropertyService.Unregister();
            }

            public virtual bool OnHIDOpened()
            {
                m_HIDPropertyService.Enable();
                return true;
            }

            public virtual void OnHIDClosed()
            {
                m_HIDPropertyService.Disable();
            }

            /// <summary>
            /// Nothing to refresh, since no one is told of device values.
            /// </summary>
            public void Refresh()
            {
                // Do nothing
            }

            /// <summary>
            /// The parameter is the value to write, despite its name; it is passed by readonly
            /// reference to the HID property.
            /// </summary>
            public void Set(in _ValueType type)
            {
                m_HIDPropertyService.Set(in type);
            }
        }

        // Reaadable and actively notify profile
        public class ReadWriteProfileHIDV1Service<_ValueType, _ProfileProperty, _IPCProperty, _IPCPropertyService, _HIDProperty, _HIDPropertyService> : IHIDFeature
          where _ValueType : unmanaged
          where _ProfileProperty : ProfileProperty<_ValueType>, new()
          where _IPCProperty : ClientBufferPropUnmanaged<_ValueType, _IPCProperty>
          where _IPCPropertyService : ClientBufferPropUnmanaged<_ValueType, _IPCProperty>.BaseService, new()
          where _HIDProperty : HIDV1OperatorLocalRWUnmanaged<_ValueType, _HIDProperty>
          where _HIDPropertyService : HIDV1OperatorLocalRWUnmanaged<_ValueType, _HIDProperty>.BaseService, new()
        {
            /// <summary>
            /// Profile, IPC and a HIDV1 property without device notification: the HID Register gets
            /// no change handler, so device values reach IPC and the profile only when Refresh
            /// runs.
            /// </summary>
            readonly IProfile m_Profile;
            readonly MessageOwner m_MessageOwner;
            readonly ServiceIPC m_IPC;
            readonly HIDV1Device m_HID;
            readonly int m_nHIDLength;

            _ValueType m_Default;
            Validator<_ValueType> m_pDeviceValidator;
            /// <summary>
            /// When set, it transforms values on their way to the device in both the profile and
            /// IPC paths; IPC and the profile still get the untransformed value.
            /// </summary>
            Validator<_ValueType> m_pIPCValidator;

            protected readonly _ProfileProperty m_ProfileProperty;
            protected readonly _IPCPropertyService m_IPCPropertyService;
            protected readonly _HIDPropertyService m_HIDPropertyService;
            protected readonly SetResp<_ValueType> m_pListener;

            /// <summary>
            /// The FRBS base is not involved here; this variant has no feature id or provider.
            /// </summary>
            public ReadWriteProfileHIDV1Service(IProfile profile, MessageOwner messageOwner, ServiceIPC ipc, HIDV1Device hid, int hidLength = 0, _ValueType defaultValue = default, Validator<_ValueType> pDeviceValidator = null,
                                    Validator<_ValueType> pIPCValidator = null, SetResp<_ValueType> pListener = null)
            {
                m_Profile = profile;
                m_MessageOwner = messageOwner;
                m_IPC = ipc;
                m_HID = hid;
                m_nHIDLength = hidLength;
                m_Default = defaultValue;
                m_pDeviceValidator = pDeviceValidator;
                m_pIPCValidator = pIPCValidator;


                m_ProfileProperty = new _ProfileProperty();
                m_IPCPropertyService = new _IPCPropertyService();
                m_HIDPropertyService = new _HIDPropertyService();

                m_pListener = pListener;
            }

            public virtual bool Register()
            {
                // Setting
                m_ProfileProperty.Register(m_Profile, m_Default, OnProfilePropertyChanged, false, m_MessageOwner);
                // Clients start from default(_ValueType) until OnProfileStarted publishes the
                // profile value.
                m_IPCPropertyService.Register(m_IPC, null, OnIPCPropertyChanged, default);
                // Only the device validator and length are passed; with no change callback, device
                // reads are pulled through Refresh.
                m_HIDPropertyService.Register(m_HID, m_nHIDLength, m_pDeviceValidator);

                return true;
            }

            public virtual void Unregister()
            {
                // Reverse of Register.
                m_HIDPropertyService.Unregister();
                m_IPCPropertyService.Unregister(m_IPC);
                m_ProfileProperty.Unregister();
            }

            public virtual bool OnHIDOpened()
            {
                m_HIDPropertyService.Enable();
                return true;
            }

            public virtual void OnHIDClosed()
            {
                m_HIDPropertyService.Disable();
            }

            public virtual void OnProfileStarted()
            {
                // Seeds clients from the profile at profile start; the device is not written.
                m_IPCPropertyService.Notify(m_ProfileProperty.Get());
            }
            public virtual void OnProfileStopped()
            {

            }

            public void Refresh()
            {
                // The only way device values flow out in this class: Get is routed through
                // OnHIDPropertyChanged.
                OnHIDPropertyChanged(m_HIDPropertyService.Get());
            }

            protected virtual void OnProfilePropertyChanged(in _ValueType value)
            {
                // Example: if the validator maps 150 to 100, the device gets 100 while IPC is told
                // 150. With no validator, both get the same value.
                _ValueType newValue = m_pIPCValidator != null ? m_pIPCValidator(value) : value;
                m_HIDPropertyService.Set(in newValue);
                m_IPCPropertyService.Notify(in value);

                OnPropertyChanged(in value);
            }

            /// <summary>
            /// Private and non-virtual, unlike the other handlers, so derived classes cannot
            /// replace the client path. The validated value goes to the device and the original to
            /// the profile.
            /// </summary>
            void OnIPCPropertyChanged(in _ValueType value)
            {
                _ValueType newValue = m_pIPCValidator != null ? m_pIPCValidator(value) : value;
                m_HIDPropertyService.Set(in newValue);
                m_ProfileProperty.Set(in value);

                OnPropertyChanged(in value);
            }

            /// <summary>
            /// Device value to clients and profile, without validation and without writing back to
            /// the device.
            /// </summary>
            protected virtual void OnHIDPropertyChanged(in _ValueType value)
            {
                m_IPCPropertyService.Notify(in value);
                m_ProfileProperty.Set(in value);

                OnPropertyChanged(in value);
            }

            /// <summary>
            /// Each of the three paths ends here, so the listener is called from this hook; an
            /// override that skips base silences the listener.
            /// </summary>
            protected virtual void OnPropertyChanged(in _ValueType value)
            {
                m_pListener?.Invoke(in value);
            }
            protected bool IsHIDDeviceOpened()
            {
                return m_HID.IsOpened();
            }
        }

        // Readable and actively notify IPC
        public class ReadWriteNotifyHIDV1Service<_ValueType, _IPCProperty, _IPCPropertyService, _HIDProperty, _HIDPropertyService> : IHIDFeature
          where _ValueType : unmanaged
          where _IPCProperty : ClientBufferPropUnmanaged<_ValueType, _IPCProperty>
          where _IPCPropertyService : ClientBufferPropUnmanaged<_ValueType, _IPCProperty>.BaseService, new()
          where _HIDProperty : HIDV1OperatorLocalRWNUnmanaged<_ValueType, _HIDProperty>
          where _HIDPropertyService : HIDV1OperatorLocalRWNUnmanaged<_ValueType, _HIDProperty>.BaseService, new()
        {
            /// <summary>
            /// IPC and a notifying HIDV1 property, with no profile: client writes go to the device,
            /// and device values go to clients and to the listener.
            /// </summary>
            readonly ServiceIPC m_IPC;
            readonly HIDV1Device m_HID;
            readonly int m_nHIDLength;

            Validator<_ValueType> m_pDeviceValidator;

            protected readonly _IPCPropertyService m_IPCPropertyService;
            protected readonly _HIDPropertyService m_HIDPropertyService;
            private SetResp<_ValueType> m_pListener;

            public ReadWriteNotifyHIDV1Service(ServiceIPC ipc, HIDV1Device hid, int hidLength = 0, Validator<_ValueType> pDeviceValidator = null, SetResp<_ValueType> pListener = null)
            {
                m_IPC = ipc;
                m_HID = hid;
                m_nHIDLength = hidLength;
                m_pDeviceValidator = pDeviceValidator;
                m_IPCPropertyService = new _IPCPropertyService();
                m_HIDPropertyService = new _HIDPropertyService();
                m_pListener = pListener;
            }

            public virtual bool Register()
            {
                // The IPC side starts from default(_ValueType), since there is no stored value to
                // seed it.
                m_IPCPropertyService.Register(m_IPC, null, OnIPCPropertyChanged, default);
                // The device's own notifications arrive through OnHIDPropertyChanged.
                m_HIDPropertyService.Register(m_HID, m_nHIDLength, m_pDeviceValidator, null, 0, OnHIDPropertyChanged);

                return true;
            }

            public virtual void Unregister()
            {
                // The device side is detached before IPC, the reverse of Register.
                m_HIDPropertyService.Unregister(m_HID);
                m_IPCPropertyService.Unregister(m_IPC);
            }

            public virtual bool OnHIDOpened()
            {
                m_HIDPropertyService.Enable();
                return true;
            }

            public virtual void OnHIDClosed()
            {
                m_HIDPropertyService.Disable();
            }

            /// <summary>
            /// Pushes the HID property's current value through the device path, so clients are told
            /// even if nothing changed.
            /// </summary>
            public virtual void Refresh()
            {
                OnHIDPropertyChanged(m_HIDPropertyService.Get());
            }

            /// <summary>
            /// Client write goes to the device; clients are not notified back.
            /// </summary>
            protected virtual void OnIPCPropertyChanged(in _ValueType value)
            {
                m_HIDPropertyService.Set(in value);
                OnPropertyChanged(in value);
            }

            /// <summary>
            /// Device value goes to clients; the device is not written back.
            /// </summary>
            protected virtual void OnHIDPropertyChanged(in _ValueType value)
            {
                m_IPCPropertyService.Notify(in value);
                OnPropertyChanged(in value);
            }

            protected bool IsHIDDeviceOpened()
            {
                return m_HID.IsOpened();
            }
            /// <summary>
            /// Shared last step of both paths; overriding without base drops the listener call.
            /// </summary>
            protected virtual void OnPropertyChanged(in _ValueType value)
            {
                m_pListener?.Invoke(in value);
            }
        }

        // Local readable and actively notify listener
        public class LocalReadWriteNotifyHIDV1Service<_ValueType, _HIDProperty, _HIDPropertyService> : IHIDFeature
        where _ValueType : unmanaged
        where _HIDProperty : HIDV1OperatorLocalRWNUnmanaged<_ValueType, _HIDProperty>
        where _HIDPropertyService : HIDV1OperatorLocalRWNUnmanaged<_ValueType, _HIDProperty>.BaseService, new()
        {
            /// <summary>
            /// Notifying HIDV1 property with only a listener, with no IPC or profile; used where
            /// the owner just needs device values.
            /// </summary>
            readonly HIDV1Device m_HID;
            readonly int m_nHIDLength;

            Validator<_ValueType> m_pDeviceValidator;

            protected readonly _HIDPropertyService m_HIDPropertyService;
            private SetResp<_ValueType> m_pListener;

            public LocalReadWriteNotifyHIDV1Service(HIDV1Device hid, int hidLength = 0, Validator<_ValueType> pDeviceValidator = null, SetResp<_ValueType> pListener = null)
            {
                m_HID = hid;
                m_nHIDLength = hidLength;
                m_pDeviceValidator = pDeviceValidator;
                m_HIDPropertyService = new _HIDPropertyService();
                m_pListener = pListener;
            }

            public bool Register()
            {
                // The validator and length go to the HID property; device notifications reach
                // OnHIDPropertyChanged.
                m_HIDPropertyService.Register(m_HID, m_nHIDLength, m_pDeviceValidator, null, 0, OnHIDPropertyChanged);

                return true;
            }

            public void Unregister()
            {
                m_HIDPropertyService.Unregister(m_HID);
            }

            public virtual bool OnHIDOpened()
            {
                m_HIDPropertyService.Enable();
                return true;
            }

            public virtual void OnHIDClosed()
            {
                m_HIDPropertyService.Disable();
            }

            /// <summary>
            /// Reports the current HID value to the listener on demand.
            /// </summary>
            public virtual void Refresh()
            {
                OnHIDPropertyChanged(m_HIDPropertyService.Get());
            }

            protected virtual void OnHIDPropertyChanged(in _ValueType value)
            {
                m_pListener?.Invoke(in value);
            }
        }

        // V2 Microphone input detection Notify
        public class ReadNotifyHIDV2MicNotifycationService<_ValueType, _Property, _PropertyService> : IHIDFeature
          where _ValueType : unmanaged
          where _Property : HIDV2OperatorMicNotificationRN<_ValueType, _Property>
          where _PropertyService : HIDV2OperatorMicNotificationRN<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// HIDV2 notification property whose values reach the listener through
            /// OnPropertyChanged, which is given to the property service as its callback.
            /// </summary>
            protected readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            HIDV2Device m_HID;
            SetResp<_ValueType> m_pListener;

            public ReadNotifyHIDV2MicNotifycationService(ServiceIPC ipc, HIDV2Device hid, SetResp<_ValueType> pListener = null)
            {
                m_IPC = ipc;
                m_HID = hid;
                m_pListener = pListener;
                m_PropertyService = new _PropertyService();
            }

            public virtual bool Register()
            {
                // The callback is the virtual OnPropertyChanged, so overrides take effect for
                // every notification.
                m_PropertyService.Register(m_IPC, m_HID, OnPropertyChanged);
                return true;
            }

            public virtual void Unregister()
            {
                // HIDV2 services unregister from both IPC and the device.
                m_PropertyService.Unregister(m_IPC, m_HID);
            }

            public virtual bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public virtual void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            /// <summary>
            /// Refresh only asks the property service to refresh; any resulting value arrives
            /// through the registered callback, not here.
            /// </summary>
            public virtual void Refresh()
            {
                m_PropertyService.Refresh();
            }

            protected virtual void OnPropertyChanged(in _ValueType data)
            {
                m_pListener?.Invoke(in data);
            }
        }

        // V2 Device Info ReadOnly - Readable and Notify must happen together
        public class ReadNotifyHIDV2DeviceInfoService<_ValueType, _Property, _PropertyService> : IHIDFeature
          where _ValueType : unmanaged
          where _Property : HIDV2OperatorDevInfoRN<_ValueType, _Property>
          where _PropertyService : HIDV2OperatorDevInfoRN<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// HIDV2 read-and-notify property with no listener: values go only between the device
            /// and IPC clients inside the property service.
            /// </summary>
            protected readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            HIDV2Device m_HID;

            public ReadNotifyHIDV2DeviceInfoService(ServiceIPC ipc, HIDV2Device hid)
            {
                m_IPC = ipc;
                m_HID = hid;
                m_PropertyService = new _PropertyService();
            }

            public virtual bool Register()
            {
                // No callback; this class never sees the values.
                m_PropertyService.Register(m_IPC, m_HID, null);
                return true;
            }

            public virtual void Unregister()
            {
                m_PropertyService.Unregister(m_IPC, m_HID);
            }

            public virtual bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public virtual void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            public virtual void Refresh()
            {
                m_PropertyService.Refresh();
            }
        }

        // V2 Device Info R/W - Readable and Notify must happen together
        public class ReadWriteNotifyHIDV2DeviceInfoService<_ValueType, _Property, _PropertyService> : IHIDFeature, IPropListened<_Property, _ValueType>
          where _ValueType : unmanaged
          where _Property : HIDV2OperatorDevInfoRWN<_ValueType, _Property>
          where _PropertyService : HIDV2OperatorDevInfoRWN<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// HIDV2 read/write property with two listeners: one for changes arriving from IPC,
            /// through the IPropListened implementation, and one for changes from the device,
            /// through OnHIDPropertyChanged.
            /// </summary>
            protected readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            HIDV2Device m_HID;

            SetResp<_ValueType> m_pIPCListener;
            SetResp<_ValueType> m_pDeviceListener;

            public ReadWriteNotifyHIDV2DeviceInfoService(ServiceIPC ipc, HIDV2Device hid, SetResp<_ValueType> pIPCListener = null, SetResp<_ValueType> pDeviceListener = null)
            {
                m_IPC = ipc;
                m_HID = hid;


                m_pIPCListener = pIPCListener;
                m_pDeviceListener = pDeviceListener;
                m_PropertyService = new _PropertyService();
            }

            public virtual bool Register()
            {
                // this is passed as the IPropListened for IPC-side changes, and
                // OnHIDPropertyChanged as the device-side callback; null and default fill the
                // slots in between.
                m_PropertyService.Register(m_IPC, m_HID, this, null, default, OnHIDPropertyChanged);
                return true;
            }

            public virtual void Unregister()
            {
                m_PropertyService.Unregister(m_IPC, m_HID);
            }

            public virtual bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public virtual void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            public virtual void Refresh()
            {
                m_PropertyService.Refresh();
            }

            /// <summary>
            /// Device-side changes go only to the device listener.
            /// </summary>
            protected virtual void OnHIDPropertyChanged(in _ValueType value)
            {
                m_pDeviceListener?.Invoke(in value);
            }

            /// <summary>
            /// Explicit implementation, reachable only through the reference given at Register;
            /// routes IPC-side changes to the IPC listener.
            /// </summary>
            void IPropListened<_Property, _ValueType>.OnChanged(in _ValueType value)
            {
                m_pIPCListener?.Invoke(in value);
            }
        }

        /// <summary>
        /// V2 Device Info R/W - Readable and Notify must happen together
        /// The notification on Firmware app must be completed before sending notification to UI
        /// </summary>
        /// <typeparam name="_ValueType"></typeparam>
        /// <typeparam name="_Property"></typeparam>
        /// <typeparam name="_PropertyService"></typeparam>
        public class ReadWriteNotifyProfileHIDV2DeviceInfoService<_ValueType, _ProfileProperty, _Property, _PropertyService> : IHIDFeature, IPropListened<_Property, _ValueType>
          where _ValueType : unmanaged
          where _ProfileProperty : ProfileProperty<_ValueType>, new()
          where _Property : HIDV2OperatorDevInfoRWN<_ValueType, _Property>
          where _PropertyService : HIDV2OperatorDevInfoRWN<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// Adds a profile store to the HIDV2 read/write property: profile changes go to the
            /// property service, device changes are stored in the profile, and IPC-side changes
            /// only reach the OnPropertyChanged hook.
            /// </summary>
            protected readonly _PropertyService m_PropertyService;
            protected readonly ServiceIPC m_IPC;
            protected readonly IProfile m_Profile;
            protected readonly MessageOwner m_MessageOwner;
            HIDV2Device m_HID;

            protected readonly _ProfileProperty m_ProfileProperty;

            public ReadWriteNotifyProfileHIDV2DeviceInfoService(IProfile profile, MessageOwner messageOwner, ServiceIPC ipc, HIDV2Device hid)
            {
                m_HID = hid;
                m_IPC = ipc;
                m_Profile = profile;
                m_MessageOwner = messageOwner;
                m_ProfileProperty = new _ProfileProperty();
                m_PropertyService = new _PropertyService();
            }

            public virtual bool Register()
            {
                // There is no default parameter; the profile is registered with new _ValueType(),
                // which for an unmanaged struct equals default(_ValueType).
                _ValueType value = new _ValueType();
                m_ProfileProperty.Register(m_Profile, value, OnProfilePropertyChanged, false, m_MessageOwner);
                // Same wiring as ReadWriteNotifyHIDV2DeviceInfoService: this for IPC-side changes,
                // OnHIDPropertyChanged for the device.
                m_PropertyService.Register(m_IPC, m_HID, this, null, default, OnHIDPropertyChanged);
                return true;
            }

            public virtual void Unregister()
            {
                // Property service first, then the profile, the reverse of Register.
                m_PropertyService.Unregister(m_IPC, m_HID);
                m_ProfileProperty.Unregister();
            }

            /// <summary>
            /// Unlike the other profile templates, nothing is pushed from the profile when it
            /// starts.
            /// </summary>
            public virtual void OnProfileStarted()
            {
                // No specific implementation for Device Info profile
            }

            public virtual void OnProfileStopped()
            {
                // No specific implementation for Device Info profile
            }

            public virtual bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public virtual void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            public virtual void Refresh()
            {
                m_PropertyService.Refresh();
            }

            /// <summary>
            /// Profile value goes to the property service through Notify, then to the hook.
            /// </summary>
            protected virtual void OnProfilePropertyChanged(in _ValueType value)
            {
                m_PropertyService.Notify(in value);
                OnPropertyChanged(in value);
            }

            /// <summary>
            /// Implementation for actively notified from IPC, by default does nothing
            /// </summary>
            /// <param name="value"></param>
            protected virtual void OnPropertyChanged(in _ValueType value)
            {
            }

            /// <summary>
            /// Device values are stored in the profile before the hook runs.
            /// </summary>
            protected virtual void OnHIDPropertyChanged(in _ValueType value)
            {
                m_ProfileProperty.Set(in value);
                OnPropertyChanged(in value);
            }

            /// <summary>
            /// IPC-side changes only reach the hook; the profile is not updated on this path.
            /// </summary>
            void IPropListened<_Property, _ValueType>.OnChanged(in _ValueType value)
            {
                OnPropertyChanged(in value);
            }
        }

        // V2 Commands with writing
        public class CommandHIDV2WNService<_ValueType, _Property, _PropertyService> : IHIDFeature, ICommandListened<_Property>
          where _ValueType : unmanaged
          where _Property : HIDV2CommandWN<_ValueType, _Property>
          where _PropertyService : HIDV2CommandWN<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// HIDV2 command property: when the property service executes the command it calls
            /// OnExecute, which runs the optional parameterless listener.
            /// </summary>
            protected readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            HIDV2Device m_HID;
            System.Action m_pListener;

            public CommandHIDV2WNService(ServiceIPC ipc, HIDV2Device hid, System.Action pListener = null)
            {
                m_IPC = ipc;
                m_HID = hid;
                m_pListener = pListener;
                m_PropertyService = new _PropertyService();
            }

            public bool Register()
            {
                // this is handed over as the ICommandListened so the service can call back.
                m_PropertyService.Register(m_IPC, m_HID, this);
                return true;
            }

            public void Unregister()
            {
                m_PropertyService.Unregister(m_IPC, m_HID);
            }

            public virtual bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public virtual void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            /// <summary>
            /// Commands have no state to refresh.
            /// </summary>
            public virtual void Refresh()
            {
            }

            /// <summary>
            /// Null-conditional, so a missing listener is allowed.
            /// </summary>
            void ICommandListened<_Property>.OnExecute()
            {
                m_pListener?.Invoke();
            }
        }

        // V3: Write - Local
        public abstract class WriteOnlyLocalHIDV3Service<_ValueType, _Property, _PropertyService> : IHIDFeature
                where _ValueType : unmanaged
                where _Property : HIDV3DevInfoLocalWNUnmanaged<_ValueType, _Property>
                where _PropertyService : HIDV3DevInfoLocalWNUnmanaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// Abstract base for a local write-only HIDV3 property with no IPC; derived classes
            /// must define Refresh, and the protected constructor allows only subclass
            /// construction.
            /// </summary>
            protected readonly _PropertyService m_PropertyService;
            HIDV3Device m_HID;

            protected WriteOnlyLocalHIDV3Service(HIDV3Device hid)
            {
                m_HID = hid;
                m_PropertyService = new _PropertyService();
            }

            public bool Register()
            {
                // Registered with the device and null only.
                m_PropertyService.Register(m_HID, null);
                return true;
            }

            public void Unregister()
            {
                m_PropertyService.Unregister(m_HID);
            }

            public bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }
            public abstract void Refresh();
        }

        // V3: Read Managed - Notify
        public class ReadonlyManagedHIDV3Service<_ValueType, _Property, _PropertyService> : IHIDFeature
        where _ValueType : struct
        where _Property : HIDV3DevInfoRNManaged<_ValueType, _Property>
        where _PropertyService : HIDV3DevInfoRNManaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// HIDV3 notifying property for struct values: device values reach the listener through
            /// OnHIDPropertyChanged.
            /// </summary>
            protected readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            HIDV3Device m_HID;
            _ValueType m_Default;
            SetResp<_ValueType> m_pListener;

            public ReadonlyManagedHIDV3Service(ServiceIPC ipc, HIDV3Device hid, _ValueType defaultValue, SetResp<_ValueType> pListener = null)
            {
                m_IPC = ipc;
                m_HID = hid;
                m_Default = defaultValue;
                m_pListener = pListener;
                m_PropertyService = new _PropertyService();
            }

            public virtual bool Register()
            {
                // m_Default is the initial value. The constant 56576 and the 0 are passed
                // unexplained, and the same constant appears in the other V3 registrations that
                // take it, so changing it here alone makes this one differ.
                m_PropertyService.Register(m_IPC, m_HID, null, m_Default, 56576, 0, OnHIDPropertyChanged);
                return true;
            }

            public virtual void Unregister()
            {
                m_PropertyService.Unregister(m_IPC, m_HID);
            }

            public bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            /// <summary>
            /// The property service refreshes; any resulting value comes back through the callback.
            /// </summary>
            public void Refresh()
            {
                m_PropertyService.Refresh();
            }

            protected virtual void OnHIDPropertyChanged(in _ValueType value)
            {
                m_pListener?.Invoke(in value);
            }
        }

        // V3: readonly - execute
        public class ReadonlyUnmanagedHIDV3Service<_ValueType, _Property, _PropertyService> 
            : FRBSControlFeature.FRBSProvider.FRBSFeature, IHIDFeature
                where _ValueType : unmanaged
                where _Property : HIDV3DevInfoRNUnmanaged<_ValueType, _Property>
                where _PropertyService : HIDV3DevInfoRNUnmanaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// HIDV3 notifying property with an array of listeners and FRBS feature registration;
            /// each device value is sent to every non-null listener.
            /// </summary>
            protected readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            HIDV3Device m_HID;
            SetResp<_ValueType>[] m_Listeners;

            /// <summary>
            /// pListeners is kept as given, may be null, and is not copied, so later changes to the
            /// array's entries are seen on the next notification.
            /// </summary>
            public ReadonlyUnmanagedHIDV3Service(ServiceIPC ipc, HIDV3Device hid, SetResp<_ValueType>[] pListeners = null, FRBSProvider pProvider = null, BSControlFeature featureID = BSControlFeature.NONE)
                : base(featureID, pProvider)
            {
                m_IPC = ipc;
                m_HID = hid;
                m_Listeners = pListeners;
                m_PropertyService = new _PropertyService();
            }

            public virtual bool Register()
            {
                // Default initial value, the shared V3 constant, then the device callback; feature
                // registration follows.
                m_PropertyService.Register(m_IPC, m_HID, null, default, 56576, 0, OnHIDPropertyChanged);
                OnFeatureRegister();
                return true;
            }

            public virtual void Unregister()
            {
                // Feature detached before the property service, mirroring Register.
                OnFeatureUnregister();

                m_PropertyService.Unregister(m_IPC, m_HID);
            }

            public virtual bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public virtual void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            public virtual void Refresh()
            {
                m_PropertyService.Refresh();
            }

            /// <summary>
            /// Example: listeners [a, null, b] call a(value) then b(value); a null array means no
            /// calls. The value is passed as a plain argument, not with in.
            /// </summary>
            protected virtual void OnHIDPropertyChanged(in _ValueType value)
            {
                if (m_Listeners != null)
                    foreach (var listener in m_Listeners)
                        listener?.Invoke(value);
            }

            public override void OnFeatureRouteAction(int value, bool bAction)
            {
                // This service doesn't have RefreshType
            }
        }

        // V3: readonly - Local
        public class ReadonlyLocalUnmanagedHIDV3Service<_ValueType, _Property, _PropertyService> : IHIDFeature
                where _ValueType : unmanaged
                where _Property : HIDV3DevInfoLocalRNUnmanaged<_ValueType, _Property>
                where _PropertyService : HIDV3DevInfoLocalRNUnmanaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// Local HIDV3 read-and-notify property with no IPC; values reach the single listener.
            /// </summary>
            protected readonly _PropertyService m_PropertyService;
            HIDV3Device m_HID;
            SetResp<_ValueType> m_Listener;

            public ReadonlyLocalUnmanagedHIDV3Service(HIDV3Device hid, SetResp<_ValueType> pListener = null)
            {
                m_HID = hid;
                m_Listener = pListener;
                m_PropertyService = new _PropertyService();
            }

            public virtual bool Register()
            {
                // The argument order differs from the IPC variants: device, constant, 0, callback,
                // then null.
                m_PropertyService.Register(m_HID, 56576, 0, OnHIDPropertyChanged, null);
                return true;
            }

            public virtual void Unregister()
            {
                m_PropertyService.Unregister(m_HID);
            }

            public virtual bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public virtual void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            /// <summary>
            /// Refresh triggers Execute on the property service rather than Refresh; results come
            /// back through OnHIDPropertyChanged.
            /// </summary>
            public virtual void Refresh()
            {
                m_PropertyService.Execute();
            }

            protected virtual void OnHIDPropertyChanged(in _ValueType value)
            {
                m_Listener?.Invoke(in value);
            }
        }

        // V1: readonly
        public class ReadOnlyHIDV1Service<_ValueType, _Property, _PropertyService> : IHIDFeature
        where _ValueType : unmanaged
        where _Property : HIDV1OperatorRUnmanaged<_ValueType, _Property>
        where _PropertyService : HIDV1OperatorRUnmanaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// HIDV1 read-only property; with no change callback registered, the listener is only
            /// called from Refresh.
            /// </summary>
            protected readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            HIDV1Device m_HID;
            int m_nHIDLength;
            Validator<_ValueType> m_pValidator;
            SetResp<_ValueType> m_pListener;

            public ReadOnlyHIDV1Service(ServiceIPC ipc, HIDV1Device hid, int hidLength = 0, Validator<_ValueType> pValidator = null, SetResp<_ValueType> pListener = null)
            {
                m_IPC = ipc;
                m_HID = hid;
                m_nHIDLength = hidLength;
                m_pValidator = pValidator;
                m_pListener = pListener;
                m_PropertyService = new _PropertyService();
            }

            public virtual bool Register()
            {
                // Default initial value, then the length and validator; the null third argument
                // leaves no listener on the service itself.
                m_PropertyService.Register(m_IPC, m_HID, null, default, m_nHIDLength, m_pValidator);
                return true;
            }

            public virtual void Unregister()
            {
                m_PropertyService.Unregister(m_IPC);
            }

            public bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            /// <summary>
            /// Refresh first, then Get, so the listener gets the refreshed value.
            /// </summary>
            public void Refresh()
            {
                m_PropertyService.Refresh();
                OnHIDPropertyChanged(m_PropertyService.Get());
            }

            protected virtual void OnHIDPropertyChanged(in _ValueType value)
            {
                m_pListener?.Invoke(in value);
            }
        }

        // V1: readonly - notify
        public class ReadNotifyHIDV1Service<_ValueType, _Property, _PropertyService> : FRBSControlFeature.FRBSProvider.FRBSFeature, IHIDFeature
        where _ValueType : unmanaged
        where _Property : HIDV1OperatorRNUnmanaged<_ValueType, _Property>
        where _PropertyService : HIDV1OperatorRNUnmanaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// HIDV1 read-and-notify property with FRBS base; the listener is reached both from
            /// device notifications and from Refresh.
            /// </summary>
            protected readonly _PropertyService m_PropertyService;
            private ServiceIPC m_IPC;
            private HIDV1Device m_HID;
            private int m_nHIDLength;
            private Validator<_ValueType> m_pValidator;
            private SetResp<_ValueType> m_pListener;


            /// <summary>
            /// The base always receives BSControlFeature.CAPTURE_MIC_GAIN; there is no feature-id
            /// parameter, only the optional provider.
            /// </summary>
            public ReadNotifyHIDV1Service(ServiceIPC ipc, HIDV1Device hid, int hidLength = 0, Validator<_ValueType> pValidator = null, SetResp<_ValueType> pListener = null, FRBSProvider pProvider = null)
                : base(BSControlFeature.CAPTURE_MIC_GAIN, pProvider)
            {
                m_IPC = ipc;
                m_HID = hid;
                m_nHIDLength = hidLength;
                m_pValidator = pValidator;
                m_pListener = pListener;

                m_PropertyService = new _PropertyService();
            }

            public virtual bool Register()
            {
                // OnHIDPropertyChanged is passed as the last argument, so device notifications
                // reach the listener without a Refresh.
                m_PropertyService.Register(m_IPC, m_HID, null, default, m_nHIDLength, m_pValidator, default, OnHIDPropertyChanged);
                return true;
            }

            public virtual void Unregister()
            {
                m_PropertyService.Unregister(m_IPC, m_HID);
            }

            public bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public virtual void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            /// <summary>
            /// Also reports the refreshed value directly, so the listener may hear it from both
            /// this path and the callback.
            /// </summary>
            public virtual void Refresh()
            {
                m_PropertyService.Refresh();
                OnHIDPropertyChanged(m_PropertyService.Get());
            }

            protected virtual void OnHIDPropertyChanged(in _ValueType value)
            {
                m_pListener?.Invoke(in value);
            }

            public override void OnFeatureRouteAction(int value, bool bAction)
            {
                // This service doesn't have RefreshType
            }
        }

        // V3: readonly
        public class ReadOnlyHIDV3Service<_ValueType, _Property, _PropertyService> : IHIDFeature
          where _ValueType : unmanaged
          where _Property : HIDV3DevInfoRWNUnmanaged<_ValueType, _Property>
          where _PropertyService: HIDV3DevInfoRWNUnmanaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// HIDV3 read property with a validator and an optional synchronous-command flag;
            /// values reach the listener through the registered callback.
            /// </summary>
            readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            HIDV3Device m_HID;
            Validator<_ValueType> m_pValidator;
            SetResp<_ValueType> m_pListener;
            bool m_bSyncCommand;

            public ReadOnlyHIDV3Service(ServiceIPC ipc, HIDV3Device hid, Validator<_ValueType> pValidator = null, SetResp<_ValueType> pListener = null, bool bSyncCommand = false)
            {
                m_IPC = ipc;
                m_HID = hid;
                m_pValidator = pValidator;
                m_pListener = pListener;
                m_bSyncCommand = bSyncCommand;
                m_PropertyService = new _PropertyService();
            }

            public bool Register()
            {
                // Two nulls, then default as the initial value, the shared constant, the sync
                // flag, 0, the callback and the validator.
                m_PropertyService.Register(m_IPC, m_HID, null, null, default, 56576, m_bSyncCommand, 0, OnHIDPropertyChanged, m_pValidator);
                return true;
            }

            public void Unregister()
            {
                m_PropertyService.Unregister(m_IPC, m_HID);
            }

            public bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            public void Refresh()
            {
                m_PropertyService.Refresh();
            }

            protected virtual void OnHIDPropertyChanged(in _ValueType value)
            {
                m_pListener?.Invoke(in value);
            }
        }

        // V3: writeonly
        public class WriteOnlyUnmangedHIDV3<_ValueType, _Property, _PropertyService> : IHIDFeature
        where _ValueType : unmanaged
        where _Property : HIDV3DevInfoWUnmanaged<_ValueType, _Property>
        where _PropertyService : HIDV3DevInfoWUnmanaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// HIDV3 write-only property; the listener is handed to the property service rather
            /// than called here.
            /// </summary>
            readonly _PropertyService m_PropertyService;
            ServiceIPC m_IPC;
            HIDV3Device m_HID;
            SetResp<_ValueType> m_pListener;

            public WriteOnlyUnmangedHIDV3(ServiceIPC ipc, HIDV3Device hid, SetResp<_ValueType> pListener = null)
            {
                m_IPC = ipc;
                m_HID = hid;
                m_pListener = pListener;
                m_PropertyService = new _PropertyService();
            }

            public bool Register()
            {
                // The listener, the shared constant, false and 0 are passed; this class never
                // reads values back.
                m_PropertyService.Register(m_IPC, m_HID, m_pListener, 56576, false, 0);
                return true;
            }

            public void Unregister()
            {
                // Only the IPC argument is passed, unlike the other V3 templates, which also pass
                // the device.
                m_PropertyService.Unregister(m_IPC);
            }

            public bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            public void Refresh()
            {
                // Do nothing
            }
        }

        // V3: Read-write
        public class ReadWriteHIDV3Service<_ValueType, _ProfileProperty, _Property, _PropertyService> : FRBSControlFeature.FRBSProvider.FRBSFeature, IHIDFeature
         where _ValueType : unmanaged
         where _ProfileProperty : ProfileProperty<_ValueType>, new()
         where _Property : HIDV3DevInfoRWNUnmanaged<_ValueType, _Property>
         where _PropertyService : HIDV3DevInfoRWNUnmanaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// Profile, IPC and a notifying HIDV3 property in one service, plus FRBS registration:
            /// profile changes are written to the device, while device and IPC changes are stored
            /// in the profile, and each path calls the listener and then the hook.
            /// </summary>
            HIDV3Device m_HID;

            IProfile m_Profile;
            _ValueType m_Default;
            Validator<_ValueType> m_pValidator;
            SetResp<_ValueType> m_pListener;
            /// <summary>
            /// Holds the constructor's bSyncCommand and is passed to the property service at
            /// Register.
            /// </summary>
            bool m_bSyncSync;

            readonly protected _PropertyService m_PropertyService;
            readonly protected _ProfileProperty m_ProfileProperty;
            readonly protected ServiceIPC m_IPC;
            readonly protected MessageOwner m_MessageOwner;

            // Writes go to the device at once: no delay is applied.
            public const int DelayDurationMilliseconds = 0;

            /// <summary>
            /// Convenience overload that reorders into the main constructor. Delegate.Combine joins
            /// the listener array into one delegate: [a, null, b] becomes a delegate calling a then
            /// b, and a null or empty array gives null, so no listener.
            /// </summary>
            public ReadWriteHIDV3Service(IProfile profile, MessageOwner messageOwner, ServiceIPC ipc, HIDV3Device hid, int delayTime, SetResp<_ValueType>[] pListeners, BSControlFeature featureID)
                : this(ipc, hid, profile, messageOwner, default, null, (SetResp<_ValueType>)Delegate.Combine(pListeners), false, null, featureID)
            {
            }

            /// <summary>
            /// The main constructor; all optional parts default to off: default value, no
            /// validator, no listener, asynchronous commands, no provider and feature NONE.
            /// </summary>
            public ReadWriteHIDV3Service(ServiceIPC ipc, HIDV3Device hid, IProfile profile, MessageOwner messageOwner, _ValueType defaultValue = default,
                                         Validator<_ValueType> pValidator = null, SetResp<_ValueType> pListener = null, bool bSyncCommand = false, FRBSProvider pProvider = null, BSControlFeature featureID = BSControlFeature.NONE)
                : base(featureID, pProvider)
            {
                m_HID = hid;

                m_Profile = profile;
                m_Default = defaultValue;
                m_pValidator = pValidator;

                m_pListener = pListener;
                m_bSyncSync = bSyncCommand;

                m_PropertyService = new _PropertyService();
                m_ProfileProperty = new _ProfileProperty();
                m_IPC = ipc;
                m_MessageOwner = messageOwner;
            }

            public virtual bool Register()
            {
                // Profile first, so it is registered before either property callback can write
                // into it.
                m_ProfileProperty.Register(m_Profile, m_Default, OnProfilePropertyChanged, false, m_MessageOwner);
                // One service carries both sides: OnIPCPropertyChanged for client writes and
                // OnHIDPropertyChanged for device notifications, starting from m_Default.
                m_PropertyService.Register(m_IPC, m_HID, null, OnIPCPropertyChanged, in m_Default, 56576, m_bSyncSync, 0, OnHIDPropertyChanged, m_pValidator);

                // Feature registration comes last, after both properties are wired.
                OnFeatureRegister();
                return true;
            }

            public virtual void Unregister()
            {
                // Reverse of Register: feature, then property service, then profile.
                OnFeatureUnregister();

                m_PropertyService.Unregister(m_IPC, m_HID);
                m_ProfileProperty.Unregister();
            }

            /// <summary>
            /// Publishes the stored profile value through the property service at profile start.
            /// </summary>
            public virtual void OnProfileStarted()
            {
                m_PropertyService.Notify(m_ProfileProperty.Get());
            }

            public virtual void OnProfileStopped()
            {

            }

            public bool OnHIDOpened()
            {
                m_PropertyService.Enable();
                return true;
            }

            public void OnHIDClosed()
            {
                m_PropertyService.Disable();
            }

            /// <summary>
            /// Any refreshed value arrives through the registered callbacks.
            /// </summary>
            public void Refresh()
            {
                m_PropertyService.Refresh();
            }

            /// <summary>
            /// Profile path: the value is written to the device with Set, then the listener and the
            /// hook run.
            /// </summary>
            protected virtual void OnProfilePropertyChanged(in _ValueType value)
            {
                m_PropertyService.Set(in value);
                m_pListener?.Invoke(in value);

                OnPropertyChanged(in value);
            }

            /// <summary>
            /// Device path: the value is stored in the profile, then the listener and the hook run;
            /// the device is not written back.
            /// </summary>
            protected virtual void OnHIDPropertyChanged(in _ValueType value)
            {
                m_ProfileProperty.Set(in value);
                m_pListener?.Invoke(in value);

                OnPropertyChanged(in value);
            }

            /// <summary>
            /// Client path: the value is stored in the profile, then the listener and the hook run.
            /// </summary>
            protected virtual void OnIPCPropertyChanged(in _ValueType value)
            {
                m_ProfileProperty.Set(in value);
                m_pListener?.Invoke(in value);

                OnPropertyChanged(in value);
            }

            protected virtual void OnPropertyChanged(in _ValueType value)
            {
            }

            /// <summary>
            /// By-value parameter because lambdas cannot capture in parameters. Queued on the
            /// message owner: profile Set, device Set, then the listener; OnPropertyChanged is not
            /// called.
            /// </summary>
            protected void SetProperty(_ValueType value)
            {
                m_MessageOwner.AsyncExecute(() =>
                {
                    m_ProfileProperty.Set(in value);
                    m_PropertyService.Set(in value);
                    m_pListener?.Invoke(in value);
                });
            }

            public override void OnFeatureRouteAction(int value, bool bAction)
            {
                // This service doesn't have RefreshType
            }
        }

        // V3: readonly - Local
        public class ReadonlyLocalHIDV3<_ValueType, _Property, _PropertyService> : ReadonlyLocalUnmanagedHIDV3Service<_ValueType, _Property, _PropertyService>
          where _ValueType : unmanaged
          where _Property : HIDV3DevInfoLocalRNUnmanaged<_ValueType, _Property>
          where _PropertyService : HIDV3DevInfoLocalRNUnmanaged<_ValueType, _Property>.BaseService, new()
        {
            /// <summary>
            /// Local HIDV3 read-only property that reads once when the device opens and resets the
            /// listener to the default value when it closes; Refresh does nothing.
            /// </summary>
            public ReadonlyLocalHIDV3(HIDV3Device hid, SetResp<_ValueType> pListener = null)
                : base(hid, pListener)
            {
            }

            /// <summary>
            /// Execute runs only after the base has enabled the property service and reported
            /// success, so the single read happens on an enabled property.
            /// </summary>
            public override bool OnHIDOpened()
            {
                if (!base.OnHIDOpened())
                    return false;

                m_PropertyService.Execute();
                return true;
            }

            public override void OnHIDClosed()
            {
                // The listener gets default(_ValueType) before the base disables the property, so
                // listeners see the value reset while the service is still enabled.
                OnHIDPropertyChanged(default);
                base.OnHIDClosed();
            }

            /// <summary>
            /// Overrides the base's Execute-on-Refresh, so the only read is the one in OnHIDOpened.
            /// </summary>
            public override void Refresh()
            {
                // Do nothing
            }
        }
    }
}
