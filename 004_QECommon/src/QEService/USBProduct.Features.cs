/*
 * Builds a USB product on top of USBBaseProduct that owns an IPC channel, a profile registered
 * with the product manager, and a set of features sorted into lists by interface. Subclasses call
 * ApplyFeatureList before Create. Create then enables the message owner, starts IPC, registers
 * features, runs the OnCreate hook, starts the profile, sets the status and starts the message
 * processor. Each failure branch undoes the earlier steps in reverse order, and Destroy runs the
 * same teardown. HID, audio and ready events are passed to the matching feature lists, with
 * rollback when a feature fails. While a firmware upgrade is running, HID paths are recorded
 * instead of opened, and they are reopened when the upgrade stops.
 */
using QECommon;
using QECommon.Feature;
using QEDebug;
using QEService.Feature;
using QEUSB;
using System.Runtime.CompilerServices;

namespace QEService
{
    abstract class USBProduct : USBBaseProduct
    {
        protected readonly AsyncServiceIPC m_IPC;
        private ProductProfile? m_pProfile;
        /// <summary>
        /// Fails verification if RegisterProfile returned null in the constructor. Create itself
        /// copes with a null profile by skipping StartProfile.
        /// </summary>
        protected ProductProfile m_Profile
        {
            get
            {
                QE.Verify(m_pProfile != null);
                return m_pProfile;
            }
        }
        /// <summary>
        /// Holds HID paths seen or closed during an upgrade. OnStopUpgrade tries them in insertion
        /// order and then clears the list.
        /// </summary>
        protected readonly List<string> m_UpgradeDevicePath = new List<string>();
        /// <summary>
        /// The full flattened list, with audio child features included. It drives registration and
        /// profile notifications. The three lists below are subsets of it, filtered by interface.
        /// </summary>
        private IFeature[] m_FeatureList = Array.Empty<IFeature>();
        private IProductFeature[] m_ProductFeatureList = Array.Empty<IProductFeature>();
        private IHIDFeature[] m_HIDFeatureList = Array.Empty<IHIDFeature>();
        private IAudioFeature[] m_AudioFeatureList = Array.Empty<IAudioFeature>();

        public USBProduct(USB_PRODUCT_BASE_INFO baseInfo, HIDDevice hidDevice) 
            : base(baseInfo, hidDevice)
        {
            // The IPC channel is only constructed here. Create starts it with the device ID, and
            // Destroy stops it.
            m_IPC = new AsyncServiceIPC(m_MessageProcessor);
            // Registration is per product type. Every failure path in Create and the teardown in
            // Destroy call UnregisterProfile to balance it.
            m_pProfile = m_BaseInfo.ProductManager.RegisterProfile(GetProductType());
        }

        protected override void OnHIDDeviceConnected(string hidDeviceID, uint mediaInterface, ushort usagePage, ushort usage)
        {
            base.OnHIDDeviceConnected(hidDeviceID, mediaInterface, usagePage, usage);
            // Usage pages that IsValidHIDDevice rejects reach only the base handler. With the
            // default override, every usage page is accepted.
            if (IsValidHIDDevice(usagePage))
            {
                // During an upgrade for this FOTA type the interface is left closed. Its path is
                // kept for OnStopUpgrade and reported to the manager instead.
                if (IsStartedUpgrade())
                {
                    Log.Info($"[FOTA] Update path. DeviceID={m_Info.DeviceID}, path={hidDeviceID}");
                    m_UpgradeDevicePath.Add(hidDeviceID);
                    m_BaseInfo.ProductManager.ProductFOTADeviceConnected(m_BaseInfo.VendorID, m_BaseInfo.ProductID, hidDeviceID);
                }
                else
                {
                    OpenHIDDevice(hidDeviceID);
                }
            }
        }

        protected override void OnHIDDeviceDisconnected(string hidDeviceID)
        {
            base.OnHIDDeviceDisconnected(hidDeviceID);
            // Remove does nothing if the path was never recorded, so this is safe for interfaces
            // that were opened normally.
            m_UpgradeDevicePath.Remove(hidDeviceID);
            CloseHIDDevice(hidDeviceID);

            if (IsStartedUpgrade())
            {
                m_BaseInfo.ProductManager.ProductFOTADeviceDisconnected(hidDeviceID);
            }
        }

