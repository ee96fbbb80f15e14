/*
 * Reads and writes the bank mode held in register 2590 as a BankModes value. When Code is WD, the
 * frame is a single-register write. Any other code sends an empty read request. The reply is
 * decoded into BankMode either from hex text by SetData or from raw bytes by SetDataSection.
 * DummyResponse sets SaveThreshold.
 */
using System;
using System.Text;
using Solriro.Utilities;
using BelriNor.Properties;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    ///     バンク番号設定クラス
    /// </summary>
    [Serializable]
    public class ComBankSetting : CommandBase
    {
        public ComBankSetting()
        {
            Header = HeaderTypes.Normal;

            CommandDataCode = DataCodeTypes.Data;
            // The mode uses one fixed register, so the word range, start address and count all
            // point to 2590.
            FirstWordNo = 2590;
            LastWordNo = 2590;
            StartAddres = 2590;
            RegisterCount = 1;
        }

        /// <summary>
        ///     バンク方式
        /// </summary>
        public BankModes BankMode { get; set; }

        /// <summary>
        ///     機能コードの設定で転換する機能コードを戻す
        /// </summary>
        protected override FunctionCodeTypes CodeType
        {
            get
            {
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
                //バンク方式
                var crData = BitConverter.GetBytes((short)BankMode);
                // Writes the mode as a 16-bit register, high byte first. A value of 2 gives 00 02
                // on a little-endian host.
                crDataSection[0] = crData[1];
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
                //バンク方式
                if (BitConverter.IsLittleEndian)
                {
                    // The reversal changes the caller's array in place, and the two-byte section
                    // is then read as an unsigned 16-bit mode. A value that is not a defined
                    // BankModes member is still cast and stored.
                    Array.Reverse(data);
                }
                BankMode = (BankModes)BitConverter.ToUInt16(data, 0);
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
                // Only the first byte of the dashed text is copied, which is the low byte on a
                // little-endian host, followed by "00". Mode 2 is sent as "0200", and anything
                // above 255 loses its high byte.
                char[] cData = BitConverter.ToString((BitConverter.GetBytes((short)BankMode))).ToCharArray();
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
                // Reads the two hex digits at offsets 6-7 as the mode, so "02" gives 2. Digits
                // after them are ignored.
                int iCount = 6;
                //バンク方式
                byte bData = Convert.ToByte(Encoding.ASCII.GetString(data, iCount, 1), 16);
                bData <<= 4;
                iCount++;
                bData |= Convert.ToByte(Encoding.ASCII.GetString(data, iCount, 1), 16);
                BankMode = (BankModes)bData;
            }

            return true;
        }

        /// <summary>
        ///     疑似データの返還
        /// </summary>
        public override void DummyResponse()
        {
            // The dummy always reports SaveThreshold.
            BankMode = BankModes.SaveThreshold;
        }
    }
}
