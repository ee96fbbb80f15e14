/*
 * Reads or writes the bank setting held in register 1670 as one 16-bit value. The parameterless
 * constructor builds a read request, and SetData decodes its reply into BankSetting. The other
 * constructor builds a single-register write, and GetData encodes BankSetting into it.
 * DummyResponse stands in for a device by keeping one value per serial number in a static table,
 * so a simulated write is returned by later simulated reads.
 */
using System;
namespace BelriNor.Drivers.HLG.Command
{
    public class ComBankSetting : CommandBase
    {
        public ComBankSetting()
            : base()
        {
            this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
            this.StartAddres = 1670;
            this.RegisterCount = 1;
        }
        public ComBankSetting(HLG2BankSetting setting)
            : base()
        {
            this.CodeType = FunctionCodeTypes.PresetSingleRegister;
            this.StartAddres = 1670;
            this.RegisterCount = 1;
            this.BankSetting = setting;
        }
        public HLG2BankSetting BankSetting { get; private set; }
        /// <summary>
        /// The register value sits in bytes 3 and 4 of the reply, high byte first. It is reversed
        /// on little-endian hosts so that BitConverter reads it correctly; for example 0x00 0x02
        /// becomes 2 before the cast. Replies to a write are accepted without being checked.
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
                this.BankSetting = (HLG2BankSetting)BitConverter.ToInt16(w, 0);
            }
            return true;
        }
        public override byte[] GetData()
        {
            var buff = this.CreateCommandBuffer();
            if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                // The two parameter bytes are filled high byte first on either host order, so a
                // setting of 2 is sent as 0x00 0x02.
                var w = BitConverter.GetBytes((short)this.BankSetting);
                if (BitConverter.IsLittleEndian)
                {
                    buff[this.ParameterIndex] = w[1];
                    buff[this.ParameterIndex+1] = w[0];
                }
                else
                {
                    buff[this.ParameterIndex] = w[0];
                    buff[this.ParameterIndex+1] = w[1];
                }
            }
            return buff;
        }
        /// <summary>
        /// This table is shared by every instance and keyed by serial number. A serial that is read
        /// before any write gets SaveAll and keeps it until a simulated write replaces it.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, HLG2BankSetting> mockData = new System.Collections.Generic.Dictionary<string, HLG2BankSetting>();
        public override void DummyResponse(string serialNo)
        {
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                if (!mockData.ContainsKey(serialNo))
                {
                    mockData.Add(serialNo, HLG2BankSetting.SaveAll);
                }
                this.BankSetting = mockData[serialNo];
                return;
            }
            // A simulated write adds the serial or overwrites its entry, so the next simulated
            // read returns this value.
            if (!mockData.ContainsKey(serialNo))
            {
                mockData.Add(serialNo, this.BankSetting);
            }
            else
            {
                mockData[serialNo] = this.BankSetting;
            }
            return;
        }
    }
}
