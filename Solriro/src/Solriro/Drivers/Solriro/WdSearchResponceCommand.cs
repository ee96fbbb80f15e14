/*
 * Plays the device side of the WD search. ValidCommand recognizes an incoming 0x88 0x40 0x00
 * search request. GetBytes answers with a reply in the 0x88 0xC0 0x00 layout that WdSearchCommand
 * parses, built from the Device given to the constructor. Ipv4ToBytes first flattens that device's
 * IPv4 settings into one byte list, and GetBytes copies parts of it to the reply offsets.
 * SetResponse does nothing.
 */
using System;
using System.Linq;
using Solriro.Models;
using Solriro.Types;
using AldaTia.Utilities.Helpers;
using System.Text;

namespace Solriro.Drivers.Solriro
{
    /// <summary>
    /// WD検索応答コマンドクラス。
    /// </summary>
    internal class WdSearchResponceCommand : BroadcastCommand
    {
        // Searchに対する応答は以下の通り。
        // [88][C0][00] = HEADER（3byte）

        // [x[x[x[x] = 端末IPアドレス（4byte）
        // [x[x[x[x] = サブネットマスク（4byte）
        // [x[x[x[x] = ゲートウェイアドレス（4byte）
        // [x[x[x[x[x[x] = Mac Address（6byte）
        // [x[x = Firmware Version（2byte）
        // [x[x] = ポート番号（2byte）
        // [x = 運転状態（1byte）
        // [x[x] = メーカーコード（2btye）
        // [x[x] = エラーコード（2byte）
        // [a[ = ユーザー定義長（1byte）
        // [x[x[x...] = ユーザー定義（0～63byte）
        // [x[x] = Port2（2byte）

        public WdSearchResponceCommand(Device dev)
        {
            this.dev = dev;
        }

        Device dev;

        /// <summary>
        /// 応答データの形式が正しいかどうかを判定する
        /// </summary>
        /// <returns></returns>
        public static bool ValidCommand(byte[] response)
        {
            // Accepts at least 3 bytes that start with the search request header
            // WdSearchCommand.GetBytes sends.
            if (response.Length < 3 || response[0] != 0x88 || response[1] != 0x40 || response[2] != 0x00)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// WdSearchコマンドバイトデータを作成して返す。
        /// </summary>
        /// <returns></returns>
        public override byte[] GetBytes()
        {
            Encoding enc = Encoding.GetEncoding("Shift_JIS");
            // The name starts at reply byte 32, directly after its length byte, with no encoding
            // byte before it.
            int index = 32;

            byte[] bName = enc.GetBytes(dev.Name);
            // A name longer than 30 bytes makes the frame longer than 64 bytes, so Port2 still fits.
            byte[] cBuffer = new byte[Math.Max(64, index + bName.Length + 2)];
            byte[] TcpIp = Ipv4ToBytes(dev.ConnectionInfo.IPv4[0]);

            cBuffer[0] = 0x88;
            cBuffer[1] = 0xC0;
            cBuffer[2] = 0x00;
            // List bytes 0-12 (DHCP flag, IP, subnet, gateway) land at reply bytes 3-15, list
            // bytes 22-27 (MAC) at 16-21, and 28-29 (port 1) at 24-25. The DNS bytes 13-21 are not
            // sent, and byte 26, the operation state, stays 0.
            Array.Copy(TcpIp, 0, cBuffer, 3, 13);

            // MAC address and port number: the firmware version at 22-23 stays zero.
            Array.Copy(TcpIp, 22, cBuffer, 16, 6);
            // ポート番号の値をセット
            Array.Copy(TcpIp, 28, cBuffer, 24, 2);

            // 型コードをセット
            cBuffer[27] = dev.DeviceId.DeviceCode[1];
            // The two device code bytes are written in swapped order at 27 and 28.
            cBuffer[28] = dev.DeviceId.DeviceCode[0];

            // エラーなし
            cBuffer[29] = 0x00;
            cBuffer[30] = 0x00;

            // コード、名前情報
            cBuffer[31] = (byte)(bName.Length);
            // Name bytes are written from 32 on, and Port 2 (list bytes 30-31) follows them. For
            // example, a 4-byte name puts Port 2 at 36-37 of a 64-byte frame; bytes that are not
            // written stay zero.
            foreach (byte b in bName)
            {
                cBuffer[index++] = b;
            }

            // Port2が未サポートでも機器固有予約部としてバックエンド部が動くようにヌルを送る。
            Array.Copy(TcpIp, 30, cBuffer, index, 2);

            return cBuffer;
        }

        /// <summary>
        /// IPv4情報をバイト配列に変換する
        /// </summary>
        /// <param name="eo"></param>
        /// <returns></returns>
        private byte[] Ipv4ToBytes(EthernetOptions eo)
        {
            byte[] cBuffer = new byte[64];
            var WdByteList = new System.Collections.Generic.List<byte>();
            try
            {
                // GetBytes relies on these positions, including the MAC at 22-27, port 1 at 28-29
                // and port 2 at 30-31 added below.
                WdByteList.Add((byte)eo.Dhcp);                                              //バイト列に置き換え後 [0]
                WdByteList.AddRange(ConvertHelper.ToBytes(ConvertHelper.ToIPAddress(eo.IpAddress))); //[1] ~ [4]
                WdByteList.AddRange(ConvertHelper.ToBytes(ConvertHelper.ToIPAddress(eo.Subnet)));    //     [5] ~ [8]
                WdByteList.AddRange(ConvertHelper.ToBytes(ConvertHelper.ToIPAddress(eo.Gateway)));   //     [9] ~ [12]
                WdByteList.Add((byte)(int)eo.Dns);                                                    //     [13]
                WdByteList.AddRange(ConvertHelper.ToBytes(ConvertHelper.ToIPAddress(eo.PreferredDns)));  //     [14] ~ [17]
                WdByteList.AddRange(ConvertHelper.ToBytes(ConvertHelper.ToIPAddress(eo.AlternateDns)));   //     [18] ~ [21]
                WdByteList.AddRange(ConvertHelper.ToBytes(ConvertHelper.ToMacAddress(eo.MacAddress)));
                WdByteList.AddRange(ConvertHelper.ToBytes(eo.Port1.Number, true));
                WdByteList.AddRange(ConvertHelper.ToBytes(eo.Port2.Number, true));

                cBuffer = WdByteList.ToArray();
            }
            catch (Exception)
            {
                // Any conversion failure is logged, and the method returns null instead of a
                // partial list.
                AldaTia.Logs.ConetLog.Print(AldaTia.Logs.LogLevels.Error, AldaTia.Logs.LogTypes.System, "IPv4情報をバイト配列に変換失敗");
                cBuffer = null;
            }

            return cBuffer;
        }

        /// <summary>
        /// 応答データから処理結果を設定する。
        /// </summary>
        /// <param name="response"></param>
        protected override void SetResponse(byte[] response)
        {
        }
    }
}
