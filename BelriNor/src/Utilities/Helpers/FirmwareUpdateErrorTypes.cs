namespace BelriNor.Utilities.Helpers
{
    /// <summary>
    /// Non is zero, so a default or unset value reads as no error. Unknown is 0xFFFF, well apart
    /// from the small consecutive codes, so new codes can be added below it without meeting it.
    /// </summary>
    public enum FirmwareUpdateErrorTypes : int
    {
        /// <summary>
        /// なし
        /// </summary>
        Non = 0,

        /// <summary>
        /// ファイルが見つからない
        /// </summary>
        FileNotFound = 1,

        /// <summary>
        /// 拒否応答
        /// </summary>
        NotAccepted = 2,

        /// <summary>
        /// 通信切断中
        /// </summary>
        NotConnect = 3,

        /// <summary>
        /// モード設定失敗
        /// </summary>
        ModeChangeFailed = 4,

        /// <summary>
        /// サイズ情報CRC設定失敗
        /// </summary>
        SetSizeCRCFailed = 5,

        /// <summary>
        /// 書き込み失敗
        /// </summary>
        WriteFailed = 6,

        /// <summary>
        /// 不明
        /// </summary>
        Unknown = 0xFFFF
    }
}
