/*
 * Reads three output and three input states from the registers at words 1056-1059. The constructor
 * allocates both three-element arrays once, and decoding overwrites their elements in place.
 * Outputs come from bits 0-2 of the first word and inputs from bits 0-2 of the third word, taken
 * either from the raw data section or from the ASCII-hex frame. GetData sends a request with no
 * data characters. DummyResponse fills all six flags from UniqueRandomArray.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// IO状態のコマンド
    /// </summary>
    [Serializable]
    public class ComIoState : CommandBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComIoState()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 1056;
            this.LastWordNo = 1059;
            this.StartAddres = 0x0420;
            this.RegisterCount = (ushort)(this.LastWordNo - this.FirstWordNo + 1);
            // The arrays are only assigned here, so a caller holding a reference sees every later
            // decode.
            this.Outputs = new bool[3];
            this.Inputs = new bool[3];
        }

        /// <summary>
        /// ファンクションコードタイプ
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                if (this.Code == CommandCodeTypes.WD)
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
        /// 出力
        /// </summary>
        public bool[] Outputs { get; private set; }

        /// <summary>
        /// 入力
        /// </summary>
        public bool[] Inputs { get; private set; }

        /// <summary>
        /// データセクションを取得
        /// </summary>
        /// <returns>データセクション分の配列</returns>
        public override byte[] GetDataSection()
        {
            var buff = new byte[this.DataSectionSize];
            // Any code other than RD gets the zero-filled buffer of DataSectionSize.
            if (this.Code == CommandCodeTypes.RD)
            {
                // 読込みの際は返却なし
                return null;
            }

            return buff;
        }

        /// <summary>
        /// データセクションをセット
        /// </summary>
        /// <param name="data">データ配列</param>
        /// <returns>データが異常ならfalse</returns>
        public override bool SetDataSection(byte[] data)
        {
            if (this.Code == CommandCodeTypes.RD)
            {
                if (BitConverter.IsLittleEndian)
                {
                    // Only words 0 and 2 are byte-swapped in place and read; words 1 and 3 are
                    // ignored.
                    Array.Reverse(data, 0, 2);
                    Array.Reverse(data, 4, 2);
                }

                var ioId = BitConverter.ToUInt16(data, 0);
                var ioTrg = BitConverter.ToUInt16(data, 4);
                for (int i = 0; i < 3; i++)
                {
                    // Bit i of each word gives element i, least significant bit first: ioId 0x0005
                    // gives outputs true, false, true.
                    this.Outputs[i] = ((ioId >> i) & 0x0001) == 0 ? false : true;
                    this.Inputs[i] = ((ioTrg >> i) & 0x0001) == 0 ? false : true;
                }
            }

            return true;
        }

        /// <summary>
        /// コマンド取得
        /// </summary>
        /// <returns>命令配列返却</returns>
        public override byte[] GetData()
        {
            var buff = this.CreateCommandBuffer(0);
            this.WriteFotter(ref buff);

            return buff;
        }

        /// <summary>
        /// コマンドセット
        /// </summary>
        /// <param name="data">命令配列</param>
        /// <returns>異常ならfalse</returns>
        public override bool SetData(byte[] data)
        {
            if (!base.SetData(data))
            {
                return false;
            }

            // データスタート部分から読込み
            var pos = 6;
            // Decoding runs for every Code and reads only the first hex pair of word 0, at
            // characters 6-7. For example, 05 gives outputs true, false, true.
            byte temp = Convert.ToByte(Encoding.ASCII.GetString(data, pos, 1), 16);
            temp = (byte)(temp << 4);
            pos++;
            temp |= Convert.ToByte(Encoding.ASCII.GetString(data, pos, 1), 16);

            for (int i = 0; i < 3; i++)
            {
                this.Outputs[i] = Convert.ToBoolean(temp & 0x0001);
                temp = (byte)(temp >> 1);
            }

            // pos is 7 here, so it moves to 14. Each word takes four characters starting at 6, so
            // 14 is the first character of the third word.
            pos += 7;
            byte temp2 = Convert.ToByte(Encoding.ASCII.GetString(data, pos, 1), 16);
            temp2 = (byte)(temp2 << 4);
            pos++;
            temp2 |= Convert.ToByte(Encoding.ASCII.GetString(data, pos, 1), 16);

            for (int i = 0; i < 3; i++)
            {
                this.Inputs[i] = Convert.ToBoolean(temp2 & 0x0001);
                temp2 = (byte)(temp2 >> 1);
            }

            return true;
        }

        /// <summary>
        /// ダミー返答を作成
        /// </summary>
        public override void DummyResponse()
        {
            for (int i = 0; i < 3; i++)
            {
                // Each flag takes the first element returned by UniqueRandomArray(0, 1, 1); a
                // nonzero element gives true.
                var result = UniqueRandomArray(0, 1, 1).ToArray();
                this.Outputs[i] = Convert.ToBoolean(result[0]);
            }

            for (int i = 0; i < 3; i++)
            {
                var result = UniqueRandomArray(0, 1, 1).ToArray();
                this.Inputs[i] = Convert.ToBoolean(result[0]);
            }
        }
    }
}
