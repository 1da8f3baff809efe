using System;

namespace QECommon
{
    public class EqualizerConfigProp<_Property>
    {
        public class BaseService
        {
            readonly FuncEqualizerProcessor<_Property>.Service m_FuncEqualizerProcessor;
            readonly FuncHIDV1GetManaged<EQUALIZER_DEVICE_DATA, _Property>.Service m_FuncHIDV1Get;
            readonly FuncHIDV1SetManaged<EQUALIZER_DEVICE_DATA, _Property>.Service m_FuncHIDV1Set;

            protected BaseService()
            {
                m_FuncEqualizerProcessor = new FuncEqualizerProcessor<_Property>.Service();
                m_FuncHIDV1Get = new FuncHIDV1GetManaged<EQUALIZER_DEVICE_DATA, _Property>.Service(0x48);
                m_FuncHIDV1Set = new FuncHIDV1SetManaged<EQUALIZER_DEVICE_DATA, _Property>.Service(0x48);
                m_FuncEqualizerProcessor.BindGet(m_FuncHIDV1Get.Get);
                m_FuncEqualizerProcessor.BindSet(m_FuncHIDV1Set.Set);
            }

            ~BaseService()
            {
                m_FuncEqualizerProcessor.UnbindGet();
                m_FuncEqualizerProcessor.UnbindSet();
            }

            /*
            类    别：函数
            功    能：获取均衡器参数
            参    数：无
            返    回：HM_SPEC_EQ                                -  均衡器参数
            */
            public HM_SPEC_EQ Get()
            {
                return m_FuncEqualizerProcessor.Get();
            }

            /*
            类    别：函数
            功    能：设置均衡器参数
            参    数：HM_SPEC_EQ                                -  均衡器参数
            返    回：无
            */
            public void Set(in HM_SPEC_EQ value)
            {
                m_FuncEqualizerProcessor.Set(in value);
            }

            /*
            类    别：函数
            功    能：注册
            参    数：EQUALIZER_SCALER                           -  状态指示
                      HIDV1Device                               -  HIDV1目标设备信息
                      Int32                                     -  同步类别识别版本
                      Int32                                     -  HID长度
                      Validator<EQUALIZER_DEVICE_DATA>?         -  验证器
					  ExecuteResp<Byte>?                        -  HID响应
            返    回：无
            */
            public void Register(in EQUALIZER_SCALER scaler, HIDV1Device device, Int32 syncCategoryIDMinVersion = Int32.MaxValue, Int32 hidLength = 0, Validator<EQUALIZER_DEVICE_DATA>? pValidator = null, ExecuteResp<Byte>? pHIDResp = null)
            {
                m_FuncEqualizerProcessor.Register(in scaler, syncCategoryIDMinVersion);
                m_FuncHIDV1Get.Register(device, hidLength, pValidator);
                m_FuncHIDV1Set.Register(device, pHIDResp);
            }

            /*
            类    别：函数
            功    能：取消注册
            参    数：无
            返    回：无
            */
            public void Unregister()
            {
                m_FuncEqualizerProcessor.Unregister();
                m_FuncHIDV1Get.Unregister();
                m_FuncHIDV1Set.Unregister();
            }

            /*
            类    别：函数
            功    能：通告固件版本改变
            参    数：FIRMWARE_VERSION                          -  固件版本
            返    回：无
            */
            public void OnFirmwareVerisionChanged(in FIRMWARE_VERSION version)
            {
                m_FuncEqualizerProcessor.OnFirmwareVerisionChanged(in version);
            }

            /*
            类    别：函数
            功    能：使能
            参    数：无
            返    回：无
            */
            public void Enable()
            {
                m_FuncHIDV1Get.Enable();
                m_FuncHIDV1Set.Enable();
            }

            /*
            类    别：函数
            功    能：失能
            参    数：无
            返    回：无
            */
            public void Disable()
            {
                m_FuncHIDV1Get.Disable();
                m_FuncHIDV1Set.Disable();
            }

            /*
            类    别：函数
            功    能：直接读取
            参    数：EQUALIZER_DEVICE_DATA                     -  类型
            返    回：EQUALIZER_DEVICE_DATA                     -  数据
            */
            public EQUALIZER_DEVICE_DATA DirectGet(in EQUALIZER_DEVICE_DATA type)
            {
                return m_FuncHIDV1Get.DirectGet(in type);
            }
        }
    }
}
