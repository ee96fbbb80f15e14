namespace BelriNor.Drivers.HGT.Command
{
    /// <summary>
    /// ASCII文字コード
    /// </summary>
    public enum DecodeOfAscii : byte
    {
        /// <summary>
        /// 半角スペース
        /// </summary>
        Space = 0x20
    }
}
