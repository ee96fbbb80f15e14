using BelriNor.Utilities.Attributes;

namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// ワーク挿入方向
    /// </summary>
    public enum WorkInsertDirections : byte
    {
        /// <summary>
        /// 上挿入
        /// </summary>
        Top = (byte)MeasureDirections.Top,

        /// <summary>
        /// 下挿入
        /// </summary>
        Bottom = (byte)MeasureDirections.Bottom,

        /// <summary>
        /// 基準波形未登録
        /// </summary>
        Non = 0x02
    }
}
