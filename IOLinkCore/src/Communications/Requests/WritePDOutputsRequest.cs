/*
 * Builds a WRITEPROCESSDATA frame: the Header, the process data bytes as given, then one validity
 * byte.
 */
namespace IOLinkCore.Communications.Requests
{
    /// <summary>
    /// プロセスデータ出力（WRITEPROCESSDATA）の送信Dataクラス
    /// </summary>
    public static class WritePDOutputsRequest
    {
        /// <summary>
        /// PDValid: 0 = 有効, それ以外 = 無効（ReadPDOutputsBodyと同じ）
        /// </summary>
        private const byte PDValid = 0x00;
        private const byte PDInvalid = 0x01;

        /// <summary>
        /// Header + データ + 末尾のPDValid(1)
        /// </summary>
        internal static byte[] Create(byte[] data, bool isValid, byte portNum)
        {
            // The length depends on the data: 4 data bytes give HeaderSize + 5, with the validity
            // flag as the last byte. A null data array throws here.
            var requestLength = (ushort) (Header.HeaderSize + data.Length + 1);
            Header header = new Header(requestLength, HeaderCommand.WRITEPROCESSDATA, portNum);
            byte[] bytes = new byte[requestLength];
            System.Buffer.BlockCopy(header.Bytes, 0, bytes, 0, Header.HeaderSize);
            System.Buffer.BlockCopy(data, 0, bytes, Header.HeaderSize, data.Length);
            bytes[requestLength - 1] = isValid ? PDValid : PDInvalid;

            return bytes;
        }
    }
}
