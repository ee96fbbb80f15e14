/*
 * Reads or writes three signed 32-bit settings, high value, low value and hysteresis, held two per
 * value in six holding registers from 0x64. The parameterless constructor builds a read, and the
 * three-argument constructor builds a multiple-register write. GetData packs the write payload at
 * ParameterIndex, and SetData unpacks a read reply. DummyResponse keeps the values per serial
 * number in ComObject.Instance.
 */
using System;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
  /// <summary>
  /// しきい値取得・設定コマンド
  /// </summary>
  public class ComThreshold : CommandBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComThreshold()
        {
            this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
            this.StartAddres = 0x64;
            this.RegisterCount = 0x6;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="highValue">上限値</param>
        /// <param name="lowValue">下限値</param>
        /// <param name="hysteresis">Hysteresis</param>
        public ComThreshold(Int32 highValue, Int32 lowValue, Int32 hysteresis)
        {
            this.CodeType = FunctionCodeTypes.ForceMultipleRegisters;
            this.StartAddres = 0x64;
            this.RegisterCount = 0x6;
            this.HighValue = highValue;
            this.LowValue = lowValue;
            this.Hysteresis = hysteresis;
        }

    /// <summary>
    /// 上限値
    /// </summary>
    public Int32 HighValue { get; private set; }

    /// <summary>
    /// 下限値
    /// </summary>
    public Int32 LowValue { get; private set; }

    /// <summary>
    /// Hysteresis
    /// </summary>
    public Int32 Hysteresis { get; private set; }

    /// <summary>
    /// レスポンス取り込みの後処理
    /// </summary>
    /// <param name="data">レスポンス</param>
    /// <returns>結果</returns>
    public override bool SetData(byte[] data)
        {
            // Write replies are not parsed, so the constructor values remain.
            if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                var array = new byte[4];
                var array2 = new byte[4];
                var array3 = new byte[4];
                // Register bytes start at data[3], four per value: high value at 3-6, low value at
                // 7-10 and hysteresis at 11-14.
                if (BitConverter.IsLittleEndian)
                {
                    // On a little-endian host each value takes its second register as the upper 16
                    // bits, so data[3..6] = 00 0A 00 01 gives 0x0001000A = 65546.
                    array[0] = data[4];
                    array[1] = data[3];
                    array[2] = data[6];
                    array[3] = data[5];
                    array2[0] = data[8];
                    array2[1] = data[7];
                    array2[2] = data[10];
                    array2[3] = data[9];
                    array3[0] = data[12];
                    array3[1] = data[11];
                    array3[2] = data[14];
                    array3[3] = data[13];
                }
                else
                {
                    // On a big-endian host the bytes are copied in reply order, and BitConverter
                    // reads them most significant first.
                    array[0] = data[3];
                    array[1] = data[4];
                    array[2] = data[5];
                    array[3] = data[6];
                    array2[0] = data[7];
                    array2[1] = data[8];
                    array2[2] = data[9];
                    array2[3] = data[10];
                    array3[0] = data[11];
                    array3[1] = data[12];
                    array3[2] = data[13];
                    array3[3] = data[14];
                }
                HighValue = BitConverter.ToInt32(array, 0);
                LowValue = BitConverter.ToInt32(array2, 0);
                Hysteresis = BitConverter.ToInt32(array3, 0);
            }
            return true;
        }

        /// <summary>
        /// コマンドデータ作成
        /// </summary>
        /// <returns>コマンドデータ</returns>
        public override byte[] GetData()
        {
            var command = this.CreateCommandBuffer();
            // The payload fills the 12 bytes from ParameterIndex to ParameterIndex + 11, in the
            // order high, low, hysteresis. Nothing is added for a read.
            if (this.CodeType == FunctionCodeTypes.ForceMultipleRegisters)
            {
                // GetBytes returns bytes in host order, so the branches below choose positions by
                // index.
                var array = BitConverter.GetBytes(HighValue);
                var array2 = BitConverter.GetBytes(LowValue);
                var array3 = BitConverter.GetBytes(Hysteresis);
                if (BitConverter.IsLittleEndian)
                {
                    // On a little-endian host each value is written with the low register first
                    // and each register high byte first. So 65546 (bytes 0A 00 01 00) becomes 00
                    // 0A 00 01, which the read branch turns back into 65546.
                    command[this.ParameterIndex] = array[1];
                    command[this.ParameterIndex + 1] = array[0];
                    command[this.ParameterIndex + 2] = array[3];
                    command[this.ParameterIndex + 3] = array[2];
                    command[this.ParameterIndex + 4] = array2[1];
                    command[this.ParameterIndex + 5] = array2[0];
                    command[this.ParameterIndex + 6] = array2[3];
                    command[this.ParameterIndex + 7] = array2[2];
                    command[this.ParameterIndex + 8] = array3[1];
                    command[this.ParameterIndex + 9] = array3[0];
                    command[this.ParameterIndex + 10] = array3[3];
                    command[this.ParameterIndex + 11] = array3[2];
                }
                else
                {
                    // On a big-endian host the host-order bytes are copied unchanged, four per
                    // value.
                    command[this.ParameterIndex] = array[0];
                    command[this.ParameterIndex + 1] = array[1];
                    command[this.ParameterIndex + 2] = array[2];
                    command[this.ParameterIndex + 3] = array[3];
                    command[this.ParameterIndex + 4] = array2[0];
                    command[this.ParameterIndex + 5] = array2[1];
                    command[this.ParameterIndex + 6] = array2[2];
                    command[this.ParameterIndex + 7] = array2[3];
                    command[this.ParameterIndex + 8] = array3[0];
                    command[this.ParameterIndex + 9] = array3[1];
                    command[this.ParameterIndex + 10] = array3[2];
                    command[this.ParameterIndex + 11] = array3[3];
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
            switch (this.CodeType)
            {
                // A dummy read fetches the serial's three values from ComObject.Instance.
                case FunctionCodeTypes.ReadHoldingRegister:
                    this.HighValue = ComObject.Instance.GetHLG2HighValue(serialNo);
                    this.LowValue = ComObject.Instance.GetHLG2LowValue(serialNo);
                    this.Hysteresis = ComObject.Instance.GetHLG2Hysteresis(serialNo);
                    break;
                // Any other code type stores this command's values for the serial, so a later
                // dummy read returns them.
                default:
                    ComObject.Instance.SetHLG2HighValue(serialNo, this.HighValue);
                    ComObject.Instance.SetHLG2LowValue(serialNo, this.LowValue);
                    ComObject.Instance.SetHLG2Hysteresis(serialNo, this.Hysteresis);
                    break;
            }
        }
    }

}
