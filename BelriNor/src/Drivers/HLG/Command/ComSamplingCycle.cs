/*
 * Reads or writes the single sampling-cycle register at 0x70. The parameterless constructor builds
 * a read and the typed constructor builds a single-register write. In dummy mode a static
 * dictionary keyed by serial number keeps the value, so a dummy write is returned by later dummy
 * reads for that serial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
  /// <summary>
  /// サンプリング速度コマンド
  /// </summary>
   public class ComSamplingCycle : CommandBase
    {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComSamplingCycle()
        {
            this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
            this.StartAddres = 0x70;
            this.RegisterCount = 1;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComSamplingCycle(SamplingCycleTypes type)
        {
            this.CodeType = FunctionCodeTypes.PresetSingleRegister;
            this.StartAddres = 0x70;
            this.RegisterCount = 1;
            this.SamplingCycle = type;
        }

        /// <summary>
        /// サンプリング速度
        /// </summary>
        public SamplingCycleTypes SamplingCycle { get; private set; }

        /// <summary>
        /// レスポンス取り込みの後処理
        /// </summary>
        /// <param name="data">レスポンス</param>
        /// <returns>結果</returns>
        public override bool SetData(byte[] data)
        {
            // Only a read reply carries the value. A write reply is not parsed, so SamplingCycle
            // keeps the value given to the constructor.
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                byte[] array = new byte[2];

                // The register is big-endian at data[3..4] and is cast to the enum as a signed
                // 16-bit value.
                array[0] = data[3];
                array[1] = data[4];
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(array);
                }
                SamplingCycle = (SamplingCycleTypes)BitConverter.ToInt16(array, 0);
            }
            return true;
        }

        /// <summary>
        /// コマンドデータ作成
        /// </summary>
        /// <returns>コマンドデータ</returns>
        public override byte[] GetData()
        {
            byte[] command = CreateCommandBuffer();
            // For a write, the value goes into the two bytes at ParameterIndex, high byte first on
            // either host byte order, so 0x0102 is written as 01 02.
            if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
            {
                if (BitConverter.IsLittleEndian)
                {
                    command[this.ParameterIndex] = BitConverter.GetBytes((short)SamplingCycle)[1];
                    command[this.ParameterIndex + 1] = BitConverter.GetBytes((short)SamplingCycle)[0];
                }
                else
                {
                    command[this.ParameterIndex] = BitConverter.GetBytes((short)SamplingCycle)[0];
                    command[this.ParameterIndex + 1] = BitConverter.GetBytes((short)SamplingCycle)[1];
                }
            }
            return command;
        }

        /// <summary>
        /// ダミーレスポンス処理
        /// </summary>
        /// <param name="serialNo">シリアル番号</param>
        public override void DummyResponse(string serialNo)
        {
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // A dummy read of a serial with no entry seeds it with Speed4, and later reads
                // keep that entry.
                if (!mockSamplingCycle.ContainsKey(serialNo))
                {
                    mockSamplingCycle.Add(serialNo, SamplingCycleTypes.Speed4);
                }
                this.SamplingCycle = mockSamplingCycle[serialNo];
            }
            else
            {
                // A dummy write adds the serial's entry or overwrites it with this command's
                // value.
                if (!mockSamplingCycle.ContainsKey(serialNo))
                {
                    mockSamplingCycle.Add(serialNo, this.SamplingCycle);
                }
                else
                {
                    mockSamplingCycle[serialNo] = this.SamplingCycle;
                }
            }
        }

        /// <summary>
        /// モックで使用するセンサーのSamplingCycle
        /// </summary>
        static Dictionary<string, SamplingCycleTypes> mockSamplingCycle = new Dictionary<string, SamplingCycleTypes>();
    }

}
