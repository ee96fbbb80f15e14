/*
 * Sends the WD search broadcast and turns one device's search reply into its device ID,
 * connection, status, name, serial number and version values. GetBytes emits the fixed 3-byte
 * request. The two-argument constructor runs SetResponse on a received reply, filling the public
 * properties in one pass; ValidResponse guarantees the 32 bytes that this pass reads without
 * checks. Parsing depends on the product entry ConetManager holds for the device's product ID. Its
 * command version decides DHCP handling, lock ID, serial number and name encoding, its port
 * settings decide which ports are supported, and its version format picks the
 * VersionAnalysisPattern method for HardwareInfo.Version.
 */
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using System;
using System.Collections.Generic;
using Solriro.Models;
using Solriro.Models.Managers;
using Solriro.Types;
using System.Text;
using static Solriro.Types.ConetEnums;

namespace Solriro.Drivers.Solriro
{
    /// <summary>
    /// WD検索コマンドクラス。
    /// </summary>
    internal class WdSearchCommand : BroadcastCommand
    {
        /// <summary>
        /// Raw firmware version bytes 22 and 23, set by SetResponse. VersionValue and Version read
        /// this field, so they need SetResponse to have run.
        /// </summary>
        private byte[] ver;

        /// <summary>
        /// バージョン書式の番号と処理を行うメソッドのディクショナリ
        /// -1 は書式不明、0～4 は VersionAnalysisPattern0～4 に対応する
        /// </summary>
        private readonly Dictionary<int, Func<byte[], string>> versionAnalysisFuncs = new Dictionary<int, Func<byte[], string>>()
        {
            { -1, VersionAnalysisPatternUnknown },
            { 0, VersionAnalysisPattern0 },
            { 1, VersionAnalysisPattern1 },
            { 2, VersionAnalysisPattern2 },
            { 3, VersionAnalysisPattern3 },
            { 4, VersionAnalysisPattern4 },
        };

        public WdSearchCommand()
        {
        }

        public WdSearchCommand(byte[] responseData, DateTime timeStamp)
        {
            this.ReceivedTimeStamp = timeStamp;
            // All properties are filled here; the parameterless constructor leaves them unset,
            // which is enough for GetBytes.
            this.SetResponse(responseData);
        }

        /// <summary>
        /// デバイスIDを取得する。
        /// </summary>
        public DeviceId DeviceId { get; protected set; }

        /// <summary>
        /// デバイスのステータス状態を取得する。
        /// </summary>
        public DeviceStatus DeviceStatus { get; protected set; }

        /// <summary>
        /// WDエラーコードを取得する。
        /// </summary>
        public WdError WdErrorCode { get; protected set; }

        /// <summary>
        /// 接続情報を取得する。
        /// </summary>
        public ConnectionInfo ConnectionInfo { get; protected set; }

        /// <summary>
        /// ハードウェア情報を取得する。
        /// </summary>
        public HardwareInfo HardwareInfo { get; protected set; }

        /// <summary>
        /// 名称（ユーザ定義）を取得する。
        /// </summary>
        public string UnitName { get; protected set; }

        /// <summary>
        /// デバッグ用。WD検出パケットを取得する。
        /// </summary>
        public byte[] WdRawData { get; protected set; }

        /// <summary>
        /// バージョンを16進数2バイトの値として表わしたものを返却。
        /// </summary>
        /// <returns></returns>
        public UInt16 VersionValue
        {
            get
            {
                // Builds a 16-bit value from bytes 22-23 and shifts it left 4 bits when the top
                // nibble is zero, so both version formats put their leading digit in the top
                // nibble. For example, 0x0B 0x1E gives 0x0B1E, then 0xB1E0.
                UInt16 retval = ver[0];
                retval <<= 8;
                retval |= ver[1];

                //機種によりバージョンのフォーマットが変わるので、それにあわせて値の変動をさせる。
                //上位4bitが0の場合は4bit左シフトする。
                if ((ver[0] & 0xF0) == 0)
                {
                    retval <<= 4;
                }
                return retval;
            }
        }

