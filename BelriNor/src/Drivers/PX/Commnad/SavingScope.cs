namespace BelriNor.Drivers.PX.Commnad
{
    /// <summary>
    /// アレイ座標設定の保存スコープ
    /// </summary>
    public enum SavingScope : int
    {
        /// <summary>
        /// All, all of things will be saved
        /// すべて
        /// </summary>
        All = 0,

        /// <summary>
        /// only zone array coordinate will be saved
        /// エリア設定
        /// </summary>
        Zone = 1,

        /// <summary>
        /// only sensor array coordinate will be saved
        /// センサー情報
        /// </summary>
        Sensor = 2
    }
}
