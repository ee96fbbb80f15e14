/*
 * Reads the timing input state from register 128 as a boolean. The simulated response takes the
 * value for this serial number from a shared object instead of the device.
 */
using System;
namespace BelriNor.Drivers.HLG.Command
{
    public class ComTimingState : CommandBase
    {
        public ComTimingState()
            : base()
        {
            this.StartAddres = 128;
            this.RegisterCount = 1;
            this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
        }
        public bool TimingInput { get; private set; }
        public override bool SetData(byte[] data)
        {
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // After the reversal on a little-endian host, w[0] is reply byte 4, the register's
                // low byte. ToBoolean then returns true when that byte is non-zero, so 0x00 0x01
                // reads as true and the high byte is not tested.
                var w = new byte[] { data[3], data[4] };
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(w);
                }
                this.TimingInput = BitConverter.ToBoolean(w, 0);
            }
            return true;
        }
        public override byte[] GetData()
        {
            var buff = this.CreateCommandBuffer();
            if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                var w = BitConverter.GetBytes(this.TimingInput);
                if ( BitConverter.IsLittleEndian)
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
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // A simulated read asks the shared object for the serial's current timing input,
                // so the value follows whatever was last set there.
                this.TimingInput = Solriro.Drivers.ComObject.Instance.GetHLG2TimingInput(serialNo);
                return;
            }
            Solriro.Drivers.ComObject.Instance.SetHLG2TimingInput(serialNo, this.TimingInput);
        }
    }
}
