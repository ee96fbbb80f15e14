using System;

namespace BelriNor.Drivers.HLG.Command
{
  /// <summary>
  /// ログデータクラス
  /// </summary>
   public class LoggingData
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="no">ログNo</param>
        /// <param name="errorCode">エラーコード</param>
        /// <param name="value">値</param>
        public LoggingData(Byte no, Byte errorCode, Int32 value)
        {
            this.No = no;
            this.ErrorCode = errorCode;
            this.Value = value;
        }

        /// <summary>
        /// ログNo
        /// </summary>
        public Byte No { get; private set; }

        /// <summary>
        /// エラーコード
        /// </summary>
        public Byte ErrorCode { get; private set; }

        /// <summary>
        /// 値
        /// </summary>
        public Int32 Value { get; private set; }
    }

}
