/*
 * Reads a 20-byte ASCII model name from word 0x100A. The request carries no parameters, and
 * SetData decodes reply bytes 8 to 27 into ModelName.
 */
using System.Text;
using AldaTia.Utilities.Helpers;

namespace BelriNor.Drivers.PX.Commnad
{
    public class ComModelName : CommandBase
    {
        public ComModelName()
        {
            this.FirstWordNo = 0x100A;
            this.CodeType = CommandCodeTypes.RD;
            this.ReceiveParameterSize = 20;
        }

        public string ModelName { get; private set; }


        public override bool SetData(byte[] data)
        {
            if (this.CodeType == CommandCodeTypes.RD)
            {
                // Nothing trims the result, so padding bytes such as zeros remain as characters in
                // the string.
                ModelName = Encoding.ASCII.GetString(data, 8, 20);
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
        /// <summary>
        /// Every simulated device returns the same placeholder name, whatever serialNo is.
        /// </summary>
        public override void DummyResponse(string serialNo)
        {
            ModelName = "PX-321-XXXXXXXXXXXX";
        }
    }
}
