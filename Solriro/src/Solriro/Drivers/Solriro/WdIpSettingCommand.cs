/*
 * Builds the message that sets a unit's IP address, subnet, gateway, DHCP flag and two port
 * numbers, in one of two layouts chosen by the constructor used. The name-and-password constructor
 * leaves commandVersion at 1, so GetBytes sends a length-prefixed name and password. The
 * TWdV2IpSettingRequest constructor sets it to 2, so GetBytes sends a length-prefixed label and a
 * 9-byte lock code instead. A third constructor only stores a received reply and its time stamp.
 * The fields after the text part have the same layout in both versions.
 */
using System;
using System.Text;
using Solriro.Models;
using Solriro.Types;
using WdCommandCode = Solriro.Types.ConetEnums.WdCommandCode;
using WdError = Solriro.Types.ConetEnums.WdError;

namespace Solriro.Drivers.Solriro
{
    /// <summary>
    /// Input for the version 2 layout. Label and both passwords must be non-null, since the
    /// constructor passes each to an Encoding GetBytes call.
    /// </summary>
    public class TWdV2IpSettingRequest
    {
        /// <summary> LABEL + name</summary>
        public string Label;
        
        /// <summary>装置ロックを行うならtrue</summary>
        public bool LockFlag;

        /// <summary>ロック状態取得 : 1, ロック解除クエリ : 0, ロック : 1</summary>
        public byte LockStatusQueryId;

        /// <summary><ロック解除クエリ><ロック>用 旧パスワード</summary>
        public string password;

        /// <summary><ロック>用 新パスワード</summary>
        public string newPassword;
    }

    internal class WdIpSettingCommand : WdCommandBase
    {
        protected struct TWdIpSettingCommand
        {
            public TWdHeader wdHeader;
            public Byte[] macAddress; //Byte[6] ;
            public Byte[] userName;
            public Byte[] password;
            public Byte dhcp;
            public UInt32 ipAddress;
            public UInt32 subnetMask;
            public UInt32 gateway;
            public UInt16 port1;
            public UInt16 port2;
            public Byte[] label;
            public Byte[] lockCode;
        }

        protected struct TWdIpSettingResult
        {
            public TWdHeader wdHeader;
        }

        TWdIpSettingCommand wdCommand;
        TWdIpSettingResult wdResult;

        /// <summary>
        /// Selects the GetBytes layout: 1 for name and password, 2 for label and lock code.
        /// </summary>
        private int commandVersion = 1;

