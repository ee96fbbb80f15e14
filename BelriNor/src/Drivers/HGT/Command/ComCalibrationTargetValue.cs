/*
 * Reads or writes a 32-bit calibration target spread over two registers. The registers are
 * 1186-1187 for one-point and 1166-1167 for two-point calibration. When Code is WD, a
 * multi-register write carries the value as hex text. Otherwise an empty read is sent, and the
 * reply is decoded into CalibrationTargetValue from hex text by SetData or from raw bytes by
 * SetDataSection. DummyResponse reports 0 for the one-point instance and 100000 for the two-point
 * one.
 */
using System;
using System.Linq;
using System.Text;
using Solriro.Utilities;
using BelriNor.Properties;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    ///     校正目標値取得 コマンドクラス
    /// </summary>
    [Serializable]
    public class ComCalibrationTargetValue : CommandBase
    {
        public ComCalibrationTargetValue(bool isOnePoint)
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;

            // One-point uses 1186-1187 and two-point uses 1166-1167. DummyResponse relies on this
            // FirstWordNo to tell the two apart.
            if (isOnePoint)
            {   //単点
                FirstWordNo = 1186;
                LastWordNo = 1187;
                StartAddres = 1186;
                RegisterCount = 2;
            }
            else
            {   //二点
                FirstWordNo = 1166;
                LastWordNo = 1167;
                StartAddres = 1166;
                RegisterCount = 2;
            }
        }

        /// <summary>
        ///     校正目標値
        /// </summary>
        public int CalibrationTargetValue { get; set; }

        /// <summary>
        ///     機能コードの設定で転換する機能コードを戻す
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                if (Code == CommandCodeTypes.WD)
                {   //書き込み
                    // The target spans two registers, so a write uses the multi-register function.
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
            var crDataSection = new byte[DataSectionSize];

            if (Code == CommandCodeTypes.WD)
            {   //書き込み
                byte[] crData = BitConverter.GetBytes(CalibrationTargetValue);
                // Lower 16-bit word first, each word high byte first. On a little-endian host,
                // 100000 (0x000186A0) becomes 86 A0 00 01.
                crDataSection[0] = crData[1];
                crDataSection[1] = crData[0];
                crDataSection[2] = crData[3];
                crDataSection[3] = crData[2];
            }
            else
            {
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
                //校正目標値
                var crData = new byte[4];
                // Moves the second register's bytes to the front, so 86 A0 00 01 becomes 00 01 86
                // A0, which is big-endian.
                crData[0] = data[2];
                crData[1] = data[3];
                crData[2] = data[0];
                crData[3] = data[1];
                // A little-endian host reverses the bytes to A0 86 01 00 so that ToInt32 returns
                // 100000.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(crData);
                }
                CalibrationTargetValue = BitConverter.ToInt32(crData, 0);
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
                // Asks for eight data characters, which go at offsets 17-24 ahead of the footer.
                crData = CreateCommandBuffer(8);
                // The dashed text is in host byte order, such as "A0-86-01-00" for 100000. Indices
                // 2, 5 and 8 are dashes and are skipped, so "A0860100" is sent.
                char[] cData = BitConverter.ToString((BitConverter.GetBytes(CalibrationTargetValue))).ToCharArray();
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
            // Both branches finish the frame with WriteFotter once any data characters are in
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
                return false;
            }

            if (Code == CommandCodeTypes.RD)
            {   //読み出し
                // The value text starts at offset 6, one hex digit per character. Non-hex text
                // makes Convert.ToInt32 throw FormatException, and a buffer that is too short
                // makes GetString throw.
                int iCount = 6;
                //校正目標値
                int iData = Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
                iData <<= 4;
                iCount++;
                iData |= Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
                iCount++;
                int iData2 = Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
                iData2 <<= 4;
                iCount++;
                iData2 |= Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
                // iHighData comes from the first two bytes of text and becomes the lower 16 bits,
                // so "A086" gives 0x86A0.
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
                // iLowData comes from the last two bytes and becomes the upper 16 bits, so "0100"
                // gives 0x0001.
                int iLowData = ((iData2 << 8) | iData);
                // (0x0001 << 16) | 0x86A0 = 100000, matching what GetData sends. An upper word of
                // FFFF gives a negative target.
                CalibrationTargetValue = (iLowData << 16) | iHighData;
            }

            return true;
        }

        /// <summary>
        ///     疑似データの返還
        /// </summary>
        public override void DummyResponse()
        {
            // Uses the register chosen in the constructor: the one-point instance (1186) reports 0
            // and the two-point instance reports 100000.
            if (FirstWordNo == 1186)
            {
                CalibrationTargetValue = 0;
            }
            else
            {
                CalibrationTargetValue = 100000;
            }
        }
    }
}
