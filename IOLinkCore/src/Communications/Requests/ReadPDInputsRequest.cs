namespace IOLinkCore.Communications.Requests
{
    /// <summary>
    /// IO-Linkデバイスから受け取るプロセスデータの送信Dataクラス
    /// </summary>
    public static class ReadPDInputsRequest
    {
        #region Const

        /// <summary>
        /// 全体の長さ
        /// </summary>
        private const ushort RequestLength = Header.HeaderSize; //Always 0x05

        #endregion

        #region Methods

        /// <summary>
        /// 送信
        /// </summary>
        /// <param name="portNum">接続受け取るポート番号</param>
        /// <returns></returns>
        internal static byte[] Create(byte portNum)
        {
            Header header = new Header(RequestLength, HeaderCommand.READPROCESSDATA, portNum);
            return header.Bytes;
        }

        #endregion
    }
}
