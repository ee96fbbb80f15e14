/*
 * Reads a signed 32-bit detail value for one IoT flag kind, chosen at construction. Pass, Over and
 * Under each map to their own two-word register range, so RegisterCount is 2. The value is decoded
 * into IoTFlgDetailInfo from the raw data section or from the ASCII-hex frame, with the second
 * word as the high half. GetData sends a request with no data characters.
 */
namespace BelriNor.Drivers.HGT.Command
{
    using Solriro.Models;
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// IOTフラグ詳細情報のコマンドクラス
    /// </summary>
    [Serializable]
    public class ComIoTFlgDetailInfo : CommandBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="ioT">IOT種別</param>
        public ComIoTFlgDetailInfo(IoTFlagTypes ioT)
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            // Only Pass, Over and Under are accepted; any other value, None included, throws
            // ArgumentException, so every constructed object has a register range.
            switch (ioT)
            {
                case IoTFlagTypes.Pass:
                    this.FirstWordNo = 1320;
                    this.LastWordNo = 1321;
                    // 0x0528 is 1320 in hex, so the start address equals FirstWordNo; the Over and
                    // Under cases follow the same rule.
                    this.StartAddres = 0x0528;
                    this.RegisterCount = (ushort)(this.LastWordNo - this.FirstWordNo + 1);
                    break;
                case IoTFlagTypes.Over:
                    this.FirstWordNo = 1322;
                    this.LastWordNo = 1323;
                    this.StartAddres = 0x052A;
                    this.RegisterCount = (ushort)(this.LastWordNo - this.FirstWordNo + 1); 
                    break;
                case IoTFlagTypes.Under:
                    this.FirstWordNo = 1324;
                    this.LastWordNo = 1325;
                    this.StartAddres = 0x052C;
                    this.RegisterCount = (ushort)(this.LastWordNo - this.FirstWordNo + 1); 
                    break;
                default:
                    throw new ArgumentException("IOTFlagTypes is Invalid.");
            }
        }

        /// <summary>
        /// ファンクションコードタイプ
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // WD selects a multiple-register write; any other code reads.
                if (this.Code == CommandCodeTypes.WD)
                {
                    return FunctionCodeTypes.ForceMultipleRegisters;
                }
                else
                {
                    return FunctionCodeTypes.ReadHoldingRegister;
                }
            }
        }

        /// <summary>
        /// IOTフラグ詳細情報
        /// </summary>
        public int IoTFlgDetailInfo { get; private set; }

        /// <summary>
        /// データセクションを取得
        /// </summary>
        /// <returns>データセクション分の配列</returns>
        public override byte[] GetDataSection()
        {
            var buff = new byte[this.DataSectionSize];
            // Only RD returns null; other codes get the zero-filled buffer of DataSectionSize.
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
                    // On little-endian hosts each word of the caller's array is reversed in place.
                    Array.Reverse(data, 0, 2);
                    Array.Reverse(data, 2, 2);
                }

                // Word 0 is the low half and word 1 the high half: bytes 00 05 00 01 become
                // 0x00010005 after the swaps. At least four bytes are needed.
                var value = BitConverter.ToUInt16(data, 0);
                var value2 = BitConverter.ToUInt16(data, 2);
                this.IoTFlgDetailInfo = ((int)value2 << 16) | value;
                return true;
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
            // Decoding runs for every Code. It reads four hex pairs from character 6, low word
            // first and the low byte first within each word, so 05000100 gives 0x00010005.
            int temp = Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);
            temp = temp << 4;
            pos++;
            temp |= Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);
            pos++;
            int temp2 = Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);
            temp2 = temp2 << 4;
            pos++;
            temp2 |= Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);

            int value1 = (temp2 << 8) | temp;
            pos++;
            temp = Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);
            temp = temp << 4;
            pos++;
            temp |= Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);
            pos++;
            temp2 = Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);
            temp2 = temp2 << 4;
            pos++;
            temp2 |= Convert.ToInt32(Encoding.ASCII.GetString(data, pos, 1), 16);

            int value2 = (temp2 << 8) | temp;
            // A high word of 0x8000 or more gives a negative result.
            this.IoTFlgDetailInfo = ((int)value2 << 16) | value1;
            return true;
        }

        /// <summary>
        /// ダミー返答を作成
        /// </summary>
        public override void DummyResponse()
        {
        }
    }
}
