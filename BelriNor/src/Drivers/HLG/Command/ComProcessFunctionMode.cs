/*
 * Reads or writes register 8000. A read turns the reply into the Kotei flag, while a write sends
 * two raw bytes supplied by the caller. DummyResponse does nothing, so a simulated run leaves
 * Kotei and Data unchanged.
 */
using System;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComProcessFunctionMode : CommandBase
    {
        public ComProcessFunctionMode()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 8000;
            RegisterCount = 1;
        }

        public ComProcessFunctionMode(byte[] data)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 8000;
            RegisterCount = 1;
            Data = data;
        }

        public byte[] Data { get; private set; }

        public bool Kotei { get; private set; }

        public override bool SetData(byte[] data)
        {
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                var commandResult = new byte[2];
                commandResult[0] = data[3];
                commandResult[1] = data[4];
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(commandResult);
                }

                // ToBoolean looks only at byte 0, which on a little-endian host is the low byte
                // (data[4]), so 0x0100 reads as false and 0x0001 as true.
                Kotei = BitConverter.ToBoolean(commandResult, 0);
                
            }

            return true;
        }

        public override byte[] GetData()
        {
            var result = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                // Data must hold at least two bytes in low-byte-first order; they are swapped so
                // that Data[1] is sent as the high byte.
                result[ParameterIndex] = Data[1];
                result[ParameterIndex + 1] = Data[0];
            }

            return result;
        }

        public override void DummyResponse(string serialNo)
        {
        }
    }
}
