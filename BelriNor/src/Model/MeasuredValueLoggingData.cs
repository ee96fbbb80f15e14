using System;

namespace BelriNor.Model
{
    /// <summary>
    /// 計測値ロギング情報
    /// </summary>
    public class MeasuredValueLoggingData
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MeasuredValueLoggingData()
        {
        }

        /// <summary>
        /// データ更新済みかどうか(True:更新済)
        /// </summary>
        public bool IsUpdated { get; set; }

        /// <summary>
        /// 計測値
        /// </summary>
        public double MeasuredValue { get; set; }

        /// <summary>
        /// 警報情報
        /// </summary>
        public byte AlarmInfo { get; set; }

        /// <summary>
        /// データ取得日時
        /// </summary>
        public DateTime AcquiredTime { get; set; }

        /// <summary>
        /// データ解析済みどうか(True:解析済)
        /// </summary>
        public bool IsAcquired { get; set; }

        /// <summary>
        /// バンク番号
        /// </summary>
        public double BankNumber { get; set; }

        /// <summary>
        /// 高しきい値
        /// </summary>
        public double HighValue { get; set; }

        /// <summary>
        /// 低しきい値
        /// </summary>
        public double LowValue { get; set; }

        /// <summary>
        /// ヒステリシス
        /// </summary>
        public double Hysteresis { get; set; }

        /// <summary>
        /// 計測値プロパティタイプ
        /// </summary>
        public MeasuredValuePropertyType MeasuredValueProperty { get; set; }
    }
}
