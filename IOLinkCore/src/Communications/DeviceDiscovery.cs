/*
 * Stores a master's MAC and IP address as plain strings, with no parsing or validation.
 */
namespace IOLinkCore.Communications
{
    /// <summary>
    /// ネットワーク上のマスタを記録するためのクラス
    /// </summary>
    public class DeviceDiscovery
    {
        public string MacAddress { get; set; }

        public string IPAddress { get; set; }
    }
}
