using System;
using System.Text;
using Solriro.Models;
using Solriro.Utilities;
using BelriNor.Properties;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    ///     バンク切り替えコマンドクラス
    /// </summary>
    [Serializable]
    public class ComBankOperation : CommandBase
    {
        /// <summary>
        /// isLoad selects register 1060. Otherwise register 1062 is used. Both take a bank number.
        /// </summary>
        public ComBankOperation(bool isLoad)
        {
            Header = HeaderTypes.Normal;

            CommandDataCode = DataCodeTypes.Data;
            if(isLoad)
            {
                FirstWordNo = 1060;
                LastWordNo = 1060;
                StartAddres = 1060;
                RegisterCount = 1;
            }
            else
            {
                FirstWordNo = 1062;
                LastWordNo = 1062;
                StartAddres = 1062;
                RegisterCount = 1;
            }
        }

        /// <summary>
        ///     バンク番号
        /// </summary>
        public BankNumbers BankNo { get; set; }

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
            // Only WD has a data section. The number is written as one big-endian register.
            var crDataSection = new byte[DataSectionSize];

            if (Code == CommandCodeTypes.WD)
            {   //書き込み
                //バンク番号
                var crData = BitConverter.GetBytes((short)BankNo);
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
                //バンク番号
                if (BitConverter.IsLittleEndian)
                {
                    // This reverses the caller's array in place so ToUInt16 sees the big-endian
                    // register. 00 02 reads as 2.
                    Array.Reverse(data);
                }
                BankNo = (BankNumbers)BitConverter.ToUInt16(data, 0);
            }

            return true;
        }

        /// <summary>
        ///     コマンドデータの作成
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            // RD sends an empty frame. Otherwise this builds the 4-character write frame. Only the low byte
            // of BankNo goes to offsets 17-18, and "00" follows.
            if (Code == CommandCodeTypes.RD)
            {   //読み込み
                var crRead = CreateCommandBuffer(0);
                WriteFotter(ref crRead);
                return crRead;
            }
            var crData = CreateCommandBuffer(4);
            char[] cData = BitConverter.ToString((BitConverter.GetBytes((short)BankNo))).ToCharArray();
            crData[17] = (byte)cData[0];
            crData[18] = (byte)cData[1];
            crData[19] = (byte)'0';
            crData[20] = (byte)'0';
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
                // The bank number is the low byte at offsets 6-7, in the order GetData writes.
                // "0200" gives bank 2.
                BankNo = (BankNumbers)Convert.ToByte(Encoding.ASCII.GetString(data, 6, 2), 16);
            }

            return true;
        }

        /// <summary>
        ///     疑似データの返還は持たない
        /// </summary>
        public override void DummyResponse()
        {
        }
    }
}
