/*
 * Reads a 32-bit value spread over registers 1036-1037. GetData always builds an empty read frame,
 * whatever Code is, and SetData decodes the response whatever Code is. CalculatedValue has a
 * private setter, so only SetData and SetDataSection change it. DummyResponse does nothing, so the
 * value stays at 0 or at the last value decoded.
 */
using System;
using System.Linq;
using System.Text;
using Solriro.Utilities;
using BelriNor.Properties;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    ///     演算実行値取得 コマンドクラス
    /// </summary>
    [Serializable]
    public class ComCalcValue : CommandBase
    {
        public ComCalcValue()
        {
            Header = HeaderTypes.Normal;
            CommandDataCode = DataCodeTypes.Data;
            FirstWordNo = 1036;
            LastWordNo = 1037;
            StartAddres = 1036;
            RegisterCount = 2;
        }
        //演算実行値
        public int CalculatedValue { get; private set; } = 0;

        /// <summary>
        ///     機能コードの設定で転換する機能コードを戻す
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                if (Code == CommandCodeTypes.WD)
                {   //書き込み
                    // A WD code would map to the multi-register write function, but GetData never
                    // builds a write frame.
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
                byte[] crData = BitConverter.GetBytes(CalculatedValue);
                // Lower 16-bit word first, each word high byte first. On a little-endian host,
                // 100000 becomes 86 A0 00 01.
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
                //演算実行値
                var crData = new byte[4];
                // Moves the second register's bytes to the front, giving a big-endian 00 01 86 A0
                // for 100000.
                crData[0] = data[2];
                crData[1] = data[3];
                crData[2] = data[0];
                crData[3] = data[1];
                // On a little-endian host the bytes are reversed to A0 86 01 00 so that ToInt32
                // returns 100000.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(crData);
                }
                CalculatedValue = BitConverter.ToInt32(crData, 0);
            }

            return true;
        }

        /// <summary>
        ///     コマンドデータの作成
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            // Builds a frame with no data characters whatever Code is, followed by the footer.
            var crData = CreateCommandBuffer(0);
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

            // Decoding does not check Code. The value text starts at offset 6, and a non-hex
            // character makes Convert.ToInt32 throw FormatException.
            int iCount = 6;
            //演算実行値
            int iData = Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
            iData <<= 4;
            iCount++;
            iData |= Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
            iCount++;
            int iData2 = Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
            iData2 <<= 4;
            iCount++;
            iData2 |= Convert.ToInt32(Encoding.ASCII.GetString(data, iCount, 1), 16);
            // The first two bytes of text form the lower 16 bits: "A086" gives 0x86A0.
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
            // The last two bytes form the upper 16 bits: "0100" gives 0x0001.
            int iLowData = ((iData2 << 8) | iData);
            // (0x0001 << 16) | 0x86A0 = 100000. An upper word of FFFF gives a negative result, and
            // the shift cannot overflow.
            CalculatedValue = (iLowData << 16) | iHighData;

            return true;
        }

        /// <summary>
        ///     疑似データの返還
        /// </summary>
        public override void DummyResponse()
        {
        }
    }

}
