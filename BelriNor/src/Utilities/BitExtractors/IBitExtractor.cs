namespace BelriNor.Utilities.BitExtractors
{
    /// <summary>
    /// ビット演算IF
    /// </summary>
    public interface IBitExtractor
    {
        /// <summary>
        /// 対象とする行データ
        /// </summary>
        byte[] Data { get; set; }

        /// <summary>
        /// データ出力処理
        /// </summary>
        /// <typeparam name="T">出力データ型</typeparam>
        /// <returns>出力データ</returns>
        T GetValue<T>();

        /// <summary>
        /// データ設定処理
        /// </summary>
        /// <param name="value">入力データ</param>
        void SetValue(object value);
    }
}
