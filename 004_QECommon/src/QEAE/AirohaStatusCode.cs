/*
 * Lists the chip operation status codes with explicit values, so UNKNOWN stays -1 even though it
 * is listed last.
 */
using System.Text.Json.Serialization;


namespace QEAE
{   
	public enum AirohaStatusCode
	{
		AIROHA_STATUS_SUCCESS = 0,
		AIROHA_STATUS_DFU_SUCCESS = 1,
		AIROHA_STATUS_TIMEOUT = 2,
		AIROHA_STATUS_CANCEL = 3,
		AIROHA_STATUS_FAIL = 4,
		AIROHA_STATUS_REBOOT = 5,
		AIROHA_STATUS_RECONNECT = 6,
		AIROHA_STATUS_CONNECT = 7,
		AIROHA_STATUS_DISCONNECT = 8,
		AIROHA_STATUS_NOTIFY = 9,
		AIROHA_STATUS_UNKNOWN = -1,
	};
}
