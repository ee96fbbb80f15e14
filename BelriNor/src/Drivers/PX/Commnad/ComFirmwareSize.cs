/*
 * Sends a 16-bit firmware size to word 0x2A03 as a write-only command, with Size in bytes 8–9 in
 * host byte order and the frame CRC in bytes 10–11.
 */
using AldaTia.Utilities.Helpers;
using System;

namespace BelriNor.Drivers.PX.Commnad
{
    public class ComFirmwareSize : CommandBase
    {
        public ComFirmwareSize(ushort size)
        {
            this.FirstWordNo = (short)0x2A03;
            this.CodeType = CommandCodeTypes.WD;
            this.ParameterSize = 2;
            this.Size = size;
        }

        public ushort Size { get; set; }

        /// <summary>
        /// The reply is not checked, and true is always returned.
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
                buffer[8] = BitConverter.GetBytes(Size)[0];
                buffer[9] = BitConverter.GetBytes(Size)[1];
            }

            var crc = CRCHelper.GetCRC(buffer, 0, buffer.Length - 2, 0xffff);
            buffer[8 + ParameterSize] = crc[0];
            buffer[8 + ParameterSize + 1] = crc[1];

            return buffer;
        }
        /// <summary>
        /// No simulated state is touched for this command.
        /// </summary>
        public override void DummyResponse(string serialNo)
        {

        }
    }
}
