/*
 * Reads two registers starting at 350 and turns their four bytes into a dotted version string. The
 * simulated response sets a fixed version.
 */
namespace BelriNor.Drivers.HLG.Command
{
    public class ComFPGAVersion : CommandBase
    {
        public ComFPGAVersion()
            : base()
        {
            this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
            this.StartAddres = 350;
            this.RegisterCount = 2;
        }
        public string Version { get; private set; }
        public override bool SetData(byte[] data)
        {
            // The second register (bytes 5 and 6) becomes the text before the dot and the first
            // register (bytes 3 and 4) the text after it. For example, registers holding "81" and
            // "01" give "01.81".
            var d1 = new byte[] { data[5], data[6] };
            var d2 = new byte[] { data[3], data[4] };
            this.Version = $"{System.Text.Encoding.ASCII.GetString(d1)}.{System.Text.Encoding.ASCII.GetString(d2)}";
            return true;
        }
        public override byte[] GetData()
        {
            return this.CreateCommandBuffer();
        }
        public override void DummyResponse()
        {
            this.Version = "01.81";
        }
    }
}
