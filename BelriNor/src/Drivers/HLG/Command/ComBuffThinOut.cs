/*
 * Reads or writes the buffer thin-out setting held in register 16508 as one 16-bit register. Which
 * constructor is used fixes the mode: without an argument it is a read, whose reply SetData turns
 * into ThinOutSetting, and with a setting it is a single-register write, which GetData serialises.
 * DummyResponse simulates the device with a static per-serial table that is shared across
 * instances, so simulated reads see earlier simulated writes.
 */
using System;
namespace BelriNor.Drivers.HLG.Command
{
    public class ComBuffThinOut : CommandBase
    {
        public ComBuffThinOut()
            : base()
        {
            this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
            this.StartAddres = 16508;
            this.RegisterCount = 1;
        }
        public ComBuffThinOut(HLGThinOutSettings type)
            : base()
        {
            this.CodeType = FunctionCodeTypes.PresetSingleRegister;
            this.StartAddres = 16508;
            this.RegisterCount = 1;
            this.ThinOutSetting = type;
        }
        public HLGThinOutSettings ThinOutSetting { get; private set; }
        /// <summary>
        /// The value is built from reply bytes 3 and 4, most significant byte first. For example
        /// 0x00 0x01 gives 1 before it is cast to the enum. In write mode the reply is ignored and
        /// true is returned.
        /// </summary>
        public override bool SetData(byte[] data)
        {
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                var w = new byte[] { data[3], data[4] };
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(w);
                }
                this.ThinOutSetting = (HLGThinOutSettings)BitConverter.ToInt16(w, 0);
            }
            return true;
        }
        public override byte[] GetData()
        {
            var buff = this.CreateCommandBuffer();
            if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                // Big-endian order is produced on both host types, so a setting of 1 is sent as
                // 0x00 0x01.
                var w = BitConverter.GetBytes((ushort)this.ThinOutSetting);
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
        /// Serials that have never been written default to Non on their first simulated read, and
        /// that default is then stored.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, HLGThinOutSettings> mockData = new System.Collections.Generic.Dictionary<string, HLGThinOutSettings>();
        public override void DummyResponse(string serialNo)
        {
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                if (!mockData.ContainsKey(serialNo))
                {
                    mockData.Add(serialNo, HLGThinOutSettings.Non);
                }
                this.ThinOutSetting = mockData[serialNo];
                return;
            }
            if (!mockData.ContainsKey(serialNo))
            {
                mockData.Add(serialNo, this.ThinOutSetting);
            }
            else
            {
                mockData[serialNo] = this.ThinOutSetting;
            }
            return;
        }
    }
}
