using static FeatureRoute.FRBSControlFeature;
using QECommon;
using QECommon.Feature;
using QEDebug;
using QEService.Feature;
using static QEService.Feature.AirohaEqFeature;
using static QEService.Feature.AirohaExRenderEqFeature;
using static QEService.Feature.AudioFeature;
using static QEService.Feature.MiscFeature;
using static QEService.Feature.SpatialSoundFeature;
using System.Collections.Concurrent;
using static QEService.Feature.QuantumCaptureEqFeature;

namespace QEService
{
    class Q950Series
    {

        const string Q950_CALIBRATION_PRODUCT_TYPE = "Q950Calibration";

        const string Q950X_CALIBRATION_PRODUCT_TYPE = "Q950XCalibration";

        public Q950Series()
        {
        }

        public class ProductQ950Base : HIDV3USBProduct, IProductListener
        {
            protected const ushort MIC_VOLUME_RATE = 100;
            protected const byte MAX_VOLUME_INDEX = 100;
            readonly IOverlayControlPropertyListened m_pIOverlayControlPropertyListened = null;
            readonly IProxyProductListener m_pProxyListener = null;
            protected readonly Feature.AirohaExRenderEqFeature.Service m_AirohaExRenderEqFeature = null;
            readonly CalibrationCaptureDevice m_CalibrationCaptureDeviceProp = null;
            readonly CalibrationRenderDevice m_CalibrationRenderDeviceProp = null;
            readonly string m_CalibrationProductName = null;
            bool m_bIsCalibrating = false;
            ProductQ950Calibration.Product m_pCalibrationProduct = null;
            readonly FRBSProvider m_BSCrossControlProvider = null;
            protected readonly CaptureSessionFeature m_CaptureAudioDevice = null;

            protected override void OnDestroy()
            {
                m_BaseInfo.ProductManager.UnsubscribeProduct(m_CalibrationProductName);
                base.OnDestroy();
            }

            protected override void OnProfileStarted()
            {
                base.OnProfileStarted();

                m_AirohaExRenderEqFeature.InitEQPresetData();
            }

            protected override bool OnHIDDeviceOpened()
            {
                if (!base.OnHIDDeviceOpened())
                {
                    return false;
                }

                RefreshHIDCommand();

                m_BaseInfo.ProductManager.ProductProfileSyncReady();

                return true;
            }

            void OnCalibrationStateChanged(in HIDV3_OPERATION_STATUS status)
            {
                if (status.Start)
                {
                    m_BaseInfo.ProductManager.SubscribeProduct(m_CalibrationProductName, this);
                }
                else
                {
                    m_BaseInfo.ProductManager.UnsubscribeProduct(m_CalibrationProductName);

                    if (m_bIsCalibrating)
                    {
                        QE.Verify(m_pCalibrationProduct != null);
                        m_bIsCalibrating = false;
                        m_pCalibrationProduct.StopCalibration();
                        m_pCalibrationProduct = null;
                    }
                }
            }

            public override void OnReady() 
            {
                base.OnReady();
                m_pProxyListener?.OnPairedProductReady(true);
            }
            public override void OnNotReady() 
            {
                m_pProxyListener?.OnPairedProductReady(false);
                base.OnNotReady();
            }

            public void OnProductReady(IProduct product)
            {
                QE.Verify(product is ProductQ950Calibration.Product);

                m_pCalibrationProduct = (ProductQ950Calibration.Product)product;
                m_bIsCalibrating = true;

                m_CalibrationRenderDeviceProp.Ready(m_pCalibrationProduct.GetRenderDevicePath());
                m_CalibrationCaptureDeviceProp.Ready(m_pCalibrationProduct.GetCaptureDevicePath());
            }

            public void OnProductNotReady(IProduct product)
            {
                QE.Verify(product == m_pCalibrationProduct);

                m_bIsCalibrating = false;

                m_CalibrationRenderDeviceProp.NotReady(m_pCalibrationProduct.GetRenderDevicePath());
                m_CalibrationCaptureDeviceProp.NotReady(m_pCalibrationProduct.GetCaptureDevicePath());

                m_BaseInfo.ProductManager.UnsubscribeProduct(m_CalibrationProductName);
            }

