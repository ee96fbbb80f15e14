/*
 * Builds the fixed 26-byte CONNECT frame: a header addressed to port 0, byte 5 set to 3, a 19-byte
 * ASCII name at bytes 6 to 24, and byte 25 set to 0.
 */
using System.Text;

namespace IOLinkCore.Communications.Requests
{
    public static class ConnectRequest
    {
        /// <summary>
        /// 全体の長さ
        /// </summary>
        private const ushort RequestLength = Header.HeaderSize + DataLength; //Always 0x1A

        /// <summary>
        /// ヘッダー以外のデータの長さ
        /// </summary>
        private const ushort DataLength = 21; //Always 0x15

        internal static byte[] Create()
        {
            byte[] bytes = new byte[RequestLength];

            //Headerの作成
            Header header = new Header(RequestLength, HeaderCommand.CONNECT, 0);
            System.Buffer.BlockCopy(header.Bytes, 0, bytes, 0, Header.HeaderSize);

            //Data 0x03は固定値
            bytes[5] = 3;
            byte[] appName = Encoding.ASCII.GetBytes("IO-Link-Device-Tool");
            // The name is copied only when its length equals DataLength - 2, that is 19; otherwise
            // bytes 6 to 24 stay zero.
            if (appName.Length == DataLength - 2) System.Buffer.BlockCopy(appName, 0, bytes, 6, appName.Length);
            bytes[RequestLength - 1] = 0; //Connection: Closed

            return bytes;
        }
    }
}
