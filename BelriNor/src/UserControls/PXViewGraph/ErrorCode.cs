namespace BelriNor.UserControls.PXViewGraph
{
    /// <summary>
    /// UserControl: PXViewGraph エラーコード
    /// </summary>
    public enum ErrorCode : int
    {
        /// <summary>
        /// 描けない
        /// </summary>
        CannotDraw = 0x0001,

        /// <summary>
        /// ドロップできない
        /// </summary>
        CannotDrop = 0x0002,

        /// <summary>
        /// 範囲外
        /// </summary>
        OutOfRange = 0x0003,

        /// <summary>
        /// 線が交差している
        /// </summary>
        CrossLine = 0x0004
    }
}
