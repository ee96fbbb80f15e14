namespace BelriNor.Model
{
    /// <summary>
    /// 設定したAGVのサイズ情報の入力値の種類
    /// </summary>
    public enum AgvSizeTypes
    {
        /// <summary>
        /// 左右幅
        /// </summary>
        SideLength,

        /// <summary>
        /// 前後幅
        /// </summary>
        FrontLength,

        /// <summary>
        /// AGV最前部とLiDAR設置位置
        /// </summary>
        FrontToLidarLength,

        /// <summary>
        /// AGV最左右端とLiDAR設置位置
        /// </summary>
        SideToLidarLength        
    }
}
