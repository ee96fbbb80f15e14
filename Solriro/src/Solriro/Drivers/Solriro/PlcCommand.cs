/*
 * Frames a text command for a PLC unit and interprets its reply. GetBytes writes '%', the unit
 * field, '#' and CommandID, then appends an XOR checksum and CR. SetResponse checks the reply's
 * marker character and either records an error code or, for an RT reply, stores a decoded
 * TPlcStatus in ResItem. UnitNo and CommandID must be set before GetBytes is called.
 */
using System;
using System.Text;

namespace Solriro.Drivers.Solriro
{
    internal class PlcCommand
    {
        public const string CommandRt = "RT";

        #region プロパティ
        public int UnitNo { get; set; }
        public string CommandID { get; set; }
        public byte CommErrCode { get; private set; }
        /// <summary>
        /// Holds a TPlcStatus after an RT reply. A '$' reply shorter than six bytes sets it to
        /// null, and any other reply leaves it unchanged.
        /// </summary>
        public object ResItem { get; private set; }
        #endregion

        #region パブリック・メソッド
        public byte[] GetBytes()
        {
            byte[] cmd = GetCommandPrefixBytes(CommandID);
            AddBccBytes(ref cmd);
            return cmd;
        }
        public void SetResponse(byte[] response)
        {
            // A reply shorter than four bytes changes nothing, so the earlier CommErrCode and
            // ResItem stay in place.
            if (response.Length < 4)
            {
                return;
            }
            char ch = (char)response[3];
            if (ch == '!')
            {
                if (response.Length > 5)
                {
                    string s = Encoding.ASCII.GetString(response, 4, 2);
                    // Two ASCII hex digits, so "2A" gives 0x2A; non-hex text makes Convert throw
                    // FormatException out of this method.
                    this.CommErrCode = Convert.ToByte(s, 16);
                }
            }
            else if (ch == '$')
            {
                this.CommErrCode = 0x00;   //情報が取れればエラーは無し
                if (response.Length < 6)
                {
                    this.ResItem = null;
                    return;
                }
                if (Encoding.ASCII.GetString(response, 4, 2) == CommandRt)
                {
                    this.ResItem = GetPlcStatus(response);
                }
            }
        }
        #endregion

        #region プロテクト・メソッド
        protected byte[] GetCommandPrefixBytes(string cmdID)
        {
            return Encoding.ASCII.GetBytes("%" + GetUnitNoCommandString() + "#" + cmdID);
        }

        protected void AddBccBytes(ref byte[] cmd)
        {
            if (cmd.Length == 0)
            {
                return;
            }
            // The checksum is the XOR of every byte, appended as two uppercase hex characters and
            // then CR. For UnitNo 1 and "RT", the text "%01#RT" XORs to 0x01, so the bytes sent
            // are %01#RT01 followed by CR.
            byte bcc = cmd[0];
            for (int i = 1; i < cmd.Length; i++)
            {
                bcc ^= cmd[i];
            }
            byte[] bva = Encoding.ASCII.GetBytes(bcc.ToString("X2"));
            int pos = cmd.Length;
            Array.Resize<byte>(ref cmd, pos + bva.Length + 1);
            cmd[pos] = bva[0];
            cmd[pos + 1] = bva[1];
            cmd[pos + 2] = 0x0d;
        }
        #endregion

        #region プライベート・メソッド
        private string GetUnitNoCommandString()
        {
            string commandString;
            // Unit 0 is sent as "EE" and any other unit as two decimal digits, so 5 becomes "05".
            if (this.UnitNo == 0)
            {
                commandString = "EE";
            }
            else
            {
                commandString = this.UnitNo.ToString("D2");
            }
            return commandString;
        }

        private TPlcStatus GetPlcStatus(byte[] response)
        {
            TPlcStatus result = new TPlcStatus();
            result.Initialize();

            // At least 18 bytes are needed because the last field ends at index 17; a shorter
            // reply gives an all-zero status. Type, mode and error are parsed as hex, but size is
            // parsed as decimal.
            if (response.Length > 17)
            {
                string s = Encoding.ASCII.GetString(response, 6, 2);
                result.PlcType = Convert.ToByte(s, 16);
                s = Encoding.ASCII.GetString(response, 12, 2);
                result.PlcMode = Convert.ToByte(s, 16);
                s = Encoding.ASCII.GetString(response, 10, 2);
                result.PlcSize = Convert.ToByte(s, 10);
                s = Encoding.ASCII.GetString(response, 16, 2);
                result.PlcError = Convert.ToByte(s, 16);
            }
            return result;
                           
        }
        #endregion

        #region 構造体
        public struct TPlcStatus
        {
            #region プロパティ
            public byte PlcType { get; set; }
            public byte PlcMode { get; set; }
            public ushort PlcSize { get; set; }
            public byte PlcError { get; set; }
            public byte CommError { get; set; }
            #endregion
            #region パブリック・メソッド
            public void Initialize()
            {
                PlcType = 0;
                PlcMode = 0;
                PlcSize = 0;
                PlcError = 0;
                CommError = 0;
            }

            public bool IsPlcRunMode()
            {
                // Run mode is bit 0 of PlcMode, so 0x03 counts as running and 0x02 does not.
                if ((this.PlcMode & 0x01) != 0)
                {
                    return true;
                }
                return false;
            }
            #endregion
        }
        #endregion
    }
}
