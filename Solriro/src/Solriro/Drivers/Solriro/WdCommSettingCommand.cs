/*
 * Builds the byte message that writes a unit's network settings and the settings of two serial
 * ports, and reads back the header of the reply. The constructor encodes the text MAC address,
 * unit name, password and dotted addresses into wdCommand, next to the two TWdCom port blocks.
 * GetBytes then lays everything out in a fixed order. SetResponse copies the first three reply
 * bytes into wdResult, and WdErrorCode returns the third. ValidResponse looks only at the first
 * two reply bytes and changes no state.
 */
using System;
using Solriro.Types;
using WdCommandCode = Solriro.Types.ConetEnums.WdCommandCode;

namespace Solriro.Drivers.Solriro
{
    internal class WdCommSettingCommand : WdCommandBase
    {
        /// <summary>通信モード</summary>
        public enum ComMode
        {
            TCP = 0,
            UDP = 1,
        }

        /// <summary> 通信速度</summary>
        public enum ComSpeed
        {
            /// <summary>
            /// The wire value is the member's position, not the speed: 115200 is sent as 0, 9600 as
            /// 1, 2400 as 2 and 4800 as 3, so the list is not in rising order. Reordering or
            /// inserting members changes the byte sent for existing speeds.
            /// </summary>
            br115200 = 0,
            br9600,
            br2400,
            br4800,
            br19200,
            br38400,
            br57600,
        }

        /// <summary> フロー制御</summary>
        public enum FlowControl
        {
            /// <summary>XON/OFF</summary>
            Xon_Xoff = 0,
            
            /// <summary>ハードウェアフロー制御</summary>
            Hardware,
            
            /// <summary>なし</summary>
            None,
        }

        /// <summary> 開始コード</summary>
        public enum BiginningCode
        {
            /// <summary> STX（0x02）から始まるか</summary>
            STX = 0,
            
            /// <summary> STX（0x02）から始まらないか</summary>
            NoneSTX = 1,
        }

        /// <summary>終了コード</summary>
        public enum TerminationCode
        {
            CR = 0,
            CR_LF = 1,
            None = 2,
        }

        /// <summary>
        /// Settings for one serial port. Each port takes 26 bytes in the message from GetBytes, and
        /// its five enum fields are sent as one byte each.
        /// </summary>
        public struct TWdCom
        {
            public ComMode comMode;
            public byte clientConnection;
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

            public TWdCom(ComMode comMode, byte clientConnection, UInt16 listenPort, UInt16 disconnectTimeForServer, 
                          UInt32 ipAddressForDevice, UInt16 portForDevice, UInt16 sourcePort, UInt16 disconnectTimeForClient, 
                          UInt16 retryInterval, ComSpeed comSpeed, UInt32 determinationTime, byte checkedData, 
                          BiginningCode biginningCode, TerminationCode terminationCode, FlowControl flowControl, UInt16 receiveTimeout)
            {
                this.comMode = comMode;
                this.clientConnection = clientConnection;
                this.listenPort = listenPort;
                this.disconnectTimeForServer = disconnectTimeForServer;
                this.ipAddressForDevice = ipAddressForDevice;
                this.portForDevice = portForDevice;
                this.sourcePort = sourcePort;
                this.disconnectTimeForClient = disconnectTimeForClient;
                this.retryInterval = retryInterval;
                this.comSpeed = comSpeed;
                this.determinationTime = determinationTime;
                this.checkedData = checkedData;
                this.biginningCode = biginningCode;
                this.terminationCode = terminationCode;
                this.flowControl = flowControl;
                this.receiveTimeout = receiveTimeout;
            }
        }

        /// <summary>
        /// Request as held before serializing: the text fields are already byte arrays, and the
        /// three 32-bit address fields hold the SwapUS32 results.
        /// </summary>
        protected struct TWdCommSettingCommand
        {
            public TWdHeader wdHeader;
            public Byte[] macAddress; //Byte[6];
            public Byte[] unitName;
            public Byte[] password;
            public Byte dhcp;
            public UInt32 ipAddress;
            public UInt32 subnetMask;
            public UInt32 gateway;
            public TWdCom com1;
            public TWdCom com2;
        }

        protected struct TWdCommSettingResult
        {
            public TWdHeader wdHeader;
        }

        /// <summary>
        /// The constructor sets wdCommand once and GetBytes reads it. wdResult stays all zero until
        /// SetResponse fills it, so WdErrorCode reads 0 before any reply is stored.
        /// </summary>
        TWdCommSettingCommand wdCommand;
        TWdCommSettingResult wdResult;


