/*
 * Reads or writes the motor cycles type as one 16-bit word, at 0x1001 for reads and 0x2001 for
 * writes. SetData converts a read reply from bytes 8–9, GetData places a written value there
 * before the CRC, and DummyResponse exchanges the value with the simulated device for the serial
 * number.
 */
using System;

using Solriro.Types;
using Solriro.Drivers;

using AldaTia.Utilities.Helpers;

namespace BelriNor.Drivers.PX.Commnad
{
    public class ComMotorCycles : CommandBase
    {
        public ComMotorCycles(MotorCyclesTypes type)
        {
            this.FirstWordNo = 0x2001;
            this.CodeType = CommandCodeTypes.WD;
            this.MotorCyclesType = type;
            this.ParameterSize = 2;
        }

        public ComMotorCycles()
        {
            this.FirstWordNo = 0x1001;
            this.CodeType = CommandCodeTypes.RD;
            // A read sends no parameters; ReceiveParameterSize makes the expected reply 8 + 2 + 2
            // = 12 bytes.
            this.ReceiveParameterSize = 2;
        }

        public MotorCyclesTypes MotorCyclesType { get; private set; }

        public override bool SetData(byte[] data)
        {
            if (this.CodeType == CommandCodeTypes.RD)
            {
                // Enum.ToObject accepts any word value, so an undefined code yields a
                // MotorCyclesTypes holding that number.
                MotorCyclesType = (MotorCyclesTypes)Enum.ToObject(typeof(MotorCyclesTypes), BitConverter.ToInt16(data, 8));
            }
            return true;
        }
        public override byte[] GetData()
        {
            var buffer = CreateCommandBuffer();
            if (this.CodeType == CommandCodeTypes.WD)
            {
                buffer[8] = BitConverter.GetBytes((short)(MotorCyclesType))[0];
                buffer[9] = BitConverter.GetBytes((short)(MotorCyclesType))[1];
            }

            var crc = CRCHelper.GetCRC(buffer, 0, buffer.Length - 2, 0xffff);
            buffer[8 + ParameterSize] = crc[0];
            buffer[8 + ParameterSize + 1] = crc[1];

            return buffer;
        }
        public override void DummyResponse(string serialNo)
        {
            if (this.CodeType == CommandCodeTypes.RD)
            {
                MotorCyclesType = (MotorCyclesTypes)ComObject.Instance.GetPXMotorCycles(serialNo);
            }
            else if (this.CodeType == CommandCodeTypes.WD)
            {
                ComObject.Instance.SetPXMotorCycles(serialNo, (short)(MotorCyclesType));
            }
        }
    }
}
