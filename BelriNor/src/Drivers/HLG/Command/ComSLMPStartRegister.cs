/*
 * Reads or writes a 32-bit start register value that spans two registers from 1605. The read
 * constructor decodes the reply in SetData, and the int constructor makes GetData send both
 * registers in one multi-register write. The first register holds the low 16 bits and the second
 * the high 16 bits, each big-endian within itself. DummyResponse keeps one value per serial in a
 * static table.
 */
using System;
namespace BelriNor.Drivers.HLG.Command
{
    public class ComSLMPStartRegister : CommandBase
    {
        public ComSLMPStartRegister()
            : base()
        {
            this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
            this.StartAddres = 1605;
            this.RegisterCount = 2;
        }
        public ComSLMPStartRegister(int startRegister)
            : base()
        {
            this.CodeType = FunctionCodeTypes.ForceMultipleRegisters;
            this.StartAddres = 1605;
            this.RegisterCount = 2;
            this.StartRegister = startRegister;
        }
        public int StartRegister { get; private set; }
        public override bool SetData(byte[] data)
        {
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // On little-endian hosts the bytes are rearranged to low-word-then-high-word order
                // for BitConverter. For example, reply bytes 0x23 0x45 0x00 0x01 become w = 0x45
                // 0x23 0x01 0x00, which is 0x00012345 (74565).
                var w = new byte[] { 0, 0, 0, 0 };
                if (BitConverter.IsLittleEndian)
                {
                    w[0] = data[4];
                    w[1] = data[3];
                    w[2] = data[6];
                    w[3] = data[5];
                }
                else
                {
                    w[0] = data[3];
                    w[1] = data[4];
                    w[2] = data[5];
                    w[3] = data[6];
                }
                this.StartRegister = BitConverter.ToInt32(w, 0);
            }
            return true;
        }
        public override byte[] GetData()
        {
            var buff = this.CreateCommandBuffer();
            if (this.CodeType == FunctionCodeTypes.ForceMultipleRegisters)
            {
                // This mirrors SetData: 74565 gives GetBytes 0x45 0x23 0x01 0x00 on a
                // little-endian host, which is written as 0x23 0x45 0x00 0x01 (low word first,
                // each word big-endian).
                var w = BitConverter.GetBytes(this.StartRegister);
                if (BitConverter.IsLittleEndian)
                {
                    buff[this.ParameterIndex] = w[1];
                    buff[this.ParameterIndex+1] = w[0];
                    buff[this.ParameterIndex+2] = w[3];
                    buff[this.ParameterIndex+3] = w[2];
                }
                else
                {
                    buff[this.ParameterIndex] = w[0];
                    buff[this.ParameterIndex+1] = w[1];
                    buff[this.ParameterIndex+2] = w[2];
                    buff[this.ParameterIndex+3] = w[3];
                }
            }
            return buff;
        }
        /// <summary>
        /// Simulated start register per serial, with 0 for a serial that is read before any write.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, int> mockStartRegister = new System.Collections.Generic.Dictionary<string, int>();
        public override void DummyResponse(string serialNo)
        {
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                if (!mockStartRegister.ContainsKey(serialNo))
                {
                    mockStartRegister.Add(serialNo, 0);
                }
                this.StartRegister = mockStartRegister[serialNo];
                return;
            }
            if (!mockStartRegister.ContainsKey(serialNo))
            {
                mockStartRegister.Add(serialNo, this.StartRegister);
            }
            else
            {
                mockStartRegister[serialNo] = this.StartRegister;
            }
            return;
        }
    }
}
