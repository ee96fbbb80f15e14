/*
 * Builds the message that announces a firmware update to a unit, carrying its MAC address, a user
 * name, a password and a file name, and reads back the reply header. The constructor encodes the
 * inputs into wdCommand and GetBytes packs them. SetResponse fills wdResult, whose extended byte
 * WdErrorCode returns as a WdError.
 */
using System;
using Solriro.Types;
using WdCommandCode = Solriro.Types.ConetEnums.WdCommandCode;
using WdError = Solriro.Types.ConetEnums.WdError;

namespace Solriro.Drivers.Solriro
{
    internal class WdFirmupNotifyCommand : WdCommandBase
    {
        protected struct TWdFirmupNotifyCommand
        {
            public TWdHeader wdHeader;
            public Byte[] macAddress; //Byte[6];
            public Byte[] userName;
            public Byte[] password;
            public Byte[] fileName;
        }

        protected struct TWdFirmupNotifyResult
        {
            public TWdHeader wdHeader;
        }

        TWdFirmupNotifyCommand wdCommand;
        TWdFirmupNotifyResult wdResult; 

        public WdFirmupNotifyCommand(String macAddress, String userName, String password, String fileName)
        {
            wdCommand.wdHeader.Header = 0x88;
            wdCommand.wdHeader.Command = WdCommandCode.Firm;
            wdCommand.wdHeader.Extended = 0;

            Byte[] v1 = null;
            EthernetCommon.ConvMacAddr(macAddress, ref v1, 0);
            wdCommand.macAddress = v1;

            wdCommand.userName = EthernetCommon.GetBytes(userName);
            wdCommand.password = EthernetCommon.GetBytes(password);
            wdCommand.fileName = EthernetCommon.GetBytes(fileName);
        }

        public WdError WdErrorCode
        {
            get { return (WdError)wdResult.wdHeader.Extended; }
        }

        /// <summary>
        /// Checks only the first two bytes, 0x88 and 0xC3. The array must hold at least 2 bytes,
        /// and SetResponse reads 3.
        /// </summary>
        public Boolean ValidResponse(Byte[] response)
        {
            if (response[0] != 0x88 || response[1] != 0xC3) return false;
            return true;
        }

        /// <summary>
        /// The message is 12 bytes plus the three encoded strings: 9 for header and MAC and one
        /// length byte per string. A 4-byte user name, a 4-byte password and a 10-byte file name
        /// give 30. Each string should encode to at most 255 bytes to fit its one-byte prefix.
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

            // ユーザ名
            vs[i++] = (Byte)wdCommand.userName.Length;
            Array.Copy(wdCommand.userName, 0, vs, i, wdCommand.userName.Length);
            i += wdCommand.userName.Length;

            // パスワード
            vs[i++] = (Byte)wdCommand.password.Length;
            Array.Copy(wdCommand.password, 0, vs, i, wdCommand.password.Length);
            i += wdCommand.password.Length;
            
            // ファイル名
            vs[i++] = (Byte)wdCommand.fileName.Length;
            Array.Copy(wdCommand.fileName, 0, vs, i, wdCommand.fileName.Length);
            i += wdCommand.fileName.Length;

            Array.Resize(ref vs, i);
            return vs;
        }

        protected override void SetResponse(Byte[] response)
        {
            wdResult.wdHeader.Header = response[0];
            wdResult.wdHeader.Command = (WdCommandCode)response[1];
            // Unlike the Com5 command, the command byte is stored without masking its top bit.
            wdResult.wdHeader.Extended = response[2];
        }
    }
}
