/*
 * Sends a 32-bit firmware CRC to word 0x2A04 as a write-only command. GetData copies the four
 * bytes of CRC, in host byte order, to offsets 8–11 and appends the frame CRC at 12–13.
 */
using System;
using AldaTia.Utilities.Helpers;

namespace BelriNor.Drivers.PX.Commnad
{
    public class ComFirmwareCRC : CommandBase
    {
        public ComFirmwareCRC(uint crc)
        {
            this.FirstWordNo = (short)0x2A04;
            this.CodeType = CommandCodeTypes.WD;
            this.ParameterSize = 4;
            this.CRC = crc;
        }

        public uint CRC { get; set; }

        /// <summary>
        /// The reply body is never inspected; any response counts as accepted.
        /// </summary>
        public override bool SetData(byte[] data)
        {
            return true;
        }
        public override byte[] GetData()
        {
            var buffer = CreateCommandBuffer();
            if (this.CodeType == CommandCodeTypes.WD)
            {
                buffer[8] = BitConverter.GetBytes(CRC)[0];
                buffer[9] = BitConverter.GetBytes(CRC)[1];
                buffer[10] = BitConverter.GetBytes(CRC)[2];
                buffer[11] = BitConverter.GetBytes(CRC)[3];
            }

            var crc = CRCHelper.GetCRC(buffer, 0, buffer.Length - 2, 0xffff);
            buffer[8 + ParameterSize] = crc[0];
            buffer[8 + ParameterSize + 1] = crc[1];

            return buffer;
        }
        /// <summary>
        /// Nothing is simulated here, so a dummy run stores no record of the value.
        /// </summary>
        public override void DummyResponse(string serialNo)
        {

        }
    }
}
