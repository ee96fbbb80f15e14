/*
 * Builds a write-only command that puts twice a number supplied by the caller into register 12500.
 * A reply carries nothing to decode, and DummyResponse simulates nothing.
 */
using System;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComSetBuffMeasuredValue : CommandBase
    {
        private readonly int number;
        public ComSetBuffMeasuredValue(int number)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 12500;
            RegisterCount = 1;
            // Doubled here, so a number of 5 is sent as 10, bytes 00 0A.
            this.number = number * 2;
        }
        public override bool SetData(byte[] data)
        {
            return true;
        }

        public override byte[] GetData()
        {
            var result = CreateCommandBuffer();
            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                // In an unchecked context the cast to ushort keeps only the low 16 bits, so
                // numbers from 32768 upward wrap after doubling; 32768 is sent as 0.
                var temp = BitConverter.GetBytes((ushort)number);
                if (BitConverter.IsLittleEndian)
                {
                    result[ParameterIndex] = temp[1];
                    result[ParameterIndex + 1] = temp[0];
                }
                else
                {
                    result[ParameterIndex] = temp[0];
                    result[ParameterIndex + 1] = temp[1];
                }
            }
            return result;
        }

        public override void DummyResponse(string serialNo)
        {
        }
    }
}
