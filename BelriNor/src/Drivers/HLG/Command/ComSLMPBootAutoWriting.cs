/*
 * Reads or writes the boot auto-write flag, a single register at 1600. The parameterless
 * constructor builds a read and the bool constructor a single-register write. SetData decodes a
 * read reply into IsAutoWrite, GetData puts the flag into the buffer from CreateCommandBuffer, and
 * DummyResponse stands in for the device using a static dictionary keyed by serial number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// 起動時自動書き込み設定
    /// </summary>
    public class ComSLMPBootAutoWriting : CommandBase
    {
        public ComSLMPBootAutoWriting()
        {
            StartAddres = 1600;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
        }

        public ComSLMPBootAutoWriting(bool isAutoWrite)
        {
            StartAddres = 1600;
            RegisterCount = 1;
            CodeType = FunctionCodeTypes.PresetSingleRegister;
            IsAutoWrite = isAutoWrite;
        }

        public bool IsAutoWrite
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
                // After the reverse on a little-endian host, tmp[0] holds data[4], the register's
                // low byte, and ToBoolean reads only that byte: a register of 0x0001 gives true
                // and 0x0100 gives false.
                IsAutoWrite = BitConverter.ToBoolean(tmp, 0);
            }
            return true;
        }
        public override byte[] GetData()
        {
            byte[] sendbuffer = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                byte[] tmp = BitConverter.GetBytes(IsAutoWrite);
                if (BitConverter.IsLittleEndian)
                {
                    // GetBytes(bool) returns one byte, 1 or 0, so only the register's low byte at
                    // ParameterIndex + 1 is set. ParameterIndex keeps whatever CreateCommandBuffer
                    // put there.
                    sendbuffer[ParameterIndex + 1] = tmp[0];
                }
                else
                {
                    sendbuffer[ParameterIndex] = tmp[0];
                }
            }
            return sendbuffer;
        }

        public override void DummyResponse(string serialNo)
        {
            // A read returns the stored flag and seeds false the first time a serial number is
            // seen. A write stores IsAutoWrite, so a later simulated read for that serial number
            // returns it.
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // mockAutoWrite初期値
                if (false == mockAutoWrite.ContainsKey(serialNo)) mockAutoWrite.Add(serialNo, false);

                IsAutoWrite = mockAutoWrite[serialNo];
            }
            else
            {
                if (false == mockAutoWrite.ContainsKey(serialNo)) mockAutoWrite.Add(serialNo, IsAutoWrite);
                else mockAutoWrite[serialNo] = IsAutoWrite;
            }
        }
        /// <summary>
        /// Because the dictionary is static, the simulated flag is shared by every instance of this
        /// command for the life of the process.
        /// </summary>
        static Dictionary<string, bool> mockAutoWrite = new Dictionary<string, bool>();
    }
}