        public WdIpSettingCommand(String name, String password, EthernetOptions eo)
        {
            wdCommand.wdHeader.Header    = 0x88;
            wdCommand.wdHeader.Command   = WdCommandCode.Ip;
            wdCommand.wdHeader.Extended  = 0;

            Byte[] v1 = null;
            EthernetCommon.ConvMacAddr(eo.MacAddress, ref v1, 0);
            wdCommand.macAddress = v1;
            wdCommand.userName   = EthernetCommon.GetBytes(name);
            wdCommand.password   = EthernetCommon.GetBytes(password);
            wdCommand.dhcp       = (Byte)eo.Dhcp;
            wdCommand.ipAddress  = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(eo.IpAddress));
            wdCommand.subnetMask = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(eo.Subnet));
            wdCommand.gateway    = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(eo.Gateway));
            // Port numbers pass through SwapUS16 and are then written by BitConverter in host byte
            // order, the same way the addresses pass through SwapUS32.
            wdCommand.port1      = EthernetCommon.SwapUS16(eo.Port1.Number);
            wdCommand.port2      = EthernetCommon.SwapUS16(eo.Port2.Number);
        }

        public WdIpSettingCommand(TWdV2IpSettingRequest req, EthernetOptions eo)
        {
            commandVersion = 2;
            wdCommand.wdHeader.Header = 0x88;
            wdCommand.wdHeader.Command = WdCommandCode.Ip;
            wdCommand.wdHeader.Extended = 0;

            Byte[] v1 = null;
            EthernetCommon.ConvMacAddr(eo.MacAddress, ref v1, 0);
            wdCommand.macAddress = v1;

            var byteArrayOfLabel = Encoding.UTF8.GetBytes(req.Label);
            // The label array is the UTF-8 text with one identifier byte in front, so a 3-byte
            // label becomes 4 bytes.
            wdCommand.label = new byte[byteArrayOfLabel.Length + 1];
            wdCommand.label[0] = 0x02; //Identifier
            Buffer.BlockCopy(byteArrayOfLabel, 0, wdCommand.label, 1, byteArrayOfLabel.Length);

            // Lock code layout: byte 0 is LockStatusQueryId, bytes 1 to 4 the old password and
            // bytes 5 to 8 the new one, each converted by ToLockCodeBytes. Bytes left unused stay
            // 0, and a new password longer than 4 characters makes BlockCopy throw
            // ArgumentException.
            wdCommand.lockCode = new byte[9];
            wdCommand.lockCode[0] = req.LockStatusQueryId;

            var oldPassword = ToLockCodeBytes(req.password);
            var newPassword = ToLockCodeBytes(req.newPassword);
            Buffer.BlockCopy(oldPassword, 0, wdCommand.lockCode, 1, oldPassword.Length);
            Buffer.BlockCopy(newPassword, 0, wdCommand.lockCode, 5, newPassword.Length);

            wdCommand.dhcp = (Byte)eo.Dhcp;
            wdCommand.ipAddress = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(eo.IpAddress));
            wdCommand.subnetMask = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(eo.Subnet));
            wdCommand.gateway = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(eo.Gateway));
            wdCommand.port1 = EthernetCommon.SwapUS16(eo.Port1.Number);
            wdCommand.port2 = EthernetCommon.SwapUS16(eo.Port2.Number);
        }

        /// <summary>
        /// Reply-only constructor: records the time stamp and stores the reply header, leaving
        /// wdCommand at its defaults.
        /// </summary>
        public WdIpSettingCommand(byte[] responseData, DateTime timeStamp)
        {
            ReceivedTimeStamp = timeStamp;
            SetResponse(responseData);
        }

        public WdError WdErrorCode
        {
            get { return (WdError)wdResult.wdHeader.Extended; }
        }

        /// <summary>
        /// Static, so a raw reply can be checked before building an instance from it. The
        /// conditions run left to right, so the array needs at least 2 bytes before the length test
        /// is reached. A valid reply is exactly 3 bytes: 0x88, 0xC1 and the error code.
        /// </summary>
        public static Boolean ValidResponse(Byte[] response)
        {
            if (response[0] != 0x88 || response[1] != 0xC1 || response.Length != 3) return false;
            return true;
        }

        public override Byte[] GetBytes()
        {
            // Size: 9 bytes of header and MAC, the version's text fields, 1 dhcp byte, 12 address
            // bytes and 4 port bytes. Version 1 totals 28 plus name and password. Version 2 totals
            // 38 plus the UTF-8 label, so a 2-byte label gives 40.
            Byte[] vs = new Byte[1500];
            int i = 0;

            // ヘッダ情報
            vs[i++] = wdCommand.wdHeader.Header;
            vs[i++] = (Byte)wdCommand.wdHeader.Command;
            vs[i++] = wdCommand.wdHeader.Extended;
            Array.Copy(wdCommand.macAddress, 0, vs, i, 6);
            i += 6;

            if (commandVersion == 1)
            {
                // ユニット名
                vs[i++] = (Byte)wdCommand.userName.Length;
                Array.Copy(wdCommand.userName, 0, vs, i, wdCommand.userName.Length);
                i += wdCommand.userName.Length;

                // パスワード
                vs[i++] = (Byte)wdCommand.password.Length;
                Array.Copy(wdCommand.password, 0, vs, i, wdCommand.password.Length);
                i += wdCommand.password.Length;
            }
            else if (commandVersion == 2)
            {
                //LABEL
                vs[i++] = (byte)wdCommand.label.Length;
                // The length byte before this includes the identifier, so it equals the label's
                // UTF-8 length plus 1.
                Array.Copy(wdCommand.label, 0, vs, i, wdCommand.label.Length);
                i += wdCommand.label.Length;

                //ロックコード
                vs[i++] = (byte)wdCommand.lockCode.Length;
                // The length byte before this is always 9.
                Array.Copy(wdCommand.lockCode, 0, vs, i, wdCommand.lockCode.Length);
                i += wdCommand.lockCode.Length;
            }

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

            // ポートNO設定
            Byte[] wdPort1 = BitConverter.GetBytes(wdCommand.port1);
            Array.Copy(wdPort1, 0, vs, i, wdPort1.Length);
            i += wdPort1.Length;

            Byte[] wdPort2 = BitConverter.GetBytes(wdCommand.port2);
            Array.Copy(wdPort2, 0, vs, i, wdPort2.Length);
            i += wdPort2.Length;

            Array.Resize(ref vs, i);

            return vs;
        }

        protected override void SetResponse(Byte[] response)
        {
            wdResult.wdHeader.Header = response[0];
            wdResult.wdHeader.Command = (WdCommandCode)response[1];
            wdResult.wdHeader.Extended = response[2];
        }

        /// <summary>
        /// パスワード文字列をパスコードを表す数字byte配列を返す
        /// </summary>
        private byte[] ToLockCodeBytes(string str)
        {
            // The ASCII array only provides one byte per character; the loop overwrites every byte
            // of it.
            var originalBytes = Encoding.ASCII.GetBytes(str);//"abcdefg"
            var chars = str.ToCharArray();

            int i = 0;
            foreach (var c in chars)
            {
                int charCode = c; //0x61 ~ 0x67
                // Gives 256 minus the code, truncated to a byte: for 'a' (0x61), 0x61 ^ 0xFF is
                // 0x9E, and adding 1 gives 0x9F.
                int encryptedCode = (charCode ^ 0xff) + 1;
                originalBytes[i] = (byte)encryptedCode;
                i++;
            }

            return originalBytes;
        }
    }
}
