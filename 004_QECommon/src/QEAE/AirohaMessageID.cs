/*
 * Numbers every message the chip layer exchanges, with explicit values grouped by range. Device
 * state and info sit near 1000, sidetone at 1503, equalizer in the 3000s, gestures in the 4000s,
 * antenna and phone state in the 5000s, and chip setup in the 9000s. Firmware update progress and
 * results fill 10000 to 10016, and MCU updates 20000 to 20002. Reordering members is harmless, but
 * renumbering one changes every comparison or stored value that uses it.
 */
namespace QEAE
{
    public enum AirohaMessageID
    {
        AIROHA_UNKNOWN = -1,
        AIROHA_NOTIFY_FROM_DEVICE = 0,
        AIROHA_FW_VERSION = 1,
        AIROHA_DEVICE_NAME = 1002,
        AIROHA_ANC_STATUS = 1003,
        AIROHA_TWS_STATUS = 1009,
        AIROHA_DEVICE_INFO = 1012,
        AIROHA_BATTERY_STATUS = 1013,
        AIROHA_SIDETONE_LEVEL = 1503,
        AIROHA_PEQ_INFO = 3001,
        AIROHA_RUNNING_PEQ_STATUS = 3002,
        AIROHA_SET_EQ_INDEX = 3003,
        AIROHA_REALTIME_UPDATE_EQ = 3004,
        AIROHA_SAVE_EQ_STATUS = 3005,
        AIROHA_GESTURE_INFO = 4001,
        AIROHA_SET_GESTURE_STATUS = 4002,
        AIROHA_ANTENNA_INFO = 5001,
        AIROHA_MMI_STATE = 5002,
        AIROHA_HANDLE_PHONE_STATUS = 5003,
        AIROHA_CHIP_SETTING = 9001,
        AIROHA_DEVICE_TYPE = 9002,
        AIROHA_AGENT_CHANNEL = 9003,
        AIROHA_PROGRESS = 10000,
        AIROHA_NORMAL = 10001,
        AIROHA_TASK_TIMEOUT_RETRY = 10002,
        AIROHA_QUERY_SINGLE_FOTA_INFO = 10003,
        AIROHA_QUERY_DUAL_FOTA_INFO = 10004,
        AIROHA_DEVICE_CANCEL = 10005,
        AIROHA_DFU_PING = 10006,
        AIROHA_RECONNECT = 10007,
        AIROHA_CONNECT = 10008,
        AIROHA_COMMIT = 10009,
        AIROHA_FOTA_STATUS = 10010,
        AIROHA_INTEGRITY_CHECK_SUCCESS = 10011,
        AIROHA_DFU_SUCCESS = 10012,
        AIROHA_DFU_FAIL = 10013,
        AIROHA_DFU_USER_CANCEL = 10014,
        AIROHA_BATTERY_LOW = 10015,
        AIROHA_READ_WRITE_ERROR = 10016,
        AIROHA_MCU_COMMIT = 20000,
        AIROHA_MCU_STATE = 20001,
        AIROHA_MCU_UPDATE_SUCCESS = 20002,
    }
}
