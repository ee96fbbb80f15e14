/*
 * Requests a device's settings in a newer reply format, with a MAC address given as text, and
 * decodes the answer. GetBytes writes the header, six MAC bytes and a two-byte version.
 * SetResponse walks the reply with a running cursor through the length-prefixed name and password,
 * the addresses, a 20-byte Com1 block and, only when its version byte is non-zero, a Com2 block. A
 * truncated or null reply stops parsing at the failing read without reporting an error, and later
 * fields keep their earlier values.
 */
using System;
using System.Text;
using Solriro.Models;
using Solriro.Types;

namespace Solriro.Drivers.Solriro
{
    internal class WdCommReadCommandCom5 : WdCommandBase
    {
        #region 列挙型
        /// <summary>
        /// Bit 7 selects UDP and bit 0 the function, so 0x81 is GeneCom over UDP.
        /// </summary>
        public enum ComMode
        {
            ComLink_Tcp = 0x00,    // ComLink機能(TCP通信)
            GeneCom_Tcp = 0x01,    // GeneCom機能(TCP通信)
            ComLink_Udp = 0x80,    // ComLink機能(UDP通信)
            GeneCom_Udp = 0x81     // GeneCom機能(UDP通信)
        }
        /// <summary>
        /// This follows the same pattern: the high bit is set for the two UDP kinds, and the low
        /// bit tells the two apart.
        /// </summary>
        public enum ConnectionType
        {
            Server = 0x00,    // サーバ接続
            Client = 0x01,    // クライアント接続
            Unicast = 0x80,    // ユニキャスト
            Multicast = 0x81     // マルチクラスト
        }
        public enum ReceiveTimeoutAnswer
        {
            NoneRespond = 0x00,	//　無応答
            Respond = 0x01		//　回答パターン
        }
        #endregion

        #region 構造体
        protected struct TWdCommReadCommand
        {
            public TWdHeader wdHeader;          //　機器→リーダーライタ
            public Byte[] macAddress;           //  MACアドレス（機器）
            public UInt16 unitVer;              //  バージョン(v1.01)
        }

        protected struct TWdCommReadResult
        {
            public TWdHeader wdHeader;          //　リーダライタ→機器
            //受領結果
            public Byte[] macAddress;           //  MACアドレス（リーダライタ）
            public Byte[] unitName;             //  ユニット名 23 Character max + '\0'
            public Byte[] password;             //  パスワード 8 Character max + '\0'
            public byte dhcp;
            public UInt32 ipAddress;
            public UInt32 subnetMask;
            public UInt32 gateway;
            public TWdNetBase com1;
            public TWdNetMode com2;
        }

        /// <summary>
        /// The Com1 block is twenty bytes on the wire and ends with the version byte that decides
        /// whether Com2 follows.
        /// </summary>
        public struct TWdNetBase
        {
            public ComMode comMode;
            public ConnectionType clientConnection;
            public UInt16 listenPort;
            public UInt16 disconnectTimeForServer;
            public UInt32 ipAddressForDevice;
            public UInt16 portForDevice;
            public UInt16 sourcePort;
            public UInt16 disconnectTimeForClient;
            public UInt16 retryInterval;
            public WdCommReadCommand.ComSpeed comSpeed;
            public byte cmdVer;
        }

        /// <summary>
        /// An optional block of variable length, because answerRcvTmoData is length-prefixed; it
        /// stays at defaults while every reply has cmdVer 0.
        /// </summary>
        public struct TWdNetMode
        {
            public UInt16 recvTimeout;
            public UInt16 termCheckTime;
            public WdCommReadCommand.TerminationCode comTermCode;
            public WdCommReadCommand.TerminationCode genTermCode;
            public ReceiveTimeoutAnswer doAnswerRcvTmo;
            public byte[] answerRcvTmoData;
            public byte telnet;
        }

        #endregion

