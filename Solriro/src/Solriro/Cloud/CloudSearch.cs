/*
 * Fetches device lists from the cloud and turns them into Device models. One path sends a
 * CloudCommand holding the gateway id and decodes the reply's Args as CloudDevice JSON. The other
 * path pulls unit info through WebAPIAccsess and builds each Device field by field from string
 * properties. GetDeviceId turns hex id strings into DeviceId objects for both the device and its
 * gateway hop.
 */
using AldaTia.Utilities.Helpers;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using ConetEnums = Solriro.Types.ConetEnums;
using System.IO;
using System.Web;
using Solriro.Models;
using AldaTia.Logs;
using ZentaVexIoTUnit;

namespace Solriro.Cloud
{
    class CloudSearch
    {
        #region メンバ
        private JavaScriptSerializer jss = new JavaScriptSerializer();
        #endregion

        #region メソッド
        public string CGIRequest(string host, CloudCommand c)
        {
            // The command is serialized to JSON, URL-encoded and sent as the whole form body;
            // URL-encoded text is pure ASCII, so ASCII encoding keeps every character and
            // ContentLength matches the byte count.
            string aJsonString = HttpUtility.UrlEncode(jss.Serialize(c));
            Byte[] bytes = Encoding.ASCII.GetBytes(aJsonString);

            WebRequest myReq = WebRequest.Create(host);
            myReq.Method = "POST";
            myReq.ContentType = "application/x-www-form-urlencoded";
            myReq.ContentLength = bytes.Length;

            Stream reqStream = myReq.GetRequestStream();

            reqStream.Write(bytes, 0, bytes.Length);
            reqStream.Close();

            StreamReader streamReader = new StreamReader(myReq.GetResponse().GetResponseStream());
            string str = streamReader.ReadToEnd();
            streamReader.Close();
            return str;
        }

        /// <summary>
        /// クラウドデバイス取得　ゲートウェイ識別子まで合わせてコマンド作成
        /// </summary>
        public List<Device> GetDevices(string host, Gateway gateway)
        {
            CloudCommand c = new CloudCommand();
            c.Type = CloudCommand.Types.GetDevices;
            c.Id = gateway.Id;
            // The reply is itself a CloudCommand whose Args holds a JSON array of CloudDevice
            // objects, which are converted back to Device models.
            c = jss.Deserialize<CloudCommand>(HttpHelper.GetResponse<CloudCommand>(host, c));
            return (CloudDevice.CloudDeviceToDevice(jss.Deserialize<List<CloudDevice>>(c.Args)));
        }

