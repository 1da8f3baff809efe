using System;
using System.Collections.Generic;
using QECommon;

namespace QEService
{
    /// <summary>
    /// 不同芯片配置
    /// </summary>
    public struct CHIP_CONFIG
    {
        // 芯片名称
        public QEQFP.FirmwareTypeValue eChipID;

        // 这里百分比逻辑和FOTA进度条一致， QFU占2%， 固件升级最大95%, QFD占3%(+QFU占2%)
        // 根据这个列表就可以决定开始刷哪个固件
        public UInt32 Percent;

        // 固件名称
        public string BinaryName;

        // 后缀名
        public string Suffix;

        public CHIP_CONFIG(
            QEQFP.FirmwareTypeValue chipID,
            UInt32 percent,
            string binaryName,
            string suffix)
        {
            this.eChipID = chipID;
            this.Percent = percent;
            this.BinaryName = binaryName;
            this.Suffix = suffix;
        }
    }

    /// <summary>
    /// VID PID简易结构体（主要用于比较）
    /// </summary>
    public struct VID_PID
    {
        public UInt16 VID = 0;
        public UInt16 PID = 0;

        public VID_PID(UInt16 vid, UInt16 pid)
        {
            this.VID = vid;
            this.PID = pid;
        }
    }

    /// <summary>
    /// FOTA不同Chip Group涉及到不同芯片的升级的配置
    /// </summary>
    public struct FOTA_CHIP_GROUP_CONFIG
    {
        // CHIP_DONGLE
        // gaia/legacy双核, gaia单核, mobike等单芯片
        // xml中只要配置VID和PID, 代码后面会自动根据PID过滤是否属于本类芯片
        public List<VID_PID> HardwareIDList = [];

        // CHIP_BOND
        public VID_PID HardwareIDInDfu = new VID_PID(
            UInt16.MaxValue, 
            UInt16.MaxValue);

        public QECommon.FOTA.ChipGroupType ChipGroupType = QECommon.FOTA.ChipGroupType.CHIP_DONGLE;

        // CHIP_DONGLE: gaia耳机处理器有类型GAIA和LEGACY的区分，一般类型是GAIA, 然后里面需要检测哪个处理器是LEGACY的，跟LEGACY进行通讯准备，比如以下PB-375
        // 大部分狗头不区分处理器类型:
        // vid_10CA_pid_legacy_csr8640 
        // vid_10CA_pid_legacy_csr8510        
        // CHIP_BOND: Typically GAIA
        public ProcessorType eProcessorType = ProcessorType.PROCESSOR_LEGACY;

        //「Multiple Chips 不同芯片升级配置」
        //
        // 有些芯片升级是多个Chip，以下array用来配置每个Chip刷法
        // CHIP_DONGLE(CHIP_DONGLE)
        // 1.langley的GAIA处理器刷固件QFU时取消，刷完其它固件后FOTA_WAIT_RECONNECT_WIRELESS重连GAIA时访问主ANC动态参数reset去除
        public CHIP_CONFIG[] ChipConfigs = Array.Empty<CHIP_CONFIG>();

        // The "Packet:product_name" of PNTs related to current HostSpec
        // Rules for ChipGroup Type(above) Mapping Packet Setting
        // CHIP_DONGLE->"DONGLE", CHIP_BOND->"HEADSET",CHIP_XB_MIXED->"MIXED"
        // But Advanced used for other situation
        public string PacketProductName = string.Empty;

        public QECommon.FOTA.FOTAState ExpectedFinishState = QECommon.FOTA.FOTAState.FOTA_WAIT_RECONNECT_WIRELESS;
        public QECommon.FOTA.FOTAState ExpectedDFUFinishState = QECommon.FOTA.FOTAState.FOTA_WAIT_RECONNECT_WIRELESS;

        public BinaryEncodeType EncodeType = BinaryEncodeType.ENCODE_QFP;

        public QECommon.OTAUpgradeComponentsType UpgradeComponentsType = QECommon.OTAUpgradeComponentsType.ALL;

        public FOTA_CHIP_GROUP_CONFIG()
        {
        }
    }
}
//~ End Of File
