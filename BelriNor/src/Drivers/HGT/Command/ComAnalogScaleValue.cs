// HGT用アナログ出力変換スケール値コマンドクラス

using System;
using System.Linq;
using System.Text;
using Solriro.Utilities;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    ///     アナログ出力変換スケール値クラス
    /// </summary>
    [Serializable]
    public class ComAnalogScaleValue : CommandBase
    {
        /// <summary>
        /// Chooses which 32-bit scale value this instance covers. True maps it to words 1156-1157
        /// and false to 1158-1159. Either way the value spans two registers, so StartAddres and
        /// RegisterCount are set to match the word range.
        /// </summary>
        public ComAnalogScaleValue(bool isHighValue)
        {
            Header = HeaderTypes.Normal;

            CommandDataCode = DataCodeTypes.Data;
            if (isHighValue)
            {   //上位
                FirstWordNo = 1156;
                LastWordNo = 1157;
                StartAddres = 1156;
                RegisterCount = 2;
            }
            else
            {
                FirstWordNo = 1158;
                LastWordNo = 1159;
                StartAddres = 1158;
                RegisterCount = 2;
            }
        }

        /// <summary>
        ///     アナログ出力変換スケール値
        /// </summary>
        public int AnalogScaleValue { get; set; }

        /// <summary>
        ///     機能コードの設定で転換する機能コードを戻す
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // Only WD becomes a multi-register write, because the value spans two registers.
                // RD and any other code become a holding-register read.
                if (Code == CommandCodeTypes.WD)
                {   //書き込み
                    return FunctionCodeTypes.ForceMultipleRegisters;
                }
                return FunctionCodeTypes.ReadHoldingRegister;
            }
        }

        /// <summary>
        ///     データ部の作成
        /// </summary>
        /// <returns></returns>
        public override byte[] GetDataSection()
        {
            // The buffer length comes from the base class's DataSectionSize and starts zeroed, so
            // only the first four bytes carry the value.
            var crDataSection = new byte[DataSectionSize];

            if (Code == CommandCodeTypes.WD)
            {   //書き込み
                byte[] crData = BitConverter.GetBytes(AnalogScaleValue);
                // Puts the lower 16-bit word first, with each word high byte first. On a
                // little-endian host, 100000 (0x000186A0) becomes 86 A0 00 01.
                crDataSection[0] = crData[1];
                crDataSection[1] = crData[0];
                crDataSection[2] = crData[3];
                crDataSection[3] = crData[2];
            }
            else
            {
                // A read has no data section, so callers get null rather than a zero-filled
                // buffer.
                return null;
            }

            return crDataSection;
        }

        /// <summary>
        ///     データ部の情報からデータをセットする
        /// </summary>
        /// <param name="data">データ部の値</param>
        /// <returns></returns>
        public override bool SetDataSection(byte[] data)
        {
            if (Code == CommandCodeTypes.RD)
            {   //読み込み
                //アナログ出力変換スケール値
                var crData = new byte[4];
                // Reverses the write layout by moving the second register's bytes to the front.
                // For 100000 this gives 00 01 86 A0, which is big-endian.
                crData[0] = data[2];
                crData[1] = data[3];
                crData[2] = data[0];
                crData[3] = data[1];
                // ToInt32 reads in host order, so a little-endian host first reverses the bytes to
                // A0 86 01 00.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(crData);
                }
                AnalogScaleValue = BitConverter.ToInt32(crData, 0);
            }

            return true;
        }

        /// <summary>
        ///     コマンドデータの作成
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            byte[] crData;
            if (Code == CommandCodeTypes.WD)
            {   // 書き込み
                // Asks for eight data characters, which are written at offsets 17-24 before the
                // footer.
                crData = CreateCommandBuffer(8);
                // ToString gives dashed hex in host byte order, such as "A0-86-01-00" for 100000.
                // Indices 2, 5 and 8 are the dashes, which the copy below skips.
                char[] cData = BitConverter.ToString((BitConverter.GetBytes(AnalogScaleValue))).ToCharArray();
                crData[17] = (byte)cData[0];
                crData[18] = (byte)cData[1];
                crData[19] = (byte)cData[3];
                crData[20] = (byte)cData[4];
                crData[21] = (byte)cData[6];
                crData[22] = (byte)cData[7];
                crData[23] = (byte)cData[9];
                crData[24] = (byte)cData[10];
            }
            else
            {   //読み込み
                crData = CreateCommandBuffer(0);
            }
            // Both branches finish the frame with WriteFotter once the data characters are in
            // place.
            WriteFotter(ref crData);

            return crData;

        }

        /// <summary>
        ///     取得したコマンドからデータをセットする
        /// </summary>
        /// <param name="data">取得したコマンドデータ</param>
        /// <returns></returns>
        public override bool SetData(byte[] data)
        {
            //ヘッダを確認
            if (!base.SetData(data))
            {
                // If the header check fails, the method stops here and AnalogScaleValue keeps its
                // previous value.
                return false;
            }

            if (Code == CommandCodeTypes.RD)
            {   //読み出し
                // The value text starts at offset 6, one hex digit per character. A non-hex
                // character makes Convert.ToInt32 throw FormatException, and a buffer that is too
                // short makes GetString throw.
                int iCount = 6;
                //アナログ出力変換スケール値
                int iData = Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
                iData <<= 4;
                iCount++;
                iData |= Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
                iCount++;
                int iData2 = Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
                iData2 <<= 4;
                iCount++;
                iData2 |= Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
                // iHighData is built from the first two bytes of text and becomes the lower 16
                // bits of the result, so "A086" gives 0x86A0.
                int iHighData = ((iData2 << 8) | iData);
                iCount++;
                iData = Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
                iData <<= 4;
                iCount++;
                iData |= Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
                iCount++;
                iData2 = Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
                iData2 <<= 4;
                iCount++;
                iData2 |= Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
                // iLowData is built from the last two bytes and becomes the upper 16 bits, so
                // "0100" gives 0x0001.
                int iLowData = ((iData2 << 8) | iData);
                // Joins the halves: (0x0001 << 16) | 0x86A0 = 100000. Shifts never throw, so an
                // upper word of FFFF gives a negative value.
                AnalogScaleValue = (iLowData << 16) | iHighData;
            }
            return true;
        }

        /// <summary>
        ///     疑似データの返還
        /// </summary>
        public override void DummyResponse()
        {
            // The word number tells the two instances apart: the 1156 instance reports 0 and the
            // 1158 instance reports 100000.
            if (FirstWordNo == 1156)
            {
                AnalogScaleValue = 0;
            }
            else
            {
                AnalogScaleValue = 100000;
            }
        }
    }
}
