/*
 * Builds a write-only command that puts a number supplied by the caller into register 13500. A
 * reply carries nothing to decode, and DummyResponse simulates nothing.
 */
using System;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
    public class ComSetBuffInfo : CommandBase
    {
        /// <summary>
        /// The value GetData writes; it is fixed at construction.
        /// </summary>
        private readonly int number;
        public ComSetBuffInfo(int number)
        {
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            StartAddres = 13500;
            RegisterCount = 1;
            this.number = number;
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
                // In an unchecked context the cast keeps the low 16 bits, so 70000 becomes 4464;
                // that result is sent high byte first, as 11 70.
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