        /// <summary>
        /// バージョンを文字列として取得する
        /// </summary>
        public string Version
        {
            get
            {
                var temp = this.VersionValue;

                // Formats the top nibble as two hex digits and the low 12 bits as three, so 0xB1E0
                // gives "0B.1E0".
                return ((temp >> 12) & 0xF).ToString("X2") + "." + (temp & 0xFFF).ToString("X3");
            }
        }

        /// <summary>
        /// 応答データの形式が正しいかどうかを判定する
        /// </summary>
        /// <returns></returns>
        public static bool ValidResponse(byte[] response)
        {
            // 受信データのサイズが正しいか確認する
            if (response.Length <= 31 || response[0] != 0x88 || response[1] != 0xC0 || response[2] != 0x00)
            {
                // Rejects anything shorter than 32 bytes or lacking the 0x88 0xC0 0x00 header,
                // because SetResponse reads bytes 0 to 31 without further length checks.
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
            // Search request header; replies to it start with 0x88 0xC0 0x00 instead.
            return new byte[] { 0x88, 0x40, 0x00 };
        }

        /// <summary>
        /// 応答データから処理結果を設定する。
        /// </summary>
        /// <param name="response">WD機器から返却されたデータ</param>
        /// <returns></returns>
        protected override void SetResponse(byte[] response)
        {
            WdRawData = response;   // デバッグ用データ取得

            ////////////////////////////////////////////////////////////////////
            // 応答データより接続ポート情報を取得する。 
            ////////////////////////////////////////////////////////////////////

            this.ConnectionInfo = new ConnectionInfo();

            this.ConnectionInfo.Type = ConnectionTypes.IPv4;
            // Bytes 4-7, 8-11 and 12-15 are each combined with the first byte most significant,
            // giving the IP address, subnet mask and gateway.
            this.ConnectionInfo.IPv4[0].IpAddress = EthernetCommon.ConvIp((uint)((response[4] << 24) | (response[5] << 16) | (response[6] << 8) | response[7]));
            this.ConnectionInfo.IPv4[0].Subnet = EthernetCommon.ConvIp((uint)((response[8] << 24) | (response[9] << 16) | (response[10] << 8) | response[11]));
            this.ConnectionInfo.IPv4[0].Gateway = EthernetCommon.ConvIp((uint)((response[12] << 24) | (response[13] << 16) | (response[14] << 8) | response[15]));

            byte[] macAddr = new byte[6];
            macAddr[0] = response[16];
            macAddr[1] = response[17];
            macAddr[2] = response[18];
            macAddr[3] = response[19];
            macAddr[4] = response[20];
            macAddr[5] = response[21];
            this.ConnectionInfo.IPv4[0].MacAddress = EthernetCommon.ConvMacAddr(macAddr);

            // ver情報を個別に格納
            ver = new byte[2];
            // Keeps the 2-byte firmware version at 22-23 for VersionValue; byte 3 (DHCP) and bytes
            // 24-25 (port 1) are read further down.
            Array.Copy(response, 22, ver, 0, 2);

            DeviceStatus = new DeviceStatus();

            // 動作状態を取得する
            if (response[26] == 0x01)
            {
                // Byte 26 holds the operation state: 0x01 running, 0x00 stopped, 0x02
                // initializing, 0x05 test, and any other value unsupported.
                DeviceStatus.Operation = OperationTypes.Runnning;
            }
            else if (response[26] == 0x00)
            {
                DeviceStatus.Operation = OperationTypes.Stopped;
            }
            else if (response[26] == 0x02)
            {
                DeviceStatus.Operation = OperationTypes.Initializing;
            }
            else if (response[26] == 0x05)
            {
                DeviceStatus.Operation = OperationTypes.Test;
            }
            else
            {
                DeviceStatus.Operation = OperationTypes.Unsupported;
            }

            byte[] dd;
            // Byte 31 is the length of the user-defined name that starts at byte 32. Every later
            // field sits after that name, so its offset is computed from nameSize.
            int nameSize = response[31];

            // 機種コードとMACアドレスからデバイスIDを作成する
            dd = new byte[6 + 4 + 2];  // 機器固有予約分6byte追加
            // The 12-byte ID is zero except byte 1, which takes the product code from response
            // byte 27, and bytes 6-11, which take the MAC address.
            dd[0] = 0x00;
            dd[1] = response[27];
            dd[2] = 0x00;
            dd[3] = 0x00;
            dd[4] = 0x00;
            dd[5] = 0x00;

            // MACアドレスをコピー
            Array.Copy(response, 16, dd, 6, 6);    // 基板固有6byte追加
            this.DeviceId = new DeviceId(dd);
            this.DeviceId.Type = DeviceTypes.Wd;

            // 機種IDから機種ごとのDHCPサポート有無を判定する。
            ConnectionInfo.IPv4[0].Dhcp = DhcpMode.Unsupported;    // 初期値は未対応にしておく
            // Products without an entry keep DHCP unsupported. For command version 1, byte 3 equal
            // to 0x01 means enabled; otherwise DHCP is disabled only when the product supports it.
            // For version 2, byte 3 is used directly when it is a defined DhcpMode value and taken
            // as disabled otherwise.
            if (ConetManager.Instance.ProductInfo.ContainsKey(this.DeviceId.ProductId))
            {
                if (ConetManager.Instance.ProductInfo[this.DeviceId.ProductId].CommandVersion == 1)
                {
                    // WDがVersion.1相当だった場合の処理
                    if (response[3] == 0x01)
                    {
                        // 旧式WdではDHCPの有効はコマンド0x01で
                        ConnectionInfo.IPv4[0].Dhcp = DhcpMode.Enabled;
                    }
                    else if (ConetManager.Instance.ProductInfo[this.DeviceId.ProductId].IsDhcpSupport)
                    {
                        // WdがVersion.1相当だがDHCP有効機種場合の処理
                        ConnectionInfo.IPv4[0].Dhcp = DhcpMode.Disabled;
                    }
                }
                else if (ConetManager.Instance.ProductInfo[this.DeviceId.ProductId].CommandVersion == 2)
                {
                    //正常メッセージのeEnum相当域でなければ、
                    if (!Enum.IsDefined(typeof(DhcpMode), response[3]))
                    {
                        ConnectionInfo.IPv4[0].Dhcp = DhcpMode.Disabled;
                    }
                    else
                    {
                        ConnectionInfo.IPv4[0].Dhcp = (DhcpMode)response[3];
                    }
                }
            }

            this.HardwareInfo = new HardwareInfo();

            ConnectionInfo.IPv4[0].Port1.IsSupported = false;
            // Port 1 is bytes 24-25, high byte first, and is flagged supported only when the
            // product's ToolPort is -2.
            this.ConnectionInfo.IPv4[0].Port1.Number = (ushort)((response[24] << 8) + response[25]);
            if (ConetManager.Instance.ProductInfo.ContainsKey(this.DeviceId.ProductId) && ConetManager.Instance.ProductInfo[this.DeviceId.ProductId].ToolPort == -2)
            {
                ConnectionInfo.IPv4[0].Port1.IsSupported = true;
            }

            bool isWDVer2 = ConetManager.Instance.ProductInfo.ContainsKey(this.DeviceId.ProductId) &&
                    ConetManager.Instance.ProductInfo[this.DeviceId.ProductId].CommandVersion == 2;

            if (isWDVer2)
            {
                // In version 2 replies, byte 28 carries the lock status query ID.
                ConnectionInfo.LockStatusQueryId = response[28];
                // When present, byte 35+nameSize replaces byte 2 of the ID and the ID is rebuilt.
                // Every product lookup after this point goes through the rebuilt ID.
                if (response.Length > 35 + nameSize)
                {
                    dd[2] = response[35 + nameSize];   // ユーザー定義名の後ろにある機種コードを設定
                    DeviceId = new DeviceId(dd);
                    DeviceId.Type = DeviceTypes.Wd;
                }
                // The 8 ASCII bytes from 36+nameSize to 43+nameSize are the serial number, read
                // only when the reply reaches that far. For example, with nameSize 5 the reply
                // needs at least 49 bytes.
                if (response.Length >= 44 + nameSize)
                {
                    HardwareInfo.SerialNo = Encoding.ASCII.GetString(response, 36 + nameSize, 8);// シリアル番号を取得
                }
            }

            ////////////////////////////////////////////////////////////////////
            // 応答データよりエラー情報を取得する。 
            ////////////////////////////////////////////////////////////////////

            UInt16 errorCode = (UInt16)((response[29] << 8) + response[30]);

            // Bytes 29-30 form the error code, high byte first. No error leaves Errors untouched,
            // the unsupported code sets it to null, and any other code is added as one DeviceError
            // for this product.
            if (errorCode != DeviceStatus.NoError)
            {
                if (errorCode == DeviceStatus.UnsupportedError)
                {
                    DeviceStatus.Errors = null;
                }
                else
                {
                    DeviceError de = new DeviceError(DeviceId.ProductId, (int)errorCode, 0, null, DeviceNotifyTypes.Error);
                    DeviceStatus.Errors.Add(de);
                }
            }
            // Pushes is always null after a search reply.
            DeviceStatus.Pushes = null;

            ////////////////////////////////////////////////////////////////////
            // 応答データより機器情報を取得する。 
            ////////////////////////////////////////////////////////////////////
            if (response.Length >= 32 + nameSize)
            {
                if (ConetManager.Instance.ProductInfo.ContainsKey(DeviceId.ProductId) && ConetManager.Instance.ProductInfo[DeviceId.ProductId].CommandVersion == 2)
                {
                    // In version 2 the name field starts with one encoding byte: 0 or any unknown
                    // value means Shift_JIS, 1 means UTF-16 little-endian and 2 means UTF-8.
                    byte encoding = response.Length > 32 ? response[32] : (byte)0;
                    System.Text.Encoding enc;

                    switch (encoding)
                    {
                        case 0:
                            enc = Encoding.GetEncoding("Shift_JIS");
                            break;
                        case 1:
                            enc = Encoding.Unicode;
                            break;
                        case 2:
                            enc = Encoding.UTF8;
                            break;
                        default:
                            enc = Encoding.GetEncoding("Shift_JIS");
                            break;
                    }

                    if (nameSize > 0)
                    {
                        // The name bytes run from 33 to 31+nameSize; for example, nameSize 5 gives
                        // 4 name bytes at 33-36.
                        UnitName = enc.GetString(response, 33, nameSize - 1);   // 長さエンコード分を減らす
                    }
                    else
                    {
                        UnitName = String.Empty;
                    }
                }
                else
                {
                    // 従来のWD機種向け処理
                    UnitName = EthernetCommon.GetString(response, 32, nameSize);//ここ修正すると既存wdで接続履歴登録で文字列化けが起きる
                }
            }

            // Serial2IPの場合、応答データ内にポート番号情報があるのでポート情報を取得する。 
            this.ConnectionInfo.IPv4[0].Port2.IsSupported = false;
            // Port 2 is flagged supported only when the product's CommPort is -2. Its number, the
            // two bytes right after the name, is read only when both bytes are present; for
            // example, nameSize 5 puts it at 37-38.
            if (ConetManager.Instance.ProductInfo.ContainsKey(DeviceId.ProductId) && ConetManager.Instance.ProductInfo[DeviceId.ProductId].CommPort == -2)
            {
                this.ConnectionInfo.IPv4[0].Port2.IsSupported = true;
            }

            if (response.Length > 32 + nameSize + 1)
            {
                this.ConnectionInfo.IPv4[0].Port2.Number = (UInt16)((response[32 + nameSize] << 8) + response[33 + nameSize]);
            }

            // Stays "---" when the product ID has no entry. Otherwise the pattern chosen by the
            // product's VersionFormat replaces it, and -1 gives an empty string.
            HardwareInfo.Version = "---";
            // 製品情報のバージョン書式からバージョン文字列を取得する。

            Product product;
            if (ConetManager.Instance.ProductInfo.TryGetValue(this.DeviceId.ProductId, out product))
            {
                this.HardwareInfo.Version = versionAnalysisFuncs[product.VersionFormat]?.Invoke(response);
            }

        }


        /// <summary>
        /// 1バイトのデータを上位・下位4bitの2個に分割する
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        static private int[] SplitTo4Bit(byte src)
        {
            // For example, 0xB1 gives {0xB, 0x1}.
            return new int[]
            {
                (src >> 4),
                (src & 0xF)
            };
        }

        /// <summary>
        /// パケット内のバージョン情報2バイトを4bitずつに分解して返却
        /// </summary>
        /// <param name="packet"></param>
        /// <returns></returns>
        private static List<int> GetVersionPacket(byte[] packet)
        {
            // Returns the four nibbles of bytes 22-23 in order, high nibble first; for example,
            // 0x0B 0x1E gives [0, B, 1, E].
            List<int> retval = new List<int>();

            retval.AddRange(SplitTo4Bit(packet[22]));
            retval.AddRange(SplitTo4Bit(packet[23]));

            return retval;
        }

        /// <summary>
        /// リビジョン情報の位置（ユーザー定義名の後ろ）を取得する
        /// </summary>
        /// <returns></returns>
        private static int GetRevPos(byte[] packet)
        {
            // Skips the 32 fixed bytes, the name whose length is byte 31, and the 2-byte Port 2
            // field; for example, name length 5 gives offset 39.
            return 32 + packet[31] + 2;
        }

        /// <summary>
        /// VersionAnalysisPatternUnknown指定時の処理
        /// </summary>
        /// <param name="packet">バイナリパケット</param>
        /// <returns></returns>
        private static string VersionAnalysisPatternUnknown(byte[] packet)
        {
            return string.Empty;
        }

        /// <summary>
        /// VersionAnalysisPattern0指定時の処理
        /// バージョン情報0x 0000 B1E0 ⇒ 0.B1E 
        /// </summary>
        /// <param name="packet">バイナリパケット</param>
        /// <returns></returns>
        private static string VersionAnalysisPattern0(byte[] packet)
        {
            var ver = GetVersionPacket(packet);

            // A zero leading nibble is dropped, so [0, B, 1, E] gives "B.1E", while [1, 0, A, 3]
            // gives "1.0A3".
            if (ver[0] <= 0x00)
            {
                return string.Format("{0:X}.{1:X}{2:X}", ver[1], ver[2], ver[3]);
            }
            else
            {
                return string.Format("{0:X}.{1:X}{2:X}{3:X}", ver[0], ver[1], ver[2], ver[3]);
            }
 
        }


        /// <summary>
        /// VersionAnalysisPattern1指定時の処理
        /// バージョン情報0x 1000 A030 ⇒ 1.0.A30
        /// </summary>
        /// <param name="packet">バイナリパケット</param>
        /// <returns></returns>
        private static string VersionAnalysisPattern1(byte[] packet)
        {
            var ver = GetVersionPacket(packet);

            // A nonzero leading nibble gives one digit, a dot and three digits, so [1, 0, A, 3]
            // gives "1.0A3". A zero one adds a second dot, so [0, 1, A, 3] gives "0.1.A3".
            return (ver[0] != 0 ?
                        string.Format("{0:X}.{1:X}{2:X}{3:X}", ver[0], ver[1], ver[2], ver[3]) :
                        string.Format("{0:X}.{1:X}.{2:X}{3:X}", ver[0], ver[1], ver[2], ver[3]));
        }


        /// <summary>
        /// VersionAnalysisPattern2指定時の処理
        /// バージョン情報0x 1000 A030 ⇒ 10.A30
        /// </summary>
        /// <param name="packet">バイナリパケット</param>
        /// <returns></returns>
        private static string VersionAnalysisPattern2(byte[] packet)
        {
            var ver = GetVersionPacket(packet);

            // A nonzero leading nibble joins the first two digits, so [1, 0, A, 3] gives "10.A3".
            // A zero one is dropped, so [0, 1, A, 3] gives "1.A3".
            return (ver[0] != 0 ?
                        string.Format("{0:X}{1:X}.{2:X}{3:X}", ver[0], ver[1], ver[2], ver[3]) :
                        string.Format("{0:X}.{1:X}{2:X}", ver[1], ver[2], ver[3]));
        }

        /// <summary>
        /// VersionAnalysisPattern3指定時の処理
        /// バージョン情報0x 0000 B1E0 0x09 ⇒ 0.B1E.09
        /// 0x A145 0x0A ⇒ 10.A14.5 A.10
        /// </summary>
        /// <param name="packet">バイナリパケット</param>
        /// <returns></returns>
        private static string VersionAnalysisPattern3(byte[] packet)
        {
            var ver = GetVersionPacket(packet);

            // The firmware part gives "0.1.A3" for [0, 1, A, 3] and "1.0A3" for [1, 0, A, 3].
            var fwVer = ver[0] == 0 ?
                        string.Format("{0:X}.{1:X}.{2:X}{3:X}", ver[0], ver[1], ver[2], ver[3]) :
                        string.Format("{0:X}.{1:X}{2:X}{3:X}", ver[0], ver[1], ver[2], ver[3]);

            var revPos = GetRevPos(packet);


            // A revision is appended only when both revision bytes exist and the first is nonzero.
            // For example, bytes 0x12 0x34 give "1.234" and 0x02 0x34 give "2.34", so a full
            // result reads "1.0A3 1.234".
            if (revPos + 1 < packet.Length && packet[revPos] != 0x00)
            {
                var rev = new List<int>();

                rev.AddRange(SplitTo4Bit(packet[revPos++]));
                rev.AddRange(SplitTo4Bit(packet[revPos  ]));

                var revVersion = rev[0] != 0 ?
                                    string.Format("{0:X}.{1:X}{2:X}{3:X}", rev[0], rev[1], rev[2], rev[3]) :
                                    string.Format("{0:X}.{1:X}{2:X}", rev[1], rev[2], rev[3]);

                return $"{fwVer} {revVersion}";
            }
            else
            {
                return $"{fwVer}";
            }
        }

        /// <summary>
        /// VersionAnalysisPattern4指定時の処理
        /// バージョン情報0x 0000 B100 0x9A ⇒ 0.B1.0.9A
        /// </summary>
        /// <param name="packet">バイナリパケット</param>
        /// <returns></returns>
        private static string VersionAnalysisPattern4(byte[] packet)
        {
            List<int> ver = GetVersionPacket(packet);
            // Uses only nibbles 0, 1 and 3, skipping nibble 2, and drops a zero leading nibble;
            // for example, [0, B, 1, 0] gives "B.0".
            var fwVersion = (ver[0] == 0 ? string.Format("{0:X}.{1:X}", ver[1], ver[3]) : string.Format("{0:X}.{1:X}{2:X}", ver[0], ver[1], ver[3]));
            var revPos = GetRevPos(packet);
            // The revision byte is appended in hex when the packet reaches it; for example, 0x9A
            // turns "B.0" into "B.0.9A".
            if (revPos >= packet.Length)
            {
                return fwVersion;
            }
            return $"{fwVersion}.{packet[revPos]:X}";
        }
    }
}
