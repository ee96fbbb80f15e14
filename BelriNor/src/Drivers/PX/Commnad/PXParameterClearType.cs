namespace BelriNor.Drivers.PX.Commnad
{
    /// <summary>
    /// PXパラメータクリア種類
    /// </summary>
    public enum PXParameterClearType : int
    {
        /// <summary>
        /// 全て
        /// </summary>
        All = 0,

        /// <summary>
        /// エリア設定
        /// </summary>
        ZoneData = 1,

        /// <summary>
        /// センサ情報
        /// </summary>
        Sensorinformation = 2
    }
}
