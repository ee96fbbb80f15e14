/*
 * Writes register 149 to turn the laser off or on. The meaning is inverted in the register: off is
 * sent as 0 and on as 1. In simulation the resulting state is forwarded to a shared object keyed
 * by serial number.
 */
using System;
namespace BelriNor.Drivers.HLG.Command
{
    public class ComLazerOff : CommandBase
    {
        public ComLazerOff(bool lazeroff)
            : base()
        {
            this.CodeType = FunctionCodeTypes.PresetSingleRegister;
            this.StartAddres = 149;
            this.RegisterCount = 1;
            // true for lazeroff stores 0 and false stores 1. DummyResponse relies on this mapping
            // when it converts the value back.
            if (lazeroff)
            {
                this.LazerOff = 0;
            }
            else
            {
                this.LazerOff = 1;
            }
        }
        public short LazerOff { get; private set; }
        public override byte[] GetData()
        {
            var buff = this.CreateCommandBuffer();
            if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                // Only the low byte of the value is copied, into the second parameter byte (the
                // low byte on the wire). The first parameter byte is left as CreateCommandBuffer
                // produced it.
                var w = BitConverter.GetBytes(this.LazerOff);
                if (BitConverter.IsLittleEndian)
                {
                    buff[this.ParameterIndex+1] = w[0];
                }
                else
                {
                    buff[this.ParameterIndex] = w[0];
                }
            }
            return buff;
        }
        public override void DummyResponse(string serialNo)
        {
            // The state is forwarded only for a write, and only when DummyConnection returns true
            // for this serial. LazerOff 0 (off requested) is passed on as true.
            if (this.CodeType == FunctionCodeTypes.PresetSingleRegister && this.DummyConnection(serialNo))
            {
                bool set;
                if (this.LazerOff == 0)
                {
                    set = true;
                }
                else
                {
                    set = false;
                }
                Solriro.Drivers.ComObject.Instance.SetHLG2IsLaser(serialNo, set);
            }
        }
    }
}
