/*
 * Decodes fifteen IoT flag states packed three bits apiece into words 138-140. SetDataSection (raw
 * bytes) and SetData (ASCII-hex frame) each first rebuild the three words in their original order.
 * Both then unpack them the same way: flag i comes from word i/5, bits (i%5)*3 to (i%5)*3+2. The
 * IoTFlags array is allocated once and overwritten in place. DummyResponse replays a frame from
 * ComObject.Instance through SetData.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using Solriro.Drivers;
    using Solriro.Models;
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// IOTフラグのコマンド
    /// </summary>
    [Serializable]
    public class ComIoTFlg : CommandBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComIoTFlg()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            this.FirstWordNo = 138;
            this.LastWordNo = 140;
            this.StartAddres = 0x008A;
            this.RegisterCount = (ushort)(this.LastWordNo - this.FirstWordNo + 1);
            this.IoTFlags = new IoTFlagTypes[15];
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
        /// IOTフラグ
        /// </summary>
        public IoTFlagTypes[] IoTFlags { get; private set; }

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
                    // The whole caller array is reversed in place on a little-endian host. This
                    // agrees with the index mapping below only when the array is exactly six
                    // bytes.
                    Array.Reverse(data);
                }

                var values = new ushort[3];
                for (int i = 0; i < values.Length; i++)
                {
                    // After the reversal, offset 0 holds the original last word. Writing to
                    // values[2 - i] therefore restores the original order, each word read
                    // big-endian.
                    values[values.Length - 1 - i] = BitConverter.ToUInt16(data, i * 2);
                }

                for (int i = 0; i < 15; i++)
                {
                    // Flag 7, for example, comes from word 1, bits 6-8. Bit 0 means Pass, bit 1
                    // Over and bit 2 Under, and the checks run in that order, so the later one
                    // wins. Raw 0x03 gives Over, 0x07 gives Under and 0 gives None.
                    byte raw = (byte)((values[i / 5] >> ((i % 5) * 3)) & 0x07);
                    this.IoTFlags[i] = IoTFlagTypes.None;
                    if ((raw & 0x01) == 0x01)
                    {
                        this.IoTFlags[i] = IoTFlagTypes.Pass;
                    }

                    if ((raw & 0x02) == 0x02)
                    {
                        this.IoTFlags[i] = IoTFlagTypes.Over;
                    }

                    if ((raw & 0x04) == 0x04)
                    {
                        this.IoTFlags[i] = IoTFlagTypes.Under;
                    }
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
            var values = new ushort[3];
            for (int i = 0; i < values.Length; i++)
            {
                // Decoding runs for every Code. Each word is four hex characters, low byte first:
                // 0300 gives 0x0003, so the first flag of that word reads Over.
                ushort temp = Convert.ToUInt16(Encoding.ASCII.GetString(data, pos, 1), 16);
                temp = (ushort)(temp << 4);
                pos++;
                temp |= Convert.ToByte(Encoding.ASCII.GetString(data, pos, 1), 16);
                pos++;
                ushort temp2 = Convert.ToUInt16(Encoding.ASCII.GetString(data, pos, 1), 16);
                temp2 = (ushort)(temp2 << 4);
                pos++;
                temp2 |= Convert.ToByte(Encoding.ASCII.GetString(data, pos, 1), 16);
                pos++;

                values[i] = (ushort)((temp2 << 8) | temp);
            }

            for (int i = 0; i < 15; i++)
            {
                // Same unpacking and precedence as in SetDataSection.
                byte raw = (byte)((values[i / 5] >> ((i % 5) * 3)) & 0x07);
                this.IoTFlags[i] = IoTFlagTypes.None;
                if ((raw & 0x01) == 0x01)
                {
                    this.IoTFlags[i] = IoTFlagTypes.Pass;
                }

                if ((raw & 0x02) == 0x02)
                {
                    this.IoTFlags[i] = IoTFlagTypes.Over;
                }

                if ((raw & 0x04) == 0x04)
                {
                    this.IoTFlags[i] = IoTFlagTypes.Under;
                }
            }

            return true;
        }

        /// <summary>
        /// ダミー返答を作成
        /// </summary>
        public override void DummyResponse()
        {
            // 実際のIOTFLGのパケットをそのまま返す
            var temp = ComObject.Instance.GetIotFlgCommandData();
            // When no packet is available, the flags keep their previous values. A packet that
            // fails the base check also leaves them unchanged.
            if (temp != null)
            {
                this.SetData(temp);
            }
        }
    }
}