        /// <summary>
        /// dhcp is stored and sent exactly as given. The header is fixed to 0x88 with the SetWrite
        /// code and an extended byte of 0; in the reply, that same extended byte carries what
        /// WdErrorCode reports.
        /// </summary>
        public WdCommSettingCommand(String macAddress, String unitName, String password, Byte dhcp, 
                                    String ipAddress, String subnetMask, String gateway, TWdCom com1, TWdCom com2)
        {
            wdCommand.wdHeader.Header = 0x88;
            wdCommand.wdHeader.Command = WdCommandCode.SetWrite;
            wdCommand.wdHeader.Extended = 0;

            Byte[] v1 = null;
            // ConvMacAddr fills v1 by reference. GetBytes later copies exactly its first 6 bytes,
            // so v1 must hold at least 6.
            EthernetCommon.ConvMacAddr(macAddress, ref v1, 0);
            wdCommand.macAddress = v1;

            Byte[] v2 = null;
            // GetBytes sends the length of the unit name and of the password as one byte each. A
            // text that encodes to more than 255 bytes gets a truncated length prefix, for example
            // 256 is sent as 0.
            v2 = EthernetCommon.GetBytes(unitName);
            wdCommand.unitName = v2;

            Byte[] v3 = null;
            v3 = EthernetCommon.GetBytes(password);
            wdCommand.password = v3;

            wdCommand.dhcp = dhcp;
            // Each dotted address goes through ConvIp and then SwapUS32, while the COM port fields
            // are stored as given with no swap.
            wdCommand.ipAddress = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(ipAddress));
            wdCommand.subnetMask = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(subnetMask));
            wdCommand.gateway = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(gateway));
            wdCommand.com1 = com1;
            wdCommand.com2 = com2;
        }

        public byte WdErrorCode
        {
            get { return wdResult.wdHeader.Extended; }
        }

        /// <summary>
        /// Accepts a reply only if it starts with 0x88 and 0xD1. Length is not checked, so the
        /// array must hold at least 2 bytes, and SetResponse reads a third.
        /// </summary>
        public Boolean ValidResponse(Byte[] response)
        {
            if (response[0] != 0x88 || response[1] != 0xD1) return false;
            return true;
        }

        /// <summary>
        /// Fills a 1500-byte scratch buffer, moving i past each field, then trims it to i. The size
        /// is 76 bytes plus the encoded unit name and password: 9 for header and MAC, 2 length
        /// bytes, 1 for dhcp, 12 for the three addresses and 26 per COM block. A 4-byte name and a
        /// 4-byte password give 84.
        /// </summary>
        public override Byte[] GetBytes()
        {
            Byte[] vs = new Byte[1500];
            int i = 0;

            // ヘッダ情報
            vs[i++] = wdCommand.wdHeader.Header;
            vs[i++] = (Byte)wdCommand.wdHeader.Command;
            vs[i++] = wdCommand.wdHeader.Extended;
            Array.Copy(wdCommand.macAddress, 0, vs, i, 6);
            i += 6;

            // ユニット名
            vs[i++] = (Byte)wdCommand.unitName.Length;
            Array.Copy(wdCommand.unitName, 0, vs, i, wdCommand.unitName.Length);
            i += wdCommand.unitName.Length;

            // パスワード
            vs[i++] = (Byte)wdCommand.password.Length;
            Array.Copy(wdCommand.password, 0, vs, i, wdCommand.password.Length);
            i += wdCommand.password.Length;

            vs[i++] = wdCommand.dhcp;

            // BitConverter writes in the host's byte order, so the bytes sent are the SwapUS32
            // result laid out in that order.
            Byte[] wdIpAddress = BitConverter.GetBytes(wdCommand.ipAddress);
            Array.Copy(wdIpAddress, 0, vs, i, wdIpAddress.Length);
            i += wdIpAddress.Length;

            Byte[] wdSubnetMask = BitConverter.GetBytes(wdCommand.subnetMask);
            Array.Copy(wdSubnetMask, 0, vs, i, wdSubnetMask.Length);
            i += wdSubnetMask.Length;

            Byte[] wdGateway = BitConverter.GetBytes(wdCommand.gateway);
            Array.Copy(wdGateway, 0, vs, i, wdGateway.Length);
            i += wdGateway.Length;

            // COM1設定
            vs[i++] = (Byte)wdCommand.com1.comMode;
            // COM1 block: mode and connection bytes, then listen port 2, server disconnect time 2,
            // device IP 4, device port 2, source port 2, client disconnect time 2 and retry
            // interval 2, then six single bytes and a 2-byte receive timeout, 26 in all.
            vs[i++] = wdCommand.com1.clientConnection;

            // The 16- and 32-bit COM fields are written in host byte order with no swap, unlike
            // the IP fields above.
            Byte[] wdCom1LP = BitConverter.GetBytes(wdCommand.com1.listenPort);
            Array.Copy(wdCom1LP, 0, vs, i, wdCom1LP.Length);
            i += wdCom1LP.Length;

            Byte[] wdCom1DT = BitConverter.GetBytes(wdCommand.com1.disconnectTimeForServer);
            Array.Copy(wdCom1DT, 0, vs, i, wdCom1DT.Length);
            i += wdCom1DT.Length;

            Byte[] wdCom1IP = BitConverter.GetBytes(wdCommand.com1.ipAddressForDevice);
            Array.Copy(wdCom1IP, 0, vs, i, wdCom1IP.Length);
            i += wdCom1IP.Length;

            Byte[] wdCom1P = BitConverter.GetBytes(wdCommand.com1.portForDevice);
            Array.Copy(wdCom1P, 0, vs, i, wdCom1P.Length);
            i += wdCom1P.Length;

            Byte[] wdCom1SP = BitConverter.GetBytes(wdCommand.com1.sourcePort);
            Array.Copy(wdCom1SP, 0, vs, i, wdCom1SP.Length);
            i += wdCom1SP.Length;

            Byte[] wdCom1CDT = BitConverter.GetBytes(wdCommand.com1.disconnectTimeForClient);
            Array.Copy(wdCom1CDT, 0, vs, i, wdCom1CDT.Length);
            i += wdCom1CDT.Length;

            Byte[] wdCom1RetryInt = BitConverter.GetBytes(wdCommand.com1.retryInterval);
            Array.Copy(wdCom1RetryInt, 0, vs, i, wdCom1RetryInt.Length);
            i += wdCom1RetryInt.Length;

            vs[i++] = (Byte)wdCommand.com1.comSpeed;
            // The byte after the speed is always 0, whatever the port settings hold.
            vs[i++] = 0;
            vs[i++] = wdCommand.com1.checkedData;
            vs[i++] = (Byte)wdCommand.com1.biginningCode;
            vs[i++] = (Byte)wdCommand.com1.terminationCode;
            vs[i++] = (Byte)wdCommand.com1.flowControl;

            Byte[] wdCom1ReceiveTimeout = BitConverter.GetBytes(wdCommand.com1.receiveTimeout);
            Array.Copy(wdCom1ReceiveTimeout, 0, vs, i, wdCom1ReceiveTimeout.Length);
            i += wdCom1ReceiveTimeout.Length;

            // COM2設定            
            vs[i++] = (Byte)wdCommand.com2.comMode;
            // COM2 uses the same 26-byte layout as COM1, taken from com2.
            vs[i++] = wdCommand.com2.clientConnection;

            Byte[] wdCom2LP = BitConverter.GetBytes(wdCommand.com2.listenPort);
            Array.Copy(wdCom2LP, 0, vs, i, wdCom2LP.Length);
            i += wdCom2LP.Length;

            Byte[] wdCom2DT = BitConverter.GetBytes(wdCommand.com2.disconnectTimeForServer);
            Array.Copy(wdCom2DT, 0, vs, i, wdCom2DT.Length);
            i += wdCom2DT.Length;

            Byte[] wdCom2IP = BitConverter.GetBytes(wdCommand.com2.ipAddressForDevice);
            Array.Copy(wdCom2IP, 0, vs, i, wdCom2IP.Length);
            i += wdCom2IP.Length;

            Byte[] wdCom2P = BitConverter.GetBytes(wdCommand.com2.portForDevice);
            Array.Copy(wdCom2P, 0, vs, i, wdCom2P.Length);
            i += wdCom2P.Length;

            Byte[] wdCom2SP = BitConverter.GetBytes(wdCommand.com2.sourcePort);
            Array.Copy(wdCom2SP, 0, vs, i, wdCom2SP.Length);
            i += wdCom2SP.Length;

            Byte[] wdCom2CDT = BitConverter.GetBytes(wdCommand.com2.disconnectTimeForClient);
            Array.Copy(wdCom2CDT, 0, vs, i, wdCom2CDT.Length);
            i += wdCom2CDT.Length;

            Byte[] wdCom2RetryInt = BitConverter.GetBytes(wdCommand.com2.retryInterval);
            Array.Copy(wdCom2RetryInt, 0, vs, i, wdCom2RetryInt.Length);
            i += wdCom2RetryInt.Length;

            vs[i++] = (Byte)wdCommand.com2.comSpeed;
            vs[i++] = 0;
            vs[i++] = wdCommand.com2.checkedData;
            vs[i++] = (Byte)wdCommand.com2.biginningCode;
            vs[i++] = (Byte)wdCommand.com2.terminationCode;
            vs[i++] = (Byte)wdCommand.com2.flowControl;

            Byte[] wdCom2ReceiveTimeout = BitConverter.GetBytes(wdCommand.com2.receiveTimeout);
            Array.Copy(wdCom2ReceiveTimeout, 0, vs, i, wdCom2ReceiveTimeout.Length);
            i += wdCom2ReceiveTimeout.Length;

            // Trims the buffer to the bytes written, so the array length equals the message
            // length.
            Array.Resize(ref vs, i);

            return vs;
        }

        /// <summary>
        /// Reads three bytes with no length check. The command byte is cast unmasked, so a reply
        /// starting 0x88 0xD1 stores 0xD1 as the command.
        /// </summary>
        protected override void SetResponse(Byte[] response)
        {
            wdResult.wdHeader.Header = response[0];
            wdResult.wdHeader.Command = (WdCommandCode)response[1];
            wdResult.wdHeader.Extended = response[2];
        }
    }
}
