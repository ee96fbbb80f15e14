/*
 * Reads or writes the hysteresis type as one 16-bit word, at 0x1007 for reads and 0x2007 for
 * writes. SetData converts a read reply, GetData places a written value in bytes 8–9 before the
 * CRC, and DummyResponse exchanges the value with the simulated device keyed by serial number.
 */
using System;

using Solriro.Types;
using Solriro.Drivers;

using AldaTia.Utilities.Helpers;

namespace BelriNor.Drivers.PX.Commnad
{
    public class ComHysteresisMode : CommandBase
    {
        public ComHysteresisMode(HysteresisTypes type)
        {
            this.FirstWordNo = 0x2007;
            this.CodeType = CommandCodeTypes.WD;
            this.HysteresisType = type;
            this.ParameterSize = 2;
        }

        public ComHysteresisMode()
        {
            this.FirstWordNo = 0x1007;
            this.CodeType = CommandCodeTypes.RD;
            this.ReceiveParameterSize = 2;
        }

        public HysteresisTypes HysteresisType { get; private set; }

        public override bool SetData(byte[] data)
        {
            if (this.CodeType == CommandCodeTypes.RD)
            {
                // Enum.ToObject keeps any word value, so an undefined code becomes a
                // HysteresisTypes holding that number instead of an error.
                HysteresisType = (HysteresisTypes)Enum.ToObject(typeof(HysteresisTypes), BitConverter.ToInt16(data, 8));
            }
            return true;
        }
        public override byte[] GetData()
        {
            var buffer = CreateCommandBuffer();
            if (this.CodeType == CommandCodeTypes.WD)
            {
                buffer[8] = BitConverter.GetBytes((Int16)HysteresisType)[0];
                buffer[9] = BitConverter.GetBytes((Int16)HysteresisType)[1];
            }

            // The CRC covers every byte before it: 8 for a read, 10 for a write.
            var crc = CRCHelper.GetCRC(buffer, 0, buffer.Length - 2, 0xffff);
            buffer[8 + ParameterSize] = crc[0];
            buffer[8 + ParameterSize + 1] = crc[1];

            return buffer;
        }
        public override void DummyResponse(string serialNo)
        {
            if (this.CodeType == CommandCodeTypes.RD)
            {
                HysteresisType = (HysteresisTypes)ComObject.Instance.GetPXHysteresisMode(serialNo);
            }
            else if (this.CodeType == CommandCodeTypes.WD)
            {
                ComObject.Instance.SetPXHysteresisMode(serialNo, (Int16)HysteresisType);
            }
        }
    }
}
