/*
 * Converts between Device models and a flat CloudDevice form that carries the device code as a
 * string alongside the shared connection, hardware and status objects. The static list methods map
 * item by item in input order. DeviceToCloudDevice reads DeviceId.Key, and CloudDeviceToDevice
 * rebuilds a 12-byte DeviceId from that string.
 */
using Solriro.Models;
using System.Collections.Generic;

namespace Solriro.Cloud
{
    public class CloudDevice
    {
        #region メンバ
        public string CodeString { get; set; }
        public string Name { get; set; }
        public ConnectionInfo ConnectionInfo { get; set; }
        public HardwareInfo HardwareInfo { get; set; }
        public DeviceStatus Status { get; set; }
        #endregion

        #region コンストラクタ
        public CloudDevice(Device dev)
        {
            CodeString = dev.DeviceId.Key;
            Name = dev.Name;
            ConnectionInfo = dev.ConnectionInfo;
            HardwareInfo = dev.HardwareInfo;
            Status = dev.Status;
        }
        /// <summary>
        /// Needed when a CloudDevice list is deserialized from JSON, since the serializer creates
        /// instances before filling their properties.
        /// </summary>
        public CloudDevice(){}
        #endregion

        #region メソッド
        /// <summary>
        /// デバイスリストを変換変換
        /// </summary>
        public static List<CloudDevice> DeviceToCloudDevice(List<Device> devs)
        {
            List<CloudDevice> cdevs = new List<CloudDevice>();
            foreach(var dev in devs)
            {
                cdevs.Add(new CloudDevice(dev));
            }
            return cdevs;
        }

        /// <summary>
        /// クラウドデバイスリストをデバイスリストに変換
        /// </summary>
        public static List<Device> CloudDeviceToDevice(List<CloudDevice> cdevs)
        {
            List<Device> devs = new List<Device>();
            foreach(var cdev in cdevs)
            {
                devs.Add(cdev.ToDevice());
            }
            return devs;
        }

        /// <summary>
        /// デバイスに変換
        /// </summary>
        private Device ToDevice()
        {
            // Each of the first 12 characters of CodeString becomes one byte, parsed as a decimal
            // digit, e.g. "120000000009" gives bytes 1,2,0,...,0,9; a non-digit or a string
            // shorter than 12 characters throws.
            byte[] idBytes = new byte[12];
            for (int i = 0; i < 12; i++)
            {
                idBytes[i] = byte.Parse(CodeString.Substring(i, 1));
            }
            var dev = new Device(new DeviceId(idBytes), Name, ConnectionInfo, HardwareInfo, Status);
            return dev;
        }
        #endregion
    }
}
