/*
 * Builds a single-register write to register 170 that carries the value 1, and accepts any reply
 * without reading it.
 */
using System;
namespace BelriNor.Drivers.HLG.Command
{
    public class ComEthernetConfigReset : CommandBase
    {
        public ComEthernetConfigReset()
            : base()
        {
            this.CodeType = FunctionCodeTypes.PresetSingleRegister;
            this.StartAddres = 170;
        }
        public override bool SetData(byte[] data)
        {
            return true;
        }
        public override byte[] GetData()
        {
            var buff = this.CreateCommandBuffer();
            // GetBytes on an int yields four bytes, but only the two lowest-order ones are placed.
            // On a little-endian host this puts 0x00 then 0x01 into the parameter.
            var w = BitConverter.GetBytes(1);
            if ( BitConverter.IsLittleEndian)
            {
                buff[this.ParameterIndex] = w[1];
                buff[this.ParameterIndex+1] = w[0];
            }
            else
            {
                buff[this.ParameterIndex] = w[0];
                buff[this.ParameterIndex+1] = w[1];
            }
            return buff;
        }
    }
}
