/*
 * Reads and writes a single on/off flag stored in register 2608. When Code is WD, the frame is a
 * single-register write carrying the flag. Any other code sends an empty read request. The reply
 * is decoded into AutoKeyLock either from hex text in SetData or from raw bytes in SetDataSection.
 * DummyResponse sets the flag to false.
 */
using System;
using System.Text;
using Solriro.Utilities;
using BelriNor.Properties;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    ///     自動キーロッククラス
    /// </summary>
    [Serializable]
    public class ComAutoKeyLock : CommandBase
    {
        public ComAutoKeyLock()
        {
            Header = HeaderTypes.Normal;

            CommandDataCode = DataCodeTypes.Data;
            FirstWordNo = 2608;
            LastWordNo = 2608;
            StartAddres = 2608;
            RegisterCount = 1;
        }

        /// <summary>
        ///     自動キーロック
        /// </summary>
        public bool AutoKeyLock { get; set; } = false;

        /// <summary>
        ///     機能コードの設定で転換する機能コードを戻す
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
                // One register holds the flag, so a write uses the single-register function.
                if (Code == CommandCodeTypes.WD)
                {   //書き込み
                    return FunctionCodeTypes.PresetSingleRegister;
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
                //自動キーロック
                var crData = BitConverter.GetBytes(AutoKeyLock);
                // The flag byte goes into the second byte, so the register reads 0x0001 for true
                // and 0x0000 for false, high byte first.
                crDataSection[1] = crData[0];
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
                //自動キーロック
                if (BitConverter.IsLittleEndian)
                {
                    // The reversal changes the caller's array in place. data[0] then holds the
                    // input's last byte, so 00 01 reads as true, and any nonzero byte counts as
                    // true.
                    Array.Reverse(data);
                }
                AutoKeyLock = BitConverter.ToBoolean(data, 0);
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
                crData = CreateCommandBuffer(4);
                // The bool becomes a single byte, so the text is "01" or "00". With the "00" added
                // after it, true goes out as "0100".
                char[] cData = BitConverter.ToString((BitConverter.GetBytes(AutoKeyLock))).ToCharArray();
                crData[17] = (byte)cData[0];
                crData[18] = (byte)cData[1];
                crData[19] = (byte)'0';
                crData[20] = (byte)'0';
            }
            else
            {   //読み込み
                crData = CreateCommandBuffer(0);
            }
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
                // Only the two hex digits at offsets 6-7 decide the flag. Any nonzero pair gives
                // true, and a non-hex character makes Convert.ToByte throw FormatException.
                int iCount = 6;
                //自動キーロック
                byte bData = Convert.ToByte(Encoding.ASCII.GetString(data, iCount, 1), 16);
                bData <<= 4;
                iCount++;
                bData |= Convert.ToByte(Encoding.ASCII.GetString(data, iCount, 1), 16);
                AutoKeyLock = Convert.ToBoolean(bData);
            }

            return true;
        }

        /// <summary>
        ///     疑似データの返還
        /// </summary>
        public override void DummyResponse()
        {
            // The dummy always reports the key lock as off.
            AutoKeyLock = false;
        }
    }
}
