namespace BelriNor.Model
{
    /// <summary>
    /// テスト出力種類
    /// </summary>
    public enum TestOutputTypes : int
    {
        /// <summary>
        /// 出力1
        /// </summary>
        Output1 = 0x01,

        /// <summary>
        /// 出力2
        /// </summary>
        Output2 = 0x02,

        /// <summary>
        /// 出力3
        /// </summary>
        Output3 = 0x04,

        /// <summary>
        /// テスト出力の有効状態
        /// </summary>
        IsEnabled = 0x08
    }
}