        public override bool Create()
        {
            // Create expects that no device has been counted as valid yet.
            QE.Verify(m_ValidDeviceCount == 0);

            m_MessageOwner.EnableOwner();

            if (!m_IPC.Start(m_BaseInfo.ProductManager.GetIPCService(), m_Info.DeviceID))
            {
                Log.Error($"IPC start failed. {m_BaseInfo.Device}");
                m_MessageOwner.DisableOwner();
                m_BaseInfo.ProductManager.UnregisterProfile(GetProductType());
                return false;
            }

            if (!OnCreateInternal())
            {
                Log.Error($"Product OnCreateInternal failed. {m_BaseInfo.Device}");
                m_IPC.Stop();
                m_MessageOwner.DisableOwner();
                m_BaseInfo.ProductManager.UnregisterProfile(GetProductType());
                return false;
            }

            if (!OnCreate())
            {
                Log.Error($"Product OnCreate failed. {m_BaseInfo.Device}");
                OnDestroyInternal();
                m_IPC.Stop();
                m_MessageOwner.DisableOwner();
                m_BaseInfo.ProductManager.UnregisterProfile(GetProductType());
                return false;
            }

            // If no profile was registered, StartProfile is skipped and creation continues without
            // one.
            if (m_pProfile != null && !m_BaseInfo.ProductManager.StartProfile(GetProductType()))
            {
                Log.Error($"Profile start failed. {m_BaseInfo.Device}");
                OnDestroy();
                OnDestroyInternal();
                m_IPC.Stop();
                m_MessageOwner.DisableOwner();
                m_BaseInfo.ProductManager.UnregisterProfile(GetProductType());
                return false;
            }

            // The status is READY only when the valid count equals the expected count. For
            // example, an expected count of 2 with 1 valid device gives ONLINE.
            if (m_ValidDeviceCount == m_BaseInfo.ExpectedDeviceCount)
            {
                m_Info.eStatus = DeviceStatus.READY;
            }
            else
            {
                m_Info.eStatus = DeviceStatus.ONLINE;
            }

            // Features are notified before the subclass hook. Teardown reverses this, running
            // OnProfileStopped first and then the features.
            OnProfileStartedInternal();
            OnProfileStarted();

            // The message processor starts last, so its failure branch has to undo every earlier
            // step, including stopping the profile.
            if (!m_MessageProcessor.Start())
            {
                Log.Error($"Msg processor start failed. {m_BaseInfo.Device}");
                OnProfileStopped();
                OnProfileStoppedInternal();
                m_BaseInfo.ProductManager.StopProfile(GetProductType());
                OnDestroy();
                OnDestroyInternal();
                m_BaseInfo.ProductManager.UnregisterProfile(GetProductType());
                m_IPC.Stop();
                m_MessageOwner.DisableOwner();
                return false;
            }

            return true;
        }

        public override void Destroy()
        {
            // Teardown runs only when the base info carries a service; otherwise Destroy does
            // nothing. The steps mirror Create in reverse, and the verification afterwards expects
            // every device to be gone.
            if (m_BaseInfo.Service != null)
            {
                Log.Info($"USBDevice: Serial Number={m_Info.DeviceSerialNumber} destory");
                OnProfileStopped();
                OnProfileStoppedInternal();
                m_BaseInfo.ProductManager.StopProfile(GetProductType());
                OnDestroy();
                OnDestroyInternal();
                m_IPC.Stop();
                m_MessageProcessor.Stop(true);
                m_MessageOwner.DisableOwner();
                m_BaseInfo.ProductManager.UnregisterProfile(GetProductType());

                QE.Verify(m_ValidDeviceCount == 0);
            }
        }

        protected override string GetDeviceID(in QEUSB.DEVICE_INFO deviceInfo)
        {
            // The device ID is the product type, a slash, and the ID from the device info.
            return $"{GetProductType()}/{deviceInfo.ID}";
        }

