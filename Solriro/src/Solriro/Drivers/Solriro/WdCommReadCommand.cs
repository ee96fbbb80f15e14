/*
 * Requests a device's network and serial-port configuration and decodes the reply. GetBytes sends
 * only the three-byte header. SetResponse fills wdResult from fixed offsets that shift with the
 * unit-name and password lengths, and the properties convert those raw fields for display.
 * SetResponse returns at the first length check that fails, so fields past that point keep their
 * earlier values. ComSpeed and TerminationCode are also used by WdCommReadCommandCom5.
 */
using System;
using System.Text;
using Solriro.Models;
using Solriro.Types;

namespace Solriro.Drivers.Solriro
{
    internal class WdCommReadCommand : WdCommandBase
    {
        #region 構造体
        protected struct TWdCommReadCommand
        {
            public TWdHeader wdHeader;
        }
        #endregion

        #region 構造体
        protected struct TWdCommReadResult
        {
            public TWdHeader wdHeader;
            //受領結果
            public Byte[] macAddress;
            public byte unitNameLength;
            public string unitName; //23 Character max
            public byte passwordLength;
            public string password; //8 Character max
            public byte dhcp;
            public UInt32 ipAddress;
            public UInt32 subnetMask;
            public UInt32 gateway;
            public TWdCom com1;
            public TWdCom com2;
            public byte delay;
        }

        /// <summary>
        /// Settings for one port, decoded from a 26-byte block of the reply, with Com2's block
        /// directly after Com1's.
        /// </summary>
        public struct TWdCom
        {
            public ComMode comMode;
            public Byte clientConnection;
            public UInt16 listenPort;
            public UInt16 disconnectTimeForServer;
            public UInt32 ipAddressForDevice;
            public UInt16 portForDevice;
            public UInt16 sourcePort;
            public UInt16 disconnectTimeForClient;
            public UInt16 retryInterval;
            public ComSpeed comSpeed;
            public UInt32 determinationTime;
            public byte checkedData;
            public BiginningCode biginningCode;
            public TerminationCode terminationCode;
            public FlowControl flowControl;
            public UInt16 receiveTimeout;
        }

        #endregion

        #region 列挙型
        public enum ComMode
        {
            TCP = 0,
            UDP = 0x01
        }

        public enum BiginningCode
        {
            STX = 0,
            NoneSTX = 0x01
        }

        public enum TerminationCode
        {
            CR = 0,
            CR_LF = 0x01,
            None = 0x02
        }

        /// <summary>
        /// The codes are not in rate order: 0 is 115200, 1 is 9600 and 3 is 4800.
        /// </summary>
        public enum ComSpeed
        {
            br115200 = 0,
            br9600 = 0x01,
            br2400 = 0x02,
            br4800 = 0x03,
            br19200 = 0x04,
            br38400 = 0x05,
            br57600 = 0x06
        }


        public enum FlowControl
        {
            Xon_Xoff = 0,
            Hardware = 0x01,
            None = 0x02
        }
        #endregion

