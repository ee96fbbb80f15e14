/*
 * Builds the fixed 43-byte DEVICEDISCOVERY frame addressed to port 0. Byte 5 is set to 16, a
 * 36-byte ASCII name fills bytes 6 to 41, and byte 42 is set to 0.
 */
using System.Text;

namespace IOLinkCore.Communications.Requests
{
    public static class DeviceDiscoveryRequest
    {
        /// <summary>
        /// 全体の長さ
        /// </summary>
        private const ushort RequestLength = Header.HeaderSize + DataLength; //Always 0x2B

        /// <summary>
        /// ヘッダー以外のデータの長さ
        /// </summary>
        private const ushort DataLength = 38;

        internal static byte[] Create()
        {
            byte[] data = new byte[RequestLength];

            //Headerの作成
            Header header = new Header(RequestLength, HeaderCommand.DEVICEDISCOVERY, 0);
            System.Buffer.BlockCopy(header.Bytes, 0, data, 0, Header.HeaderSize);

            //0x10固定値
            data[5] = 16;

            //AppName
            byte[] appName = Encoding.ASCII.GetBytes("IO-Link-Device-Tool-Device-Discovery");
            // A name of any other length is skipped, leaving bytes 6 to 41 zero.
            if (appName.Length == 36) System.Buffer.BlockCopy(appName, 0, data, 6, appName.Length);

            //Connection 0x00固定値
            data[42] = 0;

            return data;
        }
    }
}
