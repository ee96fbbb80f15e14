namespace BelriNor.Model
{
    /// <summary>
    /// タイミング入力端子の種別
    /// </summary>
    public enum ControllerAllInputTypes : byte
    {
        /// <summary>
        /// 個別
        /// </summary>
        Individual = 0x00,

        /// <summary>
        /// 全て
        /// </summary>
        All = 0x01
    }
}
