/*
 * Plain data classes whose lowercase, underscore-separated property names match the JSON keys that
 * JavaScriptSerializer fills in for WebAPIAccsess.
 */
using System.Collections.Generic;

namespace WebAPI
{
    /// <summary>
    /// ユニット情報
    /// </summary>
    public class UnitInfo
    {
        /// <summary>
        /// Filled with one DeviceInfo per element of the JSON devices array.
        /// </summary>
        public List<DeviceInfo> devices { get; set; }
    }

    /// <summary>
    /// デバイス情報
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// Every field, including the counts, status values and flags, is kept as a string, so
        /// callers parse them as needed.
        /// </summary>
        public string file_updated_at { get; set; }
        public string communication_status { get; set; }
        public string display_name { get; set; }
        public string product_name { get; set; }
        public string operation_status { get; set; }
        public string error_info { get; set; }
        public string push_info { get; set; }
        public string connect_type { get; set; }
        public string connect_info_ip { get; set; }
        public string connect_info_dhcp { get; set; }
        public string fw_version { get; set; }
        public string deviceid { get; set; }
        public string port_no { get; set; }
        public string gw_deviceid { get; set; }
        public string remote_tool_allow { get; set; }
        public string NotFoundCnt { get; set; }
    }

    /// <summary>
    /// コマンド情報
    /// </summary>
    public class CommandInfo
    {
        /// <summary>
        /// Only command_id is read from the upload response.
        /// </summary>
        public string command_id { get; set; }
    }
}
