/*
 * Builds the message that writes a unit's network and serial settings with the SetWriteV101
 * command, and reads back the reply header. The constructor encodes the address and text inputs
 * into wdCommand, next to a base port block (com1) and an extended block (com2), both typed in
 * WdCommReadCommandCom5. GetBytes always writes the base fields and appends the extended ones only
 * when com1.cmdVer is nonzero. SetResponse stores the reply header in wdResult, with the top bit
 * of the command byte cleared.
 */
using System;
using Solriro.Types;
using WdCommandCode = Solriro.Types.ConetEnums.WdCommandCode;

namespace Solriro.Drivers.Solriro
{
    internal class WdCommSettingCommandCom5 : WdCommandBase
    {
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
            /// <summary>
            /// com1 supplies the base serial fields and cmdVer. com2 supplies only the fields that
            /// are appended when cmdVer is nonzero.
            /// </summary>
            public WdCommReadCommandCom5.TWdNetBase com1;
            public WdCommReadCommandCom5.TWdNetMode com2;
        }

        protected struct TWdCommSettingResult
        {
            public TWdHeader wdHeader;
        }

        TWdCommSettingCommand wdCommand;
        TWdCommSettingResult wdResult;

        public WdCommSettingCommandCom5(String macAddr, String unitName, String password, Byte dhcp,
                                        String ipAddr, String subnetMask, String gateway,
                                        WdCommReadCommandCom5.TWdNetBase com1, WdCommReadCommandCom5.TWdNetMode com2)
        {
            wdCommand.wdHeader.Header = 0x88;
            wdCommand.wdHeader.Command = WdCommandCode.SetWriteV101;
            wdCommand.wdHeader.Extended = 0;

            // ConvMacAddr writes straight into the struct field by reference. GetBytes copies the
            // whole resulting array, whatever its length.
            EthernetCommon.ConvMacAddr(macAddr, ref wdCommand.macAddress, 0); 
            wdCommand.unitName = EthernetCommon.GetBytes(unitName);
            wdCommand.password = EthernetCommon.GetBytes(password);
            wdCommand.dhcp = dhcp;
            // Addresses pass through ConvIp and then SwapUS32, and are later written by
            // BitConverter in host byte order.
            wdCommand.ipAddress = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(ipAddr));
            wdCommand.subnetMask = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(subnetMask));
            wdCommand.gateway = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(gateway));
            wdCommand.com1 = com1;
            wdCommand.com2 = com2;
        }
        
        /// <summary>
        /// Checks for at least 3 bytes first, so a short reply returns false instead of throwing.
        /// The second byte must be 0xD3.
        /// </summary>
        public Boolean ValidResponse(Byte[] response)
        {
            if (response.Length < 3) return false;
            if (response[0] != 0x88 || response[1] != 0xD3) return false;
            return true;
        }

        /// <summary>
        /// Packs the header, MAC, length-prefixed unit name and password, dhcp, three 4-byte
        /// addresses and the COM1 base block into a 1500-byte buffer, then trims it to the bytes
        /// written. Length prefixes are single bytes, so each text field should encode to 255 bytes
        /// or fewer.
        /// </summary>
        public override Byte[] GetBytes()
        {
            Byte[] vs = new Byte[1500];
            int i = 0;
            
            // ヘッダ情報
            vs[i++] = wdCommand.wdHeader.Header;
            vs[i++] = (Byte)wdCommand.wdHeader.Command;
            vs[i++] = wdCommand.wdHeader.Extended;
            Array.Copy(wdCommand.macAddress, 0, vs, i, wdCommand.macAddress.Length);
            i += wdCommand.macAddress.Length;
            
            // ユニット名
            vs[i++] = (Byte)wdCommand.unitName.Length;
            Array.Copy(wdCommand.unitName, 0, vs, i, wdCommand.unitName.Length);
            i += wdCommand.unitName.Length;
            
            // パスワード
            vs[i++] = (Byte)wdCommand.password.Length;
            Array.Copy(wdCommand.password, 0, vs, i, wdCommand.password.Length);
            i += wdCommand.password.Length;

            vs[i++] = wdCommand.dhcp;

            Byte[] wdIpAddress = BitConverter.GetBytes(wdCommand.ipAddress);
            Array.Copy(wdIpAddress, 0, vs, i, wdIpAddress.Length);
            i += wdIpAddress.Length;

            Byte[] wdSubnetMask = BitConverter.GetBytes(wdCommand.subnetMask);
            Array.Copy(wdSubnetMask, 0, vs, i, wdSubnetMask.Length);
            i += wdSubnetMask.Length;

            Byte[] wdGateway = BitConverter.GetBytes(wdCommand.gateway);
            Array.Copy(wdGateway, 0, vs, i, wdGateway.Length);
            i += wdGateway.Length;

            // COM1 設定
            vs[i++] = (Byte)wdCommand.com1.comMode;
            // Fields cast to Byte take one byte each, and fields passed to BitConverter take the
            // width of their type in TWdNetBase.
            vs[i++] = (Byte)wdCommand.com1.clientConnection;
            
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
            // cmdVer is sent as one byte and sets the message length: with 0 the message ends
            // right here.
            vs[i++] = wdCommand.com1.cmdVer; 
            
            // A nonzero cmdVer appends com2's receive timeout, termination check time, three
            // single-byte fields, a length-prefixed answer data array and the telnet byte.
            if (wdCommand.com1.cmdVer != 0)
            {
                Byte[] wdCom2RecvTmo = BitConverter.GetBytes(wdCommand.com2.recvTimeout);
                Array.Copy(wdCom2RecvTmo, 0, vs, i, wdCom2RecvTmo.Length);
                i += wdCom2RecvTmo.Length;
                
                Byte[] wdTermCheckTime = BitConverter.GetBytes(wdCommand.com2.termCheckTime);
                Array.Copy(wdTermCheckTime, 0, vs, i, wdTermCheckTime.Length);
                i += wdTermCheckTime.Length;
                
                vs[i++] = (Byte)wdCommand.com2.comTermCode;
                vs[i++] = (Byte)wdCommand.com2.genTermCode;
                vs[i++] = (Byte)wdCommand.com2.doAnswerRcvTmo;
                
                // answerRcvTmoData must be non-null whenever cmdVer is nonzero, and its length
                // goes out in one byte.
                vs[i++] = (Byte)wdCommand.com2.answerRcvTmoData.Length;
                Array.Copy(wdCommand.com2.answerRcvTmoData, 0, vs, i, wdCommand.com2.answerRcvTmoData.Length);
                i += wdCommand.com2.answerRcvTmoData.Length;
                
                vs[i++] = (Byte)wdCommand.com2.telnet;
            }

            Array.Resize(ref vs, i);

            return vs;
        }

        /// <summary>
        /// Any exception while reading the reply is caught and dropped. Fields set before the
        /// failing index keep their new values and the rest keep their old ones, so a 2-byte reply
        /// updates only Header and Command.
        /// </summary>
        protected override void SetResponse(Byte[] response)
        {
            try
            {
                wdResult.wdHeader.Header = response[0];
                // Clears bit 7 of the command byte before the cast: a 0xD3 reply is stored as
                // 0x53.
                wdResult.wdHeader.Command = (WdCommandCode)((Byte)(response[1] & ~0x80));
                wdResult.wdHeader.Extended = response[2];
            }
            catch (Exception)
            {
            }
        }
    }
}
