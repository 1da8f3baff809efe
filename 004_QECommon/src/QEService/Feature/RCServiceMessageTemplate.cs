/*
 * Declares JSON message shapes for the service: a device-list request carrying a uid and the
 * requested feature names, and a pairing response with both hosts' info, a token, a header and the
 * device snapshots.
 */
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using QECommon;

namespace QEService.Feature
{
    #region =================================  原始数据结构
    //---
    /// <summary>
    /// 获取设备列表消息模板
    /// </summary>
    public class GetDeviceMsgTemplate
    {
        public string msg_id { get; set; }
        public GetDeviceDeviceInfo content { get; set; }

        //---
        public class GetDeviceDeviceInfo
        {
            public long? uid { get; set; }
            public string[] feature_list { get; set; }
        }
    }
    #endregion  =============================

    /// <summary>
    /// 配对消息模板
    /// </summary>
    public class PairResponse
    {
        // ---
        [JsonInclude]
        [JsonPropertyName("server_host_info")]
        public RC_HOST_INFO ServerHostInfo;
        /// <summary>
        /// Public fields need JsonInclude because System.Text.Json serializes only properties by
        /// default.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("client_host_info")]
        public RC_HOST_INFO ClientHostInfo;
        [JsonInclude]
        [JsonPropertyName("token")]
        public long Token;

        // ---
        [JsonInclude]
        [JsonPropertyName("header")]
        public RC_HEADER HeaderInformation = new RC_HEADER();
        /// <summary>
        /// The defaults supply a header object and an empty array, so a response built without
        /// further setup writes device_list as [] rather than null.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("device_list")]
        public RCDeviceJson.DeviceInfo[] DeviceList = Array.Empty<RCDeviceJson.DeviceInfo>();
    }
}
