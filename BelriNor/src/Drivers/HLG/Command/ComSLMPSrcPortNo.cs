/*
 * Reads or writes the source port number kept in register 1617 as an unsigned 16-bit value. The
 * parameterless constructor makes a read whose reply becomes PortNo, and the ushort constructor
 * makes a single-register write of PortNo. DummyResponse simulates the device with a static table
 * of ports per serial number, so a simulated write is seen by later simulated reads.
 */
using System;
namespace BelriNor.Drivers.HLG.Command
{
    public class ComSLMPSrcPortNo : CommandBase
    {
        public ComSLMPSrcPortNo()
            : base()
        {
            this.StartAddres = 1617;
            this.RegisterCount = 1;
            this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
        }
        /// <summary>
        /// Unlike the read constructor, this one does not chain to base() explicitly, but C# still
        /// calls the parameterless base constructor.
        /// </summary>
        public ComSLMPSrcPortNo(ushort portNo)
        {
            this.StartAddres = 1617;
            this.RegisterCount = 1;
            this.CodeType = FunctionCodeTypes.PresetSingleRegister;
            this.PortNo = portNo;
        }
        public ushort PortNo { get; private set; }
        public override bool SetData(byte[] data)
        {
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // The port is read big-endian from reply bytes 3 and 4. For example 0x13 0x88
                // gives 5000. Because the result is unsigned, ports above 32767 are read without a
                // sign change.
                var w = new byte[] { data[3], data[4] };
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(w);
                }
                this.PortNo = BitConverter.ToUInt16(w, 0);
            }
            return true;
        }
        public override byte[] GetData()
        {
            var buff = this.CreateCommandBuffer();
            if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                // The bytes are placed high byte first, so port 5000 (0x1388) goes out as 0x13
                // then 0x88.
                var w = BitConverter.GetBytes(this.PortNo);
                if (BitConverter.IsLittleEndian)
                {
                    buff[this.ParameterIndex] = w[1];
                    buff[this.ParameterIndex + 1] = w[0];
                }
                else
                {
                    buff[this.ParameterIndex] = w[0];
                    buff[this.ParameterIndex + 1] = w[1];
                }
            }
            return buff;
        }
        /// <summary>
        /// Serial-keyed simulated ports, shared by all instances. A serial first seen on a read is
        /// given the fixed default port.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, ushort> mockSrcPortNo = new System.Collections.Generic.Dictionary<string, ushort>();
        public override void DummyResponse(string serialNo)
        {
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                if (!mockSrcPortNo.ContainsKey(serialNo))
                {
                    mockSrcPortNo.Add(serialNo, 45238);
                }
                this.PortNo = mockSrcPortNo[serialNo];
                return;
            }
            if (!mockSrcPortNo.ContainsKey(serialNo))
            {
                mockSrcPortNo.Add(serialNo, this.PortNo);
            }
            else
            {
                mockSrcPortNo[serialNo] = this.PortNo;
            }
            return;
        }
    }
}
