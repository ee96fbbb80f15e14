/*
 * Sends a write-only motor control word to 0x2000, encoding isControl as 1 for true and 2 for
 * false. DummyResponse hands the same code to the simulated device.
 */
using Solriro.Drivers;

using AldaTia.Utilities.Helpers;

namespace BelriNor.Drivers.PX.Commnad
{
    public class ComMotorControl : CommandBase
    {

        private bool isControl;

        public ComMotorControl(bool isControl)
        {
            this.FirstWordNo = 0x2000;
            this.isControl = isControl;
            this.CodeType = CommandCodeTypes.WD;
            this.ParameterSize = 2;
        }

        /// <summary>
        /// The reply body is not inspected; success is reported for any response.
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
                // With a high byte of 0 the little-endian word reads 1 or 2, so 0 is never sent.
                buffer[8] = isControl ? (byte)1 : (byte)2;
                buffer[9] = 0;
            }

            var crc = CRCHelper.GetCRC(buffer, 0, buffer.Length - 2, 0xffff);
            buffer[8 + ParameterSize] = crc[0];
            buffer[8 + ParameterSize + 1] = crc[1];

            return buffer;
        }
        public override void DummyResponse(string serialNo)
        {
            short isControl = 0;
            if (this.isControl)
            {
                isControl = 1;
            }
            else
            {
                isControl = 2;
            }
            ComObject.Instance.SetPXComMotorControl(serialNo, isControl);
        }
    }
}