        #region 変数
        private TWdCommReadCommand wdCommand;
        /// <summary>
        /// Holds the last parsed reply; SetResponse overwrites fields in place without clearing
        /// them first.
        /// </summary>
        private TWdCommReadResult wdResult;
        #endregion
        #region プロパティ
        public byte WdErrorCode
        {
            get
            {
                return this.wdResult.wdHeader.Extended;
            }
        }
        public string MacAddress
        {
            get
            {
                return EthernetCommon.ConvMacAddr(wdResult.macAddress);
            }
        }
        public string UnitName
        {
            get
            {
                // Decodes every byte that the length prefix covered; the reply must have been
                // parsed past the name, otherwise unitName is null and this throws.
                return EthernetCommon.GetString(wdResult.unitName, 0, wdResult.unitName.Length);
            }
        }
        public string Password
        {
            get
            {
                return EthernetCommon.GetString(wdResult.password, 0, wdResult.password.Length);
            }
        }
        public ConetEnums.DhcpMode Dhcp
        {
            get
            {
                return (ConetEnums.DhcpMode)wdResult.dhcp;
            }
        }
        public string IpAddress
        {
            get
            {
                // Same byte-order handling as WdCommReadCommand.IpAddress: the value is read in
                // host order, then swapped before formatting.
                return EthernetCommon.ConvIp(EthernetCommon.SwapUS32(wdResult.ipAddress));
            }
        }
        public string SubnetMask
        {
            get
            {
                return EthernetCommon.ConvIp(EthernetCommon.SwapUS32(wdResult.subnetMask));
            }
        }
        public string Gateway
        {
            get
            {
                return EthernetCommon.ConvIp(EthernetCommon.SwapUS32(wdResult.gateway));
            }
        }
        public TWdNetBase Com1
        {
            get
            {
                return wdResult.com1;
            }
        }
        public TWdNetMode Com2
        {
            get
            {
                return wdResult.com2;
            }
        }
        #endregion
        public WdCommReadCommandCom5(string macAddr):base()
        {
            this.wdCommand.wdHeader.Header = 0x88;
            this.wdCommand.wdHeader.Command = ConetEnums.WdCommandCode.SetReadV101;
            this.wdCommand.wdHeader.Extended = 0x00;
            // Parses "XX:XX:XX:XX:XX:XX" into a new 6-byte array, because macAddress starts out
            // null.
            EthernetCommon.ConvMacAddr(macAddr, ref wdCommand.macAddress, 0);
            this.wdCommand.unitVer = 0;
        }
        public bool ValidResponse(byte[] response)
        {
            if (response == null || response.Length < 2)
            {
                return false;
            }
            // Reply code 0xD2 tells this reply apart from the plain read's 0xD0.
            if ((response[0] != 0x88) || (response[1] != 0xD2))
            {
                return false;
            }
            return true;
        }

        #region パブリック・メソッド
        public override byte[] GetBytes()
        {
            // The request is eleven bytes: 0x88, the command code, 0x00, the six MAC bytes, then
            // unitVer in host byte order.
            byte[] result = new byte[WdCommandBase.WdMaxLength];
            int pos = 0;
            result[pos++] = this.wdCommand.wdHeader.Header;
            result[pos++] = (byte)this.wdCommand.wdHeader.Command;
            result[pos++] = this.wdCommand.wdHeader.Extended;
            Array.Copy(this.wdCommand.macAddress, 0, result, pos, this.wdCommand.macAddress.Length);
            pos += this.wdCommand.macAddress.Length;
            byte[] tmpArray = BitConverter.GetBytes(this.wdCommand.unitVer);
            Array.Copy(tmpArray, 0, result, pos, tmpArray.Length);
            pos += tmpArray.Length;
            Array.Resize<byte>(ref result, pos);
            return result;
        }
        #endregion

