/*
 * Sends a single-register write of 0 to register 11502. Nothing is read back, the reply is
 * accepted unchecked, and the simulated response does nothing.
 */
namespace BelriNor.Drivers.HLG.Command
{
    public class ComCancelBuffering : CommandBase
    {
        public ComCancelBuffering()
            : base()
        {
            this.CodeType = FunctionCodeTypes.PresetSingleRegister;
            this.StartAddres = 11502;
            this.RegisterCount = 1;
        }
        public override bool SetData(byte[] data)
        {
            return true;
        }
        public override byte[] GetData()
        {
            var buff = this.CreateCommandBuffer();
            if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                // Both bytes of zero are 0x00, so the byte order written here makes no difference
                // to the request.
                var w = System.BitConverter.GetBytes((ushort)0);
                buff[this.ParameterIndex] = w[1];
                buff[this.ParameterIndex + 1] = w[0];
            }
            return buff;
        }
        public override void DummyResponse(string serialNo)
        {
        }
    }
}