            protected readonly static QECommon.GestureControlType[] GESTURE_CONTROL_TYPE_LIST = [
                GestureControlType.DIAL_1,
                GestureControlType.DIAL_2,
                GestureControlType.BUTTON_SHORT_PRESS,
                GestureControlType.BUTTON_LONG_PRESS,
                GestureControlType.BUTTON_DOUBLE_PRESS,
                GestureControlType.BUTTON2_SHORT_PRESS,
                GestureControlType.BUTTON2_LONG_PRESS,
                GestureControlType.BUTTON2_DOUBLE_PRESS
                ];

            protected readonly static GESTURE_CONTROL_ITEM[] DEFAULT_GESTURE_VALUE = [
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.DIAL_1, eAction = GestureActionType.NONE },
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.DIAL_2, eAction = GestureActionType.NONE },
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.BUTTON_SHORT_PRESS, eAction = GestureActionType.NONE },
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.BUTTON_LONG_PRESS, eAction = GestureActionType.NONE },
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.BUTTON_DOUBLE_PRESS, eAction = GestureActionType.NONE },
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.BUTTON2_SHORT_PRESS, eAction = GestureActionType.NONE },
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.BUTTON2_LONG_PRESS, eAction = GestureActionType.NONE },
                new GESTURE_CONTROL_ITEM{ eControl = GestureControlType.BUTTON2_DOUBLE_PRESS, eAction = GestureActionType.NONE }
                ];


            protected virtual void OnEQPresetSelectionChanged(GESTURE_ROTATE_INFO value)
            {
            }

            private AIROHA_EQ_EX_DATA ValidatorEQData(in AIROHA_EQ_EX_DATA value)
            {
                return new AIROHA_EQ_EX_DATA
                {
                    Calibration = value.Calibration,
                    SampleRate = 48000u,
                    LeftTotalGain = value.LeftTotalGain,
                    RightTotalGain = value.RightTotalGain,
                    LastTimestamp = value.LastTimestamp
                };
            }
        }
        public class ProductQ950Calibration:RawUSBProductFactory
        {
            readonly string m_ProductType = null;
            readonly ushort m_VendorID = 0;
            readonly ushort m_ProductID = 0;
            public ProductQ950Calibration(ProductManager manager, string productType, ushort vendorID, ushort productID) :
                base(manager)
            {
                m_ProductType = productType;
                m_VendorID = vendorID;
                m_ProductID = productID;
            }

            protected override bool OnStart()
            {
                return Create(m_VendorID, m_ProductID);
            }
            protected override void OnStop()
            {
                Destroy();
            }

            protected override BaseProduct NewProduct(USB_PRODUCT_BASE_INFO info)
            {
                info.SetData(m_ProductType, m_VendorID, m_ProductID, DeviceConnectType.USB, 3);
                return new Product(info);
            }

            public class Product : RawHIDV3Product
            {
                string m_CaptureDevicePath = string.Empty;
                string m_RenderDevicePath = string.Empty;
                public Product(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo)
                {
                }

                protected override void OnHIDDeviceConnected(string hidDeviceID, uint mediaInterface, ushort usagePage, ushort usage)
                {
                    base.OnHIDDeviceConnected(hidDeviceID, mediaInterface, usagePage, usage);

                    if (IsValidHIDDevice(usagePage))
                    {
                        OpenHIDDevice(hidDeviceID);
                        CalibrationDeviceReady(in m_HID);
                    }
                }

                protected override void OnHIDDeviceDisconnected(string hidDeviceID)
                {
                    if (m_DevicePath == hidDeviceID)
                    {
                        CalibrationDeviceUnready();
                        CloseHIDDevice(hidDeviceID);
                    }

                    base.OnHIDDeviceDisconnected(hidDeviceID);
                }

                protected override void OnAudioDeviceConnected(string audioDeviceID, uint mediaInterface, bool bCapture)
                {
                    if (bCapture)
                    {
                        QE.Verify(m_CaptureDevicePath == String.Empty);
                        m_CaptureDevicePath = audioDeviceID;
                    }
                    else
                    {
                        QE.Verify(m_RenderDevicePath == String.Empty);
                        m_RenderDevicePath = audioDeviceID;
                    }
                    CalibrationAudioDeviceReady(audioDeviceID, bCapture);

                    base.OnAudioDeviceConnected(audioDeviceID, mediaInterface, bCapture);
                }

                protected override void OnAudioDeviceDisconnected(string audioDeviceID, bool bCapture)
                {
                    base.OnAudioDeviceDisconnected(audioDeviceID, bCapture);

                    CalibrationAudioDeviceUnready(audioDeviceID, bCapture);

                    if (bCapture)
                    {
                        QE.Verify(m_CaptureDevicePath != String.Empty);
                        m_CaptureDevicePath = String.Empty;
                    }
                    else
                    {
                        QE.Verify(m_RenderDevicePath != String.Empty);
                        m_RenderDevicePath = String.Empty;
                    }
                }
                public void StopCalibration()
                {
                }
                public string GetCaptureDevicePath() => m_CaptureDevicePath;
                public string GetRenderDevicePath() => m_RenderDevicePath;
            }
        }
        public abstract class Q950Product : ProductQ950Base
        {
            readonly PairdIdentify m_PairedInfoNotifyProp = null;
            public Q950Product(USB_PRODUCT_BASE_INFO baseInfo, string calibrationProductName, string hx3DName, string aeLimiterPath, string footstepConfig, RCCategoryID rcCategoryID, QECommon.Feature.IOverlayControlPropertyListened overlayControlPropertyListened, IProxyProductListener pProxyListener = null) :
                base(baseInfo, calibrationProductName, hx3DName, aeLimiterPath, footstepConfig, rcCategoryID, overlayControlPropertyListened, pProxyListener)
            {
                m_PairedInfoNotifyProp = new PairdIdentify(m_IPC, new() { DongleDeviceID = "", HeadsetDeviceID = "" });
                var features = new IFeature[]
                {
                    m_PairedInfoNotifyProp
                };
                ApplyFeatureList(features);
            }

            public void NotifyPairedInfo(PAIRED_IDENTIFY_INFO info)
            {
                m_PairedInfoNotifyProp.Notify(in info);
            }
        }

        public class Q950UACProduct : ProductQ950Base
        {
            public Q950UACProduct(USB_PRODUCT_BASE_INFO baseInfo, string calibrationProductName, string hx3DEQName, string aeLimiterPath, string footstepConfig, RCCategoryID rcCategoryID) :
                base(baseInfo, calibrationProductName, hx3DEQName, aeLimiterPath, footstepConfig, rcCategoryID, null, null)
            {
                var features = new IFeature[]
                {
                    new Heartbeat.HIDV3(m_IPC, m_HID)
                };
                ApplyFeatureList(features);
            }
        }

        public class Q950Calibration : ProductQ950Calibration
        {
            public Q950Calibration(ProductManager manager) : base(manager, Q950_CALIBRATION_PRODUCT_TYPE, 3787, 8489)
            {
            }
        }

        public class Q950XCalibration : ProductQ950Calibration
        {
            public Q950XCalibration(ProductManager manager) : base(manager, Q950X_CALIBRATION_PRODUCT_TYPE, 3787, 8513)
            {
            }
        }


        public class Q950 : Q950Product
        {
            public Q950(USB_PRODUCT_BASE_INFO baseInfo, QECommon.Feature.IOverlayControlPropertyListened overlayControlPropertyListened, IProxyProductListener pProxyListener = null) :
                base(baseInfo, Q950_CALIBRATION_PRODUCT_TYPE, "EqConfig-Q950.xml", "QELimiter-Q950.xml", ProductAEFootStepConfig.Q950, RCCategoryID.QUANTUM_950, overlayControlPropertyListened, pProxyListener)
            {

            }
        }

        public class Q950UAC : Q950UACProduct
        {
            public Q950UAC(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, Q950_CALIBRATION_PRODUCT_TYPE, "EqConfig-Q950.xml", "QELimiter-Q950.xml", ProductAEFootStepConfig.Q950, RCCategoryID.QUANTUM_950)
            {

            }
        }

        public class Q950X : Q950Product
        {
            public Q950X(USB_PRODUCT_BASE_INFO baseInfo, QECommon.Feature.IOverlayControlPropertyListened overlayControlPropertyListened, IProxyProductListener pProxyListener = null) :
                base(baseInfo, Q950X_CALIBRATION_PRODUCT_TYPE, "EqConfig-Q950X.xml", "QELimiter-Q950X.xml", ProductAEFootStepConfig.Q950X, RCCategoryID.QUANTUM_950X, overlayControlPropertyListened, pProxyListener)
            {

            }
        }

        public class Q950XUAC : Q950UACProduct
        {
            public Q950XUAC(USB_PRODUCT_BASE_INFO baseInfo) : base(baseInfo, Q950X_CALIBRATION_PRODUCT_TYPE, "EqConfig-Q950X.xml", "QELimiter-Q950X.xml", ProductAEFootStepConfig.Q950X, RCCategoryID.QUANTUM_950X)
            {

            }
        }

    }
}
