/*
 * Reads and writes the single register at word 2564, whose top nibble holds the hold type and next
 * nibble the hold trigger. CodeType chooses the function from Code. For WD, GetData and
 * GetDataSection OR the two enums into one 16-bit value. For RD, SetDataSection (raw bytes) and
 * SetData (ASCII-hex frame) split a read value back into HoldType and HoldTrigger with the two
 * masks. DummyResponse sets fixed values in place of a device reply.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// ホールドモードのコマンド
    /// </summary>
    [Serializable]
    public class ComHold : CommandBase
    {
        /// <summary>
        /// ホールド種別マスク値
        /// </summary>
        private const ushort MaskHoldType = 0xF000;

        /// <summary>
        /// ホールドトリガ値
        /// </summary>
        private const ushort MaskHoldTriger = 0x0F00;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComHold()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 2564;
            this.LastWordNo = 2564;
            this.StartAddres = 0x0A04;
            this.RegisterCount = (ushort)(this.LastWordNo - this.FirstWordNo + 1);
        }

        /// <summary>
        /// ファンクションコードタイプ
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // WD writes the one register with a single-register preset; any other code reads
                // it.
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
        /// ホールド種別
        /// </summary>
        public HoldTypes HoldType { get; set; }

        /// <summary>
        /// ホールドトリガモード種別
        /// </summary>
        public HoldTriggerModes HoldTrigger { get; set; }

        /// <summary>
        /// データセクションを取得
        /// </summary>
        /// <returns>データセクション分の配列</returns>
        public override byte[] GetDataSection()
        {
            var buff = new byte[this.DataSectionSize];
            if (this.Code == CommandCodeTypes.WD)
            {
                // ワードデータ書込み
                var date = (ushort)((ushort)this.HoldType | (ushort)this.HoldTrigger);
                // HoldType and HoldTrigger stay separable only while each enum value lies within
                // its own mask's nibble. The combined word is stored high byte first on a
                // little-endian host.
                var data = BitConverter.GetBytes(date);
                buff[0] = data[1];
                buff[1] = data[0];
            }
            else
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
                // ワードデータ読込み
                if (BitConverter.IsLittleEndian)
                {
                    // The caller's array is reversed in place on a little-endian host so that the
                    // word reads big-endian. This lines up only for a two-byte array; with more
                    // bytes, index 0 would then hold the original last two bytes.
                    Array.Reverse(data);
                }

                var date = BitConverter.ToUInt16(data, 0);
                // Bits in the low byte lie outside both masks and are dropped.
                this.HoldType = (HoldTypes)(date & MaskHoldType);
                this.HoldTrigger = (HoldTriggerModes)(date & MaskHoldTriger);
            }

            return true;
        }

        /// <summary>
        /// コマンド取得
        /// </summary>
        /// <returns>命令配列返却</returns>
        public override byte[] GetData()
        {
            byte[] buff;

            if (this.Code == CommandCodeTypes.WD)
            {
                //// ワード書込みは全パラメータで4byte固定
                buff = this.CreateCommandBuffer(4);
                var value = (ushort)((ushort)this.HoldType | (ushort)this.HoldTrigger);
                // BitConverter.ToString writes the bytes as dash-separated hex pairs; value 0x1200
                // on a little-endian host gives 00-12. Indices 0, 1, 3 and 4 skip the dash, so
                // 0012 lands at indices 17-20, low byte first.
                var temp = BitConverter.ToString(BitConverter.GetBytes(value)).ToCharArray();
                buff[17] = (byte)temp[0];
                buff[18] = (byte)temp[1];
                buff[19] = (byte)temp[3];
                buff[20] = (byte)temp[4];
            }
            else
            {
                //// ワード読込みはデータセクションが固定
                buff = this.CreateCommandBuffer(0);
            }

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

            // Only RD replies are decoded; for WD only the base check runs.
            if (this.Code == CommandCodeTypes.RD)
            {
                // データスタート部分から読込み
                var pos = 6;
                // The first hex pair is the low byte and the second the high byte, matching
                // GetData. Characters 0012 give 0x1200, so HoldType gets bits 0x1000 and
                // HoldTrigger bits 0x0200.
                int temp = Convert.ToByte(Encoding.ASCII.GetString(data, pos, 1), 16);
                temp = temp << 4;
                pos++;
                temp |= Convert.ToByte(Encoding.ASCII.GetString(data, pos, 1), 16);
                pos++;
                int temp2 = Convert.ToByte(Encoding.ASCII.GetString(data, pos, 1), 16);
                temp2 = temp2 << 4;
                pos++;
                temp2 |= Convert.ToByte(Encoding.ASCII.GetString(data, pos, 1), 16);

                var value = (ushort)((int)(temp2 << 8) | temp);
                this.HoldType = (HoldTypes)(value & MaskHoldType);
                this.HoldTrigger = (HoldTriggerModes)(value & MaskHoldTriger);
            }

            return true;
        }

        /// <summary>
        /// ダミー返答を作成
        /// </summary>
        public override void DummyResponse()
        {
            // サンプル・ホールドの値を返す
            this.HoldType = HoldTypes.Sample;
            this.HoldTrigger = HoldTriggerModes.Hold;
        }
    }
}
