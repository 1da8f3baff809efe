/*
 * Binds a USB device handle and turns its connect and disconnect events into product-level
 * readiness reports, for the whole device and for its audio and HID sub-devices. USBDevice passes
 * each QEUSB.Device event to an IUSBDeviceCallbacks, which USBBaseProduct implements by queuing a
 * handler onto its own message thread through MessageOwner. On that thread the handlers record
 * sub-devices in sorted lists and count arrivals against an expected count. ProductManager is told
 * when the product is ready, not ready, failed or offline. Create must enable the message owner
 * before the processor starts, and Destroy disables it only after the processor stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;

using QECommon;
using QEDebug;
using QEUSB;
using QEService.Feature;

namespace QEService
{
    /// <summary>
    /// Each override passes its arguments unchanged to the callbacks given at construction and does
    /// no work of its own.
    /// </summary>
    class USBDevice : QEUSB.Device
    {
        private readonly IUSBDeviceCallbacks m_Callbacks;

        public USBDevice( IUSBDeviceCallbacks callbacks )
        {
            m_Callbacks = callbacks;
        }

        protected override void OnDeviceDisconnected()
        {
            m_Callbacks.DeviceDisconnected();
        }

        protected override void OnAudioDeviceConnected( string audioDeviceID, uint mediaInterface, bool bCapture )
        {
            m_Callbacks.AudioDeviceConnected( audioDeviceID, mediaInterface, bCapture );
        }

        protected override void OnAudioDeviceDisconnected( string audioDeviceID, bool bCapture )
        {
            m_Callbacks.AudioDeviceDisconnected( audioDeviceID, bCapture );
        }

        protected override void OnHIDDeviceConnected( string hidDeviceID, uint mediaInterface, ushort usagePage, ushort usage )
        {
            m_Callbacks.HIDDeviceConnected( hidDeviceID, mediaInterface, usagePage, usage );
        }

        protected override void OnHIDDeviceDisconnected( string hidDeviceID )
        {
            m_Callbacks.HIDDeviceDisconnected( hidDeviceID );
        }
    }

    /// <summary>
    /// Owns the binding between a raw device handle and the USBDevice event adapter: Create binds
    /// and Destroy unbinds.
    /// </summary>
    class HardwareUSBProduct
    {
        private readonly USBDevice m_USBDevice;

        public HardwareUSBProduct( IUSBDeviceCallbacks callbacks )
        {
            m_USBDevice = new USBDevice( callbacks );
        }

        /// <summary>
        /// Returns false and logs when Bind fails; nothing else has been acquired yet, so there is
        /// nothing to undo.
        /// </summary>
        public bool Create( nint hDevice )
        {
            if ( !m_USBDevice.Bind( hDevice ) )
            {
                Log.Error( "Bind usb device failed!" );
                return false;
            }
            return true;
        }
        public void Destroy()
        {
            m_USBDevice.Unbind();
        }
    }

    /// <summary>
    /// Device, Service and ProductManager are fixed at construction, while the identity fields stay
    /// writable so SetData can fill them in afterwards.
    /// </summary>
    struct USB_PRODUCT_BASE_INFO
    {
        public readonly nint Device;
        public readonly Service Service;
        public readonly ProductManager ProductManager;

        public string ProductType;
        public ushort VendorID;
        public ushort ProductID;
        public DeviceConnectType ConnectType;
        /// <summary>
        /// Number of sub-device arrivals needed before ProductManager.DeviceReady fires. Arrivals
        /// are audio connections plus successful HID opens, so one audio endpoint and one opened
        /// HID interface need a count of 2.
        /// </summary>
        public uint ExpectedDeviceCount;

        public USB_PRODUCT_BASE_INFO( nint hDevice, Service service, ProductManager productManager,
            string productType = "", ushort vendorID = 0, ushort productID = 0,
            DeviceConnectType connectType = DeviceConnectType.UNDEFINED, uint expectedDeviceCount = 1 )
        {
            Device = hDevice;
            Service = service;
            ProductManager = productManager;
            ProductType = productType;
            VendorID = vendorID;
            ProductID = productID;
            ConnectType = connectType;
            ExpectedDeviceCount = expectedDeviceCount;
        }
        /// <summary>
        /// As a struct method, this changes only the instance it is called on, so it must run
        /// before the value is handed to USBBaseProduct, which keeps its own copy.
        /// </summary>
        public void SetData( string productType, ushort vendorID, ushort productID,
            DeviceConnectType connectType, uint expectedDeviceCount = 1 )
        {
            ProductType = productType;
            VendorID = vendorID;
            ProductID = productID;
            ConnectType = connectType;
            ExpectedDeviceCount = expectedDeviceCount;
        }
    }

    /// <summary>
    /// Base for USB products: the public callback methods run on the notifying thread and only
    /// queue work, while every protected On* handler runs on the message thread and checks this
    /// with QE.Verify.
    /// </summary>
    abstract class USBBaseProduct : IProduct, IUSBDeviceCallbacks
    {
        public struct AUDIO_DEVICE_INFO
        {
            public uint MediaInterface;
            public bool bCapture;
        };
        public struct HID_DEVICE_INFO
        {
            public uint MediaInterface;
            public ushort UsagePage;
            public ushort Usage;
        };

        protected readonly USB_PRODUCT_BASE_INFO m_BaseInfo;

        protected PRODUCT_INFO m_Info;

        protected readonly HIDDevice m_HIDDevice;
        protected string m_DevicePath = string.Empty;

        protected readonly RCManager m_RCManager;
        protected readonly FootstepManager m_FootstepManager;

        /// <summary>
        /// Stays within 0..ExpectedDeviceCount, and only ExpectedOnline and ExpectedOffline change
        /// it, both on the message thread.
        /// </summary>
        protected volatile uint m_ValidDeviceCount = 0;
        /// <summary>
        /// Keyed by sub-device ID; the connect handlers verify that an ID is not added twice, and
        /// ExpectedFailed drains both lists in key order.
        /// </summary>
        protected readonly SortedList<string, AUDIO_DEVICE_INFO> m_AudioDeviceInfoList = new();
        protected readonly SortedList<string, HID_DEVICE_INFO> m_HIDDeviceInfoList = new();

        protected bool m_bWirelessConnected = false;

        protected readonly MessageProcessor m_MessageProcessor = new();
        protected readonly MessageOwner m_MessageOwner;

        /// <summary>
        /// Reads the device descriptor from the handle and verifies that its product ID matches the
        /// configured one. It then builds m_Info from the descriptor and attaches the HID device to
        /// this product's message processor.
        /// </summary>
        public USBBaseProduct( USB_PRODUCT_BASE_INFO baseInfo, HIDDevice hidDevice )
        {
            QE.Verify( baseInfo.ExpectedDeviceCount > 0 );

            m_BaseInfo = baseInfo;

            var deviceInfo = GetDeviceInfo( baseInfo.Device );
            QE.Verify( deviceInfo.ProductID == baseInfo.ProductID );

            Log.Info( "USBDevice: Serial Number=" + deviceInfo.SerialNumber );
            m_Info = new()
            {
                DeviceSerialNumber = deviceInfo.SerialNumber,
                ProductID = deviceInfo.ProductID,
                VendorID = deviceInfo.VendorID,
                DeviceID = GetDeviceID( in deviceInfo ),
                ProductType = GetProductType()
            };

            m_HIDDevice = hidDevice;

            m_RCManager = baseInfo.ProductManager.GetRCManager();
            m_FootstepManager = baseInfo.ProductManager.GetFootstepManager();

            // The connect type comes from the configuration, not from the descriptor read above.
            m_Info.eConnectType = m_BaseInfo.ConnectType;

            m_MessageOwner = new MessageOwner( m_MessageProcessor );

            m_HIDDevice.Setup( m_MessageProcessor );
        }

        /// <summary>
        /// Logs the descriptor, then asks the manager to bring this product online; a refusal is
        /// logged and returned as false.
        /// </summary>
        public bool DeviceConnected( ProductManager manager, Service service, nint hDevice )
        {
            var deviceInfo = GetDeviceInfo( hDevice );
            Log.Info( $"OnDeviceConnected: {deviceInfo.ID} {hDevice}" );
            if ( !manager.DeviceOnline( this ) )
            {
                Log.Error( $"Device create failed! {hDevice}" );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the other callbacks, this does not return right after queuing: it then calls
        /// WaitStop on the message processor.
        /// </summary>
        public void DeviceDisconnected()
        {
            m_MessageOwner.AsyncExecute( OnDeviceDisconnected );
            m_MessageProcessor.WaitStop();
        }

        /// <summary>
        /// The arguments are captured in a closure and the handler runs later on the message
        /// thread.
        /// </summary>
        public void AudioDeviceConnected( string audioDeviceID, uint mediaInterface, bool bCapture )
        {
            m_MessageOwner.AsyncExecute( () => { OnAudioDeviceConnected( audioDeviceID, mediaInterface, bCapture ); } );
        }

        public void AudioDeviceDisconnected( string audioDeviceID, bool bCapture )
        {
            m_MessageOwner.AsyncExecute( () => { OnAudioDeviceDisconnected( audioDeviceID, bCapture ); } );
        }

        public void HIDDeviceConnected( string hidDeviceID, uint mediaInterface, ushort usagePage, ushort usage )
        {
            m_MessageOwner.AsyncExecute( () => { OnHIDDeviceConnected( hidDeviceID, mediaInterface, usagePage, usage ); } );
        }

        /// <summary>
        /// OnBreakHidOperation runs on the notifying thread, before the queued disconnect handler,
        /// so a derived class can react before that handler runs.
        /// </summary>
        public void HIDDeviceDisconnected( string hidDeviceID )
        {
            OnBreakHidOperation();
            m_MessageOwner.AsyncExecute( () => { OnHIDDeviceDisconnected( hidDeviceID ); } );
        }

        protected virtual void OnBreakHidOperation()
        {

        }

        /// <summary>
        /// Expects every sub-device to be gone already and verifies that the valid count is back to
        /// 0 after reporting the product offline.
        /// </summary>
        protected virtual void OnDeviceDisconnected()
        {
            Log.Info( m_Info.ProductType + " OnDeviceDisconnected " + m_Info.DeviceID );

            QE.Verify( m_MessageProcessor.IsWorkThread() );

            m_BaseInfo.ProductManager.DeviceOffline( m_Info.DeviceID );

            QE.Verify( m_ValidDeviceCount == 0 );
        }

        /// <summary>
        /// A duplicate audio ID fails verification. Each new audio endpoint counts towards
        /// readiness through ExpectedOnline.
        /// </summary>
        protected virtual void OnAudioDeviceConnected( string audioDeviceID, uint mediaInterface, bool bCapture )
        {
            Log.Info( $"{m_Info.ProductType} OnAudioDeviceConnected: {audioDeviceID}, MI: {mediaInterface}, {( bCapture ? "Capture" : "Render" )}" );

            QE.Verify( m_MessageProcessor.IsWorkThread() );
            QE.Verify( !m_AudioDeviceInfoList.ContainsKey( audioDeviceID ) );

            m_AudioDeviceInfoList.Add( audioDeviceID, new AUDIO_DEVICE_INFO { bCapture = bCapture, MediaInterface = mediaInterface } );

            ExpectedOnline();
        }

        protected virtual void OnAudioDeviceDisconnected( string audioDeviceID, bool bCapture )
        {
            Log.Info( $"{m_Info.ProductType} OnAudioDeviceDisconnected: {audioDeviceID}, {( bCapture ? "Capture" : "Render" )}" );

            QE.Verify( m_MessageProcessor.IsWorkThread() );
            QE.Verify( m_AudioDeviceInfoList.ContainsKey( audioDeviceID ) );

            m_AudioDeviceInfoList.Remove( audioDeviceID );

            ExpectedOffline();
        }

        /// <summary>
        /// Only records the interface; it does not count towards readiness until a derived class
        /// opens it with OpenHIDDevice.
        /// </summary>
        protected virtual void OnHIDDeviceConnected( string hidDeviceID, uint mediaInterface, ushort usagePage, ushort usage )
        {
            Log.Info( $"{m_Info.ProductType} OnHIDDeviceConnected: {hidDeviceID} {mediaInterface} {usagePage} {usage}" );

            QE.Verify( m_MessageProcessor.IsWorkThread() );
            QE.Verify( !m_HIDDeviceInfoList.ContainsKey( hidDeviceID ) );

            m_HIDDeviceInfoList.Add( hidDeviceID, new HID_DEVICE_INFO
            {
                MediaInterface = mediaInterface,
                UsagePage = usagePage,
                Usage = usage
            } );
        }

        protected virtual void OnHIDDeviceDisconnected( string hidDeviceID )
        {
            Log.Info( m_Info.ProductType + " OnHIDDeviceDisconnected: " + hidDeviceID );

            QE.Verify( m_MessageProcessor.IsWorkThread() );
            QE.Verify( m_HIDDeviceInfoList.ContainsKey( hidDeviceID ) );

            m_HIDDeviceInfoList.Remove( hidDeviceID );
        }

        /// <summary>
        /// If OnCreate fails, only the owner is disabled. If the processor then fails to start,
        /// OnDestroy runs first to undo OnCreate.
        /// </summary>
        public virtual bool Create()
        {
            m_MessageOwner.EnableOwner();  // 必须在消息线程启动前做完
            if ( !OnCreate() )
            {
                m_MessageOwner.DisableOwner();
                return false;
            }
            if ( !m_MessageProcessor.Start() )
            {
                OnDestroy();
                m_MessageOwner.DisableOwner();
                return false;
            }

            return true;
        }
        /// <summary>
        /// Acts only when the processor was started, so a second Destroy, or a Destroy after a
        /// failed Create, does nothing. OnDestroy runs while the message thread is still alive.
        /// </summary>
        public virtual void Destroy()
        {
            if ( m_MessageProcessor.IsStarted() )
            {
                OnDestroy();

                m_MessageProcessor.Stop();
                m_MessageOwner.DisableOwner();  // 必须在消息线程停止后做
            }
        }

        /// <summary>
        /// Default identity is the descriptor ID; overrides are consulted from the constructor when
        /// m_Info is built.
        /// </summary>
        protected virtual string GetDeviceID( in QEUSB.DEVICE_INFO deviceInfo )
        {
            return deviceInfo.ID;
        }

        /// <summary>
        /// Returns a reference, so callers read and modify m_Info in place rather than a copy.
        /// </summary>
        public ref PRODUCT_INFO GetProductInfo()
        {
            return ref m_Info;
        }

        /// <summary>
        /// Matches against the configured IDs, not the values read from the device.
        /// </summary>
        bool IProduct.IsValidDevice( ushort vid, ushort pid )
        {
            return ( m_BaseInfo.ProductID == pid ) && ( m_BaseInfo.VendorID == vid );
        }

        public virtual void OnStartProductUpgrade()
        {
        }

        public virtual void OnStopProductUpgrade()
        {
        }

        public string GetProductType()
        {
            return m_BaseInfo.ProductType;
        }

        public virtual string GetFOTAProductType()
        {
            return GetProductType();
        }

        protected virtual bool OnCreate()
        {
            return true;
        }

        protected virtual void OnLoadResource()
        {

        }

        protected virtual void OnDestroy()
        {
            QE.Verify( m_BaseInfo.Service != null );
        }

        protected virtual QEUSB.DEVICE_INFO GetDeviceInfo( nint hDevice )
        {
            return QEUSB.Device.GetDeviceInfo( hDevice );
        }

        /// <summary>
        /// DevicePath is empty unless an HID interface has been accepted by OpenHIDDevice.
        /// </summary>
        public virtual DEVICE_INFO GetFOTADeviceInfo()
        {
            return new DEVICE_INFO
            {
                VendorID = m_BaseInfo.VendorID,
                ProductID = m_BaseInfo.ProductID,
                DeviceID = m_Info.DeviceID,
                ProductName = GetFOTAProductType(),
                DevicePath = m_DevicePath,
                SerialNumber = m_Info.DeviceSerialNumber
            };
        }

        protected virtual bool OnHIDDeviceOpened()
        {
            return true;
        }

        protected virtual void OnHIDDeviceClosed()
        {

        }

        protected void FOTADeviceReady()
        {
            var info = GetFOTADeviceInfo();
            m_BaseInfo.ProductManager.ProductFOTADeviceReady( in info );
        }

        protected void FOTADeviceNotReady( string path )
        {
            m_BaseInfo.ProductManager.ProductFOTADeviceNotReady( m_BaseInfo.VendorID, m_BaseInfo.ProductID, path );
        }

        /// <summary>
        /// Overloads for the two HID device types, both forwarded to the manager unchanged.
        /// </summary>
        protected void CalibrationDeviceReady( in HIDV1Device hid )
        {
            m_BaseInfo.ProductManager.CalibrationDeviceReady( in hid );
        }
        protected void CalibrationDeviceReady( in HIDV3Device hid )
        {
            m_BaseInfo.ProductManager.CalibrationDeviceReady( in hid );
        }
        protected void CalibrationDeviceUnready()
        {
            m_BaseInfo.ProductManager.CalibrationDeviceUnready();
        }

        protected void CalibrationAudioDeviceReady( string audioDeviceID, bool bCapture )
        {
            m_BaseInfo.ProductManager.CalibrationAudioDeviceReady( audioDeviceID, bCapture );
        }
        protected void CalibrationAudioDeviceUnready( string audioDeviceID, bool bCapture )
        {
            m_BaseInfo.ProductManager.CalibrationAudioDeviceUnready( audioDeviceID, bCapture );
        }

        /// <summary>
        /// Checks the limit before incrementing, so the count cannot pass the expected value. With
        /// an expected count of 2, the first call moves 0 to 1 and reports nothing, and the second
        /// moves 1 to 2 and reports DeviceReady.
        /// </summary>
        protected void ExpectedOnline()
        {
            QE.Verify( m_ValidDeviceCount < m_BaseInfo.ExpectedDeviceCount );
            QE.Verify( m_MessageProcessor.IsWorkThread() );

            ++m_ValidDeviceCount;
            if ( m_ValidDeviceCount == m_BaseInfo.ExpectedDeviceCount )
            {
                m_BaseInfo.ProductManager.DeviceReady( m_Info.DeviceID );
            }
        }

        /// <summary>
        /// Compares before decrementing, so DeviceNotReady fires only when leaving the full count.
        /// With an expected count of 2, going from 2 to 1 reports it, and going from 1 to 0 reports
        /// nothing.
        /// </summary>
        protected void ExpectedOffline()
        {
            QE.Verify( m_ValidDeviceCount > 0 );
            QE.Verify( m_MessageProcessor.IsWorkThread() );

            if ( m_ValidDeviceCount == m_BaseInfo.ExpectedDeviceCount )
            {
                m_BaseInfo.ProductManager.DeviceNotReady( m_Info.DeviceID );
            }
            --m_ValidDeviceCount;
        }

        /// <summary>
        /// Tears down every recorded sub-device through the virtual disconnect handlers, then
        /// reports DeviceFailed. Each audio removal also decrements the valid count through
        /// ExpectedOffline.
        /// </summary>
        protected void ExpectedFailed()
        {
            QE.Verify( m_ValidDeviceCount <= m_BaseInfo.ExpectedDeviceCount );
            QE.Verify( m_MessageProcessor.IsWorkThread() );

            // Each handler call must remove the entry it is given, or these loops never end;
            // overrides have to keep that rule.
            while ( m_AudioDeviceInfoList.Count > 0 )
            {
                OnAudioDeviceDisconnected( m_AudioDeviceInfoList.First().Key, m_AudioDeviceInfoList.First().Value.bCapture );
            }

            while ( m_HIDDeviceInfoList.Count > 0 )
            {
                OnHIDDeviceDisconnected( m_HIDDeviceInfoList.Keys[0] );
            }

            m_BaseInfo.ProductManager.DeviceFailed( m_Info.DeviceID );
        }

        /// <summary>
        /// Returns false without counting when an HID device is already open, and also when
        /// VerifyHID or OnHIDDeviceOpened rejects it; in the last two cases the handle is closed
        /// again. Only a failed Open escalates to ExpectedFailed, which tears down all sub-devices.
        /// </summary>
        protected bool OpenHIDDevice( string hidDeviceID )
        {
            QE.Verify( hidDeviceID.Length != 0 );
            QE.Verify( m_HIDDevice != null );
            if ( m_HIDDevice.IsOpened() )
            {
                Log.Warning( "HID device is opened, opened path=" + m_HIDDevice.GetPath() + ", current path=" + hidDeviceID );
                return false;
            }

            if ( m_HIDDevice.Open( hidDeviceID ) )
            {
                if ( VerifyHID() )
                {

                    if ( !OnHIDDeviceOpened() )
                    {
                        m_HIDDevice.Close();
                        return false;
                    }
                    // The path is stored only after both checks pass, so GetFOTADeviceInfo never
                    // reports a rejected interface.
                    m_DevicePath = hidDeviceID;
                    ExpectedOnline();
                    return true;
                }
                else
                {
                    m_HIDDevice.Close();
                    return false;
                }
            }
            else
            {
                Log.Warning( "open hid : " + hidDeviceID + " failed." );
                ExpectedFailed();
                return false;
            }
        }

        /// <summary>
        /// Does nothing unless the given ID is the path that is currently open, so closing some
        /// other interface leaves the count alone. OnHIDDeviceClosed runs while the handle is still
        /// open.
        /// </summary>
        protected void CloseHIDDevice( string hidDeviceID )
        {
            if ( m_HIDDevice.IsOpened() && ( m_HIDDevice.GetPath() == hidDeviceID ) )
            {
                OnHIDDeviceClosed();
                m_DevicePath = string.Empty;
                m_HIDDevice.Close();
                ExpectedOffline();
            }
        }

        /// <summary>
        /// Returning false here makes OpenHIDDevice close the device and return false without
        /// counting it.
        /// </summary>
        protected virtual bool VerifyHID()
        {
            return true;
        }

        public virtual void OnReady()
        {
        }

        public virtual void OnNotReady()
        {
        }
    }
}
