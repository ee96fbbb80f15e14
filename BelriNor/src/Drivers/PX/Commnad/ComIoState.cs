/*
 * Reads four output and four input states packed into one byte at word 7. GetData sends only the
 * header and the CRC. SetData splits reply byte 8 bit by bit into Outputs and Inputs, and
 * DummyResponse fills the same arrays from the simulated device's indicator list, indexed 0–7.
 */
using AldaTia.Utilities.Helpers;

using Solriro.Types;
using Solriro.Drivers;
using Solriro.Utilities;


using BelriNor.Model;

namespace BelriNor.Drivers.PX.Commnad
{
    public class ComIoState : CommandBase
    {
        /// <summary>
        /// Both arrays are allocated once and overwritten in place, so a caller holding a reference
        /// sees each new reading.
        /// </summary>
        public bool[] Outputs { get; private set; } = new bool[4];
        public bool[] Inputs { get; private set; } = new bool[4];

        public ComIoState()
        {
            this.CodeType = CommandCodeTypes.RD;
            this.FirstWordNo = 7;
            this.ReceiveParameterSize = 2;
        }
        public override bool SetData(byte[] data)
        {
            if (this.CodeType == CommandCodeTypes.RD)
            {
                // The low nibble holds the outputs and the high nibble the inputs: 0x21 sets
                // Outputs[0] and Inputs[1]. The second reply byte is not read.
                Outputs[0] = (data[8] & 0x01) != 0;
                Outputs[1] = (data[8] & 0x02) != 0;
                Outputs[2] = (data[8] & 0x04) != 0;
                Outputs[3] = (data[8] & 0x08) != 0;

                Inputs[0] = (data[8] & 0x10) != 0;
                Inputs[1] = (data[8] & 0x20) != 0;
                Inputs[2] = (data[8] & 0x40) != 0;
                Inputs[3] = (data[8] & 0x80) != 0;
            }
            return true;
        }
        public override byte[] GetData()
        {
            var buffer = CreateCommandBuffer();

            var crc = CRCHelper.GetCRC(buffer, 0, buffer.Length - 2, 0xffff);
            buffer[8 + ParameterSize] = crc[0];
            buffer[8 + ParameterSize + 1] = crc[1];

            return buffer;
        }
        public override void DummyResponse(string serialNo)
        {
            var indicators = ComObject.Instance.GetPXIoIoIndicator(serialNo);
            Outputs[0] = indicators[0];
            Outputs[1] = indicators[1];
            Outputs[2] = indicators[2];
            Outputs[3] = indicators[3];
            Inputs[0] = indicators[4];
            Inputs[1] = indicators[5];
            Inputs[2] = indicators[6];
            Inputs[3] = indicators[7];
        }
    }
}