        /// <summary>
        /// Flattens the given features one level deep. Each audio feature's children are inserted
        /// right after it, so an input of [A (audio, children C1 and C2), H] gives [A, C1, C2, H].
        /// The product and HID lists are filtered from this flattened list, children included. The
        /// audio list holds only the top-level audio features. Results are appended to the existing
        /// arrays, so a second call adds to them rather than replacing them.
        /// </summary>
        protected void ApplyFeatureList(IFeature[] featureList)
        {
            var cascadingList = new List<IFeature>();
            var audioFeatureList = new List<IAudioFeature>();
            foreach (var feature in featureList)
            {
                cascadingList.Add(feature);

                if (feature is IAudioFeature audioFeature)
                {
                    audioFeatureList.Add(audioFeature);
                    cascadingList.AddRange(audioFeature.GetChildFeatureList());
                }
            }

            var productFeature = new List<IProductFeature>();
            productFeature.AddRange(cascadingList.Where(feature => feature is IProductFeature).Select(feature => ((IProductFeature)feature)));
            var productFeatureList = productFeature.ToArray();

            var hidFeature = new List<IHIDFeature>();
            hidFeature.AddRange(cascadingList.Where(feature => feature is IHIDFeature).Select(feature => ((IHIDFeature)feature)));
            var hidFeatureList = hidFeature.ToArray();
            
            m_FeatureList = [.. m_FeatureList, .. cascadingList];
            m_ProductFeatureList = [.. m_ProductFeatureList, .. productFeatureList];
            m_AudioFeatureList = [.. m_AudioFeatureList, .. audioFeatureList];
            m_HIDFeatureList = [.. m_HIDFeatureList, .. hidFeatureList];
        }