        protected override void SetResponse(byte[] response)
        {
            // Any exception, including one from a null or short reply, is caught and ignored, so a
            // partial parse keeps the values read before the failure.
            try
            {
                int pos = 0;
                wdResult.wdHeader.Header = response[pos++];
                // Bit 7 of the command byte is cleared before it is stored.
                wdResult.wdHeader.Command = (ConetEnums.WdCommandCode)(response[pos++] & 0x7F);
                wdResult.wdHeader.Extended = response[pos++];

                // MACアドレス
                wdResult.macAddress = new byte[6];
                // The MAC copy needs bytes 3 to 8, after which the cursor is at 9.
                Array.Copy(response, pos, wdResult.macAddress, 0, wdResult.macAddress.Length);
                pos += wdResult.macAddress.Length;
                // ユニット名
                byte length = response[pos++];
                // With a 5-byte name and 4-byte password, the name fills 10 to 14, the password
                // length is at 15, the password at 16 to 19 and DHCP at 20.
                wdResult.unitName = new byte[length];
                Array.Copy(response, pos, wdResult.unitName, 0, length);
                pos += length;
                // パスワード
                length = response[pos++];
                wdResult.password = new byte[length];
                Array.Copy(response, pos, wdResult.password, 0, length);
                pos += length;
                // DHCPモード
                wdResult.dhcp = response[pos++];
                // IPアドレス（デバイス）
                wdResult.ipAddress = BitConverter.ToUInt32(response, pos);
                // The cursor moves four bytes per address, so in that example IP, mask and gateway
                // start at 21, 25 and 29.
                pos += 4;
                // ｻﾌﾞﾈｯﾄﾏｽｸ（デバイス）
                wdResult.subnetMask = BitConverter.ToUInt32(response, pos);
                pos += 4;
                // ﾃﾞﾌｫﾙﾄｹﾞｰﾄｳｪｲ（デバイス）
                wdResult.gateway = BitConverter.ToUInt32(response, pos);
                pos += 4;

                //Com1
                wdResult.com1.comMode = (ComMode)response[pos++];       // 機能モード（機器）
                // Com1 starts at 33 in the example; each read advances pos by its field size, and
                // dropping any pos update shifts every later field.
                wdResult.com1.clientConnection = (ConnectionType)response[pos++]; // サーバ/クライアント（機器）
                // Ports and times are two bytes each in host order, so on a little-endian host
                // bytes 50 C3 give 50000.
                wdResult.com1.listenPort = BitConverter.ToUInt16(response, pos);    // Listenポート(PC)
                pos += 2;
                wdResult.com1.disconnectTimeForServer = BitConverter.ToUInt16(response, pos);               // disconnect時間(機器)
                pos += 2;
                wdResult.com1.ipAddressForDevice = BitConverter.ToUInt32(response, pos);                    // 送信先IPアドレス(PC)
                pos += 4;
                wdResult.com1.portForDevice = BitConverter.ToUInt16(response, pos);                 // 送信先Portｱﾄﾞﾚｽ(PC)
                pos += 2;
                wdResult.com1.sourcePort = BitConverter.ToUInt16(response, pos);                    // 送信元Port(機器)
                pos += 2;
                wdResult.com1.disconnectTimeForClient = BitConverter.ToUInt16(response, pos);               // disconnect時間(機器)
                pos += 2;
                wdResult.com1.retryInterval = BitConverter.ToUInt16(response, pos);                 // SYN/ARP送信周期(機器)
                pos += 2;
                // A one-byte speed code shared with WdCommReadCommand.ComSpeed.
                wdResult.com1.comSpeed = (WdCommReadCommand.ComSpeed)response[pos++];    // 通信速度

                // ｺﾏﾝﾄﾞﾊﾞｰｼﾞｮﾝ
                wdResult.com1.cmdVer = response[pos++];
                // cmdVer is the last byte of Com1, at 52 in the example. Zero means nothing more
                // is parsed, and Com2 keeps its previous contents, which are defaults until a
                // reply with a non-zero version fills it.
                if (wdResult.com1.cmdVer != 0)
                {

                    //Com2
                    wdResult.com2.recvTimeout = BitConverter.ToUInt16(response, pos);           // データ受信ﾀｲﾑｱｳﾄ時間（機器）
                    pos += 2;
                    wdResult.com2.termCheckTime = BitConverter.ToUInt16(response, pos);                 // 汎用TCP区切り判定時間（機器）
                    pos += 2;
                    wdResult.com2.comTermCode = (WdCommReadCommand.TerminationCode)response[pos++];      // 送信先ID付き時の区切りchr  
                    wdResult.com2.genTermCode = (WdCommReadCommand.TerminationCode)response[pos++];      // 汎用TCP接続時の区切りchr  
                    wdResult.com2.doAnswerRcvTmo = (ReceiveTimeoutAnswer)response[pos++];   // ﾀｲﾑｱｳﾄ時の返答更新
                    length = response[pos++];
                    // The timeout answer data is length-prefixed, so a length of 0 gives an empty
                    // array. If fewer bytes remain than the length says, Array.Copy throws and the
                    // catch leaves telnet unread.
                    wdResult.com2.answerRcvTmoData = new byte[length];
                    Array.Copy(response, pos, wdResult.com2.answerRcvTmoData, 0, length);
                    pos += length;
                    wdResult.com2.telnet = response[pos++];                                 // Telnetモード
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
