/*
 * Triggers a calibration step by writing zero to one register. The register depends on whether
 * one-point or two-point calibration was chosen at construction. The class has no value property.
 * A write always carries 0, and a read or write response is only checked by the base class, so
 * SetData and SetDataSection store nothing.
 */
using System;
using System.Text;
using Solriro.Utilities;
using BelriNor.Properties;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    ///     校正実行コマンドクラス
    /// </summary>
    [Serializable]
    public class ComCalibrationExecution : CommandBase
    {
        public ComCalibrationExecution(bool isOnePoint)
        {
            Header = HeaderTypes.Normal;

            CommandDataCode = DataCodeTypes.Data;
            // True selects register 1164 and false selects 1168, each a single register.
            if (isOnePoint)
            {
                FirstWordNo = 1164;
                LastWordNo = 1164;
                StartAddres = 1164;
                RegisterCount = 1;
            }
            else
            {
                FirstWordNo = 1168;
                LastWordNo = 1168;
                StartAddres = 1168;
                RegisterCount = 1;
            }
        }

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
                // The value sent is always 0, so the byte order of the copy makes no difference
                // and both bytes are zero.
                short bData = 0;
                var crData = BitConverter.GetBytes(bData);
                crDataSection[0] = crData[0];
                crDataSection[1] = crData[1];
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
            // Nothing is decoded here. The result is whatever the base check returns.
            if (!base.SetDataSection(data))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///     コマンドデータの作成
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            // RD sends an empty frame. Otherwise this builds a write frame carrying "0000".
            if (Code == CommandCodeTypes.RD)
            {   //読み込み
                var crRead = CreateCommandBuffer(0);
                WriteFotter(ref crRead);
                return crRead;
            }
            var crData = CreateCommandBuffer(4);
            crData[17] = (byte)'0';
            crData[18] = (byte)'0';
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

            // Once the header check passes, both read and write responses succeed without changing
            // any state.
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
