namespace BelriNor.Drivers.PX.Commnad
{
    /// <summary>
    /// ファームウェア更新モード
    /// </summary>
    public enum FirmwareUpdateModeTypes : int
    {
        /// <summary>
        /// ロードモード
        /// </summary>
        Load = 0x0001,
        
        /// <summary>
        /// セーブモード
        /// </summary>
        Save = 0x0002
    }
}
