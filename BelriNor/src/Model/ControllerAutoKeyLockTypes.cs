namespace BelriNor.Model
{
    /// <summary>
    /// キーロックの分類
    /// </summary>
    public enum ControllerAutoKeyLockTypes : byte
    {
        /// <summary>
        /// マニュアルロック
        /// </summary>
        Manual = 0x00,

        /// <summary>
        /// オートロック
        /// </summary>
        Auto = 0x01
    }
}
