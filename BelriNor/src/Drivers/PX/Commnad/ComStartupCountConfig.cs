/*
 * Reads or writes whether the startup count is enabled, as a 16-bit word at 0x1008 for reads and
 * 0x2008 for writes. GetData sends 1 or 0 in bytes 8–9, and SetData turns the reply word back into
 * IsStartupCountEnable.
 */
using System;

using Solriro.Types;
using Solriro.Drivers;

using AldaTia.Utilities.Helpers;

namespace BelriNor.Drivers.PX.Commnad
{
    public class ComStartupCountConfig : CommandBase
    {
        public ComStartupCountConfig(bool isEnable)
        {
            this.FirstWordNo = 0x2008;
            this.CodeType = CommandCodeTypes.WD;
            this.IsStartupCountEnable = isEnable;
            this.ParameterSize = 2;
        }

        public ComStartupCountConfig()
        {
            this.FirstWordNo = 0x1008;
            this.CodeType = CommandCodeTypes.RD;
            this.ReceiveParameterSize = 2;
        }

        public bool IsStartupCountEnable { get; private set; }

        public override bool SetData(byte[] data)
        {
            if (this.CodeType == CommandCodeTypes.RD)
            {
                // Only a word equal to 1 counts as enabled; 0, 2 or any other value reads as
                // false.
                IsStartupCountEnable = BitConverter.ToInt16(data, 8) == 1;
            }
            return true;
        }
        public override byte[] GetData()
        {
            var buffer = CreateCommandBuffer();
            if (this.CodeType == CommandCodeTypes.WD)
            {
                buffer[8] = IsStartupCountEnable ? (byte)1 : (byte)0;
                buffer[9] = 0;
            }

            var crc = CRCHelper.GetCRC(buffer, 0, buffer.Length - 2, 0xffff);
            buffer[8 + ParameterSize] = crc[0];
            buffer[8 + ParameterSize + 1] = crc[1];

            return buffer;
        }
        /// <summary>
        /// No simulated state is touched, so a simulated read leaves IsStartupCountEnable at false.
        /// </summary>
        public override void DummyResponse(string serialNo)
        {

        }
    }
}
