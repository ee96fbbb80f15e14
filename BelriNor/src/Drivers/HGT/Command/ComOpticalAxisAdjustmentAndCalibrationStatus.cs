/*
 * Reads the optical-axis adjustment and calibration status at word and register 2966; there is no
 * write. SetData takes the first byte of the ASCII reply's data and SetDataSection the whole
 * Modbus register. Each casts the number to the status enum without checking that it is defined.
 * DummyResponse sets Non.
 */
using System;
using System.Linq;
using System.Text;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 光軸調整・校正ステータスデータ送受信用コマンド
    /// 　サポートしている追加情報はReadのみ。　問題があれば仕様書確認すること。
    /// </summary>
	[Serializable]
	public class ComOpticalAxisAdjustmentAndCalibrationStatus : CommandBase
	{
        #region //property.
        /// <summary>
        /// 光軸調整及び校正ステータス
        /// </summary>
        public OpticalAxisAdjustmentAndCalibrationStatus OpticalAxisAdjustmentAndCalibrationStatus { get; private set; }
        #endregion


        /// <summary>
        /// デフォルトコンストラクタ.
        /// </summary>
        public ComOpticalAxisAdjustmentAndCalibrationStatus()
        {
            this.Header = HeaderTypes.Normal;
            this.CommandDataCode = DataCodeTypes.Data;
            // One word, so "02966" is written twice and a 13-byte RD reply is expected.
            this.FirstWordNo = 2966;
            this.LastWordNo = 2966;

            // 2966 is 0x0B96, sent as 0B 96 in the Modbus header with count 00 01.
            this.StartAddres = 2966;
            this.RegisterCount = 0x1;
        }
        #region //method.
        /// <summary>
        /// Function code.
        /// </summary>
        protected override CommandBase.FunctionCodeTypes CodeType
        {
            get
            {
                return FunctionCodeTypes.ReadHoldingRegister;
            }
        }
        

        /// <summary>
        /// 管理取得コマンドオブジェクトから情報を取得する
        /// </summary>
        /// <param name="obj">管理情報取得コマンド</param>
        /// <returns>@true 情報の取得に成功した 
        ///          @false 情報の取得に失敗した</returns>
        public override byte[] GetDataSection()
        {
            return base.GetDataSection();
        }

        /// <summary>
        /// データセクションを設定する。
        /// </summary>
        /// <param name="data"></param>
        public override bool SetDataSection(byte[] data)
        {
            // Code stays at its default RD unless it is set, so this branch normally runs.
            if (Code == CommandCodeTypes.RD)
            {
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(data);
                }
                // The whole 16-bit register is cast, unlike in the Byte-limited SetData path, so
                // 0x0102 stays 258 here. The caller's array is reversed in place first.
                this.OpticalAxisAdjustmentAndCalibrationStatus = (OpticalAxisAdjustmentAndCalibrationStatus)BitConverter.ToInt16(data, 0);
            }
            return true;
        }

        /// <summary>
        /// Com.データ取得
        /// </summary>
        /// <returns></returns>
        public override byte[] GetData()
        {
            /// 参照時はデータ部なし
            byte[] buffer = CreateCommandBuffer();            

            /// Com.BCC,CR
            WriteFotter(ref buffer);

            return buffer;
        }


        /// <summary>
        /// Com.データ設定
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool SetData(Byte[] data)
        {
            /// 基本データ取得
            if (!base.SetData(data))
            {
                return false;
            }

            /// 参照時のみ追加データ取得
            if (this.Code == CommandCodeTypes.RD)
            {
                int index = ResponseExceptionIndex + 4;

                /// 取得データのフォーマットは下記に従う　⇒　
                /// %01$RD30000030 30$**CR
                ///           ⇓デバイス終了番地      
                ///          青丸　⇒　30 30　⇒ 0000（H0000）
                Byte param = Convert.ToByte(Encoding.ASCII.GetString(data, index, 1), 16);
                // Only two characters form the value, the high nibble first: "03" gives 0 << 4 | 3
                // = 3.
                param <<= 4;
                index++;
                param |= Convert.ToByte(Encoding.ASCII.GetString(data, index, 1), 16);

                this.OpticalAxisAdjustmentAndCalibrationStatus = (OpticalAxisAdjustmentAndCalibrationStatus)(param);
            }
            return true;
        }


            
        /// <summary>
        /// ダミー応答を設定する
        /// </summary>
        public override void DummyResponse()
        {
            this.OpticalAxisAdjustmentAndCalibrationStatus = OpticalAxisAdjustmentAndCalibrationStatus.Non;
        }
        #endregion
    }
}