        public List<Device> GetDevices()
        {
            string host = "https://unitinfo-api.example/file/unitinfo";

            string api_key = "YOUR_API_KEY";
            string Proxy = null;
            string user_ID = "xxxx";
            string password = "xxxx";
            WebAPIAccsess WA = new WebAPIAccsess(host, Proxy, user_ID, password, api_key);


            //ダウンロード
            WebAPI.UnitInfo unitInfo;

            unitInfo = WA.getUnitInfo();

            var ret = new List<Device>();

            if (unitInfo == null)
            {
                return ret;
            }
            foreach (var devInfo in unitInfo.devices)
            {
                try
                {
                    // The "dev_nothing" entry, like an unparseable id just below, ends the whole
                    // scan and returns only the devices built so far; exceptions instead skip just
                    // the current entry.
                    if (devInfo.deviceid == "dev_nothing")
                    {
                        return ret;
                    }

                    var devId = GetDeviceId(devInfo.deviceid);
                    if (devId == null)
                    {
                        return ret;
                    }

                    var ConnectionInfo = new ConnectionInfo();
                    // connect_type is hex; the Cloud flag is OR-ed in so the argument builders
                    // treat the device as a cloud connection.
                    var connectType = Convert.ToUInt16(devInfo.connect_type, 16);
                    ConnectionInfo.Type = (ConetEnums.ConnectionTypes)connectType;
                    ConnectionInfo.Type |= ConetEnums.ConnectionTypes.Cloud;
                    ConnectionInfo.IPv4[0].IpAddress = devInfo.connect_info_ip;
                    ConnectionInfo.IPv4[0].Port1.Number = Convert.ToUInt16(devInfo.port_no);
                    byte dhcp = Convert.ToByte(devInfo.connect_info_dhcp);
                    // Only a value of 1 enables DHCP; 0 and any other number leave it disabled.
                    if (dhcp != 0
                        && dhcp == 1)
                    {
                        ConnectionInfo.IPv4[0].Dhcp = ConetEnums.DhcpMode.Enabled;
                    }
                    else
                    {
                        ConnectionInfo.IPv4[0].Dhcp = ConetEnums.DhcpMode.Disabled;
                    }
                    // The gateway id becomes the hop; a missing or malformed one leaves Hop null
                    // without rejecting the device.
                    ConnectionInfo.Hop = GetDeviceId(devInfo.gw_deviceid);

                    var hardwareInfo = new HardwareInfo();
                    hardwareInfo.SystemVersion = new byte[4];

                    // fw_version parts are hex: "1.2A" gives bytes 0x01 and 0x2A, then the second
                    // part as a ushort split high byte first, so on little-endian hosts positions
                    // 2 and 3 hold 0x00 and 0x2A. Fewer than two parts throws, and the device is
                    // skipped.
                    var versions = devInfo.fw_version.Split('.');
                    hardwareInfo.SystemVersion[0] = byte.Parse(versions[0], System.Globalization.NumberStyles.HexNumber);
                    hardwareInfo.SystemVersion[1] = byte.Parse(versions[1], System.Globalization.NumberStyles.HexNumber);
                    byte[] ver = System.BitConverter.GetBytes(ushort.Parse(versions[1], System.Globalization.NumberStyles.HexNumber));
                    hardwareInfo.SystemVersion[2] = ver[1];
                    hardwareInfo.SystemVersion[3] = ver[0];

                    var status = new DeviceStatus();
                    // operation_status is hex and is stored only when Enum.IsDefined accepts the
                    // parsed value; otherwise Operation keeps its default.
                    if (Enum.IsDefined(typeof(ConetEnums.OperationTypes), byte.Parse(devInfo.operation_status, System.Globalization.NumberStyles.HexNumber)))
                    {
                        status.Operation = (ConetEnums.OperationTypes)Convert.ToByte(devInfo.operation_status, 16);
                    }
                    // error_info and push_info are decimal codes; a nonzero code becomes a single
                    // error or push entry tagged with the device's product id.
                    if (Convert.ToByte(devInfo.error_info) != 0)
                    {
                        var errors = new List<DeviceError>();
                        errors.Add(new DeviceError(devId.ProductId, (int)Convert.ToByte(devInfo.error_info), 0, null, ConetEnums.DeviceNotifyTypes.Error));
                        status.Errors = errors;
                    }
                    if (Convert.ToByte(devInfo.push_info) != 0)
                    {
                        var pushes = new List<DeviceEvent>();
                        pushes.Add(new DeviceEvent(devId.ProductId, (int)Convert.ToByte(devInfo.push_info), 0, null, 0xFFFF, default(DateTime), false, default(DateTime), DeviceEvent.Levels.Infomation));
                        status.Pushes = pushes;
                    }
                    var device = new Device(devId, devInfo.display_name, ConnectionInfo, hardwareInfo, status);

                    if (Convert.ToUInt16(devInfo.remote_tool_allow) == 1)
                        device.Status.ToolControl |= ConetEnums.ToolCtrlTypes.RemoteConnect;
                    device.NotFoundCnt = Convert.ToUInt32(devInfo.NotFoundCnt);

                    ret.Add(device);

                }
                catch (Exception ex)
                {
                    // Any parse or conversion failure is logged and skips only this entry; the
                    // loop goes on to the next device.
                    ConetLog.Print(LogLevels.Error, LogTypes.CloudApi, "クラウドデバイスの登録に失敗。" + "\n" + ex.Message);
                }
            }
            return ret;
        }

        private DeviceId GetDeviceId(string deviceid)
        {
            // A null id, or one under 24 characters (fewer than 12 bytes), returns null.
            if (deviceid == null)
            {
                return null;
            }
            if (deviceid.Length < 24)
            {
                return null;
            }

            // Each pair of hex digits makes one byte, so a 24-character id gives 12 bytes; an odd
            // final character is ignored.
            int count = deviceid.Length / 2;
            var byteId = new byte[count];
            int start = 0;

            try
            {
                for (int n = 0; n < count; n++, start += 2)
                {
                    byteId[n] = Convert.ToByte(deviceid.Substring(start, 2), 16);
                }
            }
            catch(FormatException ex)
            {
                // Bad hex digits log the message and return null rather than throw.
                ConetLog.Print(LogLevels.Error, LogTypes.CloudApi, ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Error, LogTypes.CloudApi, ex.Message);
                return null;
            }

            return new DeviceId(byteId) { Type = ConetEnums.DeviceTypes.Conet };
        }
        #endregion
    }

    /// <summary>
    /// Message shape for the cloud command exchange: Type selects the request, Id carries the
    /// gateway id, and Args carries a JSON payload such as the device list.
    /// </summary>
    public class CloudCommand
    {
        /// <summary>
        /// Values follow declaration order from 0, so reordering them changes the numbers sent in
        /// serialized commands.
        /// </summary>
        public enum Types : int
        {
            Hello,
            Bye,
            Poll,
            GetDevices,
            GetGateways,
            Dummy,
        }
        public CloudCommand.Types Type { get; set; }
        public string Id { get; set; }
        public string Args { get; set; }
    }
}
