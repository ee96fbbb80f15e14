/*
 * Reads the connection count from register 1008. GetData always builds an empty read frame, and
 * SetData decodes the reply whatever Code is. ConnectionCount has a private setter, so only
 * SetData, SetDataSection and DummyResponse change it. DummyResponse reports the dummy controller
 * count plus one.
 */
using System;
using System.Text;
using Solriro.Utilities;
using BelriNor.Properties;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    ///     接続数取得クラス
    /// </summary>
    [Serializable]
    public class ComConnectionCount : CommandBase
    {
        public ComConnectionCount()
        {
            Header = HeaderTypes.Normal;

            CommandDataCode = DataCodeTypes.Data;
            FirstWordNo = 1008;
            LastWordNo = 1008;
            StartAddres = 1008;
            RegisterCount = 1;
        }
        /// <summary>
        ///     接続数
        /// </summary>
        public int ConnectionCount { get; private set; } = 0;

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
                // The double cast keeps only the low 8 bits, so 300 becomes 44. The result is then
                // written as a 16-bit register, high byte first.
                var crData = BitConverter.GetBytes((short)(byte)ConnectionCount);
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
                //接続数
                if (BitConverter.IsLittleEndian)
                {
                    // Reverses the caller's array in place, then reads an unsigned 16-bit count,
                    // which allows values up to 65535 on this path.
                    Array.Reverse(data);
                }
                ConnectionCount = BitConverter.ToUInt16(data, 0);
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

            // Decoding does not check Code. Only the two hex digits at offsets 6-7 are read, so
            // the count here is limited to 0-255.
            int iCount = 6;
            //接続数
            byte bData = Convert.ToByte(Encoding.ASCII.GetString(data, iCount, 1), 16);
            bData <<= 4;
            iCount++;
            // The high nibble shifted by 4, OR'd with the low digit, gives the count: "0C" gives
            // 12.
            ConnectionCount = bData | Convert.ToByte(Encoding.ASCII.GetString(data, iCount, 1), 16);
            return true;
        }

        /// <summary>
        ///     疑似データの返還
        /// </summary>
        public override void DummyResponse()
        {
            // The cast to byte keeps the low 8 bits of the controller count. With 3 dummy
            // controllers, the count becomes 3 and then 4 after the increment.
            ConnectionCount = (byte)Solriro.Drivers.ComObject.Instance.GetDummyControllerCount();
            //自身のデバイスは、ダミーデバイス数+１を返す
            ConnectionCount += 1;
        }
    }

}