        #region 変数
        private TWdCommReadCommand wdCommand;
        /// <summary>
        /// Filled by SetResponse and read by every property, so the values always reflect the last
        /// reply parsed.
        /// </summary>
        private TWdCommReadResult wdResult;
        #endregion
        #region プロパティ
        public byte WdErrorCode
        {
            get
            {
                // The extended byte of the reply header, set as soon as the reply has three bytes.
                return this.wdResult.wdHeader.Extended;
            }
        }
        public string MacAddress
        {
            get
            {
                // SetResponse must have passed its length checks first; before that macAddress is
                // null and ConvMacAddr indexes into it.
                return EthernetCommon.ConvMacAddr(wdResult.macAddress);
            }
        }
        public string UnitName
        {
            get
            {
                return wdResult.unitName;
            }
        }
        public string Password
        {
            get
            {
                return this.wdResult.password;
            }
        }
        public ConetEnums.DhcpMode Dhcp
        {
            get
            {
                // Cast without a range check, so an unknown byte yields an unnamed DhcpMode value.
                return (ConetEnums.DhcpMode)wdResult.dhcp;
            }
        }
        public string IpAddress
        {
            get
            {
                // Reply bytes C0 A8 01 0A, read by BitConverter on a little-endian host, give
                // 0x0A01A8C0; SwapUS32 turns that into 0xC0A8010A, which is shown as 192.168.1.10.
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
        public TWdCom Com1
        {
            get
            {
                return wdResult.com1;
            }
        }
        public TWdCom Com2
        {
            get
            {
                return wdResult.com2;
            }
        }
        public byte Delay
        {
            get
            {
                return wdResult.delay;
            }
        }
        #endregion
        /// <summary>
        /// Only the header is set, because the request carries no payload.
        /// </summary>
        public WdCommReadCommand():base()
        {
            wdCommand.wdHeader.Header = 0x88;
            wdCommand.wdHeader.Command = ConetEnums.WdCommandCode.SetRead;
            wdCommand.wdHeader.Extended = 0x00;
        }
        public bool ValidResponse(byte[] response)
        {
            // Only the lead byte 0x88 and reply code 0xD0 are checked; length and content are left
            // to SetResponse.
            if (response == null || response.Length < 2)
            {
                return false;
            }
            if ((response[0] != 0x88) || (response[1] != 0xD0))
            {
                return false;
            }
            return true;
        }

        #region パブリック・メソッド
        public override byte[] GetBytes()
        {
            // The buffer is allocated at the shared maximum and trimmed to the three bytes
            // written: 0x88, the command code and 0x00.
            byte[] result = new byte[WdCommandBase.WdMaxLength];
            int pos = 0;
            result[pos++] = wdCommand.wdHeader.Header;
            result[pos++] = (byte)wdCommand.wdHeader.Command;
            result[pos++] = wdCommand.wdHeader.Extended;
            Array.Resize<byte>(ref result, pos);
            return result;
        }
        #endregion

        protected override void SetResponse(byte[] response)
        {
            if (response == null || response.Length < 3)
            {
                return;
            }
            // The header is stored before any further length check, so WdErrorCode is available
            // even when the body is too short.
            wdResult.wdHeader.Header = response[0];
            wdResult.wdHeader.Command = (ConetEnums.WdCommandCode)response[1];
            wdResult.wdHeader.Extended = response[2];
            // The password length byte at index 11 + name length must exist, and the bound of 12 +
            // name length covers it.
            if (response.Length < 12 || response.Length < 12 + response[9])
            {
                return;
            }

            // MACアドレス
            wdResult.macAddress = new byte[6];
            // The MAC sits at bytes 3 to 8 and the name length at byte 9, with the name starting
            // at 10.
            Array.Copy(response, 3, wdResult.macAddress, 0, 6);
            //ユニット長
            wdResult.unitNameLength = response[9];
            //ユニット名
            wdResult.unitName = EthernetCommon.GetString(response, 10, wdResult.unitNameLength);
            //パスワード長
            wdResult.passwordLength = response[10 + wdResult.unitNameLength + 1];
            // The password length is read at 11 + name length, skipping the byte at 10 + name
            // length, and the password starts at 12 + name length. The last byte read is delay at
            // the two lengths plus 77, so the reply needs at least 78 bytes more than their sum: a
            // 5-byte name and 4-byte password need 87 bytes.
            if (response.Length < wdResult.unitNameLength + wdResult.passwordLength + 78)
            {
                return;
            }
            //パスワード
            wdResult.password = EthernetCommon.GetString(response, wdResult.unitNameLength + 12, wdResult.passwordLength);
            // This is the base offset for everything after the password: DHCP at +12; IP, mask and
            // gateway at +13, +17 and +21; Com1 from +25 to +50; Com2 from +51 to +76; delay at
            // +77.
            int commandPosition = this.wdResult.unitNameLength + this.wdResult.passwordLength;
            //DHCP
            wdResult.dhcp = response[commandPosition + 12];
            //IPアドレス
            wdResult.ipAddress = BitConverter.ToUInt32(response, commandPosition + 13);
            //サブネットマスク
            wdResult.subnetMask = BitConverter.ToUInt32(response, commandPosition + 17);
            //ゲートウェイ
            wdResult.gateway = BitConverter.ToUInt32(response, commandPosition + 21);
            //Com1
            wdResult.com1.comMode = (ComMode)response[commandPosition + 25];
            wdResult.com1.clientConnection = response[commandPosition + 26];
            // Two-byte values such as the listen port are read in host order with no swap, so on a
            // little-endian host bytes 50 C3 give 50000.
            wdResult.com1.listenPort = BitConverter.ToUInt16(response, commandPosition + 27);
            wdResult.com1.disconnectTimeForServer = BitConverter.ToUInt16(response, commandPosition + 29);
            wdResult.com1.ipAddressForDevice = BitConverter.ToUInt32(response, commandPosition + 31);
            wdResult.com1.portForDevice = BitConverter.ToUInt16(response, commandPosition + 35);
            wdResult.com1.sourcePort = BitConverter.ToUInt16(response, commandPosition + 37);
            wdResult.com1.disconnectTimeForClient = BitConverter.ToUInt16(response, commandPosition + 39);
            wdResult.com1.retryInterval = BitConverter.ToUInt16(response, commandPosition + 41);
            // Port speed is a one-byte ComSpeed code, not a rate in bits per second.
            wdResult.com1.comSpeed = (ComSpeed)response[commandPosition + 43];
            wdResult.com1.determinationTime = response[commandPosition + 44];
            wdResult.com1.checkedData = response[commandPosition + 45];
            wdResult.com1.biginningCode = (BiginningCode)response[commandPosition + 46];
            wdResult.com1.terminationCode = (TerminationCode)response[commandPosition + 47];
            wdResult.com1.flowControl = (FlowControl)response[commandPosition + 48];
            // The receive timeout closes the Com1 block at +49 and +50.
            wdResult.com1.receiveTimeout = BitConverter.ToUInt16(response, commandPosition + 49);

            //Com2
            wdResult.com2.comMode = (ComMode)response[commandPosition + 51];
            // Com2 repeats the Com1 layout 26 bytes further on.
            wdResult.com2.clientConnection = response[commandPosition + 52];
            wdResult.com2.listenPort = BitConverter.ToUInt16(response, commandPosition + 53);
            wdResult.com2.disconnectTimeForServer = BitConverter.ToUInt16(response, commandPosition + 55);
            wdResult.com2.ipAddressForDevice = BitConverter.ToUInt32(response, commandPosition + 57);
            wdResult.com2.portForDevice = BitConverter.ToUInt16(response, commandPosition + 61);
            wdResult.com2.sourcePort = BitConverter.ToUInt16(response, commandPosition + 63);
            wdResult.com2.disconnectTimeForClient = BitConverter.ToUInt16(response, commandPosition + 65);
            wdResult.com2.retryInterval = BitConverter.ToUInt16(response, commandPosition + 67);
            wdResult.com2.comSpeed = (ComSpeed)response[commandPosition + 69];
            wdResult.com2.determinationTime = response[commandPosition + 70];
            wdResult.com2.checkedData = response[commandPosition + 71];
            wdResult.com2.biginningCode = (BiginningCode)response[commandPosition + 72];
            wdResult.com2.terminationCode = (TerminationCode)response[commandPosition + 73];
            wdResult.com2.flowControl = (FlowControl)response[commandPosition + 74];
            wdResult.com2.receiveTimeout = BitConverter.ToUInt16(response, commandPosition + 75);
            wdResult.delay = response[commandPosition + 77];
        }
    }
}
