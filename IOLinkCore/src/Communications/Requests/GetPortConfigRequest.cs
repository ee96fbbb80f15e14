namespace IOLinkCore.Communications.Requests
{
    /// <summary>
    /// GapPortConfigの送信Dataクラス
    /// </summary>
    public static class GetPortConfigRequest
    {
        /// <summary>
        /// 全体の長さ
        /// </summary>
        private const ushort RequestLength = Header.HeaderSize; //Always 0x05

        /// <summary>
        /// ポート状態の取得
        /// </summary>
        /// <param name="portNum"></param>
        /// <returns></returns>
        internal static byte[] Create(byte portNum)
        {
            Header header = new Header(RequestLength, HeaderCommand.GETPORTCONFIG, portNum);
            return header.Bytes;
        }
    }
}