        /// <summary>
        /// Registers features in list order. If the feature at index i fails, features i-1 down to
        /// 0 are unregistered and the failed feature itself is not. For example, a failure at index
        /// 2 unregisters index 1 and then index 0.
        /// </summary>
        private bool OnCreateInternal()
        {
            for (int i = 0; i < m_FeatureList.Length; ++i)
            {
                // The message passed to Verify is the text of the element being checked.
                QE.Verify(m_FeatureList[i] != null, $"{m_FeatureList[i]}");
                if (!m_FeatureList[i].Register())
                {
                    Log.Error($"[Feature] Register failed! [{m_FeatureList[i]}] ");
                    for (int prev = i - 1; prev >= 0; --prev)
                    {
                        m_FeatureList[prev].Unregister();
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unregisters every feature in the reverse of registration order.
        /// </summary>
        private void OnDestroyInternal()
        {
            foreach (var feature in m_FeatureList.Reverse())
            {
                feature.Unregister();
            }
        }
        
        private void OnProfileStartedInternal()
        {
            foreach (var feature in m_FeatureList)
            {
                feature.OnProfileStarted();
            }
        }

        private void OnProfileStoppedInternal()
        {
            foreach (var feature in m_FeatureList.Reverse())
            {
                feature.OnProfileStopped();
            }
        }

        /// <summary>
        /// Ready runs the base first and then the features. OnNotReady mirrors this, running the
        /// features first and the base last.
        /// </summary>
        public override void OnReady()
        {
            base.OnReady();
            for (int i = 0; i < m_ProductFeatureList.Length; ++i)
            {
                m_ProductFeatureList[i].OnProductReady();
            }
        }

        public override void OnNotReady()
        {
            for (int i = 0; i < m_ProductFeatureList.Length; ++i)
            {
                m_ProductFeatureList[i].OnProductNotReady();
            }
            base.OnNotReady();
        }

        /// <summary>
        /// Base opening must succeed before any HID feature is told. If a feature fails, only the
        /// features before it get OnHIDClosed, in reverse order. The base open is not undone here.
        /// </summary>
        protected override bool OnHIDDeviceOpened()
        {
            if (!base.OnHIDDeviceOpened())
            {
                return false;
            }

            for (int i = 0; i < m_HIDFeatureList.Length; ++i)
            {
                if (!m_HIDFeatureList[i].OnHIDOpened())
                {
                    Log.Error($"[Feature] OnHIDOpened failed! [{m_HIDFeatureList[i]}] ");
                    for (int prev = i - 1; prev >= 0; --prev)
                    {
                        m_HIDFeatureList[prev].OnHIDClosed();
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Closes the HID features in reverse order before the base close, mirroring
        /// OnHIDDeviceOpened.
        /// </summary>
        protected override void OnHIDDeviceClosed()
        {
            for (int i = m_HIDFeatureList.Length - 1; i >= 0; --i)
            {
                m_HIDFeatureList[i].OnHIDClosed();
            }

            base.OnHIDDeviceClosed();
        }

        /// <summary>
        /// Calls Refresh on each HID feature in list order.
        /// </summary>
        protected void RefreshHIDCommand()
        {
            for (int i = 0; i < m_HIDFeatureList.Length; ++i)
            {
                m_HIDFeatureList[i].Refresh();
            }
        }

        /// <summary>
        /// Every audio feature must accept the device before the base is told. On the first
        /// failure, the features before it are disconnected in reverse order, ExpectedFailed is
        /// called, and the base handler is skipped.
        /// </summary>
        protected override void OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
        {
            for (int i = 0; i < m_AudioFeatureList.Length; ++i)
            {
                if (!m_AudioFeatureList[i].OnAudioDeviceConnected(audioDeviceID, mediaInterface, bCapture))
                {
                    Log.Error($"[Feature] OnAudioDeviceConnected failed! [{m_AudioFeatureList[i]}] ");
                    for (int prev = i - 1; prev >= 0; --prev)
                    {
                        m_AudioFeatureList[prev].OnAudioDeviceDisconnected(audioDeviceID, bCapture);
                    }

                    ExpectedFailed();
                    return;
                }
            }

            base.OnAudioDeviceConnected(audioDeviceID, mediaInterface, bCapture);
        }

        /// <summary>
        /// Disconnects the features in reverse order and then notifies the base, mirroring
        /// OnAudioDeviceConnected.
        /// </summary>
        protected override void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
        {
            for (int i = m_AudioFeatureList.Length - 1; i >= 0; --i)
            {
                m_AudioFeatureList[i].OnAudioDeviceDisconnected(audioDeviceID, bCapture);
            }
            base.OnAudioDeviceDisconnected(audioDeviceID, bCapture);
        }

        protected virtual bool TryNotifyFOTAFinished()
        {
            return m_BaseInfo.ProductManager.TryNotifyFOTAFinished(GetFOTAProductType());
        }

        protected virtual void OnProfileStarted()
        {
        }

        protected virtual void OnProfileStopped()
        {
        }

        /// <summary>
        /// Subclasses narrow which usage pages get opened. The default accepts all of them.
        /// </summary>
        protected virtual bool IsValidHIDDevice(ushort usagePage)
        {
            return true;
        }

        public override DEVICE_INFO GetFOTADeviceInfo()
        {
            return new DEVICE_INFO
            {
                VendorID = m_BaseInfo.VendorID,
                ProductID = m_BaseInfo.ProductID,
                DeviceID = m_Info.DeviceID,
                ProductName = GetFOTAProductType(),
                DevicePath = m_HIDDevice.GetPath(),
                SerialNumber = m_Info.DeviceSerialNumber,
            };
        }

        /// <summary>
        /// Upgrade start and stop are queued through AsyncExecute on the message owner instead of
        /// running on the caller's thread.
        /// </summary>
        public override void OnStartProductUpgrade()
        {
            m_MessageOwner.AsyncExecute(OnStartUpgrade, null);
        }

        public override void OnStopProductUpgrade()
        {
            m_MessageOwner.AsyncExecute(OnStopUpgrade, null);
        }

        /// <summary>
        /// The open HID path is recorded before it is closed, so that OnStopUpgrade can reopen the
        /// same interface.
        /// </summary>
        protected virtual void OnStartUpgrade()
        {
            Log.Info($"[FOTA] Start upgrade. Force disconnect device, path={m_HIDDevice.GetPath()}");
            if (m_HIDDevice.IsOpened())
            {
                m_UpgradeDevicePath.Add(m_HIDDevice.GetPath());
                CloseHIDDevice(m_HIDDevice.GetPath());
            }

        }

        protected virtual void OnStopUpgrade()
        {
            Log.Info($"[FOTA] Stop upgrade. Reconnect device, path count={m_UpgradeDevicePath.Count}");
            // Reopening is tried only when paths were recorded and no HID path is currently set.
            // Each path is tried in order until one opens. The loop also stops early once the HID
            // device info list is empty.
            if (m_UpgradeDevicePath.Count > 0 && m_HIDDevice.GetPath().Length == 0)
            {
                foreach (var path in m_UpgradeDevicePath)
                {
                    if (OpenHIDDevice(path))
                    {
                        break;
                    }
                    else if (m_HIDDeviceInfoList.Count == 0)
                    {
                        // All device disconnected.
                        break;
                    }
                }
            }

            // FOTA completion is reported only when a device is open again. The recorded paths are
            // cleared in either case.
            if (m_HIDDevice.IsOpened())
            {
                TryNotifyFOTAFinished();
            }

            m_UpgradeDevicePath.Clear();
        }

        /// <summary>
        /// Upgrade state is kept per FOTA product type and is queried from the product manager.
        /// </summary>
        protected virtual bool IsStartedUpgrade()
        {
            return m_BaseInfo.ProductManager.IsStartedUpgrade(GetFOTAProductType());
        }
    }
}
