/*
 * Reads or writes the error output mode as one 16-bit word, at 0x1004 for reads and 0x2004 for
 * writes. SetData converts a read reply, GetData places a written value before the CRC, and
 * DummyResponse exchanges the value with the simulated device for the serial number.
 */
using System;

using Solriro.Types;
using Solriro.Drivers;

using AldaTia.Utilities.Helpers;

namespace BelriNor.Drivers.PX.Commnad
{
    public class ComErrorOutputMode : CommandBase
    {
        public ComErrorOutputMode(ConetEnums.OutputModes mode)
        {
            this.FirstWordNo = 0x2004;
            this.CodeType = CommandCodeTypes.WD;
            this.ErrorOutputMode = mode;
            this.ParameterSize = 2;
        }
        public ComErrorOutputMode()
        {
            this.FirstWordNo = 0x1004;
            this.CodeType = CommandCodeTypes.RD;
            // A read leaves ParameterSize at 0, so the request is the header plus the CRC and only
            // the reply carries the two-byte value.
            this.ReceiveParameterSize = 2;
        }

        public ConetEnums.OutputModes ErrorOutputMode { get; private set; }

        public override bool SetData(byte[] data)
        {
            if (this.CodeType == CommandCodeTypes.RD)
            {
                // Enum.ToObject accepts any word value, so an undefined code becomes an
                // OutputModes holding that number rather than failing.
                ErrorOutputMode = (ConetEnums.OutputModes)Enum.ToObject(typeof(ConetEnums.OutputModes), BitConverter.ToInt16(data, 8));
            }
            return true;
        }
        public override byte[] GetData()
        {
            var buffer = CreateCommandBuffer();
            if (this.CodeType == CommandCodeTypes.WD)
            {
                buffer[8] = BitConverter.GetBytes((Int16)ErrorOutputMode)[0];
                buffer[9] = BitConverter.GetBytes((Int16)ErrorOutputMode)[1];
            }

            // The CRC covers 8 bytes for a read and 10 for a write, and it always fills the last
            // two bytes.
            var crc = CRCHelper.GetCRC(buffer, 0, buffer.Length - 2, 0xffff);
            buffer[8 + ParameterSize] = crc[0];
            buffer[8 + ParameterSize + 1] = crc[1];

            return buffer;
        }
        public override void DummyResponse(string serialNo)
        {
            if (this.CodeType == CommandCodeTypes.RD)
            {
                ErrorOutputMode = (ConetEnums.OutputModes)ComObject.Instance.GetPXErrorOutputMode(serialNo);
            }
            else if (this.CodeType == CommandCodeTypes.WD)
            {
                ComObject.Instance.SetPXErrorOutputMode(serialNo, (Int16)(ErrorOutputMode));
            }
        }
    }
}
