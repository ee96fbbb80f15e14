/*
 * Builds argument strings for an external tool from a Device's connection settings, for connect,
 * backup, restore and run/stop mode change. Each public method starts from a "/ci ..." connection
 * segment. For product id 0x5100, the backup, restore and mode builders swap in the FP7 variant,
 * which has no cloud or IPv6 case and uses a fixed port.
 */
using System;
using Solriro.Models;
using Solriro.Types;
using ConetEnums = Solriro.Types.ConetEnums;
namespace Solriro.Utilities.Helpers
{
    /// <summary>
    /// 起動コマンド引数ヘルパ
    /// </summary>
    public static class ToolStartingArgsHelper
    {

        /// <summary>
        /// 接続コマンド
        /// </summary>
        public static string GetConnectCommandArgs(Device dev)
        {
            var conInfoCmd = GetConnectionInfoCommandArgs(dev.ConnectionInfo);
            // Here the /c switch comes before the connection segment, while the backup, restore
            // and mode switches follow it.
            return string.Format("{0} {1}", "/c", conInfoCmd); 
        }

        /// <summary>
        /// バックアップコマンド
        /// </summary>
        public static string GetBackupCommandArgs(Device dev , string path)
        {
            var conInfoCmd = GetConnectionInfoCommandArgs(dev.ConnectionInfo);
            if (dev.DeviceId.ProductId == 0x5100)
            {
                conInfoCmd = GetConnectionInfoCommandArgsFP7(dev.ConnectionInfo);
            }
            // The path is wrapped in double quotes so that spaces survive, e.g. a segment followed
            // by /bk "C:\my files\x.bak".
            return string.Format("{0} {1} \"{2}\"", conInfoCmd, "/bk", path);
        }

        /// <summary>
        /// リストアコマンド
        /// </summary>
        public static string GetRestoreCommandArgs(Device dev, string path)
        {
            var conInfoCmd = GetConnectionInfoCommandArgs(dev.ConnectionInfo);
            if (dev.DeviceId.ProductId == 0x5100)
            {
                conInfoCmd = GetConnectionInfoCommandArgsFP7(dev.ConnectionInfo);
            }
            return string.Format("{0} {1} \"{2}\"", conInfoCmd, "/rs", path);
        }

        /// <summary>
        /// 動作モード切替えコマンド
        /// </summary>
        public static string GetChangeModeCommandArgs(Device dev, ConetEnums.OperationTypes target)
        {
            string cmdArgs = string.Empty;
            var conInfoCmd = GetConnectionInfoCommandArgs(dev.ConnectionInfo);
            if (dev.DeviceId.ProductId == 0x5100)
            {
                conInfoCmd = GetConnectionInfoCommandArgsFP7(dev.ConnectionInfo);
            }
            // Only Runnning and Stopped produce arguments; any other target returns an empty
            // string.
            switch(target)
            {
                case ConetEnums.OperationTypes.Runnning:
                    cmdArgs = string.Format("{0} {1} {2}", conInfoCmd, "/cm", "run");
                    break;
                case ConetEnums.OperationTypes.Stopped:
                    cmdArgs = string.Format("{0} {1} {2}", conInfoCmd, "/cm", "stp");
                    break;
            }
            return cmdArgs;

        }

        /// <summary>
        /// 接続情報引数文字列取得
        /// </summary>
        private static string GetConnectionInfoCommandArgs(ConnectionInfo info)
        {
            string conInfoCommandArgs = string.Empty;

            //クラウド（TCP/IP v4）
            if (info.Type.HasFlag(ConetEnums.ConnectionTypes.Cloud))
            {
                string ip = System.Net.IPAddress.Loopback.ToString();
                string mac = info.IPv4[0].MacAddress.Replace(":", string.Empty);
                string port = info.IPv4[0].Port1.Number.ToString();
                conInfoCommandArgs = string.Format("{0} {1}:{2}:{3}:{4}", "/ci", "ip4", ip, mac, port);
            }
            //TCP/IP v4
            else if (info.Type.HasFlag(ConetEnums.ConnectionTypes.IPv4))
            {
                // Plain IPv4 uses the configured address with the same ip4:address:mac:port
                // layout.
                string ip = info.IPv4[0].IpAddress;
                string mac = info.IPv4[0].MacAddress.Replace(":", string.Empty);
                string port = info.IPv4[0].Port1.Number.ToString();
                conInfoCommandArgs = string.Format("{0} {1}:{2}:{3}:{4}", "/ci", "ip4", ip, mac, port);
            }
            //TCP/IP v6 
            else if (info.Type.HasFlag(ConetEnums.ConnectionTypes.IPv6))
            {
                // IPv6 uses the same layout with ip6 and the first IPv6 entry; colons inside the
                // address itself are kept, and only the MAC loses its colons.
                string ip = info.IPv6[0].IpAddress;
                string mac = info.IPv6[0].MacAddress.Replace(":", string.Empty);
                string port = info.IPv6[0].Port1.Number.ToString();
                conInfoCommandArgs = string.Format("{0} {1}:{2}:{3}:{4}", "/ci", "ip6", ip, mac, port);
            }
            //RS232c, USB
            else if (info.Type.HasFlag(ConetEnums.ConnectionTypes.Usb))
            {
                // The COM prefix is stripped, so a port printing as COM3 becomes "/ci usb:3".
                string cport = info.SerialOptions.Port.ToString().Replace("COM", string.Empty);
                conInfoCommandArgs = string.Format("{0} {1}:{2}", "/ci", "usb", cport);
            }
            // If no flag matches, the segment is empty and callers emit only their own switches.
            return conInfoCommandArgs;
        }
        /// <summary>
        /// 接続情報引数文字列取得（FP-7専用）
        /// </summary>
        private static string GetConnectionInfoCommandArgsFP7(ConnectionInfo info)
        {
            // With no Cloud branch, a cloud device that also has the IPv4 flag gets its stored
            // address here instead of loopback.
            string conInfoCommandArgs = string.Empty;

            //TCP/IP v4
            if (info.Type.HasFlag(ConetEnums.ConnectionTypes.IPv4))
            {
                string ip = info.IPv4[0].IpAddress;
                string mac = info.IPv4[0].MacAddress.Replace(":", string.Empty);
                // This variant always uses port 32769 instead of the configured Port1 number.
                string port = "32769";
                conInfoCommandArgs = string.Format("{0} {1}:{2}:{3}:{4}", "/ci", "ip4", ip, mac, port);
            }
            //RS232c, USB
            else if (info.Type.HasFlag(ConetEnums.ConnectionTypes.Usb))
            {
                string cport = info.SerialOptions.Port.ToString().Replace("COM", string.Empty);
                conInfoCommandArgs = string.Format("{0} {1}:{2}", "/ci", "usb", cport);
            }
            return conInfoCommandArgs;
        }
    }
}
