namespace IOLinkCore.Communications.Requests
{
    /// <summary>
    /// Getmodeの送信Dataクラス
    /// </summary>
    public static class GetModeRequest
    {
        /// <summary>
        /// 全体の長さ
        /// </summary>
        private const ushort RequestLength = Header.HeaderSize; //Always 0x05

        /// <summary>
        /// ポート状態の取得
        /// </summary>
        /// <returns></returns>
        internal static byte[] Create(byte portNum)
        {
            Header header = new Header(RequestLength, HeaderCommand.GETMODE, portNum);
            return header.Bytes;
        }
    }
}
