/*
 * Reads or writes the write cycle, one unsigned 16-bit register at 1604. A read command decodes
 * the reply in SetData, and a write command places the value after ParameterIndex in GetData.
 * DummyResponse keeps a simulated value per serial number in a static dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 書き込み周期設定
    /// </summary>
    public class ComSLMPWriteCycle : CommandBase
    {
        public ComSLMPWriteCycle()
        {
            StartAddres = 1604;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
        }

        public ComSLMPWriteCycle(ushort writeCycle)
        {
            StartAddres = 1604;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            WriteCycle = writeCycle;
        }

        public ushort WriteCycle
        { get; private set; }

        public override bool SetData(byte[] data)
        {
            if(CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                byte[] tmp = new byte[2];
                tmp[0] = data[3];
                tmp[1] = data[4];

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(tmp); // リトルエンディアンをビッグエンディアンに変換
                }
                // Example: 500 arrives as data[3] = 0x01 and data[4] = 0xF4. The reverse gives
                // {0xF4, 0x01} on a little-endian host, and ToUInt16 returns 0x01F4 = 500.
                WriteCycle = BitConverter.ToUInt16(tmp, 0);
            }
            return true;
        }
        public override byte[] GetData()
        {
            byte[] sendbuffer = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                byte[] tmp = BitConverter.GetBytes(WriteCycle);
                if (BitConverter.IsLittleEndian)
                {
                    // The high byte goes first, so 500 is sent as 0x01 then 0xF4, the same order
                    // SetData expects back.
                    sendbuffer[ParameterIndex] = tmp[1];
                    sendbuffer[ParameterIndex + 1] = tmp[0];
                }
                else
                {
                    sendbuffer[ParameterIndex] = tmp[0];
                    sendbuffer[ParameterIndex + 1] = tmp[1];
                }
            }
            return sendbuffer;
        }

        public override void DummyResponse(string serialNo)
        {
            // A read of an unseen serial number seeds 500. A write replaces the stored value, so
            // the next simulated read returns it.
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // mockWriteCycle初期値
                if (false == mockWriteCycle.ContainsKey(serialNo)) mockWriteCycle.Add(serialNo, 500);

                WriteCycle = mockWriteCycle[serialNo];
            }
            else
            {
                if (false == mockWriteCycle.ContainsKey(serialNo)) mockWriteCycle.Add(serialNo, WriteCycle);
                else mockWriteCycle[serialNo] = WriteCycle;
            }
        }
        static Dictionary<string, ushort> mockWriteCycle = new Dictionary<string, ushort>();
    }
}
