namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// 基準波形登録状況
    /// </summary>
    public enum ReferenceWaveRegistStatus : byte
    {
        /// <summary>
        /// 完了
        /// </summary>
        Done = 0x00,

        /// <summary>
        /// 未完了
        /// </summary>
        Failure = 0x01,

        /// <summary>
        /// 登録中
        /// </summary>
        Registering = 0x02,

        /// <summary>
        /// 未登録
        /// </summary>
        Unregistered = 0x03
    }
}
