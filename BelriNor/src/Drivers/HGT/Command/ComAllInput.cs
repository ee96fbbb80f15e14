/*
 * Reads or writes register 1148 as a single on/off value, the batch-input completion flag. WD
 * sends BatchInput as 0 or 1. RD sets it from the reply, where any nonzero value counts as true.
 * GetDataSection and SetDataSection serve Modbus framing, GetData and SetData the ASCII protocol,
 * and DummyResponse sets false.
 */
using System;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>一括入力コマンド</summary>
    [Serializable]
    public class ComAllInput : CommandBase
    {
        public ComAllInput()
            : base()
        {
            Header = CommandBase.HeaderTypes.Normal;
            CommandDataCode = CommandBase.DataCodeTypes.Data;
            // Register 1148 is the first, last and start word, with a count of one.
            FirstWordNo = 1148;
            LastWordNo = 1148;
            StartAddres = 1148;
            RegisterCount = 1;
        }

        /// <summary>一括入力完了フラグ　</summary>
        public bool BatchInput { get; set; }

        /// <summary>コマンドフォーマットの拡張部分に使われるModbusファンクションを返します</summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                if (Code == CommandCodeTypes.WD)
                {
                    return FunctionCodeTypes.PresetSingleRegister;
                }
                else
                {
                    return FunctionCodeTypes.ReadHoldingRegister;
                }
            }
        }

        /// <summary>
        /// コマンドフォーマットのデータ部分をバイト配列で返します。
        /// </summary>
        /// <returns>変換に失敗した場合はnullが返ります</returns>
        public override byte[] GetDataSection()
        {
            byte[] result = new byte[this.DataSectionSize];
            if (Code == CommandCodeTypes.WD)
            {
                // GetBytes(bool) yields one byte, 1 or 0, which goes into result[1], so the
                // register reads 0x0001 or 0x0000 big-endian. result[0] keeps its default zero.
                byte[] byteArray = BitConverter.GetBytes(this.BatchInput);
                result[1] = byteArray[0];
            }
            else
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// コマンドフォーマットのデータ部分をバイト配列から設定します
        /// </summary>
        /// <param name="data">GetDataSectionメソッドで取得したバイト配列</param>
        /// <returns>True=変換成功、False=変換失敗</returns>
        public override bool SetDataSection(byte[] data)
        {
            //通常モード以外ではResponseBytesの変換は行わない
            if (Code == CommandCodeTypes.RD)
            {
                // Reversing {0x00, 0x01} gives {0x01, 0x00}. ToBoolean then looks only at index 0,
                // which now holds the register's low byte.
                if (BitConverter.IsLittleEndian) Array.Reverse(data);
                this.BatchInput = BitConverter.ToBoolean(data, 0);
            }

            return true;
        }

        /// <summary>
        /// コマンド全体のバイト配列
        /// </summary>
        public override byte[] GetData()
        {
            byte[] data;

            if (Code == CommandCodeTypes.WD)
            {
                data = CreateCommandBuffer(4);
                // A bool yields a single hex pair, "01" or "00", so the string has no dash and
                // both characters are used. Positions 19–20 are padded with '0'.
                var hexChars = BitConverter.ToString(BitConverter.GetBytes(this.BatchInput)).ToCharArray();
                data[17] = (byte)hexChars[0];
                data[18] = (byte)hexChars[1];
                data[19] = (byte)0x30;
                data[20] = (byte)0x30;
            }
            else
            {
                data = CreateCommandBuffer(0);
            }

            WriteFotter(ref data);

            return data;
        }

        /// <summary>
        /// バイト配列から値を設定します。
        /// </summary>
        public override bool SetData(byte[] data)
        {
            if (!base.SetData(data)) { return false; }

            //通常モード以外ではResponseBytesの変換は行わない
            if (Code == CommandCodeTypes.RD)
            {
                // The byte at offsets 6–7 is rebuilt from two hex characters.
                // Convert.ToBoolean(int) is true for any nonzero result, so "02" also reads as
                // true.
                int index = 6;
                //文字コードは.NETのEncoding.ASCIIの結果をbyte配列に詰めただけのものなので１byteずつ16進数を抽出する
                int lowByte = Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, index, 1), 16);
                lowByte = lowByte << 4;
                index++;
                lowByte = lowByte | Convert.ToByte(System.Text.Encoding.ASCII.GetString(data, index, 1), 16);
                BatchInput = Convert.ToBoolean(lowByte);
            }

            return true;
        }

        /// <summary>
        /// Sets false; nothing is sent or received.
        /// </summary>
        public override void DummyResponse()
        {
            BatchInput = false;
        }
    }
}
